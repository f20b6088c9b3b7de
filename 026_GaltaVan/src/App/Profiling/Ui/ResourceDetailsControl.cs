/*
 * Shows the instances of one profiled resource as compared between two snapshots: a summary strip
 * at the top, a grid of instances on the left and call stack controls on the right. A resource
 * change goes through SetResource to UpdateResourceDetails. That method refreshes the summary
 * text, fetches every instance id, caps the list at MaxInitialInstances in RetrieveInstances, and
 * then rebuilds the grid rows in UpdateInstanceList. Selection is kept in step in both directions:
 * grid to stack through SelectStackFromInstances, and stack to grid through
 * SelectInstancesFromStack. Both share the updatingState guard and the stackSelectionPending flag,
 * so selections made in code do not trigger each other's handlers. CreateViewState and
 * ApplyViewState save and restore the resource and the stack settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace App.Profiling.Ui
{
    /// <summary>
    /// All per-resource state lives in the private fields below. It is rebuilt from the base class
    /// hooks (snapshot changed, refreshed, resource updated) and from the grid and stack events.
    /// </summary>
    public class ResourceDetailsControl : ProfilerViewBase
    {
        #region Construction

        public ResourceDetailsControl()
        {
            // Must run first, because the grid, its columns and the row list's host controls are
            // created here.
            this.InitializeComponent();

            // The ResourceDataSource override of OnDataSourceChanged calls back into owner, so
            // owner is assigned before DataSource is set.
            this.instancesGrid.owner = this;
            // instanceList stays the grid's data source for the life of the control, and
            // UpdateInstanceList refills it in place through aT.
            this.instancesGrid.DataSource = instanceList;

            // Saves the designer width of the fixed-width creation context column (22) so
            // ScaleCore can put it back.
            this.creationContextWidth = creationContextColumn.Width;
        }

        #endregion

        #region Public methods/properties

        /// <summary>
        /// Lets the base class scale the control, then restores the saved width. The creation
        /// context icon column therefore keeps its designer width whatever the scale factors are.
        /// </summary>
        protected override void ScaleCore( float dx, float dy )
        {
            base.ScaleCore( dx, dy );

            creationContextColumn.Width = creationContextWidth;
            
        }

        /// <summary>
        /// Reloads the details for eb.E and passes no update message, so any earlier error text is
        /// dropped.
        /// </summary>
        private void OnSelectedResourceChanged( object sender, System.EventArgs e )
        {
            this.SetResource( eb.E, null );
        }

        /// <summary>
        /// The single way to replace the displayed resource. The error paths call it with null and
        /// a message to blank the view.
        /// </summary>
        private void SetResource( 
            ComparedResourceInfo newResource,
            string updateMessage )
        {
            this.currentResource = newResource;
            this.updateMessage = updateMessage;
            // Cleared here so an extra note from the previous resource does not show up in the
            // truncation label for the new one.
            this.extraMessage = null;
            this.UpdateResourceDetails();
        }

        /// <summary>
        /// Rebuilds the grid rows from retrievedInstances. When newFilter is true the ids of the
        /// selected rows are captured first and selected again after the reload, so a filter or
        /// data source change keeps the user's selection.
        /// </summary>
        private void UpdateInstanceList( bool newFilter )
        {
            // Runs before the rows are built because it only needs retrievalState and
            // extraMessage, which RetrieveInstances has already set.
            this.UpdateTruncatedLabel();

            ResourceInstanceId[] selectedInstances = null;
            if ( newFilter )
            {
                // The selected rows are InstanceEntry objects, including any placeholder row; only
                // their ids are kept, because the row objects are replaced below.
                object[] selectedRows = this.instancesGrid.um();

                selectedInstances =
                    Array.ConvertAll<object, ResourceInstanceId>(
                        selectedRows,
                        delegate(object o )
                        {
                            return ((InstanceEntry)o).InstanceNo;
                        } );
            }

            ComparedResourceInfo resource = this.currentResource;
            List<InstanceEntry> entries;
            bool showAssociatedMemory = false;
            if ( resource != null )
            {
                ResourceInstanceId[] instances = this.retrievedInstances;

                // The extra slot leaves room for the placeholder row that may be appended after
                // the loop.
                entries = new List<InstanceEntry>( instances.Length + 1 );

                for ( int i = 0; i < instances.Length; i++ )
                {
                    // Each id is resolved to its instance, and the values the grid shows are
                    // copied into a new InstanceEntry.
                    ResourceInstanceBase r = K.GetResourceInstance( instances[i] );

                    bool isNew = r.IsNew;
                    // When an instance has no call stack, its creation context becomes
                    // default(CallContext).
                    CallStack newStack = r.CallStack;
                    bool isAssociatedMemory = false;

                    MemoryResourceInstance mr = r as MemoryResourceInstance;
                    if ( mr != null )
                    {
                        // A memory instance counts as associated memory when it is nested, or when
                        // vq() is true and it has an outer instance id. OnRowStyle draws these
                        // rows in a greyed color.
                        isAssociatedMemory =
                            mr.IsNestedMemory ||
                            ( base.h.vq() && mr.OuterInstanceId.HasValue );
                    }

                    entries.Add(
                        new InstanceEntry( isNew, newStack != null ? newStack.CallContext : default( CallContext ), r.InstanceId, r.WrapperInstances.Count,
                        r.UnmanagedInstanceId, r.Size, isAssociatedMemory ) );
                }

                // && binds tighter than ||, so this reads IsMemoryResource || (vq() &&
                // HasAssociatedSize). For a non-memory resource with vq() false the size column is
                // hidden.
                showAssociatedMemory = resource.Resource.IsMemoryResource || base.h.vq() && resource.HasAssociatedSize;
            }
            else
            {
                entries = new List<InstanceEntry>();
            }

            // Adds one placeholder row, built with InstanceEntry(false) for a truncated subset or
            // InstanceEntry(true) for an empty result. Its other fields keep default values, and
            // rows whose InstanceNo equals ResourceInstanceId.Empty get blank or special text in
            // OnCustomColumnDisplayText.
            if ( retrievalState == RetrievedInstances.SubSet )
                entries.Add( new InstanceEntry( false ) );
            else if ( retrievalState == RetrievedInstances.Empty )
                entries.Add( new InstanceEntry( true ) );

            // Holding the update handle makes OnSelectionChanged and the other guarded handlers
            // ignore the selection changes from ClearSelection and the reselection below.
            using ( UpdateHandle h = updatingState.BeginUpdate() )
            {
                instancesView.BeginUpdate();
                instancesView.ClearSelection();
                // The paired Begin/End calls hold off repainting and data refresh until the list
                // has been swapped.
                instancesView.BeginDataUpdate();

                // Rows are sorted here with the grid's current SortInfo, because
                // ResourceGridView's data controller does nothing in DoSortRows, so the grid shows
                // rows in list order.
                entries.Sort( new InstanceEntryComparer( GetSortFields() ) );
                
                instanceList.aT( entries );

                instancesView.EndDataUpdate();

                // Runs after EndDataUpdate so the row handles looked up in SelectInstances refer
                // to the new rows.
                if ( selectedInstances != null )
                    this.SelectByIds( selectedInstances );

                sizeColumn.Visible = showAssociatedMemory;

                instancesView.EndUpdate();
            }

            // Tried again after the update handle is disposed, because with force false
            // SelectStackFromInstances does nothing while updatingState reports an update.
            if ( stackSelectionPending )
            {
                SelectStackFromInstances( false );
            }
        }

        private void UpdateHiddenStackLabel()
        {
            // A null or empty message hides the label, so setting HiddenStackMessage to null is
            // how callers hide it.
            hiddenStackLabel.Visible = !string.IsNullOrEmpty( this.HiddenStackMessage );
        }

        /// <summary>
        /// Shows the label when the list is truncated, when extraMessage is set, or both, and only
        /// while a resource is selected. With a subset of 12,345 instances the first line reads
        /// "Only the top 2,000 of 12,345 instances are included.", with digit grouping taken from
        /// CultureHelper.FormatCulture.
        /// </summary>
        private void UpdateTruncatedLabel()
        {
            if ( this.retrievalState != RetrievedInstances.All || this.extraMessage != null )
            {
                if ( this.currentResource != null )
                {
                    StringBuilder message = new StringBuilder();
                    if ( this.retrievalState != RetrievedInstances.All )
                    {
                        message.AppendFormat( CultureHelper.FormatCulture,
                            "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
                            MaxInitialInstances, this.totalInstanceCount );
                    }

                    if ( this.extraMessage != null )
                    {
                        // The newline is added only when a truncation line comes before the extra
                        // message.
                        if ( message.Length > 0 )
                            message.Append(Environment.NewLine);

                        message.Append(this.extraMessage);
                    }

                    truncatedLabel.Text = message.ToString();
                    truncatedLabel.Visible = true;
                }
                else
                {
                    truncatedLabel.Visible = false;
                }
            }
            else
            {
                truncatedLabel.Visible = false;
            }
        }

        /// <summary>
        /// Gets/sets the text displayed over the call stack list when the call stack is hidden.
        /// </summary>
        public string HiddenStackMessage
        {
            get
            {
                return this.hiddenStackLabel.Text;
            }

            set
            {
                this.hiddenStackLabel.Text = value;

                // Every assignment re-evaluates visibility, so the label text and its visibility
                // never disagree.
                this.UpdateHiddenStackLabel();
            }
        }

        /// <summary>
        /// Pushes the selected call stack onto the grid selection. It runs when forced, or when
        /// vB() is true and no update is in progress. It clears any hidden-stack message and the
        /// pending flag, because the grid now follows the stack.
        /// </summary>
        private void SelectInstancesFromStack( bool force )
        {
            if ( force ||
                ( base.h.vB() && !this.updatingState.IsUpdating ) )
            {
                using ( UpdateHandle h = this.updatingState.BeginUpdate() )
                {
                    ComparedInstanceSetCallStack selectedStack = this.N.SelectedEntry;

                    // Checked again inside because force can bypass the outer vB() test; in that
                    // case only the message and the flag are reset.
                    if ( base.h.vB() )
                    {
                        if ( selectedStack != null )
                        {
                            int depth = this.N.T;

                            // depth comes from N.T and limits the comparison that CallStack.Equals
                            // makes in CallStackMatcher.
                            this.SelectByCallStack( selectedStack.CallStack, depth );
                        }
                        else
                        {
                            // A null stack makes CallStackMatcher return false for every instance,
                            // so the grid selection is only cleared.
                            this.SelectByCallStack( null, 0 );
                        }
                    }

                    this.HiddenStackMessage = null;
                }

                this.stackSelectionPending = false;
            }
        }

        /// <summary>
        /// Pushes the grid selection onto the stack side. The pending flag is set for every outcome
        /// except None, so a stack that could not be shown yet is looked up again after the next
        /// list rebuild or stack change.
        /// </summary>
        private void SelectStackFromInstances( bool force )
        {
            if ( force ||
                ( base.h.vB() && !this.updatingState.IsUpdating ) )
            {
                using ( UpdateHandle h = this.updatingState.BeginUpdate() )
                {
                    ComparedInstanceSetCallStack selectedStack;
                    SelectionState selectionInfo = this.GetSelectedStack( out selectedStack );

                    this.stackSelectionPending = true;
                    switch ( selectionInfo )
                    {
                        case SelectionState.Instances:
                            // The selected instances did not resolve to a single displayable
                            // stack, so the ImageResources text is shown over the stack list.
                            this.HiddenStackMessage = ImageResources.F;
                            break;
                        case SelectionState.Conflicting:
                            // The selected instances have different stacks; a different
                            // ImageResources text is shown.
                            this.HiddenStackMessage = ImageResources.Vy;
                            break;
                        case SelectionState.None:
                            this.HiddenStackMessage = null;
                            this.stackSelectionPending = false;
                            break;
                        case SelectionState.Resolved:
                            this.HiddenStackMessage = null;
                            break;
                    }

                    // selectedStack is null unless the state is Resolved, so the stack selection
                    // is cleared whenever no single stack applies.
                    this.N.SelectedEntry = selectedStack;
                }
            }
        }

        /// <summary>
        /// Works out which stack the selected rows share. Ids that resolve to null are skipped. A
        /// null CallStack on the first instance leaves the slot empty, so the next instance's stack
        /// is taken instead. Rows with stacks S and S give S and, if N.NB returns an entry,
        /// Resolved. Rows with S and T give Conflicting and a null iStack.
        /// </summary>
        private SelectionState GetSelectedStack( out ComparedInstanceSetCallStack iStack )
        {
            iStack = null;

            SelectionState selectionInfo = SelectionState.None;

            object[] selectedEntries = this.instancesGrid.um();
            
            // With no rows selected the result is None and iStack stays null.
            if ( selectedEntries.Length > 0 )
            {
                CallStack lastSelectedStack = null;

                selectionInfo = SelectionState.Instances;

                foreach ( InstanceEntry selectedEntry in selectedEntries )
                {
                    ResourceInstanceBase r =
                        K.GetResourceInstance( selectedEntry.InstanceNo );

                    if ( r != null )
                    {
                        if ( lastSelectedStack == null )
                        {
                            lastSelectedStack = r.CallStack;
                        }
                        else
                        {
                            // Stacks are compared with !=, and one mismatch ends the scan;
                            // clearing lastSelectedStack keeps the lookup below from running.
                            if ( lastSelectedStack != r.CallStack )
                            {
                                selectionInfo = SelectionState.Conflicting;
                                lastSelectedStack = null;
                                break;
                            }
                        }
                    }
                }

                if ( lastSelectedStack != null )
                {
                    // If N.NB gives no entry for the shared stack the state stays Instances, which
                    // SelectStackFromInstances reports as hidden.
                    iStack = this.N.NB( lastSelectedStack );

                    if ( iStack != null )
                        selectionInfo = SelectionState.Resolved;
                }
            }

            return selectionInfo;
        }

        /// <summary>
        /// Clears the grid selection and then selects every row whose instance passes filter;
        /// placeholder rows or ids that resolve to null are never selected. The Begin/EndSelection
        /// pair sits in try/finally, so selection batching always ends even if filter throws.
        /// </summary>
        internal void SelectInstances( Predicate<ResourceInstanceBase> filter )
        {
            this.instancesView.BeginSelection();

            try
            {
                this.instancesView.ClearSelection();

                // When base.l is null the method stops after clearing the selection.
                if ( base.l != null )
                {
                    int firstRow = int.MaxValue;

                    // i is a list index; GetRowHandle turns it into the view's row handle for that
                    // row.
                    for ( int i = 0; i < this.instanceList.F; i++ )
                    {
                        InstanceEntry entry = (InstanceEntry)this.instanceList[ i ];

                        ResourceInstanceBase r = 
                            K.GetResourceInstance( entry.InstanceNo );

                        if ( r != null && filter( r ) )
                        {
                            int rowHandle = this.instancesView.GetRowHandle(i);
                            this.instancesView.SelectRow(rowHandle);

                            // Negative visible indexes stand for rows that are not visible; they
                            // stay selected but do not count for scrolling.
                            int visibleIndex = this.instancesView.GetVisibleIndex(rowHandle);
                            if ( visibleIndex >= 0 && visibleIndex != System.Int32.MinValue )
                                firstRow = Math.Min(firstRow, visibleIndex);
                        }
                    }

                    // With selected rows at visible indexes 40, 12 and 57 the grid scrolls so that
                    // row 12 is at the top; with none visible it does not scroll.
                    if ( firstRow != int.MaxValue )
                        this.instancesView.TopRowIndex = firstRow;
                }
            }
            finally
            {
                this.instancesView.EndSelection();
            }
        }

        internal void SelectByCallStack( CallStack stack, int depth )
        {
            // Frames are only fetched when a stack is given, and base.l is dereferenced only in
            // that case.
            CallStackFrame[] displayedStack = 
                stack != null ? base.l.GetCallStackFunctions( stack ) : null;

            // containsSearch is false, so Matches uses the depth-limited Equals comparison and the
            // frames are not searched.
            CallStackMatcher matcher = new CallStackMatcher( stack, displayedStack, depth, false );

            this.SelectInstances( matcher.Matches );
        }

        internal void SelectByIds(ResourceInstanceId[] instances)
        {
            // Each row is checked by a linear scan of the ids, so the cost is rows times ids.
            InstanceIdMatcher matcher = new InstanceIdMatcher( instances );

            this.SelectInstances( matcher.Contains );
        }

        /// <summary>
        /// Chooses the fields for the detailed summary. When vq() is true the "Associated" variants
        /// are used. Byte fields are dropped when the resource has no such data. With no resource
        /// both flags keep their defaults and every field is added.
        /// </summary>
        private void AddDetailedFields( Wu workspace, Wu allWorkspace )
        {
            bool hasAssociatedData = true;
            bool showAssociatedData =
                base.h.vq();
            ComparedResourceInfo resource = this.currentResource;
            if ( resource != null )
            {
                if ( showAssociatedData )
                {
                    hasAssociatedData = resource.HasAssociatedSize;
                }
                else
                {
                    hasAssociatedData = resource.Resource.IsMemoryResource;
                }
            }

            // Example: a non-memory resource with vq() false gets LiveInstancesCount,
            // DeltaLiveInstancesCount and AllocatedInstancesCount only, because hasAssociatedData
            // is false.
            workspace.HC( showAssociatedData ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            workspace.HC( showAssociatedData ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount" );
            if ( hasAssociatedData )
            {
                workspace.HC( showAssociatedData ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
                workspace.HC( showAssociatedData ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount" );
            }
            workspace.HC( showAssociatedData ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount" );
            if ( hasAssociatedData )
                workspace.HC( showAssociatedData ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount" );

            // The second formatter holds the figures for all instances; XN is called after each
            // group.
            allWorkspace.HC( showAssociatedData ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount" );
            allWorkspace.HC( showAssociatedData ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount" );
            allWorkspace.XN();
            if ( hasAssociatedData )
            {
                allWorkspace.HC( showAssociatedData ? "AssociatedMaxSize" : "MaxSize" );
                allWorkspace.HC( showAssociatedData ? "AssociatedMinSize" : "MinSize" );
                allWorkspace.XN();
            }
        }

        /// <summary>
        /// Same flag logic as AddDetailedFields, but only the live count, the live bytes and the
        /// size range are added, with no delta or allocation fields.
        /// </summary>
        private void AddBasicFields( Wu workspace, Wu allWorkspace )
        {
            bool hasAssociatedData = true;
            bool showAssociatedData = 
                base.h.vq();
            ComparedResourceInfo resource = this.currentResource;
            if ( resource != null )
            {
                if ( showAssociatedData )
                {
                    hasAssociatedData = resource.HasAssociatedSize;
                }
                else
                {
                    hasAssociatedData = resource.Resource.IsMemoryResource;
                }
            }

            workspace.HC( showAssociatedData ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            if ( hasAssociatedData )
                workspace.HC( showAssociatedData ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
            if ( hasAssociatedData )
            {
                allWorkspace.HC( showAssociatedData ? "AssociatedMaxSize" : "MaxSize" );
                allWorkspace.HC( showAssociatedData ? "AssociatedMinSize" : "MinSize" );
                allWorkspace.XN();
            }
        }

        /// <summary>
        /// Rebuilds the summary strip from the current resource, which may be null. deltaTime is
        /// the primary snapshot's runtime minus the comparison snapshot's runtime, for example 90 s
        /// minus 30 s giving 60 s.
        /// </summary>
        private void UpdateInfoControl()
        {
            ComparedResourceInfo resource = this.currentResource;
            TimeSpan deltaTime =
                K.PrimarySnapshot.AccumulatedRuntime - K.ComparisonSnapshot.AccumulatedRuntime;

            ComparedTextFormatter workspace = new ComparedTextFormatter( resource,
                deltaTime, this.G, this.r );
            ComparedTextFormatter allInstancesWorkspace = new ComparedTextFormatter( resource,
                deltaTime, this.G, this.r );

            // u false picks the detailed field set and u true the basic one.
            if ( !this.u )
            {
                this.AddDetailedFields( workspace, allInstancesWorkspace );
            }
            else
            {
                this.AddBasicFields( workspace, allInstancesWorkspace );
            }

            // The results of XH and XD from both formatters are handed to infoControl's T, P, U
            // and F.
            infoControl.T = workspace.XH();
            infoControl.P = allInstancesWorkspace.XH();
            infoControl.U = workspace.XD();
            infoControl.F = allInstancesWorkspace.XD();
        }

        /// <summary>
        /// Reloads everything for currentResource: clears the pending stack flag, refreshes the
        /// summary, fetches all instance ids, caps and builds the grid rows, and finally lines the
        /// grid up with the stack selection. Grid work is done under the update handle so that row
        /// rebuilding does not start grid-to-stack syncing.
        /// </summary>
        private void UpdateResourceDetails()
        {
            ComparedResourceInfo resource = this.currentResource;

            try
            {
                this.stackSelectionPending = false;

                this.UpdateInfoControl();

                using ( UpdateHandle h = this.updatingState.BeginUpdate() )
                {
                    if ( resource != null )
                    {
                        this.allInstances = this.K.GetResourceInstances( resource.Resource );

                        this.N.Resource = resource;
                    }
                    else
                    {
                        this.allInstances = null;

                        this.N.Resource = null;
                    }

                    // The New column is shown only when the snapshots carry new and removed data.
                    this.isNewColumn.Visible = this.K.HasNewAndRemovedData;

                    this.RetrieveInstances();

                    // false: a new resource has no earlier selection to restore.
                    this.UpdateInstanceList( false );
                }

                if ( base.h.vB() )
                {
                    // Called after the update handle is disposed so the IsUpdating check inside
                    // does not skip it.
                    this.SelectInstancesFromStack( false );
                }
            }
            catch ( OutOfMemoryException loomException )
            {
                // If resource is null, rethrow since we cannot do anything in that situation
                if ( resource == null )
                    throw;

                // The reset calls UpdateResourceDetails again with null. A second
                // OutOfMemoryException there is rethrown by the null check above, so this
                // recursion stops after one level.
                logger.Error( "OutOfMemoryException caught in UpdateTypeDetails for " + resource.FullName, loomException );
                this.SetResource( null, "Not enough memory to retrieve Resource information." );
            }
            catch ( Exception ex )
            {
                // Just rethrow fatal exceptions
                if ( ExceptionManager.IsFatalException( ex ) )
                {
                    throw;
                }

                ExceptionManager.UnexpectedException( ex );
                // The reset only happens when a resource was loaded, so a failure while showing
                // nothing does not call SetResource again.
                if ( resource != null )
                    this.SetResource( null, "An error occured while retrieving Resource information." );
            }
        }

        /// <summary>
        /// Chooses which instance ids reach the grid. Up to MaxInitialInstances ids are taken as
        /// they are. Above that, K.FilterResourceInstances is asked for the top entries by the
        /// grid's current sort and New filter, and it also sets retrievalState and
        /// totalInstanceCount. Example: 5,000 ids with the New filter set to true give MaxInstances
        /// 2000, UseNewFilter true and NewFilter true.
        /// </summary>
        private void RetrieveInstances()
        {
            if ( this.allInstances == null || 
                this.allInstances.Length <= MaxInitialInstances )
            {
                // This might also be null
                this.retrievedInstances = this.allInstances;
                this.retrievalState = RetrievedInstances.All;
            }
            else
            {
                ResourceInstanceFieldSortInfo[] sortedFields = this.GetSortFields();

                ResourceInstancesFilter filter = new ResourceInstancesFilter();
                filter.MaxInstances = MaxInitialInstances;
                filter.SortedFields = sortedFields;

                ColumnFilterInfo currentFilter =
                    this.isNewColumn.FilterInfo;
                // The New column filter only applies when its value is a bool;
                // OnNewInstanceEditValueChanging can leave it null, and then no New filter is
                // sent.
                if ( currentFilter != null && currentFilter.Value is bool )
                {
                    filter.UseNewFilter = true;
                    filter.NewFilter = (bool)currentFilter.Value ;
                }

                this.retrievedInstances = this.K.FilterResourceInstances( this.allInstances, filter, 
                    out this.retrievalState, out this.totalInstanceCount);
            }
        }

        /// <summary>
        /// Turns the grid's sort columns, in priority order, into field and direction pairs.
        /// Sorting Size descending and then Instance ascending gives [(Size, Descending),
        /// (InstanceId, Ascending)]. A column whose FieldName has no case here throws, so a new
        /// sortable column needs a case here and in InstanceEntryComparer.
        /// </summary>
        private ResourceInstanceFieldSortInfo[] GetSortFields()
        {
            // Sort according to current column order
            GridColumnSortInfoCollection sortInfo = this.instancesView.SortInfo;

            List<ResourceInstanceFieldSortInfo> fields =
                new List<ResourceInstanceFieldSortInfo>( sortInfo.Count );

            for ( int i = 0 ; i < sortInfo.Count ; i++ )
            {
                ResourceInstanceField field;

                GridColumnSortInfo columnSortInfo = sortInfo[ i ];

                bool invertSort = false;
                switch ( columnSortInfo.Column.FieldName )
                {
                    case "IsNew":
                        field = ResourceInstanceField.IsNew;
                        break;

                    case "InstanceNo":
                        field = invertSort ? ResourceInstanceField.InstanceId : 
                            ResourceInstanceField.InstanceId;
                        break;

                    case "Size":
                        field = ResourceInstanceField.Size;
                        break;

                    case "Identifier":
                        field = ResourceInstanceField.Identifier;
                        break;
                    case "WrappedByCount":
                        field = ResourceInstanceField.WrapperCount;
                        break;
                    case "CreationContext":
                        field = ResourceInstanceField.CreationContext;
                        break;

                    default:
                        throw new InvalidOperationException(
                            "Unexpected field name in UpdateSortedInstances" );
                }

                SortDirection sortDirection;
                if ( columnSortInfo.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending )
                {
                    sortDirection = invertSort ? SortDirection.Descending : SortDirection.Ascending;
                }
                else
                {
                    sortDirection = invertSort ? SortDirection.Ascending : SortDirection.Descending;
                }

                fields.Add(
                    new ResourceInstanceFieldSortInfo(
                        field, sortDirection ) );
            }

            return fields.ToArray();
        }

        /// <summary>
        /// Only the summary depends on the snapshots' figures, so the instance grid is not rebuilt
        /// here.
        /// </summary>
        protected override void OnSnapshotChanged( EventArgs e )
        {
            base.OnSnapshotChanged( e );

            this.UpdateInfoControl();
        }

        /// <summary>
        /// Same as a snapshot change: only the summary figures are recomputed.
        /// </summary>
        protected override void OnRefreshed( EventArgs e )
        {
            base.OnRefreshed( e );

            this.UpdateInfoControl();
        }

        protected override void OnBaseEventPassthrough( EventArgs e )
        {
            base.OnBaseEventPassthrough( e );
        }

        /// <summary>
        /// A resource update changes the instances themselves, so the full reload runs.
        /// </summary>
        protected override void OnResourceUpdated( EventArgs e )
        {
            base.OnResourceUpdated( e );

            this.UpdateResourceDetails();
        }

        private void OnViewChanged( object sender, System.EventArgs e )
        {
        }

        #endregion

        #region Packagewide methods/properties

        /// <summary>
        /// components owns the image collection created in InitializeComponent, so disposing it
        /// releases those images.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && this.components != null )
            {
                this.components.Dispose();
            }

            base.Dispose( disposing );
        }

        #endregion

        #region Private methods/properties

        /// <summary>
        /// Designer layout: a split container holds the instance grid and truncation label in the
        /// first panel and the stack controls in the second. Here the grid gets multi-select,
        /// read-only cells and an auto filter row, and the RowStyle, CustomColumnDisplayText, New
        /// check edit and creation context click handlers are attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControl = new InfoControl();
            this.hideZeroSortCheckBox = new System.Windows.Forms.CheckBox();
            this.sortByLabel = new System.Windows.Forms.Label();
            this.stackDepthLabel = new System.Windows.Forms.Label();
            this.callStackGroupBox = new System.Windows.Forms.GroupBox();
            this.callStackPanel = new System.Windows.Forms.Panel();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.retrievingLabel = new DevExpress.XtraEditors.LabelControl();
            this.hiddenStackLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackList = new CallStackList();
            this.stacksInfoControl = new InfoControl();
            this.instancesGrid = new ResourceDetailsControl.ResourceDataSource();
            this.instancesView = new ResourceDetailsControl.ResourceGridView();
            this.isNewColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.newInstanceCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.creationContextColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.creationContextCombo = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.images = new DevExpress.Utils.ImageCollection( this.components );
            this.instanceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.wrappedByColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.identifierColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.sizeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.truncatedLabel = new DevExpress.XtraEditors.LabelControl();
            this.depthCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.sortCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.instanceNavigator = new InstanceNavigator();
            this.callStackGroupBox.SuspendLayout();
            this.callStackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.newInstanceCheckEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.creationContextCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.images)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.depthCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortCombo.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.F = "";
            this.infoControl.U = "Total instances: 123 etc.";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl.G = false;
            this.infoControl.D = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.s = 2147483647;
            this.infoControl.Name = "b";
            this.infoControl.Size = new System.Drawing.Size(946, 26);
            this.infoControl.TabIndex = 4;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.B = new System.Windows.Forms.Padding(3);
            // 
            // hideZeroSortCheckBox
            // 
            this.hideZeroSortCheckBox.Checked = true;
            this.hideZeroSortCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.hideZeroSortCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hideZeroSortCheckBox.Location = new System.Drawing.Point(311, 1);
            this.hideZeroSortCheckBox.Name = "P";
            this.hideZeroSortCheckBox.Size = new System.Drawing.Size(182, 24);
            this.hideZeroSortCheckBox.TabIndex = 2;
            this.hideZeroSortCheckBox.Text = "Hide stacks with zero sort value";
            // 
            // sortByLabel
            // 
            this.sortByLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sortByLabel.Location = new System.Drawing.Point(3, 6);
            this.sortByLabel.Name = "S";
            this.sortByLabel.Size = new System.Drawing.Size(86, 18);
            this.sortByLabel.TabIndex = 0;
            this.sortByLabel.Text = "Sort stacks by:";
            // 
            // stackDepthLabel
            // 
            this.stackDepthLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stackDepthLabel.Location = new System.Drawing.Point(3, 37);
            this.stackDepthLabel.Name = "g";
            this.stackDepthLabel.Size = new System.Drawing.Size(100, 14);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            // 
            // callStackGroupBox
            // 
            this.callStackGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackGroupBox.Controls.Add(this.callStackPanel);
            this.callStackGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.callStackGroupBox.Location = new System.Drawing.Point(6, 58);
            this.callStackGroupBox.Name = "q";
            this.callStackGroupBox.Padding = new System.Windows.Forms.Padding(6);
            this.callStackGroupBox.Size = new System.Drawing.Size(479, 426);
            this.callStackGroupBox.TabIndex = 5;
            this.callStackGroupBox.TabStop = false;
            this.callStackGroupBox.Text = "Call stack:";
            // 
            // callStackPanel
            // 
            this.callStackPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackPanel.Controls.Add(this.progressBar);
            this.callStackPanel.Controls.Add(this.retrievingLabel);
            this.callStackPanel.Controls.Add(this.hiddenStackLabel);
            this.callStackPanel.Controls.Add(this.callStackList);
            this.callStackPanel.Controls.Add(this.stacksInfoControl);
            this.callStackPanel.Location = new System.Drawing.Point(7, 27);
            this.callStackPanel.Name = "l";
            this.callStackPanel.Size = new System.Drawing.Size(463, 394);
            this.callStackPanel.TabIndex = 10;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBar.Location = new System.Drawing.Point(185, 156);
            this.progressBar.Name = "ev";
            this.progressBar.Size = new System.Drawing.Size(100, 18);
            this.progressBar.TabIndex = 6;
            // 
            // retrievingLabel
            // 
            this.retrievingLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.retrievingLabel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.retrievingLabel.Appearance.Options.UseBackColor = true;
            this.retrievingLabel.Location = new System.Drawing.Point(159, 141);
            this.retrievingLabel.Name = "eO";
            this.retrievingLabel.Size = new System.Drawing.Size(142, 13);
            this.retrievingLabel.TabIndex = 5;
            this.retrievingLabel.Text = "Retrieving allocation stacks...";
            // 
            // hiddenStackLabel
            // 
            this.hiddenStackLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.hiddenStackLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.hiddenStackLabel.Appearance.Options.UseBackColor = true;
            this.hiddenStackLabel.Appearance.Options.UseTextOptions = true;
            this.hiddenStackLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.hiddenStackLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.hiddenStackLabel.Location = new System.Drawing.Point(58, 169);
            this.hiddenStackLabel.Name = "ej";
            this.hiddenStackLabel.Size = new System.Drawing.Size(354, 27);
            this.hiddenStackLabel.TabIndex = 2;
            this.hiddenStackLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.hiddenStackLabel.Visible = false;
            // 
            // callStackList
            // 
            this.callStackList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackList.r = false;
            this.callStackList.HorizontalScrollbar = true;
            this.callStackList.Location = new System.Drawing.Point(0, 0);
            this.callStackList.Name = "W";
            this.callStackList.F = null;
            this.callStackList.Size = new System.Drawing.Size(463, 372);
            this.callStackList.TabIndex = 0;
            // 
            // stacksInfoControl
            // 
            this.stacksInfoControl.BackColor = System.Drawing.SystemColors.Info;
            this.stacksInfoControl.F = "";
            this.stacksInfoControl.U = "infoControl1 in allocation stacks";
            this.stacksInfoControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.stacksInfoControl.G = false;
            this.stacksInfoControl.D = new System.Windows.Forms.Padding(1);
            this.stacksInfoControl.Location = new System.Drawing.Point(0, 372);
            this.stacksInfoControl.s = 2147483647;
            this.stacksInfoControl.Name = "k";
            this.stacksInfoControl.Size = new System.Drawing.Size(463, 22);
            this.stacksInfoControl.TabIndex = 1;
            this.stacksInfoControl.Text = "infoControl1 in allocation stacks";
            this.stacksInfoControl.B = new System.Windows.Forms.Padding(3);
            // 
            // instancesGrid
            // 
            this.instancesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesGrid.Location = new System.Drawing.Point(3, 2);
            this.instancesGrid.MainView = this.instancesView;
            this.instancesGrid.Name = "j";
            this.instancesGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.newInstanceCheckEdit,
            this.repositoryItemCheckEdit2,
            this.creationContextCombo});
            this.instancesGrid.Size = new System.Drawing.Size(448, 469);
            this.instancesGrid.TabIndex = 4;
            this.instancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.instancesView});
            this.instancesGrid.r = null;
            // 
            // instancesView
            // 
            this.instancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.isNewColumn,
            this.creationContextColumn,
            this.instanceColumn,
            this.wrappedByColumn,
            this.identifierColumn,
            this.sizeColumn});
            this.instancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.instancesView.GridControl = this.instancesGrid;
            this.instancesView.Images = this.images;
            this.instancesView.Name = "gridView";
            this.instancesView.OptionsBehavior.Editable = false;
            this.instancesView.OptionsCustomization.AllowColumnMoving = false;
            this.instancesView.OptionsCustomization.AllowGroup = false;
            this.instancesView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.instancesView.OptionsFilter.AllowMRUFilterList = false;
            this.instancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.instancesView.OptionsSelection.MultiSelect = true;
            this.instancesView.OptionsView.ShowAutoFilterRow = true;
            this.instancesView.OptionsView.ShowGroupPanel = false;
            this.instancesView.OptionsView.ShowIndicator = false;
            this.instancesView.RowHeight = 12;
            this.instancesView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.OnCustomColumnDisplayText);
            this.instancesView.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.OnRowStyle);
            // 
            // isNewColumn
            // 
            this.isNewColumn.Caption = "New";
            this.isNewColumn.ColumnEdit = this.newInstanceCheckEdit;
            this.isNewColumn.FieldName = "IsNew";
            this.isNewColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isNewColumn.ImageIndex = 6;
            this.isNewColumn.MinWidth = 26;
            this.isNewColumn.Name = "gcIsNew";
            this.isNewColumn.OptionsColumn.AllowMove = false;
            this.isNewColumn.OptionsColumn.AllowSize = false;
            this.isNewColumn.OptionsColumn.FixedWidth = true;
            this.isNewColumn.OptionsColumn.ShowCaption = false;
            this.isNewColumn.OptionsFilter.AllowFilter = false;
            this.isNewColumn.ToolTip = "New instance";
            this.isNewColumn.Visible = true;
            this.isNewColumn.VisibleIndex = 0;
            this.isNewColumn.Width = 26;
            // 
            // newInstanceCheckEdit
            // 
            this.newInstanceCheckEdit.AutoHeight = false;
            this.newInstanceCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.newInstanceCheckEdit.Name = "riCheckNewInstance";
            this.newInstanceCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("f.PictureChecked")));
            this.newInstanceCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("f.PictureGrayed")));
            this.newInstanceCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("f.PictureUnchecked")));
            this.newInstanceCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnNewInstanceEditValueChanging);
            // 
            // creationContextColumn
            // 
            this.creationContextColumn.Caption = "Creation context";
            this.creationContextColumn.ColumnEdit = this.creationContextCombo;
            this.creationContextColumn.FieldName = "CreationContext";
            this.creationContextColumn.MinWidth = 22;
            this.creationContextColumn.Name = "gcCreationContext";
            this.creationContextColumn.OptionsColumn.AllowMove = false;
            this.creationContextColumn.OptionsColumn.AllowSize = false;
            this.creationContextColumn.OptionsColumn.FixedWidth = true;
            this.creationContextColumn.OptionsColumn.ShowCaption = false;
            this.creationContextColumn.OptionsFilter.AllowFilter = false;
            this.creationContextColumn.ToolTip = "Creation context";
            this.creationContextColumn.Visible = true;
            this.creationContextColumn.VisibleIndex = 1;
            this.creationContextColumn.Width = 22;
            // 
            // creationContextCombo
            // 
            this.creationContextCombo.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.creationContextCombo.AutoHeight = false;
            this.creationContextCombo.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Unmanaged interop", 2, 3),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Managed runtime", 3, 5),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Other unmanaged", 4, 1)});
            this.creationContextCombo.Name = "riComboCreationContext";
            this.creationContextCombo.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.creationContextCombo.SmallImages = this.images;
            this.creationContextCombo.Click += new System.EventHandler(this.OnCreationContextClick);
            // 
            // images
            // 
            this.images.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("x.ImageStream")));
            // 
            // instanceColumn
            // 
            this.instanceColumn.Caption = "Instance";
            this.instanceColumn.DisplayFormat.FormatString = "\'#\'#,#";
            this.instanceColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instanceColumn.FieldName = "InstanceNo";
            this.instanceColumn.Name = "gcInstance";
            this.instanceColumn.OptionsFilter.AllowAutoFilter = false;
            this.instanceColumn.OptionsFilter.AllowFilter = false;
            this.instanceColumn.Visible = true;
            this.instanceColumn.VisibleIndex = 2;
            this.instanceColumn.Width = 81;
            // 
            // wrappedByColumn
            // 
            this.wrappedByColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.wrappedByColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.wrappedByColumn.Caption = "Wrapped by (count)";
            this.wrappedByColumn.FieldName = "WrappedByCount";
            this.wrappedByColumn.Name = "gcWrappedBy";
            this.wrappedByColumn.OptionsFilter.AllowAutoFilter = false;
            this.wrappedByColumn.OptionsFilter.AllowFilter = false;
            this.wrappedByColumn.Visible = true;
            this.wrappedByColumn.VisibleIndex = 3;
            this.wrappedByColumn.Width = 114;
            // 
            // identifierColumn
            // 
            this.identifierColumn.Caption = "Identifier";
            this.identifierColumn.DisplayFormat.FormatString = "\"0x\"x";
            this.identifierColumn.FieldName = "Identifier";
            this.identifierColumn.GroupFormat.FormatString = "\'0x\'x";
            this.identifierColumn.GroupFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.identifierColumn.Name = "gcIdentifier";
            this.identifierColumn.OptionsFilter.AllowAutoFilter = false;
            this.identifierColumn.OptionsFilter.AllowFilter = false;
            this.identifierColumn.Visible = true;
            this.identifierColumn.VisibleIndex = 4;
            this.identifierColumn.Width = 87;
            // 
            // sizeColumn
            // 
            this.sizeColumn.Caption = "Size";
            this.sizeColumn.DisplayFormat.FormatString = "N0";
            this.sizeColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.sizeColumn.FieldName = "Size";
            this.sizeColumn.Name = "gcSize";
            this.sizeColumn.OptionsFilter.AllowAutoFilter = false;
            this.sizeColumn.OptionsFilter.AllowFilter = false;
            this.sizeColumn.Visible = true;
            this.sizeColumn.VisibleIndex = 5;
            this.sizeColumn.Width = 76;
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainer.Location = new System.Drawing.Point(0, 26);
            this.splitContainer.Name = "h";
            this.splitContainer.Panel1.Controls.Add(this.instancesGrid);
            this.splitContainer.Panel1.Controls.Add(this.truncatedLabel);
            this.splitContainer.Panel1.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainer.Panel1.ShowCaption = true;
            this.splitContainer.Panel1.Text = "Resource instances";
            this.splitContainer.Panel2.Controls.Add(this.depthCombo);
            this.splitContainer.Panel2.Controls.Add(this.sortCombo);
            this.splitContainer.Panel2.Controls.Add(this.instanceNavigator);
            this.splitContainer.Panel2.Controls.Add(this.sortByLabel);
            this.splitContainer.Panel2.Controls.Add(this.stackDepthLabel);
            this.splitContainer.Panel2.Controls.Add(this.callStackGroupBox);
            this.splitContainer.Panel2.Controls.Add(this.hideZeroSortCheckBox);
            this.splitContainer.Panel2.ShowCaption = true;
            this.splitContainer.Panel2.Text = "Allocation stacks";
            this.splitContainer.Size = new System.Drawing.Size(946, 487);
            this.splitContainer.SplitterPosition = 454;
            this.splitContainer.TabIndex = 11;
            this.splitContainer.Text = "splitContainerControl1";
            // 
            // truncatedLabel
            // 
            this.truncatedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.truncatedLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.truncatedLabel.Location = new System.Drawing.Point(3, 471);
            this.truncatedLabel.Name = "em";
            this.truncatedLabel.Size = new System.Drawing.Size(448, 13);
            this.truncatedLabel.TabIndex = 5;
            this.truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // depthCombo
            // 
            this.depthCombo.Location = new System.Drawing.Point(106, 30);
            this.depthCombo.Name = "ei";
            this.depthCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.depthCombo.Size = new System.Drawing.Size(202, 20);
            this.depthCombo.TabIndex = 13;
            // 
            // sortCombo
            // 
            this.sortCombo.Location = new System.Drawing.Point(106, 3);
            this.sortCombo.Name = "ec";
            this.sortCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.sortCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.sortCombo.Size = new System.Drawing.Size(202, 20);
            this.sortCombo.TabIndex = 12;
            // 
            // instanceNavigator
            // 
            this.instanceNavigator.Buttons.Append.Visible = false;
            this.instanceNavigator.Buttons.CancelEdit.Visible = false;
            this.instanceNavigator.Buttons.Edit.Visible = false;
            this.instanceNavigator.Buttons.EndEdit.Visible = false;
            this.instanceNavigator.Buttons.NextPage.Visible = false;
            this.instanceNavigator.Buttons.PrevPage.Visible = false;
            this.instanceNavigator.Buttons.Remove.Visible = false;
            this.instanceNavigator.Location = new System.Drawing.Point(106, 57);
            this.instanceNavigator.Name = "eP";
            this.instanceNavigator.Size = new System.Drawing.Size(202, 20);
            this.instanceNavigator.TabIndex = 11;
            this.instanceNavigator.TabStop = true;
            this.instanceNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.instanceNavigator.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.infoControl);
            this.Name = "AFH";
            this.Size = new System.Drawing.Size(946, 513);
            this.callStackGroupBox.ResumeLayout(false);
            this.callStackPanel.ResumeLayout(false);
            this.callStackPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.newInstanceCheckEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.creationContextCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.images)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.depthCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortCombo.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        private void OnSummaryClicked( object sender, System.EventArgs e )
        {
        }

        /// <summary>
        /// Handles UiCommands.S from the grid and marks it handled even when nothing is selected.
        /// GetInstanceIds drops placeholder rows before the ids are passed to base.f.H.
        /// </summary>
        private void OnProcessUICommand( object sender, GaltaVan.UI.ProcessUICommandEventArgs e )
        {
            if ( e.Command == UiCommands.S )
            {
                e.Handled = true;

                ResourceInstanceId[] instanceNos =
                    GetInstanceIds(this.instancesGrid.um());
                if ( instanceNos.Length > 0 )
                {
                    ResourceInstanceId instanceNo;
                    ResourceInstanceId[] resourceInstances;
                    // With one row selected, the set passed on is every row from uc() and the
                    // current id is the selected one.
                    if ( instanceNos.Length == 1 )
                    {
                        ResourceInstanceId[] allInstanceNos =
                            GetInstanceIds(this.instancesGrid.uc());
                        instanceNo = instanceNos[0];
                        resourceInstances = allInstanceNos;
                    }
                    else
                    {
                        // With several rows selected, the set is the selection and the current id
                        // is the row in L if it holds a real instance. Otherwise it is the first
                        // selected id; for example, rows #7 and #9 with #9 in L give the set {7,
                        // 9} and current 9.
                        resourceInstances = instanceNos;

                        InstanceEntry selectedEntry =
                            this.instancesGrid.L as InstanceEntry;
                        if ( selectedEntry != null &&
                            selectedEntry.InstanceNo != ResourceInstanceId.Empty )
                        {
                            instanceNo = selectedEntry.InstanceNo;
                        }
                        else
                        {
                            instanceNo = resourceInstances[ 0 ];
                        }
                    }

                    base.f.H( instanceNo, 
                        new AppServices.ResourceInstanceCollection( resourceInstances ), true, 
                        true);
                }
            }
        }

        /// <summary>
        /// Builds an array that fits exactly: the first pass counts the usable rows and the second
        /// fills them in. Rows that are not InstanceEntry, or that hold the Empty id, are skipped;
        /// [#5, placeholder, #8] gives [#5, #8].
        /// </summary>
        private static ResourceInstanceId[] GetInstanceIds( object[] selectedEntries )
        {
            int idCount = 0;
            foreach ( object row in selectedEntries )
            {
                InstanceEntry e = row as InstanceEntry;
                if ( e != null && e.InstanceNo != ResourceInstanceId.Empty )
                    idCount++;
            }

            int j = 0;

            ResourceInstanceId[] instanceNos = new ResourceInstanceId[ idCount ];
            foreach ( object row in selectedEntries )
            {
                InstanceEntry e = row as InstanceEntry;
                if ( e != null && e.InstanceNo != ResourceInstanceId.Empty )
                {
                    instanceNos[ j++ ] = e.InstanceNo;
                }
            }

            return instanceNos;
        }

        /// <summary>
        /// Saves the resource, eb.M and the stack settings read from N so ApplyViewState can
        /// rebuild the view later.
        /// </summary>
        internal AppServices.PresenterState CreateViewState()
        {
            ViewState state = new ViewState();
            state.resource = this.currentResource;
            state.viewSource = this.eb.M;

            state.selectedIndex = this.N.SelectedIndex;
            state.hideZeroSort = this.N.HideZeroSortStacks;
            state.depth = this.N.T;
            state.sortField = this.N.CurrentSortField;

            return state;
        }

        /// <summary>
        /// Accepts only ViewState and throws ArgumentException for any other PresenterState. The
        /// saved resource is looked up again through K.GetComparedResource, so the restored view
        /// uses the current snapshots' data; if it is not found, eb.Ft gets nulls.
        /// </summary>
        internal void ApplyViewState( AppServices.PresenterState viewState )
        {
            ViewState state = viewState as ViewState;
            if ( state == null )
                throw new ArgumentException( "Invalid viewState", "viewState" );

            ComparedResourceInfo newResource = 
                K.GetComparedResource( 
                    state.resource != null ? state.resource.Resource : null );
            if ( newResource != null )
            {
                this.eb.Ft( newResource, state.viewSource );
            }
            else
            {
                this.eb.Ft( null, null );
            }

            // The three settings are applied between BeginUpdate and EndUpdate on N. SelectedIndex
            // is set afterwards so it indexes the list those settings produce.
            this.N.BeginUpdate();
            this.N.CurrentSortField = state.sortField;
            this.N.HideZeroSortStacks = state.hideZeroSort;
            this.N.T = state.depth;
            this.N.EndUpdate();

            this.N.SelectedIndex = state.selectedIndex;
        }

        /// <summary>
        /// Cycles the New filter value null -&gt; true -&gt; false -&gt; null on each click. Only
        /// the two bool states become real filters in RetrieveInstances and GetFilterText.
        /// </summary>
        private void OnNewInstanceEditValueChanging( object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e )
        {
            if ( e.OldValue == null )
            {
                e.NewValue = true;
            }
            else if ( (bool)e.OldValue )
            {
                e.NewValue = false;
            }
            else
            {
                e.NewValue = null;
            }
        }

        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry row = this.instancesView.GetRow( e.RowHandle ) as InstanceEntry;
            // A placeholder row shows the ImageResources text in the Instance column and blank
            // text in every other column.
            if ( row != null && row.InstanceNo == ResourceInstanceId.Empty )
            {
                if ( e.Column == this.instanceColumn )
                {
                    e.DisplayText = ImageResources.Mx;
                }
                else
                {
                    e.DisplayText = "";
                }
            }
            else
            {
                if ( e.Value != null && e.Column == this.identifierColumn )
                {
                    // The identifier is shown as lowercase hex with a 0x prefix, so 255 is shown
                    // as "0xff". The unboxing cast relies on the cell value being the UInt64 that
                    // InstanceEntry.Identifier returns.
                    e.DisplayText = "0x" + ( (ulong)e.Value ).ToString( "x", CultureHelper.FormatCulture );
                }
            }
        }

        /// <summary>
        /// Same stack-to-grid step as in SelectInstancesFromStack, but without the update guard,
        /// the vB() check or the message and flag resets.
        /// </summary>
        private void OnCallStackSelected( object sender, System.EventArgs e )
        {
            ComparedInstanceSetCallStack selectedStack = this.N.SelectedEntry;
            if ( selectedStack != null )
            {
                int depth = this.N.T;

                this.SelectByCallStack( selectedStack.CallStack, depth );
            }
            else
            {
                this.SelectByCallStack( null, 0 );
            }
        }

        private void OnRowStyle(object sender, RowStyleEventArgs e)
        {
            int rowHandle = e.RowHandle;
            // Only data rows (handle >= 0) that are not selected are recolored, so selected rows
            // keep the selection colors.
            if ( rowHandle >= 0 && !this.instancesView.IsRowSelected( rowHandle ) )
            {
                InstanceEntry entry = this.instancesView.GetRow(rowHandle) as InstanceEntry;
                if ( entry != null )
                {
                    if ( entry.IsAssociatedMemory )
                        e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
                }
            }
        }

        private void OnCreationContextClick( object sender, System.EventArgs e )
        {
            // Rotate selected index
            DevExpress.XtraEditors.ImageComboBoxEdit box = (DevExpress.XtraEditors.ImageComboBoxEdit)sender;
            
            // Steps to the next item and wraps around: with three items, index 2 goes to 0, and -1
            // (nothing chosen) goes to 0.
            int selectedIndex = box.SelectedIndex + 1;
            if ( selectedIndex >= box.Properties.Items.Count )
                selectedIndex = 0;

            // Set selected index (might trigger validation etc)
            box.SelectedIndex = selectedIndex;
        }

        private void OnStackOptionsChanged( object sender, System.EventArgs e )
        {
            // Stack option changes made in code while an update is open are ignored here.
            if ( !this.updatingState.IsUpdating )
            {
                this.SelectInstancesFromStack(false);
            }
        }

        private void OnSelectedStackChanging( object sender, AppServices.pF<ComparedInstanceSetCallStack> e )
        {
            ComparedInstanceSetCallStack callStack;
            // While a stack lookup is still pending and the grid has a selection, the stack is
            // worked out again from the instances, and e.Ju(true) is called on the event args.
            if ( this.stackSelectionPending &&
                this.GetSelectedStack( out callStack ) != SelectionState.None )
            {
                this.SelectStackFromInstances( false );
                e.Ju( true );
            }
        }

        private void OnSelectionChanged( object sender, DevExpress.Data.SelectionChangedEventArgs e )
        {
            // Selection changes made in code under updatingState would otherwise feed back from
            // grid to stack and from stack to grid.
            if ( this.updatingState.IsUpdating )
                return;

            this.SelectStackFromInstances( false );
        }

        #endregion 

        #region Private fields

        /// <summary>
        /// The most rows fetched when a resource has more instances; it is also the number shown in
        /// the truncation label.
        /// </summary>
        private const int MaxInitialInstances = 2000;

        private System.Windows.Forms.Label sortByLabel;
        private System.Windows.Forms.Label stackDepthLabel;
        private System.Windows.Forms.GroupBox callStackGroupBox;
        private System.Windows.Forms.Panel callStackPanel;
        private CallStackList callStackList;
        private InfoControl infoControl;
        private System.Windows.Forms.CheckBox hideZeroSortCheckBox;
        private InfoControl stacksInfoControl;
        private System.ComponentModel.IContainer components;
        private ResourceDataSource instancesGrid;
        private ResourceGridView instancesView;
        private DevExpress.XtraGrid.Columns.GridColumn isNewColumn;
        private DevExpress.XtraGrid.Columns.GridColumn instanceColumn;
        private DevExpress.XtraGrid.Columns.GridColumn sizeColumn;
        private DevExpress.XtraGrid.Columns.GridColumn wrappedByColumn;
        private DevExpress.XtraGrid.Columns.GridColumn identifierColumn;
        private DevExpress.XtraEditors.SplitContainerControl splitContainer;
        private DevExpress.XtraGrid.Columns.GridColumn creationContextColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit newInstanceCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox creationContextCombo;
        private DevExpress.Utils.ImageCollection images;
        /// <summary>
        /// Null means no resource is shown; the info, instance and stack code all accept that case.
        /// </summary>
        private ComparedResourceInfo currentResource;
        private string updateMessage;
        /// <summary>
        /// When set, it is appended on its own line to the truncation label; SetResource resets it
        /// to null.
        /// </summary>
        private string extraMessage;
        /// <summary>
        /// May be null when allInstances is null; otherwise at most MaxInitialInstances ids.
        /// </summary>
        private ResourceInstanceId[] retrievedInstances;
        private RetrievedInstances retrievalState;
        /// <summary>
        /// Written only by FilterResourceInstances in RetrieveInstances, so it is only current
        /// while the list is truncated.
        /// </summary>
        private int totalInstanceCount;
        private InstanceNavigator instanceNavigator;
        private int creationContextWidth;
        private DevExpress.XtraEditors.LabelControl hiddenStackLabel;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.LabelControl retrievingLabel;
        private DevExpress.XtraEditors.LabelControl truncatedLabel;
        private DevExpress.XtraEditors.ComboBoxEdit depthCombo;
        private DevExpress.XtraEditors.ComboBoxEdit sortCombo;
        /// <summary>
        /// True while a grid selection is waiting for its stack to be shown in N; it is cleared
        /// when the stack follows the grid or the grid follows the stack.
        /// </summary>
        private bool stackSelectionPending;
        /// <summary>
        /// Starts as an empty array rather than null; UpdateResourceDetails sets it to null when no
        /// resource is shown.
        /// </summary>
        private ResourceInstanceId[] allInstances = new ResourceInstanceId[0];
        private Bz instanceList = new Bz( typeof( InstanceEntry ) );
        /// <summary>
        /// Shared guard: code that selects or rebuilds opens a handle, and the handlers check
        /// IsUpdating to skip their own reaction.
        /// </summary>
        private UpdatingState updatingState = new UpdatingState();

        private static readonly ILogger logger = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl" );

        #endregion

        #region Private Types

        /// <summary>
        /// A fixed row value for the grid. Its property names are the grid FieldNames that
        /// GetSortFields, GetDisplayName and GetDefaultSortOrder switch on, so renaming one breaks
        /// those lookups.
        /// </summary>
        private sealed class InstanceEntry
        {
            #region Private fields

            private bool isNew;
            private CallContext creationContext;
            private ResourceInstanceId instanceNo;
            private int wrappedByCount;
            private ulong identifier;
            private long size;
            private bool isAssociatedMemory;

            #endregion

            internal InstanceEntry( bool isNew, CallContext creationContext, ResourceInstanceId instanceNo,
                int wrappedByCount, UInt64 identifier, long size, bool isAssociatedMemory )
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
            /// Placeholder row: only isNew is set, and every other field keeps its default.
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
            /// Returned as int so it compares with the integer values of the creation context combo
            /// items and passes the int test in GetFilterText.
            /// </summary>
            public int CreationContext
            {
                get
                {
                    return (int)this.creationContext;
                }
            }

            public ResourceInstanceId InstanceNo
            {
                get
                {
                    return this.instanceNo;
                }
            }

            public int WrappedByCount
            {
                get
                {
                    return this.wrappedByCount;
                }
            }

            public UInt64 Identifier
            {
                get
                {
                    return this.identifier;
                }
            }

            public Int64 Size
            {
                get
                {
                    return this.size;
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
        /// Predicate to match the call stack.
        /// </summary>
        private sealed class CallStackMatcher
        {
            private CallStack stack;
            private int depth;
            private bool searching;
            private CallStackFrame[] frames;

            internal CallStackMatcher( CallStack stack, CallStackFrame[] frames, int depth, bool containsSearch )
            {
                this.stack = stack;
                this.depth = depth;
                this.searching = containsSearch;
                this.frames = frames;
            }

            /// <summary>
            /// Returns false when either stack is null. Otherwise it uses the depth-limited Equals,
            /// or in search mode checks whether the instance stack contains the first given frame,
            /// with an empty frame array giving false.
            /// </summary>
            internal bool Matches( ResourceInstanceBase r )
            {
                CallStack instanceStack = r.CallStack;

                if ( instanceStack != null && this.stack != null )
                {
                    if ( !this.searching )
                    {
                        return instanceStack.Equals( this.stack, this.depth );
                    }
                    else
                    {
                        if ( this.frames.Length > 0 )
                            return instanceStack.Contains( this.frames[ 0 ] );
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Predicate to match the instance ids.
        /// </summary>
        private sealed class InstanceIdMatcher
        {
            private ResourceInstanceId[] instances;

            internal InstanceIdMatcher( ResourceInstanceId[] instances )
            {
                this.instances = instances;
            }

            internal bool Contains(ResourceInstanceBase o)
            {
                // A null id list matches nothing, so every row ends up unselected.
                if ( this.instances == null )
                    return false;

                ResourceInstanceId instanceId = o.InstanceId;
                for ( int i = 0; i < this.instances.Length; i++ )
                {
                    if ( this.instances[ i ] == instanceId )
                        return true;
                }

                return false;
            }
        }

        private sealed class InstanceEntryComparer : IComparer<InstanceEntry>
        {
            internal InstanceEntryComparer( ResourceInstanceFieldSortInfo[] sortInfo )
            {
                this.sortInfo = sortInfo;
            }

            /// <summary>
            /// Placeholder rows always sort after real rows, whatever the sort direction. Fields
            /// are then compared in priority order, the first non-zero result decides, and
            /// descending fields negate it. Sizes 100 and 40 under Size descending give 1 from
            /// CompareTo and -1 after negating, so the 100-byte row comes first.
            /// </summary>
            public int Compare( InstanceEntry x, InstanceEntry y )
            {
                ResourceInstanceId xInstance = x.InstanceNo;
                ResourceInstanceId yInstance = y.InstanceNo;
                if ( xInstance == ResourceInstanceId.Empty )
                {
                    if ( yInstance == ResourceInstanceId.Empty )
                        return 0;

                    // Empty goes last
                    return 1;
                }
                else if ( yInstance == ResourceInstanceId.Empty )
                {
                    return -1;
                }

                for ( int i = 0; i < this.sortInfo.Length; i++ )
                {
                    ResourceInstanceFieldSortInfo fi = this.sortInfo[ i ];
                    int compareResult;
                    switch ( fi.Field )
                    {
                        case ResourceInstanceField.IsNew:
                            // bool.CompareTo orders false before true, so ascending puts old
                            // instances first.
                            compareResult =
                                x.IsNew.CompareTo( y.IsNew );
                            break;

                        case ResourceInstanceField.InstanceId:
                            compareResult = xInstance.CompareTo( yInstance );
                            break;

                        case ResourceInstanceField.Size:
                            compareResult = x.Size.CompareTo( y.Size );
                            break;

                        case ResourceInstanceField.WrapperCount:
                            compareResult = x.WrappedByCount.CompareTo( y.WrappedByCount );
                            break;

                        case ResourceInstanceField.Identifier:
                            compareResult = x.Identifier.CompareTo( y.Identifier );
                            break;

                        case ResourceInstanceField.CreationContext:
                            compareResult = x.CreationContext.CompareTo( y.CreationContext );
                            break;

                        default:
                            // Any field without a case throws during sorting, which also ends the
                            // List.Sort call in UpdateInstanceList.
                            throw new InvalidOperationException( "Unexpected field identifier" );
                    }

                    if ( compareResult != 0 )
                    {
                        if ( fi.Direction == SortDirection.Descending )
                            return -compareResult;
                        else
                            return compareResult;
                    }
                }

                return 0;
            }

            #region Private fields

            private ResourceInstanceFieldSortInfo[] sortInfo;
            #endregion
        }

        /// <summary>
        /// Overrides the text of the four allocation fields and leaves every other field name to
        /// the base formatter.
        /// </summary>
        internal sealed class ComparedTextFormatter : Wu
        {
            private ComparedResourceInfo resource;

            public ComparedTextFormatter( ComparedResourceInfo resource, TimeSpan deltaTime,
                bool flag, bool perSecond )
                : base( resource, deltaTime, flag, perSecond )
            {
                this.resource = resource;
            }

            protected override string GetPlainFieldText( string fieldName,
                CultureInfo culture )
            {
                // Without a resource every field, including the ones the base would handle, shows
                // "?".
                if (this.resource == null)
                {
                    return "?";
                }
                else
                {
                    switch ( fieldName )
                    {
                        case "AllocatedInstancesCount":
                            // When Y is true the count is divided by b.TotalSeconds and formatted
                            // by GW.m as N2 for instances or N1 for bytes; otherwise the raw count
                            // goes to GW.ww or GW.wU. A zero TotalSeconds makes the floating-point
                            // division give infinity or NaN.
                            if ( Y )
                            {
                                return GW.m( this.resource.AllocatedInstancesCount / this.b.TotalSeconds,
                                    "N2", culture );
                            }
                            else
                            {
                                return GW.ww( this.resource.AllocatedInstancesCount, culture );
                            }

                        case "AllocatedBytesCount":
                            if ( Y )
                            {
                                return GW.m( this.resource.AllocatedBytesCount / this.b.TotalSeconds,
                                    "N1", culture );
                            }
                            else
                            {
                                return GW.wU( this.resource.AllocatedBytesCount, culture );
                            }

                        case "AssociatedAllocatedInstancesCount":
                            if ( Y )
                            {
                                return
                                    GW.m( this.resource.AssociatedAllocatedInstancesCount / this.b.TotalSeconds,
                                    "N2", culture );
                            }
                            else
                            {
                                return GW.ww( this.resource.AssociatedAllocatedInstancesCount, culture );
                            }

                        case "AssociatedAllocatedBytesCount":
                            if ( Y )
                            {
                                return
                                    GW.m( this.resource.AssociatedAllocatedBytesCount / this.b.TotalSeconds,
                                    "N1", culture );
                            }
                            else
                            {
                                return GW.wU( this.resource.AssociatedAllocatedBytesCount, culture );
                            }
                    }

                    return base.GetPlainFieldText( fieldName, culture );
                }
            }
        }

        private sealed class ResourceDataSource : RootPathsGrid
        {
            internal ResourceDetailsControl owner;

            /// <summary>
            /// Generate a description of the filter in the view.
            /// </summary>
            /// <param name="filter">The view filter to describe.</param>
            /// <returns>A description of the filter as human readable text.</returns>
            public override string GetFilterText(ViewFilter filter)
            {
                bool newFilter = false;
                bool showNew = false;

                ViewColumnFilterInfo columnInfo = filter[owner.isNewColumn];
                if ( columnInfo != null && columnInfo.Filter.Value is bool )
                {
                    newFilter = true;
                    showNew = (bool)columnInfo.Filter.Value;
                }

                columnInfo = filter[owner.creationContextColumn];
                if ( columnInfo != null && columnInfo.Filter.Value is int )
                {
                    CallContext context =
                            (CallContext)( (int)columnInfo.Filter.Value );
                    switch ( context )
                    {
                        case CallContext.ManagedRuntime:
                            if ( newFilter )
                            {
                                if ( showNew )
                                    return "Only show new managed runtime instances";
                                else
                                    return "Only show old managed runtime instances";
                            }
                            else
                            {
                                return "Only show managed runtime instances";
                            }

                        case CallContext.UnmanagedInterop:
                            if ( newFilter )
                            {
                                if ( showNew )
                                    return "Only show new unmanaged interop instances";
                                else
                                    return "Only show old unmanaged interop instances";
                            }
                            else
                            {
                                return "Only show unmanaged interop instances";
                            }

                        case CallContext.OtherUnmanaged:
                            if ( newFilter )
                            {
                                if ( showNew )
                                    return "Only show new instances with other unmanaged creation context";
                                else
                                    return "Only show old instances with other unmanaged creation context";
                            }
                            else
                            {
                                return "Only show instances with other unmanaged creation context";
                            }
                    }
                }

                if ( newFilter )
                {
                    if ( showNew )
                        return "Only show new instances";
                    else
                        return "Only show old instances";
                }

                return null;
            }


            /// <summary>
            /// New, wrapper count and size start descending on the first header click, so new,
            /// most-wrapped or largest instances come first; every other field starts ascending.
            /// </summary>
            protected override DevExpress.Data.ColumnSortOrder GetDefaultSortOrder(string fieldName)
            {
                switch ( fieldName )
                {
                    case "IsNew":
                    case "WrappedByCount":
                    case "Size":
                        return DevExpress.Data.ColumnSortOrder.Descending;
                }

                return DevExpress.Data.ColumnSortOrder.Ascending;
            }

            #region Localization methods/properties

            /// <summary>
            /// Names for the grid's field names; IsNew and any other names fall back to the base
            /// class.
            /// </summary>
            public override string GetDisplayName( string fieldName )
            {
                switch ( fieldName )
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

                return base.GetDisplayName( fieldName );
            }

            public override string GetCaption( string fieldName )
            {
                // Captions and display names are kept identical.
                return this.GetDisplayName( fieldName );
            }

            #endregion

            /// <summary>
            /// A data source change re-runs the capped retrieval with the current sort and New
            /// filter, then rebuilds the rows and restores the selection by id.
            /// </summary>
            protected override void OnDataSourceChanged( EventArgs e )
            {
                base.OnDataSourceChanged( e );

                this.owner.RetrieveInstances();

                this.owner.UpdateInstanceList( true );
            }
        }

        /// <summary>
        /// Uses a data controller whose DoSortRows does nothing, so the grid keeps list order and
        /// sorting is done by InstanceEntryComparer in UpdateInstanceList.
        /// </summary>
        private sealed class ResourceGridView : GridViewBase
        {
            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                return new SortlessDataController();
            }

            private sealed class SortlessDataController : DevExpress.Data.GridDataController
            {
                protected override void DoSortRows()
                {
                }
            }
        }

        /// <summary>
        /// Saved view settings; a state without a resource counts as empty.
        /// </summary>
        private sealed class ViewState : AppServices.PresenterState
        {
            internal ComparedResourceInfo resource;
            internal AppServices.ResourceCollection viewSource;
            internal string sortField;
            internal bool hideZeroSort;
            internal int depth;
            internal int selectedIndex;

            public override bool IsEmpty
            {
                get
                {
                    return this.resource == null;
                }
            }
        }

        /// <summary>
        /// Resolved: all selected instances share a stack that N.NB found. None: no rows selected.
        /// Instances: rows are selected but no stack was found. Conflicting: the selected instances
        /// have different stacks.
        /// </summary>
        private enum SelectionState
        {
            Resolved,
            None,
            Instances,
            Conflicting
        }

        #endregion
    }

}
