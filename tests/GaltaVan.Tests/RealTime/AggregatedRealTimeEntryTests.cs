using System.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Memory;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A grid row takes from the provider's aggregated data only the value groups flagged as changed
    // (totals with the delta flag, rates with the allocs flag, live counts with the full GC flag);
    // a reset clears the others. Its entries are grouped per buffer, each entry once.
    public class AggregatedRealTimeEntryTests
    {
        private sealed class Row : AggregatedRealTimeInstanceSetEntry
        {
            internal Row() : base(false)
            {
            }
        }

        /// <summary>
        /// Flags twice and a zero byte come first, then the groups in the order FullGc, Delta,
        /// Allocs, each only when flagged. Bytes are ten times the count (5 gives 50), and live
        /// data ends with 1.
        /// </summary>
        private static AggregatedRealTimeEntryData Data(RealTimeFieldFlags changed, int total = 0, int live = 0)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)changed);
            writer.Write((byte)changed);
            writer.Write((byte)0);
            if ((changed & RealTimeFieldFlags.FullGc) != 0)
            {
                writer.Write(live);
                writer.Write(live * 10L);
                writer.Write(1);
            }
            if ((changed & RealTimeFieldFlags.Delta) != 0)
            {
                writer.Write(total);
                writer.Write(total * 10L);
            }
            if ((changed & RealTimeFieldFlags.Allocs) != 0)
            {
                writer.Write(1.5);
                writer.Write(15.0);
            }
            stream.Position = 0;
            return new AggregatedRealTimeEntryData(new BinaryReader(stream));
        }

        [Fact]
        public void Update_TakesChangedGroups_AndResetClearsTheRest()
        {
            var row = new Row();
            int updates = 0;
            row.PropertiesUpdated += (s, e) => updates++;

            // The second argument true resets the row, so live counts not in this data stay null.
            row.Update(Data(RealTimeFieldFlags.Delta | RealTimeFieldFlags.Allocs, total: 5), true);
            Assert.Equal(5, row.TotalInstancesCount);
            Assert.Equal(50L, row.TotalBytesCount);
            Assert.Equal(15.0, row.BytesPerSec);
            Assert.Null(row.LiveInstancesCount);

            // Without a reset, the totals from the previous update are kept.
            row.Update(Data(RealTimeFieldFlags.FullGc, live: 3), false);
            Assert.Equal(3, row.LiveInstancesCount);
            Assert.Equal(1, row.DisposedInstancesCount);
            Assert.Equal(5, row.TotalInstancesCount);

            row.Update(Data(RealTimeFieldFlags.FullGc, live: 3), true);
            // A reset whose data holds only FullGc clears totals and rates.
            Assert.Null(row.TotalInstancesCount);
            Assert.Null(row.AllocsPerSec);
            // One PropertiesUpdated per Update.
            Assert.Equal(3, updates);
        }

        [Fact]
        public void Add_GroupsEntriesPerBuffer_AndIgnoresRepeats()
        {
            var row = new Row();
            var kind = new ResourceDescriptor(null, 0);
            var first = new RealTimeTypeEntry(new ManagedType(new ManagedTypeId(1)), 0, kind);
            var second = new RealTimeTypeEntry(new ManagedType(new ManagedTypeId(2)), 0, kind);
            var buffer = new RealTimeBufferData(null);

            row.Add(first, buffer);
            row.Add(first, buffer);
            // Adding the same entry to the same buffer twice changes nothing the second time.
            Assert.Equal(1, row.Version);

            row.Add(second, buffer);
            row.Add(second, new RealTimeBufferData(null));
            // Two groups, one per buffer; the first buffer's group holds both entries.
            Assert.Equal(3, row.Version);
            Assert.Equal(2, row.Count);
            Assert.Equal(2, row[0].Count);
        }
    }
}
