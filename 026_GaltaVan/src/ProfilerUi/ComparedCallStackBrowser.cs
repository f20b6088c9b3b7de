/*
 * Base presenter for browsers whose rows are ComparedInstanceSetCallStack entries. It owns a
 * FrameNavigator that tracks the call stack of the current entry and offers the frame depths
 * listed in s_framesLevels. It refetches entries when the view raises F or the
 * "FramesVisibilityLevel" setting changes. For each view mode (standard, dispose, heap
 * utilization, leak assertion) one method picks the primary and secondary sort field names and
 * another lays out header and contents fields, both depending on flags such as G, s, i, Q,
 * HasAllocationInfo and the Include*Allocs settings. Filtering goes through FieldFormatter.e.
 * Sorting goes through a descending MetricComparer built on FieldFormatter.P.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
    public abstract class ComparedCallStackBrowser : SortableProfilerBrowser<ComparedInstanceSetCallStack>, j.IProfilerBrowser, j.IBrowserPresenter2<ComparedInstanceSetCallStack>, j.IEntryPresenter<ComparedInstanceSetCallStack>, j.IBrowserPresenter, IDisposable
    {
        /// <summary>
        /// Choices offered for the frame depth; the constructor selects the last element, -1, as
        /// the initial choice.
        /// </summary>
        private static readonly int[] s_framesLevels = new int[] { 1, 5, 10, 20, -1 };

        private FrameNavigator m_drillDownPresenter;

        /// <summary>
        /// Raised by browserView_VisibleChanged after a new retrieval has been started.
        /// </summary>
        public event EventHandler EntriesChanged;

        protected ComparedCallStackBrowser(IMainPresenter mainPresenter, ProfilerBrowserView browserView, IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            // The navigator is created before the level list is set up and before the F handler is
            // attached, so it already exists when UpdateEntry or the handler first touch it.
            m_drillDownPresenter = new FrameNavigator(N, SnapshotNavigator, browserView.p);
            int[] framesLevels = s_framesLevels;
            // Each int in s_framesLevels is wrapped in a LevelItem through InitFrameVisItem. The
            // read-only wrapper keeps the list order, so the last item corresponds to -1.
            System.Collections.ObjectModel.ReadOnlyCollection<LevelItem> availableFramesLevels = new System.Collections.ObjectModel.ReadOnlyCollection<LevelItem>(Array.ConvertAll(framesLevels, new Converter<int, LevelItem>(InitFrameVisItem)));
            browserView.c = availableFramesLevels;
            browserView.l = availableFramesLevels[availableFramesLevels.Count - 1];
            // Subscribing here is paired with the removal in Dispose; without that removal the
            // view would keep referencing this presenter.
            browserView.F += this.browserView_VisibleChanged;
        }

        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string filter)
        {
            // The result is nullable; only a value present and greater than zero keeps the entry.
            // Null and 0 both filter it out.
            long? nOccurrences = FieldFormatter.e(entry, filter);
            if (nOccurrences.GetValueOrDefault() > 0 & nOccurrences.HasValue)
                return true;
            else
                return false;
        }

        public override void Reset()
        {
            // Clearing the navigator's call stack after the base reset stops it from pointing at
            // an entry that no longer exists.
            base.Reset();
            this.m_drillDownPresenter.I = null;
        }

        /// <summary>
        /// Linear search of ActiveEntries that returns the first entry whose call stack
        /// M.CallStacksEquals accepts at the current SelectedLevel depth and D.MO() visibility. It
        /// returns null for a null call stack, when M is null, or when nothing matches.
        /// </summary>
        public ComparedInstanceSetCallStack FindEntryByCallStack(CallStack callStack)
        {
            if ((callStack != null) && this.M != null)
            {
                int topFilter = SelectedLevel;
                foreach (ComparedInstanceSetCallStack entry in ActiveEntries)
                {
                    if ((this.M.CallStacksEquals(entry.CallStack, callStack, topFilter, this.D.MO())))
                        return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Matching is by call stack alone, so an entry from another snapshot comparison maps to
        /// the entry here with an equal stack at the current depth.
        /// </summary>
        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack entry)
        {
            if ((entry != null))
                return (this.FindEntryByCallStack(entry.CallStack));
            else
                return null;
        }

        protected override void UpdateEntry(ComparedInstanceSetCallStack entry)
        {
            // The base update runs first; afterwards the navigator is given the new entry's call
            // stack, or null when the entry is null.
            base.UpdateEntry(entry);

            // Update the call stack in the frame navigator.
            CallStack callStack = null;
            if (entry != null)
                callStack = entry.CallStack;

            if (this.m_drillDownPresenter != null)
                this.m_drillDownPresenter.I = callStack;
        }

        /// <summary>
        /// Typed view of BrowserView; the cast assumes the view is a ProfilerBrowserView, as in the
        /// constructor.
        /// </summary>
        private ProfilerBrowserView m_sortableBrowserView
        {
            get { return (ProfilerBrowserView)this.BrowserView; }
        }

        public int SelectedLevel
        {
            get
            {
                int top = -1;
                bool isTopValid = false;
                if ((int.TryParse(this.m_sortableBrowserView.I, out top)))
                {
                    isTopValid = true;
                }
                else
                {
                    // TryParse writes 0 on failure, so top is reset to -1 before the fallback to
                    // l.
                    top = -1;
                }
                if (!isTopValid & this.m_sortableBrowserView.l != null)
                {
                    top = this.m_sortableBrowserView.l.U;
                }
                return top;
            }
            set
            {
                if (value != this.SelectedLevel)
                {
                    foreach (LevelItem itm in this.m_sortableBrowserView.c)
                    {
                        if (itm.U == value)
                        {
                            this.m_sortableBrowserView.l = itm;
                            return;
                        }
                    }
                    this.m_sortableBrowserView.I = value.ToString(CultureHelper.FormatCulture);
                }
            }
        }

        public FunctionVisibilityLevel FunctionVisibility
        {
            // Falls back to MethodNameWithParameters when D is null; otherwise D.MO() supplies the
            // level.
            get
            {
                if (this.D == null)
                    return FunctionVisibilityLevel.MethodNameWithParameters;
                else
                    return this.D.MO();
            }
        }

        /// <summary>
        /// Every sort field goes through the same MetricComparer; only the field name and the
        /// percentage flag vary.
        /// </summary>
        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string SortEntryName, bool ShowUtilPercent)
        {
            return new MetricComparer(SortEntryName, ShowUtilPercent);
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            // A change of frame visibility alters how call stacks are grouped, so the entries are
            // fetched again; other property changes are left to the base class.
            if (e.PropertyName == "FramesVisibilityLevel")
                this.RetrieveAndUpdateEntries();
        }

        public override void Dispose()
        {
            // The base is disposed first, then the navigator, and finally the F handler is
            // detached from the view.
            base.Dispose();
            this.m_drillDownPresenter.Dispose();
            this.m_sortableBrowserView.F -= this.browserView_VisibleChanged;
        }

        /// <summary>
        /// Builds the sort field names that match the layout in AppendStandardViewInfo: primary
        /// entries pair with header fields and secondary entries with contents fields. Which groups
        /// appear depends on N.HasNewAndRemovedData, N.HasInstanceCallStacks, HasAllocationInfo and
        /// the three Include*Allocs flags.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> primarySortEntries, List<string> secondarySortEntries, bool isSingleFieldSet)
        {
            bool showChanges = this.N.HasNewAndRemovedData;
            bool showInstances = this.N.HasInstanceCallStacks;
            // With G set, live and peak counts are primary, and collected, unreachable and all
            // optional groups are secondary. The new-live fields are not offered on this path.
            if (this.G)
            {
                if (showInstances)
                {
                    primarySortEntries.Add("LiveInstancesCount");
                    primarySortEntries.Add("LiveBytesCount");
                    primarySortEntries.Add("PeakInstancesCount");
                    primarySortEntries.Add("PeakBytesCount");
                    secondarySortEntries.Add("CollectedInstancesCount");
                    secondarySortEntries.Add("CollectedBytesCount");
                    secondarySortEntries.Add("UnreachableInstancesCount");
                    secondarySortEntries.Add("UnreachableBytesCount");
                }
                if (this.HasAllocationInfo)
                {
                    secondarySortEntries.Add("AllocatedInstancesCount");
                    secondarySortEntries.Add("AllocatedBytesCount");
                }
                if (this.IncludeDisposeAllocs)
                {
                    secondarySortEntries.Add("DisposedInstancesCount");
                }
                if (this.IncludeHeapUtilizationAllocs)
                {
                    secondarySortEntries.Add("Gen0AllocsCount");
                    secondarySortEntries.Add("Gen1AllocsCount");
                    secondarySortEntries.Add("Gen2AllocsCount");
                    secondarySortEntries.Add("LargeAllocsCount");
                }
                if (this.IncludeMemLeakAllocs)
                {
                    secondarySortEntries.Add("MemoryLeakInstancesCount");
                }
            }
            else
            {
                if (showInstances)
                {
                    primarySortEntries.Add("LiveInstancesCount");
                    if (showChanges)
                        primarySortEntries.Add("NewLiveInstancesCount");
                }
                if (this.HasAllocationInfo)
                {
                    primarySortEntries.Add("AllocatedInstancesCount");
                    primarySortEntries.Add("AllocatedBytesCount");
                }

                // This is the only choice that isSingleFieldSet controls: when true,
                // LiveBytesCount and NewLiveBytesCount join the primary list; otherwise they go to
                // the secondary list. The dispose, heap and leak groups always stay secondary.
                List<string> targetSortEntries = isSingleFieldSet ? primarySortEntries : secondarySortEntries;

                if (showInstances)
                {
                    targetSortEntries.Add("LiveBytesCount");
                    if (showChanges)
                        targetSortEntries.Add("NewLiveBytesCount");
                }
                if (IncludeDisposeAllocs)
                {
                    secondarySortEntries.Add("DisposedInstancesCount");
                    // DeltaUndisposedInstancesCount needs allocation data as well as dispose data,
                    // so it is added only when both are available.
                    if (this.HasAllocationInfo)
                        secondarySortEntries.Add("DeltaUndisposedInstancesCount");
                }
                if (IncludeHeapUtilizationAllocs)
                {
                    secondarySortEntries.Add("Gen0AllocsCount");
                    secondarySortEntries.Add("Gen1AllocsCount");
                    secondarySortEntries.Add("Gen2AllocsCount");
                    secondarySortEntries.Add("LargeAllocsCount");
                    secondarySortEntries.Add("UnreachableInstancesCount");
                    secondarySortEntries.Add("UnreachableBytesCount");
                }
                if (this.IncludeMemLeakAllocs)
                {
                    secondarySortEntries.Add("MemoryLeakInstancesCount");
                }
            }
        }

        protected override void AppendDisposeSortEntries(List<string> primarySortEntries, List<string> secondarySortEntries)
        {
            // Without dispose data this view falls back to the standard list with isSingleFieldSet
            // false, so the live-bytes group goes to the secondary list.
            if (!this.IncludeDisposeAllocs)
            {
                this.AppendStandardSortEntries(primarySortEntries, secondarySortEntries, false);
            }
            else
            {
                // In the dispose view the live, disposed and undisposed-delta counts are primary;
                // the new-live and bytes fields move to the secondary list.
                bool showChanges = this.N.HasNewAndRemovedData;
                primarySortEntries.Add("LiveInstancesCount");
                primarySortEntries.Add("DisposedInstancesCount");
                if (this.HasAllocationInfo)
                    primarySortEntries.Add("DeltaUndisposedInstancesCount");
                if (showChanges)
                    secondarySortEntries.Add("NewLiveInstancesCount");
                secondarySortEntries.Add("LiveBytesCount");
                if (showChanges)
                    secondarySortEntries.Add("NewLiveBytesCount");
                if (this.HasAllocationInfo)
                {
                    secondarySortEntries.Add("AllocatedInstancesCount");
                    secondarySortEntries.Add("AllocatedBytesCount");
                }
                if (IncludeHeapUtilizationAllocs)
                {
                    secondarySortEntries.Add("Gen0AllocsCount");
                    secondarySortEntries.Add("Gen1AllocsCount");
                    secondarySortEntries.Add("Gen2AllocsCount");
                    secondarySortEntries.Add("LargeAllocsCount");
                    secondarySortEntries.Add("UnreachableInstancesCount");
                    secondarySortEntries.Add("UnreachableBytesCount");
                }
                if (this.IncludeMemLeakAllocs)
                {
                    secondarySortEntries.Add("MemoryLeakInstancesCount");
                }
            }
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> primarySortEntries, List<string> secondarySortEntries)
        {
            // Falls back to the standard list with isSingleFieldSet false when heap-utilization
            // data is absent.
            if (!this.IncludeHeapUtilizationAllocs)
            {
                this.AppendStandardSortEntries(primarySortEntries, secondarySortEntries, false);
                return;
            }

            // With heap data, the allocation, generation, live and unreachable counts are all
            // primary. The remaining fields are added as secondary without checking
            // HasNewAndRemovedData or HasAllocationInfo.
            primarySortEntries.Add("AllocatedInstancesCount");
            primarySortEntries.Add("Gen0AllocsCount");
            primarySortEntries.Add("Gen1AllocsCount");
            primarySortEntries.Add("Gen2AllocsCount");
            primarySortEntries.Add("LargeAllocsCount");
            primarySortEntries.Add("LiveInstancesCount");
            primarySortEntries.Add("UnreachableInstancesCount");
            primarySortEntries.Add("UnreachableBytesCount");
            secondarySortEntries.Add("LiveBytesCount");
            secondarySortEntries.Add("NewLiveInstancesCount");
            secondarySortEntries.Add("NewLiveBytesCount");
            secondarySortEntries.Add("AllocatedBytesCount");
            if (IncludeDisposeAllocs)
            {
                secondarySortEntries.Add("DisposedInstancesCount");
                secondarySortEntries.Add("DeltaUndisposedInstancesCount");
            }
            if (this.IncludeMemLeakAllocs)
            {
                secondarySortEntries.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendLeakAssertionSortEntries(List<string> primarySortEntries, List<string> secondarySortEntries)
        {
            // Without comparison call stacks, no sort entries are added at all for the
            // leak-assertion view.
            if (this.N.HasComparisonCallStacks)
            {
                bool showChanges = this.N.HasNewAndRemovedData;
                bool showInstances = this.N.HasInstanceCallStacks;
                if (showInstances)
                {
                    primarySortEntries.Add("LiveInstancesCount");
                    primarySortEntries.Add("MemoryLeakInstancesCount");
                    if (showChanges)
                        secondarySortEntries.Add("NewLiveInstancesCount");
                    secondarySortEntries.Add("LiveBytesCount");
                    if (showChanges)
                        secondarySortEntries.Add("NewLiveBytesCount");
                }
                if (this.HasAllocationInfo)
                {
                    secondarySortEntries.Add("AllocatedInstancesCount");
                    secondarySortEntries.Add("AllocatedBytesCount");
                }
                // This method checks ShowDispose and ShowHeapUtilization, whereas the other sort
                // methods check IncludeDisposeAllocs and IncludeHeapUtilizationAllocs.
                if (this.ShowDispose)
                {
                    if (showInstances)
                    {
                        secondarySortEntries.Add("DisposedInstancesCount");
                    }
                    if (this.HasAllocationInfo)
                        secondarySortEntries.Add("DeltaUndisposedInstancesCount");
                }
                if (this.ShowHeapUtilization)
                {
                    secondarySortEntries.Add("Gen0AllocsCount");
                    secondarySortEntries.Add("Gen1AllocsCount");
                    secondarySortEntries.Add("Gen2AllocsCount");
                    secondarySortEntries.Add("LargeAllocsCount");
                    secondarySortEntries.Add("UnreachableInstancesCount");
                    secondarySortEntries.Add("UnreachableBytesCount");
                }
            }
        }

        /// <summary>
        /// Lays out the detail fields for the standard view. Header calls mirror the primary sort
        /// entries and contents calls mirror the secondary ones. Nothing is appended unless s is
        /// true. Calls to u with no argument sit between field groups, and h pairs a label with a
        /// field name.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            // With G set, the live and peak pairs go to the header. Collected, unreachable,
            // allocated and optional groups go to the contents, with a no-argument u call before
            // each optional group.
            if (this.G)
            {
                if (this.s)
                {
                    if (base.i)
                    {
                        headerBuilder.u("LiveInstancesCount");
                        headerBuilder.u("LiveBytesCount");
                        headerBuilder.u();
                        headerBuilder.u("PeakInstancesCount");
                        headerBuilder.u("PeakBytesCount");

                        contentsBuilder.u("CollectedInstancesCount");
                        contentsBuilder.u("CollectedBytesCount");
                        contentsBuilder.u();
                        contentsBuilder.u("UnreachableInstancesCount");
                        contentsBuilder.u("UnreachableBytesCount");
                        contentsBuilder.u();
                    }

                    if (this.HasAllocationInfo)
                    {
                        contentsBuilder.u("AllocatedInstancesCount");
                        contentsBuilder.u("AllocatedBytesCount");
                    }
                    if (IncludeDisposeAllocs)
                    {
                        contentsBuilder.u();
                        contentsBuilder.u("DisposedInstancesCount");
                    }
                    if (IncludeHeapUtilizationAllocs)
                    {
                        contentsBuilder.u();
                        contentsBuilder.u("Gen0AllocsCount");
                        contentsBuilder.h("Gen #1", "Gen1AllocsCount");
                        contentsBuilder.h("Gen #2", "Gen2AllocsCount");
                        contentsBuilder.h("Large heap", "LargeAllocsCount");
                    }
                    if (IncludeMemLeakAllocs)
                    {
                        contentsBuilder.u();
                        contentsBuilder.u("MemoryLeakInstancesCount");
                        // The memory-leak group is the last one on this path, so returning here
                        // ends the layout.
                        return;
                    }
                }
            }
            else
            {
                if (this.s)
                {
                    if (base.i)
                    {
                        headerBuilder.u("LiveInstancesCount");
                        if (this.Q)
                            headerBuilder.u("NewLiveInstancesCount");
                        if (this.NarrowDetailsInfo)
                            headerBuilder.u();
                    }
                    if (this.HasAllocationInfo)
                    {
                        headerBuilder.u("AllocatedInstancesCount");
                        headerBuilder.u("AllocatedBytesCount");
                    }

                    // As in the sort list, isSingleFieldSet decides whether the groups after the
                    // allocation counts stay in the header or move to contentsBuilder. For
                    // example, false with i true and Q false puts LiveBytesCount and then a
                    // no-argument u call into contentsBuilder.
                    InfoBuilder targetBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;

                    // This no-argument call is made on the target even when no live, dispose, heap
                    // or leak group follows.
                    targetBuilder.u();
                    if (base.i)
                    {
                        targetBuilder.u("LiveBytesCount");
                        if (this.Q)
                            targetBuilder.u("NewLiveBytesCount");
                        targetBuilder.u();
                    }
                    if (this.IncludeDisposeAllocs)
                    {
                        targetBuilder.u("DisposedInstancesCount");
                        if (this.HasAllocationInfo)
                            targetBuilder.u("DeltaUndisposedInstancesCount");
                        targetBuilder.u();
                    }
                    if (this.IncludeHeapUtilizationAllocs)
                    {
                        targetBuilder.u("Gen0AllocsCount");
                        targetBuilder.h("Gen #1", "Gen1AllocsCount");
                        targetBuilder.h("Gen #2", "Gen2AllocsCount");
                        targetBuilder.h("Large heap", "LargeAllocsCount");
                        targetBuilder.u();
                        targetBuilder.u("UnreachableInstancesCount");
                        targetBuilder.u("UnreachableBytesCount");
                        targetBuilder.u();
                    }
                    if (this.IncludeMemLeakAllocs)
                    {
                        targetBuilder.u("MemoryLeakInstancesCount");
                    }
                }
            }
        }

        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            // Without dispose data this view reuses the standard layout with isSingleFieldSet
            // false; with it, nothing is shown unless s is true.
            if (this.IncludeDisposeAllocs)
            {
                if (this.s)
                {
                    // The header starts with the live and disposed counts. The undisposed delta is
                    // added only when allocation data exists, because it is derived from
                    // allocations.
                    headerBuilder.u("LiveInstancesCount");
                    headerBuilder.u("DisposedInstancesCount");
                    if (this.NarrowDetailsInfo)
                        headerBuilder.u();
                    if (this.HasAllocationInfo)
                    {
                        headerBuilder.u("DeltaUndisposedInstancesCount");
                        headerBuilder.u();
                    }
                    if (this.Q)
                        contentsBuilder.u("NewLiveInstancesCount");
                    contentsBuilder.u("LiveBytesCount");
                    if (this.Q)
                        contentsBuilder.u("NewLiveBytesCount");
                    contentsBuilder.u();
                    if (this.HasAllocationInfo)
                    {
                        contentsBuilder.u("AllocatedInstancesCount");
                        contentsBuilder.u("AllocatedBytesCount");
                        contentsBuilder.u();
                    }
                    if (IncludeHeapUtilizationAllocs)
                    {
                        contentsBuilder.u("Gen0AllocsCount");
                        contentsBuilder.h("Gen #1", "Gen1AllocsCount");
                        contentsBuilder.h("Gen #2", "Gen2AllocsCount");
                        contentsBuilder.h("Large heap", "LargeAllocsCount");
                        contentsBuilder.u();
                        contentsBuilder.u("UnreachableInstancesCount");
                        contentsBuilder.u("UnreachableBytesCount");
                        contentsBuilder.u();
                    }
                    if (this.IncludeMemLeakAllocs)
                    {
                        contentsBuilder.u("MemoryLeakInstancesCount");
                    }
                }
            }
            else
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            // Unlike the standard and dispose layouts, the heap-utilization layout is not gated on
            // s; it appends whenever IncludeHeapUtilizationAllocs is set.
            if (!this.IncludeHeapUtilizationAllocs)
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.u("AllocatedInstancesCount");
                if (this.NarrowDetailsInfo)
                    headerBuilder.u();
                headerBuilder.u("Gen0AllocsCount");
                headerBuilder.h("Gen #1", "Gen1AllocsCount");
                headerBuilder.h("Gen #2", "Gen2AllocsCount");
                headerBuilder.h("Large heap", "LargeAllocsCount");
                headerBuilder.u();
                headerBuilder.u("LiveInstancesCount");
                headerBuilder.u("UnreachableInstancesCount");
                headerBuilder.u("UnreachableBytesCount");

                // The new-live pair is shown only when Q is true. The bytes, dispose and leak
                // fields go to the contents in the same order as in
                // AppendHeapUtilizationSortEntries.
                contentsBuilder.u("LiveBytesCount");
                if (this.Q)
                {
                    contentsBuilder.u("NewLiveInstancesCount");
                    contentsBuilder.u("NewLiveBytesCount");
                    contentsBuilder.u();
                }
                contentsBuilder.u("AllocatedBytesCount");
                contentsBuilder.u();
                if (this.IncludeDisposeAllocs)
                {
                    contentsBuilder.u("DisposedInstancesCount");
                    contentsBuilder.u("DeltaUndisposedInstancesCount");
                    contentsBuilder.u();
                }
                if (this.IncludeMemLeakAllocs)
                {
                    contentsBuilder.u("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// The header always gets the live and memory-leak counts. The contents then get the
        /// optional new-live, allocation, dispose and heap groups, each gated by the same flags as
        /// in AppendLeakAssertionSortEntries.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            {
                headerBuilder.u("LiveInstancesCount");
                headerBuilder.u("MemoryLeakInstancesCount");
                if (this.Q)
                    contentsBuilder.u("NewLiveInstancesCount");
                contentsBuilder.u("LiveBytesCount");
                if (this.Q)
                    contentsBuilder.u("NewLiveBytesCount");
                contentsBuilder.u();
                if (this.HasAllocationInfo)
                {
                    contentsBuilder.u("AllocatedInstancesCount");
                    contentsBuilder.u("AllocatedBytesCount");
                    contentsBuilder.u();
                }
                if (IncludeDisposeAllocs)
                {
                    contentsBuilder.u("DisposedInstancesCount");
                    if (this.HasAllocationInfo)
                        contentsBuilder.u("DeltaUndisposedInstancesCount");
                    contentsBuilder.u();
                }
                if (IncludeHeapUtilizationAllocs)
                {
                    contentsBuilder.u("Gen0AllocsCount");
                    contentsBuilder.h("Gen #1", "Gen1AllocsCount");
                    contentsBuilder.h("Gen #2", "Gen2AllocsCount");
                    contentsBuilder.h("Large heap", "LargeAllocsCount");
                    contentsBuilder.u();
                    contentsBuilder.u("UnreachableInstancesCount");
                    contentsBuilder.u("UnreachableBytesCount");
                }
            }
        }

        private void browserView_VisibleChanged(object sender, EventArgs e)
        {
            // The retrieval is started before EntriesChanged is raised. With asynchronous
            // retrieval, listeners may be notified before the new entries arrive.
            this.RetrieveAndUpdateEntries();
            if (this.EntriesChanged != null)
                this.EntriesChanged(this, EventArgs.Empty);
        }

        private static LevelItem InitFrameVisItem(int framesLevel)
        {
            // Converter used by Array.ConvertAll in the constructor to wrap each frame level.
            return new LevelItem(framesLevel);
        }

        /// <summary>
        /// Descending comparer: larger metric values sort first.
        /// </summary>
        private sealed class MetricComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private readonly string m_sortEntryName;
            private readonly bool m_showUtilPercent;

            internal MetricComparer(string sortEntryName, bool showUtilPercent)
            {
                m_sortEntryName = sortEntryName;
                m_showUtilPercent = showUtilPercent;
            }

            public int Compare(ComparedInstanceSetCallStack x, ComparedInstanceSetCallStack y)
            {
                // Both sides are evaluated with TimeSpan.Zero and the two false flags, so only
                // m_showUtilPercent changes how the value is computed.
                double? xValue = FieldFormatter.P(x, m_sortEntryName, false, TimeSpan.Zero, false, m_showUtilPercent);
                double? yValue = FieldFormatter.P(y, m_sortEntryName, false, TimeSpan.Zero, false, m_showUtilPercent);
                // Lifted comparisons on double? are false when either side is null, so a null
                // value compares equal to everything. For example, x = 10 and y = 3 returns -1,
                // putting x first, while x = null and y = 3 returns 0.
                if (xValue < yValue)
                    return 1;
                if (xValue > yValue)
                    return -1;
                return 0;
            }
        }
    }
}
