/*
 * Base browser for compared call-stack entries: it filters them, sorts them and lays out the
 * fields shown for the selected entry, and AllCallStacksBrowser builds on it. It listens to its
 * call-stacks view; each view change reloads the entries and then raises event c, and Dispose
 * removes that handler. Sorting uses ValueComparer, which orders entries by the number xg.F gives
 * for the sort field, largest first. The Append…ViewInfo methods choose which named fields go into
 * a header builder and which into a contents builder. The dispose and heap-utilization views fall
 * back to the standard layout when their data is not included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Q;
using S.l;
using S.r;
using S.u;
using GaltaVan;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace S
{
    public abstract class hIM : SortableProfilerBrowser<ComparedInstanceSetCallStack>,
        BK, BE<ComparedInstanceSetCallStack>, Bu<ComparedInstanceSetCallStack>, Bc
    {
        private static int[] depthValues = new[] { 1, 5, 10, 20, -1 };
        
        public hIM(htS mainPresenter, hfl browserView, KI progressView)
            : base(mainPresenter, browserView, progressView)
        {

            // Dispose removes this handler. While it is attached, every change raised by the view
            // reloads this browser.
            CallStacksView.c += OnViewChanged;
        }

        /// <summary>
        /// Raised only after a reload triggered by a view change. The settings-driven reloads in
        /// this class do not raise it.
        /// </summary>
        public event EventHandler c;

        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string filterText)
        {
            // xg.bA yields a count for the filter text. GetValueOrDefault turns a null count into
            // 0, so both null and non-positive counts hide the entry: a count of 3 keeps it, while
            // null or 0 drops it.
            long? count = xg.bA(entry, filterText);
            return count.GetValueOrDefault() > 0
                   && count != null;
        }

        public override void Reset()
        {
            base.Reset();
            t.d = null;
        }

        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack selectedEntry)
        {
            // Matching goes by the selected entry's CallStack through GD, not by the entry object.
            // A null selection yields null without calling GD.
            if (selectedEntry != null)
                return GD(selectedEntry.CallStack);
            else
                return null;
        }

        hfl CallStacksView
        {
            // Hard cast: if the browser view is not an hfl, this throws InvalidCastException, and
            // the constructor already reads this property.
            get { return (hfl)BrowserView; }
        }

        public int A
        {
            get
            {
                // Typed text in x wins over the selected item: x of "15" gives 15 even when an
                // item is selected. Unparsable text such as "abc" falls back to I.g, for example
                // 10. With no selected item as well, the result is -1.
                int num = -1;
                bool flag = false;
                if (int.TryParse(CallStacksView.x, out num))
                {
                    flag = true;
                }
                else 
                {
                    num = -1;
                }
                if (!flag && CallStacksView.I != null)
                    num = CallStacksView.I.g;
                return num;
            }
            set
            {
                // Assigning the current value does nothing. Otherwise the first item in F whose g
                // equals the value is selected. The value is written into x as text, formatted
                // with hCJ.W, only when no item matches.
                if (value != A)
                {
                    foreach (hfz item in CallStacksView.F)
                    {
                        if (item.g == value)
                        {
                            CallStacksView.I = item;
                            return;
                        }
                    }
                    CallStacksView.x = value.ToString(hCJ.W);
                }
            }
        }

        public FunctionVisibilityLevel T
        {
            get
            {
                // Without d the level defaults to ManagedMemberReferences; otherwise d.YI()
                // decides it.
                if (d == null)
                    return FunctionVisibilityLevel.ManagedMemberReferences;
                else
                    return d.YI();
            }
        }

        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string sortField, bool option)
        {
            return new ValueComparer(sortField, option);
        }

        /// <summary>
        /// Compares entries by the double? that xg.F returns for the sort field. The option flag is
        /// passed through, and the other arguments are fixed at false, a zero time span and false.
        /// </summary>
        private sealed class ValueComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private readonly string sortField;
            private readonly bool option;

            internal ValueComparer(string sortField, bool option)
            {
                this.sortField = sortField;
                this.option = option;
            }

            public int Compare(ComparedInstanceSetCallStack x, ComparedInstanceSetCallStack y)
            {
                double? first = xg.F(x, this.sortField, false, TimeSpan.Zero, false, this.option);
                double? second = xg.F(y, this.sortField, false, TimeSpan.Zero, false, this.option);
                // Larger values sort first: 5 against 3 returns -1, so x goes ahead of y. If
                // either value is null, neither branch fires and 0 is returned, so an entry
                // without a value ties with every other entry.
                if (first < second
                && first != null && second != null)
                    return 1;
                if (first > second
                && first != null && second != null)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        /// Notify presenter that some of its settings has been changed.
        /// </summary>
        /// <param name="e">The changed property.</param>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            // Only a FramesVisibilityLevel change reloads the entries. The base call runs first
            // for every setting.
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                RetrieveAndUpdateEntries();
            }

        }

        public override void Dispose()
        {
            base.Dispose();
            t.Dispose();
            // Removing the handler last stops later view changes from reloading a browser that has
            // already been disposed.
            this.CallStacksView.c -= new System.EventHandler(this.OnViewChanged);
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> primaryEntries, List<string> secondaryEntries)
        {
            // Without heap-utilization data, the standard sort fields are used instead, with false
            // as the third argument.
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardSortEntries(primaryEntries, secondaryEntries, false);
                return;
            }

            primaryEntries.Add("AllocatedInstancesCount");
            primaryEntries.Add("Gen0AllocsCount");
            primaryEntries.Add("Gen1AllocsCount");
            primaryEntries.Add("Gen2AllocsCount");
            primaryEntries.Add("LargeAllocsCount");
            primaryEntries.Add("LiveInstancesCount");
            primaryEntries.Add("UnreachableInstancesCount");
            primaryEntries.Add("UnreachableBytesCount");

            secondaryEntries.Add("LiveBytesCount");
            secondaryEntries.Add("NewLiveInstancesCount");
            secondaryEntries.Add("NewLiveBytesCount");
            secondaryEntries.Add("AllocatedBytesCount");

            // Dispose and leak fields are appended only when their data is included, and always
            // after the four fixed secondary fields.
            if (IncludeDisposeAllocs)
            {
                secondaryEntries.Add("DisposedInstancesCount");
                secondaryEntries.Add("DeltaUndisposedInstancesCount");
            }

            if (IncludeMemLeakAllocs)
            {
                secondaryEntries.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendStandardViewInfo(hNN headerBuilder, hNN contentsBuilder, bool isSingleFieldSet)
        {
            // base.A is the inherited member, not this class's int A. When it is set, live and
            // peak counts go to the header. Collected, unreachable, allocation and optional counts
            // go to the contents builder, and isSingleFieldSet is ignored.
            if (base.A)
            {
                // When W is false, neither branch writes anything to either builder.
                if (W)
                {
                    if (B)
                    {
                        headerBuilder.Wi("LiveInstancesCount");
                        headerBuilder.Wi("LiveBytesCount");
                        headerBuilder.dv();

                        headerBuilder.Wi("PeakInstancesCount");
                        headerBuilder.Wi("PeakBytesCount");
                        contentsBuilder.Wi("CollectedInstancesCount");
                        contentsBuilder.Wi("CollectedBytesCount");
                        contentsBuilder.dv();

                        contentsBuilder.Wi("UnreachableInstancesCount");
                        contentsBuilder.Wi("UnreachableBytesCount");
                        contentsBuilder.dv();
                    }
                    if (HasAllocationInfo)
                    {
                        contentsBuilder.Wi("AllocatedInstancesCount");
                        contentsBuilder.Wi("AllocatedBytesCount");
                    }

                    if (IncludeDisposeAllocs)
                    {
                        contentsBuilder.dv();
                        contentsBuilder.Wi("DisposedInstancesCount");
                    }

                    if (IncludeHeapUtilizationAllocs)
                    {
                        contentsBuilder.dv();
                        contentsBuilder.Wi("Gen0AllocsCount");
                        contentsBuilder.II("Gen #1", "Gen1AllocsCount");
                        contentsBuilder.II("Gen #2", "Gen2AllocsCount");
                        contentsBuilder.II("Large heap", "LargeAllocsCount");
                    }

                    if (IncludeMemLeakAllocs)
                    {
                        contentsBuilder.dv();
                        contentsBuilder.Wi("MemoryLeakInstancesCount");
                    }
                }
            }
            else
            {
                if (W)
                {
                    if (B)
                    {
                        headerBuilder.Wi("LiveInstancesCount");
                        // base.T is the inherited T, not this class's FunctionVisibilityLevel
                        // property. It decides whether the new-live counts are added.
                        if (base.T)
                            headerBuilder.Wi("NewLiveInstancesCount");

                        if (NarrowDetailsInfo)
                            headerBuilder.dv();
                    }

                    if (HasAllocationInfo)
                    {
                        headerBuilder.Wi("AllocatedInstancesCount");
                        headerBuilder.Wi("AllocatedBytesCount");
                    }

                    // With isSingleFieldSet, the remaining fields continue in the header;
                    // otherwise they go to the contents builder. In both cases dv is called once
                    // before them.
                    hNN builder = isSingleFieldSet ? headerBuilder : contentsBuilder;

                    builder.dv();

                    if (B)
                    {
                        builder.Wi("LiveBytesCount");
                        if (base.T)
                            builder.Wi("NewLiveBytesCount");

                        builder.dv();
                    }

                    if (IncludeDisposeAllocs)
                    {
                        builder.Wi("DisposedInstancesCount");

                        // The delta of undisposed instances is added only with allocation info,
                        // just like the allocated counts above.
                        if (HasAllocationInfo)
                            builder.Wi("DeltaUndisposedInstancesCount");

                        builder.dv();
                    }

                    if (IncludeHeapUtilizationAllocs)
                    {
                        builder.Wi("Gen0AllocsCount");
                        builder.II("Gen #1", "Gen1AllocsCount");
                        builder.II("Gen #2", "Gen2AllocsCount");
                        builder.II("Large heap", "LargeAllocsCount");
                        builder.dv();
                        builder.Wi("UnreachableInstancesCount");
                        builder.Wi("UnreachableBytesCount");
                        builder.dv();
                    }

                    if (IncludeMemLeakAllocs)
                    {
                        builder.Wi("MemoryLeakInstancesCount");
                    }
                }
            }
        }

        protected override void AppendDisposeViewInfo(hNN headerBuilder, hNN contentsBuilder)
        {
            // Without dispose data, this view reuses the standard layout with isSingleFieldSet
            // false. The call is virtual, so a subclass override such as AllCallStacksBrowser's
            // runs here.
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            // As in the standard layout, W being false leaves both builders untouched.
            if (W)
            {
                headerBuilder.Wi("LiveInstancesCount");
                headerBuilder.Wi("DisposedInstancesCount");

                if (NarrowDetailsInfo)
                    headerBuilder.dv();

                if (HasAllocationInfo)
                {
                    headerBuilder.Wi("DeltaUndisposedInstancesCount");
                    headerBuilder.dv();
                }

                if (base.T)
                    contentsBuilder.Wi("NewLiveInstancesCount");

                contentsBuilder.Wi("LiveBytesCount");
                if (base.T)
                    contentsBuilder.Wi("NewLiveBytesCount");

                contentsBuilder.dv();

                if (HasAllocationInfo)
                {
                    contentsBuilder.Wi("AllocatedInstancesCount");
                    contentsBuilder.Wi("AllocatedBytesCount");
                    contentsBuilder.dv();
                }

                if (IncludeHeapUtilizationAllocs)
                {
                    contentsBuilder.Wi("Gen0AllocsCount");
                    contentsBuilder.II("Gen #1", "Gen1AllocsCount");
                    contentsBuilder.II("Gen #2", "Gen2AllocsCount");
                    contentsBuilder.II("Large heap", "LargeAllocsCount");
                    contentsBuilder.dv();
                    contentsBuilder.Wi("UnreachableInstancesCount");
                    contentsBuilder.Wi("UnreachableBytesCount");
                    contentsBuilder.dv();
                }

                if (IncludeMemLeakAllocs)
                {
                    contentsBuilder.Wi("MemoryLeakInstancesCount");
                }
            }
        }

        protected override void AppendHeapUtilizationViewInfo(hNN headerBuilder, hNN contentsBuilder)
        {
            // Same fallback as the dispose view. Unlike that view, the rest of this method runs
            // without a W check.
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            // The header collects the allocation, generation, live and unreachable counts. The
            // byte counts and the optional dispose and leak counts go to the contents builder.
            headerBuilder.Wi("AllocatedInstancesCount");
            if (NarrowDetailsInfo)
                headerBuilder.dv();
            headerBuilder.Wi("Gen0AllocsCount");
            headerBuilder.II("Gen #1", "Gen1AllocsCount");
            headerBuilder.II("Gen #2", "Gen2AllocsCount");
            headerBuilder.II("Large heap", "LargeAllocsCount");
            headerBuilder.dv();
            headerBuilder.Wi("LiveInstancesCount");

            headerBuilder.Wi("UnreachableInstancesCount");
            headerBuilder.Wi("UnreachableBytesCount");

            contentsBuilder.Wi("LiveBytesCount");

            // The new-live pair and its dv call appear only when base.T holds. Otherwise
            // AllocatedBytesCount follows LiveBytesCount directly.
            if (base.T)
            {
                contentsBuilder.Wi("NewLiveInstancesCount");
                contentsBuilder.Wi("NewLiveBytesCount");
                contentsBuilder.dv();
            }

            contentsBuilder.Wi("AllocatedBytesCount");
            contentsBuilder.dv();

            if (IncludeDisposeAllocs)
            {
                contentsBuilder.Wi("DisposedInstancesCount");
                contentsBuilder.Wi("DeltaUndisposedInstancesCount");
                contentsBuilder.dv();
            }

            if (IncludeMemLeakAllocs)
            {
                contentsBuilder.Wi("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendLeakAssertionViewInfo(hNN headerBuilder, hNN contentsBuilder)
        {
            // This method has no fallback and no W check. The header always gets the live and
            // memory-leak counts, even when IncludeMemLeakAllocs is false.
            headerBuilder.Wi("LiveInstancesCount");
            headerBuilder.Wi("MemoryLeakInstancesCount");
            if (base.T)
            {
                contentsBuilder.Wi("NewLiveInstancesCount");
            }
            contentsBuilder.Wi("LiveBytesCount");
            if (base.T)
            {
                contentsBuilder.Wi("NewLiveBytesCount");
            }
            contentsBuilder.dv();

            if (HasAllocationInfo)
            {
                contentsBuilder.Wi("AllocatedInstancesCount");
                contentsBuilder.Wi("AllocatedBytesCount");
                contentsBuilder.dv();
            }

            if (IncludeDisposeAllocs)
            {
                contentsBuilder.Wi("DisposedInstancesCount");
                if (HasAllocationInfo)
                    contentsBuilder.Wi("DeltaUndisposedInstancesCount");
                contentsBuilder.dv();
            }

            // Unlike the heap blocks of the other layouts, this block ends without a trailing dv
            // call.
            if (IncludeHeapUtilizationAllocs)
            {
                contentsBuilder.Wi("Gen0AllocsCount");
                contentsBuilder.II("Gen #1", "Gen1AllocsCount");
                contentsBuilder.II("Gen #2", "Gen2AllocsCount");
                contentsBuilder.II("Large heap", "LargeAllocsCount");
                contentsBuilder.dv();
                contentsBuilder.Wi("UnreachableInstancesCount");
                contentsBuilder.Wi("UnreachableBytesCount");
            }
        }

        void OnPresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Applies the same reload rule as PresenterSettingsChanged to a property-changed
            // event.
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                RetrieveAndUpdateEntries();
            }
        }

        private void OnViewChanged(object sender, EventArgs e)
        {
            // c is raised after the reload call returns. The null check skips raising it when
            // nothing is subscribed.
            this.RetrieveAndUpdateEntries();
            if (this.c != null)
                this.c(this, EventArgs.Empty);
        }

        private static hfz CreateDepthItem(int depth)
        {
            return new hfz(depth);
        }
    }
}
