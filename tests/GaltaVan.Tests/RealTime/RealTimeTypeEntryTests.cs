using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.RealTime.Memory;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A type entry collects one GC sample per GC report: a type first seen at a later report gets a
    // zero sample before it, the undisposed and finalized counts run on, and its summary adds up
    // the samples of its types.
    public class RealTimeTypeEntryTests
    {
        [Fact]
        public void GcSamples_AreSeededAccumulatedAndSummed()
        {
            var kind = new ResourceDescriptor(null, 0);
            var entry = new RealTimeTypeEntry(new ManagedType(new ManagedTypeId(1)), 3, kind);
            var summary = new RealTimeTypeSummaryEntry(3, kind);
            var update = new GcDataEntry { instanceCount = 4, totalBytes = 40, undisposedCount = 2, finalizedCount = 1 };

            entry.IncorporateInstantUpdate(ref update);
            entry.AddGcItem(ref update, 3);
            summary.IncorporateGcUpdate(entry);
            summary.CreateAggregateGcBufferItem(3);
            entry.IncorporateInstantUpdate(ref update);
            entry.AddGcItem(ref update, 4);

            Assert.Equal(default(RealTimeTypeGcBufferItem), entry.GcBuffer[2]);
            Assert.Equal(new RealTimeTypeGcBufferItem(2, 1), entry.GcBuffer[3]);
            Assert.Equal(new RealTimeTypeGcBufferItem(4, 2), entry.GcBuffer[4]);
            Assert.Equal(4, entry.DeltaBuffer[4].TotalInstancesCount);
            Assert.Equal(new RealTimeTypeGcBufferItem(2, 1), summary.GcBuffer[3]);
        }
    }
}
