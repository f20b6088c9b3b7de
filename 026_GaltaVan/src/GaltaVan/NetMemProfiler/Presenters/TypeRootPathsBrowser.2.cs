/*
 * Presents the shortest root paths for a set of managed type instances and shows the selected path
 * as a chain of items in a root-path viewer. SetInstances and changes to the root path settings or
 * preferences call RetrieveAndUpdateEntries. BeginRetrieveEntries then starts an asynchronous
 * shortest-path query on the comparison, EndRetrieveEntries records how many instances the result
 * covers, and OnEntriesUpdated turns that count into a status message. UpdateEntry rebuilds the
 * viewer items for the selected entry, while the comparer, the info builder and the Append methods
 * decide how the six numeric fields are sorted, filtered and laid out. Dispose removes the event
 * handlers that the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using GaltaVan.Collections;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.ComponentModel;

using GaltaVan.UI;
using GaltaVan.Drawing;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using ProfilerUi;
using Helpers;
using j;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class TypeRootPathsBrowser : SortableProfilerBrowser<TypeRootPathInfo>, IEntryBrowser
	{
		/// <summary>
		/// Hooks the viewer's UI command events, the comparison's snapshot change event and the
		/// settings' PropertyChanged event, and Dispose must remove each of them again. The final
		/// UpdateRetrievedRootPaths(null) starts the covered-instance count at zero and sets the
		/// view's truncation flag from the initial settings.
		/// </summary>
		internal TypeRootPathsBrowser( IMainPresenter mainPresenter, IBrowserView3 browserView, IProgressView progressView ) : base( mainPresenter, browserView, progressView )
		{
            m_settings = new RootPathsSettings();

            m_itemView = browserView.RootPathViewer;
            m_itemView.UpdateUICommand += itemView_UpdateUICommand;
            m_itemView.ProcessUICommand += itemView_ProcessUICommand;
             
            this.Comparison.ComparedSnapshotsChanged += new EventHandler(Comparison_ComparedSnapshotsChanged);

			this.BrowserView.RootPathsSettings = m_settings;
			m_settings.PropertyChanged += settings_PropertyChanged;
            // OnEntriesUpdated shows this limit in its message when EntriesTruncated is set.
            MaxEntries = MaxTypeRootPaths;

            UpdateRetrievedRootPaths(null);
		}

		/// <summary>
		/// Any settings change starts a new retrieval, because BeginRetrieveEntries reads the
		/// depth, truncation mode and static-field priority from m_settings each time.
		/// </summary>
		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RetrieveAndUpdateEntries();
		}

		public RootPathsSettings Settings
		{
			get { return m_settings; }
		}

		/// <summary>
		/// Clears the view's outdated-comparison flag when the compared snapshots change. The
		/// finally block makes EndUpdate run even if setting the flag throws, so BeginUpdate and
		/// EndUpdate stay paired.
		/// </summary>
		private void Comparison_ComparedSnapshotsChanged(
			object sender,
			EventArgs e )
		{
			this.BeginUpdate();
			try
			{
				this.BrowserView.ComparisonOutdated = false;
			}
			finally
			{
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Handles only ShowDetailsCommand and marks it handled even when no path is selected, in
		/// which case Enabled and Text keep their previous values. With a selection, the command is
		/// enabled only for a root entry or for a path whose referrer is a GC handle. The caption
		/// switches to the single-root-path text when the entry is a TypeRootPathEntry covering
		/// exactly one instance.
		/// </summary>
		private void itemView_UpdateUICommand( object source, UpdateUICommandEventArgs e )
		{
			if( e.Command == ProfilerCommands.ShowDetailsCommand )
			{
				RootPathViewItem<ManagedType> item = m_itemView.SelectedRootPath;
				e.Handled = true;
                if (item != null)
                {
                    e.CommandUpdater.Enabled = item.ItemType == ItemType.RootEntry ||
                        item.RootReferer is GCHandleRootReferrer;
                    TypeRootPathEntry tentry = item.Entry as TypeRootPathEntry;
                    if (tentry != null && tentry.InstancesCount == 1)
                        e.CommandUpdater.Text = ButtonImages.ShowSingleRootPath;
                    else
                        e.CommandUpdater.Text = "Show details";
                }
			}
		}

		/// <summary>
		/// UpdateEntry passes Preferences to NameFormatter, so the entries are retrieved again
		/// after the base class has handled the change.
		/// </summary>
		protected internal override void PreferencesChanged()
        {
			base.PreferencesChanged();

			this.RetrieveAndUpdateEntries();
		}

        /// <summary>
        /// Casts the base view to IBrowserView3, which carries the root-path settings, truncation
        /// flag, output message and outdated-comparison flag used in this class. The cast throws if
        /// the base view is of another type.
        /// </summary>
        private IBrowserView3 BrowserView
        {
            get { return (IBrowserView3)base.BrowserView; }
        }

        /// <summary>
        /// Builds the status message only once retrieval has finished. While retrieving, or when
        /// nothing was cut and every instance is covered, the message is set to null. Truncation of
        /// the entry list takes priority over partial coverage.
        /// </summary>
        protected override void OnEntriesUpdated(EntriesUpdatedEventArgs<TypeRootPathInfo> e)
        {
			base.OnEntriesUpdated( e );

            string newLabel = null;
            if (!this.IsRetrieving)
            {
                // A null instance list counts as zero instances, so the partial-coverage message
                // cannot appear before SetInstances has been called.
                int totalInstancesCount = m_instanceIds != null ? m_instanceIds.Count : 0;
                if (this.EntriesTruncated)
                {
                    newLabel = string.Format(CultureHelper.FormatCulture,
                            "Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.", MaxEntries);
                }
                else if (m_nRetrievedInstances < totalInstancesCount )
                {
                    // Example: with 100 instances requested and a result covering 80, the message
                    // reads "Root paths only include 80 (of 100) instances."
                    newLabel = string.Format(CultureHelper.FormatCulture,
                        "Root paths only include {0} (of {1}) instances.", m_nRetrievedInstances, totalInstancesCount);
                }
            }

            BrowserView.OutputMessage = newLabel;
		}

        /// <summary>
        /// Records how many instances the retrieved paths cover, or zero when there is no result
        /// yet. It also tells the view whether the current settings truncate root paths at all.
        /// </summary>
        void UpdateRetrievedRootPaths(RetrievedTypeRootPaths retrievedPaths)
        {
            if (retrievedPaths != null)
            {
                m_nRetrievedInstances = retrievedPaths.InstanceCount;
            }
            else
            {
                m_nRetrievedInstances = 0;
            }

            BrowserView.IsTruncated = m_settings.RootPathTrunc != RootPathTrunc.NoTruncation;
        }

        /// <summary>
        /// Returns the first active entry, in ActiveEntries order, whose root path Matches the
        /// given one. A null argument or no match returns null.
        /// </summary>
        public override TypeRootPathInfo FindMatchingEntry(TypeRootPathInfo entry)
		{
			if (entry != null)
			{
				foreach (TypeRootPathInfo rpi in this.ActiveEntries)
				{
					if (rpi.RootPath.Matches(entry.RootPath))
						return rpi;
				}
			}
			return null;
		}

        /// <summary>
        /// Returns true only when the named field is greater than zero, so an entry with a zero
        /// count for the sort field yields false. Any field id not listed also yields false.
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

        /// <summary>
        /// Rebuilds the viewer's chain for the selected entry, or clears it with an empty array
        /// when rootPathInfo is null. Path entries are stored in reverse order, and for the modes
        /// listed in the switch one extra slot at the end holds the root referrer.
        /// </summary>
        protected override void UpdateEntry(TypeRootPathInfo rootPathInfo)
        {
            base.UpdateEntry(rootPathInfo);

            // There is no viewer to update, but the base update above has already run.
            if (m_itemView == null)
                return;

            RootPathViewItem<ManagedType>[] pathEntries;

            if (rootPathInfo != null)
            {
                TypeRootPath rootPath = rootPathInfo.RootPath;

                var rps = rootPath.Entries;
                int count = rps.Count;
                // Entries are written from the back. With three entries, rps[0] goes to slot 2,
                // rps[1] to slot 1 and rps[2] to slot 0.
                int index = count - 1;

                // These three modes reserve one more slot for the referrer item. For example,
                // three entries with NoTruncation give an array of four, and slot 3 is filled
                // after the loop. DepthTruncated reserves no extra slot.
                switch (rootPath.Truncated)
                {
                    case RootPathTrunc.NoTruncation:
                    case RootPathTrunc.StaticFieldsTruncated:
                    case RootPathTrunc.StackReferenceTruncated:
                        count++;
                        break;
                }

                pathEntries = new RootPathViewItem<ManagedType>[count];

                for (int i = 0; i < rps.Count; ++i)
                {
                    RootPathEntry<ManagedType> rpe = rps[i];

                    // A null entry still fills its slot, with an empty item, so the later entries
                    // keep their positions.
                    if (rpe != null)
                    {
                        RootPathItemInfo nodeText = NameFormatter.ViewInfo(
                            Preferences, rpe,
                            true
                            );

                        pathEntries[index] = new RootPathViewItem<ManagedType>(rpe, nodeText);
                    }
                    else
                    {
                        pathEntries[index] = new RootPathViewItem<ManagedType>();
                    }
                    index--;
                }

                // The referrer goes into the last slot, reserved by the switch above. A null
                // referrer still gets an item with empty view info, so that slot is not left null.
                if (rootPath.Truncated != RootPathTrunc.DepthTruncated)
                {
                    // Root path not truncated in depth.

                    if (rootPath.RootReferrer != null)
                    {
                        // Root path has a known root refer. (E.g. static field, thread or local variable)
                        pathEntries[count - 1] = new RootPathViewItem<ManagedType>(rootPath.RootReferrer,
                            NameFormatter.ViewInfo(Preferences, rootPath.RootReferrer, Comparison, Model) );
                    }
                    else
                    {
                        // Root path has no information about how the root entry was retrieved.
                        pathEntries[count - 1] = new RootPathViewItem<ManagedType>((RootReferrer)null, new RootPathItemInfo());
                    }
                }
            }
            else
            {
                pathEntries = new RootPathViewItem<ManagedType>[0];
            }
            
            // Hands the whole chain, or the empty array, to the viewer in one call.
            this.m_itemView.SetCallStack(pathEntries);
        }

        /// <summary>
        /// Selects asynchronous retrieval, which BeginRetrieveEntries and EndRetrieveEntries below
        /// carry out.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }

        /// <summary>
        /// Resets the covered-instance count before each query so that an old count cannot reach
        /// the status message. Returns null when there is no snapshot or no instance to trace.
        /// Otherwise it starts the shortest-path search with the current settings, no limit on
        /// entries and the fixed arguments annotated at the call.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            UpdateRetrievedRootPaths(null);

            RootPathTrunc truncMode = m_settings.RootPathTrunc;
            // The configured root path depth is passed as the query's maxEntryCount argument.
            int maxEntryCount = m_settings.RootPathDepth;
           
          
            if (Snapshot != null && m_instanceIds != null && m_instanceIds.Count>0)
            {
                return Comparison.GetShortestTypeRootPathsAsync(
                    m_instanceIds,
                    m_settings.PrioritizeStaticFields,
                    maxEntryCount,
                    truncMode,
                    int.MaxValue,   // maxEntries
                    10,             // maxPath
                    null );
            }

            return null;
        }

        /// <summary>
        /// When the operation produced a result, it casts the result to the typed form, updates the
        /// covered-instance count and returns its root paths. Without a result it returns null, and
        /// the count keeps the zero set in BeginRetrieveEntries.
        /// </summary>
        protected override IList<TypeRootPathInfo> EndRetrieveEntries(OperationCompletedEventArgs e)
        {	
            if (e.HasResult)
            {
                RetrievedTypeRootPaths paths = ((OperationCompletedEventArgs<RetrievedTypeRootPaths>)e).Result;

                UpdateRetrievedRootPaths(paths);

                return paths.GetTypeRootPaths();
            }

            return null;
        }

        /// <summary>
        /// The snapshot interval and the per-second and utilization flags are ignored, since the
        /// field text depends only on the root path entry.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(
            TypeRootPathInfo callStack,
            TimeSpan timeBetweenSnapshots,
            bool showPerSec, bool showUtilPercent)
        {
            return new RootPathInfoBuilder(callStack);
        }

        sealed partial class RootPathComparer : IComparer<TypeRootPathInfo>
        {
            public RootPathComparer( string sortField )
            {
                this.sortField = sortField;
            }

            /// <summary>
            /// Sorts the chosen field in descending order. Values 5 and 3 return -1, so the larger
            /// value comes first, and equal values return 0. Both values are read into long locals
            /// before comparing. An unknown field id throws InvalidOperationException.
            /// </summary>
            public int Compare( TypeRootPathInfo crp1, TypeRootPathInfo crp2 )
            {
                long fieldValue1, fieldValue2;

                switch( sortField )
                {
                    case "LiveInstancesCount":
                        fieldValue1 = crp1.LiveInstancesCount;
                        fieldValue2 = crp2.LiveInstancesCount;
                        break;
                    case "LiveBytesCount":
                        fieldValue1 = crp1.LiveBytesCount;
                        fieldValue2 = crp2.LiveBytesCount;
                        break;
                    case "NewLiveInstancesCount":
                        fieldValue1 = crp1.NewLiveInstancesCount;
                        fieldValue2 = crp2.NewLiveInstancesCount;
                        break;
                    case "NewLiveBytesCount":
                        fieldValue1 = crp1.NewLiveBytesCount;
                        fieldValue2 = crp2.NewLiveBytesCount;
                        break;
                    case "MemoryLeakInstancesCount":
                        fieldValue1 = crp1.MemoryLeakInstancesCount;
                        fieldValue2 = crp2.MemoryLeakInstancesCount;
                        break;
                    case "DisposedInstancesCount":
                        fieldValue1 = crp1.DisposedInstancesCount;
                        fieldValue2 = crp2.DisposedInstancesCount;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected class field");
                }
                
                if( fieldValue1 < fieldValue2 )
                    return 1;
                else if( fieldValue1 > fieldValue2 )
                    return -1;
                else
                    return 0;
            }
        }


        sealed partial class RootPathInfoBuilder : InfoBuilder
		{

            /// <summary>
            /// Passes a zero time span and false for both flags to the base, in line with
            /// CreateInfoBuilder ignoring those arguments.
            /// </summary>
            public RootPathInfoBuilder(TypeRootPathInfo rootPath) : base(rootPath, new TimeSpan(), false, false)
            {
                this.rootPath = rootPath;
            }

            /// <summary>
            /// Counts are formatted with FormatCount and byte totals with FormatBytes, using the
            /// caller's culture. A missing root path renders as "?", and an unknown field id
            /// throws.
            /// </summary>
            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                if (rootPath == null)
                    return "?";


                switch (fieldId)
                {
                    case "LiveInstancesCount":
                        return FieldFormatter.FormatCount(rootPath.LiveInstancesCount, cultureInfo);
                    case "LiveBytesCount":
                        return FieldFormatter.FormatBytes(rootPath.LiveBytesCount, cultureInfo);
                    case "NewLiveInstancesCount":
                        return FieldFormatter.FormatCount(rootPath.NewLiveInstancesCount, cultureInfo);
                    case "NewLiveBytesCount":
                        return FieldFormatter.FormatBytes(rootPath.NewLiveBytesCount, cultureInfo);
                    case "MemoryLeakInstancesCount":
                        return FieldFormatter.FormatCount(rootPath.MemoryLeakInstancesCount, cultureInfo);
                    case "DisposedInstancesCount":
                        return FieldFormatter.FormatCount(rootPath.DisposedInstancesCount, cultureInfo);
                    default:
                        throw new InvalidOperationException("Unexpected field");
                }
            }
        }

        /// <summary>
        /// The comparer depends only on the field id; showUtilPercent is not used.
        /// </summary>
        protected override IComparer<TypeRootPathInfo> CreateComparer(string sortFieldId, bool showUtilPercent)
        {
            return new RootPathComparer(sortFieldId);
        }

        /// <summary>
        /// Live instance and byte counts always go in the header, and the new live counts join them
        /// when new objects are included. The dispose and leak counts go to the header for a single
        /// field set and to the contents otherwise. The AddField calls without an argument add
        /// fields with no id between these groups.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            headerBuilder.AddField("LiveInstancesCount"); // LiveInstancesCount
            headerBuilder.AddField("LiveBytesCount"); // LiveBytesCount

            if (IncludeNewObjects)
            {
                headerBuilder.AddField();
                headerBuilder.AddField("NewLiveInstancesCount");
                headerBuilder.AddField("NewLiveBytesCount");
            }

            var appendTo = isSingleFieldSet ? headerBuilder : contentsBuilder;
            if (IncludeDisposeInstances)
            {
                appendTo.AddField();
                appendTo.AddField("DisposedInstancesCount");
                appendTo.AddField();
            }
            if (IncludeMemLeakInstances)
            {
                appendTo.AddField();
                appendTo.AddField("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// The heap utilization layout is the standard one, split across both builders.
        /// </summary>
        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Falls back to the standard layout when dispose counts are excluded. Otherwise the header
        /// pairs the live and disposed instance counts and the other fields go to the contents,
        /// with the new live counts added only when the comparison has new and removed data.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.AddField("LiveInstancesCount"); // LiveInstancesCount
                headerBuilder.AddField("DisposedInstancesCount");

                if (this.Comparison.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveInstancesCount");
                }
                contentsBuilder.AddField();
                contentsBuilder.AddField("LiveBytesCount"); // LiveBytesCount

                if (this.Comparison.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveBytesCount");
                }
                contentsBuilder.AddField();
                if (IncludeMemLeakInstances) contentsBuilder.AddField("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Mirrors the dispose layout: the leak count sits in the header, and the disposed count
        /// moves into the contents.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.AddField("LiveInstancesCount"); // LiveInstancesCount
                headerBuilder.AddField("MemoryLeakInstancesCount");

                if (this.Comparison.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveInstancesCount");
                }
                contentsBuilder.AddField();
                contentsBuilder.AddField("LiveBytesCount"); // LiveBytesCount

                if (this.Comparison.HasNewAndRemovedData)
                {
                    contentsBuilder.AddField("NewLiveBytesCount");
                }
                contentsBuilder.AddField();
                if (IncludeDisposeInstances)
                {
                    contentsBuilder.AddField("DisposedInstancesCount");
                    contentsBuilder.AddField();
                }
            }
        }

        /// <summary>
        /// Each id added here is one of the six that FilterEntry, RootPathComparer and
        /// RootPathInfoBuilder handle, and any other id would make the comparer and builder throw.
        /// New live fields are offered only when the comparison has new and removed data. The
        /// dispose and leak fields go to the primary list for a single field set and to the
        /// secondary list otherwise.
        /// </summary>
        protected override void AppendStandardSortEntries(List<string> sortEntries, List<string> secondaryEntries, bool isSingleFieldSet)
        {
            bool newLiveSupported = Comparison.HasNewAndRemovedData;
            sortEntries.Add( "LiveInstancesCount" );
            sortEntries.Add( "LiveBytesCount" );
            if (newLiveSupported) {
                sortEntries.Add("NewLiveInstancesCount");
                sortEntries.Add("NewLiveBytesCount");
            }

            var appendTo = isSingleFieldSet ? sortEntries : secondaryEntries;
            if( IncludeDisposeInstances ) {
                appendTo.Add( "DisposedInstancesCount" );
             }
            if( IncludeMemLeakInstances ) {
                appendTo.Add( "MemoryLeakInstancesCount" );
             }
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// When dispose counts are included, the live and disposed instance counts are the only
        /// primary sort fields and everything else is secondary. Otherwise the standard lists
        /// apply.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeDisposeInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            }
            else
            {
                bool newLiveSupported = Comparison.HasNewAndRemovedData;
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("DisposedInstancesCount");
                if (newLiveSupported)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if (newLiveSupported)
                    secondaryEntries.Add("NewLiveBytesCount");
                if (IncludeMemLeakInstances)
                    secondaryEntries.Add("MemoryLeakInstancesCount");
            }
        }

        /// <summary>
        /// Same as the dispose case, with the leak count as the second primary field and the
        /// disposed count secondary.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> sortEntries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakInstances)
            {
                AppendStandardSortEntries(sortEntries, secondaryEntries, false);
            }
            else
            {
                bool newLiveSupported = Comparison.HasNewAndRemovedData;
                sortEntries.Add("LiveInstancesCount");
                sortEntries.Add("MemoryLeakInstancesCount");
                if (newLiveSupported)
                    secondaryEntries.Add("NewLiveInstancesCount");
                secondaryEntries.Add("LiveBytesCount");
                if (newLiveSupported)
                    secondaryEntries.Add("NewLiveBytesCount");
                if (IncludeDisposeInstances)
                    secondaryEntries.Add("DisposedInstancesCount");
            }
        }

        /// <summary>
        /// Sets the instances of this browser.
        /// </summary>
        /// <param name="instanceIds">The instances.</param>
        public void SetInstances(TypeInstancesFilterDefinition filter, IList<TypeInstanceId> instanceIds)
        {
            m_filter = filter;
            // A null list becomes the empty array, so BeginRetrieveEntries returns null and
            // OnEntriesUpdated counts zero instances.
            m_instanceIds = CollectionHelpers.EnsureArray(instanceIds ?? ArrayUtilities<TypeInstanceId>.Empty, false );
            // Replacing the instances always starts a new retrieval, even when the same ids are
            // passed again.
            this.RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// Runs the base disposal first, then removes the constructor's handlers and detaches the
        /// settings from the view. The newly created EventHandler removes the earlier one because
        /// delegates to the same method on the same object compare equal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
             
            m_itemView.UpdateUICommand -= itemView_UpdateUICommand;
            m_itemView.ProcessUICommand -= itemView_ProcessUICommand;
            this.Comparison.ComparedSnapshotsChanged -= new EventHandler(Comparison_ComparedSnapshotsChanged);

            this.BrowserView.RootPathsSettings = null;
			m_settings.PropertyChanged -= settings_PropertyChanged;
        }

        /// <summary>
        /// Tries to find a root path entry that contains any instances 
        /// the instance.
        /// </summary>
        /// <param name="typeInstanceId">The instance.</param>
        /// <returns>The corresponding TypeRootPathInfo, or null if no corresponding TypeRootPathInfo was found.</returns>
        public TypeRootPathInfo FindRootPathWithInstance( TypeInstanceId typeInstanceId )
        {
            // Returns the first active entry, in ActiveEntries order, whose path contains the
            // instance, or null when no entry contains it.
            foreach( TypeRootPathInfo rootPath in this.ActiveEntries )
            {
                if( rootPath.Contains( typeInstanceId ) )
                    return rootPath;
            }

            return null;
        }
    }
}
