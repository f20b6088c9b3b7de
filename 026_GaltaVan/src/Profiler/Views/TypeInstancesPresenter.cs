/*
 * Presents the instances of one type comparison as either a flat list of entries or a list grouped
 * by managed type, and keeps those rows in step with filters, selection, commands and
 * asynchronously computed sizes. SetComparison resets every cache and cancels outstanding work,
 * then rebuilds the lists. Content requests start two long-running calculations, one for reachable
 * sizes ("size with children") and one for held sizes. Progress from each is applied to loaded
 * entries at most once per 100 ms, and per-group maxima are then aggregated in another
 * asynchronous operation. Each completion handler checks that the sender is still the current
 * operation, so results from a replaced or cancelled run are dropped.
 */
namespace Profiler.Views
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	
	using GaltaVan.Threading;
	
	using GaltaVan.Metadata.Managed;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Profiler.Memory.Analysis;
	
	using GaltaVan.UI;
	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.Diagnostics;
	using GaltaVan.Profiler;
	using GaltaVan.Metadata;
	
	internal sealed partial class TypeInstancesPresenter : PresenterBase, heldOperation.IPresenter2, heldOperation.IComparisonView, IDisposable
	{
		/// <summary>
		/// Sets up the shared logger and the throttle interval that both size-progress handlers
		/// compare elapsed time against.
		/// </summary>
		static TypeInstancesPresenter()
		{
			log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter" );
			MaxDetailUpdateInterval = TimeSpan.FromMilliseconds( 100d );
		}
		
		/// <summary>
		/// Raised from OnSelectionChanged, so subscribers hear about selection changes in either
		/// the flat or the grouped list.
		/// </summary>
		public event EventHandler Changed;
		
		public event EventHandler Updated;
		
		/// <summary>
		/// Binds three view commands. The third goes through a ShowDetailsUpdater that holds the
		/// view and this presenter, because its enable rule depends on the concrete view type
		/// rather than on the presenter's mode.
		/// </summary>
		private void InitCommandHandling( InstanceListBase view )
		{
			ShowDetailsUpdater updater = new ShowDetailsUpdater();
			updater.view = view;
			updater.presenter = this;
			
			view.C.Add( new UICommandBinding( RootPathCommands.J, this.ProcessInstanceDetailsCommand, this.UpdateInstancesDetailsCommand ) );
			view.C.Add( new UICommandBinding( RootPathCommands.u, this.ProcessShowTypeDetailsCommand, this.UpdateShowTypeDetailsCommand ) );
			view.C.Add( new UICommandBinding( RootPathCommands.e, updater.ProcessShowDetails, updater.UpdateShowDetails ) );
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RefreshItems();
		}
		
		private void OnGroupedItemsChanged( object sender, EventArgs e )
		{
			this.RefreshSelection( false );
		}
		
		/// <summary>
		/// Enables a command only when exactly one entry is selected. With zero or several entries
		/// selected it is disabled but stays visible.
		/// </summary>
		private void UpdateSingleSelectionCommand( UpdateUICommandEventArgs e )
		{
			e.CommandUpdater.Enabled = this.GetSelectedEntries().Length == 1;
			e.Handled = true;
		}
		
		private void UpdateInstancesDetailsCommand( object sender, UpdateUICommandEventArgs e )
		{
			this.UpdateSingleSelectionCommand( e );
		}
		
		/// <summary>
		/// The type-details command is visible only when the comparison is a ComparedFilterInfo. In
		/// every other case it is hidden, not just disabled.
		/// </summary>
		private void UpdateShowTypeDetailsCommand( object sender, UpdateUICommandEventArgs e )
		{
			if ( this.m_ComparedInfo is ComparedFilterInfo )
			{
				InstanceEntry[] items = this.GetSelectedEntries() ;
				e.CommandUpdater.Enabled = items.Length == 1;
				e.CommandUpdater.Text = "Show Type details";
			}
			else
			{
				e.CommandUpdater.Visible = false;
			}
			e.Handled = true;
		}
		
		/// <summary>
		/// Wraps an instance predicate so that it can run on ids. The comparison is captured once
		/// per call, and ids that no longer resolve to a TypeInstance are excluded before the
		/// caller's predicate ever sees them.
		/// </summary>
		public void FilterByPredicate( Predicate<TypeInstance> predicate )
		{
			ProfilerComparison comparison = base.h;
			
			// The predicate goes to whichever list is currently shown, so a filter set in one mode
			// is not applied to the other list.
			if ( this.IsGroupedByType )
			{
				this.m_GroupedItems.D(
					delegate( TypeInstanceId id )
					{
						TypeInstance ti = comparison.GetTypeInstance( id );
						return ti != null && predicate( ti );
					} );
			}
			else
			{
				this.m_Items.D(
					delegate( TypeInstanceId id )
					{
						TypeInstance ti = comparison.GetTypeInstance( id );
						return ti != null && predicate( ti );
					} );
			}
		}
		
		public void FilterByIdPredicate( Predicate<TypeInstanceId> predicate )
		{
			if ( this.IsGroupedByType )
			{
				this.m_GroupedItems.D( predicate );
			}
			else
			{
				this.m_Items.D( predicate );
			}
		}
		
		/// <summary>
		/// Returns TypeInstanceId.Empty when the flat list has nothing current, so callers compare
		/// against Empty rather than checking for null.
		/// </summary>
		public TypeInstanceId SelectedItemId
		{
			get
			{
				InstanceEntry ie = this.m_Items.o;
				if (ie != null)
					return ie.InstanceId;
				return TypeInstanceId.Empty;
			}
		}
		
		/// <summary>
		/// Falls back to 2000 when no configuration is set.
		/// </summary>
		private int MaxItems
		{
			get
			{
				if ( this.m_Config == null )
					return 2000;
				else
					return this.m_Config.MaxInstances;
			}
		}
		
		/// <summary>
		/// In grouped mode the group selection is read before the entries are taken from the
		/// grouped list.
		/// </summary>
		internal InstanceEntry[] GetSelectedEntries()
		{
			if ( this.IsGroupedByType )
			{
				this.m_GroupedItems.I();
				return this.m_GroupedItems.w();
			}
			else
			{
				return this.m_Items.w();
			}
		}
		
		/// <summary>
		/// In grouped mode (when b holds) the ids of every selected group are concatenated in group
		/// order. For example, selected groups holding 3 and 2 ids give an array of 5. Otherwise
		/// only the ids of the selected entries are returned.
		/// </summary>
		public TypeInstanceId[] GetSelectedInstanceIds()
		{
			if ( this.IsGroupedByType && this.m_GroupedItems.b )
			{
				List<TypeInstanceId> items = new List<TypeInstanceId>();
				GroupedInstancesItem[] groupItems = this.m_GroupedItems.I();
				foreach ( GroupedInstancesItem item in groupItems )
				{
					items.AddRange( item.InstanceIds );
				}
				
				return items.ToArray();
			}
			else
			{
				InstanceEntry[] selectedItems = this.GetSelectedEntries();
				return Array.ConvertAll<InstanceEntry, TypeInstanceId>(
					selectedItems,
					delegate( InstanceEntry entry )
					{
						return entry.InstanceId;
					} );
			}
		}
		
		public override void ResetState()
		{
		}
		
		public override bool IsLoaded
		{
			get
			{
				return base.IsLoaded;
			}
		}
		
		public Nullable<bool> FilterEnabled
		{
			get
			{
				return ((InstanceListBase)this.m_Items).s;
			}
			set
			{
				((InstanceListBase)this.m_Items).s = value;
			}
		}
		
		/// <summary>
		/// Does nothing unless base.Y and base.X are both set. The visibility level is read once
		/// here and then reused for every instance the matcher tests.
		/// </summary>
		public void FilterByCallStack( CallStack stack, int index )
		{
			if ( base.Y != null && base.X != null )
			{
				FunctionVisibilityLevel visibilityLevel = base.X.WB();
				CallStackMatcher matcher = new CallStackMatcher( base.Y, stack, index, visibilityLevel );
				
				this.FilterByPredicate( matcher.MatchesCallStack );
			}
		}

		/// <summary>
		/// Instances without a recorded call stack never match, so they are filtered out whatever
		/// the function arguments are.
		/// </summary>
		public void FilterByFunctions(FunctionBase[] functions, bool includeDescendantStacks, IncludeAllocations includeAllocations, FunctionVisibilityLevel functionVisibilityLevel, FunctionVisibilityLevel visibilityLevelLimit)
		{
			this.FilterByPredicate(
				delegate( TypeInstance ti )
				{
					CallStack stack = ti.CallStack;
					if ( stack == null )
						return false;
					
					return base.Y.MatchStackFunctions( functions, includeDescendantStacks, stack, includeAllocations, functionVisibilityLevel, visibilityLevelLimit );
				} );
		}
		
		public void FilterByRootPath( TypeRootPathInfo pathInfo )
		{
			TypeRootPathFilter filter = new TypeRootPathFilter( pathInfo );
			
			this.FilterByPredicate( filter.ContainsInstance );
		}
		
		/// <summary>
		/// Filters the entries by id first. In grouped mode it also limits the visible groups to
		/// the managed types of those ids, and ids that do not resolve to an instance add no type.
		/// </summary>
		public void FilterByIds( ICollection<TypeInstanceId> instanceIds )
		{
			InstanceIdFilter filter = new InstanceIdFilter( instanceIds );
			this.FilterByIdPredicate( filter.IsInIdSet );

			if ( this.IsGroupedByType )
			{
				ProfilerComparison comparison = base.h;
				CollectionHelpers.NodeSet<ManagedType> types = new CollectionHelpers.NodeSet<ManagedType>();
				
				foreach ( TypeInstanceId id in instanceIds )
				{
					TypeInstance ti = comparison.GetTypeInstance( id );
					if ( ti != null )
						types.Yu( ti.ManagedType );
				}
				this.m_GroupedItems.t(
					delegate( ManagedType t )
					{
						return types.Contains( t );
					} );
			}
		}
		
		/// <summary>
		/// True only when the configuration asks for grouping and the comparison is by type. Any
		/// other comparison kind shows the flat list even if grouping is configured.
		/// </summary>
		private bool IsGroupedByType
		{
			get
			{
				return this.m_Config.GroupByType && this.m_ComparisonKind == ComparisonKind.ByType;
			}
		}
		
		/// <summary>
		/// Replaces the whole comparison. Pending work is cancelled first so that no callback from
		/// the previous comparison lands on the new state.
		/// </summary>
		internal void SetComparison(ComparedTypeInfo comparedInfo, ReadOnlyCollection<TypeInstanceId> instanceIds, ComparisonKind comparisonKind)
		{
			this.CancelProgressItems( true );
			
			this.m_ComparedInfo = comparedInfo;
			if ( comparedInfo != null && comparedInfo.Types.Count == 1 )
				this.m_ComparedType = comparedInfo.Types[ 0 ];
			else
				this.m_ComparedType = null;
			
			this.m_AllInstances = instanceIds;
			this.m_GroupedInstances = null;
			this.m_CalculatedSizeInstances = null;
			this.m_RetrievedInstances = RetrievedInstances.None;
			
			this.m_InstanceIssues = null;
			this.m_TypeIssues = null;
			// A new dictionary is created rather than the old one being cleared, so the old object
			// stays with the cancelled size worker that was given it.
			this.m_ReachableSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
			this.m_ErrorCalculatedSizeSum = null;
			
			this.m_HaveRecursiveSizes = false;
			this.m_HeldInstancesInitialized = false;
			
			// The comparison kind must be assigned before m_GroupByType is computed, because
			// IsGroupedByType reads m_ComparisonKind.
			this.m_ComparisonKind = comparisonKind;
			this.m_GroupByType = this.IsGroupedByType;
			this.RefreshItems();
			
			InstancesSummaryFlags summaryFlags = new InstancesSummaryFlags();
			this.AssignInstanceSummaryKnownFlags( summaryFlags );
			this.m_GroupedItems.V( null, summaryFlags );
			
			summaryFlags = new InstancesSummaryFlags();
			this.AssignListSummaryFlags( summaryFlags );
			this.m_Items.m( null, summaryFlags );
			this.m_Items.s = this.m_ComparisonKind;
			
			// Grouped mode has to fetch its groups asynchronously before any selection exists;
			// flat mode can refresh straight away.
			if ( this.m_GroupByType )
			{
				this.FetchInstanceGroups();
			}
			else
			{
				this.RefreshSelection( false );
			}
			this.UpdateCurrentDetailTask();
			this.UpdateTotalSizes();
		}
		
		/// <summary>
		/// With false, only the item fetch and the group-size update are cancelled. With true, the
		/// size and held-bytes workers, the group fetch and the issues fetch are cancelled as well.
		/// Each field is nulled so later callbacks fail their identity checks.
		/// </summary>
		private void CancelProgressItems( bool totalItemsAlso )
		{
			if ( totalItemsAlso )
			{
				this.CancelAsyncUpdate();
				this.CancelAsyncHeldBytesCalculation();
			}
			
			if ( this.m_FetchItemsOp != null )
			{
				this.m_FetchItemsOp.Cancel();
				this.m_FetchItemsOp = null;
			}
			
			if ( this.m_GroupUpdateOp != null )
			{
				this.m_GroupUpdateOp.Cancel();
				this.m_GroupUpdateOp = null;
			}
			
			if ( totalItemsAlso )
			{
				if ( this.m_FetchInstanceGroupsOp != null )
				{
					this.m_FetchInstanceGroupsOp.Cancel();
					this.m_FetchInstanceGroupsOp = null;
				}
			
				if ( this.m_FetchInstanceIssuesOp != null )
				{
					this.m_FetchInstanceIssuesOp.Cancel();
					this.m_FetchInstanceIssuesOp = null;
				}
			}
		}
		
		/// <summary>
		/// Grouped mode yields one row per group, carrying that group's own ids and retrieval
		/// state. Flat mode yields a single row with no group that covers all instances of the
		/// comparison.
		/// </summary>
		private GroupItemRow[] CreateGroupedItems()
		{
			if ( this.IsGroupedByType )
			{
				GroupedInstancesItem[] items = this.m_GroupedItems.q();
				
				return Array.ConvertAll<GroupedInstancesItem, GroupItemRow>(
					items,
					delegate( GroupedInstancesItem group )
					{
						return new GroupItemRow( group, group.InstanceIds, group.RetrievedInstances );
					} );
			}
			else
			{
				return new GroupItemRow[] { new GroupItemRow( null, this.m_AllInstances, this.m_RetrievedInstances ) };
			}
		}
		
		/// <summary>
		/// Returns the loaded entry lists that the size and issue refreshers walk: one per group in
		/// grouped mode, or the flat list's single list.
		/// </summary>
		private InstanceGroup<InstanceEntry>[] CreateLoadedItemsLists()
		{
			if ( this.IsGroupedByType )
			{
				GroupedInstancesItem[] items = this.m_GroupedItems.q();
				
				return Array.ConvertAll<GroupedInstancesItem, InstanceGroup<InstanceEntry>>(
					items,
					delegate( GroupedInstancesItem group )
					{
						return group.Instances;
					} );
			}
			else
			{
				return new InstanceGroup<InstanceEntry>[] { this.m_Items.l };
			}
		}
		
		private InstanceListBase CurrentProfilerItems
		{
			get
			{
				if ( !this.IsGroupedByType )
				{
					InstanceListBase col = this.m_Items;
					return col;
				}
				return this.m_GroupedItems;
			}
		}
		
		/// <summary>
		/// HasAllArrayUsage is set true only when there is at least one group, and any group
		/// without ArrayComponentsCount clears it. For example, groups with counts {5, null} give
		/// HasAnyArrayUsage true and HasAllArrayUsage false. The update handle keeps the summary
		/// and selection changes in one batch.
		/// </summary>
		private void UpdateGroupedSummary()
		{
			using ( UpdateHandle handle = this.m_UpdateManager.BeginUpdate() )
			{
				InstancesSummaryFlags summaryFlags = new InstancesSummaryFlags();
				this.AssignInstanceSummaryKnownFlags( summaryFlags );
				
				if ( this.m_GroupedInstances.Length > 0 )
					summaryFlags.HasAllArrayUsage = true;
				
				foreach ( GroupedInstancesItem group in this.m_GroupedInstances )
				{
					if ( group.ArrayComponentsCount.HasValue )
					{
						summaryFlags.HasAnyArrayUsage = true;
					}
					else
					{
						summaryFlags.HasAllArrayUsage = false;
					}
					
					if ( group.MemoryLeakInstancesCount > 0 )
						summaryFlags.HasMemLeak = true;
				}
				
				this.m_GroupedItems.V( this.m_GroupedInstances, summaryFlags );
				this.RefreshSelection( false );
			}
		}

		/// <summary>
		/// Entries are built only when comparison info is present, but the marker entry is appended
		/// either way. A list cut at the instance limit ends with InstanceEntry(false), and a
		/// timed-out list ends with InstanceEntry(true).
		/// </summary>
		private static List<InstanceEntry> ConvertToInstanceEntry( IList<TypeInstanceId> instanceIds, RetrievedInstances retrievedInstances, ComparedTypeInfo comparedInfo, ReferencesOption referenceOptions, InstanceFieldsRetriever fieldsRetriever, ProfilerComparison comparison, AnalysisResult analyzerResults, NameProvider nameProvider )
		{
			List<InstanceEntry> list = new List<InstanceEntry>();
			
			if ( comparedInfo != null )
			{
				for ( int i = 0; i < instanceIds.Count; i++ )
				{
					TypeInstance instance = comparison.GetTypeInstance( instanceIds[ i ] );
					
					InstanceEntry matchItem = ConvertToInstanceEntry( instance, comparedInfo, referenceOptions, fieldsRetriever, comparison, nameProvider );
					list.Add( matchItem );
				}
			}
			
			if ( retrievedInstances == RetrievedInstances.MaxInstances )
				list.Add( new InstanceEntry( false ) );
			else if ( retrievedInstances == RetrievedInstances.TimedOut )
				list.Add( new InstanceEntry( true ) );
			
			return list;
		}
		
		/// <summary>
		/// The reference count adds identified root referrers to the option-filtered referrer
		/// count; 2 referrers and 1 root give 3. Only primitive and value types get a formatted
		/// value string.
		/// </summary>
		private static InstanceEntry ConvertToInstanceEntry( TypeInstance instance, ComparedTypeInfo comparedInfo, ReferencesOption referenceOptions, InstanceFieldsRetriever fieldsRetriever, ProfilerComparison comparison, NameProvider nameProvider )
		{
			bool isNew = instance.IsNew;
			int refCount = instance.GetReferrersCount( referenceOptions );
			refCount += instance.IdentifiedRootReferrersCount;
			
			AnalysisInfoLevel? issue = fieldsRetriever.GetAnalysisIssue(
				instance.InstanceId );
			
			int gcCount = comparison.GetGcCount( instance.Runtime );
			
			ManagedType type = instance.ManagedType;
			string value = null;
			if (type.IsPrimitive || type.IsValueType)
			{
				value = fieldsRetriever.FormatInstanceValue(instance);
			}
			
			InstanceEntry matchItem = new InstanceEntry(
				nameProvider,
				isNew,
				instance.IsDisposed, instance.IsMemoryLeak, 
				instance.InstanceId, value,
				instance.ManagedType,
				refCount,
				instance.Size,
				fieldsRetriever.GetReachableInstances( instance.InstanceId ),
				fieldsRetriever.GetHeldInstances( instance.InstanceId ),
				instance.GetAge(gcCount),
				issue, instance.InstanceAddress );
			
			// Arrays also carry their usage. A GC-handle pseudo type carries root flags taken from
			// its handle root, and falls back to Stack when no root is found for the instance.
			if ( type.IsArray )
			{
				matchItem.m_arrayUsage = instance.GetArrayUsage();
			}
			else if (type.IsGCHandlePseudoType)
			{
				GCHandleRootReferrer handleRoot = comparison.GetRootFromGCHandle(instance.InstanceId);
				RootFlags rootFlags = RootFlags.Stack;
				if (handleRoot != null)
					rootFlags = handleRoot.RootFlags;
				matchItem.m_rootKind = new RootKindInfo(rootFlags);
			}
			return matchItem;
		}
		
		/// <summary>
		/// Picks the highest issue level recorded for the instance. It returns null when there are
		/// no results, no entry for the id, or an empty issue list.
		/// </summary>
		private static AnalysisInfoLevel? GetAnalysisInfo( TypeInstanceId instanceId, IDictionary<TypeInstanceId, CollectionHelpers.IssueList<FoundAnalysisIssue>> analyzerResults )
		{
			CollectionHelpers.IssueList<FoundAnalysisIssue> issues;
			AnalysisInfoLevel? highestLevel = null;
			if ( analyzerResults != null && analyzerResults.TryGetValue( instanceId, out issues ) )
			{
				foreach ( FoundAnalysisIssue issue in issues )
				{
					if ( !highestLevel.HasValue || highestLevel.Value < issue.Level )
						highestLevel = issue.Level;
				}
			}
			
			return highestLevel;
		}
		
		/// <summary>
		/// Drops cached analysis issues after a data reset so that the next detail task has to
		/// fetch them again.
		/// </summary>
		protected internal override void OnDataReset()
		{
			base.OnDataReset();
			
			this.m_InstanceIssues = null;
			this.m_TypeIssues = null;
			this.UpdateCurrentDetailTask();
		}
		
		/// <summary>
		/// Starts at most one full reachable-size run. It is skipped when sizes are already
		/// complete, when a worker is already running or when there are no instances. When the
		/// current list does not pass its c check, any running worker is cancelled instead.
		/// </summary>
		private void FetchSizeWithChildren()
		{
			if ( this.CurrentProfilerItems.c )
			{
				if ( !this.m_HaveRecursiveSizes && this.m_AssociatedSizeWorker == null && this.m_AllInstances != null )
				{
					this.m_SizeForAllInstances = true;
					this.m_LastCalculateRecursiveSizeUpdate = TickCount.Now;
					// The worker is given m_ReachableSizes. That is why every read of that
					// dictionary in this class takes a lock on it.
					this.m_AssociatedSizeWorker = base.h.CalculateSizeWithChildrenAsync( this.m_AllInstances, this.m_ReachableSizes, null, null );
					this.m_CurrentAsyncOps.fp(this.m_AssociatedSizeWorker);
					this.m_AssociatedSizeWorker.ProgressChanged += this.OnCalculateSizeProgressChanged;
					this.m_AssociatedSizeWorker.Completed += this.OnCalculateRecursiveSizeCompleted;
				}
			}
			else
			{
				CancelAsyncUpdate();
			}
			this.UpdateProgressOp();
		}
		
		/// <summary>
		/// Cancelling while holding the dictionary's lock serializes the cancel against the lookups
		/// here that lock the same object. Returns whether a worker was running.
		/// </summary>
		private bool CancelAsyncUpdate()
		{
			if (this.m_AssociatedSizeWorker != null)
			{
				lock ( this.m_ReachableSizes )
				{
					this.m_AssociatedSizeWorker.Cancel();
				}
				this.m_AssociatedSizeWorker = null;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Chooses the status text by priority: a reachable-size run wins over a held-instances
		/// run. When neither is running, the text is left unchanged.
		/// </summary>
		private void UpdateProgressOp()
		{
			if (this.m_AssociatedSizeWorker != null)
			{
				if (!m_SizeForAllInstances)
					this.m_Items.m = "Investigating reachable instances for included instances...";
				else
					this.m_Items.m = "Investigating reachable instances for all instances...";
			}
			else if (m_HeldInstancesAsync != null)
			{
				this.m_Items.m = "Investigating held instances...";
			}
		}
		
		/// <summary>
		/// Throttles progress handling. With the 100 ms interval, a progress event at 40 ms after
		/// the last refresh is ignored and one at 120 ms refreshes and restarts the timer. Events
		/// from a replaced worker, or events with no pending result, are dropped.
		/// </summary>
		private void OnCalculateSizeProgressChanged(object source, ProfilerProgressChangedEventArgs e)
		{
			if (this.m_AssociatedSizeWorker == source && this.m_AssociatedSizeWorker.HasPendingResult)
			{
				TickCount now = TickCount.Now;
				
				if ( now - this.m_LastCalculateRecursiveSizeUpdate >= MaxDetailUpdateInterval )
				{
					this.OnCalculateRecursiveSizeProgressChanged();
					
					this.m_LastCalculateRecursiveSizeUpdate = TickCount.Now;
				}
			}
		}
		
		private void OnCalculateRecursiveSizeCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
		{
			if (sender == this.m_AssociatedSizeWorker)
			{
				this.m_AssociatedSizeWorker = null;
				if (e.HasResult)
				{
					// A run that did not cover all instances is followed by a run over all of
					// them, unless the calculated set is the same collection object as all
					// instances. In that case the partial run is treated as complete.
					bool retryFetch = !this.m_SizeForAllInstances;
					
					this.m_ErrorCalculatedSizeSum = null;
					
					if ( retryFetch )
					{
						this.OnCalculateRecursiveSizeProgressChanged();
						if ( this.m_CalculatedSizeInstances != this.m_AllInstances )
						{
							this.m_SizeForAllInstances = true;
							this.m_LastCalculateRecursiveSizeUpdate = TickCount.Now;
							this.m_AssociatedSizeWorker = base.h.CalculateSizeWithChildrenAsync( this.m_AllInstances, this.m_ReachableSizes, null, null );
							this.m_CurrentAsyncOps.fp(this.m_AssociatedSizeWorker);
							this.m_AssociatedSizeWorker.ProgressChanged += this.OnCalculateSizeProgressChanged;
							this.m_AssociatedSizeWorker.Completed += this.OnCalculateRecursiveSizeCompleted;
						}
						else
						{
							this.UpdateInstancesRecursiveSize();
						}
					}
					else
					{
						this.UpdateInstancesRecursiveSize();
						this.RefreshSelection(true);
					}
				}
				else if ( e.Error != null )
				{
					// Running out of memory gets its own message. Any other error gets a generic
					// one, and both are shown through the total sizes.
					if (e.Error is OutOfMemoryException)
					{
						this.m_ErrorCalculatedSizeSum = "ERROR! Not enough memory to calculate \"Size (with children)\"";
					}
					else
					{
						this.m_ErrorCalculatedSizeSum = "ERROR! Failed to calculate \"Size (with children)\"";
					}
					
					this.UpdateTotalSizes();
				}
				this.UpdateProgressOp();
			}
		}
		
		/// <summary>
		/// Marks the sizes complete even when some are missing. For example, 998 sizes for 1000
		/// instances still sets the flag but records an error, unless an earlier error message is
		/// already showing.
		/// </summary>
		private void UpdateInstancesRecursiveSize()
		{
			this.m_HaveRecursiveSizes = true;
			if ( this.m_ReachableSizes.Count < this.m_AllInstances.Count && this.m_ErrorCalculatedSizeSum == null )
			{
				this.m_ErrorCalculatedSizeSum = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
				this.UpdateTotalSizes();
			}
		}
		
		/// <summary>
		/// Sets the changed flag that UpdateGroupSizes reads. When the current list passes its r
		/// check, the whole selection is refreshed. Otherwise only entries whose size differs are
		/// patched, and a list is notified only if one of its entries changed.
		/// </summary>
		private void OnCalculateRecursiveSizeProgressChanged()
		{
			if (this.m_ReachableSizes != null)
			{
				this.m_ReachableSizesChanged = true;
				if ( this.CurrentProfilerItems.r )
				{
					this.RefreshSelection( true );
				}
				else
				{
					foreach ( InstanceGroup<InstanceEntry> instances in this.CreateLoadedItemsLists() )
					{
						bool updated = false;
						foreach ( InstanceEntry instance in instances )
						{
							ExtendedSize instancesSize;
							lock ( this.m_ReachableSizes )
							{
								if ( this.m_ReachableSizes.TryGetValue( instance.InstanceId, out instancesSize ) )
								{
									if ( !instance.ReachableInstances.HasValue
									    || instance.ReachableInstances.Value != instancesSize )
									{
										instance.ReachableInstances = instancesSize;
										updated = true;
									}
								}
							}
						}
						if ( updated )
							instances.Cp();
					}
				}
				
				if ( this.IsGroupedByType )
					this.UpdateGroupSizes();
			}
		}
		
		/// <summary>
		/// Mirrors FetchSizeWithChildren for held sizes. It also needs comparison info, and sets
		/// m_HeldInstancesInitialized only when a run succeeds.
		/// </summary>
		private void FetchHeldInstances()
		{
			if ( this.CurrentProfilerItems.v )
			{
				if ( !this.m_HeldInstancesInitialized && this.m_HeldInstancesAsync == null && this.m_AllInstances != null && this.m_ComparedInfo != null )
				{
					this.m_HeldInstancesAsyncStart = TickCount.Now;
					this.m_HeldInstancesAsync = base.h.CalculateHeldBytesAsync( this.m_AllInstances, null, null );
					this.m_CurrentAsyncOps.fp(this.m_HeldInstancesAsync);
					this.m_HeldInstancesAsync.ProgressChanged += this.OnFetchHeldBytesProgressChanged;
					this.m_HeldInstancesAsync.Completed += this.OnHeldBytesFetched;
				}
			}
			else
			{
				CancelAsyncHeldBytesCalculation();
			}
			this.UpdateProgressOp();
		}
		
		/// <summary>
		/// Writes to the shared held-instances store are suspended around the cancel. The finally
		/// block resumes them even if the cancel throws.
		/// </summary>
		private bool CancelAsyncHeldBytesCalculation()
		{
			if (this.m_HeldInstancesAsync != null)
			{
				base.h.HeldInstances.SuspendWrite();
				try
				{
					this.m_HeldInstancesAsync.Cancel();
				}
				finally
				{
					base.h.HeldInstances.ResumeWrite();
				}
				this.m_HeldInstancesAsync = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the current worker is handled; it is cleared whatever the outcome, and the sizes are
		/// marked as initialized only on success.
		/// </summary>
		private void OnHeldBytesFetched(object source, OperationCompletedEventArgs e)
		{
			if (source == this.m_HeldInstancesAsync)
			{
				this.m_HeldInstancesAsync = null;
				if (e.HasResult)
				{
					this.m_HeldInstancesInitialized = true;
					this.RefreshHeldSizes();
				}
				this.UpdateProgressOp();
			}
		}

		/// <summary>
		/// Uses the same 100 ms throttle as reachable sizes, but measured from the run's start or
		/// from the last refresh.
		/// </summary>
		private void OnFetchHeldBytesProgressChanged(object source, ProfilerProgressChangedEventArgs e)
		{
			if (source == this.m_HeldInstancesAsync && this.m_HeldInstancesAsync.HasPendingResult)
			{
				TickCount now = TickCount.Now;
				
				if ( now - this.m_HeldInstancesAsyncStart >= MaxDetailUpdateInterval )
				{
					this.RefreshHeldSizes();
					this.m_HeldInstancesAsyncStart = TickCount.Now;
				}
			}
		}

		/// <summary>
		/// Patches held sizes into loaded entries under a lock on the shared store, with the same
		/// patch-or-refresh rule as reachable sizes. A null store skips everything, including the
		/// group update.
		/// </summary>
		private void RefreshHeldSizes()
		{
			CachedCountDictionary dict = base.h.HeldInstances;
			if (dict != null)
			{
				this.m_HeldSizesChanged = true;

				if ( this.CurrentProfilerItems.w )
				{
					this.RefreshSelection( true );
				}
				else
				{
					foreach ( InstanceGroup<InstanceEntry> instances in this.CreateLoadedItemsLists() )
					{
						bool updated = false;
						foreach ( InstanceEntry instance in instances )
						{
							ExtendedSize instancesSize;
							lock ( dict )
							{
								if ( dict.TryGetValue( instance.InstanceId, out instancesSize ) )
								{
									if ( !instance.HeldInstances.HasValue
									    || instance.HeldInstances.Value != instancesSize )
									{
										instance.HeldInstances = instancesSize;
										updated = true;
									}
								}
							}
						}
						if ( updated )
							instances.Cp();
					}
				}

				if ( this.IsGroupedByType )
					this.UpdateGroupSizes();
			}
		}
		
		/// <summary>
		/// Recomputes only groups that are still missing a maximum for a size that has changed
		/// since the last successful update. A new update cancels any operation already in
		/// progress. The changed flags are cleared only when an operation returns a result.
		/// </summary>
		private void UpdateGroupSizes()
		{
			bool checkReachable = this.m_GroupedItems.c && this.m_ReachableSizesChanged;
			bool checkHeld = this.m_GroupedItems.v && this.m_HeldSizesChanged;
			
			List<GroupedInstancesItem> availableInstances = new List<GroupedInstancesItem>();
			foreach ( GroupedInstancesItem item in this.m_GroupedItems.E )
			{
				if ( (checkHeld && !item.MaxHeldBytesCount.HasValue ) ||
				    (checkReachable && !item.MaxReachableInstancesCount.HasValue) )
				{
					availableInstances.Add( item );
				}
			}
			
			if ( availableInstances.Count > 0 )
			{
				if ( this.m_GroupUpdateOp != null )
					this.m_GroupUpdateOp.Cancel();
				
				this.m_GroupUpdateOp = base.h.ExecuteAsync<List<GroupUpdateResult>>(
					new OperationInfo( "Updating grouped items" ),
					delegate( AsyncWorkerBase worker )
					{
						List<GroupUpdateResult> results = new List<GroupUpdateResult>();
						foreach ( GroupedInstancesItem item in availableInstances )
						{
							GroupUpdateResult result = this.ComputeGroupSizes( item, worker );
							if ( result != null )
								results.Add( result );
						}
						return results;
					},
					delegate( AsyncOp<List<GroupUpdateResult>> op )
					{
						if ( op.HasResult )
						{
							this.m_GroupUpdateOp = null;
							bool updated = false;
							foreach ( GroupUpdateResult update in op.Result )
							{
								GroupedInstancesItem item = update.Group;
								if ( update.HeldSize.HasValue && item.AssignHeld( update.HeldSize.Value ) )
									updated = true;
								if ( update.ReachableSize.HasValue && item.AssignReachable( update.ReachableSize.Value ) )
									updated = true;
							}
							
							this.m_HeldSizesChanged = false;
							this.m_ReachableSizesChanged = false;
							
							// Groups are notified once, and only when AssignHeld or
							// AssignReachable reported a change.
							if ( updated )
								this.m_GroupedItems.E.Cp();
						}
					} );
			}
		}
		
		/// <summary>
		/// Computes per-group maxima, not sums, and the instance count and byte count are maximized
		/// separately. For example, held sizes (3, 100) and (5, 40) give (5, 100). A single missing
		/// id makes that size incomplete. The scan stops once both sizes are incomplete, and null
		/// is returned when neither size is complete.
		/// </summary>
		private GroupUpdateResult ComputeGroupSizes( GroupedInstancesItem group, AsyncWorkerBase worker )
		{
			int maxHeldInstancesCount = 0;
			long maxHeldSize = 0;
			bool gotAllHeld = true;
			int maxReachableInstancesCount = 0;
			long maxReachableSize = 0;
			bool gotAllReachable = true;
			
			CachedCountDictionary heldInstances = base.h.HeldInstances;
			
			foreach ( TypeInstanceId instanceId in group.InstanceIds )
			{
				// Checks for cancellation at every instance, so a replaced group update stops
				// early instead of scanning large groups to the end.
				worker.CheckCancelled();
				
				if ( gotAllHeld )
				{
					lock ( heldInstances )
					{
						ExtendedSize heldSize;
						if ( heldInstances.TryGetValue( instanceId, out heldSize ) )
						{
							maxHeldInstancesCount = Math.Max( heldSize.InstancesCount, maxHeldInstancesCount );
							maxHeldSize = Math.Max( heldSize.BytesCount, maxHeldSize );
						}
						else
						{
							gotAllHeld = false;
						}
					}
				}
				
				if ( gotAllReachable )
				{
					lock ( this.m_ReachableSizes )
					{
						ExtendedSize reachableSize;
						if ( this.m_ReachableSizes.TryGetValue( instanceId, out reachableSize ) )
						{
							maxReachableInstancesCount = Math.Max( reachableSize.InstancesCount, maxReachableInstancesCount );
							maxReachableSize = Math.Max( reachableSize.BytesCount, maxReachableSize );
						}
						else
						{
							gotAllReachable = false;
						}
					}
				}
				
				if ( !gotAllHeld && !gotAllReachable )
					break;
			}
			
			if ( gotAllHeld || gotAllReachable )
			{
				GroupUpdateResult result = new GroupUpdateResult();
				result.Group = group;
				if ( gotAllHeld )
					result.HeldSize = new ExtendedSize( maxHeldInstancesCount, maxHeldSize );
				if ( gotAllReachable )
					result.ReachableSize = new ExtendedSize( maxReachableInstancesCount, maxReachableSize );
				return result;
			}
			return null;
		}

		/// <summary>
		/// Applies type-level issues to every group; a group whose type has no entry, or when no
		/// issues are loaded, gets null. Grouped mode only.
		/// </summary>
		private void RefreshRowsIssues()
		{
			if ( this.IsGroupedByType )
			{
				using ( UpdateHandle handle = this.m_UpdateManager.BeginUpdate() )
				{
					foreach ( GroupedInstancesItem item in this.m_GroupedItems.E )
					{
						FoundAnalysisIssue[] typeIssues = null;
						if (this.m_TypeIssues != null)
							this.m_TypeIssues.TryGetValue(item.Type, out typeIssues);
						item.AssignAnalysisIssues( typeIssues );
					}
					this.m_GroupedItems.E.Cp();
				}
			}
		}
		
		/// <summary>
		/// Entries with no recorded issue are reset to null, so issues left over from an earlier
		/// analysis do not stay on them. Every loaded list is notified.
		/// </summary>
		private void RefreshRowIssues()
		{
			using ( UpdateHandle handle = this.m_UpdateManager.BeginUpdate() )
			{
				AnalysisInfoLevel issue;
				
				foreach ( InstanceGroup<InstanceEntry> instances in this.CreateLoadedItemsLists() )
				{
					foreach ( InstanceEntry instance in instances )
					{
						if ( this.m_InstanceIssues.TryGetValue( instance.InstanceId, out issue ) )
						{
							instance.SetAnalysisIssue( issue );
						}
						else
						{
							instance.SetAnalysisIssue( null );
						}
					}
					instances.Cp();
				}
			}
		}
		
		/// <summary>
		/// Changes raised inside a BeginUpdate batch are ignored, because the batch already
		/// refreshes the selection itself.
		/// </summary>
		private void OnItemsChanged( object sender, EventArgs e )
		{
			if ( !this.m_UpdateManager.IsUpdating )
			{
				this.RefreshSelection( true );
			}
		}
		
		private void OnSelectionChanged( object sender, EventArgs e )
		{
			if ( this.Changed != null )
			{
				this.Changed( this, EventArgs.Empty );
			}
		}
		
		/// <summary>
		/// Content requests start both size calculations. Each one starts or cancels based on what
		/// the current list shows.
		/// </summary>
		private void OnContentRequested( object sender, EventArgs e )
		{
			this.FetchHeldInstances();
			this.FetchSizeWithChildren();
		}
		
		/// <summary>
		/// Results are ignored unless this is still the current group fetch. On success, the sizes
		/// are started before the summary and issues are built from the new groups.
		/// </summary>
		private void OnInstanceGroupsFetched( AsyncOp<GroupedInstancesItem[]> op )
		{
			if ( this.m_FetchInstanceGroupsOp == op )
			{
				this.m_FetchInstanceGroupsOp = null;
				if ( op.HasResult )
				{
					this.m_GroupedInstances = op.Result;
					this.FetchSizeWithChildren();
					this.FetchHeldInstances();
					this.UpdateGroupedSummary();
					this.RefreshRowsIssues();
				}
			}
		}
		
		public override heldOperation.IInstanceSelection GetViewState()
		{
			return base.GetViewState();
		}
		
		/// <summary>
		/// Cancels both size workers and unsubscribes every handler added to the lists and the
		/// configuration, so late callbacks cannot reach a disposed presenter.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			this.CancelAsyncHeldBytesCalculation();
			this.CancelAsyncUpdate();
			((InstanceListBase)this.m_Items).j -= this.OnItemsChanged;
			this.m_Items.g -= this.OnSelectionChanged;
			this.m_Items.Os -= this.OnContentRequested;
			this.m_GroupedItems.i -= this.OnGroupedItemsChanged;
			this.m_GroupedItems.g -= this.OnSelectionChanged;
			((heldOperation.IObservableSettings)this.m_Config).PropertyChanged -= this.OnPropertyChanged;
		}
		
		/// <summary>
		/// Carries one group's computed maxima back from the worker. A null size means that size
		/// was incomplete for the group and must not be assigned.
		/// </summary>
		private sealed class GroupUpdateResult
		{
			public GroupedInstancesItem Group;
			public ExtendedSize? HeldSize;
			public ExtendedSize? ReachableSize;
		}
		
		private sealed class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
		{
			/// <summary>
			/// Caches formatted value strings by instance id, so each value is formatted at most
			/// once.
			/// </summary>
			private readonly Dictionary<TypeInstanceId, string> valueStrings;
			private readonly ProfilerComparison comparison;
			private readonly IDictionary<TypeInstanceId, ExtendedSize> reachableSizes;
			private readonly CachedCountDictionary heldSizes;
			private readonly IDictionary<TypeInstanceId, AnalysisInfoLevel> issueLevels;
			private readonly NameProvider nameProvider;
			
			internal InstanceFieldsRetriever( ProfilerComparison comparison, NameProvider nameProvider, IDictionary<TypeInstanceId, ExtendedSize> reachableSizes, CachedCountDictionary heldSizes, IDictionary<TypeInstanceId, AnalysisInfoLevel> issueLevels, bool includeValues )
			{
				this.valueStrings = new Dictionary<TypeInstanceId, string>();
				this.comparison = comparison;
				this.reachableSizes = reachableSizes;
				this.heldSizes = heldSizes;
				this.issueLevels = issueLevels;
				this.nameProvider = nameProvider;
			}
			
			/// <summary>
			/// Reads under the same lock the size worker's dictionary is guarded by, and returns
			/// null until that instance's size has been calculated.
			/// </summary>
			public ExtendedSize? GetReachableInstances( TypeInstanceId instanceId )
			{
				lock ( this.reachableSizes )
				{
					ExtendedSize size;
					if ( this.reachableSizes.TryGetValue( instanceId, out size ) )
						return size;
					return null;
				}
			}
			
			/// <summary>
			/// Returns null both when no held store was given and when the instance has not been
			/// processed yet.
			/// </summary>
			public ExtendedSize? GetHeldInstances( TypeInstanceId instanceId )
			{
				ExtendedSize size;
				if ( this.heldSizes != null )
				{
					lock ( this.heldSizes )
					{
						if ( this.heldSizes.TryGetValue( instanceId, out size ) )
							return size;
					}
				}
				return null;
			}
			
			public AnalysisInfoLevel? GetAnalysisIssue( TypeInstanceId instanceId )
			{
				AnalysisInfoLevel level;
				if ( this.issueLevels != null && this.issueLevels.TryGetValue( instanceId, out level ) )
					return level;
				return null;
			}
			
			/// <summary>
			/// Checks the cache first. It then resolves the type through an accessor before loading
			/// the full instance, and returns null for reference types.
			/// </summary>
			public string GetValueString( TypeInstanceId instanceId )
			{
				string value;
				if ( this.valueStrings.TryGetValue( instanceId, out value ) )
					return value;
				
				TypeInstanceAccessor accessor = this.comparison.GetTypeInstanceAccessor( instanceId );
				ManagedType type = this.comparison.PrimarySession.GetManagedType( accessor.TypeId );
				if ( type.IsPrimitive || type.IsValueType )
				{
					TypeInstance instance = this.comparison.GetTypeInstance( instanceId );
					return this.FormatInstanceValue( instance );
				}
				return null;
			}
			
			/// <summary>
			/// Formats only primitive and value types. The cache is checked before Add, so the same
			/// id is never added twice through this path.
			/// </summary>
			internal string FormatInstanceValue( TypeInstance instance )
			{
				if ( instance != null )
				{
					string value;
					if ( this.valueStrings.TryGetValue( instance.InstanceId, out value ) )
						return value;
					
					ManagedType type = instance.ManagedType;
					if ( type.IsPrimitive || type.IsValueType )
					{
						string valueText, typeText;
						DisplayNames.l( this.comparison, this.nameProvider, instance, new ValueFormatOptions() { B = true }, out valueText, out typeText );
						this.valueStrings.Add( instance.InstanceId, valueText );
						return valueText;
					}
				}
				return null;
			}
		}
		
		private sealed class CallStackMatcher
		{
			private readonly ProfilerSession session;
			private readonly CallStack filteredStack;
			private readonly FunctionVisibilityLevel visibilityLevel;
			private readonly int maxFrames;
			
			/// <summary>
			/// maxFrames limits how many frames are compared, and visibilityLevel decides which
			/// functions take part in the comparison.
			/// </summary>
			internal CallStackMatcher( ProfilerSession session, CallStack filteredStack, int maxFrames, FunctionVisibilityLevel visibilityLevel )
			{
				this.session = session;
				this.filteredStack = filteredStack;
				this.visibilityLevel = visibilityLevel;
				this.maxFrames = maxFrames;
			}
			
			/// <summary>
			/// An instance without a call stack never matches, and neither does any instance when
			/// no stack to filter on was given.
			/// </summary>
			internal bool MatchesCallStack( TypeInstance ti )
			{
				CallStack stack = ti.CallStack;
				return stack != null && this.filteredStack != null && this.session.CallStacksEquals( this.filteredStack, stack, this.maxFrames, this.visibilityLevel );
			}
		}
		
		private sealed class TypeRootPathFilter
		{
			private readonly TypeRootPathInfo pathInfo;
			
			internal TypeRootPathFilter( TypeRootPathInfo pathInfo )
			{
				this.pathInfo = pathInfo;
			}
			
			/// <summary>
			/// A null path matches no instance.
			/// </summary>
			internal bool ContainsInstance( TypeInstance ti )
			{
				return this.pathInfo != null && this.pathInfo.Contains( ti.InstanceId );
			}
		}
		
		private sealed class InstanceIdFilter
		{
			private readonly ICollection<TypeInstanceId> instanceIds;
			
			internal InstanceIdFilter( ICollection<TypeInstanceId> instanceIds )
			{
				this.instanceIds = instanceIds;
			}
			
			/// <summary>
			/// A null id set matches nothing, so filtering with null empties the list rather than
			/// showing everything.
			/// </summary>
			internal bool IsInIdSet( TypeInstanceId id )
			{
				if ( this.instanceIds == null )
					return false;
				
				return this.instanceIds.Contains( id );
			}
		}
		
		private sealed partial class ShowDetailsUpdater
		{
			internal InstanceListBase view;
			internal TypeInstancesPresenter presenter;
			
			/// <summary>
			/// Enabled whenever any entries are selected. With no entries selected, only a grouped
			/// view with exactly one selected group enables it, and the text is relabelled "Show
			/// details" in that case. Otherwise the enabled state is left as it was.
			/// </summary>
			public void UpdateShowDetails( object sender, UpdateUICommandEventArgs e )
			{
				InstanceEntry[] items = this.view.w();
				if ( items.Length > 0 )
				{
					e.CommandUpdater.Enabled = true;
				}
				else
				{
					GroupedInstancesPresenter groupedViewer = this.view as GroupedInstancesPresenter;
					if ( groupedViewer != null )
					{
						GroupedInstancesItem[] groupItems = groupedViewer.I();
						if ( groupItems.Length == 1 )
						{
							e.CommandUpdater.Text = "Show details";
							e.CommandUpdater.Enabled = true;
						}
					}
				}
				e.Handled = true;
			}
		}
	}
}
