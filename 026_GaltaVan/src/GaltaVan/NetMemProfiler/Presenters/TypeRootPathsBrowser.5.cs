/*
 * Presents the shortest root paths that keep a chosen set of type instances alive, for a memory
 * snapshot comparison. SetInstances supplies the instance ids and triggers retrieval.
 * BeginRetrieveEntries starts an asynchronous query on ComparisonModel using the current
 * RootPathsSettings, and EndRetrieveEntries records how many instances the result covers.
 * UpdateEntry turns the selected path into view items for the details view, with the root referrer
 * at the end, and OnEntriesUpdated shows a message when the list is truncated or covers only some
 * instances. Sort fields, filters and header layouts are chosen from the live, new, disposed and
 * leak counts. Any change to settings or preferences triggers a full retrieval; Dispose removes
 * the handlers the constructor added.
 */
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Views;
using System;
using System.Collections.Generic;
using View = GaltaVan.NetMemProfiler.Views;
using Presenter = GaltaVan.NetMemProfiler.Presenters;
using Model = GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory;
using System.ComponentModel;
using GaltaVan.UI;
using GaltaVan.Profiler.Session.ViewInfo;
using System.Globalization;
using GaltaVan.UI.Collections;
using GaltaVan.Profiler.Session;
using System.Collections;
using GaltaVan.NetMemProfiler.Localization;
using GaltaVan.NetMemProfiler.Views.Memory;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Threading;
using GaltaVan.Profiler.Session.Common;
using GaltaVan.Profiler.Memory.Common;
using GaltaVan.Collections;
using E;
using App.MemoryComparison;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Presenter for a type root path browser.
    /// Used to browse the root paths of a particular type.
    /// </summary>
    public partial class TypeRootPathsBrowser : SortableProfilerBrowser<TypeRootPathInfo>,
        IProfilerBrowser, IEntryList<TypeRootPathInfo>, IEntrySource<TypeRootPathInfo>, IPresenterSource, IDisposable
    {
        /// <summary>
        /// The settings object is created and attached to the view here, and the handlers added
        /// here are removed again in Dispose.
        /// </summary>
        internal TypeRootPathsBrowser(ProfilerPresenter2 mainPresenter,
            ProfilerBrowserView browserView,
            E.IProgressView progressView)
            : base(mainPresenter, browserView, progressView)
        {
            m_settings = new RootPathsSettings();
            m_itemView = browserView.m_RootDetailsView;
            m_itemView.UpdateUICommand += new UpdateUICommandEventHandler(itemView_UpdateUICommand);
            m_itemView.ProcessUICommand += new ProcessUICommandEventHandler(itemView_ProcessUICommand);

            ComparisonModel.ComparedSnapshotsChanged += Comparison_ComparedSnapshotsChanged;

            browserView.Settings = m_settings;

            m_settings.PropertyChanged += settings_PropertyChanged;
            MaxEntries = MaxTypeRootPaths;
            // Clears the retrieved-instance count and syncs the truncation option in the view
            // before any retrieval has run.
            UpdateRetrievedRootPaths(null);
        }

        /// <summary>
        /// Any change to any root path setting (depth, truncation, static field priority) starts a
        /// full retrieval.
        /// </summary>
        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Gets the root path settings.
        /// </summary>
        public RootPathsSettings Settings
        {
            get { return m_settings; }
        }

        /// <summary>
        /// Hides the non-utilization message area when the compared snapshots change; the finally
        /// block makes sure EndUpdate runs even if setting the property throws.
        /// </summary>
        void Comparison_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            BeginUpdate();
            try
            {
                BrowserView.NonUtilMessageContainerVisible = false;
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Handles only the ShowDetails command. When no root path is selected it marks the command
        /// as handled but leaves its enabled state and text as they were.
        /// </summary>
        private void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if (e.Command == DetailsCommands.ShowDetails)
            {
                e.Handled = true;

                if (m_itemView.RootPathInfo != null)
                {
                    // Details are available only when the item is a class, or when the path is
                    // rooted through a GC handle.
                    e.CommandUpdater.Enabled = m_itemView.RootPathInfo.ItemType == GaltaVan.Metadata.Native.MemNodeType.Class || m_itemView.RootPathInfo.RootReferer is GCHandleRootReferrer;

                    // A path that holds exactly one instance offers allocation details; any other
                    // count gets the generic text.
                    if (m_itemView.RootPathInfo.Entry is TypeRootPathEntry entry
                        && entry.InstancesCount == 1)
                    {
                        e.CommandUpdater.Text = UiStrings.ShowAllocationDetails;
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show details";
                    }
                }
            }
        }

        /// <summary>
        /// Called when the preferences have changed, refresh the browser using the new preferences.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            // The base handler runs first so the new preferences are in place before retrieval
            // starts.
            base.PreferencesChanged();
            RetrieveAndUpdateEntries();
        }

        private ProfilerBrowserView BrowserView
        {
            // The base constructor received this ProfilerBrowserView, so the cast holds for this
            // instance.
            get { return (ProfilerBrowserView)base.BrowserView; }
        }

        protected override void OnEntriesUpdated(EntriesUpdatedEventArgs<TypeRootPathInfo> e)
        {
            base.OnEntriesUpdated(e);

            string nonUtilMsg = null;

            // While retrieval is running no message is built, so nonUtilMsg stays null and any
            // previous message is cleared.
            if (!IsRetrieving)
            {
                var instanceIdCount = m_instanceIds != null ? m_instanceIds.Count : 0;
                // Truncation wins over partial coverage. Otherwise, if for example 250 of 1000
                // requested instances were covered, the text reads "Root paths only include 250
                // (of 1000) instances."
                if (EntriesTruncated)
                {
                    nonUtilMsg = string.Format(Formats.Culture, "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.", MaxEntries);
                }
                else if (m_nRetrievedInstances < instanceIdCount)
                {
                    nonUtilMsg = string.Format(Formats.Culture, "Root paths only include {0} (of {1}) instances.", m_nRetrievedInstances, instanceIdCount);
                }
            }

            BrowserView.NonUtilMessage = nonUtilMsg;
        }

        /// <summary>
        /// Stores how many instances the last retrieval covered (zero when there is no result) and
        /// enables the truncation option in the view unless truncation is set to None.
        /// </summary>
        private void UpdateRetrievedRootPaths(Model.RetrievedTypeRootPaths retrievedPaths)
        {
            if (retrievedPaths != null)
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            else
                m_nRetrievedInstances = 0;

            BrowserView.RootPathTruncationEnabled = m_settings.RootPathTrunc != RootPathTrunc.None;
        }

        /// <summary>
        /// Finds a matching entry using the same root path as <paramref name="entry"/>.
        /// </summary>
        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
        {
            // A linear scan that returns the first active entry whose path matches; a null entry
            // or no match gives null.
            if (entry != null)
            {
                foreach (TypeRootPathInfo currEntry in ActiveEntries)
                {
                    if (currEntry.RootPath.Matches(entry.RootPath))
                        return currEntry;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns true only when the field named by sortFieldId is above zero for this path; any
        /// other field id gives false.
        /// </summary>
        protected override bool FilterEntry(TypeRootPathInfo rootPath, string sortFieldId)
        {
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

        private sealed partial class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            internal RootPathComparer(string sortField)
            {
                this.sortField = sortField;
            }

            /// <summary>
            /// Sorts in descending order by the chosen field: with x = 5 and y = 3 the result is
            /// -1, so the larger count comes first. An unknown field throws.
            /// </summary>
            public int Compare(TypeRootPathInfo crp1, TypeRootPathInfo crp2)
            {
                long x;
                long y;

                switch (sortField)
                {
                    case "LiveInstancesCount":
                        x = crp1.LiveInstancesCount;
                        y = crp2.LiveInstancesCount;
                        break;
                    case "LiveBytesCount":
                        x = crp1.LiveBytesCount;
                        y = crp2.LiveBytesCount;
                        break;
                    case "NewLiveInstancesCount":
                        x = crp1.NewLiveInstancesCount;
                        y = crp2.NewLiveInstancesCount;
                        break;
                    case "NewLiveBytesCount":
                        x = crp1.NewLiveBytesCount;
                        y = crp2.NewLiveBytesCount;
                        break;
                    case "MemoryLeakInstancesCount":
                        x = crp1.MemoryLeakInstancesCount;
                        y = crp2.MemoryLeakInstancesCount;
                        break;
                    case "DisposedInstancesCount":
                        x = crp1.DisposedInstancesCount;
                        y = crp2.DisposedInstancesCount;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected class field");
                }

                if (x < y)
                    return 1;
                else if (x > y)
                    return -1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Builds the details view items for one root path in reverse, so the last model entry
        /// comes first. A null path clears the view with an empty array.
        /// </summary>
        protected override void UpdateEntry(TypeRootPathInfo rootPathInfo)
        {
            base.UpdateEntry(rootPathInfo);

            if (m_itemView == null)
                return;

            RootPathViewItem<ManagedType>[] viewItems;
            if (rootPathInfo != null)
            {
                Model.TypeRootPath rootPath = rootPathInfo.RootPath;
                var rootPathEntries = rootPath.Entries;
                int nCount = rootPathEntries.Count;

                // The index is taken before any extra slot is added, so path entries fill slots 0
                // to Count-1 and the added slot stays free for the root referrer.
                int idx = nCount - 1;

                // For None, Entry and Loop truncation one more slot is reserved at the end. With
                // three entries and None, the array has length 4: entries 0, 1 and 2 go to slots
                // 2, 1 and 0, and the root referrer goes to slot 3.
                switch (rootPath.Truncated)
                {
                    case RootPathTrunc.None:
                    case RootPathTrunc.Entry:
                    case RootPathTrunc.Loop:
                        ++nCount;
                        break;
                }

                viewItems = new RootPathViewItem<ManagedType>[nCount];

                for (int i = 0; i < rootPathEntries.Count; ++i)
                {
                    Model.RootPathEntry<ManagedType> pathEntry = rootPathEntries[i];

                    // A null entry in the path becomes a placeholder item, so positions still line
                    // up.
                    if (pathEntry != null)
                    {
                        ViewItemDetails viewInfo = RootPathViewBuilder.GetTypeRootPathEntryViewInfo(m_loadedSessionInfo, pathEntry, true);
                        viewItems[idx] = new RootPathViewItem<ManagedType>(pathEntry, viewInfo);
                    }
                    else
                        viewItems[idx] = new RootPathViewItem<ManagedType>();

                    --idx;
                }

                // ExternalRoot paths reserve no extra slot and get no referrer item. A missing
                // referrer becomes an item with a null referrer and empty details.
                if (rootPath.Truncated != RootPathTrunc.ExternalRoot)
                {
                    if (rootPath.RootReferrer != null)
                    {
                        viewItems[nCount - 1] = new RootPathViewItem<ManagedType>(rootPath.RootReferrer,
                            RootPathViewBuilder.GetRootPathEntryViewInfo(m_loadedSessionInfo, rootPath.RootReferrer, ComparisonModel, CultureInfo));
                    }
                    else
                        viewItems[nCount - 1] = new RootPathViewItem<ManagedType>((RootReferrer)null, new ViewItemDetails());
                }
            }
            else
                viewItems = new RootPathViewItem<ManagedType>[0];

            m_itemView.SetRootPathEntries(viewItems);
        }

        /// <summary>
        /// Retrieval for this browser goes through the BeginRetrieveEntries and EndRetrieveEntries
        /// pair below.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            // The covered-instance count is reset before the query starts, so a stale count cannot
            // produce a wrong partial-coverage message.
            UpdateRetrievedRootPaths(null);

            RootPathTrunc rootPathTrunc = m_settings.RootPathTrunc;
            int rootPathDepth = m_settings.RootPathDepth;

            // Without a loaded session, or with no instance ids, no query is started and null is
            // returned. Otherwise the query uses the current settings and the fixed arguments
            // shown.
            if (this.LoadedSessionInfo != null && m_instanceIds != null && m_instanceIds.Count > 0)
                return ComparisonModel.GetShortestTypeRootPathsAsync(m_instanceIds,
                        m_settings.PrioritizeStaticFields, rootPathDepth, rootPathTrunc, Int32.MaxValue, 10, null);

            return null;
        }

        protected override IList<TypeRootPathInfo> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // A completion without a result yields null entries. Otherwise the count is recorded
            // before the paths are returned, so OnEntriesUpdated can compare it with the number
            // requested.
            if (e.HasResult)
            {
                Model.RetrievedTypeRootPaths retrievedPaths = ((OperationCompletedEventArgs<Model.RetrievedTypeRootPaths>)e).Result;
                UpdateRetrievedRootPaths(retrievedPaths);
                return retrievedPaths.GetTypeRootPaths();
            }
            else
                return null;
        }

        protected override InfoBuilder CreateInfoBuilder(TypeRootPathInfo callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            // Root path rows show only counts and sizes, so the timing and percentage arguments
            // are not passed on.
            return new RootPathInfoBuilder(callStack);
        }

        private sealed partial class RootPathInfoBuilder : InfoBuilder
        {
            internal RootPathInfoBuilder(TypeRootPathInfo rootPath)
                : base(rootPath, new TimeSpan(), false, false)
            {
                this.rootPath = rootPath;
            }

            /// <summary>
            /// A builder without a path shows "?" for every field. Count fields and size fields use
            /// different formatters, and any other field id throws.
            /// </summary>
            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                if (rootPath == null)
                    return "?";

                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        return ValueFormatter.FormatCount(rootPath.LiveInstancesCount, cultureInfo);
                    case "LiveBytesCount":
                        return ValueFormatter.FormatSize(rootPath.LiveBytesCount, cultureInfo);
                    case "NewLiveInstancesCount":
                        return ValueFormatter.FormatCount(rootPath.NewLiveInstancesCount, cultureInfo);
                    case "NewLiveBytesCount":
                        return ValueFormatter.FormatSize(rootPath.NewLiveBytesCount, cultureInfo);
                    case "MemoryLeakInstancesCount":
                        return ValueFormatter.FormatCount(rootPath.MemoryLeakInstancesCount, cultureInfo);
                    case "DisposedInstancesCount":
                        return ValueFormatter.FormatCount(rootPath.DisposedInstancesCount, cultureInfo);
                    default:
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }

        protected override IComparer<TypeRootPathInfo> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            // The comparer depends only on the sort field; showUtilPercent has no effect here.
            return new RootPathComparer(sortFieldId);
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Without dispose tracking this falls back to the standard layout. Otherwise the header
        /// shows live and disposed counts, and the contents show new-live counts and byte totals,
        /// the new-live ones only when the comparison has new and removed data.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeInstances)
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            else
            {
                headerBuilder.AppendStyledField("LiveInstancesCount");
                headerBuilder.AppendStyledField("DisposedInstancesCount");

                if (ComparisonModel.HasNewAndRemovedData)
                    contentsBuilder.AppendStyledField("NewLiveInstancesCount");
                contentsBuilder.AppendStyledLineBreak();

                contentsBuilder.AppendStyledField("LiveBytesCount");
                if (ComparisonModel.HasNewAndRemovedData)
                    contentsBuilder.AppendStyledField("NewLiveBytesCount");
                contentsBuilder.AppendStyledLineBreak();
                // The leak count is appended last, only when leak instances are included.
                if (IncludeMemLeakInstances)
                    contentsBuilder.AppendStyledField("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Mirrors the dispose layout with the leak count in the header; the disposed count is
        /// added only when dispose instances are included.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakInstances)
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            else
            {
                headerBuilder.AppendStyledField("LiveInstancesCount");
                headerBuilder.AppendStyledField("MemoryLeakInstancesCount");

                if (ComparisonModel.HasNewAndRemovedData)
                    contentsBuilder.AppendStyledField("NewLiveInstancesCount");
                contentsBuilder.AppendStyledLineBreak();

                contentsBuilder.AppendStyledField("LiveBytesCount");
                if (ComparisonModel.HasNewAndRemovedData)
                    contentsBuilder.AppendStyledField("NewLiveBytesCount");
                contentsBuilder.AppendStyledLineBreak();
                if (IncludeDisposeInstances)
                {
                    contentsBuilder.AppendStyledField("DisposedInstancesCount");
                    contentsBuilder.AppendStyledLineBreak();
                }
            }
        }

        /// <summary>
        /// Live instance and byte counts are always offered, and the new-live pair only when the
        /// comparison has new and removed data. Disposed and leak fields go to the primary list
        /// only when isSingleFieldSet is true; the calls in this class pass false, so they end up
        /// as secondary entries.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> sortEntries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            bool hasNewAndRemoved = ComparisonModel.HasNewAndRemovedData;

            sortEntries.Add("LiveInstancesCount");
            sortEntries.Add("LiveBytesCount");

            if (hasNewAndRemoved)
            {
                sortEntries.Add("NewLiveInstancesCount");
                sortEntries.Add("NewLiveBytesCount");
            }

            var sortList = isSingleFieldSet ? sortEntries : secondaryEntries;

            if (IncludeDisposeInstances)
                sortList.Add("DisposedInstancesCount");
            if (IncludeMemLeakInstances)
                sortList.Add("MemoryLeakInstancesCount");
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// With dispose tracking, live and disposed counts are the primary sort fields and the
        /// others are secondary; without it the standard entries are used.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeDisposeInstances)
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            else
            {
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("DisposedInstancesCount");

                if (ComparisonModel.HasNewAndRemovedData)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if (ComparisonModel.HasNewAndRemovedData)
                    secondaryEntries.Add("NewLiveBytesCount");

                if (IncludeMemLeakInstances)
                    secondaryEntries.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// The same split as the dispose entries, with the leak count as the second primary field
        /// and the disposed count as an optional secondary one.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakInstances)
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            else
            {
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("MemoryLeakInstancesCount");

                if (ComparisonModel.HasNewAndRemovedData)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if (ComparisonModel.HasNewAndRemovedData)
                    secondaryEntries.Add("NewLiveBytesCount");

                if (IncludeDisposeInstances)
                    secondaryEntries.Add("DisposedInstancesCount");
            }
        }

        /// <summary>
        /// Stores the filter and a read-only list of the ids (empty when null is passed), then
        /// starts a retrieval, which BeginRetrieveEntries bases on these ids.
        /// </summary>
        public void SetInstances(TypeInstancesFilterDefinition filter, IList<TypeInstanceId> instanceIds)
        {
            m_filter = filter;
            m_instanceIds = global::q.CollectionUtilities.GetReadOnlyList(instanceIds != null ? instanceIds : ArrayUtilities<TypeInstanceId>.Empty, false);
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions. Removing a newly created delegate works because
        /// delegates are equal when they have the same target and method.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_itemView.UpdateUICommand -= new UpdateUICommandEventHandler(itemView_UpdateUICommand);
            m_itemView.ProcessUICommand -= new ProcessUICommandEventHandler(itemView_ProcessUICommand);
            ComparisonModel.ComparedSnapshotsChanged -= Comparison_ComparedSnapshotsChanged;

            BrowserView.Settings = null;
            m_settings.PropertyChanged -= settings_PropertyChanged;
        }

        /// <summary>
        /// Returns the first active path that contains the given instance, or null if none of them
        /// does.
        /// </summary>
        public TypeRootPathInfo FindRootPathWithInstance(TypeInstanceId typeInstanceId)
        {
            foreach (TypeRootPathInfo info in this.ActiveEntries)
            {
                if (info.Contains(typeInstanceId))
                    return info;
            }
            return null;
        }
    }
}
