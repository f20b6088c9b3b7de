/*
 * Presents the call stacks of a snapshot comparison as a sortable, filterable list, and shows the
 * frames of the selected stack in a separate CallStackPresenter. The constructor builds that
 * presenter and the stack-depth choices, then listens to the view model. A change of the selected
 * depth rebuilds the entries and raises StackDepthChanged. Choosing an entry pushes its call stack
 * into the frames presenter. Which sort fields are offered and how the details panel is laid out
 * depend on the comparison kind and on the dispose, heap-utilization, memory-leak and allocation
 * flags. Dispose detaches the view-model handler and disposes the frames presenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Application.Util;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Each list entry is a ComparedInstanceSetCallStack. The base browser does the sorting and
    /// filtering through the CreateComparer, FilterEntry and UpdateEntry overrides below.
    /// </summary>
    public abstract class ComparedCallStackBrowser : SortableProfilerBrowser<ComparedInstanceSetCallStack>, IComparedCallStackBrowser
    {
        /// <summary>
        /// These depths are offered in the depth picker in this order. The constructor selects the
        /// last value, -1, by default, and -1 is also what the StackDepth getter returns when
        /// neither the text nor a selected item gives a depth.
        /// </summary>
        private static readonly int[] StackDepths = new int[] { 1, 5, 10, 20, -1 };

        /// <summary>
        /// Owned by this browser. It is created in the constructor, fed a call stack in
        /// UpdateEntry, cleared in Reset and disposed in Dispose.
        /// </summary>
        private CallStackPresenter m_callStackPresenter;

        protected ComparedCallStackBrowser(ProfilerMainPresenter mainPresenter, CallStacksBrowserViewModel browserView)
            : base(mainPresenter, browserView)
        {
            this.m_callStackPresenter = new CallStackPresenter(this.Comparison, this.SnapshotNavigator, browserView.FramesView, this.Application?.DecompilerService);

            // Array.ConvertAll keeps the order of StackDepths, so the items are 1, 5, 10, 20, -1.
            // The read-only wrapper stops other code from adding or removing choices.
            ReadOnlyCollection<StackDepthItem> stackDepthItems = new ReadOnlyCollection<StackDepthItem>(Array.ConvertAll(
                StackDepths, depth => new StackDepthItem(depth)));

            browserView.StackDepthItems = stackDepthItems;
            // Selects the last item, depth -1. This happens before the PropertyChanged
            // subscription below, so it does not trigger a refresh or StackDepthChanged while the
            // browser is still being built.
            browserView.SelectedStackDepthItem = stackDepthItems[stackDepthItems.Count - 1];

            // From this point on, each change of SelectedStackDepthItem rebuilds the entries
            // through browserView_PropertyChanged. Dispose removes this handler again.
            browserView.PropertyChanged += this.browserView_PropertyChanged;
        }

        /// <summary>
        /// Raised when the stack depth value has been changed.
        /// </summary>
        public event EventHandler StackDepthChanged;

        /// <summary>
        /// Gets the current visible function level.
        /// </summary>
        public FunctionVisibilityLevel FunctionVisibilityLevel
        {
            get
            {
                // With no presenter settings, every frame counts as visible.
                if (this.PresenterSettings == null)
                    return FunctionVisibilityLevel.All;

                return this.PresenterSettings.FramesVisibilityLevel;
            }
        }

        /// <summary>
        /// Gets or sets the current stack depth.
        /// </summary>
        public int StackDepth
        {
            // Text the user typed takes precedence over the picker. For example, text "7" gives 7
            // even when 20 is selected. Text "abc" or empty text falls back to the selected item's
            // depth. With no selected item either, the result is -1.
            get
            {
                int stackDepth = -1;

                bool isValidText = false;
                if (int.TryParse(this.BrowserViewModel.StackDepthText, out stackDepth))
                {
                    isValidText = true;
                }
                else
                {
                    // A failed int.TryParse leaves 0 in the out value, so it is reset here to -1
                    // rather than reporting depth 0.
                    stackDepth = -1;
                }

                if (!isValidText && this.BrowserViewModel.SelectedStackDepthItem != null)
                {
                    stackDepth = this.BrowserViewModel.SelectedStackDepthItem.StackDepth;
                }

                return stackDepth;
            }
            set
            {
                // The value is compared with the effective depth, meaning the text first and then
                // the selection, so setting the current depth changes nothing.
                if (value != this.StackDepth)
                {
                    foreach (StackDepthItem item in this.BrowserViewModel.StackDepthItems)
                    {
                        // When the value is one of the predefined depths, only the selection is
                        // changed. That change raises SelectedStackDepthItem, which rebuilds the
                        // entries through this class's handler. The text is left as it was.
                        if (item.StackDepth == value)
                        {
                            this.BrowserViewModel.SelectedStackDepthItem = item;
                            return;
                        }
                    }

                    // Any other depth, for example 7, is written as text in the profiler's current
                    // culture. This class's handler reacts only to SelectedStackDepthItem, so it
                    // does not refresh on this path.
                    this.BrowserViewModel.StackDepthText = value.ToString(ProfilerCultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Hides the base property with the call-stack view model type. The cast throws
        /// InvalidCastException if the base holds a view model of another type.
        /// </summary>
        private new CallStacksBrowserViewModel BrowserViewModel
        {
            get { return (CallStacksBrowserViewModel)base.BrowserViewModel; }
        }

        public override void Dispose()
        {
            // The base is disposed first. After that the frames presenter is released, and the
            // handler is removed so the view model keeps no reference to this browser.
            base.Dispose();

            this.m_callStackPresenter.Dispose();
            this.BrowserViewModel.PropertyChanged -= this.browserView_PropertyChanged;
        }

        /// <summary>
        /// Searches ActiveEntries one by one and returns the first entry whose CallStack equals
        /// callStack by Equals. It returns null for a null stack, when no Session exists, or when
        /// nothing matches. The time taken grows with the number of active entries.
        /// </summary>
        public ComparedInstanceSetCallStack FindComparedCallStack(ConstructedCallStack callStack)
        {
            if (callStack == null)
                return null;

            if (this.Session == null)
                return null;

            int stackDepth = this.StackDepth;

            foreach (ComparedInstanceSetCallStack comparedCS in this.ActiveEntries)
            {
                if (comparedCS.CallStack.Equals(callStack))
                    return comparedCS;
            }

            return null;
        }

        /// <summary>
        /// Maps an entry, possibly from an earlier list, to the entry in the current ActiveEntries
        /// that has an equal call stack. The result may be a different object from entry, and it is
        /// null when there is no match or entry is null.
        /// </summary>
        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack entry)
        {
            if (entry != null)
                return this.FindComparedCallStack(entry.CallStack);

            return null;
        }

        public override void Reset()
        {
            base.Reset();

            // Clears the frames view so it no longer shows the stack of an entry that the reset
            // removed.
            this.m_callStackPresenter.CallStack = null;
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            // Only a change of frame visibility rebuilds the entries here. Other settings are
            // handled by the base class alone.
            if (e.PropertyName == "FramesVisibilityLevel")
                this.RetrieveAndUpdateEntries();
        }

        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            return new CallStackComparer(sortFieldId, showUtilPercent);
        }

        /// <summary>
        /// Returns true only when the field value is positive. A null value counts as 0, so null,
        /// zero and negative values such as -3 all return false.
        /// </summary>
        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string sortFieldId)
        {
            long? value = FieldFormatHelper.GetFieldValue(entry, sortFieldId);
            return value.GetValueOrDefault() > 0;
        }

        protected override void UpdateEntry(ComparedInstanceSetCallStack entry)
        {
            base.UpdateEntry(entry);

            var accTimeDelta = this.Comparison.PrimarySnapshot.AccumulatedRuntime
                - this.Comparison.ComparisonSnapshot.AccumulatedRuntime;

            ComparedInstanceSetCallStack callStack = entry;

            // The is-test is false for a null entry, so the details option is visible only for
            // ComparedTypeCallStack entries.
            this.ViewModel.ShowDetailsVisible = entry is ComparedTypeCallStack;

            if (this.m_callStackPresenter != null)
            {
                // A null entry clears the frames view instead of leaving the previous stack on
                // screen.
                this.m_callStackPresenter.CallStack = (callStack != null) ? callStack.CallStack : null;
            }
        }

        /// <summary>
        /// Fills the primary and secondary sort-field lists, and the order of the Add calls is the
        /// order of each list. Peak comparisons have a fixed set of four primary fields. In other
        /// comparisons, isSingleFieldSet decides whether the byte counts join the primary list. For
        /// example, a non-peak comparison with instances, new/removed data and allocation info,
        /// using a single set, gives LiveInstancesCount, NewLiveInstancesCount,
        /// AllocatedInstancesCount, AllocatedBytesCount, LiveBytesCount and NewLiveBytesCount.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> entries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            bool allowNews = this.Comparison.HasNewAndRemovedData;
            bool hasInstances = this.Comparison.HasInstanceCallStacks;
            if (this.IsPeakComparison)
            {
                if (hasInstances)
                {
                    entries.Add("LiveInstancesCount");
                    entries.Add("LiveBytesCount");
                    entries.Add("PeakInstancesCount");
                    entries.Add("PeakBytesCount");

                    secondaryEntries.Add("CollectedInstancesCount");
                    secondaryEntries.Add("CollectedBytesCount");
                    secondaryEntries.Add("UnreachableInstancesCount");
                    secondaryEntries.Add("UnreachableBytesCount");
                }

                if (this.HasAllocationInfo)
                {
                    secondaryEntries.Add("AllocatedInstancesCount");
                    secondaryEntries.Add("AllocatedBytesCount");
                }

                if (this.IncludeDisposeAllocs)
                {
                    secondaryEntries.Add("DisposedInstancesCount");
                }

                if (this.IncludeHeapUtilizationAllocs)
                {
                    secondaryEntries.Add("Gen0AllocsCount");
                    secondaryEntries.Add("Gen1AllocsCount");
                    secondaryEntries.Add("Gen2AllocsCount");
                    secondaryEntries.Add("LargeAllocsCount");
                }
                if (this.IncludeMemLeakAllocs)
                {
                    secondaryEntries.Add("MemoryLeakInstancesCount");
                }
            }
            else
            {
                if (hasInstances)
                {
                    entries.Add("LiveInstancesCount");
                    if (allowNews)
                        entries.Add("NewLiveInstancesCount");
                }

                if (this.HasAllocationInfo)
                {
                    entries.Add("AllocatedInstancesCount");
                    entries.Add("AllocatedBytesCount");
                }

                // Both names can point to the same list. With a single field set, the byte counts
                // go after the instance and allocation fields in the primary list.
                var otherEntries = isSingleFieldSet ? entries : secondaryEntries;

                if (hasInstances)
                {
                    otherEntries.Add("LiveBytesCount");
                    if (allowNews)
                        otherEntries.Add("NewLiveBytesCount");
                }

                if (this.IncludeDisposeAllocs)
                {
                    secondaryEntries.Add("DisposedInstancesCount");
                    if (this.HasAllocationInfo)
                        secondaryEntries.Add("DeltaUndisposedInstancesCount");
                }

                if (this.IncludeHeapUtilizationAllocs)
                {
                    secondaryEntries.Add("Gen0AllocsCount");
                    secondaryEntries.Add("Gen1AllocsCount");
                    secondaryEntries.Add("Gen2AllocsCount");
                    secondaryEntries.Add("LargeAllocsCount");
                }
                // The unreachable counts appear either with the heap-utilization fields or when
                // the comparison itself reports unreachable instances.
                if (this.IncludeHeapUtilizationAllocs || this.Comparison.HasUnreachableInstances)
                {
                    secondaryEntries.Add("UnreachableInstancesCount");
                    secondaryEntries.Add("UnreachableBytesCount");
                }

                if (this.IncludeMemLeakAllocs)
                {
                    secondaryEntries.Add("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// When dispose tracking is off, this uses the standard lists with separate primary and
        /// secondary sets. Otherwise LiveInstancesCount and DisposedInstancesCount always lead the
        /// primary list, and DeltaUndisposedInstancesCount follows them only when allocation info
        /// exists.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (!this.IncludeDisposeAllocs)
            {
                this.AppendStandardSortEntries(entries, secondaryEntries, false);
                return;
            }

            bool hasNewLiveInstances = this.Comparison.HasNewAndRemovedData;
            bool hasInstances = this.Comparison.HasInstanceCallStacks;

            entries.Add("LiveInstancesCount");
            entries.Add("DisposedInstancesCount");
            if (this.HasAllocationInfo)
                entries.Add("DeltaUndisposedInstancesCount");

            if (hasNewLiveInstances)
                secondaryEntries.Add("NewLiveInstancesCount");

            secondaryEntries.Add("LiveBytesCount");
            if (hasNewLiveInstances)
                secondaryEntries.Add("NewLiveBytesCount");

            if (this.HasAllocationInfo)
            {
                secondaryEntries.Add("AllocatedInstancesCount");
                secondaryEntries.Add("AllocatedBytesCount");
            }
            if (this.IncludeHeapUtilizationAllocs)
            {
                secondaryEntries.Add("Gen0AllocsCount");
                secondaryEntries.Add("Gen1AllocsCount");
                secondaryEntries.Add("Gen2AllocsCount");
                secondaryEntries.Add("LargeAllocsCount");
                secondaryEntries.Add("UnreachableInstancesCount");
                secondaryEntries.Add("UnreachableBytesCount");
            }
            if (this.IncludeMemLeakAllocs)
            {
                secondaryEntries.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Falls back to the standard lists when heap utilization is off. Otherwise the primary
        /// list holds eight fields: allocations, the four generation counts, live instances and the
        /// unreachable counts. The new-live fields are added to the secondary list without checking
        /// HasNewAndRemovedData.
        /// </summary>
        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (!this.IncludeHeapUtilizationAllocs)
            {
                this.AppendStandardSortEntries(entries, secondaryEntries, false);
                return;
            }

            entries.Add("AllocatedInstancesCount");
            entries.Add("Gen0AllocsCount");
            entries.Add("Gen1AllocsCount");
            entries.Add("Gen2AllocsCount");
            entries.Add("LargeAllocsCount");
            entries.Add("LiveInstancesCount");
            entries.Add("UnreachableInstancesCount");
            entries.Add("UnreachableBytesCount");

            secondaryEntries.Add("LiveBytesCount");
            secondaryEntries.Add("NewLiveInstancesCount");
            secondaryEntries.Add("NewLiveBytesCount");
            secondaryEntries.Add("AllocatedBytesCount");

            if (this.IncludeDisposeAllocs)
            {
                secondaryEntries.Add("DisposedInstancesCount");
                secondaryEntries.Add("DeltaUndisposedInstancesCount");
            }
            if (this.IncludeMemLeakAllocs)
            {
                secondaryEntries.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Adds nothing at all when the comparison has no comparison call stacks. Unlike the other
        /// modes, it checks ShowDispose and ShowHeapUtilization rather than the Include flags, and
        /// it has no fallback to the standard lists.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (this.Comparison.HasComparisonCallStacks)
            {
                bool hasNewLiveInstances = this.Comparison.HasNewAndRemovedData;
                bool hasInstances = this.Comparison.HasInstanceCallStacks;
                if (hasInstances)
                {
                    entries.Add("LiveInstancesCount");
                    entries.Add("MemoryLeakInstancesCount");

                    if (hasNewLiveInstances)
                        secondaryEntries.Add("NewLiveInstancesCount");

                    secondaryEntries.Add("LiveBytesCount");
                    if (hasNewLiveInstances)
                        secondaryEntries.Add("NewLiveBytesCount");
                }

                if (this.HasAllocationInfo)
                {
                    secondaryEntries.Add("AllocatedInstancesCount");
                    secondaryEntries.Add("AllocatedBytesCount");
                }

                if (this.ShowDispose)
                {
                    if (hasInstances)
                        secondaryEntries.Add("DisposedInstancesCount");

                    if (this.HasAllocationInfo)
                        secondaryEntries.Add("DeltaUndisposedInstancesCount");
                }

                if (this.ShowHeapUtilization)
                {
                    secondaryEntries.Add("Gen0AllocsCount");
                    secondaryEntries.Add("Gen1AllocsCount");
                    secondaryEntries.Add("Gen2AllocsCount");
                    secondaryEntries.Add("LargeAllocsCount");
                    secondaryEntries.Add("UnreachableInstancesCount");
                    secondaryEntries.Add("UnreachableBytesCount");
                }
            }
        }

        /// <summary>
        /// Builds the details-panel layout to match the standard sort fields, using header and
        /// contents builders where NewLine starts a new row. The checks read this browser's
        /// HasComparisonCallStacks, HasInstanceCallStacks and HasNewAndRemovedData. Nothing is
        /// appended when there are no comparison call stacks.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            if (this.IsPeakComparison)
            {
                if (this.HasComparisonCallStacks)
                {
                    if (this.HasInstanceCallStacks)
                    {
                        headerBuilder.Append("LiveInstancesCount");
                        headerBuilder.Append("LiveBytesCount");
                        headerBuilder.NewLine();

                        headerBuilder.Append("PeakInstancesCount");
                        headerBuilder.Append("PeakBytesCount");

                        contentsBuilder.Append("CollectedInstancesCount");
                        contentsBuilder.Append("CollectedBytesCount");
                        contentsBuilder.NewLine();

                        contentsBuilder.Append("UnreachableInstancesCount");
                        contentsBuilder.Append("UnreachableBytesCount");
                        contentsBuilder.NewLine();
                    }

                    if (this.HasAllocationInfo)
                    {
                        contentsBuilder.Append("AllocatedInstancesCount");
                        contentsBuilder.Append("AllocatedBytesCount");
                    }

                    if (this.IncludeDisposeAllocs)
                    {
                        // In the peak branch, each optional group begins with NewLine, so it
                        // starts on a row of its own below the allocation fields.
                        contentsBuilder.NewLine();
                        contentsBuilder.Append("DisposedInstancesCount");
                    }

                    if (this.IncludeHeapUtilizationAllocs)
                    {
                        contentsBuilder.NewLine();
                        contentsBuilder.Append("Gen0AllocsCount");
                        // The two-argument Append calls pass an explicit text, such as "Gen #1",
                        // together with the field id.
                        contentsBuilder.Append("Gen #1", "Gen1AllocsCount");
                        contentsBuilder.Append("Gen #2", "Gen2AllocsCount");
                        contentsBuilder.Append("Large heap", "LargeAllocsCount");
                    }

                    if (this.IncludeMemLeakAllocs)
                    {
                        contentsBuilder.NewLine();
                        contentsBuilder.Append("MemoryLeakInstancesCount");
                    }
                }
            }
            else
            {
                if (this.HasComparisonCallStacks)
                {
                    if (this.HasInstanceCallStacks)
                    {
                        headerBuilder.Append("LiveInstancesCount");
                        if (this.HasNewAndRemovedData)
                            headerBuilder.Append("NewLiveInstancesCount");

                        // A narrow layout breaks the row after the instance counts, so the
                        // allocation fields start on the next row.
                        if (this.NarrowDetailsInfo)
                            headerBuilder.NewLine();
                    }

                    if (this.HasAllocationInfo)
                    {
                        headerBuilder.Append("AllocatedInstancesCount");
                        headerBuilder.Append("AllocatedBytesCount");
                    }

                    // Mirrors the sort-list choice. With a single field set, the remaining rows
                    // continue in the header rather than in the contents.
                    InfoBuilder infoBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;

                    infoBuilder.NewLine();

                    if (this.HasInstanceCallStacks)
                    {
                        infoBuilder.Append("LiveBytesCount");
                        if (this.HasNewAndRemovedData)
                            infoBuilder.Append("NewLiveBytesCount");
                        infoBuilder.NewLine();
                    }

                    if (this.IncludeDisposeAllocs)
                    {
                        infoBuilder.Append("DisposedInstancesCount");
                        if (this.HasAllocationInfo)
                            infoBuilder.Append("DeltaUndisposedInstancesCount");

                        infoBuilder.NewLine();
                    }

                    if (this.IncludeHeapUtilizationAllocs)
                    {
                        infoBuilder.Append("Gen0AllocsCount");
                        infoBuilder.Append("Gen #1", "Gen1AllocsCount");
                        infoBuilder.Append("Gen #2", "Gen2AllocsCount");
                        infoBuilder.Append("Large heap", "LargeAllocsCount");
                        infoBuilder.NewLine();

                        infoBuilder.Append("UnreachableInstancesCount");
                        infoBuilder.Append("UnreachableBytesCount");
                        infoBuilder.NewLine();
                    }

                    if (this.IncludeMemLeakAllocs)
                    {
                        infoBuilder.Append("MemoryLeakInstancesCount");
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the standard layout when dispose tracking is off. Otherwise the header
        /// holds the live, disposed and, with allocation info, delta-undisposed counts. Nothing is
        /// appended without comparison call stacks.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!this.IncludeDisposeAllocs)
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            if (this.HasComparisonCallStacks)
            {
                headerBuilder.Append("LiveInstancesCount");
                headerBuilder.Append("DisposedInstancesCount");

                if (this.NarrowDetailsInfo)
                    headerBuilder.NewLine();

                if (this.HasAllocationInfo)
                {
                    headerBuilder.Append("DeltaUndisposedInstancesCount");
                    headerBuilder.NewLine();
                }

                if (this.HasNewAndRemovedData)
                    contentsBuilder.Append("NewLiveInstancesCount");
                contentsBuilder.Append("LiveBytesCount");
                if (this.HasNewAndRemovedData)
                    contentsBuilder.Append("NewLiveBytesCount");
                contentsBuilder.NewLine();

                if (this.HasAllocationInfo)
                {
                    contentsBuilder.Append("AllocatedInstancesCount");
                    contentsBuilder.Append("AllocatedBytesCount");
                    contentsBuilder.NewLine();
                }
                if (this.IncludeHeapUtilizationAllocs)
                {
                    contentsBuilder.Append("Gen0AllocsCount");
                    contentsBuilder.Append("Gen #1", "Gen1AllocsCount");
                    contentsBuilder.Append("Gen #2", "Gen2AllocsCount");
                    contentsBuilder.Append("Large heap", "LargeAllocsCount");
                    contentsBuilder.NewLine();

                    contentsBuilder.Append("UnreachableInstancesCount");
                    contentsBuilder.Append("UnreachableBytesCount");
                    contentsBuilder.NewLine();
                }
                if (this.IncludeMemLeakAllocs)
                {
                    contentsBuilder.Append("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// Falls back to the standard layout when heap utilization is off. Unlike the dispose
        /// layout, this one does not check HasComparisonCallStacks before appending.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!this.IncludeHeapUtilizationAllocs)
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            headerBuilder.Append("AllocatedInstancesCount");
            if (this.NarrowDetailsInfo)
                headerBuilder.NewLine();

            headerBuilder.Append("Gen0AllocsCount");
            headerBuilder.Append("Gen #1", "Gen1AllocsCount");
            headerBuilder.Append("Gen #2", "Gen2AllocsCount");
            headerBuilder.Append("Large heap", "LargeAllocsCount");
            headerBuilder.NewLine();

            headerBuilder.Append("LiveInstancesCount");
            headerBuilder.Append("UnreachableInstancesCount");
            headerBuilder.Append("UnreachableBytesCount");

            contentsBuilder.Append("LiveBytesCount");
            // The row break comes only after the new-live fields. Without new/removed data,
            // AllocatedBytesCount shares a row with LiveBytesCount.
            if (this.HasNewAndRemovedData)
            {
                contentsBuilder.Append("NewLiveInstancesCount");
                contentsBuilder.Append("NewLiveBytesCount");
                contentsBuilder.NewLine();
            }

            contentsBuilder.Append("AllocatedBytesCount");
            contentsBuilder.NewLine();

            if (this.IncludeDisposeAllocs)
            {
                contentsBuilder.Append("DisposedInstancesCount");
                contentsBuilder.Append("DeltaUndisposedInstancesCount");
                contentsBuilder.NewLine();
            }
            if (this.IncludeMemLeakAllocs)
            {
                contentsBuilder.Append("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Appends without checking HasComparisonCallStacks, and gates its groups on the Include
        /// flags, whereas the matching sort-list method checks ShowDispose and ShowHeapUtilization.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            headerBuilder.Append("LiveInstancesCount");
            headerBuilder.Append("MemoryLeakInstancesCount");

            if (this.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveInstancesCount");

            contentsBuilder.Append("LiveBytesCount");
            if (this.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveBytesCount");
            contentsBuilder.NewLine();

            if (this.HasAllocationInfo)
            {
                contentsBuilder.Append("AllocatedInstancesCount");
                contentsBuilder.Append("AllocatedBytesCount");
                contentsBuilder.NewLine();
            }

            if (this.IncludeDisposeAllocs)
            {
                contentsBuilder.Append("DisposedInstancesCount");
                if (this.HasAllocationInfo)
                    contentsBuilder.Append("DeltaUndisposedInstancesCount");
                contentsBuilder.NewLine();
            }
            if (this.IncludeHeapUtilizationAllocs)
            {
                contentsBuilder.Append("Gen0AllocsCount");
                contentsBuilder.Append("Gen #1", "Gen1AllocsCount");
                contentsBuilder.Append("Gen #2", "Gen2AllocsCount");
                contentsBuilder.Append("Large heap", "LargeAllocsCount");
                contentsBuilder.NewLine();

                contentsBuilder.Append("UnreachableInstancesCount");
                contentsBuilder.Append("UnreachableBytesCount");
            }
        }

        /// <summary>
        /// Rebuilds the entries on a frame-visibility change, just as PresenterSettingsChanged
        /// does.
        /// </summary>
        private void viewSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                this.RetrieveAndUpdateEntries();
            }
        }

        private void browserView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The entries are rebuilt before StackDepthChanged is raised, so handlers of that
            // event already see the list for the new depth.
            if (e.PropertyName == "SelectedStackDepthItem")
            {
                this.RetrieveAndUpdateEntries();
                if (this.StackDepthChanged != null)
                    this.StackDepthChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Orders entries by the display value of a single field, with larger values first.
        /// </summary>
        private class CallStackComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private string sortFieldId;
            private bool showUtilPercent;

            internal CallStackComparer(string sortFieldId, bool showUtilPercent)
            {
                this.sortFieldId = sortFieldId;
                this.showUtilPercent = showUtilPercent;
            }

            /// <summary>
            /// For example, values 5 and 3 return -1, which puts ccs1 first. If either value is
            /// null, the result is 0, so such entries compare as equal to any other. Apart from
            /// showUtilPercent, the arguments to GetDisplayValue are fixed.
            /// </summary>
            public int Compare(ComparedInstanceSetCallStack ccs1, ComparedInstanceSetCallStack ccs2)
            {
                double? value1 = FieldFormatHelper.GetDisplayValue(ccs1, this.sortFieldId, false, TimeSpan.Zero, false, this.showUtilPercent);
                double? value2 = FieldFormatHelper.GetDisplayValue(ccs2, this.sortFieldId, false, TimeSpan.Zero, false, this.showUtilPercent);

                if (value1.GetValueOrDefault() < value2.GetValueOrDefault() && value1.HasValue && value2.HasValue)
                    return 1;
                else if (value1.GetValueOrDefault() > value2.GetValueOrDefault() && value1.HasValue && value2.HasValue)
                    return -1;
                else
                    return 0;
            }
        }
    }
}
