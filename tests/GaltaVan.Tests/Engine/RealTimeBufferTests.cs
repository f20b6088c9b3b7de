using System.IO;
using System.Text;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using Xunit;
using GaltaVan.IO;

namespace GaltaVan.Tests.Engine
{
    // Real-time samples are kept one per report in compressed buffers (equal reports share one run),
    // expanded per report for the series, and written to and read from the session data.
    public class RealTimeBufferTests
    {
        /// <summary>
        /// Adds each value as reports 0, 1, 2 and so on, in order, to an empty buffer.
        /// </summary>
        private static RealTimeRuntimeFullGcBuffer Buffer(params int[] values)
        {
            var buffer = new RealTimeRuntimeFullGcBuffer(0);
            for (int i = 0; i < values.Length; i++)
                buffer.AddItem(i, values[i]);
            return buffer;
        }

        [Fact]
        public void EqualReportsShareOneRunAndReadBackPerReport()
        {
            // Two runs: reports 0 to 2 hold 7 and reports 3 to 4 hold 9. Run 1 starts at report 3
            // and covers 2 reports; report 4 is sub-index 1 within it.
            var buffer = Buffer(7, 7, 7, 9, 9);

            Assert.Equal(2, buffer.CompressedCount);
            Assert.Equal(5, buffer.ExpandedTotalCount);
            Assert.Equal(7, buffer[2].ObjectReferencesCount);
            Assert.Equal(9, buffer[3].ObjectReferencesCount);
            CompressedItem<RealTimeRuntimeFullGcBufferItem> run = buffer.GetAtCompressedIndex(1);
            Assert.Equal(3, run.ReportIndex);
            Assert.Equal(2, run.ReportCount);
            Assert.Equal(1, buffer.GetCompressedIndices(4).ReportSubIndex);
            // Only a new value counts as a change; repeating the last one does not.
            Assert.Equal(4, buffer.LastChangeCount);

            // A later report past a gap keeps the last value over the gap.
            buffer.AddItem(8, 9);
            // Report 8 repeats 9, so the last run stretches over reports 5 to 7 and no run is
            // added.
            Assert.Equal(2, buffer.CompressedCount);
            Assert.Equal(9, buffer[6].ObjectReferencesCount);
        }

        [Fact]
        public void ReplacingTheLastReportMergesOrSplitsItsRun()
        {
            var buffer = Buffer(7, 9);
            // Report 1 is replaced by 7, equal to report 0, so the two runs merge into one.
            buffer.AddItem(1, 7);
            Assert.Equal(1, buffer.CompressedCount);
            Assert.Equal(2, buffer.LastChangeCount);

            // Replacing it with 8, which differs from 7, splits the run again.
            buffer.AddItem(1, 8);
            Assert.Equal(2, buffer.CompressedCount);
            Assert.Equal(8, buffer.LastItem.ObjectReferencesCount);
            // Only the last report can be replaced; an earlier index throws.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => buffer.AddItem(0, 5));
        }

        [Fact]
        public void ReducedReportsCanNoLongerBeRead()
        {
            var buffer = Buffer(1, 1, 2, 3);
            // A base of 1 drops report 0: the expanded count goes from 4 to 3 and report 0 has no
            // compressed index (-1). Report 1 still reads 1, and run 0 now starts at report 1.
            buffer.LinearIndexBase = 1;

            Assert.True(buffer.IsReduced);
            Assert.Equal(3, buffer.ExpandedCount);
            Assert.Equal(-1, buffer.GetCompressedIndices(0).CompressedIndex);
            Assert.Equal(1, buffer[1].ObjectReferencesCount);
            Assert.Equal(1, buffer.GetAtCompressedIndex(0).ReportIndex);
            Assert.Equal(4, buffer.LastChangeCount);
        }

        [Fact]
        public void WrittenReportsAreReadBackWholeOrFromAnIndex()
        {
            var source = Buffer(1, 1, 2, 3, 3);
            var whole = new RealTimeRuntimeFullGcBuffer(0);
            Read(whole, source, false, 0);
            Assert.Equal(source.CompressedCount, whole.CompressedCount);
            for (int i = 0; i < 5; i++)
                Assert.Equal(source[i].ObjectReferencesCount, whole[i].ObjectReferencesCount);

            // An update from report 3 on replaces what the copy held from there.
            var copy = Buffer(1, 1, 2, 4);
            Read(copy, source, true, 3);
            Assert.Equal(5, copy.ExpandedTotalCount);
            Assert.Equal(3, copy[3].ObjectReferencesCount);
            Assert.Equal(2, copy[2].ObjectReferencesCount);
        }

