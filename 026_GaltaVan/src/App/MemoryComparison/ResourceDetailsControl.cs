/*
 * Shows one compared resource in three parts: a summary strip, a grid of its instances, and an
 * allocation call-stack browser, and keeps the grid's selection and the browser's selection in
 * step. When the selected resource changes, UpdateTypeDetails recomputes the summary, fetches the
 * instance ids from the profiler, cuts them down to at most MaxNoOfInstances through a
 * profiler-side filter ordered by the grid's sort columns, and rebuilds the bound list in
 * UpdateInstanceList. Choosing a call stack in the browser selects the matching grid rows, and
 * selecting rows moves the browser to their shared call stack or shows a message saying why none
 * is shown. One UpdatingState guard keeps these two directions from triggering each other while
 * one of them runs. Initialize must be called after construction, because it creates the browser
 * and hooks up every event that drives the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using E;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace App.MemoryComparison
{
    /// <summary>
    /// Control used to display details about a resource type.
    /// </summary>
    public partial class ResourceDetailsControl : ProfilerViewBase
    {
        /// <summary>
        /// Ids actually listed in the grid: either virtualInstances itself or the filtered,
        /// truncated subset that UpdateSortedInstances gets back from the profiler.
        /// </summary>
        private ResourceInstanceId[] instances;
        /// <summary>
        /// Resource currently shown. When it is null the grid is empty and the summary formatter
        /// shows "?" for its fields.
        /// </summary>
        private ComparedResourceInfo resource;
        /// <summary>
        /// Extra text appended on its own line under the instance list by UpdateListInfo.
        /// SetResource resets it to null.
        /// </summary>
        private string detailText;
        /// <summary>
        /// Status text passed to SetResource. The error paths in UpdateTypeDetails supply the
        /// messages; normal selection changes pass null.
        /// </summary>
        private string statusText;
        /// <summary>
        /// Data source of the instance grid. UpdateInstanceList replaces its whole content through
        /// SetItems instead of editing rows one by one.
        /// </summary>
        private InstanceBindingList bindingList = new InstanceBindingList( typeof( InstanceEntry ) );
        /// <summary>
        /// Re-entrancy guard. BeginUpdate returns a handle released by the using blocks, and while
        /// IsUpdating is true the grid and browser selection handlers return at once, so a
        /// selection made by code does not echo back to the other side.
        /// </summary>
        private UpdatingState updateState = new UpdatingState();
        /// <summary>
        /// Full id set the profiler returned for the resource. It starts as an empty array and is
        /// set to null when no resource is selected.
        /// </summary>
        private ResourceInstanceId[] virtualInstances = new ResourceInstanceId[0];
        /// <summary>
        /// Full, Truncated or TruncatedNew. It decides whether a placeholder row is added and
        /// whether the truncation sentence appears under the list.
        /// </summary>
        private RetrievedInstances retrievedInstances;
        /// <summary>
        /// Count before truncation, written through an out parameter by FilterResourceInstances. It
        /// is shown only when the list is not Full.
        /// </summary>
        private int totalInstances;
        /// <summary>
        /// Designer width of the creation-context column, captured so ScaleCore can put it back
        /// after DPI scaling.
        /// </summary>
        private int creationColumnWidth;
        /// <summary>
        /// Set once the grid's selection has driven the browser. While it is set, browser refreshes
        /// and list rebuilds derive the browser entry from the grid selection again.
        /// </summary>
        private bool hideAllocationCallStacks;
        private static readonly ILogger logger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl" );

        /// <summary>
        /// Threshold for profiler-side truncation. For example, a resource with 2,500 instances
        /// lists the top 2,000 in the current sort order plus one placeholder row.
        /// </summary>
        private const int MaxNoOfInstances = 2000;

        #region Constructor

        /// <summary>
        /// Default no-args and only constructor.
        /// </summary>
        public ResourceDetailsControl()
        {
            // Must come first, because every following line uses controls that the designer code
            // creates.
            InitializeComponent();

            // Back reference used by ResourceGridBehavior to reach the column objects for filter
            // descriptions and to re-sort when the sorting changes.
            gridControlInstances.owner = this;
            gridControlInstances.DataSource = bindingList;

            // Read right after InitializeComponent, so it holds the designer value of 22 before
            // any scaling has touched it.
            this.creationColumnWidth = colInstanceCreationKind.Width;
        }

        #endregion

        /// <summary>
        /// This method handles rescaling a scaleble control for high dpi support.
        /// </summary>
        /// <param name="dx">The horizontal scale.</param>
        /// <param name="dy">The vertical scale.</param>
        protected override void ScaleCore( float dx, float dy )
        {
            // The base scaling rescales every column. The icon-only creation-context column is a
            // fixed width, so it is reset afterwards.
            base.ScaleCore( dx, dy );

            // Resets the column width that has been changed by the scaling method
            colInstanceCreationKind.Width = creationColumnWidth;
        }

        /// <summary>
        /// Order matters here: base setup, then the browser bound to the call-stack grid,
        /// navigator, depth and sort combos, hide-zero check box and info label, then the event
        /// hooks, then grid setup and a first fill. The parent's SelectionChanged is hooked only
        /// after that first fill.
        /// </summary>
        internal void Initialize( ComparedResourceSelection selection )
        {
            base.Initialize( selection.PageParent );
            resourceSelection = selection;

            // Progress of call-stack retrieval is shown through progressBarControl1 and the
            // "Retrieving allocation stacks..." label that sit centered over the call-stack grid.
            allocCsBrowser = new ResourceCallStackBrowser( AppState, new CallStackBindings( gridControlCallStackAllocationStacks, gridNavigator, sortDepthComboBoxEdit, sortComboBoxEdit, sortHideZeroValues, labelInfo ), new ProgressReporter( progressBarControl1, label5 ) );
            allocCsBrowser.EntrySelected += allocCallStackBrowser_EntrySelected;
            allocCsBrowser.EntriesUpdated += allocCallStackBrowser_EntriesUpdated;

            // The grid raises DetailsCommands.ShowInstanceDetails through the action controller.
            // The CommandExecuting hook on the next line handles it in
            // actionHandlerRef_CommandExecuting.
            gridControlInstances.Initialize( gridViewInstances, actionController, DetailsCommands.ShowInstanceDetails, UpdateModes.Default );
            gridControlInstances.CommandExecuting += actionHandlerRef_CommandExecuting;
            gridViewInstances.SelectionChanged += gridViewInstances_SelectionChanged;

            UpdateTypeDetails();
            selection.SelectionChanged += parentControl_Updated;
        }

        /// <summary>
        /// Any change in the parent selection reloads the whole view for the newly selected
        /// resource, with no status text.
        /// </summary>
        private void parentControl_Updated( object sender, EventArgs e )
        {
            SetResource( resourceSelection.SelectedResource, null );
        }

        /// <summary>
        /// Used for ordinary resource changes and, with a null resource, as the error fallback. It
        /// records the status, drops detailText and runs the full refresh.
        /// </summary>
        private void SetResource( ComparedResourceInfo resourceInfo, string status )
        {
            resource = resourceInfo;
            statusText = status;
            detailText = null;
            UpdateTypeDetails();
        }

        /// <summary>
        /// Builds one InstanceEntry per listed id from the profiler's instance data, appends a
        /// placeholder row when the list was truncated, sorts in memory with the grid's sort
        /// columns and swaps the result into the binding list. When keepSelection is true, the
        /// selected ids are read before the swap and selected again afterwards.
        /// </summary>
        private void UpdateInstanceList( bool keepSelection )
        {
            // The info label is refreshed from the truncation state that UpdateSortedInstances
            // just set.
            UpdateListInfo();

            // Selection is kept as ids, not row objects, because every row is replaced by a new
            // InstanceEntry below.
            ResourceInstanceId[] selectedIds = null;
            if( keepSelection )
            {
                object[] selectedRows = gridControlInstances.GetSelectedRows();
                selectedIds = Array.ConvertAll<object, ResourceInstanceId>( selectedRows, CopyInstanceIdStatic );
            }

            List<InstanceEntry> entries;
            var currentResource = resource;
            bool showSize = false;
            if( currentResource != null )
            {
                // Relies on instances having been set whenever resource is non-null. The capacity
                // has one extra slot for the possible placeholder row.
                var instanceIds = instances;
                entries = new List<InstanceEntry>( instanceIds.Length + 1 );
                for( int i = 0; i < instanceIds.Length; i++ )
                {
                    var ri = profiler.GetResourceInstance( instanceIds[i] );
                    bool isNew = ri.IsNew;
                    CallStack callStack = ri.CallStack;
                    bool isAssociatedMemory = false;
                    // Only memory instances are flagged as associated memory: nested memory, or
                    // memory that has an outer instance while associated instances are shown.
                    // OnCallStackStyleQuery greys these rows.
                    var memoryInstance = ri as MemoryResourceInstance;
                    if( memoryInstance != null )
                    {
                        isAssociatedMemory = memoryInstance.IsNestedMemory ||
                            actionController.IsAssociatedInstancesShown() && memoryInstance.OuterInstanceId.HasValue;
                    }

                    // An instance without a call stack gets the default CallContext in the
                    // creation-context column.
                    entries.Add( new InstanceEntry( isNew, (callStack != null) ? callStack.CallContext : default( CallContext ), ri.InstanceId, ri.WrapperInstances.Count, ri.UnmanagedInstanceId, ri.Size, isAssociatedMemory ) );
                }

                // The Size column is shown for memory resources, or when associated instances are
                // shown and the resource has an associated size.
                showSize = currentResource.Resource.IsMemoryResource ||
                    actionController.IsAssociatedInstancesShown() && currentResource.HasAssociatedSize;
            }
            else
            {
                entries = new List<InstanceEntry>();
            }

            // The placeholder row carries no instance id. Its IsNew is true only for TruncatedNew.
            // The display-text handler draws it as an ellipsis, and InstanceComparer keeps it
            // last.
            if( retrievedInstances == RetrievedInstances.Truncated )
                entries.Add( new InstanceEntry( false ) );
            else if( retrievedInstances == RetrievedInstances.TruncatedNew )
                entries.Add( new InstanceEntry( true ) );

            // The guard keeps gridViewInstances_SelectionChanged quiet during ClearSelection and
            // the reselection. The data update bracket covers the swap of rows in the binding
            // list.
            using( var handle = updateState.BeginUpdate() )
            {
                gridViewInstances.BeginUpdate();
                gridViewInstances.ClearSelection();
                gridViewInstances.BeginDataUpdate();
                // Sorting happens here because ResourceDataController.DoSortRows does nothing, so
                // the grid shows rows in binding-list order.
                entries.Sort( new InstanceComparer( GetSortedColumns() ) );
                bindingList.SetItems( entries );
                gridViewInstances.EndDataUpdate();

                // Reselection runs after the new rows are in place and while the guard is still
                // held.
                if( selectedIds != null )
                    SelectInstances( selectedIds );

                colSize.Visible = showSize;
                gridViewInstances.EndUpdate();
            }

            // If the grid's selection was driving the browser, the browser entry is derived again
            // from the rebuilt selection. This takes effect only when instance sync is on, since
            // force is false.
            if( hideAllocationCallStacks )
                HighlightAllocationCallStackEx( false );
        }

        private void UpdateStatusText()
        {
            // A null or empty message hides the overlay label that covers the call-stack grid.
            sortLabel.Visible = !string.IsNullOrEmpty( SelectionMessage );
        }

        private void UpdateListInfo()
        {
            // The label appears only for a shown resource that has either a truncated list or
            // detail text. For example, a resource of 2,500 instances shows "Only the top 2,000 of
            // 2,500 instances are included.", with digit grouping taken from
            // Formats.DisplayCulture.
            if( ( (retrievedInstances != RetrievedInstances.Full) ||
                (detailText != null) ) && (resource != null) )
            {
                // Some instances are filtered or hidden
                StringBuilder lblText = new StringBuilder();

                if( retrievedInstances != RetrievedInstances.Full )
                    lblText.AppendFormat( Formats.DisplayCulture, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.", MaxNoOfInstances,
                        totalInstances );

                if( detailText != null )
                {
                    // The truncation sentence and the detail text go on separate lines when both
                    // are present.
                    if( lblText.Length > 0 )
                        lblText.Append( Environment.NewLine );
                    lblText.Append( detailText );
                }

                labelListInfo.Text = lblText.ToString();
                labelListInfo.Visible = true;
            }
            else
                labelListInfo.Visible = false;
        }

        /// <summary>
        /// Gets/sets the message shown in the allocation stacks panel, e.g. reason why allocation call stack is hidden.
        /// </summary>
        public string SelectionMessage
        {
            get
            {
                return sortLabel.Text;
            }
            // Setting the message also updates the overlay's visibility.
            set
            {
                sortLabel.Text = value;
                UpdateStatusText();
            }
        }

        /// <summary>
        /// Runs when forced, or when instance sync is on and no guarded update is running. With
        /// sync on it selects the grid rows whose call stack matches the browser entry at the
        /// browser's SortDepth, or clears the selection if no entry is selected. In every case it
        /// clears the message and hideAllocationCallStacks, so the browser becomes the driving side
        /// again.
        /// </summary>
        private void SelectInstancesFromCallStack( bool force )
        {
            if( force || actionController.IsInstanceSyncEnabled() && !updateState.IsUpdating )
            {
                using( var handle = updateState.BeginUpdate() )
                {
                    var selectedEntry = allocCsBrowser.SelectedEntry;
                    if( actionController.IsInstanceSyncEnabled() )
                    {
                        if( selectedEntry != null )
                        {
                            int depth = allocCsBrowser.SortDepth;
                            this.SelectCallStack( selectedEntry.CallStack, depth );
                        }
                        else
                            this.SelectCallStack( null, 0 );
                    }

                    SelectionMessage = null;
                }

                hideAllocationCallStacks = false;
            }
        }

        /// <summary>
        /// Replaces the grid selection with every listed row whose instance satisfies match, then
        /// scrolls so the first selected visible row is at the top. BeginSelection and EndSelection
        /// batch the changes and are paired in try/finally. Without a metadataSource the selection
        /// is only cleared.
        /// </summary>
        internal void SelectMatchingInstances( Predicate<ResourceInstanceBase> match )
        {
            this.gridViewInstances.BeginSelection();
            try
            {
                gridViewInstances.ClearSelection();

                if( metadataSource != null )
                {
                    int topVisibleRow = Int32.MaxValue;

                    var infoList = bindingList;
                    for( int i = 0; i < infoList.Count; i++ )
                    {
                        // The binding-list index is turned into a grid row handle below. Rows
                        // whose id the profiler returns no instance for are skipped.
                        var entry = (InstanceEntry)infoList[i];
                        var ri = profiler.GetResourceInstance( entry.InstanceNo );

                        if( ri != null && match( ri ) )
                        {
                            int rowHandle = gridViewInstances.GetRowHandle( i );
                            gridViewInstances.SelectRow( rowHandle );
                            // Only rows with a non-negative visible index count toward the scroll
                            // position.
                            int visibleIndex = gridViewInstances.GetVisibleIndex( rowHandle );
                            if( visibleIndex >= 0 && visibleIndex != Int32.MinValue )
                                topVisibleRow = Math.Min( topVisibleRow, visibleIndex );
                        }
                    }

                    // Int32.MaxValue here means no matched row was visible, so the scroll position
                    // is left as it was.
                    if( topVisibleRow != Int32.MaxValue )
                        gridViewInstances.TopRowIndex = topVisibleRow;
                }
            }
            finally
            {
                this.gridViewInstances.EndSelection();
            }
        }

        /// <summary>
        /// Frames are looked up only for a non-null stack. With a null stack the matcher matches
        /// nothing, so the selection ends up cleared.
        /// </summary>
        internal void SelectCallStack( CallStack cs, int depth )
        {
            var csFrames = (cs != null) ? metadataSource.GetCallStackFunctions( cs ) : null;
            var matcher = new CallStackMatcher( cs, csFrames, depth, false );

            SelectMatchingInstances( matcher.Matches );
        }

        /// <summary>
        /// Selects the rows whose ids are in the array. A null array selects nothing.
        /// </summary>
        internal void SelectInstances( ResourceInstanceId[] wrapperInstances )
        {
            var matcher = new InstanceIdMatcher( wrapperInstances );

            SelectMatchingInstances( matcher.Matches );
        }

        #region Instance matching helper types

        /// <summary>
        /// Decides whether an instance's allocation stack matches the target. In the default mode
        /// it uses CallStack.Equals with the given depth. With checkContains set, it tests whether
        /// the instance stack contains the first resolved frame of the target. An instance without
        /// a stack, or a null target, never matches.
        /// </summary>
        private sealed class CallStackMatcher
        {
            private CallStack cs;
            private int depth;
            private bool checkContains;
            private CallStackFrame[] csFrames;

            internal CallStackMatcher( CallStack cs, CallStackFrame[] csFrames, int depth, bool checkContains )
            {
                this.cs = cs;
                this.depth = depth;
                this.checkContains = checkContains;
                this.csFrames = csFrames;
            }

            internal bool Matches( ResourceInstanceBase ri )
            {
                var instCs = ri.CallStack;
                if( (instCs != null) && (cs != null) )
                {
                    if( !this.checkContains )
                    {
                        return (instCs.Equals( cs, depth ));
                    }
                    else
                    {
                        if( csFrames.Length > 0 )
                        {
                            return instCs.Contains( csFrames[0] );
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Linear scan of the id array for each row. Reselecting 3 ids over 2,000 rows costs at
        /// most 6,000 comparisons.
        /// </summary>
        private sealed class InstanceIdMatcher
        {
            private ResourceInstanceId[] wrapperInstances;

            internal InstanceIdMatcher( ResourceInstanceId[] wrapperInstances )
            {
                this.wrapperInstances = wrapperInstances;
            }

            internal bool Matches( ResourceInstanceBase ri )
            {
                if( wrapperInstances == null )
                    return false;

                var lhsId = ri.InstanceId;
                for( int i = 0; i < wrapperInstances.Length; i++ )
                {
                    if( wrapperInstances[i] == lhsId )
                        return true;
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Fields for comparison mode. Associated* field names are chosen when associated instances
        /// are shown. Byte and size fields are left out when the resource has no size, judged by
        /// HasAssociatedSize or IsMemoryResource. With no resource, hasSize stays true. The first
        /// builder gets live counts, deltas, bytes and allocations; the second gets new and removed
        /// counts, then max and min sizes.
        /// </summary>
        private void UpdateAeAdditionalInfo( InfoBuilder infoItems, InfoBuilder diffItems )
        {
            bool hasSize = true;
            bool showAssociated = actionController.IsAssociatedInstancesShown();
            var currentResource = resource;

            if( currentResource != null )
            {
                if( showAssociated )
                    hasSize = currentResource.HasAssociatedSize;
                else
                    hasSize = currentResource.Resource.IsMemoryResource;
            }

            infoItems.AddField( showAssociated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            infoItems.AddField( showAssociated ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount" );
            if( hasSize )
            {
                infoItems.AddField( showAssociated ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
                infoItems.AddField( showAssociated ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount" );
            }
            infoItems.AddField( showAssociated ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount" );
            if( hasSize )
            {
                infoItems.AddField( showAssociated ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount" );
            }

            diffItems.AddField( showAssociated ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount" );
            diffItems.AddField( showAssociated ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount" );
            diffItems.AddSeparator();

            if( hasSize )
            {
                diffItems.AddField( showAssociated ? "AssociatedMaxSize" : "MaxSize" );
                diffItems.AddField( showAssociated ? "AssociatedMinSize" : "MinSize" );
                diffItems.AddSeparator();
            }
        }

        /// <summary>
        /// Single-snapshot variant of UpdateAeAdditionalInfo. It adds no delta, allocation, new or
        /// removed fields: only live count and bytes, and the max and min sizes when the resource
        /// has a size.
        /// </summary>
        private void UpdateAeAdditionalInfo2( InfoBuilder infoItems, InfoBuilder diffItems )
        {
            bool hasSize = true;
            bool showAssociated = actionController.IsAssociatedInstancesShown();
            var currentResource = resource;

            if( currentResource != null )
            {
                if( showAssociated )
                    hasSize = currentResource.HasAssociatedSize;
                else
                    hasSize = currentResource.Resource.IsMemoryResource;
            }

            infoItems.AddField( showAssociated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            if( hasSize )
            {
                infoItems.AddField( showAssociated ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
            }

            if( hasSize )
            {
                diffItems.AddField( showAssociated ? "AssociatedMaxSize" : "MaxSize" );
                diffItems.AddField( showAssociated ? "AssociatedMinSize" : "MinSize" );
                diffItems.AddSeparator();
            }
        }

        private void UpdateInfoPanels()
        {
            ComparedResourceInfo info = this.resource;
            // Runtime between the two snapshots, used by SummaryRowFormatter for per-second rates.
            // Accumulated runtimes of 30 s and 10 s give 20 s.
            var totalRuntime = profiler.PrimarySnapshot.AccumulatedRuntime - profiler.ComparisonSnapshot.AccumulatedRuntime;

            // Two formatters over the same data. The first fills the primary items and right-hand
            // text, the second the secondary items and label text.
            var infoItem1 = new SummaryRowFormatter( info, totalRuntime,
                        HasReleasedInstances, HasAssociatedInstances );

            var infoItem2 = new SummaryRowFormatter( info, totalRuntime,
                    HasReleasedInstances, HasAssociatedInstances );

            if( !IsSingleSnapshot )
            {
                UpdateAeAdditionalInfo( infoItem1, infoItem2 );
            }
            else
            {
                UpdateAeAdditionalInfo2( infoItem1, infoItem2 );
            }

            infoControl1.PrimaryItems = infoItem1.GetItems();
            infoControl1.SecondaryItems = infoItem2.GetItems();

            infoControl1.RightText = infoItem1.GetText();
            infoControl1.LabelText = infoItem2.GetText();
        }

        /// <summary>
        /// Main refresh. It resets the hide flag and the summary, then, under the guard, loads the
        /// instance ids, points the browser at the resource, toggles the New column, truncates the
        /// list and rebuilds it without keeping the selection. After the guard is released it
        /// reselects grid rows from the browser when sync is on.
        /// </summary>
        private void UpdateTypeDetails()
        {
            var selectedResourceInfo = resource;
            try
            {
                hideAllocationCallStacks = false;
                this.UpdateInfoPanels();

                using( var handle = this.updateState.BeginUpdate() )
                {
                    if( selectedResourceInfo != null )
                    {
                        virtualInstances = profiler.GetResourceInstances( selectedResourceInfo.Resource );
                        allocCsBrowser.Resource = selectedResourceInfo;
                    }
                    else
                    {
                        virtualInstances = null;
                        allocCsBrowser.Resource = null;
                    }

                    // The New column only makes sense when the profiler has new-and-removed data.
                    colInstanceIsNew.Visible = profiler.HasNewAndRemovedData;

                    UpdateSortedInstances();

                    this.UpdateInstanceList( false );
                }

                if( actionController.IsInstanceSyncEnabled() )
                {
                    SelectInstancesFromCallStack( false );
                }
            }
            catch( OutOfMemoryException ex )
            {
                // With no resource there is no fallback left, so the exception propagates.
                // Otherwise SetResource(null, ...) runs this method again with a null resource.
                if( selectedResourceInfo == null )
                    throw;

                logger.Error( "OutOfMemoryException caught in UpdateTypeDetails for " + selectedResourceInfo.FullName, ex );
                SetResource( null, "Not enough memory to retrieve Resource information." );
            }
            catch( Exception ex )
            {
                // Fatal exceptions are rethrown; others are reported and the view falls back to an
                // empty resource with an error status when a resource was shown.
                if( ExceptionManager.IsFatalException( ex ) )
                    throw;

                // Non-fatal exceptions are reported. The fallback only runs when a resource was
                // shown, so the second, null-resource pass cannot recurse again.
                ExceptionManager.UnexpectedException( ex );

                if( selectedResourceInfo != null )
                    SetResource( null, "An error occured while retrieving Resource information." );
            }
        }


        #region Validate and update the virtual sorted instances

        private void UpdateSortedInstances()
        {
            // Small sets, or no set at all, are listed as they are and marked Full.
            if( virtualInstances == null || (virtualInstances.Length <= MaxNoOfInstances) )
            {
                this.instances = virtualInstances;
                this.retrievedInstances = RetrievedInstances.Full;
            }
            else
            {
                // The profiler keeps the top rows in the grid's current sort order. For example,
                // 5,000 ids sorted by Size descending keep the 2,000 largest.
                ResourceInstanceFieldSortInfo[] sortFields = GetSortedColumns();
                var filter = new ResourceInstancesFilter();
                filter.MaxInstances = MaxNoOfInstances;
                filter.SortedFields = sortFields;

                // The New column's auto-filter cycles through null, true and false (see
                // OnInstanceIsNewEditValueChanging). Only a bool value is passed on as a filter.
                var colIsNewFilter = this.colInstanceIsNew.FilterInfo;
                if( colIsNewFilter != null && colIsNewFilter.Value is bool )
                {
                    filter.UseNewFilter = true;
                    filter.NewFilter = (bool)colIsNewFilter.Value;
                }

                // Both out arguments write straight into the fields that UpdateListInfo and
                // UpdateInstanceList read.
                this.instances = profiler.FilterResourceInstances( virtualInstances, filter, out this.retrievedInstances, out this.totalInstances );
            }
        }

        /// <summary>
        /// Turns the grid's sort columns, in priority order, into profiler sort fields with a
        /// direction. An unknown field name throws, so a new sortable column needs a case here and
        /// in InstanceComparer.
        /// </summary>
        private ResourceInstanceFieldSortInfo[] GetSortedColumns()
        {
            var viewInfoSortInfo = gridViewInstances.SortInfo;

            List<ResourceInstanceFieldSortInfo> sortFields = new List<ResourceInstanceFieldSortInfo>( viewInfoSortInfo.Count );
            for( int i = 0; i < viewInfoSortInfo.Count; i++ )
            {
                ResourceInstanceField curField;
                GridColumnSortInfo curSortInfo = viewInfoSortInfo[i];

                // When false, as here, the grid's Ascending maps to Ascending and Descending to
                // Descending.
                bool defaultToAscending = false;
                switch( curSortInfo.Column.FieldName )
                {
                    case "IsNew":
                        curField = ResourceInstanceField.IsNew;
                        break;
                    case "InstanceNo":
                        curField = ResourceInstanceField.InstanceId;
                        break;
                    case "Size":
                        curField = ResourceInstanceField.Size;
                        break;
                    case "Identifier":
                        curField = ResourceInstanceField.Identifier;
                        break;
                    case "WrappedByCount":
                        curField = ResourceInstanceField.WrappedByCount;
                        break;
                    case "CreationContext":
                        curField = ResourceInstanceField.CreationContext;
                        break;
                    default:
                        throw new InvalidOperationException( "Unexpected field name in UpdateSortedInstances" );
                }

                SortDirection sortDirection;
                if( curSortInfo.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending )
                    sortDirection = (defaultToAscending) ? SortDirection.Descending : SortDirection.Ascending;
                else
                    sortDirection = (defaultToAscending) ? SortDirection.Ascending : SortDirection.Descending;

                sortFields.Add( new ResourceInstanceFieldSortInfo( curField,
                    sortDirection ) );
            }

            return sortFields.ToArray();
        }


        #endregion

        protected override void OnAfterAdvance( EventArgs e )
        {
            base.OnAfterAdvance( e );
            // Only the summary strip is recomputed here; the instance list and the browser are
            // left as they are.
            UpdateInfoPanels();
        }

        protected override void OnAfterShowApp( EventArgs e )
        {
            base.OnAfterShowApp( e );
            // Same as OnAfterAdvance: only the summary panels are refreshed.
            UpdateInfoPanels();
        }

        protected override void OnAfterEnableWrapperSync( EventArgs e )
        {
            base.OnAfterEnableWrapperSync( e );
        }

        protected override void OnAfterSetAllocFilter( EventArgs e )
        {
            base.OnAfterSetAllocFilter( e );
            // A change of allocation filter reloads the whole view, instance ids included.
            UpdateTypeDetails();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                // components owns the designer-created image collection.
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Command Handlers

        private void actionHandlerRef_CommandExecuting( object sender, ProcessUICommandEventArgs e )
        {
            // Only this command is handled; any other command passes through untouched.
            if( object.ReferenceEquals( e.Command, DetailsCommands.ShowInstanceDetails ) )
            {
                e.Handled = true;

                // The placeholder row is filtered out. A selection made only of the placeholder
                // ends the handling with nothing shown.
                var selectedEntries = GetSelectedEntries( gridControlInstances.GetSelectedRows() );
                if( selectedEntries.Length > 0 )
                {
                    ResourceInstanceId copyInstanceId;
                    ResourceInstanceId[] selectedInstances;
                    // With one selected row, that instance is shown and every listed instance
                    // becomes the navigation set.
                    if( selectedEntries.Length == 1 )
                    {
                        var menuEntries = GetSelectedEntries( gridControlInstances.GetAllRows() );
                        copyInstanceId = selectedEntries[0];
                        selectedInstances = menuEntries;
                    }
                    else
                    {
                        // With several rows selected, navigation is limited to the selection. It
                        // starts at the focused row when that is a real instance, and at the first
                        // selected id otherwise.
                        selectedInstances = selectedEntries;

                        var cardEntry = gridControlInstances.FocusedRow as InstanceEntry;
                        if( ( cardEntry != null ) && ( cardEntry.InstanceNo != ResourceInstanceId.Empty ) )
                            copyInstanceId = cardEntry.InstanceNo;
                        else
                            copyInstanceId = selectedInstances[0];
                    }

                    InstanceNavigator.ShowInstance( copyInstanceId, new ResourceInstanceIdSet( selectedInstances ), true, true );
                }
            }
        }

        /// <summary>
        /// Counts first and then fills, so the array has exactly the right size. Non-entries and
        /// placeholder rows are skipped: rows [#5, #9, placeholder] give [#5, #9].
        /// </summary>
        private static ResourceInstanceId[] GetSelectedEntries( object[] rows )
        {
            int selCount = 0;
            foreach( object row in rows )
            {
                InstanceEntry selEntry = row as InstanceEntry;
                if( (selEntry != null) && (selEntry.InstanceNo != ResourceInstanceId.Empty) )
                    selCount++;
            }

            {
                int copyIndex = 0;
                var selectedIds = new ResourceInstanceId[selCount];
                foreach( object row in rows )
                {
                    InstanceEntry selEntry = row as InstanceEntry;
                    if( (selEntry != null) && (selEntry.InstanceNo != ResourceInstanceId.Empty) )
                        selectedIds[copyIndex++] = selEntry.InstanceNo;
                }

                return selectedIds;
            }
        }

        #endregion

        #region State Management

        /// <summary>
        /// Snapshot of the shown resource, the parent's selection and the browser's settings. The
        /// type is written as E.SelectionState because the nested SelectionState enum hides that
        /// name inside this class.
        /// </summary>
        internal E.SelectionState CaptureViewState()
        {
            return new ResourceViewState
            {
                comparedResource = this.resource,
                presentation = resourceSelection.SelectedResources,
                selectedIndex = allocCsBrowser.SelectedIndex,
                hideZeroSort = allocCsBrowser.HideZeroSortStacks,
                callStackDepth = allocCsBrowser.SortDepth,
                sortField = allocCsBrowser.CurrentSortField
            };
        }

        internal void RestoreViewState( E.SelectionState viewState )
        {
            // Any other state type is rejected with an ArgumentException.
            ResourceViewState castedState = viewState as ResourceViewState;
            if( castedState == null )
                throw new ArgumentException( "Invalid viewState", "viewState" );

            // The resource is looked up again through the profiler by its Resource, so the view
            // uses the profiler's current object. If none is found, the selection is cleared.
            var actualResource = this.profiler.GetComparedResource( (castedState.comparedResource != null) ? castedState.comparedResource.Resource : null );

            if( actualResource != null )
                resourceSelection.ApplySelection( actualResource, castedState.presentation );
            else
                resourceSelection.ApplySelection( null, null );

            // The three browser settings are applied as one batch. SelectedIndex is set after
            // EndUpdate, once the settings have taken effect.
            allocCsBrowser.BeginUpdate();
            allocCsBrowser.CurrentSortField = castedState.sortField;
            allocCsBrowser.HideZeroSortStacks = castedState.hideZeroSort;
            allocCsBrowser.SortDepth = castedState.callStackDepth;
            allocCsBrowser.EndUpdate();

            allocCsBrowser.SelectedIndex = castedState.selectedIndex;
        }

        #endregion


        #region Event handlers

        #region Instance grid

        /// <summary>
        /// Three-state cycle for the New column editor: null becomes true, true becomes false,
        /// false becomes null.
        /// </summary>
        private void OnInstanceIsNewEditValueChanging( object sender, ChangingEventArgs e )
        {
            if( e.OldValue == null )
                e.NewValue = true;
            else if( (bool)e.OldValue )
                e.NewValue = false;
            else
                e.NewValue = null;
        }

        private void OnInstanceGridCustomColumDisplayText( object sender, CustomColumnDisplayTextEventArgs e )
        {
            InstanceEntry data = gridViewInstances.GetRow( e.RowHandle ) as InstanceEntry;
            // The placeholder row shows an ellipsis under Instance and nothing in the other
            // columns.
            if( (data != null) && (data.InstanceNo == ResourceInstanceId.Empty) )
            {
                if( e.Column == this.colInstanceId )
                    e.DisplayText = UiStrings.Ellipsis;
                else
                    e.DisplayText = "";
            }
            else if( e.Value != null )
            {
                if( e.Column == this.colIdentifier )
                {
                    // The Identifier column shows lowercase hex, for example 255 as "0xff". The
                    // cast assumes the boxed value is a ulong, matching InstanceEntry.Identifier.
                    e.DisplayText = "0x" + ( (ulong)e.Value ).ToString( "x", Formats.DisplayCulture );
                }
            }
        }
        #endregion

        #region Callstack grid

        private void OnRefreshCallStackInfo( object sender, EventArgs e )
        {
            // Selects the grid rows that match the browser's selected entry at its SortDepth, or
            // clears the selection when no entry is selected. Unlike SelectInstancesFromCallStack,
            // it takes no guard and makes no sync check.
            var selectedEntry = allocCsBrowser.SelectedEntry;
            if( selectedEntry != null )
            {
                int depth = allocCsBrowser.SortDepth;
                this.SelectCallStack( selectedEntry.CallStack, depth );
            }
            else
                this.SelectCallStack( null, 0 );
        }

        private void OnCallStackStyleQuery( object sender, RowStyleEventArgs e )
        {
            // Negative handles, such as the auto-filter row, are skipped. Selected rows keep their
            // selection colors.
            int handle = e.RowHandle;
            if( handle >= 0 && !gridViewInstances.IsRowSelected( handle ) )
            {
                var entry = gridViewInstances.GetRow( handle ) as InstanceEntry;
                if( entry != null && entry.IsAssociatedMemory )
                    e.Appearance.ForeColor = SystemColors.ControlDark;
            }
        }

        private void OnCreationContextClicked( object sender, EventArgs e )
        {
            ImageComboBoxEdit comboEdit = ( ImageComboBoxEdit )sender;

            // Advances to the next creation context on each click, wrapping back to the start once
            // past the last item.
            int newIndex = comboEdit.SelectedIndex + 1;
            if( newIndex >= comboEdit.Properties.Items.Count )
                newIndex = 0;

            comboEdit.SelectedIndex = newIndex;
        }

        #endregion

        #endregion

        #region Allocation call stack - events to update instance grid

        private void allocCallStackBrowser_EntrySelected( object sender, EventArgs e )
        {
            // A browser selection made by this control's own code must not reselect grid rows.
            if( updateState.IsUpdating )
                return;

            SelectInstancesFromCallStack( false );
        }

        private void allocCallStackBrowser_EntriesUpdated( object sender, EntriesUpdatedEventArgs<ComparedInstanceSetCallStack> args )
        {
            // While the grid's selection drives the browser, a browser refresh is cancelled and
            // the browser is pointed again at the entry derived from the grid. An empty grid
            // selection (None) lets the refresh go ahead.
            if( hideAllocationCallStacks )
            {
                ComparedInstanceSetCallStack entry;

                SelectionState mode = GetCurrentCallStackMode( out entry );

                if( mode != SelectionState.None )
                {
                    HighlightAllocationCallStackEx( false );
                    args.SetCancel( true );
                }
            }
        }

        #region HighlightAllocationCallStacks

        private void gridViewInstances_SelectionChanged( object sender, DevExpress.Data.SelectionChangedEventArgs e )
        {
            // Only selection changes made outside guarded updates push the grid's selection to the
            // browser.
            if( updateState.IsUpdating )
                return;

            HighlightAllocationCallStackEx( false );
        }

        /// <summary>
        /// Matched points the browser at the shared stack. Uniform means the rows share a stack, or
        /// have none, but the browser gives no entry for it. Mixed means the rows differ. Each of
        /// these sets hideAllocationCallStacks, and Uniform and Mixed set the explanatory message.
        /// None resets both. The browser's SelectedEntry is null unless the result is Matched.
        /// </summary>
        private void HighlightAllocationCallStackEx( bool force )
        {
            if( force || actionController.IsInstanceSyncEnabled() && !updateState.IsUpdating )
            {
                ComparedInstanceSetCallStack detailsEntry;

                using( var handle = updateState.BeginUpdate() )
                {
                    SelectionState mode = GetCurrentCallStackMode( out detailsEntry );
                    // Set before the switch and cleared again only in the None case.
                    hideAllocationCallStacks = true;

                    switch( mode )
                    {
                        case SelectionState.Uniform:
                            SelectionMessage = UiStrings.MultipleCallStackVersionsHiddenMessage;
                            break;

                        case SelectionState.Mixed:
                            SelectionMessage = UiStrings.MultipleInstancesSelectedHiddenMessage;
                            break;

                        case SelectionState.None:
                            SelectionMessage = null;
                            hideAllocationCallStacks = false;
                            break;

                        case SelectionState.Matched:
                            SelectionMessage = null;
                            break;
                    }
                    allocCsBrowser.SelectedEntry = detailsEntry;
                }
            }
        }

        /// <summary>
        /// Stacks are compared by reference, so two selected instances count as sharing a stack
        /// only if they hold the same CallStack object. Rows that the profiler resolves to no
        /// instance are skipped. For example, A and B both on stack S give Matched if the browser
        /// yields an entry for S; A on S with C on T gives Mixed.
        /// </summary>
        private SelectionState GetCurrentCallStackMode( out ComparedInstanceSetCallStack detailsEntry )
        {
            detailsEntry = null;

            var mode = SelectionState.None;
            object[] selectedRows = gridControlInstances.GetSelectedRows();
            if( selectedRows.Length > 0 )
            {
                CallStack selectedCallStack = null;

                mode = SelectionState.Uniform;
                foreach( InstanceEntry entry in selectedRows )
                {
                    var selRi = profiler.GetResourceInstance( entry.InstanceNo );
                    if( selRi != null )
                    {
                        if( selectedCallStack == null )
                            selectedCallStack = selRi.CallStack;
                        else if( !Object.ReferenceEquals( selectedCallStack, selRi.CallStack ) )
                        {
                            mode = SelectionState.Mixed;
                            selectedCallStack = null;
                            break;
                        }
                    }
                }

                if( selectedCallStack != null )
                {
                    // GetOrAddEntry may return null, which leaves the result as Uniform.
                    detailsEntry = allocCsBrowser.GetOrAddEntry( selectedCallStack );
                    if( detailsEntry != null )
                        mode = SelectionState.Matched;
                }
            }
            return mode;
        }

        #endregion

        #endregion

        /// <summary>
        /// Converter for Array.ConvertAll. It assumes each selected row is an InstanceEntry.
        /// </summary>
        private static ResourceInstanceId CopyInstanceIdStatic( object row )
        {
            return ((ResourceDetailsControl.InstanceEntry)row).InstanceNo;
        }

        /// <summary>
        /// Read-only grid row. Its property names match the column FieldName values and the cases
        /// in GetSortedColumns and GetDefaultSortOrder.
        /// </summary>
        private sealed class InstanceEntry
        {
            private bool isNew;
            private CallContext creationContext;
            private ResourceInstanceId instanceNo;
            private int wrappedByCount;
            private ulong identifier;
            private long size;
            private bool isAssociatedMemory;

            internal InstanceEntry( bool isNew, CallContext creationContext, ResourceInstanceId instanceNo, int wrappedByCount, ulong identifier, long size, bool isAssociatedMemory )
            {
                this.isNew = isNew;
                this.creationContext = creationContext;
                this.instanceNo = instanceNo;
                this.wrappedByCount = wrappedByCount;
                this.identifier = identifier;
                this.size = size;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            /// <summary>
            /// Builds the truncation placeholder row. Only IsNew is set; every other field keeps
            /// its default.
            /// </summary>
            internal InstanceEntry( bool isNew )
            {
                this.isNew = isNew;
            }

            public bool IsNew
            {
                get
                {
                    return this.isNew;
                }
            }

            /// <summary>
            /// Exposed as an int so it lines up with the int values of the creation-context image
            /// combo items.
            /// </summary>
            public int CreationContext
            {
                get
                {
                    return (int)creationContext;
                }
            }

            public ResourceInstanceId InstanceNo
            {
                get
                {
                    return instanceNo;
                }
            }

            public int WrappedByCount
            {
                get
                {
                    return wrappedByCount;
                }
            }
            public ulong Identifier
            {
                get
                {
                    return identifier;
                }
            }

            public long Size
            {
                get
                {
                    return size;
                }
            }

            public bool IsAssociatedMemory
            {
                get
                {
                    return this.isAssociatedMemory;
                }
            }
        }

        /// <summary>
        /// Rows without an instance id sort after all others in any direction. Otherwise the sort
        /// fields are compared in order, the first non-zero result decides, and it is negated for
        /// Descending. For example, with Size descending then InstanceId ascending, two rows of
        /// size 10 with ids 3 and 7 put 3 first.
        /// </summary>
        private sealed class InstanceComparer : IComparer<InstanceEntry>
        {
            private ResourceInstanceFieldSortInfo[] sortFields;

            internal InstanceComparer( ResourceInstanceFieldSortInfo[] sortFields )
            {
                this.sortFields = sortFields;
            }

            public int Compare( InstanceEntry x, InstanceEntry y )
            {
                ResourceInstanceId xId = x.InstanceNo;
                ResourceInstanceId yId = y.InstanceNo;

                if( xId == ResourceInstanceId.Empty )
                {
                    if( yId == ResourceInstanceId.Empty )
                        return 0;
                    return 1;
                }
                if( yId == ResourceInstanceId.Empty )
                    return -1;

                for( int i = 0; i < this.sortFields.Length; i++ )
                {
                    ResourceInstanceFieldSortInfo sortInfo = this.sortFields[i];
                    int result;
                    switch( sortInfo.Field )
                    {
                        case ResourceInstanceField.IsNew:
                            result = x.IsNew.CompareTo( y.IsNew );
                            break;
                        case ResourceInstanceField.InstanceId:
                            result = xId.CompareTo( yId );
                            break;
                        case ResourceInstanceField.Size:
                            result = x.Size.CompareTo( y.Size );
                            break;
                        case ResourceInstanceField.WrappedByCount:
                            result = x.WrappedByCount.CompareTo( y.WrappedByCount );
                            break;
                        case ResourceInstanceField.Identifier:
                            result = x.Identifier.CompareTo( y.Identifier );
                            break;
                        case ResourceInstanceField.CreationContext:
                            result = x.CreationContext.CompareTo( y.CreationContext );
                            break;
                        default:
                            throw new InvalidOperationException( "Unexpected field identifier" );
                    }

                    if( result != 0 )
                    {
                        if( sortInfo.Direction == SortDirection.Descending )
                            return -result;
                        return result;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Overrides the allocation fields. When ShowDifferences is set it prints a per-second rate
        /// over the runtime between snapshots, so 600 allocations over 20 s show as 30.00.
        /// Otherwise it prints plain counts or bytes. Other fields go to the base class, and a null
        /// resource shows "?".
        /// </summary>
        internal sealed class SummaryRowFormatter : InfoBuilder
        {
            private ComparedResourceInfo resInfo;

            public SummaryRowFormatter( ComparedResourceInfo resInfo, TimeSpan totalRuntime,
                 bool showDifferences, bool showAssociatedInstances )
                : base( resInfo, totalRuntime, showDifferences, showAssociatedInstances )
            {
                this.resInfo = resInfo;
            }

            protected override string GetPlainFieldText( string fieldName, CultureInfo culture )
            {
                if( this.resInfo == null )
                    return "?";

                switch( fieldName )
                {
                    case "AllocatedInstancesCount":
                        if( ShowDifferences )
                        {
                            int? allocCountDiff = resInfo.AllocatedInstancesCount;
                            double seconds = this.TotalRuntime.TotalSeconds;
                            // Dividing a nullable int by a double gives a nullable double, so a
                            // missing count stays null.
                            return ValueFormatter.FormatRate( ( allocCountDiff / seconds ), "N2", culture );
                        }
                        else
                        {
                            return ValueFormatter.FormatCount( resInfo.AllocatedInstancesCount, culture );
                        }

                    case "AllocatedBytesCount":
                        if( ShowDifferences )
                        {
                            long? allocBytesDiff = resInfo.AllocatedBytesCount;
                            double seconds = this.TotalRuntime.TotalSeconds;
                            return ValueFormatter.FormatRate( ( allocBytesDiff / seconds ), "N1", culture );
                        }
                        else
                        {
                            return ValueFormatter.FormatBytes( resInfo.AllocatedBytesCount, culture );
                        }

                    case "AssociatedAllocatedInstancesCount":
                        if( ShowDifferences )
                        {
                            return ValueFormatter.FormatRate( resInfo.AssociatedAllocatedInstancesCount / this.TotalRuntime.TotalSeconds, "N2", culture );
                        }
                        else
                        {
                            return ValueFormatter.FormatCount( resInfo.AssociatedAllocatedInstancesCount, culture );
                        }

                    case "AssociatedAllocatedBytesCount":
                        if( ShowDifferences )
                        {
                            return ValueFormatter.FormatRate( resInfo.AssociatedAllocatedBytesCount / this.TotalRuntime.TotalSeconds, "N1", culture );
                        }
                        else
                        {
                            return ValueFormatter.FormatBytes( resInfo.AssociatedAllocatedBytesCount, culture );
                        }

                    default:
                        return base.GetPlainFieldText( fieldName, culture );
                }
            }
        }

        /// <summary>
        /// Describes the active New and creation-context filters in words, supplies captions and
        /// default sort directions, and on a sort change filters the set again and rebuilds the
        /// list with the selection kept.
        /// </summary>
        private sealed class ResourceGridBehavior : GridBehaviorBase
        {
            internal ResourceDetailsControl owner;

            public override string GetFilterDescription( ViewFilter filter )
            {
                bool hasNewFilter = false;
                bool newFilter = false;

                // A bool filter on the New column narrows every description to new or old
                // instances.
                ViewColumnFilterInfo filterInfo = filter[owner.colInstanceIsNew];
                if( filterInfo != null && filterInfo.Filter.Value is bool )
                {
                    hasNewFilter = true;
                    newFilter = (bool)filterInfo.Filter.Value;
                }

                filterInfo = filter[owner.colInstanceCreationKind];
                if( filterInfo != null && filterInfo.Filter.Value is int )
                {
                    // The filter value is the int from the image combo, cast back to CallContext.
                    // Combined with a New filter of true and Managed, it reads "Only show new
                    // managed runtime instances".
                    CallContext creationContext = (CallContext)(int)filterInfo.Filter.Value;
                    switch( creationContext )
                    {
                        case CallContext.Managed:
                            if( hasNewFilter )
                            {
                                if( newFilter )
                                    return "Only show new managed runtime instances";
                                return "Only show old managed runtime instances";
                            }
                            return "Only show managed runtime instances";

                        case CallContext.Unmanaged:
                            if( hasNewFilter )
                            {
                                if( newFilter )
                                    return "Only show new unmanaged interop instances";
                                return "Only show old unmanaged interop instances";
                            }
                            return "Only show unmanaged interop instances";

                        case CallContext.OtherUnmanaged:
                            if( hasNewFilter )
                            {
                                if( newFilter )
                                    return "Only show new instances with other unmanaged creation context";
                                return "Only show old instances with other unmanaged creation context";
                            }
                            return "Only show instances with other unmanaged creation context";
                    }
                }

                if( hasNewFilter )
                {
                    if( newFilter )
                        return "Only show new instances";
                    return "Only show old instances";
                }

                // Null when neither filter holds a recognized value.
                return null;
            }

            protected override DevExpress.Data.ColumnSortOrder GetDefaultSortOrder( string fieldName )
            {
                // These three columns start in descending order when sorted; every other column
                // starts ascending.
                if( fieldName == "IsNew" || fieldName == "WrappedByCount" || fieldName == "Size" )
                    return DevExpress.Data.ColumnSortOrder.Descending;

                return DevExpress.Data.ColumnSortOrder.Ascending;
            }

            public override string GetColumnCaption( string fieldName )
            {
                switch( fieldName )
                {
                    case "InstanceNo":
                        return "Instance";
                    case "CreationContext":
                        return "Creation context";
                    case "WrappedByCount":
                        return "Wrapped by (count)";
                    case "Identifier":
                        return "Identifier";
                    case "Size":
                        return "Size";
                }

                return base.GetColumnCaption( fieldName );
            }

            public override string GetColumnToolTip( string fieldName )
            {
                // Tooltips reuse the captions.
                return GetColumnCaption( fieldName );
            }

            protected override void OnSortingChanged( EventArgs e )
            {
                base.OnSortingChanged( e );

                // The truncated set depends on the sort order, so the profiler filter runs again
                // before the list is rebuilt.
                owner.UpdateSortedInstances();
                owner.UpdateInstanceList( true );
            }
        }

        private sealed class ResourceGridView : GridViewBase
        {
            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                // Supplies a data controller that does no sorting of its own.
                return new ResourceDataController();
            }

            private sealed class ResourceDataController : DevExpress.Data.GridDataController
            {
                /// <summary>
                /// Left empty, so the grid shows binding-list order. The sort indicators only drive
                /// GetSortedColumns and InstanceComparer.
                /// </summary>
                protected override void DoSortRows()
                {
                }
            }
        }

        /// <summary>
        /// Captured view state used by CaptureViewState and RestoreViewState. It is empty when no
        /// resource was shown.
        /// </summary>
        private sealed class ResourceViewState : E.SelectionState
        {
            internal ComparedResourceInfo comparedResource;
            internal UnmanagedResourceSet presentation;
            internal string sortField;
            internal bool hideZeroSort;
            internal int callStackDepth;
            internal int selectedIndex;

            public override bool IsEmpty
            {
                get
                {
                    return comparedResource == null;
                }
            }
        }

        /// <summary>
        /// Results of GetCurrentCallStackMode, which HighlightAllocationCallStackEx maps to a
        /// message and a browser entry.
        /// </summary>
        private enum SelectionState
        {
            Matched,
            None,
            Uniform,
            Mixed,
        }
    }
}
