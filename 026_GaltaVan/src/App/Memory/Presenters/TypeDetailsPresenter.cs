/*
 * Builds the details pane for one selected managed type or one instance filter, comparing it
 * across snapshots and showing its instances, allocation call stacks, root paths and analysis
 * issues. Choosing a type or filter starts asynchronous work; the continuation classes later push
 * the loaded compared info and instance ids into the presenter, which hands them on to the root
 * path browser and the instance presenters. Instance selection, call stack selection and root path
 * selection are kept in step through one shared update guard and two pending flags, so a selection
 * that arrives while a browser is still loading is applied once its entries come in.
 * ComparedTypeDetailsFormatter turns the compared info into labelled summary fields, computing
 * per-second and per-instance figures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace App.Memory.Presenters
{
	/// <summary>
	/// Presents the details about a type.
	/// </summary>
    internal sealed partial class TypeDetailsPresenter: ControllerBase, IDetailsPresenter, IBrowserSettings, IDisposable
	{
		static TypeDetailsPresenter()
		{
			// Runs once for the type, so every instance shares a single logger.
			_logger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter" );
		}

		#region Events

		public event EventHandler Refreshed;

		public event EventHandler Changed;

		private void OnRefreshed()
		{
			InvokeHandler( Refreshed, EventArgs.Empty );
		}

		protected void OnChanged( EventArgs e )
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a NullReferenceException.
			var handler = this.Changed;
			if( handler != null )
				handler( this, e );
		}

		#endregion

		#region ISettingsPresenter Members

		protected internal override void PresenterSettingsChanged( PropertyChangedEventArgs e )
		{
			// Every change to the presenter settings ends in a full view refresh after the base
			// handling.
			base.PresenterSettingsChanged( e );
			this.RefreshView();
		}

		#endregion

		#region RefreshView() method

        protected internal override void ResetAnalysis()
        {
			base.ResetAnalysis();
			// Only a filter that needs analysis results rebuilds the issues operation, with the
			// current sibling filters and a true flag. SetType and SetFilter pass false. Every
			// other case just refreshes the view and its content.
			if( _filterDefinition != null && _filterDefinition.RequiresAnalysisResult )
			{
				CreateTypeOrFilterIssuesOp( _filterDefinition, _comparedSiblingFilters, true );
			}	
			else
			{
				this.RefreshView();	
				this.RefreshContent();
			}
		}

		protected internal override void OnRefreshDataView()
		{
			base.OnRefreshDataView();
		}

	    public TypeInstancesFilterDefinition Filter
	    {
			get { return _filterDefinition; }
            set
            {
                SetFilter(value, null);
            }
	    }

		public ManagedType SelectedType
		{
			get { return _internalType; }
            set
            {
                SetType(value, null);
            }
		}

        /// <summary>
        /// Gets the current filter definition.
        /// </summary>
	    public TypeInstancesFilterDefinition ActiveFilter
	    {
	        get
	        {
				// An explicitly set filter wins. Otherwise, with a type selected and its compared
				// info loaded, the filter carried by that compared info is used. Before the
				// compared info arrives the result is null.
				if( _filterDefinition != null )
					return _filterDefinition;
				
				if( _internalType != null && _comparedType != null )
                    return _comparedType.Filter.Definition;

	            return null;
	        }
	    }

	    public AsyncOp SetFilter( TypeInstancesFilterDefinition value, ICollection<TypeInstancesFilterDefinition> siblingFilters )
	    {
	    	// SetType goes through the same call with the type and its siblings, so a type and a
	    	// filter share one code path.
	    	return CreateTypeOrFilterIssuesOp( value, siblingFilters, false );
	    }

	    public ComparedTypeInfo ComparedInfo
	    {
			get { return _comparedType; }
		}

		private void ClearActiveOp()
		{
			// Both operations are cancelled, and their references are dropped so later checks find
			// nothing in progress.
			if( _activeOp != null )
			{
				_activeOp.Cancel();
				_activeOp = null;
			}
            if( _compareOp != null )
			{
                _compareOp.Cancel();
                _compareOp = null;
			}
		}

		public void SetType( ManagedType value, ICollection<ManagedType> siblingTypes )
		{
			// The returned operation is discarded here, unlike SetFilter, which hands it back to
			// the caller.
			CreateTypeOrFilterIssuesOp( value, siblingTypes, false );
		}

		public ReadOnlyCollection<ManagedType> Types
		{
			get { return _comparedSiblingTypes; }
		}

        public ReadOnlyCollection<TypeInstancesFilterDefinition> Filters
        {
            get { return _comparedSiblingFilters; }
        }

        private ReadOnlyCollection<TypeInstancesFilterDefinition> GetSiblingFilters(
            ICollection<TypeInstancesFilterDefinition> siblingFilters )
        {
            // Turns the caller's sibling filters into the read-only form exposed through Filters.
            return CollectionCopier.ToReadOnly<TypeInstancesFilterDefinition>( siblingFilters, false );
        }

        public IBrowser InstancesBrowser
        {
			// This returns the compared call stack presenter, while
			// IDetailsPresenter.InstancesPresenter below returns the instance list presenter; the
			// two are different objects.
			get { return _comparedInstancesPresenter; }
        }

        IPresenter IDetailsPresenter.InstancesPresenter
        {
            get { return _instancesPresenter; }
        }

        public TypeDetailsPresenterSettings Settings
        {
            get { return _presenterSettings; }
        }

		internal TypeInstancesPresenter Reporter
		{
			get { return _instancesPresenter; }
		}

        internal TypeRootPathsBrowser RootPathsView
        {
            get { return _rootPathsBrowser; }
        }

        public override ViewStateBase GetPresentation()
        {
            // Captures the selection, sibling lists and both browsers' sort, zero-hiding and
            // metric settings, so SetState can rebuild the same pane.
            ViewState state = new ViewState();
            state.ManagedType = SelectedType;
            state.SiblingTypes = Types;
            state.Filter = Filter;
            state.SiblingFilters = Filters;
            state.SelectedRootPath = _rootPathsBrowser.SelectedEntry;
            state.RootsSettings = _rootPathsBrowser.Settings.Clone();
            state.HideZeroSortRoots = _rootPathsBrowser.HideZeroSortStacks;
            state.CurrentSortRoots = _rootPathsBrowser.CurrentSortField;
            state.SelectedInstancesIndex = _comparedInstancesPresenter.SelectedIndex;
            state.HideZeroSortInstances = _comparedInstancesPresenter.HideZeroSortStacks;
            state.Metric = _comparedInstancesPresenter.Metric;
            state.CurrentSortInstances = _comparedInstancesPresenter.CurrentSortField;
            return state;
        }

        public override void SetState( ViewStateBase viewState )
        {
            ViewState state = viewState as ViewState;
			if ( state == null )
				throw new ArgumentException( "Invalid viewState", "viewState" );

			if ( state.ManagedType != null )
			{
                // The saved type is looked up again before use. If it can no longer be found, the
                // pane is cleared instead of showing a stale type.
                ManagedType type = FindType( state.ManagedType );
				if ( type != null )
					SetType( type, state.SiblingTypes );
				else
					SetType( null, null );
			}
			else if ( state.Filter != null )
			{
				SetFilter( state.Filter, state.SiblingFilters );
			}
			else
				SetType( null, null );

            // Settings, zero hiding and sort field are applied between BeginUpdate and EndUpdate,
            // so the root path browser sees them as one change. EndUpdate sits in finally, so the
            // browser is never left in update mode.
            _rootPathsBrowser.BeginUpdate();
            try
            {
                _rootPathsBrowser.Settings.Assign(state.RootsSettings);
                _rootPathsBrowser.HideZeroSortStacks = state.HideZeroSortRoots;
                _rootPathsBrowser.CurrentSortField = state.CurrentSortRoots;
            }
            finally
            {
                _rootPathsBrowser.EndUpdate();
            }
			_comparedInstancesPresenter.BeginUpdate();
			_comparedInstancesPresenter.CurrentSortField = state.CurrentSortInstances;
			_comparedInstancesPresenter.HideZeroSortStacks = state.HideZeroSortInstances;
			_comparedInstancesPresenter.Metric = state.Metric;
			_comparedInstancesPresenter.EndUpdate();

			// The selected index is restored only after EndUpdate, once the sort field, zero
			// hiding and metric are already in place.
			_comparedInstancesPresenter.SelectedIndex = state.SelectedInstancesIndex;
        }

        #endregion

		#region Selection Synchronization

		private void SelectInstancesByRootPath( bool force )
		{
			// && binds tighter than ||, so force skips every check. Without force, the sync runs
			// only when the view is active, no other selection sync is in progress, and the root
			// path browser is not still fetching entries.
			if ( force || this.IsViewActive() && !_selectionUpdate.IsUpdating && !_rootPathsBrowser.RetrievingEntries )
			{
				// While the guard is open, selection-changed handlers that check IsUpdating ignore
				// the changes made here, so the two browsers do not keep re-selecting each other.
				using ( _selectionUpdate.BeginUpdate() )
				{
					TypeRootPathInfo rootPath = _rootPathsBrowser.SelectedEntry;
					if ( this.IsViewActive() )
						_instancesPresenter.FilterByRootPath( rootPath );

					_view.RootPathMessage = null;
				}
				// Clearing the pending flag lets OnRootPathsRefreshed drive this sync again on the
				// next refresh.
				_isUpdatingRootPathSelection = false;
			}
		}

		private void SelectRootPathByInstances( bool force )
		{
			if ( force || this.IsViewActive() && !_selectionUpdate.IsUpdating )
			{
				using ( _selectionUpdate.BeginUpdate() )
				{
					// While root paths are still loading, no matching path can be found yet. The
					// browser selection is cleared, and the flag is set when instances are
					// selected, so OnRootPathsRetrieved or OnInstancesPresenterRefreshed can retry
					// once entries arrive.
					if ( _rootPathsBrowser.RetrievingEntries )
					{
						if ( _instancesPresenter.GetSelectedInstanceIds().Length > 0 )
							_isUpdatingRootPathSelection = true;

						_view.RootPathMessage = null;
						_rootPathsBrowser.SelectedEntry = null;
					}
					else
					{
						TypeRootPathInfo rootPath;
						SelectionState state = FindRootPathOfInstances( out rootPath );
						string message = null;
						// The flag stays set for Single, NotFound and Multiple. It is cleared only
						// when no instances are selected.
						_isUpdatingRootPathSelection = true;

						switch ( state )
						{
							case SelectionState.NotFound:
								message = Labels.RootPathNotFound;
								break;
							case SelectionState.Multiple:
								message = Labels.MultipleRootPaths;
								break;
							case SelectionState.NoSelection:
								_isUpdatingRootPathSelection = false;
								break;
						}

						_view.RootPathMessage = message;
						// For NotFound and Multiple, rootPath is null, so the browser selection is
						// cleared while the message explains why. With no selection, the browser
						// is left as it is.
						if ( state != SelectionState.NoSelection )
							_rootPathsBrowser.SelectedEntry = rootPath;
					}
				}
			}
		}

		private void SelectInstancesByCallStack( bool force )
		{
			if ( force || this.IsViewActive() && !_selectionUpdate.IsUpdating )
			{
				using ( _selectionUpdate.BeginUpdate() )
				{
					ComparedInstanceSetCallStack callStack = _comparedInstancesPresenter.SelectedEntry;
					if ( this.IsViewActive() )
					{
						if ( callStack != null )
							_instancesPresenter.FilterByCallStack( callStack.CallStack, _comparedInstancesPresenter.Metric );
						else
							_instancesPresenter.FilterByCallStack( null, 0 );
					}
					_view.CallStackMessage = null;
				}
				_isUpdatingInstanceSelection = false;
			}
		}

		private void SelectCallStackByInstances( bool force )
		{
			if ( force || this.IsViewActive() && !_selectionUpdate.IsUpdating )
			{
				using ( _selectionUpdate.BeginUpdate() )
				{
					ComparedInstanceSetCallStack callStack;
					SelectionState state = FindCallStackOfInstances( out callStack );
					_isUpdatingInstanceSelection = true;

					// Every outcome except NoSelection leaves the pending flag set and writes the
					// found stack, or null, into the call stack presenter.
					switch ( state )
					{
						case SelectionState.NotAvailable:
							_view.CallStackMessage = Labels.CallStackNotAvailable;
							break;
						case SelectionState.NotFound:
							_view.CallStackMessage = Labels.CallStackNotFound;
							break;
						case SelectionState.Multiple:
							_view.CallStackMessage = Labels.MultipleCallStacks;
							break;
						case SelectionState.NoSelection:
							_view.CallStackMessage = null;
							_isUpdatingInstanceSelection = false;
							break;
						case SelectionState.Single:
							_view.CallStackMessage = null;
							break;
					}

					if ( state != SelectionState.NoSelection )
						_comparedInstancesPresenter.SelectedEntry = callStack;
				}
			}
		}

		private SelectionState FindRootPathOfInstances( out TypeRootPathInfo rootPath )
		{
			rootPath = null;
			SelectionState state;
			TypeInstanceId[] instanceIds = _instancesPresenter.GetSelectedInstanceIds();
			// Example: with instances a, b and c selected, where a and b sit in path P and c in
			// path Q, the loop keeps P, then meets Q and returns Multiple with a null path. If any
			// instance has no path, it returns NotFound at once. If every instance shares P, the
			// result is Single with P. An empty selection gives NoSelection.
			if ( instanceIds.Length > 0 )
			{
				state = SelectionState.Single;
				foreach ( TypeInstanceId instanceId in instanceIds )
				{
					TypeRootPathInfo instanceRootPath = _rootPathsBrowser.FindRootPathWithInstance( instanceId );
					if ( instanceRootPath == null )
					{
						state = SelectionState.NotFound;
						rootPath = null;
						break;
					}

					if ( rootPath == null )
						rootPath = instanceRootPath;
					else if ( rootPath != instanceRootPath )
					{
						state = SelectionState.Multiple;
						rootPath = null;
						break;
					}
				}
			}
			else
				state = SelectionState.NoSelection;

			return state;
		}

		private void SetInstances( IList<TypeInstanceId> instanceIds, GroupingMode groupingMode )
		{
			// ReadOnlyCollection wraps the list it is given rather than copying it.
			_instanceIds = new ReadOnlyCollection<TypeInstanceId>( instanceIds );
			using ( _selectionUpdate.BeginUpdate() )
			{
				_rootPathsBrowser.BeginUpdate();
				try
				{
					// The Dispose information and the instance set are given to the root path
					// browser inside one BeginUpdate/EndUpdate pair, which also sits inside the
					// selection guard.
					_rootPathsBrowser.ShowDispose = _comparedType.HasDisposeInfo;
					_rootPathsBrowser.SetInstances( ActiveFilter, _instanceIds );
				}
				finally
				{
					_rootPathsBrowser.EndUpdate();
				}

				_instancesPresenter.SetComparedType( _comparedType, _instanceIds, groupingMode );
				if ( this.IsViewActive() )
				{
					// The browser the user has focused decides the direction of the follow-up
					// sync: call stacks if the compared instances list has focus, root paths
					// otherwise.
					if ( _comparedInstancesPresenter.IsFocused )
						SelectInstancesByCallStack( false );
					else
						SelectInstancesByRootPath( false );
				}
			}
		}

		private void SetComparedType( ComparedTypeInfo comparedType, string displayName, GroupingMode groupingMode )
		{
			_comparedType = comparedType;
			_displayName = displayName;
			// Grouping is applied before Changed is raised, so listeners see the new compared info
			// together with its grouping mode.
			ApplyGroupingMode( groupingMode );
			OnChanged( EventArgs.Empty );
		}

		private void AddInfoFields( InfoBuilder builder )
		{
			// The type name row is added only for a filter, which may cover more than one type.
			// For a single selected type, the name is shown elsewhere.
			if ( _filterDefinition != null )
			{
				builder.AddField( "TypeName" );
				builder.AddSeparator();
			}
			builder.AddField( "Assembly" );
			builder.AddSeparator();
			builder.AddField( "Hierarchy" );
			builder.AddSeparator();
			builder.AddSeparator();
		}

		#endregion

		#region Protected Members

		private bool RefreshViewCanRefreshBasedOnData
		{
			get
			{
				// Refreshing needs the base condition, plus either no compared info yet or
				// compared info that carries allocation data.
				return base.RefreshViewCanRefreshBasedOnData && ( _comparedType == null || _comparedType.HasAllocationInfo );
			}
		}

		private bool RefreshViewCanRefreshInstancesTabBasedOnData
		{
			get
			{
				// The instance, root path and details tabs all use the same test: a refreshable
				// session, and either no compared info yet or compared info with instance data.
				return RefreshViewCanRefreshBasedOnSession && ( _comparedType == null || _comparedType.HasInstancesInfo );
			}
		}

		private bool RefreshViewCanRefreshRootsTabBasedOnData
		{
			get
			{
				return RefreshViewCanRefreshBasedOnSession && ( _comparedType == null || _comparedType.HasInstancesInfo );
			}
		}

		private bool RefreshViewCanRefreshDetailsTabBasedOnData
		{
			get
			{
				return RefreshViewCanRefreshBasedOnSession && ( _comparedType == null || _comparedType.HasInstancesInfo );
			}
		}

        private bool RefreshContentCanRefreshBasedOnData
        {
            get
            {
                // Unlike the tab checks above, content refresh does not look at the session, only
                // at whether instance data exists.
                return _comparedType == null || _comparedType.HasInstancesInfo;
            }
		}

		#endregion

		public override void Dispose()
		{
			base.Dispose();
			// The view's click handlers are detached so the view no longer calls into this
			// presenter after disposal. The compared instances presenter is disposed here along
			// with the presenter.
			_view.ViewRootPathClicked -= OnViewSelectedRootPathClicked;
			_view.ViewCallStackClicked -= OnViewSelectedCallStackClicked;
			_view.CopyCallStackClicked -= OnCopyToClipboardClicked;
			_view.CopyRootPathClicked -= OnCopyRootPathToClipboardClicked;
            if( _comparedInstancesPresenter != null )
                _comparedInstancesPresenter.Dispose();
		}

		#region Event Handlers

		void OnViewSelectedCallStackClicked( object sender, EventArgs e )
		{
			ComparedInstanceSetCallStack callStack = _comparedInstancesPresenter.SelectedEntry;

			// Nothing is shown when no call stack row is selected.
			if ( callStack != null )
				ViewCallStack( callStack.CallStack, _comparedInstancesPresenter.Metric );

            // Forces a full blocking collection, waits for pending finalizers, then collects
            // again, so objects released by those finalizers are also reclaimed.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers(); 
            System.GC.Collect();
		}

		void OnViewSelectedRootPathClicked(object sender, EventArgs e)
		{
			TypeRootPathInfo path = _rootPathsBrowser.SelectedEntry;
			if ( path != null )
				ViewRootPath( path );
		}

		void OnInstancesPresenterRefreshed( object sender, EventArgs e )
		{
			// A sync deferred while data was loading is retried here, once the instance list has
			// refreshed.
			if ( _isUpdatingInstanceSelection )
				SelectCallStackByInstances( false );

			if ( _isUpdatingRootPathSelection )
				SelectRootPathByInstances( false );
		}

		void OnCallStacksRefreshed( object sender, EventArgs e )
		{
			// A refreshed call stack list pushes its selection to the instances only when no
			// instance-driven selection is still pending, so a deferred selection is not
			// overwritten.
			if ( !_isUpdatingInstanceSelection )
				SelectInstancesByCallStack( false );
		}

		void OnRootPathsRefreshed( object sender, EventArgs e )
		{
			if ( !_isUpdatingRootPathSelection )
				SelectInstancesByRootPath( false );
		}

		void OnCompareInstancesFocusedRowChanged(object sender, EventArgs e)
		{
            // Only a change made by the user in the focused list is synced, not one made by this
            // class inside the guard. The action buttons are enabled whenever a row is selected.
            if( !_selectionUpdate.IsUpdating && _comparedInstancesPresenter.IsFocused )
    			SelectInstancesByCallStack( false );

			ComparedInstanceSetCallStack focusedItem = _comparedInstancesPresenter.SelectedEntry;
			_view.CallStackActionsEnabled = focusedItem != null;
        }

		void OnCallStacksRetrieved( object sender, IRequestCompletion<ComparedInstanceSetCallStack> completion )
		{
			ComparedInstanceSetCallStack callStack;
			// When a deferred instance selection is waiting and instances are selected, the
			// freshly retrieved stacks are selected to match, and the request is marked handled.
			if ( _isUpdatingInstanceSelection && FindCallStackOfInstances( out callStack ) != SelectionState.NoSelection )
			{
				SelectCallStackByInstances( false );
				completion.SetHandled( true );
			}
		}

		void OnRootPathSelectionChanged( object sender, EventArgs e )
		{
            if( !_selectionUpdate.IsUpdating && _rootPathsBrowser.IsFocused )
    			SelectInstancesByRootPath( false );

			TypeRootPathInfo focusedItem = _rootPathsBrowser.SelectedEntry;
			_view.RootPathActionsEnabled = focusedItem != null;
		}

		void OnRootPathsRetrieved( object sender, IRequestCompletion<TypeRootPathInfo> completion )
		{
			TypeRootPathInfo rootPath;
			// This mirrors OnCallStacksRetrieved for the root path browser.
			if ( _isUpdatingRootPathSelection && FindRootPathOfInstances( out rootPath ) != SelectionState.NoSelection )
			{
				SelectRootPathByInstances( false );
				completion.SetHandled( true );
			}
		}

		void OnInstanceSelectionChanged( object sender, EventArgs e )
		{
			// Changes made by this class during a sync are ignored. A user change is pushed to
			// both the call stack list and the root path list.
			if ( _selectionUpdate.IsUpdating )
				return;

			SelectCallStackByInstances( false );
			SelectRootPathByInstances( false );
		}

        private void HandleCompareOperationFinished(AsyncOp<FoundAnalysisIssue[]> op)
        {
            // A result from a superseded operation is ignored, because only the operation still
            // held in _issuesOp is accepted. The current one is released, and its issues are shown
            // only if it produced a result, not if it failed or was cancelled.
            if (ReferenceEquals(op, _issuesOp))
            {
                _issuesOp = null;
                if( op.HasResult )
                    _issuesView.SetTaskEntries(op.Result);
            }
        }

		#endregion

		#region Private Types

		private sealed class IssueTextFormatter : IssueTextFormatterBase
		{
			internal IssueTextFormatter( IFormatterContext context ) : base( context )
			{
			}

			public override IFormattedIssue FormatIssue( IssueDetailsLevel detailsLevel, IssueLink link, IFormatProvider formatProvider )
			{
				// Formatting is passed straight to the base formatter.
				return base.FormatIssue( detailsLevel, link, formatProvider );
			}
		}

        internal sealed partial class ComparedTypeDetailsFormatter : InfoBuilder
        {
            public ComparedTypeDetailsFormatter( ProfilerSession session, ComparedTypeInfo comparedType, TimeSpan elapsedTime, LinkMapper linkMapper, bool isPerInstance, bool isPerSecond )
                : base( comparedType, elapsedTime, isPerInstance, isPerSecond )
            {
                _session = session;
                _comparedType = comparedType;
	            _linkMapper = linkMapper;
            }

            protected override string GetName( string fieldName )
            {
                // Known fields get their own labels; all other fields take the base label.
                switch( fieldName )
                {
                    case "Assembly":
                        return "Assembly";
                    case "Hierarchy":
                        return "Derived from";
                    case "ArrayUsage":
                        return "Array usage";
                    default:
                        return base.GetName( fieldName );
                }
            }

            protected override FormattedText GetFieldValue(string fieldName, CultureInfo cultureInfo)
        	{
        		// Without compared info, every field shows "?".
        		if (_comparedType == null)
                    return FormattedText.FromPlain("?");

                switch( fieldName )
        		{
        			case "Assembly":
                        {
                            ManagedAssembly assembly = null;
                            // All types must share one assembly. Any type without an assembly
                            // gives NotAvailable, two different assemblies give
                            // MultipleAssemblies, and an empty type list also ends in
                            // NotAvailable.
                            foreach( ManagedType type in this._comparedType.Types )
                            {
                                if( type.Assembly == null )
                                    return FormattedText.FromPlain( Labels.NotAvailable );

                                if( assembly == null )
                                    assembly = type.Assembly;
                                else if( assembly != type.Assembly )
                                    return FormattedText.FromPlain( Labels.MultipleAssemblies );
                            }
                            return FormattedText.FromPlain( assembly != null ? assembly.FullName : Labels.NotAvailable );
                        }

        			case "TypeName":
        				{
                            ManagedType type = null;
                            // Repeats of the same type are allowed; a second distinct type gives
                            // "<Multiple>". With no types at all, null is handed to LinkFormatter.
                            foreach( ManagedType iterType in this._comparedType.Types )
                            {
                                if( type == null )
                                    type = iterType;
                                else if( type != iterType )
                                    return FormattedText.FromPlain( "<Multiple>" );
                            }
        					return LinkFormatter.GetTypeName(type, _session, _linkMapper);
        				}
                    case "Hierarchy":
                        {
                            ManagedType type = null;
                            // Same single-type rule as TypeName, but with its own label when the
                            // types differ.
                            foreach (ManagedType iterType in this._comparedType.Types)
                            {
                                if (type == null)
                                    type = iterType;
                                else if (type != iterType)
                                    return FormattedText.FromPlain(Labels.MultipleHierarchies);
                            }
                            return LinkFormatter.GetTypeHierarchy(type, _session, _linkMapper);
                        }
                    case "AllocatedInstancesCount":
                        {
							// Per second divides the count by the elapsed seconds. For example,
							// 500 instances over 20 seconds shows 25.00 with two decimals. A
							// missing count stays null.
							if ( this.IsPerSecond )
							{
								int? count = _comparedType.AllocatedInstancesCount;
								double timeSpan = ElapsedTime.TotalSeconds;
								double? cout = (count.HasValue) ? count.GetValueOrDefault() / timeSpan : ( double? )null;
								return FormattedText.FromPlain( CallStackValues.GetValueString( cout, "N2", cultureInfo ) );
							}
							else
                            	return FormattedText.FromPlain( CallStackValues.GetCountString( _comparedType.AllocatedInstancesCount, cultureInfo ) );
                        }
        			case "AllocatedBytesCount":
        				{
							// Bytes per second use one decimal place. For example, 3000 bytes over
							// 4 seconds gives 750.0.
							if ( this.IsPerSecond )
							{
								long? count = _comparedType.AllocatedBytesCount;
								double timeSpan = ElapsedTime.TotalSeconds;
								double? cout = (count.HasValue) ? count.GetValueOrDefault() / timeSpan : ( double? )null;
								return FormattedText.FromPlain( CallStackValues.GetValueString( cout, "N1", cultureInfo ) );
							}
							else
                                return FormattedText.FromPlain( CallStackValues.GetValueString( _comparedType.AllocatedBytesCount, cultureInfo ) );
        				}
                    
                    case "Gen0AllocsCount":
                    case "Gen1AllocsCount":
                    case "Gen2AllocsCount":
                    case "LargeAllocsCount":
                        {
                            int? count = null;
                            // The shared case picks which generation count to show, then formats
                            // it in one of three ways.
                            switch( fieldName )
                            {
                                case "Gen0AllocsCount":
                                    count = _comparedType.Gen0AllocsCount;
                                    break;
                                case "Gen1AllocsCount":
                                    count = _comparedType.Gen1AllocsCount;
                                    break;
                                case "Gen2AllocsCount":
                                    count = _comparedType.Gen2AllocsCount;
                                    break;
                                case "LargeAllocsCount":
                                    count = _comparedType.LargeAllocsCount;
                                    break;
                            }

                            if( this.IsPerInstance )
                            {
                                // Per instance divides the generation count by all allocated
                                // instances. For example, 300 Gen0 allocations out of 1200
                                // instances gives 0.25. A zero or missing total gives null, and a
                                // null count gives null through lifted division.
                                double? perInstance =
                                    (this._comparedType.AllocatedInstancesCount == 0 ||
                                        _comparedType.AllocatedInstancesCount == null)
                                        ? (double?) null
                                        : count/(double) this._comparedType.AllocatedInstancesCount;
                                return FormattedText.FromPlain( CallStackValues.GetRatioString(perInstance, cultureInfo ) );
                            }
                            else if( this.IsPerSecond )
                            {
                                double timeSpan = ElapsedTime.TotalSeconds;
                                double? count2 = (count.HasValue) ? count.GetValueOrDefault() / timeSpan : (double?) null;

                                return FormattedText.FromPlain( CallStackValues.GetValueString( count2, "N1", cultureInfo ) );
                            }
                            else
            				    return FormattedText.FromPlain( CallStackValues.GetCountString( count, cultureInfo ) );
                        }
					case "ArrayUsage":
						{
							// An unknown component count shows "?", and zero components shows
							// "(empty)". Otherwise UsedArrayComponentsCount must have a value, or
							// .Value throws. For example, 750 used of 1000 formats as 75.0
							// percent, with 750 of 1,000 slots in use.
							int? arrayComponentsCount = this._comparedType.ArrayComponentsCount;
                            if( arrayComponentsCount != null )
                            {
                                int total = arrayComponentsCount.Value;
                                if( total > 0 )
                                {
                                    return FormattedText.FromPlain( string.Format( FormatSettings.Culture, "{0:P1} ({1:N0} of {2:N0} slots in use)",
                                        (double)_comparedType.UsedArrayComponentsCount.Value / (double)total,
                                        (double)_comparedType.UsedArrayComponentsCount.Value,
                                        total) );
                                }
                                else
                                    return FormattedText.FromPlain( "(empty)" );
                            }
                            else
                                return FormattedText.FromPlain( "?" );
						}

                    case "HeldInstancesCount":
                    case "HeldBytesCount":
                        // Both held fields depend on HeldInstancesCount: when it is null, bytes
                        // show "?" as well.
                        if (this._comparedType.HeldInstancesCount == null)
                        {
                            return FormattedText.FromPlain( "?" );
                        }

                        return base.GetFieldValue(fieldName, cultureInfo );
        			default:
        				return base.GetFieldValue(fieldName, cultureInfo );
        		}
        	}
        }

		private sealed partial class ViewState: ViewStateBase
		{
			public ViewState()
			{
			}

            public override bool IsEmpty
			{
                get
                {
	                // A state holding neither a filter nor a type counts as empty.
	                return Filter == null && ManagedType == null;
                }
			}
		}

		private sealed partial class ComparisonScope
		{
			public ComparisonScope()
			{
			}
		}

		private sealed partial class FilterLoadContinuation
		{
			public FilterLoadContinuation()
			{
			}

			public void Complete( AsyncOp<ComparedFilterInfo> op )
			{
				AsyncResult result;
				// Progress is told it has finished in all three cases: success after storing the
				// compared info with no display name, the operation's error, or an
				// OperationCanceledException when there is neither a result nor an error.
				if ( op.HasResult )
				{
					Scope.Presenter.SetComparedType( op.Result, null, GroupingMode );
					result = new AsyncResult();
				}
				else if ( op.Error != null )
					result = new AsyncResult( op.Error );
				else
					result = new AsyncResult( new OperationCanceledException() );

				Scope.Progress.NotifyFinished( result );
			}
		}

		private sealed partial class InstanceLoadContinuation
		{
			public InstanceLoadContinuation()
			{
			}

			public void Complete( AsyncOp<IList<TypeInstanceId>> op )
			{
				// Instances are passed on only when the operation produced a result; failure or
				// cancellation leaves the current instances in place.
				if ( op.HasResult )
					Presenter.SetInstances( op.Result, GroupingMode );
			}
		}

		private sealed partial class RootPathScope
		{
			public RootPathScope()
			{
			}
		}

		private sealed partial class FindIssuesWorker
		{
			public FindIssuesWorker()
			{
			}

			public FoundAnalysisIssue[] FindIssues( AsyncWorkerBase worker )
			{
				// Sibling types being present means type mode, so the issues come from the
				// presenter's selected type. Otherwise the issues for this worker's filter are
				// returned.
				if ( SiblingTypes != null )
					return Scope.Profile.GetTypeIssues( Scope.Presenter._internalType );

				return Scope.Profile.GetFilterIssues( Filter );
			}
		}

        #endregion
	}
}
