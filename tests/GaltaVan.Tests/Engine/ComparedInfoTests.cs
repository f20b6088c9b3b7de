/*
 * The tests fill a MutableCompactComparedInfo, turn it into stored CompactComparedInfo values by
 * CreatePartialInfo, Add or the copy constructor, and check the counts and the flag groups each
 * result claims.
 */
using GaltaVan.Profiler.Memory;
using Xunit;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// The per-type counters of a comparison: the mutable accumulator that the comparer fills while
    /// it walks the instances, and the compact infos it is stored and summed as.
    /// </summary>
    public class ComparedInfoTests
    {
        [Fact]
        public void AccumulatedCountsAreStoredInTheSmallestFormThatHoldsThem()
        {
            var counts = new MutableCompactComparedInfo();
            // Both add methods return the accumulator itself, so calls can be chained.
            Assert.Same(counts, counts.AddInstance(InstanceState.Reachable, 100));
            Assert.Same(counts, counts.AddAllocatedInstances(2, 300));

            CompactComparedInfo stored = counts.CreatePartialInfo();

            // A reachable instance sets the Instance group and the allocation the Alloc group; no
            // unreachable instance was added.
            Assert.Equal(ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc, stored.Flags);
            Assert.Equal(1, stored.LiveInstancesCount);
            Assert.Equal(100, stored.LiveBytesCount);
            Assert.Equal(2, stored.AllocatedInstancesCount);
            Assert.Equal(300, stored.AllocatedBytesCount);
            Assert.Equal(0, stored.UnreachableInstancesCount);
            Assert.True(stored.Equals(counts));
        }

        [Fact]
        public void SummingLeavesTheSharedEmptyInfoAndTheAddendAlone()
        {
            var counts = new MutableCompactComparedInfo();
            counts.AddInstance(InstanceState.Disposed, 40);

            // Add yields a sum without changing its operands: one disposed instance of 40 bytes
            // added twice gives 2 instances and 80 bytes.
            CompactComparedInfo sum = CompactComparedInfo.Empty.Add(counts).Add(counts);

            Assert.Equal(2, sum.UnreachableInstancesCount);
            Assert.Equal(80, sum.UnreachableBytesCount);
            Assert.Equal(1, counts.UnreachableInstancesCount);
            Assert.Equal(0, CompactComparedInfo.Empty.UnreachableInstancesCount);
        }

        [Fact]
        public void ACopyClaimsOnlyTheGroupsThatHoldData()
        {
            var counts = new MutableCompactComparedInfo();
            counts.AddInstance(InstanceState.Reachable, 100);

            // Only the Instance group holds data, so neither the copy nor the sum claims Alloc.
            Assert.Equal(ComparedInfoFlags.Instance, new MutableCompactComparedInfo(counts).CreatePartialInfo().Flags);
            Assert.Equal(ComparedInfoFlags.Instance, CompactComparedInfo.Empty.Add(counts).Flags);
        }
    }
}
