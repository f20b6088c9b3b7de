/*
 * Lists the shortest root paths that keep a chosen set of type instances alive, retrieved
 * asynchronously from the profile model. SetInstances stores the instance ids and starts a
 * retrieval; BeginRetrieveEntries and EndRetrieveEntries run it and record how many instances the
 * result covers. OnEntriesUpdated uses that count to warn about truncated or partial results.
 * Settings changes, preference changes and the ShowDetails command all act on the same stored ids,
 * settings and selected browser item. The Append* methods pick which count fields are shown and
 * sortable, and the two nested classes format and order entries by those field ids.
 */
using Profiler.Views;
using g;
using K;

namespace GaltaVan.NetMemProfiler.Presenters
{
    using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

    using GaltaVan.Collections;

	using GaltaVan;
    using GaltaVan.UI;
	using GaltaVan.Threading;
	using GaltaVan.Profiler;
	using GaltaVan.Profiler.Controls;
	using GaltaVan.Profiler.Data;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Profiler.Memory.ResourceTracker;
	using GaltaVan.Profiler.Runtime;

	using GaltaVan.NetMemProfiler;
	using GaltaVan.NetMemProfiler.Controller;
	using GaltaVan.NetMemProfiler.Updater;
	using GaltaVan.NetMemProfiler.Visualization;

    public partial class TypeRootPathsBrowser : SortableProfilerBrowser<TypeRootPathInfo>, IProfilerBrowser, IEntryBrowser<TypeRootPathInfo>, IEntryList<TypeRootPathInfo>, IComparisonView, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Subscribes to the view's command events, comparison changes and settings changes;
        /// Dispose removes the same handlers. The final UpdateRetrievedRootPaths(null) starts the
        /// instance count at zero and sets the leak warning from the initial settings.
        /// </summary>
        internal TypeRootPathsBrowser(MainPresenter mainPresenter, RootPathsBrowserView browserView, ProgressView progressView)
            :
            base(mainPresenter, browserView, progressView)
        {
            m_settings = new RootPathsSettings();
            
            m_itemView = browserView.MenuCommandHandler;
            m_itemView.UpdateUICommand += itemView_UpdateUICommand;
            m_itemView.ProcessUICommand += itemView_ProcessUICommand;
            profileModel.ComparedSnapshotsChanged += Comparison_ComparedSnapshotsChanged;

            browserView.Settings = m_settings;
            m_settings.PropertyChanged += settings_PropertyChanged;

            MaxEntries = MaxTypeRootPaths;

            UpdateRetrievedRootPaths(null);
        }

