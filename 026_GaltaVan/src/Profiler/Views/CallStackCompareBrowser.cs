/*
 * Presents compared call stacks in a sortable browser. It supplies the sort fields and
 * details-panel lines for each analysis mode, a comparer, and a lookup of a matching call stack. A
 * CallStackNavigator is kept in step with the selected entry, and the group-by selector offers the
 * values 1, 5, 10, 20 and -1, starting on -1. SortOptionValue reads the view's RamSeconds text
 * before the selected group item, and FindCallStackEntry passes it as the comparison level when
 * scanning the active entries. Changing the selected time interval or the frame visibility setting
 * reloads the entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using K;
using g;


namespace Profiler.Views
{
	/// <summary>
	/// This class is responsible for presenting the compared call stack data in a call stack browser.
	/// </summary>
    public abstract class CallStackCompareBrowser : SortableProfilerBrowser<ComparedInstanceSetCallStack>, IBrowser, IEntryBrowser<ComparedInstanceSetCallStack>, IEntryList<ComparedInstanceSetCallStack>, IComparisonView, IDisposable
	{
        /// <summary>
        /// Values for the group-by selector, in display order; the constructor selects the last
        /// one, -1.
        /// </summary>
        private static readonly int[] sortOptionValues = new int[] { 1, 5, 10, 20, -1 };

        /// <summary>
        /// Follows the selected call stack. It is assigned in the constructor only after the base
        /// constructor has run, and is disposed together with this browser.
        /// </summary>
        private CallStackNavigator navigator;

        public event EventHandler SortOptionChanged;

		#region Public interface

		/// <summary>
		/// GroupBy turns each value into a CallStackSortOption, and the list is shared read-only
		/// with the view. The time interval handler added here is detached again in Dispose.
		/// </summary>
		protected CallStackCompareBrowser(MainPresenter mainPresenter, BrowserView view, ProgressView progressView)
            : base(mainPresenter, view, progressView)
        {
            navigator = new CallStackNavigator( this.profileModel, SnapshotNavigator, view.InstanceSummaryView );

            ReadOnlyCollection<CallStackSortOption> primaryGroupByItems
                = new ReadOnlyCollection<CallStackSortOption>( Array.ConvertAll<int, CallStackSortOption>( sortOptionValues, GroupBy ) );

            view.GroupByItems = primaryGroupByItems;
            view.SelectedGroupItem = primaryGroupByItems[primaryGroupByItems.Count - 1];

            view.InvokeSelectedTimeIntervalChanged += new EventHandler( view_SelectedTimeIntervalChanged );
        }

        /// <summary>
        /// An entry passes the text filter only when NumberFormatter gives it a sort value above
        /// zero; zero or negative values hide it.
        /// </summary>
        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string text)
        {
            return NumberFormatter.GetSortValue(entry, text) > 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing the navigator's selection stops it from pointing at a call stack from the data
        /// that was just reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.navigator.SelectedCallStack = null;
        }

        /// <summary>
        /// Scans ActiveEntries in order and returns the first call stack that profilerStatistics
        /// treats as equal at the current SortOptionValue level and frame visibility. It returns
        /// null for a null argument, for missing statistics, or when nothing matches. Only active
        /// entries are searched, so an entry hidden by the filter is never found.
        /// </summary>
        public ComparedInstanceSetCallStack FindCallStackEntry(CallStack otherCallStack)
        {
            if (otherCallStack != null && profilerStatistics != null)
            {
                int level = SortOptionValue;
                foreach (ComparedInstanceSetCallStack callStack in ActiveEntries)
                {
                    if (profilerStatistics.CallStacksEquals(callStack.CallStack, 
                        otherCallStack, level, AppSettings.FramesVisibilityLevel))
                        return callStack;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by the entry's call stack rather than by the entry object, so an entry from
        /// another list can locate its counterpart here.
        /// </summary>
        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack entry)
        {
            if (entry != null)
                return FindCallStackEntry(entry.CallStack);

            return null;
        }


        /// <summary>
        /// After the base details update, the navigator is pointed at the entry's call stack, or
        /// cleared for a null entry. The null check on navigator covers any call made before the
        /// constructor assigns it.
        /// </summary>
        protected override void UpdateEntry(ComparedInstanceSetCallStack entry)
        {
            base.UpdateEntry(entry);

            ComparedInstanceSetCallStack selCs = entry;
            
            if (navigator != null)
                navigator.SelectedCallStack = selCs != null ? selCs.CallStack : null;
        }

        #endregion

        #region Private/protected Methods

        /// <summary>
        /// The cast holds because the constructor only accepts a BrowserView.
        /// </summary>
        private BrowserView view
        {
            get
            {
                return (BrowserView)BrowserView;
            }
        }

        /// <summary>
        /// The RamSeconds text wins when it parses as an integer; otherwise the selected group
        /// item's value is used, or -1 when no item is selected. The explicit -1 is needed because
        /// TryParse leaves 0 on failure. Example: RamSeconds "7" gives 7 whatever item is selected,
        /// while unparsable text with item 10 selected gives 10.
        /// </summary>
        public int SortOptionValue
        {
            get
            {
                int result = -1;
                bool valueFound = false;
                if (Int32.TryParse(view.RamSeconds, out result))
                {
                    valueFound = true;
                }
                else
                {
                    result = -1;
                }

                if (!valueFound)
                {
                    CallStackSortOption groupBy = view.SelectedGroupItem;
                    if (groupBy != null)
                        result = groupBy.Value;
                }
                return result;
            }
            // Does nothing if the value already matches. Otherwise it selects the group item with
            // that value; a value outside 1, 5, 10, 20 and -1, such as 3, is written as invariant
            // text into RamSeconds instead.
            set
            {
                if (value != SortOptionValue)
                {
                    foreach (CallStackSortOption callStackGroupBy in view.GroupByItems)
                    {
                        if (callStackGroupBy.Value == value)
                        {
                            view.SelectedGroupItem = callStackGroupBy;
                            return;
                        }
                    }

                    view.RamSeconds = value.ToString(Culture.Invariant);
                }
            }
        }

        /// <summary>
        /// Falls back to FunctionVisibilityLevel.All when no settings object is present.
        /// </summary>
        public FunctionVisibilityLevel LocalizedStrings
        {
            get
            {
                if (AppSettings == null)
                    return FunctionVisibilityLevel.All;

                return AppSettings.FramesVisibilityLevel;
            }
        }

        /// <summary>
        /// Sorting uses CallStackComparer for the chosen field and direction.
        /// </summary>
        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string fieldName, bool descending)
        {
            return new CallStackComparer(fieldName, descending);
        }

        /// <summary>
        /// A change to FramesVisibilityLevel reloads the entries; that level is also used when
        /// FindCallStackEntry compares call stacks.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            if (e.PropertyName == "FramesVisibilityLevel")
            {
                RetrieveAndUpdateEntries();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Base disposal runs first, then the navigator is disposed and the time interval handler
        /// is detached.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            navigator.Dispose();
            view.InvokeSelectedTimeIntervalChanged -= view_SelectedTimeIntervalChanged;
        }

        #endregion


        #region Alternate Analysis Types

        /// <summary>
        /// Without dispose allocation data, this mode shows the standard fields with
        /// AssociateUnderMouse off. Example: with dispose data present, no new-and-removed data, no
        /// allocation info, and heap utilization and leaks off, the configurable fields are
        /// LiveInstancesCount and DisposedInstancesCount, and the only non-configurable field is
        /// LiveBytesCount.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> configurableFields, List<string> nonConfigurableFields)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardSortEntries(configurableFields, nonConfigurableFields, false);
                return;
            }

            bool newAndRemovedData = profileModel.HasNewAndRemovedData;

            configurableFields.Add("LiveInstancesCount");
            configurableFields.Add("DisposedInstancesCount");
            if (HasAllocationInfo)
                configurableFields.Add("DeltaUndisposedInstancesCount");

            if (newAndRemovedData)
                nonConfigurableFields.Add("NewLiveInstancesCount");
            nonConfigurableFields.Add("LiveBytesCount");
            if (newAndRemovedData)
                nonConfigurableFields.Add("NewLiveBytesCount");

            if (HasAllocationInfo)
            {
                nonConfigurableFields.Add("AllocatedInstancesCount");
                nonConfigurableFields.Add("AllocatedBytesCount");
            }

            // Heap-utilization and leak fields are appended as extra non-configurable columns,
            // each only when its own Include… check passes.
            if (IncludeHeapUtilizationAllocs)
            {
                nonConfigurableFields.Add("Gen0AllocsCount");
                nonConfigurableFields.Add("Gen1AllocsCount");
                nonConfigurableFields.Add("Gen2AllocsCount");
                nonConfigurableFields.Add("LargeAllocsCount");

                nonConfigurableFields.Add("UnreachableInstancesCount");
                nonConfigurableFields.Add("UnreachableBytesCount");
            }

            if (IncludeMemLeakAllocs)
            {
                nonConfigurableFields.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Uses the same fallback as the dispose mode. IncludeHeapUtilizationAllocs already implies
        /// HasAllocationInfo, so the allocation fields need no further check here. The new-live
        /// fields are added unconditionally here, unlike in the dispose and leak modes.
        /// </summary>
        protected override void AppendHeapUtilizationSortEntries(List<string> configurableFields, List<string> nonConfigurableFields)
        {
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardSortEntries(configurableFields, nonConfigurableFields, false);
                return;
            }
            configurableFields.Add("AllocatedInstancesCount");
            configurableFields.Add("Gen0AllocsCount");
            configurableFields.Add("Gen1AllocsCount");
            configurableFields.Add("Gen2AllocsCount");
            configurableFields.Add("LargeAllocsCount");

            configurableFields.Add("LiveInstancesCount");
            configurableFields.Add("UnreachableInstancesCount");
            configurableFields.Add("UnreachableBytesCount");
            nonConfigurableFields.Add("LiveBytesCount");
            nonConfigurableFields.Add("NewLiveInstancesCount");
            nonConfigurableFields.Add("NewLiveBytesCount");
            nonConfigurableFields.Add("AllocatedBytesCount");

            if (IncludeDisposeAllocs)
            {
                nonConfigurableFields.Add("DisposedInstancesCount");
                nonConfigurableFields.Add("DeltaUndisposedInstancesCount");
            }

            if (IncludeMemLeakAllocs)
            {
                nonConfigurableFields.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// With no comparison call stacks, both lists stay empty. The local instanceCallStacks is
        /// read from the model for this call. The dispose and heap-utilization extras depend on the
        /// ShowDispose and ShowHeapUtilization toggles alone rather than on the Include… checks.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> configurableFields, List<string> nonConfigurableFields)
        {
            if (!profileModel.HasComparisonCallStacks)
                return;

            bool newAndRemovedData = profileModel.HasNewAndRemovedData;
            bool instanceCallStacks = profileModel.HasInstanceCallStacks;

            if (instanceCallStacks)
            {
                configurableFields.Add("LiveInstancesCount");
                configurableFields.Add("MemoryLeakInstancesCount");

                if (newAndRemovedData)
                    nonConfigurableFields.Add("NewLiveInstancesCount");
                nonConfigurableFields.Add("LiveBytesCount");
                if (newAndRemovedData)
                    nonConfigurableFields.Add("NewLiveBytesCount");
            }

            if (HasAllocationInfo)
            {
                nonConfigurableFields.Add("AllocatedInstancesCount");
                nonConfigurableFields.Add("AllocatedBytesCount");
            }

            if (ShowDispose)
            {
                if (instanceCallStacks)
                    nonConfigurableFields.Add("DisposedInstancesCount");

                if (HasAllocationInfo)
                    nonConfigurableFields.Add("DeltaUndisposedInstancesCount");
            }

            if (ShowHeapUtilization)
            {
                nonConfigurableFields.Add("Gen0AllocsCount");
                nonConfigurableFields.Add("Gen1AllocsCount");
                nonConfigurableFields.Add("Gen2AllocsCount");
                nonConfigurableFields.Add("LargeAllocsCount");

                nonConfigurableFields.Add("UnreachableInstancesCount");
                nonConfigurableFields.Add("UnreachableBytesCount");
            }
        }

        /// <summary>
        /// pri and sec receive the primary and secondary details lines, and GroupBreak separates
        /// groups within each. Without dispose allocation data the standard lines are shown; when
        /// instanceCallStacks is false, nothing is added at all.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder pri, InfoBuilder sec)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(pri, sec, false);
                return;
            }

            if (instanceCallStacks)
            {
                pri.AddWithValuePercent("LiveInstancesCount");
                pri.AddWithValuePercent("DisposedInstancesCount");
                // A narrow details panel gets a group break after the first two lines.
                if (NarrowDetailsInfo)
                    pri.GroupBreak();

                if (HasAllocationInfo)
                {
                    pri.AddWithValuePercent("DeltaUndisposedInstancesCount");
                    pri.GroupBreak();
                }

                if (newAndRemovedData)
                    sec.AddWithValuePercent("NewLiveInstancesCount");
                sec.AddWithValuePercent("LiveBytesCount");
                if (newAndRemovedData)
                    sec.AddWithValuePercent("NewLiveBytesCount");
                sec.GroupBreak();

                if (HasAllocationInfo)
                {
                    sec.AddWithValuePercent("AllocatedInstancesCount");
                    sec.AddWithValuePercent("AllocatedBytesCount");
                    sec.GroupBreak();
                }

                if (IncludeHeapUtilizationAllocs)
                {
                    sec.AddWithValuePercent("Gen0AllocsCount");
                    // The generation 1, generation 2 and large-heap lines get explicit labels,
                    // while Gen0AllocsCount keeps the default label.
                    sec.AddLabeledWithValuePercent("Gen #1", "Gen1AllocsCount");
                    sec.AddLabeledWithValuePercent("Gen #2", "Gen2AllocsCount");
                    sec.AddLabeledWithValuePercent("Large heap", "LargeAllocsCount");
                    sec.GroupBreak();

                    sec.AddWithValuePercent("UnreachableInstancesCount");
                    sec.AddWithValuePercent("UnreachableBytesCount");
                    sec.GroupBreak();
                }

                if (IncludeMemLeakAllocs)
                {
                    sec.AddWithValuePercent("MemoryLeakInstancesCount");
                }
            }
        }
        
        /// <summary>
        /// The lines mirror AppendHeapUtilizationSortEntries, with allocation and generation counts
        /// in the primary column. The new-live lines and their group break appear only with
        /// new-and-removed data.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder pri, InfoBuilder sec)
        {
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardViewInfo(pri, sec, false);
                return;
            }
            
            pri.AddWithValuePercent("AllocatedInstancesCount");
            if (NarrowDetailsInfo)
                pri.GroupBreak();
            
            pri.AddWithValuePercent("Gen0AllocsCount");
            pri.AddLabeledWithValuePercent("Gen #1", "Gen1AllocsCount");
            pri.AddLabeledWithValuePercent("Gen #2", "Gen2AllocsCount");
            pri.AddLabeledWithValuePercent("Large heap", "LargeAllocsCount");
            pri.GroupBreak();

            pri.AddWithValuePercent("LiveInstancesCount");
            pri.AddWithValuePercent("UnreachableInstancesCount");
            pri.AddWithValuePercent("UnreachableBytesCount");

            sec.AddWithValuePercent("LiveBytesCount");

            if (newAndRemovedData)
            {
                sec.AddWithValuePercent("NewLiveInstancesCount");
                sec.AddWithValuePercent("NewLiveBytesCount");
                sec.GroupBreak();
            }

            sec.AddWithValuePercent("AllocatedBytesCount");
            sec.GroupBreak();

            if (IncludeDisposeAllocs)
            {
                sec.AddWithValuePercent("DisposedInstancesCount");
                sec.AddWithValuePercent("DeltaUndisposedInstancesCount");
                sec.GroupBreak();
            }

            if (IncludeMemLeakAllocs)
            {
                sec.AddWithValuePercent("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Unlike the other two modes, this method has no fallback, so the live and leak lines are
        /// always added. The remaining groups depend on HasAllocationInfo and the Include… checks.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder pri, InfoBuilder sec)
        {
            pri.AddWithValuePercent("LiveInstancesCount");
            pri.AddWithValuePercent("MemoryLeakInstancesCount");

            if (newAndRemovedData)
                sec.AddWithValuePercent("NewLiveInstancesCount");
            sec.AddWithValuePercent("LiveBytesCount");
            if (newAndRemovedData)
                sec.AddWithValuePercent("NewLiveBytesCount");
            sec.GroupBreak();

            if (HasAllocationInfo)
            {
                sec.AddWithValuePercent("AllocatedInstancesCount");
                sec.AddWithValuePercent("AllocatedBytesCount");
                sec.GroupBreak();
            }

            if (IncludeDisposeAllocs)
            {
                sec.AddWithValuePercent("DisposedInstancesCount");
                if (HasAllocationInfo)
                    sec.AddWithValuePercent("DeltaUndisposedInstancesCount");

                sec.GroupBreak();
            }

            if (IncludeHeapUtilizationAllocs)
            {
                sec.AddWithValuePercent("Gen0AllocsCount");
                sec.AddLabeledWithValuePercent("Gen #1", "Gen1AllocsCount");
                sec.AddLabeledWithValuePercent("Gen #2", "Gen2AllocsCount");
                sec.AddLabeledWithValuePercent("Large heap", "LargeAllocsCount");
                sec.GroupBreak();

                sec.AddWithValuePercent("UnreachableInstancesCount");
                sec.AddWithValuePercent("UnreachableBytesCount");
            }
        }
        #endregion

        /// <summary>
        /// Entries are reloaded before SortOptionChanged is raised, so subscribers see the
        /// refreshed list.
        /// </summary>
        private void view_SelectedTimeIntervalChanged(object sender, EventArgs e)
        {
            RetrieveAndUpdateEntries();
            if( SortOptionChanged != null )
                SortOptionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converter used with Array.ConvertAll to wrap each raw group-by value.
        /// </summary>
        private static CallStackSortOption GroupBy(int value)
        {
            return new CallStackSortOption(value);
        }
    #endregion

        /// <summary>
        /// Orders call stacks by the numeric value NumberFormatter gives for one field, largest
        /// first.
        /// </summary>
        private sealed class CallStackComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private readonly string filter;
            private readonly bool descending;

            internal CallStackComparer(string filter, bool descending)
            {
                this.filter = filter;
                this.descending = descending;
            }

            /// <summary>
            /// Larger values sort first: x = 3 and y = 5 return 1, which places y ahead of x. If
            /// either value is null, both lifted comparisons are false, so the pair counts as
            /// equal.
            /// </summary>
            public int Compare(ComparedInstanceSetCallStack x, ComparedInstanceSetCallStack y)
            {
                double? xValue = NumberFormatter.GetFieldValue(x, filter, false, TimeSpan.Zero, false, descending);
                double? yValue = NumberFormatter.GetFieldValue(y, filter, false, TimeSpan.Zero, false, descending);

                if (xValue < yValue)
                    return 1;
                if (xValue > yValue)
                    return -1;
                return 0;
            }
        }
    }
}
