using System.Reflection;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    // The generation columns of the call stack details (CallStackDetailsItem, filled by the call
    // stacks/methods presenter): a count, a share of the allocated instances, or a rate per second.
    public class CallStackDetailsItemTests
    {
        /// <summary>
        /// The stack has no public setter for its statistics, so the private info field is set by
        /// reflection. Bytes are 10 per instance and unused here.
        /// </summary>
        private static CallStackDetailsItem Item(int allocated, int gen0, MethodsViewItemSettings settings)
        {
            var stack = new ComparedTypeCallStack(null, null, default(ComparedDataFlag));
            var info = CompactComparedInfo.Empty.AddAllocatedInstances(allocated, allocated * 10L).AddGenAllocs(gen0, 0, 0, 0);
            typeof(ComparedInstanceSetCallStack).GetField("info", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stack, info);
            return new CallStackDetailsItem(stack, settings);
        }

        [Fact]
        public void Gen0AllocsCount_InUtilisationMode_IsTheShareOfTheAllocatedInstances()
        {
            // 25 of 100 instances gives 0.25, a fraction rather than a percentage.
            Assert.Equal(0.25, Item(100, 25, new MethodsViewItemSettings { ShowUtilPercent = true }).Gen0AllocsCount);
        }

        [Fact]
        public void Gen0AllocsCount_InUtilisationModeWithoutAllocations_IsTheCount()
        {
            // With zero allocated instances there is no share to take, so the raw count 25 is kept
            // instead of dividing by zero.
            Assert.Equal(25.0, Item(0, 25, new MethodsViewItemSettings { ShowUtilPercent = true }).Gen0AllocsCount);
        }

        [Fact]
        public void Gen0AllocsCount_PerSecond_IsDividedByTheTimeBetweenSnapshots()
        {
            // 25 allocations over 10 gives 2.5.
            Assert.Equal(2.5, Item(100, 25, new MethodsViewItemSettings { ShowPerSec = true, TimeBetweenSnapshots = 10 }).Gen0AllocsCount);
        }
    }
}