        /// <summary>
        /// Any settings property change, such as truncation mode or depth, discards the current
        /// paths and retrieves them again with the new values.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RetrieveAndUpdateEntries();
        }

        #endregion Constructors

        #region Public Properties

        public RootPathsSettings Settings
        {
            get { return m_settings; }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Clears the view's leak-candidate flag whenever the compared snapshots change; the
        /// finally block keeps BeginUpdate and EndUpdate paired even if the assignment throws.
        /// </summary>
        private void Comparison_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            BeginUpdate();
            try
            {
                BrowserView.MemoryLeakCandidate = false;
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Handles ShowDetails only when a snapshot navigator exists, so without one the command is
        /// left unhandled. A single instance in the selected path is opened directly. Any other
        /// count is shown as an instance set filter. A selected item that is not a path entry can
        /// still open the instance behind its GC handle root.
        /// </summary>
        private void itemView_ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            if (e.Command == RootPathCommands.ShowDetails && SnapshotNavigator != null)
            {
                e.Handled = true;

                if (m_itemView.SelectedBrowserItem != null)
                {
                    TypeRootPathEntry entry = m_itemView.SelectedBrowserItem.Entry as TypeRootPathEntry;

                    if (entry != null)
                    {
                        IList<TypeInstanceId> instanceIds = entry.GetInstances();

                        if (instanceIds.Count == 1)
                        {
                            SnapshotNavigator.ViewInstance(instanceIds[0], true, true);
                        }
                        else
                        {
                            // The label includes the current filter's name when one is set. N0
                            // adds group separators and no decimals, so 1234 instances may read
                            // "1,234 instances in root path".
                            string filterName;
                            if(m_filter != null)
                                filterName = string.Format(Res.Format, "{0:N0} instances in root path of {1}", instanceIds.Count, m_filter.Name);
                            else
                                filterName = string.Format(Res.Format, "{0:N0} instances in root path", instanceIds.Count);
                            InstanceSetFilterDefinition filter = new InstanceSetFilterDefinition(instanceIds, 
                                filterName, InstancesPurpose);
                            SnapshotNavigator.ShowInstanceSetFilter(filter, true, true);
                        }
                    }
                    else
                    {
                        GCHandleRootReferrer gcHandleRoot = m_itemView.SelectedBrowserItem.RootReferer as GCHandleRootReferrer;

                        // An Empty id means the handle has no instance to show, so nothing is
                        // opened.
                        if (gcHandleRoot != null && gcHandleRoot.GcHandleInstanceId != TypeInstanceId.Empty)
                        {
                            SnapshotNavigator.ViewInstance(gcHandleRoot.GcHandleInstanceId, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the state of the ShowDetails menu item: enabled for root instances and GC handle
        /// referrers, with the "view details" text only when the entry holds exactly one instance,
        /// matching the direct-view branch in itemView_ProcessUICommand.
        /// </summary>
        private void itemView_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if (e.Command == RootPathCommands.ShowDetails)
            {
                e.Handled = true;

                if (m_itemView.SelectedBrowserItem != null)
                {
                    e.CommandUpdater.Enabled = m_itemView.SelectedBrowserItem.ItemType == RootObjectType.RootInstance || m_itemView.SelectedBrowserItem.RootReferer is GCHandleRootReferrer;
                    TypeRootPathEntry entry = m_itemView.SelectedBrowserItem.Entry as TypeRootPathEntry;

                    if (entry != null && entry.InstancesCount == 1)
                    {
                        e.CommandUpdater.Text = ProfilerTexts.ViewDetailsMenuText;
                    }
                    else
                        e.CommandUpdater.Text = "Show details";
                }
            }
        }

        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Runs the base handling first, then retrieves the paths again so they match the new
        /// preferences.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();

            RetrieveAndUpdateEntries();
        }

        #endregion Protected Methods

        #region Browser Methods

        /// <summary>
        /// Hides the base property with a typed version; the cast assumes the view passed to the
        /// constructor is the one the base stores.
        /// </summary>
        private new RootPathsBrowserView BrowserView
        {
            get { return (RootPathsBrowserView)base.BrowserView; }
        }

        /// <summary>
        /// Picks the status message after each update. Nothing is reported while a retrieval is
        /// running. Truncation takes precedence over a partial result. For example, 500 retrieved
        /// out of 800 ids gives "Root paths only include 500 (of 800) instances." A null message
        /// clears any earlier one.
        /// </summary>
        protected override void OnEntriesUpdated(EntriesUpdatedEventArgs<TypeRootPathInfo> e)
        {
            base.OnEntriesUpdated(e);
            string message = null;

            if (!IsRetrieving)
            {
                int nTotalInstances = m_instanceIds != null ?
                    m_instanceIds.Count :
                    0;

                if (EntriesTruncated)
                {
                    message = string.Format(Res.Format, "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.",
                                 this.MaxEntries);
                }
                else if (m_nRetrievedInstances < nTotalInstances)
                {
                    message = string.Format(Res.Format, "Root paths only include {0} (of {1}) instances.", m_nRetrievedInstances, nTotalInstances);
                }
            }

            BrowserView.Message = message;
        }

        /// <summary>
        /// Records how many instances the retrieved paths cover, with zero for no result. The leak
        /// warning depends only on the truncation setting, not on the result.
        /// </summary>
        private void UpdateRetrievedRootPaths(RetrievedTypeRootPaths retrievedPaths)
        {
            if (retrievedPaths != null)
            {
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            }
            else
                m_nRetrievedInstances = 0;

            this.BrowserView.MemoryLeakWarning = m_settings.RootPathTrunc != RootPathTrunc.None;
        }

        #endregion Browser Methods

        #region Public Methods

        /// <summary>
        /// Linear search for the first active entry whose root path matches the given one. A null
        /// argument or no match returns null.
        /// </summary>
        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
        {
            if (entry != null)
            {
                foreach (TypeRootPathInfo item in ActiveEntries)
                {
                    if (item.RootPath.Matches(entry.RootPath))
                        return item;
                }
            }

            return null;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Keeps an entry only when the value of the sort field is positive, so paths with nothing
        /// to show for that field are hidden. Unknown field ids exclude the entry.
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

        #endregion Protected Methods

        #region Retrieve Methods

        /// <summary>
        /// Always true, so entries come from the BeginRetrieveEntries and EndRetrieveEntries pair.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Resets the retrieved count first so that no stale count is reported while the new
        /// retrieval runs. The truncation mode and depth are copied into locals at the start of the
        /// call. Without shared state or with no instance ids, no operation is started and null is
        /// returned.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            UpdateRetrievedRootPaths(null);

            RootPathTrunc rootPathTrunc = m_settings.RootPathTrunc;
            int rootPathDepth = m_settings.RootPathDepth;

            if (SharedState != null
                && m_instanceIds != null
                && m_instanceIds.Count > 0)
                return profileModel.GetShortestTypeRootPathsAsync(m_instanceIds, m_settings.PrioritizeStaticFields, rootPathDepth, rootPathTrunc, Int32.MaxValue, 10, null);
            else
                return null;
        }

        /// <summary>
        /// Only a completed operation with a result updates the retrieved instance count and
        /// supplies entries; otherwise null is returned.
        /// </summary>
        protected override IList<TypeRootPathInfo> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            if (e.HasResult)
            {
                RetrievedTypeRootPaths retrievedTypeRootPaths = ((OperationCompletedEventArgs<RetrievedTypeRootPaths>)e).Result;
                UpdateRetrievedRootPaths(retrievedTypeRootPaths);
                return retrievedTypeRootPaths.GetTypeRootPaths();
            }
            else
                return null;
        }

        #endregion Retrieve Methods

        #region View Methods

        /// <summary>
        /// The snapshot interval and rate flags are not passed on; path rows only show plain counts
        /// and byte sizes.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(TypeRootPathInfo callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new RootPathInfoBuilder(callStack);
        }

        /// <summary>
        /// The utilization flag is ignored; ordering depends only on the sort field.
        /// </summary>
        protected override IComparer<TypeRootPathInfo> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            return new RootPathComparer(sortFieldId);
        }

        /// <summary>
        /// Live instance and byte counts always go in the header, and the new-live pair follows
        /// only when new and removed data exist. With a single field set, the dispose and leak
        /// fields also go in the header; otherwise they go in the contents.
        /// </summary>
        protected override void AppendStandardViewInfo(
            InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            
            headerBuilder.AddField("LiveInstancesCount");
            headerBuilder.AddField("LiveBytesCount");
            if(HasNewAndRemoved)
            {
                headerBuilder.AddSeparator();
                headerBuilder.AddField("NewLiveInstancesCount");
                headerBuilder.AddField("NewLiveBytesCount");
            }

            InfoBuilder builder = isSingleFieldSet ?
                headerBuilder : contentsBuilder;

            if (IncludeDisposeInstances)
            {
                builder.AddSeparator();
                builder.AddField("DisposedInstancesCount");
                builder.AddSeparator();
            }

            if (IncludeMemLeakInstances)
            {
                builder.AddSeparator();
                builder.AddField("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Heap utilization adds no fields of its own and uses the standard layout with separate
        /// header and contents.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder,
            InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Uses the standard layout when disposed instances are not included. Otherwise the header
        /// pairs live and disposed counts, and the remaining counts move to the contents.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.AddField("LiveInstancesCount");
                headerBuilder.AddField("DisposedInstancesCount");

                if (profileModel.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveInstancesCount");
                }

                contentsBuilder.AddSeparator();
                contentsBuilder.AddField("LiveBytesCount");

                if(profileModel.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveBytesCount");
                }

                contentsBuilder.AddSeparator();

                if (IncludeMemLeakInstances)
                {
                    contentsBuilder.AddField("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// Same structure as the dispose view, with the leak count in the header and the disposed
        /// count in the contents.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(
            InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.AddField("LiveInstancesCount");
                headerBuilder.AddField("MemoryLeakInstancesCount");

                if (profileModel.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveInstancesCount");
                }

                contentsBuilder.AddSeparator();
                contentsBuilder.AddField("LiveBytesCount");

                if(profileModel.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveBytesCount");
                }

                contentsBuilder.AddSeparator();

                if (IncludeDisposeInstances)
                {
                    contentsBuilder.AddField("DisposedInstancesCount");
                    contentsBuilder.AddSeparator();
                }
            }
        }

        /// <summary>
        /// Follows the field layout of AppendStandardViewInfo: live counts first, new-live counts
        /// only with new and removed data, and the dispose and leak fields in the primary list only
        /// for a single field set.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> sortEntries, List<string> secondaryEntries,
            bool isSingleFieldSet)
        {
            var hasNewAndRemoved = profileModel.HasNewAndRemovedData;
            sortEntries.Add("LiveInstancesCount");
            sortEntries.Add("LiveBytesCount");
            if(hasNewAndRemoved)
            {
                sortEntries.Add("NewLiveInstancesCount");
                sortEntries.Add("NewLiveBytesCount");
            }

            List<string> group = isSingleFieldSet ? sortEntries : secondaryEntries;

            if (IncludeDisposeInstances)
            {
                group.Add("DisposedInstancesCount");
            }

            if (IncludeMemLeakInstances)
            {
                group.Add("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendHeapUtilizationSortEntries(
            List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// Mirrors AppendDisposeViewInfo: live and disposed counts are the primary sort fields and
        /// the rest are secondary.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            }
            else
            {
                var hasNewAndRemoved = profileModel.HasNewAndRemovedData;
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("DisposedInstancesCount");
                if(hasNewAndRemoved)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if(hasNewAndRemoved)
                    secondaryEntries.Add("NewLiveBytesCount");

                if (IncludeMemLeakInstances)
                {
                    secondaryEntries.Add("MemoryLeakInstancesCount");
                }
            }
        }

        /// <summary>
        /// Mirrors AppendLeakAssertionViewInfo: live and leak counts are the primary sort fields
        /// and the rest are secondary.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            }
            else
            {
                var hasNewAndRemoved = profileModel.HasNewAndRemovedData;
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("MemoryLeakInstancesCount");
                if(hasNewAndRemoved)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if(hasNewAndRemoved)
                    secondaryEntries.Add("NewLiveBytesCount");

                if (IncludeDisposeInstances)
                {
                    secondaryEntries.Add("DisposedInstancesCount");
                }
            }
        }

        #endregion View Methods

        #region Public Methods

        /// <summary>
        /// Stores the filter, used later for the ShowDetails label, and the ids, with null turned
        /// into an empty list. It then starts a new retrieval, which BeginRetrieveEntries skips
        /// when the list is empty.
        /// </summary>
        public void SetInstances(TypeInstancesFilterDefinition filter, IList<TypeInstanceId> instanceIds)
        {
            m_filter = filter;
            m_instanceIds = CollectionHelpers.ListAdapter.Create<TypeInstanceId>(instanceIds != null ? instanceIds : ArrayUtilities<TypeInstanceId>.Empty, false);
            RetrieveAndUpdateEntries();
        }

        #endregion Public Methods

        #region IDisposable

        /// <summary>
        /// Base disposal runs first, then every handler attached in the constructor is removed and
        /// the view stops referring to the settings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            m_itemView.UpdateUICommand -= itemView_UpdateUICommand;
            m_itemView.ProcessUICommand -= itemView_ProcessUICommand;
            profileModel.ComparedSnapshotsChanged -= Comparison_ComparedSnapshotsChanged;

            BrowserView.Settings = null;
            m_settings.PropertyChanged -= settings_PropertyChanged;
        }

        #endregion IDisposable

        #region FindRootPathWithInstance

        /// <summary>
        /// Returns the first active path containing the instance, or null if no shown path has it.
        /// </summary>
        public TypeRootPathInfo FindRootPathWithInstance(TypeInstanceId typeInstanceId)
        {
            foreach (TypeRootPathInfo item in ActiveEntries)
            {
                if (item.Contains(typeInstanceId))
                    return item;
            }

            return null;
        }
        #endregion FindRootPathWithInstance

        #region RootPathComparer

        /// <summary>
        /// Sorts in descending order: for values 5 and 3, Compare returns -1, so the path with 5
        /// comes first. Equal values return 0. An unknown field id throws, so only the six count
        /// fields can be used for sorting.
        /// </summary>
        private sealed class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            private readonly string m_sortField;

            internal RootPathComparer(string sortField)
            {
                m_sortField = sortField;
            }

            public int Compare(TypeRootPathInfo crp1, TypeRootPathInfo crp2)
            {
                long value1;
                long value2;

                switch (m_sortField)
                {
                    case "LiveInstancesCount":
                        value1 = crp1.LiveInstancesCount;
                        value2 = crp2.LiveInstancesCount;
                        break;

                    case "LiveBytesCount":
                        value1 = crp1.LiveBytesCount;
                        value2 = crp2.LiveBytesCount;
                        break;

                    case "NewLiveInstancesCount":
                        value1 = crp1.NewLiveInstancesCount;
                        value2 = crp2.NewLiveInstancesCount;
                        break;

                    case "NewLiveBytesCount":
                        value1 = crp1.NewLiveBytesCount;
                        value2 = crp2.NewLiveBytesCount;
                        break;

                    case "MemoryLeakInstancesCount":
                        value1 = crp1.MemoryLeakInstancesCount;
                        value2 = crp2.MemoryLeakInstancesCount;
                        break;

                    case "DisposedInstancesCount":
                        value1 = crp1.DisposedInstancesCount;
                        value2 = crp2.DisposedInstancesCount;
                        break;

                    default:
                        throw new InvalidOperationException("Unexpected class field");
                }

                if (value1 < value2)
                    return 1;
                if (value1 > value2)
                    return -1;

                return 0;
            }
        }

        #endregion RootPathComparer

        #region RootPathInfoBuilder

        /// <summary>
        /// Formats one path's fields for display; the base receives a zero interval and both flags
        /// false.
        /// </summary>
        private sealed class RootPathInfoBuilder : InfoBuilder
        {
            private readonly TypeRootPathInfo m_rootPath;

            internal RootPathInfoBuilder(TypeRootPathInfo rootPath)
                :
                base(rootPath, default(TimeSpan), false, false)
            {
                m_rootPath = rootPath;
            }

            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                // A missing path shows "?" instead of numbers.
                if (m_rootPath == null)
                    return "?";

                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        // Instance counts use the count formatter and the byte fields use the byte
                        // formatter, both with the given culture.
                        return NumberFormatter.FormatCount(m_rootPath.LiveInstancesCount, cultureInfo);

                    case "LiveBytesCount":
                        return NumberFormatter.FormatBytes(m_rootPath.LiveBytesCount, cultureInfo);

                    case "NewLiveInstancesCount":
                        return NumberFormatter.FormatCount(m_rootPath.NewLiveInstancesCount, cultureInfo);

                    case "NewLiveBytesCount":
                        return NumberFormatter.FormatBytes(m_rootPath.NewLiveBytesCount, cultureInfo);

                    case "MemoryLeakInstancesCount":
                        return NumberFormatter.FormatCount(m_rootPath.MemoryLeakInstancesCount, cultureInfo);

                    case "DisposedInstancesCount":
                        return NumberFormatter.FormatCount(m_rootPath.DisposedInstancesCount, cultureInfo);

                    default:
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }

        #endregion RootPathInfoBuilder
    }
}
