/*
 * Shows the call stacks of a fixed set of type instances, identified by the ids given to the
 * constructor. Entries are fetched synchronously from Number using those ids and the selected
 * level. The sort-entry and view-info overrides split the count fields between a primary list and
 * a full list for each view mode. The dispose and leak-assertion modes fall back to the standard
 * layout when their allocation kind is excluded, and heap utilization always uses the standard
 * layout. CreateInfoBuilder casts the first entry to ComparedTypeCallStack, so every set this view
 * shows must start with that type.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
    /// <summary>
    /// Call stack browser that encapsulates the functionality specific to the type instances in an instance set.
    /// </summary>
    public partial class ComparedInstanceListView : ComparedCallStackBrowser
    {
        /// <summary>
        /// Initializes a new instance of the ComparedInstanceListView class.
        /// </summary>
        /// <param name="presenter">Main presenter.</param>
        /// <param name="view">Browser view that hosts this browser.</param>
        /// <param name="tii">Instance ids.</param>
        public ComparedInstanceListView(IMainPresenter presenter, ProfilerBrowserView view, TypeInstanceId[] tii)
            : base(presenter, view, null)
        {
            // The ids are kept for every later retrieval; the base constructor receives null for
            // its third argument.
            set = tii;
        }

        /// <summary>
        /// Returns false, so this browser does not use asynchronous retrieval.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return false;
            }
        }

        protected override IList<ComparedInstanceSetCallStack> RetrieveEntries()
        {
            // Passes the same id array on every call, so only SelectedLevel changes what comes
            // back.
            return Number.GetTypeInstancesCallStacks(set, SelectedLevel);
        }

        protected override void AppendStandardSortEntries(List<String> primarySortOrder, List<String> allSortOrder,
            bool firstInSet)
        {
            // When Number has no instance call stacks, neither list gets any entries.
            if (Number.HasInstanceCallStacks)
            {
                primarySortOrder.Add("LiveInstancesCount");
                if (IsCompareDiff)
                    primarySortOrder.Add("NewLiveInstancesCount");
                // firstInSet decides where the byte, dispose and leak counts go; for example, with
                // firstInSet false, compare-diff on, dispose on and leak off, primary gets
                // LiveInstancesCount and NewLiveInstancesCount, and the full list gets
                // LiveBytesCount, NewLiveBytesCount and DisposedInstancesCount.
                List<string> output = firstInSet ? primarySortOrder : allSortOrder;
                output.Add("LiveBytesCount");
                if (IsCompareDiff)
                    output.Add("NewLiveBytesCount");
                if (IncludeDisposeAllocs)
                    output.Add("DisposedInstancesCount");
                if (IncludeMemLeakAllocs)
                    output.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendDisposeSortEntries(List<String> primarySortOrder, List<string> allSortOrder)
        {
            // Without dispose allocations this mode has nothing of its own to show, so it uses the
            // standard layout with firstInSet false.
            if (!IncludeDisposeAllocs)
            {
                AppendStandardSortEntries(primarySortOrder, allSortOrder, false);
                return;
            }
            // If dispose allocations are included but ShowInstances is false, both lists stay
            // empty.
            if (ShowInstances)
            {
                primarySortOrder.Add("LiveInstancesCount");
                primarySortOrder.Add("DisposedInstancesCount");
                if (IsCompareDiff)
                    allSortOrder.Add("NewLiveInstancesCount");
                allSortOrder.Add("LiveBytesCount");
                if (IsCompareDiff)
                    allSortOrder.Add("NewLiveBytesCount");
                if (IncludeMemLeakAllocs)
                    allSortOrder.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendHeapUtilizationSortEntries(List<String> primarySortOrder, List<String> allSortOrder)
        {
            // Heap utilization has no fields of its own here; it reuses the standard layout with
            // firstInSet false.
            AppendStandardSortEntries(primarySortOrder, allSortOrder, false);
        }

        protected override void AppendLeakAssertionSortEntries(List<String> primarySortOrder, List<String> allSortOrder)
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardSortEntries(primarySortOrder, allSortOrder, false);
                return;
            }
            // In this mode the leak count is promoted next to the live count, and the dispose
            // count moves down to the full list.
            primarySortOrder.Add("LiveInstancesCount");
            primarySortOrder.Add("MemoryLeakInstancesCount");
            if (IsCompareDiff)
                allSortOrder.Add("NewLiveInstancesCount");
            allSortOrder.Add("LiveBytesCount");
            if (IsCompareDiff)
                allSortOrder.Add("NewLiveBytesCount");
            if (IncludeDisposeAllocs)
                allSortOrder.Add("DisposedInstancesCount");
        }

        protected override void AppendStandardViewInfo(InfoBuilder primaryInfoBuilder, InfoBuilder allInfoBuilder, bool firstInSet)
        {
            // Unlike the sort entries, these fields are added without checking
            // Number.HasInstanceCallStacks.
            primaryInfoBuilder.AddField("LiveInstancesCount");
            if (IsCompareDiff)
                primaryInfoBuilder.AddField("NewLiveInstancesCount");
            // In narrow layouts, a separator closes off the primary group.
            if (NarrowDetailsInfo)
                primaryInfoBuilder.AddSeparator();

            // Uses the same firstInSet routing as AppendStandardSortEntries, so the sort entries
            // and the info fields stay in matching places.
            InfoBuilder output = firstInSet ? primaryInfoBuilder : allInfoBuilder;

            output.AddField("LiveBytesCount");
            if (IsCompareDiff)
                output.AddField("NewLiveBytesCount");
            // Each group ends with a separator except the final leak field, which has nothing
            // after it.
            output.AddSeparator();

            if (IncludeDisposeAllocs)
            {
                output.AddField("DisposedInstancesCount");
                output.AddSeparator();
            }

            if (IncludeMemLeakAllocs)
                output.AddField("MemoryLeakInstancesCount");
        }

        protected override void AppendDisposeViewInfo(InfoBuilder primaryInfoBuilder, InfoBuilder allInfoBuilder)
        {
            // Falls back to the standard layout, with firstInSet false, when dispose allocations
            // are excluded.
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(primaryInfoBuilder, allInfoBuilder, false);
                return;
            }
            primaryInfoBuilder.AddField("LiveInstancesCount");
            primaryInfoBuilder.AddField("DisposedInstancesCount");
            if (NarrowDetailsInfo)
                primaryInfoBuilder.AddSeparator();
            if (IsCompareDiff)
                allInfoBuilder.AddField("NewLiveInstancesCount");

            allInfoBuilder.AddField("LiveBytesCount");
            if (IsCompareDiff)
                allInfoBuilder.AddField("NewLiveBytesCount");
            allInfoBuilder.AddSeparator();

            // The leak count is last and gets no trailing separator.
            if (IncludeMemLeakAllocs)
                allInfoBuilder.AddField("MemoryLeakInstancesCount");
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder primaryInfoBuilder, InfoBuilder allInfoBuilder)
        {
            AppendStandardViewInfo(primaryInfoBuilder, allInfoBuilder, false);
        }

        protected override void AppendLeakAssertionViewInfo(InfoBuilder primaryInfoBuilder, InfoBuilder allInfoBuilder)
        {
            // Falls back to the standard layout, with firstInSet false, when memory-leak
            // allocations are excluded.
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardViewInfo(primaryInfoBuilder, allInfoBuilder, false);
                return;
            }
            primaryInfoBuilder.AddField("LiveInstancesCount");
            primaryInfoBuilder.AddField("MemoryLeakInstancesCount");
            if (IsCompareDiff)
                allInfoBuilder.AddField("NewLiveInstancesCount");

            allInfoBuilder.AddField("LiveBytesCount");
            if (IsCompareDiff)
                allInfoBuilder.AddField("NewLiveBytesCount");
            allInfoBuilder.AddSeparator();

            // The dispose count comes last here, with its own separator, which mirrors the
            // standard layout.
            if (IncludeDisposeAllocs)
            {
                allInfoBuilder.AddField("DisposedInstancesCount");
                allInfoBuilder.AddSeparator();
            }
        }

        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack first, TimeSpan now,
            bool wide, bool forCallStack)
        {
            // The cast throws InvalidCastException when the first entry is not a
            // ComparedTypeCallStack; now, wide and forCallStack are passed through unchanged.
            return new TypeInfoBuilder((ComparedTypeCallStack)first, now, wide, forCallStack);
        }
    }
}
