/*
 * Shows the shortest root paths for a chosen set of type instances, one entry per path with live,
 * new, disposed and leak counts. `SetInstances`, any settings change and a preference change each
 * restart retrieval. `RetrieveEntriesAsync` asks the comparison for root paths using the current
 * settings and records how many instances the result covers. `OnEntriesUpdated` turns truncation
 * or partial coverage into a message. Selecting an entry fills the item view with the path's rows,
 * and activating a row opens instance or filter details. Sorting, filtering, info text and column
 * layout all use the same six string field ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.Collections;
using DevExpress.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Threading;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Application.Util;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class TypeRootPathsBrowser : SortableProfilerBrowser<TypeRootPathInfo>, ITypeRootPathsBrowser
    {
        /// <summary>
        /// Becomes `MaxEntries`; the truncation message quotes this limit.
        /// </summary>
        private const int MaxTypeRootPaths = 1000;

        /// <summary>
        /// The view model receives this same object. Its `PropertyChanged` subscription is removed
        /// in `Dispose`.
        /// </summary>
        private RootPathsSettings m_settings = new RootPathsSettings();

        /// <summary>
        /// Null until `SetInstances` runs. While null, retrieval returns null and the message
        /// treats the total as zero.
        /// </summary>
        private ReadOnlyCollection<TypeInstanceId> m_instanceIds;

        /// <summary>
        /// Reset to zero at the start of each retrieval and set from the result once it arrives.
        /// </summary>
        private int m_nRetrievedInstances;

        /// <summary>
        /// When null, `UpdateEntry` builds no rows.
        /// </summary>
        private RootPathItemViewModel<ManagedType> itemViewModel;

        /// <summary>
        /// Used only to name the source in the description of an activated multi-instance row.
        /// </summary>
        private TypeInstancesFilterDefinition m_filter;

        /// <summary>
        /// The final `UpdateRetrievedRootPaths(null)` sets the starting count to zero and sets the
        /// depth-enabled flag from the initial settings.
        /// </summary>
        internal TypeRootPathsBrowser(ProfilerMainPresenter mainPresenter,
            TypeRootPathsBrowserViewModel browserViewModel)
            : base(mainPresenter, browserViewModel)
        {
            itemViewModel = browserViewModel.ItemView;

            this.BrowserViewModel.ActivatedCommand = new DelegateCommand<RootPathViewItem<ManagedType>>(ItemActivated);

            browserViewModel.Settings = m_settings;
            m_settings.PropertyChanged += this.settings_PropertyChanged;

            this.MaxEntries = MaxTypeRootPaths;

            UpdateRetrievedRootPaths(null);
        }

        /// <summary>
        /// Every property change triggers a full retrieval, whichever property changed.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RetrieveAndUpdateEntries();
        }

        public RootPathsSettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        public new TypeRootPathsBrowserViewModel BrowserViewModel
        {
            get
            {
                return (TypeRootPathsBrowserViewModel)base.BrowserViewModel;
            }
        }

        /// <summary>
        /// A path entry with exactly one instance opens that instance directly. Any other count
        /// builds an instance-set filter. For example, 3 instances with a filter named X gives "3
        /// instances in root path of X". A GC handle root opens the handle's instance only when its
        /// id is not Empty. Other rows do nothing.
        /// </summary>
        private void ItemActivated(RootPathViewItem<ManagedType> item)
        {
            if (item != null)
            {
                if (item.Entry is TypeRootPathEntry typeRootPathEntry)
                {
                    var instances = typeRootPathEntry.GetInstances();

                    if (instances.Count == 1)
                    {
                        var typeInstanceId = instances[0];
                        SnapshotNavigator.ShowTypeInstanceDetails(typeInstanceId, true, true);
                        return;

                    }

                    string description;
                    if (m_filter != null)
                    {
                        description = string.Format( 
                            ProfilerCultureInfo.CurrentCulture, 
                            "{0:N0} instances in root path of {1}",
                            instances.Count,
                            m_filter.Name);
                    }
                    else
                    {
                        description = string.Format( 
                            ProfilerCultureInfo.CurrentCulture,
                            "{0:N0} instances in root path",
                            instances.Count);
                    }

                    InstanceSetFilterDefinition filter = new InstanceSetFilterDefinition(instances, description, this.PrimarySnapshot);
                    SnapshotNavigator.ShowFilterDetails(filter, true, true);
                }
                else if( item.RootReferer is GCHandleRootReferrer gcHandle )
                {
                    if( gcHandle.GcHandleInstanceId != TypeInstanceId.Empty )
                    {
                        SnapshotNavigator.ShowTypeInstanceDetails(gcHandle.GcHandleInstanceId, true, true);
                    }
                }
            }
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            RetrieveAndUpdateEntries();
        }

        private TypeRootPathsBrowserViewModel ViewModel
        {
            get
            {
                return (TypeRootPathsBrowserViewModel)base.ViewModel;
            }
        }

        /// <summary>
        /// The message is computed only after retrieval ends, and it is cleared while retrieving.
        /// Truncation takes precedence over partial coverage. For example, 120 retrieved of 150
        /// instances with no truncation gives "Root paths only include 120 (of 150) instances."
        /// Full coverage leaves the message null.
        /// </summary>
        protected override void OnEntriesUpdated(BrowserEntriesUpdatedEventArgs<TypeRootPathInfo> e)
        {
            base.OnEntriesUpdated(e);

            string rootPathsMessage = null;

            if (!this.IsRetrieving )
            {
                int nAllInstances = m_instanceIds != null ? m_instanceIds.Count : 0;
                if (this.EntriesTruncated)
                {
                    rootPathsMessage = string.Format( 
                        ProfilerCultureInfo.CurrentCulture,
                        "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.", 
                        this.MaxEntries );
                }
                else if (m_nRetrievedInstances < nAllInstances)
                {
                    rootPathsMessage = string.Format( 
                        ProfilerCultureInfo.CurrentCulture,
                        "Root paths only include {0} (of {1}) instances.",
                        m_nRetrievedInstances, nAllInstances );
                }
            }

            ViewModel.RootPathsMessage = rootPathsMessage;
        }

        /// <summary>
        /// The depth option is enabled whenever the truncation setting's underlying value is
        /// nonzero.
        /// </summary>
        private void UpdateRetrievedRootPaths(RetrievedTypeRootPaths retrievedPaths)
        {
            if (retrievedPaths != null)
            {
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            }
            else
            {
                m_nRetrievedInstances = 0;
            }

            this.ViewModel.EnableRootPathDepth =  (uint)m_settings.RootPathTrunc != 0;
        }

        /// <summary>
        /// Linear scan of the active entries. Returns the first entry whose path `Matches` the
        /// given path, or null for null input or no match.
        /// </summary>
        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
        {
            if (entry != null)
            {
                foreach (TypeRootPathInfo otherEntry in this.ActiveEntries)
                {
                    if (otherEntry.RootPath.Matches(entry.RootPath))
                    {
                        return otherEntry;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps only entries whose value in the sort field is positive. An unknown field id
        /// excludes every entry.
        /// </summary>
        protected override bool FilterEntry( TypeRootPathInfo rootPath, string sortFieldId )
        {            
            switch( sortFieldId )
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

        /// <summary>
        /// Sorts in descending order. For example, values 5 and 3 compare as -1, so the 5 comes
        /// first. An unknown field id throws, so sort ids must be among the six handled here.
        /// </summary>
        private class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            private string sortField;

            internal RootPathComparer( string sortField )
            {
                this.sortField = sortField;
            }

            public int Compare( TypeRootPathInfo crp1, TypeRootPathInfo crp2 )
            {
                long v1, v2;

                switch( sortField )
                {
                    case "LiveInstancesCount":
                        v1 = crp1.LiveInstancesCount;
                        v2 = crp2.LiveInstancesCount;
                        break;
                    case "LiveBytesCount":
                        v1 = crp1.LiveBytesCount;
                        v2 = crp2.LiveBytesCount;
                        break;
                    case "NewLiveInstancesCount":
                        v1 = crp1.NewLiveInstancesCount;
                        v2 = crp2.NewLiveInstancesCount;
                        break;
                    case "NewLiveBytesCount":
                        v1 = crp1.NewLiveBytesCount;
                        v2 = crp2.NewLiveBytesCount;
                        break;
                    case "MemoryLeakInstancesCount":
                        v1 = crp1.MemoryLeakInstancesCount;
                        v2 = crp2.MemoryLeakInstancesCount;
                        break;
                    case "DisposedInstancesCount":
                        v1 = crp1.DisposedInstancesCount;
                        v2 = crp2.DisposedInstancesCount;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected class field");
                }

                if( v1 < v2 )
                    return 1;
                if( v1 > v2 )
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Rows are stored in reverse path order. For stored entries A, B, C that are not AtRoot,
        /// the array is [C, B, A, root]. For AtRoot it is [C, B, A]. Null path entries become blank
        /// rows, and null `rootPathInfo` clears the rows with an empty array.
        /// </summary>
        protected override void UpdateEntry(TypeRootPathInfo rootPathInfo)
        {
            base.UpdateEntry(rootPathInfo);

            if (itemViewModel == null)
                return;

            RootPathViewItem<ManagedType>[] rootPathEntries;
            if (rootPathInfo != null)
            {
                TypeRootPath rootPath = rootPathInfo.RootPath;

                var crpEntries = rootPath.Entries;
                int nEntries = crpEntries.Count;

                int iTarget = nEntries - 1;
                switch( rootPath.Truncated )
                {
                    case RootPathTrunc.AtRoot:
                        break;
                    // Every other path, truncated or not, gets one extra slot at the end for its
                    // root referrer.
                    case RootPathTrunc.DepthExceeded:
                    case RootPathTrunc.PathExceeded:
                    case RootPathTrunc.BreakCycles:
                    default:
                        ++nEntries;
                        break;
                }

                rootPathEntries = new RootPathViewItem<ManagedType>[nEntries];

                for (int i = 0; i < crpEntries.Count; ++i)
                {
                    RootPathEntry<ManagedType> entry = crpEntries[i];

                    if( entry != null )
                    {
                        var itemText = PresentersCommon.GetRootPathItemTexts(this.NameProvider, entry, true);
                        rootPathEntries[iTarget] = new RootPathViewItem<ManagedType>(entry, itemText);
                    }
                    else
                    {
                        rootPathEntries[iTarget] = new RootPathViewItem<ManagedType>();
                    }
                    --iTarget;
                }

                // When the path is AtRoot, there is no extra slot. The last stored
                // entry stays at the end and no root row is added.
                if (rootPath.Truncated != RootPathTrunc.AtRoot)
                {
                    if (rootPath.RootReferrer != null)
                    {
                        rootPathEntries[nEntries - 1] = new RootPathViewItem<ManagedType>(rootPath.RootReferrer,
                            PresentersCommon.GetRootPathItemTexts(
                                this.NameProvider,
                                rootPath.RootReferrer,
                                this.Comparison,
                                this.EnableGCHandleIdentification));
                    }
                    else
                    {
                        rootPathEntries[nEntries - 1] = new RootPathViewItem<ManagedType>((RootReferrer)null, new RootPathItemTexts());
                    }
                }
            }
            else
            {
                rootPathEntries = new RootPathViewItem<ManagedType>[0];
            }

            itemViewModel.RootPathItems = rootPathEntries;
        }

        /// <summary>
        /// Makes the base class call `RetrieveEntriesAsync` for retrieval.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The truncation and depth settings are read once at the start, so a change made during
        /// the await is not used until the next retrieval. The count is reset first so a stale
        /// count from an earlier retrieval does not remain. With no session or no instances, the
        /// method returns null.
        /// </summary>
        protected override async Task<IList<TypeRootPathInfo>> RetrieveEntriesAsync(OpInfoToken opInfo)
        {
            UpdateRetrievedRootPaths(null);

            var trunc = m_settings.RootPathTrunc;
            var maxDepth = m_settings.RootPathDepth;

            if( this.Session != null && m_instanceIds != null && m_instanceIds.Count > 0)
            {
                var retrievedPaths = await this.Comparison.GetShortestTypeRootPathsAsync(
                    m_instanceIds,
                    m_settings.PrioritizeStaticFields,
                    maxDepth,
                    trunc,
                    int.MaxValue,
                    10,
                    opInfo).ConfigureAwait(false);

                // Checked after the await so a cancelled retrieval does not record its count or
                // return entries. `ConfigureAwait(false)` means this may run off the calling
                // context.
                opInfo.CheckCancelled();

                this.UpdateRetrievedRootPaths(retrievedPaths);
                return retrievedPaths.GetTypeRootPaths();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The time span, per-second and utilization arguments are ignored; the builder gets fixed
        /// defaults.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(TypeRootPathInfo callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent, FormattedTextBuilder contentsBuilder)
        {
            return new RootPathInfoBuilder(callStack, contentsBuilder);
        }

        /// <summary>
        /// Formats one path's six counters by field id. It returns "?" when there is no path and
        /// throws for an unknown id.
        /// </summary>
        private sealed class RootPathInfoBuilder : InfoBuilder
        {
            private TypeRootPathInfo rootPath;

            internal RootPathInfoBuilder(TypeRootPathInfo rootPath, FormattedTextBuilder contentsBuilder)
                : base(rootPath, default(TimeSpan), false, false, contentsBuilder)
            {
                this.rootPath = rootPath;
            }

            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                if (rootPath == null)
                    return "?";

                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.LiveInstancesCount, cultureInfo);
                    case "LiveBytesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.LiveBytesCount, cultureInfo);
                    case "NewLiveInstancesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.NewLiveInstancesCount, cultureInfo);
                    case "NewLiveBytesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.NewLiveBytesCount, cultureInfo);
                    case "MemoryLeakInstancesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.MemoryLeakInstancesCount, cultureInfo);
                    case "DisposedInstancesCount":
                        return FieldFormatHelper.FormatNumber(rootPath.DisposedInstancesCount, cultureInfo);
                    default:
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }
        /// <summary>
        /// Every sort uses the descending comparer; `showUtilPercent` has no effect.
        /// </summary>
        protected override IComparer<TypeRootPathInfo> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            return new RootPathComparer(sortFieldId);
        }

        /// <summary>
        /// The header always starts with live instance and byte counts, and new counts follow when
        /// new and removed data exist. Disposed and leak counts go into the header for a single
        /// field set, and into the contents otherwise.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            headerBuilder.Append("LiveInstancesCount");
            headerBuilder.Append("LiveBytesCount");

            if (this.HasNewAndRemovedData)
            {
                headerBuilder.NewLine();
                headerBuilder.Append("NewLiveInstancesCount");
                headerBuilder.Append("NewLiveBytesCount");
            }

            InfoBuilder builder = isSingleFieldSet ? headerBuilder : contentsBuilder;
            if (IncludeDisposeInstances)
            {
                builder.NewLine();
                builder.Append("DisposedInstancesCount");
                builder.NewLine();
            }
            if (IncludeMemLeakInstances)
            {
                builder.NewLine();
                builder.Append("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Heap utilization view uses the standard layout unchanged.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet: false);
        }

        /// <summary>
        /// Without disposed data this falls back to the standard layout. Otherwise the header pairs
        /// live instances with disposed instances, and the remaining counts move to the contents.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet: false);
                return;
            }

            headerBuilder.Append("LiveInstancesCount");
            headerBuilder.Append("DisposedInstancesCount");

            if (Comparison.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveInstancesCount");

            contentsBuilder.NewLine();
            contentsBuilder.Append("LiveBytesCount");
            if (Comparison.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveBytesCount");

            contentsBuilder.NewLine();

            if (IncludeMemLeakInstances)
                contentsBuilder.Append("MemoryLeakInstancesCount");
        }

        /// <summary>
        /// Mirrors the dispose layout, with leak counts in the header and disposed counts moved to
        /// the contents.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, isSingleFieldSet: false);
                return;
            }

            headerBuilder.Append("LiveInstancesCount");
            headerBuilder.Append("MemoryLeakInstancesCount");

            if (Comparison.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveInstancesCount");

            contentsBuilder.NewLine();

            contentsBuilder.Append("LiveBytesCount");
            if (Comparison.HasNewAndRemovedData)
                contentsBuilder.Append("NewLiveBytesCount");
            contentsBuilder.NewLine();

            if (IncludeDisposeInstances)
            {
                contentsBuilder.Append("DisposedInstancesCount");
                contentsBuilder.NewLine();
            }
        }

        /// <summary>
        /// Sort field choices follow the same rules as `AppendStandardViewInfo`: live counts
        /// always, new counts when available, and disposed and leak counts placed in the primary or
        /// secondary list by `isSingleFieldSet`.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> sortEntries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            bool includeNewAndRemoved = Comparison.HasNewAndRemovedData;
            sortEntries.Add("LiveInstancesCount");
            sortEntries.Add("LiveBytesCount");

            if (includeNewAndRemoved)
            {
                sortEntries.Add("NewLiveInstancesCount");
                sortEntries.Add("NewLiveBytesCount");
            }
            List<string> builder = isSingleFieldSet ? sortEntries : secondaryEntries;
            if (IncludeDisposeInstances)
                builder.Add("DisposedInstancesCount");
            if (IncludeMemLeakInstances)
                builder.Add("MemoryLeakInstancesCount");
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, isSingleFieldSet: false);
        }

        /// <summary>
        /// Without disposed data this uses the standard sort choices. Otherwise live instances and
        /// disposed instances are the primary sorts.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, isSingleFieldSet: false);
                return;
            }

            sortEntries.Add("LiveInstancesCount");
            sortEntries.Add("DisposedInstancesCount");

            if (Comparison.HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveInstancesCount");

            secondaryEntries.Add("LiveBytesCount");

            if (Comparison.HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveBytesCount");

            if (IncludeMemLeakInstances)
                secondaryEntries.Add("MemoryLeakInstancesCount");
        }

        /// <summary>
        /// Without leak data this uses the standard sort choices. Otherwise live instances and leak
        /// instances are the primary sorts.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, isSingleFieldSet: false);
                return;
            }
            sortEntries.Add("LiveInstancesCount");
            sortEntries.Add("MemoryLeakInstancesCount");

            if (Comparison.HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveInstancesCount");

            secondaryEntries.Add("LiveBytesCount");
            if (Comparison.HasNewAndRemovedData)
                secondaryEntries.Add("NewLiveBytesCount");

            if (IncludeDisposeInstances)
                secondaryEntries.Add("DisposedInstancesCount");
        }

        /// <summary>
        /// A null list is treated as empty. The filter and ids are stored before retrieval restarts
        /// so the new retrieval uses them.
        /// </summary>
        public void SetInstances(GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filter, IList<GaltaVan.Profiler.Memory.TypeInstanceId> instanceIds)
        {
            this.m_filter = filter;
            this.m_instanceIds = ArrayUtilities.AsReadOnlyCopy(instanceIds ?? ArrayUtilities<TypeInstanceId>.Empty, false);
            this.RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Detaches the settings from the view model and unsubscribes, so later settings changes no
        /// longer start retrieval.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ViewModel.Settings = null;
            m_settings.PropertyChanged -= settings_PropertyChanged;
        }

        /// <summary>
        /// Returns the first active entry containing the instance, or null when none does.
        /// </summary>
        public TypeRootPathInfo FindRootPathWithInstance(TypeInstanceId typeInstanceId)
        {
            foreach( var rp in this.ActiveEntries)
            {
                if( rp.Contains(typeInstanceId))
                {
                    return rp;
                }
            }

            return null;
        }
    }
}
