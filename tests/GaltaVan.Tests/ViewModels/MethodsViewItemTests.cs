using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    /// <summary>
    /// Methods view items: a single callee merged into its caller's row, and small callees merged
    /// into one item.
    /// </summary>
    public class MethodsViewItemTests
    {
        /// <summary>
        /// An allocator for one frame with the given instance count. Bytes are 10 per instance and
        /// unused by these tests.
        /// </summary>
        private static ComparedAllocator Allocator(object frame, int allocated)
        {
            return new ComparedAllocator(frame, ComparedObjectFlags.None)
            {
                CurrentStatistics = CompactComparedInfo.Empty.AddAllocatedInstances(allocated, allocated * 10L)
            };
        }

        /// <summary>
        /// Built the way a pending group is filled: the pending flag is cleared, the allocators are
        /// assigned, and then the children are created.
        /// </summary>
        private static MethodsViewItem Callees(MethodsViewItemSettings settings, params ComparedAllocator[] allocators)
        {
            var group = new MethodsViewItem(MethodsViewItemType.CalledFunctions | MethodsViewItemType.Pending, "...", settings, null);
            group.ClearPending();
            group.AssignChildAllocators(allocators);
            group.UpdateChildItems(true);
            return group;
        }

        [Fact]
        public void ACalleeWithOneCalleeShowsItMergedIntoItsRow()
        {
            var caller = Allocator(SpecialFunction.TruncatedFunction, 100);
            // The only callee carries all 100 instances of its caller.
            caller.SubAllocators.Add(SpecialFunction.SkippedFrames, Allocator(SpecialFunction.SkippedFrames, 100));

            var item = Assert.Single(Callees(new MethodsViewItemSettings(), caller).Children);
            Assert.True(item.MergedWithSingleChild && item.NeedChildUpdate);
            item.UpdateChildItems(true); // as the presenter does when the item is expanded

            Assert.Same(SpecialFunction.SkippedFrames, item.MergedSingleChild.Allocator);
            Assert.Same(item.MergedSingleChild, item.InnermostItem);
            Assert.Equal("[Truncated call stack] > [Skipped frame(s)]", item.MergedShortName);
            Assert.False(item.NeedChildUpdate);
            Assert.Empty(item.Children);
        }

        [Fact]
        public void CalleesBelowTheTresholdAreMergedIntoOneItem()
        {
            // 5% of the 103 instances is about 5.15. The callees with 1 and 2 instances fall below
            // it, and the one with 100 stays.
            var settings = new MethodsViewItemSettings { MergeTreshold = 0.05 };
            var group = Callees(settings, Allocator(SpecialFunction.TruncatedFunction, 100),
                Allocator(SpecialFunction.SkippedFrames, 1), Allocator("native frame", 2));

            // The kept callee comes first and the merged item last.
            Assert.Equal(2, group.Children.Count);
            var merged = group.Children[1];
            Assert.Same(SpecialFunction.MergedFunction, merged.Allocator);
            // 1 + 2 = 3 instances from the two merged callees.
            Assert.Equal(3.0, merged.AllocatedInstancesCount.inclusiveValue);
            Assert.Equal(2, group.MergedAllocatorStacks.Count);
            // Merging leaves the group total unchanged: 100 + 1 + 2.
            Assert.Equal(103.0, group.AllocatedInstancesCount.inclusiveValue);
        }
    }
}