        /// <summary>
        /// Writes the source to a memory stream and reads it into the target with the same current
        /// flag and start index.
        /// </summary>
        private static void Read(RealTimeRuntimeFullGcBuffer target, RealTimeRuntimeFullGcBuffer source, bool current, int index)
        {
            var stream = new MemoryStream();
            source.Write(new BinaryWriter(stream), current, index);
            stream.Position = 0;
            using (var reader = new BufferReader(stream, true, Encoding.UTF8))
                target.Read(reader, current, index);
        }

        [Fact]
        public void ExpansionAppendsNewReportsAndRestartsOnChangedOnes()
        {
            var buffer = Buffer(5, 6);
            // With no included reports, the expansion takes every report.
            var expanded = new ExpandedBuffer<RealTimeRuntimeFullGcBufferItem>(buffer, null, false);

            Assert.False(expanded.IsExpansionUpdated(-1));
            Assert.Equal(BufferModification.Appended, expanded.UpdateExpansion(3));
            // Reports past the buffer's last one hold its last value.
            Assert.Equal(4, expanded.ExpandedCount);
            Assert.Equal(6, expanded[3].ObjectReferencesCount);
            Assert.Equal(BufferModification.None, expanded.UpdateExpansion());

            // Report 2 is 6, the value the expansion already showed for it, so the update only
            // appends.
            buffer.AddItem(2, 6);
            Assert.Equal(BufferModification.Appended, expanded.UpdateExpansion(4));
            // Report 3 becomes 8 instead of the 6 shown, so the expansion is out of date and the
            // next update reports Changed.
            buffer.AddItem(3, 8);
            Assert.False(expanded.IsExpansionUpdated(4));
            Assert.Equal(BufferModification.Changed, expanded.UpdateExpansion());
            Assert.Equal(8, expanded[3].ObjectReferencesCount);
        }

        [Fact]
        public void IncludedReportsPickTheExpandedReports()
        {
            var buffer = Buffer(1, 2, 3, 4);
            buffer.LinearIndexBase = 1;
            // The included reports are 0, 2 and 3, and the expanded index is the position in that
            // list. Report 0 is reduced away, so the expansion starts at index 1: index 1 is
            // report 2 (value 3) and index 2 is report 3 (value 4).
            var expanded = new ExpandedBuffer<RealTimeRuntimeFullGcBufferItem>(buffer, new[] { 0, 2, 3 }, false);
            expanded.UpdateExpansion();

            Assert.Equal(1, expanded.MinExpandedIndex);
            Assert.Equal(2, expanded.ExpandedCount);
            Assert.Equal(3, expanded[1].ObjectReferencesCount);
            Assert.Equal(4, expanded[2].ObjectReferencesCount);
        }

        [Fact]
        public void RemoteEntriesCarryOnlyChangedTypesAndNoResourcesWhenNoneChanged()
        {
            var changed = new AggregatedRealTimeTypeData(new ManagedTypeId(7));
            // True marks this type as changed; the false below leaves type 8 unchanged, so only
            // type 7 is sent.
            changed.AddDelta(new ExtendedSize(3, 120), true);
            var unchanged = new AggregatedRealTimeTypeData(new ManagedTypeId(8));
            unchanged.AddDelta(new ExtendedSize(1, 10), false);
            var sent = new FullAggregatedRealTimeData(12, 4, new[] { changed, unchanged }, new AggregatedRealTimeResourceData[0]);

            var stream = new MemoryStream();
            sent.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            FullAggregatedRealTimeData received;
            using (var reader = new RealTimeDataReader(stream, true))
                received = new FullAggregatedRealTimeData(reader);

            Assert.Equal(12, received.ReportCount);
            Assert.Equal(4, received.AveragingReportsCount);
            AggregatedRealTimeTypeData type = Assert.Single(received.TypeEntries);
            Assert.Equal(7u, type.TypeId.RawValue);
            Assert.Equal(120L, type.TotalBytesCount);
            // With no resource entries sent, the received entries are null rather than empty.
            Assert.Null(received.ResourceEntries);
        }
    }
}
