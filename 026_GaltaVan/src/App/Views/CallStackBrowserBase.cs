/*
 * Shared presenter for call stack browsers over ComparedInstanceSetCallStack entries. It supplies
 * the zero-value filter and a descending comparer, both reading metrics through CallStackMetrics
 * by sort field id. It also exposes a frames visibility level that is read from and written to the
 * call stack view's text or its level list. A change of that level, in the view or as the
 * FramesVisibilityLevel presenter setting, re-retrieves the entries, and a view change also raises
 * ContentsChanged. The Append methods pick which metric keys appear in the sort lists and in the
 * header and contents parts of the details, depending on the included allocation kinds and on
 * whether a previous snapshot or allocation info exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using X;

namespace App.Views
{
    public abstract partial class CallStackBrowserBase : SortableProfilerBrowser<ComparedInstanceSetCallStack>, ICallStackBrowser
    {
        private static readonly int[] visibilityLevels = new int[] { 1, 5, 10, 20, -1 };

        public event EventHandler ContentsChanged;

        /// <summary>
        /// GetCount gives a nullable count, and a lifted comparison with null is false, so entries
        /// without a count are dropped along with zero and negative counts.
        /// </summary>
        protected override bool FilterEntry(ComparedInstanceSetCallStack entry, string sortFieldId)
        {
            long? value = CallStackMetrics.GetCount(entry, sortFieldId);
            return value > 0;
        }

        public override void Reset()
        {
            base.Reset();
            comparisonFilter.Reference = null;
        }

        /// <summary>
        /// Matching uses only the call stack, so the result may be a different object than the one
        /// passed in; a null entry gives null.
        /// </summary>
        public override ComparedInstanceSetCallStack FindMatchingEntry(ComparedInstanceSetCallStack entry)
        {
            if (entry != null)
            {
                return FindEntryByCallStack(entry.CallStack);
            }
            return null;
        }

        private CallStackBrowserView CallStackView
        {
            get { return (CallStackBrowserView)BrowserView; }
        }

        /// <summary>
        /// Typed text wins when it parses as an int; otherwise the selected item's Level is used,
        /// or -1 when nothing is selected. Example: text "7" gives 7, while unparsable text with an
        /// item of Level 10 selected gives 10.
        /// </summary>
        public int FramesVisibilityLevel
        {
            get
            {
                int level;
                if (!int.TryParse(CallStackView.VisibilityLevelText, out level))
                {
                    level = -1;
                    if (CallStackView.SelectedVisibilityLevel != null)
                    {
                        level = CallStackView.SelectedVisibilityLevel.Level;
                    }
                }
                return level;
            }
            // Does nothing when the value already matches. A value equal to an item's Level
            // selects that item; any other value is written as text using
            // FormatSettings.FormatProvider, where the getter's parse will find it.
            set
            {
                if (value != FramesVisibilityLevel)
                {
                    foreach (SortItem item in CallStackView.VisibilityLevelItems)
                    {
                        if (item.Level == value)
                        {
                            CallStackView.SelectedVisibilityLevel = item;
                            return;
                        }
                    }
                    CallStackView.VisibilityLevelText = value.ToString(FormatSettings.FormatProvider);
                }
            }
        }

        protected override IComparer<ComparedInstanceSetCallStack> CreateComparer(string sortFieldId, bool showPerSec)
        {
            return new CallStackComparer(sortFieldId, showPerSec);
        }

        /// <summary>
        /// A FramesVisibilityLevel setting change re-retrieves the entries instead of only
        /// refiltering and resorting the current ones.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                RetrieveAndUpdateEntries();
            }
        }

        /// <summary>
        /// Base disposal runs first; then the comparison filter is disposed and the view handler is
        /// detached.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            comparisonFilter.Dispose();
            CallStackView.VisibilityLevelChanged -= new EventHandler(callStackView_VisibilityLevelChanged);
        }

        /// <summary>
        /// Without heap utilization allocations the standard sort entries are used instead.
        /// Otherwise the header keys match those of AppendHeapUtilizationViewInfo, and dispose and
        /// memory leak keys are added to the contents only when those allocation kinds are
        /// included.
        /// </summary>
        protected override void AppendHeapUtilizationSortEntries(List<string> headerEntries, List<string> contentsEntries)
        {
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardSortEntries(headerEntries, contentsEntries, false);
                return;
            }
            headerEntries.Add("AllocatedInstancesCount");
            headerEntries.Add("Gen0AllocsCount");
            headerEntries.Add("Gen1AllocsCount");
            headerEntries.Add("Gen2AllocsCount");
            headerEntries.Add("LargeAllocsCount");
            headerEntries.Add("LiveInstancesCount");
            headerEntries.Add("UnreachableInstancesCount");
            headerEntries.Add("UnreachableBytesCount");
            contentsEntries.Add("LiveBytesCount");
            contentsEntries.Add("NewLiveInstancesCount");
            contentsEntries.Add("NewLiveBytesCount");
            contentsEntries.Add("AllocatedBytesCount");
            if (IncludeDisposeAllocs)
            {
                contentsEntries.Add("DisposedInstancesCount");
                contentsEntries.Add("DeltaUndisposedInstancesCount");
            }
            if (IncludeMemLeakAllocs)
            {
                contentsEntries.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendHeapUtilizationViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            // Without heap utilization allocations, the standard values are shown instead.
            if (!IncludeHeapUtilizationAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
                return;
            }
            // With NarrowDetailsInfo an extra separator follows the allocated instance count. The
            // generation 1, generation 2 and large heap values pass an explicit text along with
            // their key.
            headerBuilder.AppendValue("AllocatedInstancesCount");
            if (NarrowDetailsInfo)
            {
                headerBuilder.AppendSeparator();
            }
            headerBuilder.AppendValue("Gen0AllocsCount");
            headerBuilder.AppendValue("Gen #1", "Gen1AllocsCount");
            headerBuilder.AppendValue("Gen #2", "Gen2AllocsCount");
            headerBuilder.AppendValue("Large heap", "LargeAllocsCount");
            headerBuilder.AppendSeparator();
            headerBuilder.AppendValue("LiveInstancesCount");
            headerBuilder.AppendValue("UnreachableInstancesCount");
            headerBuilder.AppendValue("UnreachableBytesCount");

            contentsBuilder.AppendValue("LiveBytesCount");
            // The two new live values, and the separator after them, are added only when a
            // previous snapshot exists.
            if (HasPreviousSnapshot)
            {
                contentsBuilder.AppendValue("NewLiveInstancesCount");
                contentsBuilder.AppendValue("NewLiveBytesCount");
                contentsBuilder.AppendSeparator();
            }
            contentsBuilder.AppendValue("AllocatedBytesCount");
            contentsBuilder.AppendSeparator();
            if (IncludeDisposeAllocs)
            {
                contentsBuilder.AppendValue("DisposedInstancesCount");
                contentsBuilder.AppendValue("DeltaUndisposedInstancesCount");
                contentsBuilder.AppendSeparator();
            }
            if (IncludeMemLeakAllocs)
            {
                contentsBuilder.AppendValue("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Live and memory leak counts form the header. The contents hold the byte values, then the
        /// allocation, dispose and heap utilization groups, each closed by a separator and each
        /// present only when its data or allocation kind is available.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            headerBuilder.AppendValue("LiveInstancesCount");
            headerBuilder.AppendValue("MemoryLeakInstancesCount");

            if (HasPreviousSnapshot)
            {
                contentsBuilder.AppendValue("NewLiveInstancesCount");
            }
            contentsBuilder.AppendValue("LiveBytesCount");
            if (HasPreviousSnapshot)
            {
                contentsBuilder.AppendValue("NewLiveBytesCount");
            }
            contentsBuilder.AppendSeparator();
            // The allocated counts are listed here only when there is allocation info. Delta
            // undisposed needs that info as well.
            if (HasAllocationInfo)
            {
                contentsBuilder.AppendValue("AllocatedInstancesCount");
                contentsBuilder.AppendValue("AllocatedBytesCount");
                contentsBuilder.AppendSeparator();
            }
            if (IncludeDisposeAllocs)
            {
                contentsBuilder.AppendValue("DisposedInstancesCount");
                if (HasAllocationInfo)
                {
                    contentsBuilder.AppendValue("DeltaUndisposedInstancesCount");
                }
                contentsBuilder.AppendSeparator();
            }
            if (IncludeHeapUtilizationAllocs)
            {
                contentsBuilder.AppendValue("Gen0AllocsCount");
                contentsBuilder.AppendValue("Gen #1", "Gen1AllocsCount");
                contentsBuilder.AppendValue("Gen #2", "Gen2AllocsCount");
                contentsBuilder.AppendValue("Large heap", "LargeAllocsCount");
                contentsBuilder.AppendSeparator();
                contentsBuilder.AppendValue("UnreachableInstancesCount");
                contentsBuilder.AppendValue("UnreachableBytesCount");
            }
        }

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                RetrieveAndUpdateEntries();
            }
        }

        /// <summary>
        /// Entries are retrieved again before ContentsChanged is raised, so listeners are notified
        /// after the refresh has been requested.
        /// </summary>
        private void callStackView_VisibilityLevelChanged(object sender, EventArgs e)
        {
            RetrieveAndUpdateEntries();
            if (ContentsChanged != null)
            {
                ContentsChanged(this, EventArgs.Empty);
            }
        }

        private static SortItem CreateSortItem(int level)
        {
            return new SortItem(level);
        }

        private sealed class CallStackComparer : IComparer<ComparedInstanceSetCallStack>
        {
            private readonly string sortField;
            private readonly bool showPerSec;

            internal CallStackComparer(string sortField, bool showPerSec)
            {
                this.sortField = sortField;
                this.showPerSec = showPerSec;
            }

            /// <summary>
            /// Sorts in descending order, so a larger value comes first. Example: x at 5 and y at 3
            /// gives -1, placing x before y. If either value is null both lifted comparisons are
            /// false and 0 is returned, so a null value compares equal to anything.
            /// </summary>
            public int Compare(ComparedInstanceSetCallStack x, ComparedInstanceSetCallStack y)
            {
                double? xValue = CallStackMetrics.GetValue(x, sortField, false, TimeSpan.Zero, false, showPerSec);
                double? yValue = CallStackMetrics.GetValue(y, sortField, false, TimeSpan.Zero, false, showPerSec);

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
    }
}
