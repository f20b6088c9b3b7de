/*
 * Shows the instances of a compared type, or of a compared filter, from a memory comparison. The
 * instances appear either as one flat list or, in Live mode with grouping turned on, as groups by
 * managed type. ApplyComparison is the entry point: it cancels running work, resets every cache,
 * and then starts either the background grouping pass or the flat instance update, along with an
 * async load of analysis issues. Several background operations (reachable size, held instances,
 * grouping, issue retrieval) are each held in a field. Their completion handlers act only when the
 * finished operation is still the one stored in that field, so results from a superseded
 * comparison are ignored. The calculations write incompleteReachableInstances and the comparison's
 * HeldInstances while the UI reads them, so every read of either one takes a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;

namespace App.MemoryComparison
{
	/// <summary>
	/// This class presents the instances of the given type.
	/// </summary>
	internal sealed partial class TypeInstancesPresenter : PresenterBase, E.IPresenterState, E.IPresenterSource, IDisposable
	{
		#region Fields

		private static readonly Logger log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter" );

		/// <summary>
		/// Size with children per instance, filled by the reachable-size calculation and read under
		/// lock by GetGroupState and InstanceFieldsRetriever. OnReachableCalcFinished compares its
		/// count with the number of instance ids to detect instances that could not be computed.
		/// </summary>
		private Dictionary<TypeInstanceId, ExtendedSize> incompleteReachableInstances = new Dictionary<TypeInstanceId, ExtendedSize>();

		/// <summary>
		/// Error text for the "Size (with children)" calculation, or null when there is none.
		/// OnReachableCalcFinished writes its generic message only while this is null, so a more
		/// specific earlier error is kept.
		/// </summary>
		private string m_calcReachableStatus;

		/// <summary>
		/// Analysis issues per managed type. It stays null until LoadAnalysisIssues completes, and
		/// StartGrouping attaches an entry to a group only when the group's type has one.
		/// </summary>
		private Dictionary<ManagedType, FoundAnalysisIssue[]> m_typeAnalysisIssues;

		/// <summary>
		/// Minimum spacing between progress-driven refreshes. For example, progress events arriving
		/// every 30 ms cause a refresh on roughly every fourth event.
		/// </summary>
		private static readonly System.TimeSpan UPDATE_INTERVAL = System.TimeSpan.FromMilliseconds( 100 );

		#endregion Fields

		#region Events

		/// <summary>
		/// Re-raised with this presenter as sender whenever either child list reports a content
		/// change.
		/// </summary>
		public event EventHandler ContentChanged;
		/// <summary>
		/// Raised at the end of ApplyPendingUpdates, after new entries have been bound.
		/// </summary>
		public event EventHandler BindContextScopeChanged;

		#endregion Events

		#region Methods

		/// <summary>
		/// Registers three commands on the given list. The show-details handlers are local
		/// functions that capture view, so each list acts on its own selection rather than on the
		/// active presenter.
		/// </summary>
		private void InitUICommandBindings( InstanceListPresenter view )
		{
			view.UICommandBindings.Add( new UICommandBinding( DetailsCommands.ShowHeldInstances,
				this.ShowHeldInstances_ProcessUICommand, this.ShowHeldInstances_UpdateUICommand ) );
			view.UICommandBindings.Add( new UICommandBinding( DetailsCommands.ShowInstanceType,
				this.ShowInstanceType_ProcessUICommand, this.ShowInstanceType_UpdateUICommand ) );
			view.UICommandBindings.Add( new UICommandBinding( DetailsCommands.ShowInstanceDetails,
				ExecuteShowInstances, UpdateShowInstances ) );

			// Selected instance rows take priority. Only when no rows are selected and exactly one
			// group is selected does it open a filter that combines the group's type with the
			// compared type's own filter definition.
			void ExecuteShowInstances( object sender, ProcessUICommandEventArgs e )
			{
				InstanceEntry[] instances = view.GetSelectedItems();
				if ( instances.Length > 0 )
					this.ShowInstancesDetails( view, instances );
				else
				{
					GroupedListPresenter groupedView = view as GroupedListPresenter;
					if ( groupedView != null )
					{
						GroupedInstancesItem[] groups = groupedView.GetSelectedGroups();
						if ( groups.Length == 1 )
						{
							var group = groups[ 0 ];
							var filter = new SingleTypeInstancesFilterDefinition( new PersistableType( this.m_comparison, group.Type ) );

							TypeInstancesFilterDefinition comparedFilter = TypeInstancesFilterDefinition.Combine( filter, this.m_comparedType.Filter.Definition );

							this.m_uiManager.ShowMemoryDataFilter( comparedFilter, true, true );
						}
					}
				}

				// The command is marked handled even when nothing was shown, for example when two
				// groups are selected.
				e.Handled = true;
			}

			// Mirrors ExecuteShowInstances: the command is enabled for any instance selection, and
			// for a single group selection, where the caption also changes. Otherwise Enabled is
			// left as the updater had it.
			void UpdateShowInstances( object sender, UpdateUICommandEventArgs e )
			{
				InstanceEntry[] instances = view.GetSelectedItems();

				if ( instances.Length > 0 )
					e.CommandUpdater.Enabled = true;
				else
				{
					GroupedListPresenter groupedView = view as GroupedListPresenter;
					if ( groupedView != null )
					{
						GroupedInstancesItem[] groups = groupedView.GetSelectedGroups();
						if ( groups.Length == 1 )
						{
							e.CommandUpdater.Text = "Show details";
							e.CommandUpdater.Enabled = true;
						}
					}
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// Entries whose id is Empty are dropped before anything else. With one selected instance,
		/// the details view can step through every valid instance in the list, starting at the
		/// selected one. With several, navigation is limited to the selection and starts at the
		/// list's current SelectedItem when that item is valid. For example, selecting 1 of 50 rows
		/// gives 50 navigable instances, while selecting 3 rows gives 3.
		/// </summary>
		private void ShowInstancesDetails( InstanceListPresenter view, InstanceEntry[] items )
		{
			List<TypeInstanceId> instanceIds = new List<TypeInstanceId>();
			foreach ( InstanceEntry item in items )
			{
				if ( item.InstanceId != TypeInstanceId.Empty )
					instanceIds.Add( item.InstanceId );
			}

			if ( instanceIds.Count > 0 )
			{
				TypeInstanceId initialInstance;
				TypeInstanceId[] allInstances;
				if ( instanceIds.Count == 1 )
				{
					List<TypeInstanceId> allIds = new List<TypeInstanceId>();
					foreach ( InstanceEntry item in view.GetItems() )
					{
						if ( item.InstanceId != TypeInstanceId.Empty )
							allIds.Add( item.InstanceId );
					}

					initialInstance = instanceIds[ 0 ];
					allInstances = allIds.ToArray();
				}
				else
				{
					allInstances = instanceIds.ToArray();

					InstanceEntry selectedItem = view.SelectedItem;
					if ( selectedItem != null && selectedItem.InstanceId != TypeInstanceId.Empty )
						initialInstance = selectedItem.InstanceId;
					else
						initialInstance = allInstances[ 0 ];
				}

				this.m_uiManager.ShowInstanceDetails( initialInstance, new E.TypeInstanceIdCollection( allInstances ), true, true );
			}
		}

		/// <summary>
		/// Any settings property change re-evaluates grouping. UpdateGroupingMode rebuilds data
		/// only when the grouped state actually differs.
		/// </summary>
		private void Settings_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			this.UpdateGroupingMode();
		}

		/// <summary>
		/// Group membership changed, so the instance entries are rebuilt.
		/// </summary>
		private void GroupedPresenter_GroupsChanged( object sender, EventArgs e )
		{
			this.UpdateInstances( false );
		}

		/// <summary>
		/// Enabled only when exactly one entry is selected, in either the grouped or the flat
		/// layout.
		/// </summary>
		private void UpdateSingleSelectionCommand( UpdateUICommandEventArgs e )
		{
			e.CommandUpdater.Enabled = this.GetSelectedEntries().Length == 1;
			e.Handled = true;
		}

		/// <summary>
		/// Adapts an instance predicate into an id predicate. Each id is resolved through the
		/// comparison, and ids that do not resolve never match. The comparison is copied into a
		/// local, so the closures keep the comparison that was current when the filter was set. The
		/// filter goes to the grouped list when grouped and to the flat list otherwise.
		/// </summary>
		public void FilterByPredicate( Predicate<TypeInstance> match )
		{
			ProfilerComparison comparison = this.m_comparison;

			bool MatchesPredicate( TypeInstanceId id )
			{
				TypeInstance instance = comparison.GetTypeInstance( id );
				return instance != null && match( instance );
			}

			bool MatchesPredicateById( TypeInstanceId id )
			{
				TypeInstance instance = comparison.GetTypeInstance( id );
				return instance != null && match( instance );
			}

			if ( this.IsGrouped )
			{
				( (InstanceListPresenter)this.m_groupedPresenter ).Search( MatchesPredicate );
				return;
			}

			this.m_instancesPresenter.Search( MatchesPredicateById );
		}

		/// <summary>
		/// Same routing as FilterByPredicate, but the predicate is applied to ids directly without
		/// resolving instances.
		/// </summary>
		public void SetInstanceFilter( Predicate<TypeInstanceId> predicate )
		{
			if ( this.IsGrouped )
			{
				( (InstanceListPresenter)this.m_groupedPresenter ).Search( predicate );
				return;
			}

			this.m_instancesPresenter.Search( predicate );
		}

		/// <summary>
		/// Reads the flat list's selection whether or not grouping is on, and returns Empty when
		/// nothing is selected.
		/// </summary>
		public TypeInstanceId PrimarySelectedInstanceId
		{
			get
			{
				InstanceEntry firstSelectedItem = ( (InstanceListPresenter)this.m_instancesPresenter ).SelectedItem;
				if ( firstSelectedItem != null )
					return firstSelectedItem.InstanceId;
				else
					return TypeInstanceId.Empty;
			}
		}

		/// <summary>
		/// Falls back to 2000 when no settings object is attached.
		/// </summary>
		private int MaxInstances
		{
			get
			{
				if ( this.m_settings == null )
					return 2000;
				else
					return this.m_settings.MaxInstances;
			}
		}

		/// <summary>
		/// Selected entries of whichever list is active for the current grouping state.
		/// </summary>
		internal InstanceEntry[] GetSelectedEntries()
		{
			if ( this.IsGrouped )
			{
				this.m_groupedPresenter.GetSelectedGroups();
				return this.m_groupedPresenter.GetSelectedItems();
			}
			else
				return ( (InstanceListPresenter)this.m_instancesPresenter ).GetSelectedItems();
		}

		/// <summary>
		/// With groups selected in grouped mode, returns the ids of all selected groups
		/// concatenated: groups of 3 and 5 instances give 8 ids. Otherwise it returns the id of
		/// each selected entry, in selection order.
		/// </summary>
		public TypeInstanceId[] GetAllInstanceIds()
		{
			if ( this.IsGrouped && this.m_groupedPresenter.HasGroupSelection )
			{
				var result = new List<TypeInstanceId>();
				GroupedInstancesItem[] groups = this.m_groupedPresenter.GetSelectedGroups();
				foreach ( GroupedInstancesItem item in groups )
				{
					result.AddRange( item.InstanceIds );
				}

				return result.ToArray();
			}

			InstanceEntry[] items = this.GetSelectedEntries();

			return System.Array.ConvertAll<InstanceEntry, TypeInstanceId>( items, ( item ) => item.InstanceId );
		}

		public override void OnReset()
		{
		}

		public override bool IsActive
		{
			get
			{
				return base.IsActive;
			}
		}

		/// <summary>
		/// Reads and writes the sort direction of the flat list only.
		/// </summary>
		public bool? IsDescending
		{
			get
			{
				return ( (InstanceListPresenter)this.m_instancesPresenter ).IsDescending;
			}
			set
			{
				this.m_instancesPresenter.IsDescending = value;
			}
		}

		/// <summary>
		/// Instances without a call stack never match. Matching is delegated to the session with
		/// the given visibility levels.
		/// </summary>
		public void FilterByCallStack( FunctionBase[] functions, bool includeCallers,
			IncludeAllocations include, FunctionVisibilityLevel minVisibility, FunctionVisibilityLevel minCallerVisibility )
		{
			bool MatchesFunctionStack( TypeInstance instance )
			{
				CallStack stack = instance.CallStack;
				return stack != null && base.Session.MatchStackFunctions( functions,
					includeCallers, stack, include, minVisibility, minCallerVisibility );
			}

			this.FilterByPredicate( MatchesFunctionStack );
		}

		/// <summary>
		/// A null root path makes every instance fail the filter.
		/// </summary>
		public void FilterByRootPath( TypeRootPathInfo rootPath )
		{
			RootPathFilter filter = new RootPathFilter( rootPath );
			this.FilterByPredicate( filter.ContainsInstance );
		}

		/// <summary>
		/// The id filter is applied first. In grouped mode, the groups are also narrowed to the
		/// managed types of the ids that resolve. With null ids, the id filter matches nothing and
		/// the type set stays empty, so the group predicate returns false for every type.
		/// </summary>
		public void FilterByInstanceIds( ICollection<TypeInstanceId> ids )
		{
			InstanceIdFilter filter = new InstanceIdFilter( ids );
			this.SetInstanceFilter( filter.ContainsId );

			if ( this.IsGrouped )
			{
				ProfilerComparison comparison = this.m_comparison;
				var types = new q.ManagedTypeSet<ManagedType>();
				if ( ids != null )
				{
					foreach ( TypeInstanceId id in ids )
					{
						TypeInstance instance = comparison.GetTypeInstance( id );
						if ( instance != null )
							types.Add( instance.ManagedType );
					}
				}

				bool ContainsManagedType( ManagedType type ) => types.Contains( type );

				this.m_groupedPresenter.FilterGroups( ContainsManagedType );
			}
		}

		/// <summary>
		/// Toggles which list is visible. If the computed grouping differs from m_isGrouped, which
		/// was recorded by the last ApplyComparison, the comparison is reapplied with the stored
		/// arguments so the data is rebuilt in the new layout.
		/// </summary>
		private void UpdateGroupingMode()
		{
			bool grouped = this.IsGrouped;

			( (InstanceListPresenter)this.m_groupedPresenter ).Visible = grouped;
			( (InstanceListPresenter)this.m_instancesPresenter ).Visible = !grouped;

			if ( this.m_isGrouped != grouped )
				this.ApplyComparison( this.m_comparedType, this.m_instanceIds, this.m_comparisonMode );
		}

		/// <summary>
		/// Grouping is possible only in Live mode. In other modes the GroupByType setting is
		/// ignored.
		/// </summary>
		private bool IsGrouped
		{
			get
			{
				return ( this.m_settings.GroupByType && this.m_comparisonMode == ComparisonMode.Live );
			}
		}

		/// <summary>
		/// The order of steps matters. All calculations are cancelled before the fields they write
		/// are reset. The mode and m_isGrouped are recorded before UpdateGroupingMode, so that call
		/// sees no change and does not re-enter this method. Both lists are then bound to empty
		/// data before the grouping pass or flat update starts and issue loading begins.
		/// </summary>
		internal void ApplyComparison( ComparedTypeInfo comparedType, ReadOnlyCollection<TypeInstanceId> instanceIds, ComparisonMode mode )
		{
			this.CancelCalculations( true );

			this.m_comparedType = comparedType;
			// A single type is tracked only when exactly one type is compared. Null or multi-type
			// comparisons leave it null.
			if ( comparedType != null && comparedType.Types.Count == 1 )
				this.m_singleType = comparedType.Types[ 0 ];
			else
				this.m_singleType = null;

			this.m_instanceIds = instanceIds;
			this.m_groupedItems = null;
			this.m_reachableInstanceIds = null;
			this.m_retrievedInstances = RetrievedInstances.None;
			this.m_instanceIssueLevels = null;
			this.m_typeAnalysisIssues = null;
			// A new dictionary is allocated rather than cleared, so any object that captured the
			// previous one no longer shares storage with the new comparison.
			this.incompleteReachableInstances = new Dictionary<TypeInstanceId, ExtendedSize>();
			this.m_calcReachableStatus = null;
			this.m_reachableCalcCompleted = false;
			this.m_heldInstancesCalcCompleted = false;
			this.m_comparisonMode = mode;
			this.m_isGrouped = this.IsGrouped;
			this.UpdateGroupingMode();

			var groupedFlags = new InstancesSummaryFlags();
			this.InitGroupedFlags( groupedFlags );
			// Binding null with fresh flags clears rows left over from the previous comparison.
			this.m_groupedPresenter.BindGroups( null, groupedFlags );

			var ungroupedFlags = new InstancesSummaryFlags();
			this.InitUngroupedFlags( ungroupedFlags );
			this.m_instancesPresenter.Bind( null, ungroupedFlags );

			this.m_instancesPresenter.ComparisonMode = this.m_comparisonMode;

			if ( this.m_isGrouped )
				this.StartGrouping();
			else
				this.UpdateInstances( false );

			this.LoadAnalysisIssues();

			this.UpdateStatusText();
		}

		/// <summary>
		/// Cancels any previous issue load and snapshots the current fields into locals. The
		/// background worker fills only the parts that are still null, and the completion handler
		/// publishes them. Nothing is started when the analyzer, compared type or instance ids are
		/// missing, or when both issue maps are already loaded.
		/// </summary>
		private void LoadAnalysisIssues()
		{
			if ( this.m_issueUpdater != null )
			{
				this.m_issueUpdater.Cancel();
				this.m_issueUpdater = null;
			}

			var analyzer = this.m_uiManager.IssueAnalyzer;
			Dictionary<ManagedType, FoundAnalysisIssue[]> typeIssues = this.m_typeAnalysisIssues;
			IDictionary<TypeInstanceId, AnalysisInfoLevel> issueLevels = this.m_instanceIssueLevels;

			ComparedSingleTypeInfo comparedSingleType = this.m_comparedType as ComparedSingleTypeInfo;
			ManagedType selectedType = null;
			if ( comparedSingleType != null )
				selectedType = comparedSingleType.TypeInfo;
			ComparedTypeInfo comparedType = this.m_comparedType;

			// Runs through ExecuteAsync and writes only the captured locals, not fields. A single
			// compared type is queried per type, and anything else is queried through the compared
			// filter.
			void CheckAnalysisLevels( AsyncWorkerBase arg )
			{
				arg.CheckCancelled();

				if ( selectedType != null )
				{
					if ( issueLevels == null )
						issueLevels = analyzer.GetTypeInstanceIssueLevels( selectedType );

					if ( typeIssues == null )
					{
						typeIssues = new Dictionary<ManagedType, FoundAnalysisIssue[]>();
						typeIssues.Add( selectedType, analyzer.GetTypeIssues( selectedType ) );
					}
				}
				else
				{
					if ( issueLevels == null )
						issueLevels = analyzer.GetFilterInstanceIssueLevels( comparedType.Filter );
					if ( typeIssues == null )
						typeIssues = analyzer.GetFilterTypeIssues( comparedType.Filter );
				}
			}

			// Results are published only if this operation is still the current one, so a load
			// superseded by ApplyComparison or OnClearing has no effect.
			void OnAnalysisComplete( AsyncOp op )
			{
				if ( this.m_issueUpdater == op )
				{
					this.m_issueUpdater = null;
					if ( op.HasResult )
					{
						this.m_instanceIssueLevels = issueLevels;
						this.m_typeAnalysisIssues = typeIssues;
						this.UpdateIssueColumns();

						// Entries are rebuilt inside one view update batch, and only when at least
						// one instance has an issue level.
						if ( this.m_instanceIssueLevels.Count > 0 )
						{
							using ( UpdateHandle updater = this.m_view.BeginUpdate() )
							{
								this.UpdateInstances( true );
							}
						}
					}
				}
			}

			if ( analyzer != null && comparedType != null && this.m_instanceIds != null )
			{
				if ( issueLevels == null || typeIssues == null )
				{
					this.m_issueUpdater = this.m_comparison.ExecuteAsync(
						new OperationInfo( "Retrieving analysis issues" ),
						new AsyncWorkerMethodInvoker( CheckAnalysisLevels ),
						OnAnalysisComplete );
					this.m_pendingOperation.Operation = this.m_issueUpdater;
				}
			}
		}

		/// <summary>
		/// With true, every background operation is cancelled, including the reachable, held,
		/// grouping and issue work. With false, only the instance and group updaters are stopped.
		/// </summary>
		private void CancelCalculations( bool resetCalcReachableStatus )
		{
			if ( resetCalcReachableStatus )
			{
				this.CancelReachableCalc();
				this.CancelHeldInstancesCalc();
			}

			if ( this.m_instancesUpdater != null )
			{
				this.m_instancesUpdater.Cancel();
				this.m_instancesUpdater = null;
			}

			if ( this.m_groupsUpdater != null )
			{
				this.m_groupsUpdater.Cancel();
				this.m_groupsUpdater = null;
			}

			if ( resetCalcReachableStatus )
			{
				if ( this.m_groupedInstancesCalc != null )
				{
					this.m_groupedInstancesCalc.Cancel();
					this.m_groupedInstancesCalc = null;
				}

				if ( this.m_issueUpdater != null )
				{
					this.m_issueUpdater.Cancel();
					this.m_issueUpdater = null;
				}
			}
		}

		/// <summary>
		/// Buckets every instance id by managed type in the background, creating one group per type
		/// and recording the held and reachable sizes known so far. Nothing starts when there are
		/// no instance ids.
		/// </summary>
		private void StartGrouping()
		{
			if ( this.m_instanceIds != null )
			{
				ProfilerComparison comp = this.m_comparison;
				var session = base.Session;

				// The retriever is built before the worker runs, so it captures the current
				// reachable dictionary and issue levels by reference.
				var retriever = new InstanceFieldsRetriever( comp, base.NameProvider, this.incompleteReachableInstances, comp.HeldInstances, this.m_instanceIssueLevels, false );

				GroupedInstancesItem[] GroupInstances( AsyncWorkerBase arg )
				{
					var dict = new Dictionary<ManagedType, GroupedInstancesItem>();
					var tracker = arg.ProgressTracker;
					tracker.StartWork( "Grouping instances", ProgressType.TotalBased, false );
					// The progress total is the instance count, and each id adds one step.
					tracker.ExpectedTotalProgress = this.m_instanceIds.Count;

					// The read lock covers the type flags and the whole loop. The finally block
					// releases it even if the loop exits by exception, for example on
					// cancellation.
					comp.EnterRead();

					var flags = comp.GetFullComparedTypeFlags( true, true );
					try
					{
						foreach ( TypeInstanceId id in this.m_instanceIds )
						{
							arg.CheckCancelled();

							TypeInstanceAccessor accessor = comp.GetTypeInstanceAccessor( id );
							RuntimeTypeId runtime = accessor.TypeId;
							ManagedType managedType = session.GetManagedType( runtime );
							GroupedInstancesItem group;

							// The first instance of a type creates its group and, when available,
							// attaches that type's analysis issues.
							if ( !dict.TryGetValue( managedType, out group ) )
							{
								group = new GroupedInstancesItem( managedType, flags, base.NameProvider );
								dict.Add( managedType, group );
								if ( this.m_typeAnalysisIssues != null && this.m_typeAnalysisIssues.TryGetValue( managedType, out var issues ) )
								{
									group.AssignAnalysisIssues( issues );
								}
							}

							group.AddInstance( id, ref accessor, retriever.GetHeldInstances( id ), retriever.GetReachableInstances( id ), managedType.IsArray );
							tracker.IncreaseProgress();
						}
					}
					finally
					{
						comp.LeaveRead();
					}

					// Groups come out in dictionary enumeration order. No sorting happens here.
					return q.CollectionUtilities.ToArray<GroupedInstancesItem>( dict.Values );
				}

				// The result is delivered to GroupingCalc_Completed, and m_pendingOperation tracks
				// it while it runs.
				this.m_groupedInstancesCalc = comp.ExecuteAsync<GroupedInstancesItem[]>(
					new OperationInfo( "Grouping instances" ),
					new AsyncWorkerMethodInvoker<GroupedInstancesItem[]>( GroupInstances ),
					this.GroupingCalc_Completed );
				this.m_pendingOperation.Operation = this.m_groupedInstancesCalc;
			}
		}

		/// <summary>
		/// In grouped mode there is one model per group. In flat mode there is a single model with
		/// a null group that covers all instance ids.
		/// </summary>
		private InstanceGroupModel[] GetGroupModels()
		{
			if ( this.IsGrouped )
			{
				GroupedInstancesItem[] groups = this.m_groupedPresenter.GetGroups();
				return Array.ConvertAll( groups, ( group ) => new InstanceGroupModel( group, group.InstanceIds, group.RetrievedInstances ) );
			}
			else
				return new[] { new InstanceGroupModel( null, this.m_instanceIds, this.m_retrievedInstances ) };
		}

		/// <summary>
		/// Entry collections parallel to GetGroupModels: one per group, or the flat list's single
		/// collection.
		/// </summary>
		private InstanceEntryCollection<InstanceEntry>[] GetEntryCollections()
		{
			if ( this.IsGrouped )
			{
				GroupedInstancesItem[] groups = this.m_groupedPresenter.GetGroups();
				return Array.ConvertAll( groups, ( group ) => group.Instances );
			}
			else
				return new InstanceEntryCollection<InstanceEntry>[] { this.m_instancesPresenter.Entries };
		}

		private InstanceListPresenter ActivePresenter
		{
			get
			{
				if ( !this.IsGrouped )
					return this.m_instancesPresenter;
				else
					return this.m_groupedPresenter;
			}
		}

		/// <summary>
		/// Builds summary flags across all groups. HasAllArrayUsage starts true only when there are
		/// groups and is cleared by any group without an array count. HasAnyArrayUsage is set by
		/// any group that has one, and HasMemLeak by any positive leak count. For example, array
		/// counts {3, null} give Any = true and All = false. For an empty list, HasAllArrayUsage is
		/// not set here at all.
		/// </summary>
		private void BindGroupedItems()
		{
			InstancesSummaryFlags summaryFlags;

			using ( UpdateHandle updater = this.m_view.BeginUpdate() )
			{
				summaryFlags = new InstancesSummaryFlags();

				this.InitGroupedFlags( summaryFlags );
				if ( this.m_groupedItems.Length > 0 )
					summaryFlags.HasAllArrayUsage = true;

				foreach ( GroupedInstancesItem item in this.m_groupedItems )
				{
					int? arrayComponentsCount = item.ArrayComponentsCount;
					if ( arrayComponentsCount != null )
						summaryFlags.HasAnyArrayUsage = true;
					else
						summaryFlags.HasAllArrayUsage = false;

					int? memLeakCount = item.MemoryLeakInstancesCount;
					if ( memLeakCount.GetValueOrDefault() > 0 )
						if ( memLeakCount != null )
							summaryFlags.HasMemLeak = true;
				}

				this.m_groupedPresenter.BindGroups( this.m_groupedItems, summaryFlags );
				this.UpdateInstances( false );
			}
		}

		/// <summary>
		/// In grouped mode, each pending update carries its group as the source item and replaces
		/// that group's entries. In flat mode only the first update is used, and it also stores the
		/// reachable ids, retrieval state and update reason. Both paths refresh the status text and
		/// raise BindContextScopeChanged.
		/// </summary>
		private void ApplyPendingUpdates( IList<PendingInstanceUpdate> items )
		{
			if ( this.IsGrouped )
			{
				this.m_groupedPresenter.IssueAnalyzer = this.m_uiManager.IssueAnalyzer;
				foreach ( PendingInstanceUpdate updateData in items )
				{
					GroupedInstancesItem group = (GroupedInstancesItem)updateData.Source.Item;
					List<InstanceEntry> entries = this.CreateUpdateEntries( updateData );
					this.m_groupedPresenter.SetGroupEntries( group, entries, updateData.SummaryFlags );
				}

				this.RefreshGroups();
			}
			else
			{
				PendingInstanceUpdate updateData = items[ 0 ];
				( (InstanceListPresenter)this.m_instancesPresenter ).IssueAnalyzer = this.m_uiManager.IssueAnalyzer;
				this.m_reachableInstanceIds = updateData.ReachableInstanceIds;
				this.m_retrievedInstances = updateData.Retrieved;
				this.m_updateReason = updateData.UpdateReason;
				List<InstanceEntry> entries = this.CreateUpdateEntries( updateData );

				using ( UpdateHandle updater = this.m_view.BeginUpdate() )
				{
					this.m_instancesPresenter.Bind( entries, updateData.SummaryFlags );
				}
			}

			this.UpdateStatusText();

			var handler = BindContextScopeChanged;
			handler?.Invoke( this, EventArgs.Empty );
		}

		/// <summary>
		/// Adds one entry per id when a compared type is present, then at most one placeholder row:
		/// InstanceEntry(false) for TooManyInstances, or InstanceEntry(true) for NotSelected. For
		/// example, 3 ids with TooManyInstances give 4 entries. A null compared type yields only
		/// the placeholder, if any.
		/// </summary>
		private static List<InstanceEntry> CreateEntries( IList<TypeInstanceId> ids,
			RetrievedInstances retrieved,
			ComparedTypeInfo comparedType,
			ReferencesOption options,
			InstanceFieldsRetriever propertyRetriever,
			ProfilerComparison comparison,
			AnalysisResult analysisResult,
			NameProvider nameProvider )
		{
			var itemData = new List<InstanceEntry>();

			if ( comparedType != null )
			{
				for ( int i = 0; i < ids.Count; i++ )
				{
					TypeInstance mcInstance = comparison.GetTypeInstance( ids[ i ] );
					InstanceEntry entry = CreateEntry( mcInstance, comparedType, options, propertyRetriever, comparison, nameProvider );
					itemData.Add( entry );
				}
			}

			if ( retrieved == RetrievedInstances.TooManyInstances )
			{
				itemData.Add( new InstanceEntry( false ) );
			}
			else if ( retrieved == RetrievedInstances.NotSelected )
			{
				itemData.Add( new InstanceEntry( true ) );
			}

			return itemData;
		}

		/// <summary>
		/// The referrer count is the option-dependent referrers plus the identified root referrers,
		/// for example 4 + 1 = 5. A value string is produced only for primitive or value types.
		/// Arrays also get usage data, and GC handle pseudo types get a root kind that falls back
		/// to DynamicRoots when no handle root is found.
		/// </summary>
		private static InstanceEntry CreateEntry( TypeInstance instance,
			ComparedTypeInfo comparedType,
			ReferencesOption referencesOption,
			InstanceFieldsRetriever propertyRetriever,
			ProfilerComparison comparison,
			NameProvider nameProvider )
		{
			bool isNew = instance.IsNew;
			int referrersCount = instance.GetReferrersCount( referencesOption );
			referrersCount += instance.IdentifiedRootReferrersCount;
			AnalysisInfoLevel? analysisIssue = propertyRetriever.GetAnalysisIssue( instance.InstanceId );

			// The age is derived from the GC count of the runtime that owns the instance.
			int age = comparison.GetGcCount( instance.Runtime );

			ManagedType instanceType = instance.ManagedType;

			string propertyString = null;
			if ( instanceType.IsPrimitive || instanceType.IsValueType )
				propertyString = propertyRetriever.FormatPrimitiveValue( instance );

			InstanceEntry item = new InstanceEntry(
				nameProvider, isNew, instance.IsDisposed, instance.IsMemoryLeak, instance.InstanceId,
				propertyString, instance.ManagedType, referrersCount, instance.Size, propertyRetriever.GetReachableInstances( instance.InstanceId ), propertyRetriever.GetHeldInstances( instance.InstanceId ), instance.GetAge( age ), analysisIssue, instance.InstanceAddress );
			if ( instanceType.IsArray )
				item.m_arrayUsage = instance.GetArrayUsage();
			else if ( instanceType.IsGCHandlePseudoType )
			{
				GCHandleRootReferrer handle = comparison.GetRootFromGCHandle( instance.InstanceId );
				item.m_rootKind = new RootKindInfo( ( handle != null ) ? handle.RootFlags : RootFlags.DynamicRoots );
			}

			return item;
		}

		/// <summary>
		/// Returns the highest issue level by enum order. It returns null when the map is null, the
		/// id has no entry, or the list is empty.
		/// </summary>
		private static AnalysisInfoLevel? GetMaxIssueLevel( TypeInstanceId instanceId, IDictionary<TypeInstanceId, q.FoundIssueList<FoundAnalysisIssue>> memoryIssues )
		{
			AnalysisInfoLevel? result = null;
			q.FoundIssueList<FoundAnalysisIssue> issues;
			if ( memoryIssues != null && memoryIssues.TryGetValue( instanceId, out issues ) )
			{
				foreach ( FoundAnalysisIssue issue in issues )
				{
					if ( result == null || result.Value < issue.Level )
						result = issue.Level;
				}
			}

			return result;
		}

		/// <summary>
		/// Drops the cached issue maps so that LoadAnalysisIssues queries the analyzer again.
		/// </summary>
		protected internal override void OnClearing()
		{
			base.OnClearing();

			this.m_instanceIssueLevels = null;
			this.m_typeAnalysisIssues = null;
			this.LoadAnalysisIssues();
		}

		/// <summary>
		/// Cancel is issued while holding the same lock that readers take on
		/// incompleteReachableInstances. Returns whether a calculation was running.
		/// </summary>
		private bool CancelReachableCalc()
		{
			if ( this.m_reachableCalc != null )
			{
				lock ( this.incompleteReachableInstances )
				{
					this.m_reachableCalc.Cancel();
				}

				this.m_reachableCalc = null;

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// The reachable calculation takes precedence in the message. When neither calculation
		/// runs, the status text is left unchanged.
		/// </summary>
		private void UpdateCalcStatusText()
		{
			if ( this.m_reachableCalc != null )
			{
				if ( !this.m_includeAllReachable )
					this.m_instancesPresenter.StatusText = "Investigating reachable instances for included instances...";
				else
					this.m_instancesPresenter.StatusText = "Investigating reachable instances for all instances...";
			}
			else if ( this.m_heldInstancesCalc != null )
			{
				this.m_instancesPresenter.StatusText = "Investigating held instances...";
			}
		}

		/// <summary>
		/// Acts only for the current operation when it has a pending result, and refreshes at most
		/// once per UPDATE_INTERVAL. The timestamp is taken after the update, so the time spent
		/// updating is not counted in the interval.
		/// </summary>
		private void ReachableCalc_ProgressChanged( object operation, ProfilerProgressChangedEventArgs arg )
		{
			if ( this.m_reachableCalc == operation && this.m_reachableCalc.HasPendingResult )
			{
				TickCount now = TickCount.Now;
				if ( now - this.m_prevReachableReport >= UPDATE_INTERVAL )
				{
					this.UpdateReachableInstances();

					this.m_prevReachableReport = TickCount.Now;
				}
			}
		}

		/// <summary>
		/// Runs in two phases. When the first pass, over the included instances, completes and the
		/// reachable ids are not the same collection object as the full instance list, a second
		/// pass over all instances starts and reuses the same dictionary. When the second pass
		/// completes, the calculation is finished and the entries are refreshed. Out-of-memory
		/// errors get a dedicated message. Completions from superseded operations are ignored.
		/// </summary>
		private void ReachableCalc_Completed( object operation, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> arg )
		{
			if ( operation == this.m_reachableCalc )
			{
				this.m_reachableCalc = null;
				if ( arg.HasResult )
				{
					bool requestMoreInstances = !this.m_includeAllReachable;
					this.m_calcReachableStatus = null;

					if ( requestMoreInstances )
					{
						this.UpdateReachableInstances();

						if ( this.m_reachableInstanceIds != this.m_instanceIds )
						{
							this.m_includeAllReachable = true;
							this.m_prevReachableReport = TickCount.Now;
							this.m_reachableCalc = this.m_comparison.CalculateSizeWithChildrenAsync( this.m_instanceIds, this.incompleteReachableInstances, null, null );
							OperationDebugger.RegisterOperation( this.m_reachableCalc );
							this.m_reachableCalc.ProgressChanged += this.ReachableCalc_ProgressChanged;
							this.m_reachableCalc.Completed += this.ReachableCalc_Completed;
						}
						else
						{
							this.OnReachableCalcFinished();
						}
					}
					else
					{
						this.OnReachableCalcFinished();

						this.UpdateInstances( true );
					}
				}
				else if ( arg.Error != null )
				{
					if ( arg.Error is OutOfMemoryException )
						this.m_calcReachableStatus = "ERROR! Not enough memory to calculate \"Size (with children)\"";
					else
						this.m_calcReachableStatus = "ERROR! Failed to calculate \"Size (with children)\"";

					this.UpdateStatusText();
				}
				this.UpdateCalcStatusText();
			}
		}

		/// <summary>
		/// Reports a generic failure when some instances got no size and no error has been recorded
		/// yet. For example, 100 instances with 98 sizes triggers the message.
		/// </summary>
		private void OnReachableCalcFinished()
		{
			this.m_reachableCalcCompleted = true;

			if ( this.incompleteReachableInstances.Count < this.m_instanceIds.Count && this.m_calcReachableStatus == null )
			{
				this.m_calcReachableStatus = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
				this.UpdateStatusText();
			}
		}

		/// <summary>
		/// Writes to HeldInstances are suspended for the duration of the cancel, and the finally
		/// block resumes them even if Cancel throws.
		/// </summary>
		private bool CancelHeldInstancesCalc()
		{
			if ( this.m_heldInstancesCalc != null )
			{
				this.m_comparison.HeldInstances.SuspendWrite();

				try
				{
					this.m_heldInstancesCalc.Cancel();
				}
				finally
				{
					this.m_comparison.HeldInstances.ResumeWrite();
				}
				this.m_heldInstancesCalc = null;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// The field is cleared and the calculation marked complete only when a result is present.
		/// The status text is refreshed in every case.
		/// </summary>
		private void HeldInstancesCalc_Completed( object operation, OperationCompletedEventArgs arg )
		{
			if ( arg.HasResult )
			{
				this.m_heldInstancesCalc = null;
				this.m_heldInstancesCalcCompleted = true;

				this.UpdateHeldInstances();
			}

			this.UpdateCalcStatusText();
		}

		/// <summary>
		/// Same throttling as ReachableCalc_ProgressChanged, applied to the held-instances
		/// calculation.
		/// </summary>
		private void HeldInstancesCalc_ProgressChanged( object operation, ProfilerProgressChangedEventArgs arg )
		{
			if ( operation == this.m_heldInstancesCalc && this.m_heldInstancesCalc.HasPendingResult )
			{
				TickCount now = TickCount.Now;
				if ( now - this.m_prevHeldInstancesReport >= UPDATE_INTERVAL )
				{
					this.UpdateHeldInstances();

					this.m_prevHeldInstancesReport = TickCount.Now;
				}
			}
		}

		/// <summary>
		/// Takes the maximum, not the sum, of the held and reachable sizes across the group. For
		/// example, held counts 5, 12 and 7 give 12. The first instance missing a value disables
		/// that measure for the group, the loop stops once both are disabled, and null is returned
		/// when neither measure covers every instance.
		/// </summary>
		private GroupedInstanceState GetGroupState( GroupedInstancesItem group, AsyncWorkerBase arg )
		{
			int instancesCount = 0;
			long byteCount = 0;
			bool haveHeldInstances = true;

			int reachableInstancesCount = 0;
			long reachableByteCount = 0;
			bool haveReachableInstances = true;
			CachedCountDictionary heldInstances = this.m_comparison.HeldInstances;

			foreach ( TypeInstanceId instanceId in group.InstanceIds )
			{
				arg.CheckCancelled();

				if ( haveHeldInstances )
				{
					lock ( heldInstances )
					{
						if ( heldInstances.TryGetValue( instanceId, out var extSize ) )
						{
							instancesCount = Math.Max( extSize.InstancesCount, instancesCount );
							byteCount = Math.Max( extSize.BytesCount, byteCount );
						}
						else
							haveHeldInstances = false;
					}
				}

				if ( haveReachableInstances )
				{
					lock ( this.incompleteReachableInstances )
					{
						if ( this.incompleteReachableInstances.TryGetValue( instanceId, out var extSize ) )
						{
							reachableInstancesCount = Math.Max( extSize.InstancesCount, reachableInstancesCount );
							reachableByteCount = Math.Max( extSize.BytesCount, reachableByteCount );
						}
						else
							haveReachableInstances = false;
					}
				}

				if ( !haveHeldInstances && !haveReachableInstances )
					break;
			}

			if ( haveHeldInstances || haveReachableInstances )
			{
				var heldInstancesValue = haveHeldInstances ? ( (ExtendedSize?)new ExtendedSize( instancesCount, byteCount ) ) : null;
				var reachableInstancesValue = haveReachableInstances ? ( (ExtendedSize?)new ExtendedSize( reachableInstancesCount, reachableByteCount ) ) : null;

				var updateData = new GroupedInstanceState
				{
					Group = group,
					HeldInstances = heldInstancesValue,
					ReachableInstances = reachableInstancesValue
				};

				return updateData;
			}

			return null;
		}

		/// <summary>
		/// Sets or clears each entry's issue level from m_instanceIssueLevels and notifies each
		/// collection once. The finally block ends the view update even on failure.
		/// </summary>
		private void ApplyIssueLevels()
		{
			AnalysisInfoLevel alr;
			UpdateHandle updateHandle = this.m_view.BeginUpdate();
			try
			{
				foreach ( var value in this.GetEntryCollections() )
				{
					foreach ( InstanceEntry item in value )
					{
						if ( this.m_instanceIssueLevels.TryGetValue( item.InstanceId, out alr ) )
						{
							item.SetAnalysisIssue( alr );
						}
						else
						{
							item.SetAnalysisIssue( (AnalysisInfoLevel?)null );
						}
					}

					value.NotifyChanged();
				}
			}
			finally
			{
				updateHandle.Dispose();
			}
		}

		/// <summary>
		/// Invalidations that arrive during a BeginUpdate batch are skipped. Those batches already
		/// call UpdateInstances themselves.
		/// </summary>
		private void InstancesPresenter_ItemsInvalidated( object sender, EventArgs e )
		{
			if ( !this.m_view.IsUpdating )
				this.UpdateInstances( true );
		}

		private void Presenter_ContentChanged( object sender, EventArgs e )
		{
			if ( this.ContentChanged != null )
				this.ContentChanged( this, EventArgs.Empty );
		}

		/// <summary>
		/// The group filter is updated before the columns are.
		/// </summary>
		private void InstancesPresenter_FilterChanged( object sender, EventArgs e )
		{
			this.UpdateGroupFilter();
			this.UpdateColumns();
		}

		public override E.SelectionState GetViewState()
		{
			return base.GetViewState();
		}

		/// <summary>
		/// Cancels both long-running calculations and detaches every handler from the child lists
		/// and settings.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			this.CancelHeldInstancesCalc();
			this.CancelReachableCalc();

			this.m_instancesPresenter.ItemsInvalidated -= this.InstancesPresenter_ItemsInvalidated;
			this.m_instancesPresenter.ContentChanged -= this.Presenter_ContentChanged;
			this.m_instancesPresenter.FilterChanged -= this.InstancesPresenter_FilterChanged;

			this.m_groupedPresenter.GroupsChanged -= this.GroupedPresenter_GroupsChanged;
			this.m_groupedPresenter.ContentChanged -= this.Presenter_ContentChanged;

			( (E.IModelSource)this.m_settings ).PropertyChanged -= this.Settings_PropertyChanged;
		}

		/// <summary>
		/// With exactly one selection, opens a filter of the instances held by that instance.
		/// </summary>
		private void ShowHeldInstances_ProcessUICommand( object sender, ProcessUICommandEventArgs e )
		{
			InstanceEntry[] instanceEntries = this.GetSelectedEntries();
			if ( instanceEntries.Length == 1 )
			{
				var comparedFilter = new HeldInstancesFilterDefinition( this.m_comparison, instanceEntries[ 0 ].InstanceId );
				this.m_uiManager.ShowMemoryDataFilter( comparedFilter, true, true );
			}
			e.Handled = true;
		}

		private void ShowHeldInstances_UpdateUICommand( object sender, UpdateUICommandEventArgs e )
		{
			this.UpdateSingleSelectionCommand( e );
		}

		private void ShowInstanceType_ProcessUICommand( object sender, ProcessUICommandEventArgs e )
		{
			InstanceEntry[] selectedItems = this.GetSelectedEntries();
			if ( selectedItems.Length == 1 )
			{
				TypeInstance typeInstance = this.m_comparison.GetTypeInstance( selectedItems[ 0 ].InstanceId );
				if ( typeInstance != null )
					this.m_uiManager.ShowTypeDetails( typeInstance.ManagedType, true, true );
			}

			e.Handled = true;
		}

		/// <summary>
		/// Visible only when the compared type is filter-based, and enabled only for a single
		/// selection.
		/// </summary>
		private void ShowInstanceType_UpdateUICommand( object sender, UpdateUICommandEventArgs e )
		{
			if ( this.m_comparedType is ComparedFilterInfo )
			{
				InstanceEntry[] instances = this.GetSelectedEntries();
				e.CommandUpdater.Enabled = instances.Length == 1;
				e.CommandUpdater.Text = "Show Type details";
			}
			else
				e.CommandUpdater.Visible = false;

			e.Handled = true;
		}

		/// <summary>
		/// Stale grouping results are ignored. The groups are stored before the columns, filter and
		/// binding use them, and BindGroupedItems also rebuilds the instance entries.
		/// </summary>
		private void GroupingCalc_Completed( AsyncOp<GroupedInstancesItem[]> op )
		{
			if ( this.m_groupedInstancesCalc == op )
			{
				this.m_groupedInstancesCalc = null;
				if ( op.HasResult )
				{
					this.m_groupedItems = op.Result;
					this.UpdateColumns();
					this.UpdateGroupFilter();
					this.BindGroupedItems();
					this.UpdateIssueColumns();
				}
			}
		}

		#endregion Methods

		/// <summary>
		/// A null size means the value was not available for every instance in the group.
		/// </summary>
		private sealed class GroupedInstanceState
		{
			public GroupedInstancesItem Group;
			public ExtendedSize? HeldInstances;
			public ExtendedSize? ReachableInstances;
		}

		/// <summary>
		/// Supplies per-instance held size, reachable size, issue level and value string to the
		/// lists. The shared size dictionaries are read under lock, and formatted values are cached
		/// by instance id.
		/// </summary>
		private sealed class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
		{
			private readonly IDictionary<TypeInstanceId, AnalysisInfoLevel> analysisIssues;
			private readonly IDictionary<TypeInstanceId, ExtendedSize> incompleteRechableInstances;
			private readonly ProfilerComparison comparison;
			private readonly NameProvider m_nameProvider;
			private readonly CachedCountDictionary heldInstances;

			/// <summary>
			/// Only FormatPrimitiveValue adds to this cache, and it is not locked.
			/// </summary>
			private readonly Dictionary<TypeInstanceId, string> propertyValueCache = new Dictionary<TypeInstanceId, string>();

			internal InstanceFieldsRetriever( ProfilerComparison comparison,
				NameProvider nameProvider,
				IDictionary<TypeInstanceId, ExtendedSize> incompleteReachableInstances,
				CachedCountDictionary heldInstances,
				IDictionary<TypeInstanceId, AnalysisInfoLevel> analysisIssues,
				bool sanitizeString )
			{
				this.comparison = comparison;
				this.incompleteRechableInstances = incompleteReachableInstances;
				this.heldInstances = heldInstances;
				this.analysisIssues = analysisIssues;
				this.m_nameProvider = nameProvider;
			}

			/// <summary>
			/// Returns null until the calculation has stored a size for the id.
			/// </summary>
			public ExtendedSize? GetReachableInstances( TypeInstanceId id )
			{
				ExtendedSize extSize;

				lock ( this.incompleteRechableInstances )
				{
					if ( this.incompleteRechableInstances.TryGetValue( id, out extSize ) )
						return extSize;
					else
						return null;
				}
			}

			/// <summary>
			/// Null when the comparison has no held-instances map or the id has no entry yet.
			/// </summary>
			public ExtendedSize? GetHeldInstances( TypeInstanceId id )
			{
				ExtendedSize extSize;

				if ( this.heldInstances != null )
				{
					// Locked because the held-instances calculation writes to it concurrently.
					lock ( this.heldInstances )
					{
						if ( this.heldInstances.TryGetValue( id, out extSize ) )
							return extSize;
					}
				}

				return null;
			}

			/// <summary>
			/// Null when no issue map was supplied or the id has no level.
			/// </summary>
			public AnalysisInfoLevel? GetAnalysisIssue( TypeInstanceId id )
			{
				AnalysisInfoLevel levelVariable;

				if ( this.analysisIssues != null && this.analysisIssues.TryGetValue( id, out levelVariable ) )
					return levelVariable;
				else
					return null;
			}

			/// <summary>
			/// Returns a cached value first. Otherwise it resolves the type through the primary
			/// session, and only primitive or value types are formatted, which also caches the
			/// result. Reference types yield null.
			/// </summary>
			public string GetValueString( TypeInstanceId id )
			{
				string result;
				if ( propertyValueCache.TryGetValue( id, out result ) )
					return result;

				TypeInstanceAccessor accessor = this.comparison.GetTypeInstanceAccessor( id );
				ManagedType managedType = this.comparison.PrimarySession.GetManagedType( accessor.TypeId );
				if ( managedType.IsPrimitive || managedType.IsValueType )
				{
					TypeInstance instance = this.comparison.GetTypeInstance( id );
					return FormatPrimitiveValue( instance );
				}

				return null;
			}

			/// <summary>
			/// Formats with UnsanitizeValueString enabled and caches only the value string,
			/// discarding the type name.
			/// </summary>
			internal string FormatPrimitiveValue( TypeInstance instance )
			{
				if ( instance != null )
				{
					string str;
					if ( this.propertyValueCache.TryGetValue( instance.InstanceId, out str ) )
						return str;

					ManagedType managedType = instance.ManagedType;
					if ( managedType.IsPrimitive || managedType.IsValueType )
					{
						string valueString, typeNameString;
						ValueStringFormatter.GetValueString( this.comparison, this.m_nameProvider, instance, new FormatOptions() { UnsanitizeValueString = true }, out valueString, out typeNameString );
						this.propertyValueCache.Add( instance.InstanceId, valueString );
						return valueString;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Matches instances whose call stack the session judges equal to the stored one under the
		/// stored depth and visibility. A missing stack on either side never matches.
		/// </summary>
		private sealed class CallStackFilter
		{
			private readonly ProfilerSession session;
			private readonly CallStack callStack;
			private readonly FunctionVisibilityLevel minVisibility;
			private readonly int maxDepth;

			internal CallStackFilter( ProfilerSession session, CallStack callStack, int maxDepth, FunctionVisibilityLevel minVisibility )
			{
				this.session = session;
				this.callStack = callStack;
				this.minVisibility = minVisibility;
				this.maxDepth = maxDepth;
			}

			internal bool MatchesCallStack( TypeInstance instance )
			{
				CallStack stack = instance.CallStack;
				return stack != null && this.callStack != null && this.session.CallStacksEquals( this.callStack, stack, this.maxDepth, this.minVisibility );
			}
		}

		/// <summary>
		/// Matches instances whose id is contained in the given root path. A null path matches
		/// nothing.
		/// </summary>
		private sealed class RootPathFilter
		{
			private readonly TypeRootPathInfo rootPath;

			internal RootPathFilter( TypeRootPathInfo rootPath )
			{
				this.rootPath = rootPath;
			}

			internal bool ContainsInstance( TypeInstance instance )
			{
				return this.rootPath != null && this.rootPath.Contains( instance.InstanceId );
			}
		}

		/// <summary>
		/// A null collection matches nothing. Lookup cost follows the collection's Contains, for
		/// example constant time for a HashSet and linear for a List.
		/// </summary>
		private sealed class InstanceIdFilter
		{
			private readonly ICollection<TypeInstanceId> ids;

			internal InstanceIdFilter( ICollection<TypeInstanceId> ids )
			{
				this.ids = ids;
			}

			internal bool ContainsId( TypeInstanceId instanceId )
			{
				if ( this.ids == null )
					return false;

				return this.ids.Contains( instanceId );
			}
		}
	}
}
