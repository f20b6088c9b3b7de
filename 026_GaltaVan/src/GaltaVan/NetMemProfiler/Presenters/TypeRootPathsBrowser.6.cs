/*
 * Shows the shortest root paths for a chosen set of managed type instances. SetInstances stores
 * the ids and starts a retrieval. BeginRetrieveEntries starts an asynchronous root-path query
 * through MainPresenter using the current RootPathsSettings, and EndRetrieveEntries unpacks the
 * result while recording how many instances it covered. The sortable base browser then filters,
 * sorts and formats entries by the field ids used in FilterEntry, RootPathComparer and
 * RootPathInfoBuilder. UpdateEntry turns one path into view items with the root last, and
 * OnEntriesUpdated reports truncation or partial coverage. Changes to settings or preferences
 * start a new retrieval, and Dispose detaches what the constructor attached.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
	public partial class TypeRootPathsBrowser : SortableProfilerBrowser<GaltaVan.Profiler.Memory.TypeRootPathInfo>, 
		GaltaVan.NetMemProfiler.Presenters.IPreferenceController, System.IDisposable
	{
		#region Constructor

		/// <summary>
		/// The constructor wires the view and settings handlers, caps the entry count from
		/// preferences and ends with UpdateRetrievedRootPaths(null). That last call zeroes the
		/// covered-instance count and sets the truncated checkbox from the initial settings. The
		/// constructor starts no retrieval itself.
		/// </summary>
		internal TypeRootPathsBrowser(GaltaVan.NetMemProfiler.Presenters.MainPresenter mainPresenter,
			GaltaVan.NetMemProfiler.UI.Views.ShowAllInstancesView browserView, GaltaVan.NetMemProfiler.UI.ProgressView progressView) : 
				base(mainPresenter, browserView, progressView)
		{
			m_settings = new RootPathsSettings();
			m_itemView = browserView.ItemTypeListView;
			m_itemView.UpdateUICommand += new GaltaVan.UI.UpdateUICommandEventHandler(itemView_UpdateUICommand);
			m_itemView.ProcessUICommand += new GaltaVan.UI.ProcessUICommandEventHandler(itemView_ProcessUICommand);
			
			MainPresenter.ComparedSnapshotsChanged += this.Comparison_ComparedSnapshotsChanged;
			
			browserView.RootPathsSettings = m_settings;
			m_settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.settings_PropertyChanged);

			// This cap is what the truncation message in OnEntriesUpdated reports.
			MaxEntries = GaltaVan.NetMemProfiler.Presenters.Preferences.MaxTypeRootPaths;

			this.UpdateRetrievedRootPaths(null);
		}

		/// <summary>
		/// Any settings property change, whichever property it is, re-runs the whole retrieval.
		/// </summary>
		private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RetrieveAndUpdateEntries();
		}

		#endregion Constructor

		#region Properties

		public RootPathsSettings Settings
		{
			get { return m_settings; }
		}

		/// <summary>
		/// The view's input updates are turned off inside a BeginUpdate/EndUpdate pair, and finally
		/// ensures EndUpdate runs even if the setter throws.
		/// </summary>
		private void Comparison_ComparedSnapshotsChanged(object sender, System.EventArgs e)
		{
			this.BeginUpdate();
			try
			{
				this.BrowserView.AllowInputUpdates = false;
			}
			finally
			{
				this.EndUpdate();
			}
		}

		private void itemView_UpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e)
		{
			// ShowDetails is enabled only for a managed-type item or a GC handle root. The label
			// switches to the single-item text when the entry holds exactly one instance. With no
			// selected item the command is marked handled but left untouched.
			if (e.Command == GaltaVan.NetMemProfiler.Presenters.Commands.ShowDetails)
			{
				e.Handled = true;
				if (m_itemView.SelectedItem != null)
				{
					e.CommandUpdater.Enabled = (m_itemView.SelectedItem.ItemType == GaltaVan.NetMemProfiler.Presenters.RootPathViewItemType.ManagedType) ||
						(m_itemView.SelectedItem.RootReferer is GaltaVan.Profiler.Memory.GCHandleRootReferrer);

					GaltaVan.Profiler.Memory.TypeRootPathEntry typeEntry = m_itemView.SelectedItem.Entry as GaltaVan.Profiler.Memory.TypeRootPathEntry;
					if (typeEntry != null && typeEntry.InstancesCount == 1)
						e.CommandUpdater.Text = GaltaVan.NetMemProfiler.UI.Views.SharedResources.DetailsCommandSingleItem;
					else
						e.CommandUpdater.Text = "Show details";
				}
			}
		}

		#endregion Properties

		#region Methods

		protected internal override void PreferencesChanged()
		{
			// The base runs first, then the entries are fetched again so they reflect the new
			// preferences.
			base.PreferencesChanged ();
			RetrieveAndUpdateEntries();
		}

		private GaltaVan.NetMemProfiler.UI.Views.ShowAllInstancesView BrowserView
		{
			get { return (GaltaVan.NetMemProfiler.UI.Views.ShowAllInstancesView)base.BrowserView; }
		}

		/// <summary>
		/// The message is cleared while a retrieval is running. Afterwards, truncation takes
		/// precedence over partial coverage. Example: 500 requested ids with 420 covered and no
		/// truncation gives "Root paths only include 420 (of 500) instances."
		/// </summary>
		protected override void OnEntriesUpdated(GaltaVan.NetMemProfiler.Presenters.ItemCollectionEventArgs<Profiler.Memory.TypeRootPathInfo> e)
		{
			base.OnEntriesUpdated (e);

			string message = null;
			if (!this.IsRetrieving)
			{
				int totalRetrievedUniqueInstances = (this.m_instanceIds != null) ? this.m_instanceIds.Count : 0;
				if (this.EntriesTruncated)
				{
					message = string.Format(System.Globalization.CultureInfo.CurrentCulture, 
						"Too many root paths, only the first {0} paths are shown! Root paths need to be truncated to include all instances.",
						this.MaxEntries);
				}
				else if (m_nRetrievedInstances < totalRetrievedUniqueInstances)
				{
					message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
						"Root paths only include {0} (of {1}) instances.", 
						m_nRetrievedInstances, totalRetrievedUniqueInstances);
				}
			}

			this.BrowserView.InfoMessage = message;
		}

		/// <summary>
		/// A null argument, used before a retrieval starts or when it has no result, resets the
		/// covered count to 0. The checkbox is enabled whenever a truncation mode other than None
		/// is set.
		/// </summary>
		private void UpdateRetrievedRootPaths(GaltaVan.Profiler.Memory.RetrievedTypeRootPaths retrievedPaths)
		{
			if (retrievedPaths != null)
				m_nRetrievedInstances = retrievedPaths.InstanceCount;
			else
				m_nRetrievedInstances = 0;

			this.BrowserView.IncomingTruncatedCheckBoxEnabled = (m_settings.RootPathTrunc != GaltaVan.Profiler.Memory.RootPathTrunc.None);
		}

		/// <summary>
		/// Returns the first active entry whose root path matches the given one by RootPath.Matches
		/// rather than by reference, or null for a null argument or no match.
		/// </summary>
		public override GaltaVan.Profiler.Memory.TypeRootPathInfo FindMatchingEntry(GaltaVan.Profiler.Memory.TypeRootPathInfo entry)
		{
			if (entry != null)
			{
				foreach (GaltaVan.Profiler.Memory.TypeRootPathInfo currEntry in this.ActiveEntries)
				{
					if (currEntry.RootPath.Matches(entry.RootPath))
						return currEntry;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true only when the count for the chosen field is positive; any other field id
		/// gives false.
		/// </summary>
		protected override bool FilterEntry(GaltaVan.Profiler.Memory.TypeRootPathInfo rootPath, string sortFieldId)
		{
			switch(sortFieldId)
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
			}

			return false;
		}

		/// <summary>
		/// Builds view items for one path in reverse order, so path entry i lands at index
		/// Count-1-i, and reserves a final slot for the root unless the path is outgoing-only
		/// truncated. A null info gives an empty array so the view is cleared.
		/// </summary>
		protected override void UpdateEntry(GaltaVan.Profiler.Memory.TypeRootPathInfo rootPathInfo)
		{
			base.UpdateEntry (rootPathInfo);

			if (m_itemView == null)
				return;

			GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>[] viewItems;
			if (rootPathInfo != null)
			{
				GaltaVan.Profiler.Memory.TypeRootPath rootPath = rootPathInfo.RootPath;

				System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Profiler.Memory.RootPathEntry<GaltaVan.Metadata.Managed.ManagedType>> pathEntries = rootPath.Entries;

				int itemsCount = pathEntries.Count;

				// The start index is taken before the extra slot is added, so path entries fill
				// the slots below the root slot. Example: 3 entries with Truncated None give 4
				// slots; entries 0, 1 and 2 go to slots 2, 1 and 0, and the root goes to slot 3.
				int itemIndex = itemsCount - 1;

				// Allocate additional view item for missing item or root
				switch(rootPath.Truncated)
				{
					case GaltaVan.Profiler.Memory.RootPathTrunc.None:
					case GaltaVan.Profiler.Memory.RootPathTrunc.IncomingOnly:
					case GaltaVan.Profiler.Memory.RootPathTrunc.BothEnds:
						++itemsCount;
						break;
				}

				viewItems = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>[itemsCount];

				for (int i = 0; i < pathEntries.Count; i++)
				{
					GaltaVan.Profiler.Memory.RootPathEntry<GaltaVan.Metadata.Managed.ManagedType> entry = pathEntries[i];
					// A null path entry still occupies its slot, as an empty placeholder item, so
					// the indices stay aligned.
					if(entry != null)
					{
						Objects.CodeViewInfo entryCodeViewInfo 
							= TypeRootPathViewInfoBuilder.CreateRootPathEntryViewInfo(this.m_session, entry, true);

						viewItems[itemIndex] = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>(entry, entryCodeViewInfo);
					}
					else
						viewItems[itemIndex] = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>();

					--itemIndex;
				}

				// OutgoingOnly got no extra slot above, so writing the root is skipped for it.
				// Writing it would overwrite the first path entry.
				if (rootPath.Truncated != GaltaVan.Profiler.Memory.RootPathTrunc.OutgoingOnly)
				{
					if (rootPath.RootReferrer != null)
					{
						// Add root
						viewItems[itemsCount - 1] = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>(rootPath.RootReferrer,
							TypeRootPathViewInfoBuilder.CreateRootViewInfo(this.m_session, rootPath.RootReferrer,
							this.MainPresenter, this.m_settings.RootPathTrunc));
					}
					else
					{
						// With no root referrer the slot still gets an item with a null referrer
						// and empty view info, so no array element is left null.
						viewItems[itemsCount - 1] = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>(
							(GaltaVan.Profiler.Memory.RootReferrer)null, new Objects.CodeViewInfo());
					}
				}
			}
			else
				viewItems = new GaltaVan.NetMemProfiler.Presenters.RootPathViewItem<GaltaVan.Metadata.Managed.ManagedType>[0];

			m_itemView.SetItems(viewItems);
		}

		#endregion Methods

		#region Retrieval of entries

		/// <summary>
		/// True makes the base use the Begin/EndRetrieveEntries pair below.
		/// </summary>
		protected override bool UseAsyncRetrieve
		{
			get { return true; }
		}

		protected override GaltaVan.Threading.AsyncOp BeginRetrieveEntries()
		{
			// The covered count is reset before starting, so a failed or empty retrieval reports
			// 0.
			this.UpdateRetrievedRootPaths(null);

			// The settings are read here once for this request; a later settings change starts a
			// new retrieval anyway.
			GaltaVan.Profiler.Memory.RootPathTrunc outgoingTrunc = m_settings.RootPathTrunc;
			int pathDepth = m_settings.RootPathDepth;

			if (this.m_session != null && m_instanceIds != null && m_instanceIds.Count > 0)
			{
				 return this.MainPresenter.GetShortestTypeRootPathsAsync(m_instanceIds,
					 m_settings.PrioritizeStaticFields, pathDepth, outgoingTrunc, int.MaxValue, 10, null);
			}
			// Null is returned, and no query is started, when there is no session or no instance
			// ids, for example after SetInstances with a null list.
			return null;
		}

		protected override System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeRootPathInfo> EndRetrieveEntries(GaltaVan.Threading.OperationCompletedEventArgs e)
		{
			// Without a result, null is returned and the covered count stays at the 0 set in
			// BeginRetrieveEntries.
			if (e.HasResult)
			{
				GaltaVan.Profiler.Memory.RetrievedTypeRootPaths retrievedPaths = ((GaltaVan.Threading.OperationCompletedEventArgs<Profiler.Memory.RetrievedTypeRootPaths>)e).Result;

				this.UpdateRetrievedRootPaths(retrievedPaths);

				return retrievedPaths.GetTypeRootPaths();
			}
			return null;
		}

		#endregion Retrieval of entries

		#region Sorting

		/// <summary>
		/// The time span and display flags are ignored; the builder only formats the path's own
		/// counts.
		/// </summary>
		protected override GaltaVan.NetMemProfiler.Objects.LazyStringBuilder CreateInfoBuilder(
			GaltaVan.Profiler.Memory.TypeRootPathInfo callStack, System.TimeSpan timeBetweenSnapshots, 
			bool showPerSec, bool showUtilPercent)
		{
			return new RootPathInfoBuilder(callStack);
		}

		protected override System.Collections.Generic.IComparer<Profiler.Memory.TypeRootPathInfo> CreateComparer(string sortFieldId,
			bool showUtilPercent)
		{
			// showUtilPercent is ignored; ordering depends only on the field id.
			return new RootPathComparer(sortFieldId);
		}

		private sealed partial class RootPathComparer : System.Collections.Generic.IComparer<Profiler.Memory.TypeRootPathInfo>
		{
			internal RootPathComparer(string sortField)
			{
				this.sortField = sortField;
			}

			/// <summary>
			/// Sorts in descending order: a larger value returns -1 and comes first. Example: 5 vs
			/// 3 gives -1 and 3 vs 5 gives 1. An unknown field id throws rather than falling back
			/// to a default order.
			/// </summary>
			public int Compare(Profiler.Memory.TypeRootPathInfo crp1, Profiler.Memory.TypeRootPathInfo crp2)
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
						throw new System.InvalidOperationException("Unexpected class field");
				}

				if (x < y)
					return 1;
				else if (x > y)
					return -1;
				
				return 0;
			}
		}

		private sealed partial class RootPathInfoBuilder : GaltaVan.NetMemProfiler.Objects.LazyStringBuilder
		{
			internal RootPathInfoBuilder(GaltaVan.Profiler.Memory.TypeRootPathInfo rootPath)
				: base(rootPath, new System.TimeSpan(), false, false)
			{
				this.rootPath = rootPath;
			}

			/// <summary>
			/// A null path shows "?". Byte fields use the memory formatter and count fields the
			/// plain number formatter.
			/// </summary>
			protected override string GetPlainFieldText(string fieldId, System.Globalization.CultureInfo cultureInfo)
			{
				if (rootPath == null)
					return "?";

				switch (fieldId)
				{
					case "LiveInstancesCount":
						return NumberUtils.ToString(rootPath.LiveInstancesCount, cultureInfo);

					case "LiveBytesCount":
						return NumberUtils.ToMemString(rootPath.LiveBytesCount, cultureInfo);

					case "NewLiveInstancesCount":
						return NumberUtils.ToString(rootPath.NewLiveInstancesCount, cultureInfo);

					case "NewLiveBytesCount":
						return NumberUtils.ToMemString(rootPath.NewLiveBytesCount, cultureInfo);

					case "MemoryLeakInstancesCount":
						return NumberUtils.ToString(rootPath.MemoryLeakInstancesCount, cultureInfo);

					case "DisposedInstancesCount":
						return NumberUtils.ToString(rootPath.DisposedInstancesCount, cultureInfo);

					default:
						throw new System.InvalidOperationException("Unexpected field");
				}
			}
		}

		protected override void AppendHeapUtilizationViewInfo(GaltaVan.NetMemProfiler.Objects.LazyStringBuilder headerBuilder, 
			GaltaVan.NetMemProfiler.Objects.LazyStringBuilder contentsBuilder)
		{
			// Heap-utilization mode uses the standard layout without change.
			AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
		}

		/// <summary>
		/// Without disposal data this falls back to the standard layout. Otherwise the header shows
		/// live and disposed counts, and the contents rows show new instances when comparison data
		/// exists, then live and new bytes, then leak counts if included.
		/// </summary>
		protected override void AppendDisposeViewInfo(GaltaVan.NetMemProfiler.Objects.LazyStringBuilder headerBuilder, 
			GaltaVan.NetMemProfiler.Objects.LazyStringBuilder contentsBuilder)
		{
			if (!this.IncludeDisposeInstances)
			{
				AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
				return;
			}

			headerBuilder.Append("LiveInstancesCount");
			headerBuilder.Append("DisposedInstancesCount");

			if (MainPresenter.HasNewAndRemovedData)
				contentsBuilder.Append("NewLiveInstancesCount");
			contentsBuilder.NewLine();

			contentsBuilder.Append("LiveBytesCount");
			if (MainPresenter.HasNewAndRemovedData)
				contentsBuilder.Append("NewLiveBytesCount");
			contentsBuilder.NewLine();

			if (this.IncludeMemLeakInstances)
				contentsBuilder.Append("MemoryLeakInstancesCount");
		}

		/// <summary>
		/// Mirrors the dispose layout with leak counts in the header, adding disposed counts as a
		/// final row when those are included.
		/// </summary>
		protected override void AppendLeakAssertionViewInfo(GaltaVan.NetMemProfiler.Objects.LazyStringBuilder headerBuilder, 
			GaltaVan.NetMemProfiler.Objects.LazyStringBuilder contentsBuilder)
		{
			if (!this.IncludeMemLeakInstances)
			{
				AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
				return;
			}

			headerBuilder.Append("LiveInstancesCount");
			headerBuilder.Append("MemoryLeakInstancesCount");

			if (MainPresenter.HasNewAndRemovedData)
				contentsBuilder.Append("NewLiveInstancesCount");
			contentsBuilder.NewLine();

			contentsBuilder.Append("LiveBytesCount");
			if (MainPresenter.HasNewAndRemovedData)
				contentsBuilder.Append("NewLiveBytesCount");
			contentsBuilder.NewLine();

			if (IncludeDisposeInstances)
			{
				contentsBuilder.Append("DisposedInstancesCount");
				contentsBuilder.NewLine();
			}
		}

		protected override void AppendStandardSortEntries(System.Collections.Generic.List<string> sortEntries, 
			System.Collections.Generic.List<string> secondaryEntries, bool isSingleFieldSet)
		{
			bool hasComparison = MainPresenter.HasNewAndRemovedData;

			sortEntries.Add("LiveInstancesCount");
			sortEntries.Add("LiveBytesCount");
			if (hasComparison)
			{
				sortEntries.Add("NewLiveInstancesCount");
				sortEntries.Add("NewLiveBytesCount");
			}

			// When isSingleFieldSet is true, the disposed and leak fields join the primary sort
			// list instead of the secondary one.
			System.Collections.Generic.List<string> targetSecondaryList = (isSingleFieldSet ? sortEntries : secondaryEntries);
			if (IncludeDisposeInstances)
				targetSecondaryList.Add("DisposedInstancesCount");

			if (IncludeMemLeakInstances)
				targetSecondaryList.Add("MemoryLeakInstancesCount");
		}

		protected override void AppendHeapUtilizationSortEntries(System.Collections.Generic.List<string> sortEntries, 
			System.Collections.Generic.List<string> secondaryEntries)
		{
			AppendStandardSortEntries(sortEntries, secondaryEntries, false);
		}

		protected override void AppendDisposeSortEntries(System.Collections.Generic.List<string> sortEntries, 
			System.Collections.Generic.List<string> secondaryEntries)
		{
			// The dispose layout applies only when disposal data is included; otherwise the
			// standard entries are used.
			if (!this.IncludeDisposeInstances)
			{
				AppendStandardSortEntries(sortEntries, secondaryEntries, false);
				return;
			}
			
			sortEntries.Add("LiveInstancesCount");
			sortEntries.Add("DisposedInstancesCount");
			if (MainPresenter.HasNewAndRemovedData)
				secondaryEntries.Add("NewLiveInstancesCount");
			secondaryEntries.Add("LiveBytesCount");
			if (MainPresenter.HasNewAndRemovedData)
				secondaryEntries.Add("NewLiveBytesCount");
			if (IncludeMemLeakInstances)
				secondaryEntries.Add("MemoryLeakInstancesCount");
		}

		protected override void AppendLeakAssertionSortEntries(System.Collections.Generic.List<string> sortEntries, 
			System.Collections.Generic.List<string> secondaryEntries)
		{
			// The leak layout applies only when leak data is included; otherwise the standard
			// entries are used.
			if (!this.IncludeMemLeakInstances)
			{
				AppendStandardSortEntries(sortEntries, secondaryEntries, false);
				return;
			}

			sortEntries.Add("LiveInstancesCount");
			sortEntries.Add("MemoryLeakInstancesCount");

			if (MainPresenter.HasNewAndRemovedData)
				secondaryEntries.Add("NewLiveInstancesCount");

			secondaryEntries.Add("LiveBytesCount");
			if (MainPresenter.HasNewAndRemovedData)
				secondaryEntries.Add("NewLiveBytesCount");

			if (IncludeDisposeInstances)
				secondaryEntries.Add("DisposedInstancesCount");
		}

		#endregion Sorting

		#region Filtering

		public void SetInstances(GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filter,
			System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> instanceIds)
		{
			this.m_filter = filter;
			// A null id list becomes an empty list, so the retrieval that follows ends with no
			// entries.
			this.m_instanceIds = GaltaVan.Collections.ArrayUtilities.AsList(
				instanceIds ?? GaltaVan.Collections.ArrayUtilities<GaltaVan.Profiler.Memory.TypeInstanceId>.Empty, false);

			this.RetrieveAndUpdateEntries();
		}

		#endregion Filtering

		#region IDisposable
		
		public override void Dispose()
		{
			// Each handler is removed with a new delegate of the same target and method, which
			// matches the one added in the constructor.
			base.Dispose ();
			m_itemView.UpdateUICommand -= new GaltaVan.UI.UpdateUICommandEventHandler(itemView_UpdateUICommand);
			m_itemView.ProcessUICommand -= new GaltaVan.UI.ProcessUICommandEventHandler(itemView_ProcessUICommand);

			MainPresenter.ComparedSnapshotsChanged -= this.Comparison_ComparedSnapshotsChanged;

			// Detaching the settings from the view is done before unhooking the PropertyChanged
			// handler.
			BrowserView.RootPathsSettings = null;
			m_settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.settings_PropertyChanged);
		}

		#endregion IDisposable

		/// <summary>
		/// Finds a root path that contains the specified instance id.
		/// </summary>
		public GaltaVan.Profiler.Memory.TypeRootPathInfo FindRootPathWithInstance(GaltaVan.Profiler.Memory.TypeInstanceId typeInstanceId)
		{
			// Returns the first active path that contains the instance, or null if none does.
			foreach (GaltaVan.Profiler.Memory.TypeRootPathInfo pathInfo in this.ActiveEntries)
			{
				if (pathInfo.Contains(typeInstanceId))
					return pathInfo;
			}

			return null;
		}
		
	}
}
