/*
 * Drives a memory profiler's type-details page. It holds either one managed type or one instance
 * filter, and setting one clears the other. It builds a comparison result for that type or filter
 * and passes it to an instances list, a call-stacks browser, a root-paths browser, an optional
 * root graph and a type-info view. A selection made in any of the three lists is mirrored into the
 * others under the shared selectionSync guard, and selectionSource records which list last drove
 * the selection so it can be applied again after asynchronous reloads. Filter comparisons and
 * instance retrieval run asynchronously, tracked by filterCompareOp and typeCompareOp, and both
 * are cancelled whenever a new type or filter replaces the current one.
 */
namespace Profiler.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Globalization;

    using GaltaVan;
    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Presenters;
    using GaltaVan.Threading;
    using GaltaVan.UI;

    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Memory.Graph;
    using System.Collections;
    using GaltaVan.Profiler;

    internal sealed partial class TypeDetailsPresenter : PresenterBase, ITypeDetailsPresenter, IComparisonView, IDisposable
    {
        /// <summary>
        /// Logger that UpdateTypeDetails uses to record an out-of-memory failure together with the
        /// affected type name.
        /// </summary>
        static readonly Logger log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter" );

        /// <summary>
        /// Raised through OnRefreshed once a new type or filter has been stored, which can be
        /// before an asynchronous filter comparison has finished.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Raised through RaiseDetailsChanged every time UpdateComparisonResult stores a new
        /// comparison result or error text.
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// Applies the current root-path selection again and makes root paths the selection source,
        /// so later reloads restore the selection from that list.
        /// </summary>
        private void typeDetailsView_RootPathsClicked( object sender, EventArgs e )
        {
            ApplyRootPathSelection();
            SetSelectionSource( SelectionSource.RootPaths );
        }

        /// <summary>
        /// Passing false keeps the usual guards, so nothing happens while the session cannot update
        /// or while a selection sync is already running.
        /// </summary>
        private void typeDetailsView_CallStacksClicked( object sender, EventArgs e )
        {
            ApplyCallStackSelection( false );
            SetSelectionSource( SelectionSource.CallStacks );
        }

        /// <summary>
        /// Completes a root-path expansion that ApplyRootPathSelection requested before the graph
        /// rebuild had finished.
        /// </summary>
        private void rootGraphPresenter_GraphBuilt( object sender, RootGraphEventArgs<TypeInstanceId> e )
        {
            if( pendingRootReferrer != null )
                ExpandPendingRootPath( e );
        }

        /// <summary>
        /// The pending request applies only to the graph captured when it was made. If CurrentGraph
        /// has since changed, the request is dropped. If it is the same graph but its root paths
        /// are not reported as collapsed, the request is kept for a later GraphBuilt.
        /// </summary>
        private void ExpandPendingRootPath( RootGraphEventArgs<TypeInstanceId> e )
        {
            if( pendingGraph != null && pendingGraph == rootGraphPresenter.CurrentGraph )
            {
                // Expansion is tried only while the built graph reports its root paths as
                // collapsed.
                if( ( e.Graph.CollapsedContents & CollapsedGraphContents.RootPaths ) != 0 )
                {
                    // Looks up the referrer's node. The pending fields are cleared before the null
                    // check, so the request is used at most once even when the referrer is not in
                    // the graph.
                    GraphNode<TypeInstanceId> node = e.Graph.RootGraph[pendingRootReferrer];
                    pendingGraph = null;
                    pendingRootReferrer = null;
                    if( node != null )
                    {
                        rootGraphPresenter.ExpandRootPath( e.Context, e.Options, e.Graph, node );
                        return;
                    }
                }
            }
            else
            {
                // A newer rebuild replaced the graph this request was made for, so the stale
                // referrer is discarded.
                pendingGraph = null;
                pendingRootReferrer = null;
            }
        }

        private void OnRefreshed()
        {
            this.Raise( Refreshed, EventArgs.Empty );
        }

        /// <summary>
        /// Pushes the session's memory-leak flag and the comparison's call-stack availability to
        /// the views, then reruns ChangeType or ChangeFilter with alwaysUpdate set so the current
        /// result is rebuilt under the new settings. Type and filter exclude each other, so at most
        /// one of the two reruns finds its field set.
        /// </summary>
        protected internal override void ApplyDisplaySettings()
        {
            // Without a session, leak information is hidden in both browsers.
            bool hasMemoryLeaks = false;
            if( Session != null )
                hasMemoryLeaks = Session.HasMemoryLeaks;

            callStacksBrowser.ShowMemLeakInformation = hasMemoryLeaks;
            rootPathsBrowser.ShowMemLeakInformation = hasMemoryLeaks;

            typeDetailsView.HasComparisonCallStacks = Comparison.HasComparisonCallStacks;

            if( this.type != null )
                ChangeType( type, types, true );
            if( this.filter != null )
                ChangeFilter( filter, comparisons, true );
        }

        /// <summary>
        /// Resolves a type held in saved view state against the current session. Returns null when
        /// there is no session, and RestoreViewState then falls back to clearing the type.
        /// </summary>
        ManagedType GetMatchingType( ManagedType findType )
        {
            if( Session == null )
                return null;

            return Session.GetMatchingType( findType, true );
        }

        /// <summary>
        /// Clears the type, its comparison list and any filter through the normal ChangeType path.
        /// When nothing was set, ChangeType detects no change and skips the rebuild.
        /// Heap-utilization visibility and call-stack availability are then taken from the new
        /// session.
        /// </summary>
        protected internal override void SessionChanged()
        {
            SetSingleType( null, null );

            callStacksBrowser.ShowHeapUtilization = ShouldShowHeapUtilization;
            typeDetailsView.HasComparisonCallStacks = Comparison.HasComparisonCallStacks;
        }

        /// <summary>
        /// After the base handling, the retainer presenter is refreshed so it reflects the changed
        /// settings.
        /// </summary>
        protected internal override void PresenterSettingsChanged( PropertyChangedEventArgs args )
        {
            base.PresenterSettingsChanged( args );

            UpdateRetainerPresenter();
        }

        /// <summary>
        /// A filter that depends on analysis results has to be compared again in full, which also
        /// refreshes every dependent view. Otherwise only the retainer and instance presenters need
        /// updating.
        /// </summary>
        protected internal override void RefreshAnalysisDisplay()
        {
            base.RefreshAnalysisDisplay();

            if( this.filter != null && this.filter.RequiresAnalysisResult )
                ChangeFilter( this.filter, this.comparisons, true );
            else
            {
                UpdateRetainerPresenter();
                UpdateTypeInstancesPresenter();
            }
        }

        protected internal override void RefreshLayout()
        {
            base.RefreshLayout();
        }

        /// <summary>
        /// Gets or sets the current filter.
        /// </summary>
        public TypeInstancesFilterDefinition FilterDefinition
        {
            // Setting this passes null comparisons. ChangeFilter counts null as an empty list, so
            // any existing comparison filters are treated as changed.
            get { return this.filter; }
            set { SetFilter( value, null ); }
        }

        /// <summary>
        /// Gets or sets the current managed type.
        /// </summary>
        public ManagedType SingleType
        {
            get { return this.type; }
            // Setting this passes null comparisons, so any existing compared types count as
            // changed, as with FilterDefinition.
            set { SetSingleType( value, null ); }
        }

        /// <summary>
        /// An explicit filter wins. In single-type mode, the filter of the compared result is used.
        /// With neither, or before a single-type result exists, the value is null. OnTypeSelected
        /// passes this to the root-paths browser.
        /// </summary>
        public TypeInstancesFilterDefinition EffectiveFilter
        {
            get
            {
                if( this.filter != null )
                    return this.filter;
                else if( this.type != null )
                {
                    if( comparedSingleType != null )
                    {
                        return comparedSingleType.Filter.Definition;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Switches to filter mode and returns an operation that completes when the comparison is
        /// ready. It completes at once when nothing changed or GetComparedFilter already returns a
        /// result. Otherwise it completes when the asynchronous CompareFilter ends, carrying its
        /// error or an OperationCanceledException when there is neither a result nor an error.
        /// </summary>
        private AsyncOp ChangeFilter( TypeInstancesFilterDefinition newFilter, ICollection<TypeInstancesFilterDefinition> newComparisons, bool alwaysUpdate )
        {
            bool changeComparison = false;

            {
                // Detecting a changed list: the same reference means no change, and a different
                // count means a change. With equal counts, it is a change only if some old entry
                // is missing from the new list. For example, old [A,B] and new [B,A] is no change,
                // while old [A,B] and new [A,C] is a change. When both counts are zero the loop
                // never runs, so a null newComparisons is never dereferenced.
                int newComparisonsCount = 0;
                if( newComparisons != null )
                    newComparisonsCount = newComparisons.Count;

                if( newComparisons != this.comparisons )
                {
                    if( newComparisonsCount == this.comparisons.Count )
                    {
                        for( int i = 0; i < this.comparisons.Count; i++ )
                        {
                            if( !newComparisons.Contains( this.comparisons[i] ) )
                            {
                                changeComparison = true;
                                break;
                            }
                        }
                    }
                    else
                        changeComparison = true;
                }
            }

            // Leaving single-type mode clears the type and its comparison list and forces the
            // update below, even if the filter itself is unchanged.
            if( this.type != null || this.types.Count > 0 )
            {
                this.type = null;
                this.types = ArrayUtilities<ManagedType>.EmptyCollection;
                alwaysUpdate = true;
            }

            // The worker's ActiveOperation is returned to the caller. Each branch below finishes
            // it, directly or from the asynchronous callback.
            ManualAsyncWorker worker = new ManualAsyncWorker();


            if( newFilter != this.filter || changeComparison || alwaysUpdate )
            {
                // Running filter and type operations are cancelled before the new filter is
                // stored.
                AbortFilterCompare();

                this.filter = newFilter;
                if( changeComparison )
                    this.comparisons = CreateReadOnlyFilterList( newComparisons );

                // Results are shown as SingleType when the filter names a single type and as
                // ByType otherwise.
                ComparisonKind comparisonKind = ComparisonKind.ByType;
                if( newFilter != null && newFilter.IsSingleType )
                    comparisonKind = ComparisonKind.SingleType;

                ComparedTypeInfo comparedType;
                
                if( newFilter != null )
                    comparedType = Comparison.GetComparedFilter( newFilter );
                else
                    comparedType = null;

                // A non-null filter with no ready result from GetComparedFilter needs an
                // asynchronous comparison. A null filter goes straight to the else branch with a
                // null result.
                if( comparedType == null && newFilter != null )
                {
                    // Clears the views with a null result first, so data for the previous filter
                    // is not shown while the comparison runs.
                    UpdateComparisonResult( null, null, ComparisonKind.ByType );

                    // The callback decides how the returned operation completes: a result updates
                    // the display with the chosen comparison kind and succeeds, an error is passed
                    // on, and anything else is reported as cancellation.
                    this.filterCompareOp = Comparison.ExecuteAsync<ComparedFilterInfo>(
                        null, delegate( AsyncWorkerBase w )
                    {
                        return Comparison.CompareFilter( newFilter, w );
                    },
                    delegate( AsyncOp<ComparedFilterInfo> op )
                    {
                        if( op.HasResult )
                        {
                            UpdateComparisonResult( op.Result, null, comparisonKind );
                            worker.NotifyFinished( new AsyncResult() );
                        }
                        else if( op.Error != null )
                            worker.NotifyFinished( new AsyncResult( op.Error ) );
                        else
                            worker.NotifyFinished( new AsyncResult( new OperationCanceledException() ) );
                    } );
                    // Binds the filter progress indicator to the running comparison.
                    filterProgress.Operation = filterCompareOp;
                }
                else
                    UpdateComparisonResult( comparedType, null, comparisonKind );

                // Refreshed is raised here in both branches, before any asynchronous comparison
                // has finished.
                OnRefreshed();

                // filterCompareOp was cleared by AbortFilterCompare, so it is null here unless
                // this call started a comparison. In that case, the callback finishes the worker
                // instead.
                if( this.filterCompareOp == null )
                    worker.NotifyFinished( new AsyncResult() );
            }
            else
                worker.NotifyFinished( new AsyncResult() );

            return worker.ActiveOperation;
        }

        public AsyncOp SetFilter( TypeInstancesFilterDefinition newFilter, ICollection<TypeInstancesFilterDefinition> comparisons )
        {
            return ChangeFilter( newFilter, comparisons, false );
        }

        public ComparedTypeInfo ComparedType
        {
            get { return comparedSingleType; }
        }

        /// <summary>
        /// Cancels both the filter comparison and the instance retrieval that UpdateTypeDetails
        /// starts, and clears the fields so later checks see no running operation.
        /// </summary>
        private void AbortFilterCompare()
        {
            if( this.filterCompareOp != null )
            {
                this.filterCompareOp.Cancel();
                this.filterCompareOp = null;
            }

            if( this.typeCompareOp != null )
            {
                this.typeCompareOp.Cancel();
                this.typeCompareOp = null;
            }
        }

        /// <summary>
        /// Single-type counterpart of ChangeFilter. CreateComparedType returns the result
        /// synchronously, so the update happens at once and nothing is returned. The comparison
        /// kind is GCHandles for the GC-handle pseudo type, Arrays for array types, and SingleType
        /// otherwise, including when the type is null.
        /// </summary>
        private void ChangeType( ManagedType newType,
            ICollection<ManagedType> newComparisons, bool alwaysUpdate )
        {

            bool changeComparison = false;
            // Uses the same change test as ChangeFilter. A null list counts as zero entries and is
            // only dereferenced when the old list is non-empty with a matching count.
            int newComparisonsCount =  newComparisons != null ? newComparisons.Count : 0;
            if( newComparisons != this.types )
            {
                if( newComparisonsCount == this.types.Count )
                {
                    for( int i = 0; i < this.types.Count; i++ )
                    {
                        if( !newComparisons.Contains( this.types[i] ) )
                        {
                            changeComparison = true;
                            break;
                        }
                    }
                }
                else
                    changeComparison = true;
            }

            // Leaving filter mode clears the filter and its comparison list and forces the update,
            // even when the type is unchanged.
            if( this.filter != null || this.comparisons.Count > 0 )
            {
                this.filter = null;
                this.comparisons = ArrayUtilities<TypeInstancesFilterDefinition>.EmptyCollection;
                alwaysUpdate = true;
            }

            // Also true when the type is unchanged but the compared types differ, or when a caller
            // such as ApplyDisplaySettings forces a rebuild.
            if( type != newType || changeComparison || alwaysUpdate )
            {
                AbortFilterCompare();

                this.type = newType;
                if( changeComparison )
                    this.types = CreateReadOnlyTypeList( newComparisons );

                ComparedSingleTypeInfo comparedType =
                    Comparison.CreateComparedType( newType );

                ComparisonKind summaryType = ComparisonKind.SingleType;

                if( newType != null )
                {
                    if( newType.IsGCHandlePseudoType )
                        summaryType = ComparisonKind.GCHandles;
                    else if( newType.IsArray )
                        summaryType = ComparisonKind.Arrays;
                }

                UpdateComparisonResult( comparedType, null, summaryType );
                OnRefreshed();
            }
        }

        public void SetSingleType( ManagedType newType, ICollection<ManagedType> newComparisons )
        {
            ChangeType( newType, newComparisons, false );
        }

        public ReadOnlyCollection<ManagedType> TypeSelection
        {
            get { return this.types; }
        }

        public ReadOnlyCollection<TypeInstancesFilterDefinition> ComparedTypeFilters
        {
            get { return this.comparisons; }
        }

        /// <summary>
        /// Wraps the given list as a read-only collection for ComparedTypeFilters and for saved
        /// view state.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition> CreateReadOnlyFilterList( ICollection<TypeInstancesFilterDefinition> newList )
        {
            return CollectionHelpers.ReadOnlyCollections.ToReadOnly<TypeInstancesFilterDefinition>( newList, false );
        }

        /// <summary>
        /// Returns the call-stacks browser.
        /// </summary>
        public IBrowser InstancesPresenter
        {
            get { return callStacksBrowser; }
        }

        IPresenter2 ITypeDetailsPresenter.TypeInstances
        {
            get { return instancesPresenter; }
        }

        public TypeDetailsPresenterSettings TypeDetailsSettings
        {
            get { return settings; }
        }

        internal TypeInstancesPresenter InstancesModel
        {
            get { return instancesPresenter; }
        }

        internal TypeRootPathsBrowser RootPathsBrowser
        {
            get { return rootPathsBrowser; }
        }

        /// <summary>
        /// Snapshots the type or filter with their comparison lists, plus each browser's selection,
        /// sort field, zero-stack hiding and expansion settings. The root path is stored as an
        /// entry, and the call stack as an index into the browser's list.
        /// </summary>
        public override IInstanceSelection CaptureViewState()
        {
            PresenterViewState viewState = new PresenterViewState();
            viewState.Type = this.SingleType;
            viewState.Types = this.TypeSelection;
            viewState.Filter = this.FilterDefinition;
            viewState.Filters = this.ComparedTypeFilters;

            viewState.SelectedRootPath = this.rootPathsBrowser.SelectedEntry;

            viewState.RootPathSettings = this.rootPathsBrowser.Settings.Clone();
            viewState.RootPathHideZeroSortStacks = rootPathsBrowser.HideZeroSortStacks;
            viewState.RootPathSortField = rootPathsBrowser.CurrentSortField;

            viewState.SelectedCallStackIndex = callStacksBrowser.SelectedIndex;

            viewState.CallStacksHideZeroSortStacks = callStacksBrowser.HideZeroSortStacks;
            viewState.CallStackExpansionMode = callStacksBrowser.CallStackExpansionMode;
            viewState.CallStacksSortField = callStacksBrowser.CurrentSortField;

            return viewState;
        }

        /// <summary>
        /// The snapshot must be a PresenterViewState. A saved type takes priority over a saved
        /// filter. If the type has no match in the current session, the page is cleared. Browser
        /// settings are applied afterwards, so they hold for the entries produced by the new type
        /// or filter.
        /// </summary>
        public override void RestoreViewState( IInstanceSelection state )
        {
            PresenterViewState viewState = state as PresenterViewState;

            if( viewState == null )
                throw new ArgumentException( "Invalid viewState", "viewState" );

            if( viewState.Type != null )
            {
                ManagedType containingType = GetMatchingType( viewState.Type );
                if( containingType != null )
                    SetSingleType( containingType, viewState.Types );
                else
                    SetSingleType( null, null );
            }
            else if( viewState.Filter != null )
                SetFilter( viewState.Filter, viewState.Filters );
            else
                SetSingleType( null, null );

            // The root-path settings are changed between BeginUpdate and EndUpdate, with EndUpdate
            // in a finally block so the browser leaves update mode even if Assign throws.
            rootPathsBrowser.BeginUpdate();
            try
            {
                rootPathsBrowser.Settings.Assign( viewState.RootPathSettings );
                rootPathsBrowser.HideZeroSortStacks = viewState.RootPathHideZeroSortStacks;
                rootPathsBrowser.CurrentSortField = viewState.RootPathSortField;
            }
            finally
            {
                rootPathsBrowser.EndUpdate();
            }

            callStacksBrowser.BeginUpdate();
            callStacksBrowser.CurrentSortField = viewState.CallStacksSortField;
            callStacksBrowser.HideZeroSortStacks = viewState.CallStacksHideZeroSortStacks;
            callStacksBrowser.CallStackExpansionMode = viewState.CallStackExpansionMode;
            callStacksBrowser.EndUpdate();

            // The call-stack index is set after EndUpdate, once the new sort field and expansion
            // mode are in effect for the list.
            callStacksBrowser.SelectedIndex = viewState.SelectedCallStackIndex;
        }

        /// <summary>
        /// Makes the selected root path drive the other views. Nothing is done while the session
        /// cannot update, while another sync is in progress, or while root paths are still loading.
        /// The path's instances filter the instance list, rebuild the graph and select the matching
        /// call stack.
        /// </summary>
        private void ApplyRootPathSelection()
        {
            if( SessionPresenter.CanUpdate() && !selectionSync.IsUpdating && !rootPathsBrowser.RetrievingEntries )
            {
                TypeRootPathInfo rootPathInfo;
                ICollection<TypeInstanceId> ids;
                using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
                {
                    rootPathInfo = this.rootPathsBrowser.SelectedEntry;

                    // CanUpdate is checked again inside the update scope. If it now fails or
                    // nothing is selected, only the message is cleared.
                    if( SessionPresenter.CanUpdate() && rootPathInfo != null )
                    {
                        ids = rootPathInfo.GetInstances();
                        instancesPresenter.FilterByIds( ids );

                        if( this.rootGraphPresenter != null )
                        {
                            rootGraphPresenter.RebuildGraph( ids );
                            // Records the path's root referrer and the graph just rebuilt.
                            // ExpandPendingRootPath expands that path once GraphBuilt reports this
                            // same graph.
                            pendingRootReferrer = ( ( RootPath<ManagedType> )rootPathInfo.RootPath ).RootReferrer;
                            pendingGraph = rootGraphPresenter.CurrentGraph;
                        }

                        SelectCallStack( ids );
                    }

                    typeDetailsView.RootPathMessage = null;
                }
            }
        }

        /// <summary>
        /// Makes the selected instances drive the other views: the root path and call stack shared
        /// by all of them are selected, and the graph is rebuilt around them.
        /// </summary>
        private void ApplyInstanceSelection()
        {
            if( SessionPresenter.CanUpdate() && !selectionSync.IsUpdating )
            {
                TypeInstanceId[] ids;
                using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
                {
                    ids = instancesPresenter.GetSelectedInstanceIds();

                    SelectRootPath( ids );
                    SelectCallStack( ids );
                    if( this.rootGraphPresenter != null )
                        rootGraphPresenter.RebuildGraph( ids );
                }
            }
        }

        /// <summary>
        /// Makes the selected call stack drive the other views. Because &amp;&amp; binds tighter
        /// than ||, force skips both guards, but CanUpdate is still checked inside. The matching
        /// instances filter the instance list, select a root path and rebuild the graph.
        /// </summary>
        private void ApplyCallStackSelection( bool force )
        {
            if( force || SessionPresenter.CanUpdate() && !selectionSync.IsUpdating )
            {
                ComparedInstanceSetCallStack callStack;
                int expansionMode;
                InstanceSet instances;
                using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
                {
                    callStack = callStacksBrowser.SelectedEntry;
                    if( SessionPresenter.CanUpdate() )
                    {
                        if( callStack != null )
                        {
                            expansionMode = callStacksBrowser.CallStackExpansionMode;
                            instances = CreateCallStackInstanceSet( callStack.CallStack, expansionMode );
                            instancesPresenter.FilterByIds( instances );
                            SelectRootPath( instances );
                            if( this.rootGraphPresenter != null )
                                rootGraphPresenter.RebuildGraph( instances );
                        }
                        else
                            instancesPresenter.FilterByCallStack( null, 0 );
                    }

                    typeDetailsView.CallStackMessage = null;
                }
            }
        }

        /// <summary>
        /// Builds the set of retrieved instances whose allocation call stack equals the given one
        /// under the expansion mode and the session's function visibility. The set stays empty
        /// while instanceIds is null, before OnTypeSelected has stored retrieved ids, or when
        /// callStack is null. Each call scans every retrieved id.
        /// </summary>
        private InstanceSet CreateCallStackInstanceSet( CallStack callStack, int expansionMode )
        {
            ProfilerComparison comparison = Comparison;
            InstanceSet instances = comparison.CreateInstanceSet();

            if( instanceIds != null )
            {
                ProfilerSession profilerSession = Session;
                FunctionVisibilityLevel visibilityLevel = SessionPresenter.GetFunctionVisibility();

                int count = instanceIds.Count;
                for( int i = 0; i < count; i++ )
                {
                    TypeInstanceId id = instanceIds[i];
                    TypeInstance instance = comparison.GetTypeInstance( id );
                    CallStack instanceCallStack = instance.CallStack;
                    if( instanceCallStack != null && callStack != null
                        && profilerSession.CallStacksEquals( callStack, instanceCallStack, expansionMode, visibilityLevel ) )
                    {
                        instances.Add( id );
                    }
                }
            }

            return instances;
        }

        /// <summary>
        /// Records the source and enables the filter button of each other list that has a selected
        /// entry and is not loading. For example, with call stacks as the source and a root path
        /// selected, only the root-path filter is enabled.
        /// </summary>
        private void SetSelectionSource( SelectionSource source )
        {
            selectionSource = source;
            typeDetailsView.CallStackFilterEnabled = source != SelectionSource.CallStacks
                && callStacksBrowser.SelectedEntry != null && !callStacksBrowser.RetrievingEntries;
            typeDetailsView.RootPathFilterEnabled = source != SelectionSource.RootPaths
                && rootPathsBrowser.SelectedEntry != null && !rootPathsBrowser.RetrievingEntries;
        }

        /// <summary>
        /// Selects the root path shared by all given instances. A browser that is still loading has
        /// its selection and message cleared instead. An empty id set leaves the selection
        /// unchanged. NotFound and Multiple show a message and clear the selection, because
        /// FindRootPath returns null for them.
        /// </summary>
        private void SelectRootPath( IEnumerable<TypeInstanceId> ids )
        {
            TypeRootPathInfo rootPath;
            MatchResult result;
            string message;
            // The update scope stops rootPathsBrowser_SelectedEntryChanged from feeding this
            // selection back into the other views.
            using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
            {
                if( rootPathsBrowser.RetrievingEntries )
                {
                    typeDetailsView.RootPathMessage = null;
                    rootPathsBrowser.SelectedEntry = null;
                }
                else
                {
                    result = FindRootPath( ids, out rootPath );
                    message = null;
                    switch( result )
                    {
                        case MatchResult.NotFound:
                            message = ProfilerTexts.RootPathNotFound;
                            break;
                        case MatchResult.Multiple:
                            message = ProfilerTexts.MultipleRootPaths;
                            break;
                        case MatchResult.Empty:
                            message = null;
                            break;
                        case MatchResult.Found:
                            message = null;
                            break;
                    }

                    typeDetailsView.RootPathMessage = message;
                    if( result != MatchResult.Empty )
                        rootPathsBrowser.SelectedEntry = rootPath;
                }
            }
        }

        /// <summary>
        /// Selects the call stack shared by all given instances and shows a message for
        /// NoCallStacks, NotFound or Multiple. Any result except Empty assigns the found entry,
        /// which is null in those three cases and so clears the selection.
        /// </summary>
        private void SelectCallStack( IEnumerable<TypeInstanceId> ids )
        {
            ComparedInstanceSetCallStack callStack;
            MatchResult result;
            using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
            {
                result = FindCallStack( ids, out callStack );
                switch( result )
                {
                    case MatchResult.NoCallStacks:
                        typeDetailsView.CallStackMessage = ProfilerTexts.NoCallStacks;
                        break;
                    case MatchResult.NotFound:
                        typeDetailsView.CallStackMessage = ProfilerTexts.CallStackNotFound;
                        break;
                    case MatchResult.Multiple:
                        typeDetailsView.CallStackMessage = ProfilerTexts.MultipleCallStacks;
                        break;
                    case MatchResult.Empty:
                        typeDetailsView.CallStackMessage = null;
                        break;
                    case MatchResult.Found:
                        typeDetailsView.CallStackMessage = null;
                        break;
                }

                if( result != MatchResult.Empty )
                    callStacksBrowser.SelectedEntry = callStack;
            }
        }

        /// <summary>
        /// Empty means no ids. The first id sets Found, a missing instance lowers Found to
        /// NotFound, and a second distinct stack gives Multiple and stops. A common stack that the
        /// browser lists turns the result into Found. For example, ids [a, missing, b] where a and
        /// b share a stack go Found, NotFound, NotFound, and end as Found. If the browser does not
        /// list the stack, the result can be Found with a null entry.
        /// </summary>
        private MatchResult FindCallStack( IEnumerable<TypeInstanceId> ids, out ComparedInstanceSetCallStack callStack )
        {
            callStack = null;
            if( !HasCallStacks )
                return MatchResult.NoCallStacks;

            MatchResult result = MatchResult.Empty;
            CallStack commonCallStack = null;
            TypeInstance instance;
            foreach( TypeInstanceId id in ids )
            {
                if( result == MatchResult.Empty )
                    result = MatchResult.Found;

                instance = Comparison.GetTypeInstance( id );
                if( instance == null )
                {
                    if( result == MatchResult.Found )
                        result = MatchResult.NotFound;
                }
                else if( commonCallStack == null )
                    commonCallStack = instance.CallStack;
                else if( !Session.CallStacksEquals( commonCallStack, instance.CallStack,
                    callStacksBrowser.CallStackExpansionMode, callStacksBrowser.FunctionVisibility ) )
                {
                    result = MatchResult.Multiple;
                    commonCallStack = null;
                    break;
                }
            }

            if( commonCallStack != null )
            {
                callStack = callStacksBrowser.FindCallStack( commonCallStack );
                if( callStack != null )
                    result = MatchResult.Found;
            }

            return result;
        }

        /// <summary>
        /// Every id must belong to some root-path entry, and all to the same entry, compared by
        /// reference. For example, ids in P and P give Found with P, ids in P and Q give Multiple
        /// with null, and an id in no entry gives NotFound at once.
        /// </summary>
        private MatchResult FindRootPath( IEnumerable<TypeInstanceId> ids, out TypeRootPathInfo rootPath )
        {
            rootPath = null;
            MatchResult result = MatchResult.Empty;
            TypeRootPathInfo instanceRootPath;
            foreach( TypeInstanceId id in ids )
            {
                if( result == MatchResult.Empty )
                    result = MatchResult.Found;

                instanceRootPath = this.rootPathsBrowser.FindRootPathWithInstance( id );
                if( instanceRootPath == null )
                {
                    result = MatchResult.NotFound;
                    rootPath = null;
                    break;
                }

                if( rootPath == null )
                    rootPath = instanceRootPath;
                else if( rootPath != instanceRootPath )
                {
                    result = MatchResult.Multiple;
                    rootPath = null;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets every dependent view for the current comparison result, then starts retrieving
        /// its instances asynchronously. OnTypeSelected completes root paths and instances when the
        /// ids arrive. Stored ids and root paths are cleared first, so CreateCallStackInstanceSet
        /// cannot use ids of the previous type while retrieval runs.
        /// </summary>
        void UpdateTypeDetails( ComparisonKind comparedDetailsType )
        {
            ComparedTypeInfo comparedType = this.comparedSingleType;

            try
            {
                // Cancels an instance retrieval still running for the previous result.
                if( typeCompareOp != null )
                {
                    typeCompareOp.Cancel();
                    typeCompareOp = null;
                }

                UpdateRetainerPresenter();
                UpdateTypeInstancesPresenter();

                _ = this.HeldInfo;

                using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
                {
                    this.instanceIds = null;
                    callStacksBrowser.Type = null;
                    rootPathsBrowser.SetInstances( null, null );
                    // The instances presenter first gets the result without ids. OnTypeSelected
                    // passes the ids once retrieval finishes.
                    instancesPresenter.SetComparison( comparedType, null, comparedDetailsType );

                    ComparedSingleTypeInfo singleTypeInfo = comparedType as ComparedSingleTypeInfo;
                    typeInfoView.TypeInfo = singleTypeInfo != null ? singleTypeInfo.TypeInfo : null;

                    // Instance counts and filter details are shown only for ByType comparisons.
                    typeDetailsView.ShowInstanceCounts = comparedDetailsType == ComparisonKind.ByType;
                    typeDetailsView.ShowFilterDetails = comparedDetailsType == ComparisonKind.ByType;
                    if( this.rootGraphPresenter != null )
                        ( ( GraphBase<TypeInstanceId> )this.rootGraphPresenter ).FocusedInstance = TypeInstanceId.Empty;

                    if( comparedType != null )
                    {
                        // Only a successful retrieval reaches OnTypeSelected. A cancelled or
                        // failed one leaves root paths and instances empty.
                        typeCompareOp = Comparison.ExecuteAsync<IList<TypeInstanceId>>( new OperationInfo( "Retrieving instances" ),
                            delegate( AsyncWorkerBase worker )
                        {
                            return Comparison.GetInstances( comparedType.Filter, true, worker );
                        },
                        delegate( AsyncOp<IList<TypeInstanceId>> op )
                        {
                            if( op.HasResult )
                                OnTypeSelected( op.Result, comparedDetailsType );
                        } );
                        instancesProgress.Operation = typeCompareOp;

                        // When the browser already holds this filter, entries are re-retrieved
                        // explicitly instead of assigning the same Type again.
                        this.callStacksBrowser.ShowDispose = comparedType.HasDisposeInfo;
                        if( callStacksBrowser.Type != comparedType.Filter )
                            callStacksBrowser.Type = comparedType.Filter;
                        else
                            callStacksBrowser.RetrieveAndUpdateEntries();
                    }
                }
            }
            catch( OutOfMemoryException oe )
            {
                // Without a compared type there is no error message to show, so the exception
                // propagates. Otherwise UpdateComparisonResult re-enters this method with a null
                // result, which starts no retrieval.
                if( comparedType == null )
                    throw;

                log.Error( "OutOfMemoryException caught in UpdateTypeDetails for " + comparedType.FullName, oe );
                UpdateComparisonResult( null, "Not enough memory to retrieve Type information.", comparedDetailsType );
            }
            catch( Exception e )
            {
                // Fatal exceptions always propagate. Other exceptions are reported and turned into
                // an error message on the page when a type was shown.
                if( ExceptionManager.IsFatalException( e ) )
                    throw;

                ExceptionManager.UnexpectedException( e );
                if( comparedType != null )
                    UpdateComparisonResult( null, "An error occured while retrieving Type information.", comparedDetailsType );
            }
        }

        /// <summary>
        /// Stores the retrieved ids and gives them to the root-paths browser and the instances
        /// presenter inside the sync scope, so their selection events are not mirrored. Afterwards
        /// the selection is applied again from the last source list. When the instance list is the
        /// source, instancesPresenter_Updated handles it instead.
        /// </summary>
        void OnTypeSelected( IList<TypeInstanceId> newIds, ComparisonKind comparedDetailsType )
        {
            this.instanceIds = new ReadOnlyCollection<TypeInstanceId>( newIds );

            using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
            {
                rootPathsBrowser.BeginUpdate();
                try
                {
                    // The root-path changes are made between BeginUpdate and EndUpdate, with
                    // EndUpdate in a finally block.
                    this.rootPathsBrowser.ShowDispose = this.comparedSingleType.HasDisposeInfo;
                    this.rootPathsBrowser.SetInstances( this.EffectiveFilter, instanceIds );
                }
                finally
                {
                    rootPathsBrowser.EndUpdate();
                }

                instancesPresenter.SetComparison( this.comparedSingleType, instanceIds, comparedDetailsType );
            }

            if( SessionPresenter.CanUpdate() )
            {
                if( selectionSource == SelectionSource.CallStacks )
                {
                    ApplyCallStackSelection( false );
                    return;
                }

                if( selectionSource == SelectionSource.RootPaths )
                    ApplyRootPathSelection();
            }
        }

        /// <summary>
        /// The single place where a new comparison result or error is stored. It rebuilds the
        /// dependent views, then raises ContentChanged.
        /// </summary>
        void UpdateComparisonResult( ComparedTypeInfo type, string error, ComparisonKind comparedDetailsType )
        {
            this.comparedSingleType = type;

            this.typeDetailsError = error;
            this.UpdateTypeDetails( comparedDetailsType );
            RaiseDetailsChanged( EventArgs.Empty );
        }        

        /// <summary>
        /// Raises the ContentChanged event.
        /// </summary>
        protected void RaiseDetailsChanged( EventArgs e )
        {
            if( this.ContentChanged != null )
                this.ContentChanged( this, e );
        }

        /// <summary>
        /// The type-name row is added only in filter mode. The assembly and hierarchy rows follow
        /// in every mode, and NextRow is called twice after the hierarchy.
        /// </summary>
        void CreateTypeNameDetails( InfoBuilder builder )
        {
            if( filter != null )
            {
                builder.AddDetails( "TypeName" );
                builder.NextRow();
            }

            builder.AddDetails( "Assembly" );
            builder.NextRow();

            builder.AddDetails( "Hierarchy" );
            builder.NextRow();
            builder.NextRow();
        }

        /// <summary>
        /// The first builder gets live and disposed counts, plus deltas when showDelta holds and
        /// undisposed counts with instance details. The second gets the name rows, then new and
        /// removed counts when there is a comparison. Bytes, held counts, allocations, sizes,
        /// per-generation allocations, unreachable data and leak counts follow, each under its own
        /// flag.
        /// </summary>
        void CreateGroupsGridView2ShowColumns( InfoBuilder countsBuilder, InfoBuilder detailsBuilder )
        {
            countsBuilder.AddDetails( "LiveInstancesCount" );
            if( showDelta )
                countsBuilder.AddDetails( "DeltaLiveInstancesCount" );
            countsBuilder.AddDetails( "DisposedInstancesCount" );
            if( showDelta )
                countsBuilder.AddDetails( "DeltaDisposedInstancesCount" );
            if( showInstanceDetails )
            {
                countsBuilder.AddDetails( "UndisposedInstancesCount" );
                countsBuilder.AddDetails( "DeltaUndisposedInstancesCount" );
            }

            CreateTypeNameDetails( detailsBuilder );

            if( HasComparison )
            {
                detailsBuilder.AddDetails( "NewLiveInstancesCount" );
                detailsBuilder.AddDetails( "RemovedLiveInstancesCount" );
                detailsBuilder.NextRow();

                detailsBuilder.AddDetails( "NewDisposedInstancesCount" );
                detailsBuilder.AddDetails( "RemovedDisposedInstancesCount" );
                detailsBuilder.NextRow();
            }

            detailsBuilder.AddDetails( "LiveBytesCount" );
            if( showDelta )
                detailsBuilder.AddDetails( "DeltaLiveBytesCount" );
            detailsBuilder.AddDetails( "HeldInstancesCount" );
            detailsBuilder.AddDetails( "HeldBytesCount" );
            detailsBuilder.NextRow();

            if( showInstanceDetails )
            {
                detailsBuilder.AddDetails( "AllocatedInstancesCount" );
                detailsBuilder.AddDetails( "AllocatedBytesCount" );
                detailsBuilder.NextRow();
            }

            detailsBuilder.AddDetails( "MaxSize" );
            detailsBuilder.AddDetails( "MinSize" );
            detailsBuilder.NextRow();

            if( showAllocations )
            {
                detailsBuilder.AddDetails( "Gen0AllocsCount" );
                detailsBuilder.AddLabeledDetails( "Gen #1", "Gen1AllocsCount" );
                detailsBuilder.AddLabeledDetails( "Gen #2", "Gen2AllocsCount" );
                detailsBuilder.AddLabeledDetails( "Large heap", "LargeAllocsCount" );
                detailsBuilder.NextRow();
            }

            if( ShowUnreachableInfo )
            {
                detailsBuilder.AddDetails( "UnreachableInstancesCount" );
                detailsBuilder.AddDetails( "UnreachableBytesCount" );
                detailsBuilder.NextRow();
            }

            if( showMemoryLeaks )
            {
                detailsBuilder.AddDetails( "MemoryLeakInstancesCount" );
                if( showDelta )
                    detailsBuilder.AddDetails( "DeltaMemoryLeakInstancesCount" );
            }
        }

        /// <summary>
        /// Allocation counts lead the first builder when allocations are shown.
        /// AllocatedInstancesCount is added either there or after the live and unreachable counts,
        /// never in both places, since the second addition requires allocations to be hidden.
        /// </summary>
        void CreateGroupsGridView3ShowColumns( InfoBuilder countsBuilder, InfoBuilder detailsBuilder )
        {
            if( showAllocations )
            {
                countsBuilder.AddDetails( "AllocatedInstancesCount" );
                countsBuilder.AddDetails( "Gen0AllocsCount" );
                countsBuilder.AddLabeledDetails( "Gen #1", "Gen1AllocsCount" );
                countsBuilder.AddLabeledDetails( "Gen #2", "Gen2AllocsCount" );
                countsBuilder.AddLabeledDetails( "Large heap", "LargeAllocsCount" );
                countsBuilder.NextRow();
            }

            countsBuilder.AddDetails( "LiveInstancesCount" );

            if( ShowUnreachableInfo )
            {
                countsBuilder.AddDetails( "UnreachableInstancesCount" );
                countsBuilder.AddDetails( "UnreachableBytesCount" );
            }

            if( !showAllocations && showInstanceDetails )
                countsBuilder.AddDetails( "AllocatedInstancesCount" );

            CreateTypeNameDetails( detailsBuilder );

            detailsBuilder.AddDetails( "NewLiveInstancesCount" );
            if( showRemoved )
                detailsBuilder.AddDetails( "RemovedLiveInstancesCount" );
            if( showDelta )
                detailsBuilder.AddDetails( "DeltaLiveInstancesCount" );
            detailsBuilder.NextRow();

            detailsBuilder.AddDetails( "LiveBytesCount" );
            if( showDelta )
                detailsBuilder.AddDetails( "DeltaLiveBytesCount" );
            detailsBuilder.AddDetails( "HeldBytesCount" );
            if( showInstanceDetails )
                detailsBuilder.AddDetails( "AllocatedBytesCount" );
            detailsBuilder.NextRow();

            detailsBuilder.AddDetails( "HeldInstancesCount" );
            detailsBuilder.AddDetails( "MaxSize" );
            detailsBuilder.AddDetails( "MinSize" );
            detailsBuilder.NextRow();

            // The dispose rows appear only when showDisposeInfo holds, which requires a compared
            // result.
            if( showDisposeInfo )
            {
                detailsBuilder.AddDetails( "DisposedInstancesCount" );
                detailsBuilder.AddDetails( "DeltaDisposedInstancesCount" );
                detailsBuilder.NextRow();

                detailsBuilder.AddDetails( "NewDisposedInstancesCount" );
                detailsBuilder.AddDetails( "RemovedDisposedInstancesCount" );
                if( showInstanceDetails )
                {
                    detailsBuilder.AddDetails( "UndisposedInstancesCount" );
                    detailsBuilder.AddDetails( "DeltaUndisposedInstancesCount" );
                }
                detailsBuilder.NextRow();
            }

            if( showMemoryLeaks )
            {
                detailsBuilder.AddDetails( "MemoryLeakInstancesCount" );
                detailsBuilder.AddDetails( "DeltaMemoryLeakInstancesCount" );
            }
        }

        /// <summary>
        /// Deltas need a comparison. With no compared result yet they count as shown, and with one
        /// they require that result to carry instance information.
        /// </summary>
        bool showDelta
        {
            get
            {
                return HasComparison && (comparedSingleType == null
                    || comparedSingleType.HasInstancesInfo);
            }
        }

        /// <summary>
        /// Uses the same rule as showDelta.
        /// </summary>
        bool showInstancesCount
        {
            get
            {
                return HasComparison && (comparedSingleType == null
                    || comparedSingleType.HasInstancesInfo);
            }
        }

        /// <summary>
        /// Uses the same rule as showDelta.
        /// </summary>
        bool showRemoved
        {
            get
            {
                return HasComparison && (comparedSingleType == null
                    || comparedSingleType.HasInstancesInfo);
            }
        }

        /// <summary>
        /// Uses the same instance-information rule as showDelta but needs no comparison, so it is
        /// true whenever no result exists yet.
        /// </summary>
        bool ShowUnreachableInfo
        {
            get
            {
                return comparedSingleType == null
                    || comparedSingleType.HasInstancesInfo;
            }
        }

        /// <summary>
        /// Unlike the other flags, this one is false when there is no compared result. It also
        /// needs dispose information, dispose tracking and FilterEnabled all at once.
        /// </summary>
        bool showDisposeInfo
        {
            get
            {
                return comparedSingleType != null
                    && comparedSingleType.HasDisposeInfo
                    && HasDisposeTracking
                    && FilterEnabled;
            }
        }

        /// <summary>
        /// Needs heap-utilization display, plus allocation information once a compared result
        /// exists.
        /// </summary>
        bool showAllocations
        {
            get
            {
                return ShouldShowHeapUtilization && (comparedSingleType == null
                    || comparedSingleType.HasAllocationInfo);
            }
        }

        /// <summary>
        /// False without a session; otherwise follows the session's memory-leak flag.
        /// </summary>
        bool showMemoryLeaks
        {
            get
            {
                if( Session == null )
                    return false;

                return Session.HasMemoryLeaks;
            }
        }

        /// <summary>
        /// Releases the managed resources used by the component.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            typeInfoView.Dispose();
            // New delegates built from the same instance and handler method compare equal to the
            // subscribed ones, so these lines remove the existing subscriptions.
            typeDetailsView.RootPathFilterClicked -= new EventHandler( typeDetailsView_RootPathFilterClicked );
            typeDetailsView.CallStackFilterClicked -= new EventHandler( typeDetailsView_CallStackFilterClicked );
            typeDetailsView.InstancesFilterClicked -= new EventHandler( typeDetailsView_InstancesFilterClicked );
            typeDetailsView.ClearFilterClicked -= new EventHandler( typeDetailsView_ClearFilterClicked );

            if( rootGraphPresenter != null )
                rootGraphPresenter.Dispose();

            if( callStacksBrowser != null )
                callStacksBrowser.Dispose();
        }

        /// <summary>
        /// Narrows the display to the selected call stack. Then it forces a full collection, waits
        /// for pending finalizers and collects again, so objects released by those finalizers are
        /// reclaimed as well. The collections run even when no call stack is selected.
        /// </summary>
        private void typeDetailsView_CallStackFilterClicked( object sender, EventArgs e )
        {
            ComparedInstanceSetCallStack callStack = callStacksBrowser.SelectedEntry;
            if( callStack != null )
                FilterByCallStack( callStack.CallStack, callStacksBrowser.CallStackExpansionMode );

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Passes the selected root path to UpdateCallStackPresenter; does nothing when none is
        /// selected.
        /// </summary>
        private void typeDetailsView_RootPathFilterClicked( object sender, EventArgs e )
        {
            TypeRootPathInfo rootPathInfo = this.rootPathsBrowser.SelectedEntry;
            if( rootPathInfo != null )
            {
                UpdateCallStackPresenter( rootPathInfo );
            }
        }        

        /// <summary>
        /// A reload of the instance list is applied again only when that list is the selection
        /// source.
        /// </summary>
        private void instancesPresenter_Updated( object sender, EventArgs e )
        {
            if( selectionSource == SelectionSource.Instances )
                ApplySelection();
        }

        /// <summary>
        /// Before any list has driven the selection, a list finishing its load lets ApplySelection
        /// pick a source.
        /// </summary>
        private void presenter_Loaded( object sender, EventArgs e )
        {
            if( !selectionSource.HasValue )
                ApplySelection();
        }

        /// <summary>
        /// A change made by the user, outside a sync and after the browser has loaded, drives the
        /// other views. The selected flag is updated on every change, including those made during a
        /// sync.
        /// </summary>
        private void callStacksBrowser_SelectedEntryChanged( object sender, EventArgs e )
        {
            if( !selectionSync.IsUpdating && callStacksBrowser.IsLoaded )
            {
                ApplyCallStackSelection( false );
                SetSelectionSource( SelectionSource.CallStacks );
            }

            ComparedInstanceSetCallStack callStack = callStacksBrowser.SelectedEntry;
            bool hasSelection = callStack != null;
            typeDetailsView.CallStackSelected = hasSelection;
        }

        /// <summary>
        /// The previous selection is restored inside the sync scope, so the change handler does not
        /// apply it. If call stacks are the source, it is then applied once explicitly. The event
        /// args are then told the selection was restored.
        /// </summary>
        private void callStacksBrowser_EntriesUpdated( object sender, EntriesUpdatedEventArgs<ComparedInstanceSetCallStack> e )
        {
            using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
            {
                if( selectionSource == SelectionSource.CallStacks )
                    callStacksBrowser.SelectedEntry = e.GetRestoredEntry();
            }

            if( selectionSource == SelectionSource.CallStacks )
                ApplySelection();
            e.SetSelectionRestored( true );
        }

        /// <summary>
        /// With no source yet, the first loaded list in the order instances, root paths, call
        /// stacks becomes the source. If none has loaded, nothing happens. The chosen source's
        /// selection is applied, and the filter buttons are updated.
        /// </summary>
        private void ApplySelection()
        {
            if( !selectionSource.HasValue )
            {
                if( instancesPresenter.IsLoaded )
                    selectionSource = SelectionSource.Instances;
                else if( rootPathsBrowser.IsLoaded )
                    selectionSource = SelectionSource.RootPaths;
                else if( callStacksBrowser.IsLoaded )
                    selectionSource = SelectionSource.CallStacks;
            }

            if( selectionSource.HasValue )
            {
                switch( selectionSource.Value )
                {
                    case SelectionSource.CallStacks:
                        ApplyCallStackSelection( false );
                        break;
                    case SelectionSource.Instances:
                        ApplyInstanceSelection();
                        break;
                    case SelectionSource.RootPaths:
                        ApplyRootPathSelection();
                        break;
                }

                SetSelectionSource( selectionSource.Value );
            }
        }

        /// <summary>
        /// A change made outside a sync drives the other views. The selected flag is updated in
        /// every case.
        /// </summary>
        private void rootPathsBrowser_SelectedEntryChanged( object sender, EventArgs e )
        {
            if( !selectionSync.IsUpdating )
            {
                ApplyRootPathSelection();
                SetSelectionSource( SelectionSource.RootPaths );
            }

            TypeRootPathInfo rootPathInfo = this.rootPathsBrowser.SelectedEntry;
            bool hasSelection = rootPathInfo != null;
            typeDetailsView.RootPathSelected = hasSelection;
        }

        /// <summary>
        /// Same pattern as callStacksBrowser_EntriesUpdated, applied to the root-paths browser.
        /// </summary>
        private void rootPathsBrowser_EntriesUpdated( object sender, EntriesUpdatedEventArgs<TypeRootPathInfo> e )
        {
            using( UpdateHandle updHandle = selectionSync.BeginUpdate() )
            {
                if( selectionSource == SelectionSource.RootPaths )
                    this.rootPathsBrowser.SelectedEntry = e.GetRestoredEntry();
            }

            if( selectionSource == SelectionSource.RootPaths )
                ApplySelection();
            e.SetSelectionRestored( true );
        }

        /// <summary>
        /// Changes made while a sync is running come from this presenter and are ignored.
        /// </summary>
        private void instancesPresenter_SelectionChanged( object sender, EventArgs e )
        {
            if( selectionSync.IsUpdating )
                return;

            ApplyInstanceSelection();
            SetSelectionSource( SelectionSource.Instances );
        }

        /// <summary>
        /// Results from an operation that issuesOp no longer refers to are ignored. The current
        /// operation is cleared, and its issues are shown only when it has a result.
        /// </summary>
        private void OnIssuesFound( AsyncOp<FoundAnalysisIssue[]> op )
        {
            if( op == issuesOp )
            {
                issuesOp = null;
                if( op.HasResult )
                    issuesPresenter.ShowIssues( op.Result );
            }
        }

        /// <summary>
        /// Renderer whose FormatIssue passes every argument to the base implementation.
        /// </summary>
        private sealed class IssueDetailsRenderer : IssueRendererBase
        {
            internal IssueDetailsRenderer( IIssueRendererHost host )
                : base( host )
            {
            }

            public override IIssueDetails FormatIssue( IssueDetailsLevel detailsLevel, IssueLink link, bool includeLinks, IFormatProvider formatProvider )
            {
                return base.FormatIssue( detailsLevel, link, includeLinks, formatProvider );
            }
        }

        /// <summary>
        /// Supplies labels and formatted values for the fields that the grid layout methods add by
        /// name. The session and link mapper are used to render type names and hierarchies with
        /// links.
        /// </summary>
        internal sealed class TypeDetailsFormatter : InfoBuilder
        {
            private readonly ProfilerSession session;
            private readonly ComparedTypeInfo comparedType;
            private readonly LinkMapper linkMapper;

            public TypeDetailsFormatter( ProfilerSession session, ComparedTypeInfo comparedType, TimeSpan duration, LinkMapper linkMapper, bool showPerSecond, bool showPercent )
                : base( comparedType, duration, showPerSecond, showPercent )
            {
                this.session = session;
                this.comparedType = comparedType;
                this.linkMapper = linkMapper;
            }

            /// <summary>
            /// Only these three fields get labels here; every other field uses the base label.
            /// </summary>
            protected override string LocalizeLabel( string field )
            {
                switch( field )
                {
                    case "Assembly":
                        return "Assembly";
                    case "Hierarchy":
                        return "Derived from";
                    case "ArrayUsage":
                        return "Array usage";
                }

                return base.LocalizeLabel( field );
            }

            /// <summary>
            /// Without a compared result every field shows "?". Fields not handled here use the
            /// base formatting.
            /// </summary>
            protected override FormattedText FormatValue( string field, CultureInfo culture )
            {
                if( comparedType == null )
                    return FormattedText.FromPlain( "?" );

                switch( field )
                {
                    // Shows the unknown-assembly text as soon as any type lacks an assembly, and
                    // the multiple-assemblies text when types come from different assemblies. An
                    // empty type list also gives the unknown text.
                    case "Assembly":
                        {
                            ManagedAssembly assembly = null;
                            foreach( ManagedType type in comparedType.Types )
                            {
                                if( type.Assembly == null )
                                    return FormattedText.FromPlain( ProfilerTexts.UnknownAssembly );

                                if( assembly == null )
                                    assembly = type.Assembly;
                                else if( assembly != type.Assembly )
                                    return FormattedText.FromPlain( ProfilerTexts.MultipleAssemblies );
                            }

                            return FormattedText.FromPlain( assembly != null ? assembly.FullName : ProfilerTexts.UnknownAssembly );
                        }
                    // More than one distinct type shows "<Multiple>". An empty type list passes
                    // null to TypeNameText.
                    case "TypeName":
                        {
                            ManagedType singleType = null;
                            foreach( ManagedType type in comparedType.Types )
                            {
                                if( singleType == null )
                                    singleType = type;
                                else if( singleType != type )
                                    return FormattedText.FromPlain( "<Multiple>" );
                            }

                            return DisplayNames.TypeNameText( singleType, session, linkMapper );
                        }
                    // Uses the same single-type rule as TypeName, with the multiple-base-types
                    // text for mixed types.
                    case "Hierarchy":
                        {
                            ManagedType singleType = null;
                            foreach( ManagedType type in comparedType.Types )
                            {
                                if( singleType == null )
                                    singleType = type;
                                else if( singleType != type )
                                    return FormattedText.FromPlain( ProfilerTexts.MultipleBaseTypes );
                            }

                            return DisplayNames.HierarchyText( singleType, session, linkMapper );
                        }
                    // Per-second mode divides by the duration, so 1,200 instances over 60 seconds
                    // show as 20.00 with format N2.
                    case "AllocatedInstancesCount":
                        if( ShowPerSecond )
                        {
                            double? perSecond = comparedType.AllocatedInstancesCount / Duration.TotalSeconds;
                            return FormattedText.FromPlain( NumberFormatter.FormatNumber( perSecond, "N2", culture ) );
                        }

                        return FormattedText.FromPlain( NumberFormatter.FormatCount( comparedType.AllocatedInstancesCount, culture ) );
                    case "AllocatedBytesCount":
                        // Per-second bytes use format N1. Otherwise the value is formatted as a
                        // byte count.
                        if( ShowPerSecond )
                        {
                            double? perSecond = comparedType.AllocatedBytesCount / Duration.TotalSeconds;
                            return FormattedText.FromPlain( NumberFormatter.FormatNumber( perSecond, "N1", culture ) );
                        }

                        return FormattedText.FromPlain( NumberFormatter.FormatByteCount( comparedType.AllocatedBytesCount, culture ) );
                    // The four generation counters share the formatting below. Percent mode takes
                    // priority over per-second mode.
                    case "Gen0AllocsCount":
                    case "Gen1AllocsCount":
                    case "Gen2AllocsCount":
                    case "LargeAllocsCount":
                        {
                            int? allocsCount = null;
                            switch( field )
                            {
                                case "Gen0AllocsCount":
                                    allocsCount = comparedType.Gen0AllocsCount;
                                    break;
                                case "Gen1AllocsCount":
                                    allocsCount = comparedType.Gen1AllocsCount;
                                    break;
                                case "Gen2AllocsCount":
                                    allocsCount = comparedType.Gen2AllocsCount;
                                    break;
                                case "LargeAllocsCount":
                                    allocsCount = comparedType.LargeAllocsCount;
                                    break;
                            }

                            if( ShowPercent )
                            {
                                double? fraction;
                                // The percentage is relative to all allocated instances and is
                                // null when that count is zero. For example, 30 Gen #1 allocations
                                // out of 120 give a fraction of 0.25.
                                if( comparedType.AllocatedInstancesCount == 0 )
                                    fraction = null;
                                else
                                    fraction = ( double? )allocsCount / comparedType.AllocatedInstancesCount;

                                return FormattedText.FromPlain( NumberFormatter.FormatPercent( fraction, culture ) );
                            }

                            if( ShowPerSecond )
                            {
                                double? perSecond = allocsCount / Duration.TotalSeconds;
                                return FormattedText.FromPlain( NumberFormatter.FormatNumber( perSecond, "N1", culture ) );
                            }

                            return FormattedText.FromPlain( NumberFormatter.FormatCount( allocsCount, culture ) );
                        }
                    // Shows "?" when the slot count is unknown and "(empty)" for zero or fewer
                    // slots. Otherwise it shows the share of used slots, so 30 used of 120 gives
                    // 25.0% followed by the two counts.
                    case "ArrayUsage":
                        {
                            if( !comparedType.ArrayComponentsCount.HasValue )
                                return FormattedText.FromPlain( "?" );

                            int componentsCount = comparedType.ArrayComponentsCount.Value;
                            if( componentsCount <= 0 )
                                return FormattedText.FromPlain( "(empty)" );

                            int usedCount = comparedType.UsedArrayComponentsCount.Value;
                            return FormattedText.FromPlain( string.Format( Culture.Current,
                                "{0:P1} ({1:N0} of {2:N0} slots in use)",
                                (double)usedCount / componentsCount, usedCount, componentsCount ) );
                        }
                    // Both held fields are formatted by the base only when HeldInstancesCount is
                    // known; otherwise they show "?".
                    case "HeldInstancesCount":
                    case "HeldBytesCount":
                        if( comparedType.HeldInstancesCount.HasValue )
                            return base.FormatValue( field, culture );

                        return FormattedText.FromPlain( "?" );
                    default:
                        return base.FormatValue( field, culture );
                }
            }
        }

        private sealed partial class PresenterViewState : IInstanceSelection
        {
            /// <summary>
            /// Empty when neither a type nor a filter is saved. Comparison lists, browser settings
            /// and selections do not count.
            /// </summary>
            public override bool IsEmpty
            {
                get { return Filter == null && Type == null; }
            }
        }
    }
}
