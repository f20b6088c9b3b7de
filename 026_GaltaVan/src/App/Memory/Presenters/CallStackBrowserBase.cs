/*
 * Shared presenter logic for call stack lists built on SortableProfilerBrowser. It supplies the
 * zero-value filter and a descending comparer for sorting, decides which sort fields and detail
 * rows each view kind offers, and reloads the entries when the frame depth or the frames
 * visibility level changes. The frame depth is read from and written to the TypeCallStacksView,
 * either as typed text or as a preset VisibilityLevelItem. A DisplayRootChanged notification
 * reloads the list and then raises Refreshed. Several layouts fall back to the virtual
 * AppendStandardViewInfo, so a subclass override of it also changes those fallbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace App.Memory.Presenters
{
    public abstract partial class CallStackBrowserBase : SortableProfilerBrowser<ComparedInstanceSetCallStack>, IBrowser
    {
        #region Fields

        /// <summary>
        /// Filled by the static constructor with the preset frame depths 1, 5, 10, 20 and -1.
        /// </summary>
        private static readonly int[] frameDepthValues;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Raised when the entries have been refreshed after the frame depth has changed.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Keeps an entry only when its sort value for the given field is above zero. A null sort
        /// value also fails the lifted comparison, so entries without a value are dropped whenever
        /// zero values are hidden.
        /// </summary>
        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string sortFieldId)
        {
            long? sortValue = CallStackValues.GetSortValue(entry, sortFieldId);
            return sortValue > 0;
        }

        /// <summary>
        /// The base reset runs first, and only then is CallStackCache.Current cleared.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CallStackCache.Current = null;
        }

        /// <summary>
        /// Looks the entry up by its CallStack through FindMatchingCallStack; a null entry gives
        /// null without any lookup.
        /// </summary>
        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack entry)
        {
            if (entry != null)
            {
                return FindMatchingCallStack(entry.CallStack);
            }
            return null;
        }

        /// <summary>
        /// Casts BrowserView to TypeCallStacksView. The browser has to be built with that view
        /// type, or every frame depth access throws InvalidCastException.
        /// </summary>
        private TypeCallStacksView CallStacksView
        {
            get { return (TypeCallStacksView)BrowserView; }
        }

        /// <summary>
        /// Gets or sets the number of frames displayed in the profiler list
        /// </summary>
        public int FrameDepth
        {
            // Typed text wins over the preset list. Text that parses as an integer is returned as
            // is; otherwise the selected preset's Value is used, and -1 results when neither is
            // present. For example, text "15" gives 15, while unparsable text with the preset of
            // value 10 selected gives 10.
            get
            {
                int root = -1;
                bool success = false;
                if (int.TryParse(this.CallStacksView.DisplayRootText, out root))
                {
                    success = true;
                }
                else
                {
                    root = -1;
                }


                // Consulted only when parsing failed, so a number typed into the text box
                // overrides the selected preset.
                if (!success && this.CallStacksView.SelectedDisplayRootCount != null)
                {
                    root = this.CallStacksView.SelectedDisplayRootCount.Value;
                }

                return root;
            }

            // Does nothing when the value already equals the current depth. A value that matches a
            // preset is applied by selecting that preset. Any other value, say 15, is written into
            // the display text with FormatSettings.Culture, and the getter then parses it back.
            set
            {
                if (value != this.FrameDepth)
                {
                    foreach (VisibilityLevelItem item in this.CallStacksView.DisplayRoots)
                    {
                        if (item.Value == value)
                        {
                            this.CallStacksView.SelectedDisplayRootCount = item;
                            // Returns right after selecting a preset so that the display text is
                            // not also overwritten.
                            return;
                        }
                    }

                    this.CallStacksView.DisplayRootText = value.ToString(FormatSettings.Culture);
                }
            }
        }

        public FunctionVisibilityLevel VisibilityLevel
        {
            // Without a settings presenter the level defaults to External.
            get
            {
                if (this.SettingsPresenter == null)
                    return GaltaVan.Profiler.FunctionVisibilityLevel.External;
                else
                    return this.SettingsPresenter.GetFunctionVisibilityLevel();
            }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Every sort builds a new CallStackComparer for the current field and AssociateMemory
        /// setting.
        /// </summary>
        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string sortFieldId,
            bool associateMemory)
        {
            return new CallStackComparer(sortFieldId, associateMemory);
        }

        /// <summary>
        /// The base handler runs first and may rebuild the sort items. A FramesVisibilityLevel
        /// change then reloads the entries instead of only re-sorting the current ones.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                this.RetrieveAndUpdateEntries();
            }
        }

        /// <summary>
        /// The base browser is disposed before the call stack cache, and the DisplayRootChanged
        /// handler is detached last. Detaching with a new delegate works because delegates over the
        /// same target and method compare equal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            CallStackCache.Dispose();
            this.CallStacksView.DisplayRootChanged -= new EventHandler(CallStacksView_DisplayRootChanged);
        }

        #region Sort items

        /// <summary>
        /// When heap utilization data is excluded, the standard sort list is used with
        /// isSingleFieldSet false. Otherwise the eight allocation, generation and unreachable
        /// counts form the primary list. The live, new-live and allocated counts form the secondary
        /// list, with dispose and leak fields added only when those kinds of data are included.
        /// </summary>
        protected override void AppendHeapUtilizationSortEntries(List<string> sortItems, List<string> secondarySortItems)
        {
            if (!this.IncludeHeapUtilizationAllocs)
            {
                AppendStandardSortEntries(sortItems, secondarySortItems, false);
                return;
            }

            sortItems.Add("AllocatedInstancesCount");
            sortItems.Add("Gen0AllocsCount");
            sortItems.Add("Gen1AllocsCount");
            sortItems.Add("Gen2AllocsCount");
            sortItems.Add("LargeAllocsCount");
            sortItems.Add("LiveInstancesCount");
            sortItems.Add("UnreachableInstancesCount");
            sortItems.Add("UnreachableBytesCount");

            secondarySortItems.Add("LiveBytesCount");
            secondarySortItems.Add("NewLiveInstancesCount");
            secondarySortItems.Add("NewLiveBytesCount");
            secondarySortItems.Add("AllocatedBytesCount");
            if (this.IncludeDisposeAllocs)
            {
                secondarySortItems.Add("DisposedInstancesCount");
                secondarySortItems.Add("DeltaUndisposedInstancesCount");
            }

            if (this.IncludeMemLeakAllocs)
            {
                secondarySortItems.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Falls back to the standard layout when dispose data is excluded. When it is included but
        /// no allocation info is available, neither builder receives any item. The header holds the
        /// live and disposed counts, plus the undisposed delta when HasAllocationInfo is set. The
        /// contents list sizes, diffs when ShowDiffs is set, and allocation, generation and leak
        /// rows for whichever data is included, separated by empty items.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!this.IncludeDisposeAllocs)
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            if (base.IsAllocationInfoAvailable)
            {
                headerBuilder.AppendItem("LiveInstancesCount");
                headerBuilder.AppendItem("DisposedInstancesCount");
                // An extra empty header item is added only in the narrow details layout.
                if (NarrowDetailsInfo)
                    headerBuilder.AppendEmptyItem();

                if (this.HasAllocationInfo)
                {
                    headerBuilder.AppendItem("DeltaUndisposedInstancesCount");
                    headerBuilder.AppendEmptyItem();
                }

                if (this.ShowDiffs)
                    contentsBuilder.AppendItem("NewLiveInstancesCount");

                contentsBuilder.AppendItem("LiveBytesCount");

                if (this.ShowDiffs)
                    contentsBuilder.AppendItem("NewLiveBytesCount");

                contentsBuilder.AppendEmptyItem();

                if (this.HasAllocationInfo)
                {
                    contentsBuilder.AppendItem("AllocatedInstancesCount");
                    contentsBuilder.AppendItem("AllocatedBytesCount");
                    contentsBuilder.AppendEmptyItem();
                }

                if (IncludeHeapUtilizationAllocs)
                {
                    contentsBuilder.AppendItem("Gen0AllocsCount");
                    contentsBuilder.Append("Gen #1", "Gen1AllocsCount");
                    contentsBuilder.Append("Gen #2", "Gen2AllocsCount");

                    contentsBuilder.Append("Large heap", "LargeAllocsCount");
                    contentsBuilder.AppendEmptyItem();

                    contentsBuilder.AppendItem("UnreachableInstancesCount");
                    contentsBuilder.AppendItem("UnreachableBytesCount");

                    contentsBuilder.AppendEmptyItem();
                }

                if (this.IncludeMemLeakAllocs)
                {
                    contentsBuilder.AppendItem("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// Falls back to the standard layout when heap utilization data is excluded. Otherwise the
        /// header carries the allocation count, the per-generation and large heap counts, and the
        /// live and unreachable counts. The contents start with live bytes and add diff, dispose
        /// and leak rows as those options allow.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!this.IncludeHeapUtilizationAllocs)
            {
                this.AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }

            headerBuilder.AppendItem("AllocatedInstancesCount");
            if (NarrowDetailsInfo)
                headerBuilder.AppendEmptyItem();

            headerBuilder.AppendItem("Gen0AllocsCount");
            headerBuilder.Append("Gen #1", "Gen1AllocsCount");
            headerBuilder.Append("Gen #2", "Gen2AllocsCount");

            headerBuilder.Append("Large heap", "LargeAllocsCount");
            headerBuilder.AppendEmptyItem();

            headerBuilder.AppendItem("LiveInstancesCount");
            headerBuilder.AppendItem("UnreachableInstancesCount");
            headerBuilder.AppendItem("UnreachableBytesCount");

            contentsBuilder.AppendItem("LiveBytesCount");

            if (this.ShowDiffs)
            {
                contentsBuilder.AppendItem("NewLiveInstancesCount");
                contentsBuilder.AppendItem("NewLiveBytesCount");
                contentsBuilder.AppendEmptyItem();
            }

            contentsBuilder.AppendItem("AllocatedBytesCount");
            contentsBuilder.AppendEmptyItem();

            if (this.IncludeDisposeAllocs)
            {
                contentsBuilder.AppendItem("DisposedInstancesCount");
                contentsBuilder.AppendItem("DeltaUndisposedInstancesCount");
                contentsBuilder.AppendEmptyItem();
            }

            if (this.IncludeMemLeakAllocs)
            {
                contentsBuilder.AppendItem("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Unlike the dispose and heap utilization layouts, this one has no fallback: the live and
        /// leak counts are always in the header. The contents add diff, allocation, dispose and
        /// generation rows by the same flags as the other layouts. The undisposed delta needs both
        /// dispose data and allocation info.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            headerBuilder.AppendItem("LiveInstancesCount");
            headerBuilder.AppendItem("MemoryLeakInstancesCount");

            if (this.ShowDiffs)
            {
                contentsBuilder.AppendItem("NewLiveInstancesCount");
            }

            contentsBuilder.AppendItem("LiveBytesCount");

            if (this.ShowDiffs)
            {
                contentsBuilder.AppendItem("NewLiveBytesCount");
            }

            contentsBuilder.AppendEmptyItem();

            if (this.HasAllocationInfo)
            {
                contentsBuilder.AppendItem("AllocatedInstancesCount");
                contentsBuilder.AppendItem("AllocatedBytesCount");
                contentsBuilder.AppendEmptyItem();
            }

            if (this.IncludeDisposeAllocs)
            {
                contentsBuilder.AppendItem("DisposedInstancesCount");
                if (this.HasAllocationInfo)
                {
                    contentsBuilder.AppendItem("DeltaUndisposedInstancesCount");
                }
                contentsBuilder.AppendEmptyItem();
            }

            if (IncludeHeapUtilizationAllocs)
            {
                contentsBuilder.AppendItem("Gen0AllocsCount");
                contentsBuilder.Append("Gen #1", "Gen1AllocsCount");
                contentsBuilder.Append("Gen #2", "Gen2AllocsCount");

                contentsBuilder.Append("Large heap", "LargeAllocsCount");
                contentsBuilder.AppendEmptyItem();

                contentsBuilder.AppendItem("UnreachableInstancesCount");
                contentsBuilder.AppendItem("UnreachableBytesCount");
            }
        }

        /// <summary>
        /// Reloads the entries when the sender reports a FramesVisibilityLevel change, the same
        /// reaction as PresenterSettingsChanged.
        /// </summary>
        private void SettingsPresenter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                this.RetrieveAndUpdateEntries();
            }
        }

        /// <summary>
        /// Entries are reloaded before Refreshed is raised, so subscribers run after
        /// RetrieveAndUpdateEntries has returned. The null check skips raising the event when
        /// nobody has subscribed.
        /// </summary>
        private void CallStacksView_DisplayRootChanged(object sender, EventArgs e)
        {
            this.RetrieveAndUpdateEntries();
            if (this.Refreshed != null)
                this.Refreshed(this, EventArgs.Empty);
        }

        #endregion Sort items

        private static VisibilityLevelItem CreateDisplayRootItem(int count)
        {
            return new VisibilityLevelItem(count);
        }

        static CallStackBrowserBase()
        {
            frameDepthValues = new int[] { 1, 5, 10, 20, -1 };
        }

        #endregion Methods
        #region Nested Types

        /// <summary>
        /// Orders entries by descending value of one sort field, so the largest value comes first.
        /// Values are fetched with fixed extra arguments, so only the field id and the memory
        /// association flag affect the order.
        /// </summary>
        private sealed class CallStackComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private readonly string sortFieldId;
            private readonly bool associateMemory;

            internal CallStackComparer(string sortFieldId, bool associateMemory)
            {
                this.sortFieldId = sortFieldId;
                this.associateMemory = associateMemory;
            }

            /// <summary>
            /// Both values are computed on every comparison. Returning 1 when x is smaller puts x
            /// after y: with x at 3 and y at 10 the result is 1, so 10 sorts first. If either value
            /// is null, both lifted comparisons are false and 0 is returned.
            /// </summary>
            public int Compare(ComparedInstanceSetCallStack x, ComparedInstanceSetCallStack y)
            {
                double? xValue = CallStackValues.GetValue(x, this.sortFieldId, false, TimeSpan.Zero, false, this.associateMemory);
                double? yValue = CallStackValues.GetValue(y, this.sortFieldId, false, TimeSpan.Zero, false, this.associateMemory);

                if (xValue < yValue)
                {
                    return 1;
                }

                if (xValue > yValue)
                {
                    return -1;
                }

                return 0;
            }
        }

        #endregion Nested Types
    }
}
