/*
 * Shows detailed information for either a selected managed type or a type-instances filter
 * definition within a comparison. The two selections live in m_manualType and m_selectedType.
 * Choosing either one starts a retrieval, and when the result arrives SetSelectedTypeInfo stores
 * the ComparedTypeInfo, updates the details and raises InfoChanged. A root-paths browser and a
 * call-stacks browser sit beside the instances presenter. Their selection changes can apply a
 * filter, and changes to their entries or settings clear a filter that is active. View state
 * captures and restores the selection together with both browsers' sort and visibility settings.
 * The Add*Fields methods choose which rows the summary and details tables show, using capability
 * flags that combine comparison-level flags with the loaded info.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

using R;
using X;

namespace App.Views
{
    /// <summary>
    /// Manages the sub-view for user's type-related controls and grids.
    /// </summary>
    internal sealed partial class TypeDetailsPresenter2 : ComparisonPresenter, ITypeDetailsPresenter, IBrowserPresenter, IDisposable
    {
        public event EventHandler FilterChanged;

        public event EventHandler InfoChanged;

        /// <summary>
        /// Raises FilterChanged through the base RaiseEvent helper with empty arguments.
        /// </summary>
        private void RaiseFilterChanged( )
        {
            RaiseEvent( FilterChanged, EventArgs.Empty );
        }

        /// <summary>
        /// The base class handles the change first, so ApplyPresenterSettings reads settings that
        /// the base has already processed.
        /// </summary>
        protected internal override void PresenterSettingsChanged( PropertyChangedEventArgs e )
        {
            base.PresenterSettingsChanged( e );
            ApplyPresenterSettings();
        }

        /// <summary>
        /// If a filter definition is selected and it needs an analysis result, its filtered info is
        /// requested again with the flag set to true. Otherwise any pending retrieval is cancelled
        /// and reset.
        /// </summary>
        protected internal override void OnClosing()
        {
            base.OnClosing();

            if( m_selectedType != null && m_selectedType.RequiresAnalysisResult )
                RetrieveFilteredTypeInfo( m_selectedType, m_selectedDefinitions, true );
            else
                CancelAndResetFilteredTypeInfoRetrieve();
        }

        protected internal override void OnActivated()
        {
            base.OnActivated();
        }

        /// <summary>
        /// Reads the selected filter definition. Assigning goes through ApplyFilter with no
        /// additional definitions.
        /// </summary>
        public TypeInstancesFilterDefinition Filter
        {
            get
            {
                return m_selectedType;
            }

            set
            {
                ApplyFilter( value, null );
            }
        }

        /// <summary>
        /// Reads the manually selected managed type, not the filter definition. Assigning goes
        /// through SetSelectedType with no additional types.
        /// </summary>
        public ManagedType SelectedType
        {
            get
            {
                return m_manualType;
            }

            set
            {
                SetSelectedType( value, null );
            }
        }

        /// <summary>
        /// An explicit filter definition wins. Otherwise, when a managed type was chosen and its
        /// info has arrived, the definition carried by that info is returned. A type whose info is
        /// still pending gives null.
        /// </summary>
        public TypeInstancesFilterDefinition SelectedDefinition
        {
            get
            {
                if( m_selectedType != null )
                    return m_selectedType;
                else if( m_manualType != null && m_selectedTypeInfo != null )
                    return m_selectedTypeInfo.Filter.Definition;
                else
                    return null;
            }
        }

        /// <summary>
        /// Applies the filter definition used for showing detailed information.
        /// </summary>
        /// <param name="value">The filter definition used to show detailed information.</param>
        public void ApplyFilter( TypeInstancesFilterDefinition value, ICollection<TypeInstancesFilterDefinition> additionalDefinitions )
        {
            // Passes false as the last argument; OnClosing is the only caller shown that passes
            // true.
            RetrieveFilteredTypeInfo( value, additionalDefinitions, false );
        }

        public ComparedTypeInfo SelectedTypeInfo
        {
            get
            {
                return m_selectedTypeInfo;
            }
        }

        /// <summary>
        /// Each operation is cancelled and its field cleared separately, because either one, both
        /// or neither may be in flight. Clearing the field makes later null checks see that nothing
        /// is pending.
        /// </summary>
        private void CancelFilteredFilterInfoRetrieve( )
        {
            if( m_selectedFilterInfoOp != null )
            {
                m_selectedFilterInfoOp.Cancel();
                m_selectedFilterInfoOp = null;
            }
            if( m_filteredSnapshotSeriesOp != null )
            {
                m_filteredSnapshotSeriesOp.Cancel();
                m_filteredSnapshotSeriesOp = null;
            }
        }

        /// <summary>
        /// Sets the type used for showing detailed information.
        /// </summary>
        /// <param name="value">The type used to show detailed information.</param>
        public void SetSelectedType( ManagedType value, ICollection<ManagedType> additionalTypes )
        {
            // Delegates to RetrieveTypes with false, the same form ApplyFilter uses for
            // definitions.
            RetrieveTypes( value, additionalTypes, false );
        }

        public ReadOnlyCollection<ManagedType> AvailableTypes
        {
            get
            {
                return m_selectedTypes;
            }
        }

        public ReadOnlyCollection<TypeInstancesFilterDefinition> FilterDefinitions
        {
            get
            {
                return m_selectedDefinitions;
            }
        }

        /// <summary>
        /// Wraps the caller's collection with ArrayHelper.AsReadOnly, passing false as the second
        /// argument.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition> GetAdditionalDefinitions( ICollection<TypeInstancesFilterDefinition> definitions )
        {
            return ArrayHelper.AsReadOnly( definitions, false );
        }

        #region Public Properties

        public ICallStackBrowser CallStacksBrowser
        {
            get
            {
                return m_instSetCallStacksBrowser;
            }
        }

        /// <summary>
        /// Explicit interface implementation: the instances presenter serves as the command host
        /// for this details view.
        /// </summary>
        ICommandHost ITypeDetailsPresenter.CommandHost
        {
            get
            {
                return m_instancesPresenter;
            }
        }

        public TypeDetailsPresenterSettings DetailsSettings
        {
            get
            {
                return m_detailsSettings;
            }
        }

        internal PresenterBase InstancesPresenter
        {
            get { return m_instancesPresenter; }
        }

        internal TypeRootPathsBrowser TypeRootPathsBrowser
        {
            get { return m_rootPathsBrowser; }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Saves both selection forms with their additional lists, so either one can be restored.
        /// The root-path settings are cloned so that later edits in the browser do not change the
        /// saved state. Sort fields, zero-sort hiding, frame visibility and the selected entries of
        /// both browsers are also recorded.
        /// </summary>
        public override ParentPresenter CreateViewState( )
        {
            var viewState = new TypeDetailsViewState();
            viewState.SelectedType = m_manualType;
            viewState.AdditionalTypes = this.AvailableTypes;

            viewState.SelectedDefinition = m_selectedType;
            viewState.AdditionalDefinitions = this.FilterDefinitions;

            viewState.SelectedRootPath = m_rootPathsBrowser.SelectedEntry;
            viewState.RootPathsSettings = m_rootPathsBrowser.Settings.Clone();
            viewState.HideZeroSortRootPaths = m_rootPathsBrowser.HideZeroSortStacks;
            viewState.RootPathSortMode = m_rootPathsBrowser.CurrentSortField;

            viewState.SelectedCallStackIndex = m_instSetCallStacksBrowser.SelectedIndex;
            viewState.HideZeroSortCallStacks = m_instSetCallStacksBrowser.HideZeroSortStacks;
            viewState.CallStacksFramesVisibility = m_instSetCallStacksBrowser.FramesVisibilityLevel;
            viewState.CallStackSortMode = m_instSetCallStacksBrowser.CurrentSortField;

            return viewState;
        }

        /// <summary>
        /// Throws ArgumentException when the state is null or of another type. The selection is
        /// restored first, then the root-path settings inside BeginUpdate/EndUpdate, then the
        /// call-stack settings. The call-stack index is set last, after EndUpdate, so it applies to
        /// entries already arranged by the restored sort and visibility.
        /// </summary>
        public override void ApplyViewState( ParentPresenter viewState )
        {
            var theViewState = viewState as TypeDetailsViewState;
            if( theViewState == null )
                throw new ArgumentException( "Invalid viewState", "viewState" );

            // A saved managed type takes priority over a saved definition. It is mapped through
            // MapSelectedType, and when no match is found the grids are cleared.
            if( theViewState.SelectedType != null )
            {
                var matchedType = MapSelectedType( theViewState.SelectedType );
                if( matchedType != null )
                {
                    SetSelectedType( matchedType, theViewState.AdditionalTypes );
                }
                else
                {
                    // We could not restore the viewstate, so just clear the grids.
                    SetSelectedType( null, null );
                }
            }
            else if( theViewState.SelectedDefinition != null ) // Can be null if SelectedType is specified...
            {
                ApplyFilter(
                        theViewState.SelectedDefinition,
                        theViewState.AdditionalDefinitions );
            }
            else
            {
                // We could not restore the viewstate, so just clear the grids.
                SetSelectedType( null, null );
            }

            // The try/finally makes sure EndUpdate runs even if Assign or a setter throws, so the
            // browser is not left inside an update.
            m_rootPathsBrowser.BeginUpdate();

            try
            {
                m_rootPathsBrowser.Settings.Assign( theViewState.RootPathsSettings );
                m_rootPathsBrowser.HideZeroSortStacks = theViewState.HideZeroSortRootPaths;
                m_rootPathsBrowser.CurrentSortField = theViewState.RootPathSortMode;
            }
            finally
            {
                m_rootPathsBrowser.EndUpdate();
            }
            m_instSetCallStacksBrowser.BeginUpdate();

            m_instSetCallStacksBrowser.CurrentSortField = theViewState.CallStackSortMode;
            m_instSetCallStacksBrowser.HideZeroSortStacks = theViewState.HideZeroSortCallStacks;
            m_instSetCallStacksBrowser.FramesVisibilityLevel = theViewState.CallStacksFramesVisibility;
            m_instSetCallStacksBrowser.EndUpdate();

            // Applied after EndUpdate so that the index refers to the re-sorted entry list.
            m_instSetCallStacksBrowser.SelectedIndex = theViewState.SelectedCallStackIndex;
        }

        #endregion Public Methods and Operators

        #region Internal Methods

        /// <summary>
        /// Finds the one root path shared by every instance in the instances presenter. An empty
        /// list gives NoInstances. The first instance without a root path gives NotFound. The first
        /// instance whose path differs from the earlier ones gives Ambiguous. In each of these
        /// cases commonRootPath is null. Example: paths P, P, Q for three instances stop at the
        /// third with Ambiguous, while P, P, P gives Found with P.
        /// </summary>
        private RootPathLookupResult PartialTypeOpForInstanceSet( out TypeRootPathInfo commonRootPath )
        {
            commonRootPath = null;
            TypeInstanceId[] instances = m_instancesPresenter.GetInstanceIds();
            RootPathLookupResult result;
            if( instances.Length > 0 )
            {
                result = RootPathLookupResult.Found;

                foreach( TypeInstanceId instance in instances )
                {
                    TypeRootPathInfo commonRootPathTemp =
                        m_rootPathsBrowser.FindRootPathWithInstance( instance );

                    if( commonRootPathTemp == null )
                    {
                        result = RootPathLookupResult.NotFound;
                        commonRootPath = null;
                        return result;
                    }
                    else if( commonRootPath == null )
                    {
                        commonRootPath = commonRootPathTemp;
                    }
                    else if( commonRootPath != commonRootPathTemp )
                    {
                        result = RootPathLookupResult.Ambiguous;
                        commonRootPath = null;
                        return result;
                    }
                }
            }
            else
            {
                result = RootPathLookupResult.NoInstances;
            }

            return result;
        }

        /// <summary>
        /// The info and description are stored before UpdateDetails so the update reads the new
        /// values, and listeners are notified only after the details are rebuilt.
        /// </summary>
        private void SetSelectedTypeInfo( ComparedTypeInfo typeInfo, string description, FilterSource source )
        {
            m_selectedTypeInfo = typeInfo;
            m_filterDescription = description;
            UpdateDetails( source );
            OnInfoChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Raises InfoChanged only when there is at least one subscriber.
        /// </summary>
        protected void OnInfoChanged( EventArgs e )
        {
            if( InfoChanged != null )
                InfoChanged( this, e );
        }

        /// <summary>
        /// Builds the default table layout. AddField calls appear in the order they are called, and
        /// the two-argument form supplies a display label before the key. The summary shows live
        /// and disposed counts, plus their deltas when instance-count deltas exist. The details
        /// start with assembly and hierarchy, and each optional group ends with a separator.
        /// </summary>
        private void AddDefaultFields( CallStackInfoBuilder summaryBuilder, CallStackInfoBuilder detailsBuilder )
        {
            summaryBuilder.AddField( "LiveInstancesCount" );
            if( HasInstanceCountDeltas )
                summaryBuilder.AddField( "DeltaLiveInstancesCount" );
            summaryBuilder.AddField( "DisposedInstancesCount" );
            if( HasInstanceCountDeltas )
                summaryBuilder.AddField( "DeltaDisposedInstancesCount" );
            if( HasLiveBytes )
            {
                summaryBuilder.AddField( "UndisposedInstancesCount" );
                summaryBuilder.AddField( "DeltaUndisposedInstancesCount" );
            }

            detailsBuilder.AddField( "Assembly" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "Hierarchy" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddSeparator();
            if( HasNewAndRemovedData )
            {
                detailsBuilder.AddField( "NewLiveInstancesCount" );
                detailsBuilder.AddField( "RemovedLiveInstancesCount" );
                detailsBuilder.AddSeparator();
                detailsBuilder.AddField( "NewDisposedInstancesCount" );
                detailsBuilder.AddField( "RemovedDisposedInstancesCount" );
                detailsBuilder.AddSeparator();
            }
            detailsBuilder.AddField( "LiveBytesCount" );
            if( HasInstanceCountDeltas )
                detailsBuilder.AddField( "DeltaLiveBytesCount" );
            detailsBuilder.AddSeparator();
            if( HasLiveBytes )
            {
                detailsBuilder.AddField( "AllocatedInstancesCount" );
                detailsBuilder.AddField( "AllocatedBytesCount" );
                detailsBuilder.AddSeparator();
            }
            detailsBuilder.AddField( "MaxSize" );
            detailsBuilder.AddField( "MinSize" );
            detailsBuilder.AddSeparator();
            if( HasGenerationAllocs )
            {
                detailsBuilder.AddField( "Gen0AllocsCount" );
                detailsBuilder.AddField( "Gen #1", "Gen1AllocsCount" );
                detailsBuilder.AddField( "Gen #2", "Gen2AllocsCount" );
                detailsBuilder.AddField( "Large heap", "LargeAllocsCount" );
                detailsBuilder.AddSeparator();
            }
            if( HasUnreachableInfo )
            {
                detailsBuilder.AddField( "UnreachableInstancesCount" );
                detailsBuilder.AddField( "UnreachableBytesCount" );
                detailsBuilder.AddSeparator();
            }
            if( HasMemoryLeakInfo )
            {
                detailsBuilder.AddField( "MemoryLeakInstancesCount" );
                if( HasInstanceCountDeltas )
                    detailsBuilder.AddField( "DeltaMemoryLeakInstancesCount" );
            }
        }

        /// <summary>
        /// Builds the allocation layout. When generation allocation data exists,
        /// AllocatedInstancesCount and the generation counts lead the summary. Otherwise
        /// AllocatedInstancesCount is added after the live and unreachable counts only if
        /// HasLiveBytes is true, so it appears at most once.
        /// </summary>
        private void AddAllocationFields( CallStackInfoBuilder summaryBuilder, CallStackInfoBuilder detailsBuilder )
        {
            if( HasGenerationAllocs )
            {
                summaryBuilder.AddField( "AllocatedInstancesCount" );
                summaryBuilder.AddField( "Gen0AllocsCount" );
                summaryBuilder.AddField( "Gen #1", "Gen1AllocsCount" );
                summaryBuilder.AddField( "Gen #2", "Gen2AllocsCount" );
                summaryBuilder.AddField( "Large heap", "LargeAllocsCount" );
                summaryBuilder.AddSeparator();
            }
            summaryBuilder.AddField( "LiveInstancesCount" );
            if( HasUnreachableInfo )
            {
                summaryBuilder.AddField( "UnreachableInstancesCount" );
                summaryBuilder.AddField( "UnreachableBytesCount" );
            }
            if( !HasGenerationAllocs && HasLiveBytes )
                summaryBuilder.AddField( "AllocatedInstancesCount" );

            detailsBuilder.AddField( "Assembly" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "Hierarchy" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "NewLiveInstancesCount" );
            if( HasRemovedInstances )
                detailsBuilder.AddField( "RemovedLiveInstancesCount" );
            if( HasInstanceCountDeltas )
                detailsBuilder.AddField( "DeltaLiveInstancesCount" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "LiveBytesCount" );
            if( HasInstanceCountDeltas )
                detailsBuilder.AddField( "DeltaLiveBytesCount" );
            if( HasLiveBytes )
                detailsBuilder.AddField( "AllocatedBytesCount" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "MaxSize" );
            detailsBuilder.AddField( "MinSize" );
            detailsBuilder.AddSeparator();
            if( HasDisposeInfo )
            {
                detailsBuilder.AddField( "DisposedInstancesCount" );
                detailsBuilder.AddField( "DeltaDisposedInstancesCount" );
                detailsBuilder.AddSeparator();
                detailsBuilder.AddField( "NewDisposedInstancesCount" );
                detailsBuilder.AddField( "RemovedDisposedInstancesCount" );
                if( HasLiveBytes )
                {
                    detailsBuilder.AddField( "UndisposedInstancesCount" );
                    detailsBuilder.AddField( "DeltaUndisposedInstancesCount" );
                }
                detailsBuilder.AddSeparator();
            }
            if( HasMemoryLeakInfo )
            {
                detailsBuilder.AddField( "MemoryLeakInstancesCount" );
                detailsBuilder.AddField( "DeltaMemoryLeakInstancesCount" );
            }
        }

        /// <summary>
        /// Builds the leak layout. The summary always shows live and leak counts with their deltas,
        /// whatever the capability flags say. The unreachable counts in the details appear only
        /// together with the generation group, under HasGenerationInfo.
        /// </summary>
        private void AddLeakFields( CallStackInfoBuilder summaryBuilder, CallStackInfoBuilder detailsBuilder )
        {
            summaryBuilder.AddField( "LiveInstancesCount" );
            summaryBuilder.AddField( "DeltaLiveInstancesCount" );
            summaryBuilder.AddField( "MemoryLeakInstancesCount" );
            summaryBuilder.AddField( "DeltaMemoryLeakInstancesCount" );

            detailsBuilder.AddField( "Assembly" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddField( "Hierarchy" );
            detailsBuilder.AddSeparator();
            detailsBuilder.AddSeparator();
            if( HasNewAndRemovedData )
            {
                detailsBuilder.AddField( "NewLiveInstancesCount" );
                detailsBuilder.AddField( "RemovedLiveInstancesCount" );
                detailsBuilder.AddSeparator();
            }
            detailsBuilder.AddField( "LiveBytesCount" );
            detailsBuilder.AddField( "DeltaLiveBytesCount" );
            if( HasAllocationInfo )
            {
                detailsBuilder.AddField( "AllocatedInstancesCount" );
                detailsBuilder.AddField( "AllocatedBytesCount" );
                detailsBuilder.AddSeparator();
            }
            detailsBuilder.AddField( "MaxSize" );
            detailsBuilder.AddField( "MinSize" );
            detailsBuilder.AddSeparator();
            if( HasDisposeInfo )
            {
                detailsBuilder.AddField( "DisposedInstancesCount" );
                detailsBuilder.AddField( "DeltaDisposedInstancesCount" );
                detailsBuilder.AddSeparator();
                detailsBuilder.AddField( "NewDisposedInstancesCount" );
                detailsBuilder.AddField( "RemovedDisposedInstancesCount" );
                detailsBuilder.AddField( "UndisposedInstancesCount" );
                detailsBuilder.AddField( "DeltaUndisposedInstancesCount" );
                detailsBuilder.AddSeparator();
            }
            if( HasGenerationInfo )
            {
                detailsBuilder.AddField( "Gen0AllocsCount" );
                detailsBuilder.AddField( "Gen #1", "Gen1AllocsCount" );
                detailsBuilder.AddField( "Gen #2", "Gen2AllocsCount" );
                detailsBuilder.AddField( "Large heap", "LargeAllocsCount" );
                detailsBuilder.AddSeparator();
                detailsBuilder.AddField( "UnreachableInstancesCount" );
                detailsBuilder.AddField( "UnreachableBytesCount" );
                detailsBuilder.AddSeparator();
            }
        }

        #endregion Internal Methods

        #region Static Fields

        /// <summary>
        /// The <see cref="ILogger"/> for this class.
        /// </summary>
        private static readonly ILogger s_logger = LoggerManager.GetLogger(
                "GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenter" );

        #endregion Static Fields

        /// <summary>
        /// Requires a peak comparison. Before any info is loaded, peak data is assumed available;
        /// after that, the loaded info must also report it.
        /// </summary>
        private bool HasPeakInfo
        {
            get { return IsPeakComparison && ( m_selectedTypeInfo == null || m_selectedTypeInfo.HasPeakInfo ); }
        }

        /// <summary>
        /// The same pattern is used by each flag below: a comparison-level flag, narrowed by the
        /// loaded info's own flag once info exists. The direct cast requires that any non-null
        /// m_selectedTypeInfo is a ComparedInstanceSetInfo, or an InvalidCastException is thrown.
        /// </summary>
        private bool HasLiveBytes
        {
            get
            {
                return this.HasAllocationInfo && (this.m_selectedTypeInfo == null ||
                                                  ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).
                                                          HasAllocationInfo);
            }
        }

        /// <summary>
        /// True when the comparison has new and removed data and the loaded info, if there is one,
        /// carries instance information.
        /// </summary>
        private bool HasInstanceCountDeltas
        {
            get
            {
                return this.HasNewAndRemovedData && (this.m_selectedTypeInfo == null ||
                                                 ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).
                                                         HasInstancesInfo);
            }
        }

        private bool HasRemovedInstances
        {
            get
            {
                return this.HasNewAndRemovedData && (this.m_selectedTypeInfo == null ||
                                                       ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).
                                                               HasInstancesInfo);
            }
        }

        private bool HasInstances
        {
            get
            {
                return this.HasNewAndRemovedData && (this.m_selectedTypeInfo == null ||
                                                 ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).
                                                         HasInstancesInfo);
            }
        }

        /// <summary>
        /// Depends only on the loaded info and is true while no info has been loaded.
        /// </summary>
        private bool HasUnreachableInfo
        {
            get
            {
                return this.m_selectedTypeInfo == null ||
                       ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).HasInstancesInfo;
            }
        }

        /// <summary>
        /// Generation allocation rows need generation info from the comparison and allocation info
        /// in the loaded type info.
        /// </summary>
        private bool HasGenerationAllocs
        {
            get
            {
                return this.HasGenerationInfo && (this.m_selectedTypeInfo == null ||
                                                  ((ComparedInstanceSetInfo)this.m_selectedTypeInfo).
                                                          HasAllocationInfo);
            }
        }

        /// <summary>
        /// Detaching the four view handlers stops the view from calling into this presenter after
        /// disposal. Removing with a new delegate works because delegates compare equal by target
        /// and method. The call-stacks browser is disposed only if it exists.
        /// </summary>
        public override void Dispose( )
        {
            base.Dispose();

            m_view.ShowRootPath -= new EventHandler( View_ShowRootPath );
            m_view.ShowCallStack -= new EventHandler( View_ShowCallStack );
            m_view.ApplyCallStackFilter -= new EventHandler( View_ApplyCallStackFilter );
            m_view.ClearCallStackFilter -= new EventHandler( View_ClearCallStackFilter );

            if( m_instSetCallStacksBrowser != null )
                m_instSetCallStacksBrowser.Dispose();
        }

        #region Event Handlers

        /// <summary>
        /// Shows the instances for the selected call stack at the browser's current frame
        /// visibility. It then forces a full collection, waits for finalizers, and collects again
        /// so objects released by those finalizers are reclaimed as well.
        /// </summary>
        private void View_ShowCallStack( object sender, EventArgs e )
        {
            ComparedInstanceSetCallStack callStack = m_instSetCallStacksBrowser.SelectedEntry;
            if( callStack != null )
                ShowCallStackInstances( callStack.CallStack, m_instSetCallStacksBrowser.FramesVisibilityLevel );

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void View_ShowRootPath( object sender, EventArgs e )
        {
            TypeRootPathInfo rootPath = m_rootPathsBrowser.SelectedEntry;
            if( rootPath != null )
                ShowRootPathInstances( rootPath );
        }

        /// <summary>
        /// Clears only the filters that are currently active, passing false to each.
        /// </summary>
        private void View_ResetFilters( object sender, EventArgs e )
        {
            if( m_callStackFilterActive )
                ClearCallStackFilter( false );
            if( m_rootPathFilterActive )
                ClearRootPathFilter( false );
        }

        private void View_FilterOnCallStack( object sender, EventArgs e )
        {
            if( !m_callStackFilterActive )
                ApplyCallStackFilter( false );
        }

        private void View_FilterOnRootPath( object sender, EventArgs e )
        {
            if( !m_rootPathFilterActive )
                ApplyRootPathFilter( false );
        }

        /// <summary>
        /// A selection made inside the update scope does not apply a filter. Outside it, the filter
        /// is applied only when the browser filters on selection. The view's selection flag is
        /// updated in every case.
        /// </summary>
        private void CallStacksBrowser_SelectionChanged( object sender, EventArgs e )
        {
            if( !m_updateScope.IsUpdating && m_instSetCallStacksBrowser.FilterOnSelection )
                ApplyCallStackFilter( false );

            ComparedInstanceSetCallStack callStack = m_instSetCallStacksBrowser.SelectedEntry;
            bool hasSelection = callStack != null;
            m_view.CallStackSelected = hasSelection;
        }

        /// <summary>
        /// An active call-stack filter is cleared when the instance set is not empty, and the event
        /// is marked handled. With no instances the filter is kept and the event is left unhandled.
        /// </summary>
        private void CallStacksBrowser_EntriesChanging( object sender, EntriesChangingEventArgs<ComparedInstanceSetCallStack> e )
        {
            ComparedInstanceSetCallStack commonCallStack;
            if( m_callStackFilterActive && PartialTypeOpForCallStacks( out commonCallStack ) != RootPathLookupResult.NoInstances )
            {
                ClearCallStackFilter( false );
                e.SetHandled( true );
            }
        }

        private void RootPathsBrowser_SelectionChanged( object sender, EventArgs e )
        {
            if( !m_updateScope.IsUpdating && m_rootPathsBrowser.FilterOnSelection )
                ApplyRootPathFilter( false );

            TypeRootPathInfo rootPath = m_rootPathsBrowser.SelectedEntry;
            bool hasSelection = rootPath != null;
            m_view.RootPathSelected = hasSelection;
        }

        /// <summary>
        /// The root-path counterpart of the call-stack handler: it uses
        /// PartialTypeOpForInstanceSet, so only a NoInstances result keeps the active filter.
        /// </summary>
        private void RootPathsBrowser_EntriesChanging( object sender, EntriesChangingEventArgs<TypeRootPathInfo> e )
        {
            TypeRootPathInfo commonRootPath;
            if( m_rootPathFilterActive && PartialTypeOpForInstanceSet( out commonRootPath ) != RootPathLookupResult.NoInstances )
            {
                ClearRootPathFilter( false );
                e.SetHandled( true );
            }
        }

        /// <summary>
        /// Settings changes made inside the update scope, such as during view-state restore, are
        /// ignored. Otherwise both filters are cleared.
        /// </summary>
        private void Settings_Changed( object sender, EventArgs e )
        {
            if( m_updateScope.IsUpdating )
                return;

            ClearCallStackFilter( false );
            ClearRootPathFilter( false );
        }

        /// <summary>
        /// A cancelled or failed operation has no result and leaves the current info unchanged. A
        /// successful one is stored with no description and marked as coming from a definition.
        /// </summary>
        private void OnFilterInfoRetrieved( AsyncOp<ComparedFilterInfo> op )
        {
            if( op.HasResult )
                SetSelectedTypeInfo( op.Result, null, FilterSource.Definition );
        }

        #endregion Event Handlers

        /// <summary>
        /// Undisposed-type issue links get a fixed operation that shows undisposed instance
        /// allocations. Every other link goes to the base builder.
        /// </summary>
        private sealed class IssueLinkTextProvider : StackInfoBuilder
        {
            internal IssueLinkTextProvider( IProfilerView profilerView )
                : base( profilerView ) { }

            public override PresenterOperation GetViewLinkPresenterOperation( IssueDetailsLevel level, IssueLink issueLink, IFormatProvider culture )
            {
                UndisposedTypeIssueLink typeIssueLink;
                if( ( typeIssueLink = issueLink as UndisposedTypeIssueLink ) != null )
                {
                    return new PresenterOperation( "Show undisposed instance allocations.", true );
                }
                else
                {
                    return base.GetViewLinkPresenterOperation( level, issueLink, culture );
                }
            }
        }

        /// <summary>
        /// Builds the info table for a type.
        /// </summary>
        internal sealed partial class TypeInfoTableBuilder : CallStackInfoBuilder
        {
            /// <summary>
            /// Keeps the session, type info and link mapper for the other partial members of this
            /// builder.
            /// </summary>
            public TypeInfoTableBuilder( ProfilerSession session, ComparedTypeInfo typeInfo, TimeSpan timeBetweenSnapshots, LinkMapper linkMapper, bool showPerSec, bool showUtilPercent )
                : base( typeInfo, timeBetweenSnapshots, showPerSec, showUtilPercent )
            {
                m_session = session;
                m_typeInfo = typeInfo;
                m_linkMapper = linkMapper;
            }

            /// <summary>
            /// Gives display labels for three keys; any other key uses the base naming.
            /// </summary>
            protected override string GetFieldName( string key )
            {
                switch( key )
                {
                    case "Assembly":
                        return "Assembly";
                    case "Hierarchy":
                        return "Derived from";
                    case "ArrayUsage":
                        return "Array usage";
                }

                return base.GetFieldName( key );
            }

        }

        private sealed partial class TypeDetailsViewState : ParentPresenter
        {
            /// <summary>
            /// A state is empty only when it holds neither a managed type nor a filter definition.
            /// </summary>
            public override bool IsEmpty
            {
                get
                {
                    return SelectedType == null && SelectedDefinition == null;
                }
            }
        }

        private sealed class TypeDetailsHelper
        {
        }

        private sealed partial class InstanceIdsLoadHandler
        {
            /// <summary>
            /// Passes the retrieved instance ids, together with the handler's managed type, to the
            /// call-stacks browser. Without a result nothing changes.
            /// </summary>
            public void OnInstanceIdsRetrieved( AsyncOp<IList<TypeInstanceId>> op )
            {
                if( op.HasResult )
                {
                    m_callStacksBrowser.SetTypeInstances( op.Result, m_managedType );
                }
            }
        }
    }
}
