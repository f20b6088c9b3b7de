/*
 * Lists the GC root paths that keep a chosen set of type instances alive, and sorts, filters and
 * describes them by six per-path counters. SetInstances stores the instance ids and filter and
 * starts a retrieval, which runs asynchronously. EndRetrieveEntries then records how many
 * instances the result covers and returns its paths. OnEntriesUpdated compares that count, and the
 * truncation flag, with the request to show an info message. Settings changes, preference changes
 * and SetInstances all lead to RetrieveAndUpdateEntries, so each of them rebuilds the list from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Util;
using GaltaVan.Drawing;

using App.Views;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeRootPathsBrowser :SortableProfilerBrowser<TypeRootPathInfo>
    {
        #region Retain reference to settings=================

        /// <summary>
        /// Any change to any root-path setting, truncation for example, triggers a full
        /// re-retrieval, because the retrieved paths depend on those settings.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RetrieveAndUpdateEntries();
        }

        public RootPathsSettings Settings
        {
            get { return m_settings; }
        }

        #endregion

        void Comparison_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            // The flag change is wrapped in BeginUpdate/EndUpdate, and the finally block ensures
            // EndUpdate runs even if the setter throws.
            BeginUpdate();
            try
            {
                BrowserView.CaptureSnapshotsAvailable = false;
            }
            finally
            {
                EndUpdate();
            }
        }

        protected internal override void PreferencesChanged()
        {
            // The base handles its own preference changes first; the root paths are then retrieved
            // again with the new preferences.
            base.PreferencesChanged();

            RetrieveAndUpdateEntries();
        }

        IHierarchyView BrowserView
        {
            get { return (IHierarchyView)base.BrowserView; }
        }

        protected override void OnEntriesUpdated(EntriesUpdatedEventArgs<TypeRootPathInfo> e)
        {
            base.OnEntriesUpdated(e);

            string infoText = null;
            // While a retrieval is still running the message stays null, so any stale warning is
            // cleared instead of shown with partial counts.
            if (!IsRetrieving)
            {
                // With no instances set, the requested count is 0, so the partial-coverage warning
                // cannot appear.
                int requestedCount = m_instanceIds != null ? m_instanceIds.Count : 0;
                // Truncation is checked first and wins. If 12 of 40 requested instances were
                // retrieved and entries were also truncated, only the truncation message is shown.
                if (this.EntriesTruncated)
                {
                    infoText =
                        string.Format(FormatSettings.Culture,
                        "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.", this.MaxEntries);
                }
                else if (m_nRetrievedInstances < requestedCount)
                {
                    infoText =
                        string.Format(FormatSettings.Culture,
                        "Root paths only include {0} (of {1}) instances.",
                            m_nRetrievedInstances, requestedCount);
                }
            }

            BrowserView.InfoMessage = infoText;
        }

        private void UpdateRetrievedRootPaths(RetrievedTypeRootPaths retrievedPaths)
        {
            // A null result counts as zero retrieved instances, which makes OnEntriesUpdated
            // report partial coverage whenever instances were requested.
            if (retrievedPaths != null)
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            else
                m_nRetrievedInstances = 0;

            // The view's truncation flag mirrors the current setting each time a result arrives,
            // so the two stay in step.
            this.BrowserView.TruncateRootPaths = m_settings.RootPathTrunc != RootPathTrunc.NoTruncation;
        }

        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
        {
            // Returns the first active entry whose root path matches; a null entry or no match
            // gives null.
            if (entry != null)
            {
                foreach (TypeRootPathInfo crp in this.ActiveEntries)
                {
                    if (crp.RootPath.Matches(entry.RootPath))
                        return crp;
                }
            }
            return null;
        }

        protected override bool FilterEntry(TypeRootPathInfo rootPath, String sortFieldId)
        {
            // Only paths with a positive value in the active sort field pass. An unrecognised
            // field id filters out every entry.
            switch (sortFieldId)
            {
                case "LiveInstancesCount":
                    return rootPath.LiveInstancesCount > 0;
                case "LiveBytesCount":
                    return rootPath.LiveBytesCount > 0;
                case "NewLiveInstancesCount":
                    return rootPath.NewLiveInstancesCount > 0;
                case "NewLiveBytesCount":
                    return rootPath.NewLiveBytesCount > 0;
                case "DisposedInstancesCount":
                    return rootPath.DisposedInstancesCount > 0;
                case "MemoryLeakInstancesCount":
                    return rootPath.MemoryLeakInstancesCount > 0;
                default:
                    return false;
            }
        }

        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        protected override IList<TypeRootPathInfo> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // Without a result no list is returned, and m_nRetrievedInstances keeps the value from
            // the previous retrieval.
            if (e.HasResult)
            {
                // The cast assumes the asynchronous operation produced RetrievedTypeRootPaths; any
                // other result type throws InvalidCastException here.
                OperationCompletedEventArgs<RetrievedTypeRootPaths> args2 = (OperationCompletedEventArgs<RetrievedTypeRootPaths>)e;
                RetrievedTypeRootPaths rootPaths = args2.Result;

                // The instance count must be recorded before the entries are returned, because
                // OnEntriesUpdated reads it when the new list is shown.
                UpdateRetrievedRootPaths(rootPaths);
                return rootPaths.GetTypeRootPaths();
            }

            return null;
        }

        protected override CallStackInfoBuilder CreateInfoBuilder(TypeRootPathInfo callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Snapshot timing, per-second and utilisation options are ignored, because root path
            // entries show raw counts only.
            return new RootPathInfoBuilder(callStack);
        }

        protected override IComparer<TypeRootPathInfo> CreateComparer(
                String sortFieldId, bool showUtilPercent)
        {
            // The comparer depends only on the sort field; showUtilPercent has no effect on root
            // path order.
            return new RootPathComparer(sortFieldId);
        }

        private sealed partial class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            internal RootPathComparer(string sortField)
            {
                this.sortField = sortField;
            }

            #region IComparer<TypeRootPathInfo> Members

            /// <summary>
            /// Compare sorts in descending order: with live counts 5 and 3, Compare returns -1, so
            /// the path with 5 comes first. Equal values give 0, and the explicit comparisons avoid
            /// the overflow that subtracting large counts could cause.
            /// </summary>
            public int Compare(TypeRootPathInfo crp1, TypeRootPathInfo crp2)
            {
                int val1;
                int val2;
                switch (sortField)
                {
                    case "LiveInstancesCount":
                        val1 = crp1.LiveInstancesCount;
                        val2 = crp2.LiveInstancesCount;
                        break;
                    case "LiveBytesCount":
                        val1 = crp1.LiveBytesCount;
                        val2 = crp2.LiveBytesCount;
                        break;
                    case "NewLiveInstancesCount":
                        val1 = crp1.NewLiveInstancesCount;
                        val2 = crp2.NewLiveInstancesCount;
                        break;
                    case "NewLiveBytesCount":
                        val1 = crp1.NewLiveBytesCount;
                        val2 = crp2.NewLiveBytesCount;
                        break;
                    case "MemoryLeakInstancesCount":
                        val1 = crp1.MemoryLeakInstancesCount;
                        val2 = crp2.MemoryLeakInstancesCount;
                        break;
                    case "DisposedInstancesCount":
                        val1 = crp1.DisposedInstancesCount;
                        val2 = crp2.DisposedInstancesCount;
                        break;
                    default:
                        // A sort field not covered here throws, so every id offered as a sort
                        // entry must appear in this switch.
                        throw new InvalidOperationException("Unexpected class field");
                }

                if (val1 < val2)
                    return 1;
                else if (val1 > val2)
                    return -1;
                else
                    return 0;
            }

            #endregion
        }

        private sealed partial class RootPathInfoBuilder : CallStackInfoBuilder
        {
            /// <summary>
            /// The base builder gets zero time and both options off, so per-second and percentage
            /// output are never used for root paths.
            /// </summary>
            internal RootPathInfoBuilder(TypeRootPathInfo rootPath)
                : base(rootPath, TimeSpan.Zero, false, false)
            {
                this.rootPath = rootPath;
            }

            protected override string GetPlainFieldText(String fieldId, CultureInfo cultureInfo)
            {
                // A builder made without a root path shows "?" for every field instead of failing.
                if (rootPath == null)
                    return "?";

                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        return CallStackMetrics.FormatValue(rootPath.LiveInstancesCount, cultureInfo);
                    case "LiveBytesCount":
                        return CallStackMetrics.FormatValue(rootPath.LiveBytesCount, cultureInfo);
                    case "NewLiveInstancesCount":
                        return CallStackMetrics.FormatValue(rootPath.NewLiveInstancesCount, cultureInfo);
                    case "NewLiveBytesCount":
                        return CallStackMetrics.FormatValue(rootPath.NewLiveBytesCount, cultureInfo);
                    case "MemoryLeakInstancesCount":
                        return CallStackMetrics.FormatValue(rootPath.MemoryLeakInstancesCount, cultureInfo);
                    case "DisposedInstancesCount":
                        return CallStackMetrics.FormatValue(rootPath.DisposedInstancesCount, cultureInfo);
                    default:
                        // Unknown field ids throw, so the layout methods may only append the six
                        // fields handled here.
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }

        protected override void AppendStandardViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            // Both live counters always go in the header; the new-instance pair follows on a
            // second header line only when the snapshots carry that data.
            headerBuilder.AppendField("LiveInstancesCount");
            headerBuilder.AppendField("LiveBytesCount");

            if (HasNewAndRemovedData)
            {
                headerBuilder.AppendLine();
                headerBuilder.AppendField("NewLiveInstancesCount");
                headerBuilder.AppendField("NewLiveBytesCount");
            }
            // With isSingleFieldSet, the dispose and leak fields also go into the header;
            // otherwise they go into the contents.
            CallStackInfoBuilder builder;
            if (isSingleFieldSet)
                builder = headerBuilder;
            else
                builder = contentsBuilder;
            if (IncludeDisposeInstances)
            {
                // The line breaks before and after set the disposed count apart from the fields
                // around it.
                builder.AppendLine();
                builder.AppendField("DisposedInstancesCount");
                builder.AppendLine();
            }
            if (IncludeMemLeakInstances)
            {
                builder.AppendLine();
                builder.AppendField("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendHeapUtilizationViewInfo(CallStackInfoBuilder headerBuilder, CallStackInfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        public void SetInstances(TypeInstancesFilterDefinition filter, IList<TypeInstanceId> instanceIds)
        {
            m_filter = filter;

            // A null list becomes an empty array before it is passed to ArrayHelper.AsNonEmpty,
            // and the stored ids set the requested count used in the coverage message.
            m_instanceIds = ArrayHelper.AsNonEmpty<TypeInstanceId>(
                instanceIds != null ? instanceIds : ArrayUtilities<GaltaVan.Profiler.Memory.TypeInstanceId>.Empty, false);
            // Changing the instance set always re-retrieves, even when the same ids are passed
            // again.
            RetrieveAndUpdateEntries();
        }

        public TypeRootPathInfo FindRootPathWithInstance(TypeInstanceId typeInstanceId)
        {
            // Returns the first active root path containing the instance, or null when no path
            // contains it; entries removed by the filter are not searched.
            foreach (TypeRootPathInfo rootPath in this.ActiveEntries)
            {
                if (rootPath.Contains(typeInstanceId))
                    return rootPath;
            }

            return null;
        }
    }
}
