/*
 * Shows one compared resource in three linked parts: a statistics panel, a grid of the resource's
 * instances, and an allocation call-stack view where selecting on one side can select on the
 * other. A refresh runs UpdateResourceInfo, which fills the statistics, fetches the instance ids
 * from detailsTree, cuts them to at most maxInstances through UpdateSortedInstances, and then
 * builds, sorts and binds grid rows in UpdateInstanceData. Selection goes both ways:
 * UpdateStackSelection selects the instances that match the chosen stack, and
 * UpdateInstanceSelection picks the stack shared by the selected instances. UIUpdatingState and
 * the userChangedStackSelection flag are shared by these paths, and they keep each direction from
 * re-triggering the other while an update is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Drawing;
using GaltaVan.UI;
using GaltaVan.Metadata;

using DevExpress;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Scrolling;
using DevExpress.XtraGrid.Selection;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTreeList.Columns;

using GaltaVan.Diagnostics;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.ResourceTracker;

using GaltaVan.NetMemProfiler.Services;

namespace GaltaVan.NetMemProfiler.Controls
{
    using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Uses members of BaseDetailsControl, such as detailsTree, AllocationStacks, resourceDetails,
    /// ComparedResource and instancesBindingSource, together with the fields below; every refresh
    /// goes through UpdateResourceInfo.
    /// </summary>
    public class ResourceDetailsControl : BaseDetailsControl
    {
        /// <summary>
        /// Written to only by the OutOfMemoryException handler in UpdateResourceInfo.
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl" );

        /// <summary>
        /// Grid row object. Its property names must match the FieldName strings of the grid
        /// columns, the switch cases in GetCurrentInstanceSortFields and GetDefaultSortOrder, and
        /// the names in GetColumnFilterName, so renaming a property means updating all of these
        /// strings.
        /// </summary>
        private sealed class InstanceEntry
        {
            private bool isNew;
            private CallContext creationContext;
            private GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo;
            private int wrappedByCount;
            private ulong identifier;
            private long size;

            private bool isAssociatedMemory;

            internal InstanceEntry( bool isNew, CallContext creationContext, GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo, int wrappedByCount, ulong identifier, long size, bool isAssociatedMemory )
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
            /// Builds the placeholder row added by UpdateInstanceData when the list is truncated;
            /// only isNew is set, and every other field keeps its default value.
            /// </summary>
            internal InstanceEntry( bool isNew )
            {
                this.isNew = isNew;
            }

            public bool IsNew
            {
                get { return isNew; }
            }

            /// <summary>
            /// Exposed as int rather than CallContext because the creation-context image combo
            /// items carry int values, GetFilterText tests the filter value with "is int", and the
            /// comparer compares these ints.
            /// </summary>
            public int CreationContext
            {
                get { return (int)creationContext; }
            }

            public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId InstanceNo
            {
                get { return instanceNo; }
            }

            public int WrappedByCount
            {
                get { return wrappedByCount; }
            }

            public ulong Identifier
            {
                get { return identifier; }
            }

            public long Size
            {
                get { return size; }
            }

            public bool IsAssociatedMemory
            {
                get { return isAssociatedMemory; }
            }
        }

#region Nested InstancesGridControl class

        /// <summary>
        /// Grid that reads its owning control's columns and triggers its refresh; Owner is assigned
        /// in the ResourceDetailsControl constructor and must be set before any filter text or data
        /// update is requested.
        /// </summary>
        private sealed class InstancesGridControl : NMGridControl
        {
            internal ResourceDetailsControl Owner;

            /// <summary>
            /// Builds a readable filter description from two columns. The New column gives a bool,
            /// and the creation-context column gives an int that is cast to CallContext. For
            /// example, New = true with UnmanagedInterop gives "Only show new unmanaged interop
            /// instances".
            /// </summary>
            public override string GetFilterText( ViewFilter filter )
            {
                bool isNewFilter = false;
                bool isNew = false;
                
                // The indexer can return null when the column has no filter, so each lookup is
                // checked before its Value is read.
                ViewColumnFilterInfo colFilter = filter[ Owner.gcNew ];
                if ( colFilter != null && colFilter.Filter.Value is bool )
                {
                    isNewFilter = true;
                    isNew = (bool)colFilter.Filter.Value;
                }

                colFilter = filter[Owner.gcCreationContext];
                if ( colFilter != null && colFilter.Filter.Value is int )
                {
                    // The boxed value must be unboxed as int before it can be converted to the
                    // enum; casting the object straight to CallContext would fail for a boxed int.
                    CallContext filteredCreationContext = (CallContext)(int)colFilter.Filter.Value;
                    switch ( filteredCreationContext )
                    {
                        case CallContext.InternalCall:
                            if ( isNewFilter )
                            {
                                if ( isNew )
                                    return "Only show new managed runtime instances";
                                else
                                    return "Only show old managed runtime instances";
                            }
                            else
                                return "Only show managed runtime instances";
                        case CallContext.UnmanagedInterop:
                            if ( isNewFilter )
                            {
                                if ( isNew )
                                    return "Only show new unmanaged interop instances";
                                else
                                    return "Only show old unmanaged interop instances";
                            }
                            else
                                return "Only show unmanaged interop instances";
                        case CallContext.OtherUnmanaged:
                            if ( isNewFilter )
                            {
                                if ( isNew )
                                    return "Only show new instances with other unmanaged creation context";
                                else
                                    return "Only show old instances with other unmanaged creation context";
                            }
                            else
                                return "Only show instances with other unmanaged creation context";
                        // Any other creation context falls through, so only the New filter, if one
                        // is set, is described.
                        default:
                            break;
                    }
                }

                if ( isNewFilter )
                {
                    if ( isNew )
                        return "Only show new instances";
                    else
                        return "Only show old instances";
                }

                // Returned when neither filter has a recognised value.
                return null;
            }

            /// <summary>
            /// Clicking these three columns first sorts descending, putting new instances, higher
            /// wrapper counts and larger sizes at the top; every other field starts ascending.
            /// </summary>
            protected override ColumnSortOrder GetDefaultSortOrder( string fieldName )
            {
                switch ( fieldName )
                {
                    case "IsNew":
                    case "WrappedByCount":
                    case "Size":
                        return ColumnSortOrder.Descending;
                    default:
                        return ColumnSortOrder.Ascending;
                }
            }

            /// <summary>
            /// Gives display names for the instance fields; any unlisted field, such as IsNew, gets
            /// its name from the base class.
            /// </summary>
            public override string GetColumnFilterName( string fieldName )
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
                    default:
                        return base.GetColumnFilterName( fieldName );
                }
            }

            public override string GetPlainColumnFilterName( string fieldName )
            {
                return GetColumnFilterName( fieldName );
            }

            /// <summary>
            /// The base update runs first. Then the ids are re-truncated with the current sort and
            /// New filter, and the rows are rebuilt. UpdateSortedInstances must run before
            /// UpdateInstanceData, because the latter reads truncatedInstances; passing true keeps
            /// the user's current selection.
            /// </summary>
            protected override void OnUpdateData( EventArgs e )
            {
                base.OnUpdateData( e );

                Owner.UpdateSortedInstances();
                Owner.UpdateInstanceData( true );
            }
        }

#endregion

#region Nested InstancesGridView class

        /// <summary>
        /// View whose data controller never reorders rows; the ordering comes from entries.Sort in
        /// UpdateInstanceData.
        /// </summary>
        private sealed class InstancesGridView : NMGridView
        {
            protected override BaseGridController CreateDataController()
            {
                return new GridDataControllerForResourceInstances();
            }
            private sealed class GridDataControllerForResourceInstances : GridDataController
            {
                /// <summary>
                /// Left empty so the grid does not re-sort the bound list; the view's SortInfo is
                /// still read by GetCurrentInstanceSortFields to drive the manual sort and the
                /// truncation.
                /// </summary>
                protected override void DoSortRows()
                {
                }
            }
        }

#endregion

        /// <summary>
        /// instances holds every id of the current resource, or null when there is none.
        /// truncatedInstances is the subset that is shown; it is the same array when no truncation
        /// was needed.
        /// </summary>
        private ResourceInstanceId[] instances, truncatedInstances;
        /// <summary>
        /// AllInstances when nothing was cut off; otherwise the value reported by
        /// FilterResourceInstances, which decides whether a placeholder row and a truncation
        /// message appear.
        /// </summary>
        private RetrievedInstances retrievedInstances;
        /// <summary>
        /// Truncation starts only above this count: 2,001 ids are filtered, while exactly 2,000 are
        /// shown in full.
        /// </summary>
        private const int maxInstances = 2000;
        /// <summary>
        /// Set only by FilterResourceInstances and used only in the truncation message.
        /// </summary>
        private int totalInstanceCount;

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private GroupBox allocationStackBox;
        private System.Windows.Forms.Panel panel2;
        private PathListControl pathList;
        private InfoControl infoControl1;
        private CheckBox hideZeroValuesCheckBox;

        private InfoControl infoControl2;

        private System.ComponentModel.IContainer components;
        private InstancesGridControl gridControl;
        private InstancesGridView gridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcNew;
        private DevExpress.XtraGrid.Columns.GridColumn gcInstance;
        private DevExpress.XtraGrid.Columns.GridColumn gcSize;
        private DevExpress.XtraGrid.Columns.GridColumn gcWrappedByCount;
        private DevExpress.XtraGrid.Columns.GridColumn gcIdentifier;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DevExpress.XtraGrid.Columns.GridColumn gcCreationContext;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit riCheckNewInstance;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox riComboCreationContext;
        private DevExpress.Utils.ImageCollection imageCollection;

        private ComparedResourceInfo resourceInfo;
        /// <summary>
        /// Stored by setSortedInstances together with the resource it belongs to.
        /// </summary>
        private string message;
        /// <summary>
        /// When not null, added as an extra line under the truncation text in truncatedLabel;
        /// setSortedInstances resets it to null.
        /// </summary>
        private string headingText;
        private NavigatorControl navigatorControl1;
        /// <summary>
        /// Width of the creation-context icon column as laid out by InitializeComponent, kept so
        /// that ScaleCore can undo the scaling of that fixed-width column.
        /// </summary>
        private int designWidth;
        /// <summary>
        /// While a handle from BeginUpdate is open, IsUpdating is true, and the selection handlers
        /// return early. This stops the instance selection and the stack selection from driving
        /// each other in a loop.
        /// </summary>
        private UpdatingState UIUpdatingState;
        private LabelControl allocStackMessageLabel;
        private ProgressBarControl progressBar;
        private LabelControl progressLabel;
        private LabelControl truncatedLabel;
        private ComboBoxEdit sortCombo;
        private ComboBoxEdit comboStackDepth;
        /// <summary>
        /// True while the stack selection follows the selected instances. UpdateInstanceData then
        /// re-derives the stack after rebuilding rows, and HandleAllocationSelectionChanging
        /// overrides other stack changes. It is cleared by UpdateStackSelection and
        /// UpdateResourceInfo, and whenever no instances are selected.
        /// </summary>
        private bool userChangedStackSelection;

        /// <summary>
        /// The binding source and updating state are created before InitializeComponent.
        /// gridControl exists only after InitializeComponent, so Owner and DataSource are assigned
        /// after it.
        /// </summary>
        public ResourceDetailsControl()
        {
            instances = new ResourceInstanceId[0];

            instancesBindingSource = new InstanceBindingSource( typeof( InstanceEntry ) );

            UIUpdatingState = new UpdatingState();

            InitializeComponent();

            this.gridControl.Owner = this;
            this.gridControl.DataSource = instancesBindingSource;

            designWidth = gcCreationContext.Width;
        }

        /// <summary>
        /// The base scaling resizes all columns; the creation-context column is then put back to
        /// its design width so its icons are not stretched.
        /// </summary>
        protected override void ScaleCore( float dx, float dy )
        {
            base.ScaleCore( dx, dy );
            gcCreationContext.Width = designWidth;
        }

        /// <summary>
        /// Shows whichever resource resourceDetails now holds, with no message.
        /// </summary>
        void resourceDetails_FocusedNodeChanged( object sender, EventArgs args )
        {
            setSortedInstances( this.resourceDetails.ResourceInfo, null );
        }

        /// <summary>
        /// Replaces the current resource, clears the heading text and runs a full refresh. The
        /// error handlers also call it with null to empty the view.
        /// </summary>
        private void setSortedInstances( ComparedResourceInfo resourceInfo, string message )
        {
            this.resourceInfo = resourceInfo;
            this.message = message;
            this.headingText = null;
            UpdateResourceInfo();
        }

        /// <summary>
        /// Rebuilds the grid rows from truncatedInstances and adds a placeholder row when ids were
        /// left out. It then sorts the rows, binds them, and restores the previous selection by id
        /// when updateRows is true. Passing false, as UpdateResourceInfo does for a new resource,
        /// drops the old selection.
        /// </summary>
        private void UpdateInstanceData( bool updateRows )
        {
            UpdateInstanceMessage();

            // The selected ids are captured before ClearSelection and SetList, because those calls
            // discard the grid's selection.
            ResourceInstanceId[] selectedInstances = null;
            if ( updateRows )
            {
                object[] selectedEntries = this.gridControl.GetSelectedRowObjects();
                Converter<object, ResourceInstanceId> converter = delegate( object entry ) { return ((InstanceEntry)entry).InstanceNo; };
                selectedInstances = Array.ConvertAll( selectedEntries, converter );
            }

            List<InstanceEntry> entries;
            ComparedResourceInfo details = resourceInfo;

            // Decides whether the Size column is shown; it stays false when no resource is loaded.
            bool showAssocSize = false;
            if ( details != null )
            {   
                ResourceInstanceId[] shownInstances = this.truncatedInstances; 
                // The extra slot leaves room for the placeholder row.
                entries = new List<InstanceEntry>( shownInstances.Length + 1 );

                for ( int i = 0; i < shownInstances.Length; ++i )
                {
                    ResourceInstanceBase inst = this.detailsTree.GetResourceInstance( shownInstances[i] );

                    bool isNew = inst.IsNew;
                    CallStack callStack = inst.CallStack;

                    bool isAssocMemory = false;
                    // A memory instance counts as associated memory when it is nested memory or,
                    // in size-supported mode, when it has an outer instance; gridView_RowStyle
                    // draws these rows in a dimmed colour.
                    MemoryResourceInstance memInst = inst as MemoryResourceInstance;
                    if ( memInst != null )
                        isAssocMemory = memInst.IsNestedMemory || (ProfilerProductMode.SizeSupported() && inst.OuterInstanceId.HasValue);

                    // An instance without a call stack gets default(CallContext) as its creation
                    // context.
                    entries.Add( new InstanceEntry( isNew, callStack != null ? callStack.CallContext : default( CallContext ), inst.InstanceId, inst.WrapperInstances.Count, inst.UnmanagedInstanceId, inst.Size, isAssocMemory ) );
                }

                // The Size column appears for memory resources, or, in size-supported mode, for
                // resources that have an associated size.
                showAssocSize = details.Resource.IsMemoryResource || (ProfilerProductMode.SizeSupported() && details.HasAssociatedSize);
            }
            else
                entries = new List<InstanceEntry>();

            // NewInstancesOnly adds a placeholder with IsNew false, and RemovedInstancesOnly adds
            // one with IsNew true; for any other value no row is added. The comparer, the
            // display-text handler and GetInstanceNos treat a row whose InstanceNo equals
            // ResourceInstanceId.Empty as the placeholder.
            if ( this.retrievedInstances == RetrievedInstances.NewInstancesOnly )
                entries.Add( new InstanceEntry(false) );
            else if ( this.retrievedInstances == RetrievedInstances.RemovedInstancesOnly )
                entries.Add( new InstanceEntry( true ) );

            // Everything inside this block runs with IsUpdating set, so the selection events
            // raised by ClearSelection and SelectRow do not reach UpdateInstanceSelection.
            using ( this.UIUpdatingState.BeginUpdate() )
            {
                this.gridView.BeginUpdate();
                this.gridView.ClearSelection();
                this.gridView.BeginDataUpdate();

                // The rows are sorted here because the view's data controller does not sort. The
                // same sort fields are used by UpdateSortedInstances, so the shown subset and the
                // row order agree.
                entries.Sort( new InstanceEntryComparer( GetCurrentInstanceSortFields() ) );

                this.instancesBindingSource.SetList( entries );

                this.gridView.EndDataUpdate();

                // Ids that are no longer in the truncated list are simply not selected again.
                if ( selectedInstances != null )
                    SelectResourcesByInstanceNo( selectedInstances );

                this.gcSize.Visible = showAssocSize;
                this.gridView.EndUpdate();
            }

            // Runs after the update block has closed, so IsUpdating is false again. If the stack
            // selection was following the instances, it is re-derived from the restored selection.
            if ( userChangedStackSelection )
                UpdateInstanceSelection( false );
        }

        private void UpdateMessageLabelVisibility()
        {
            this.allocStackMessageLabel.Visible = !string.IsNullOrEmpty( MessageLabelText );
        }

        /// <summary>
        /// truncatedLabel is shown only when a resource is loaded and either the list was truncated
        /// or headingText is set. For example, with 5,400 ids the text reads "Only the top 2,000 of
        /// 5,400 instances are included."; the digit grouping follows ProfilerCulture.Current.
        /// </summary>
        void UpdateInstanceMessage()
        {
            if ( this.retrievedInstances != RetrievedInstances.AllInstances || this.headingText != null )
            {
                if ( resourceInfo != null )
                {
                    StringBuilder messageBuilder = new StringBuilder();
                    if ( this.retrievedInstances != RetrievedInstances.AllInstances )
                    {
                        messageBuilder.AppendFormat( ProfilerCulture.Current, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.", maxInstances, totalInstanceCount );
                    }

                    if ( this.headingText != null )
                    {
                        // A heading that follows the truncation sentence goes on its own line.
                        if ( messageBuilder.Length > 0 )
                            messageBuilder.Append( Environment.NewLine );
                        messageBuilder.Append( this.headingText );
                    }

                    this.truncatedLabel.Text = messageBuilder.ToString();
                    this.truncatedLabel.Visible = true;
                    return;
                }
            }

            // Reached when nothing was truncated and there is no heading, or when no resource is
            // loaded.
            this.truncatedLabel.Visible = false;
        }

        /// <summary>
        /// Message shown over the allocation-stack list; setting it to null or an empty string
        /// hides the label.
        /// </summary>
        public string MessageLabelText
        {
            get
            {
                return this.allocStackMessageLabel.Text;
            }
            set
            {
                this.allocStackMessageLabel.Text = value;
                UpdateMessageLabelVisibility();
            }
        }

        /// <summary>
        /// Runs the stack-to-instances direction. It selects every instance whose call stack
        /// matches the selected stack, comparing with the current stack depth as the number of
        /// hidden frames. It acts only when forced, or in internal mode outside an update.
        /// Afterwards the instance selection follows the stack, so userChangedStackSelection is
        /// cleared.
        /// </summary>
        void UpdateStackSelection( bool forceUpdate )
        {
            if ( forceUpdate || (ProfilerProductMode.InternalSupported() && !UIUpdatingState.IsUpdating) )
            {
                ComparedInstanceSetCallStack resourceStack;

                using ( UpdateHandle updateHandle = UIUpdatingState.BeginUpdate() )
                {
                    resourceStack = this.AllocationStacks.SelectedEntry;

                    if ( ProfilerProductMode.InternalSupported() )
                    {
                        if ( resourceStack != null )
                        {
                            int hideRoot = this.AllocationStacks.StackDepth;
                            SelectResourcesByStack( resourceStack.CallStack, hideRoot );
                        }
                        else
                            SelectResourcesByStack( null, 0 );
                    }

                    this.MessageLabelText = null;
                }

                this.userChangedStackSelection = false;
            }
        }

        /// <summary>
        /// Runs the instances-to-stack direction. It classifies the grid selection, shows the
        /// matching message, and sets AllocationStacks.SelectedEntry, which is null unless one
        /// shared stack was found. It marks the stack selection as following the instances, except
        /// when nothing is selected.
        /// </summary>
        void UpdateInstanceSelection( bool forceUpdate )
        {
            if ( forceUpdate || (ProfilerProductMode.InternalSupported() && !UIUpdatingState.IsUpdating) )
            {
                ComparedInstanceSetCallStack resourceStack;

                using ( UpdateHandle updateHandle = UIUpdatingState.BeginUpdate() )
                {
                    InstanceSelectionType selectionType = GetStackSelectionType( out resourceStack );

                    this.userChangedStackSelection = true;

                    switch ( selectionType )
                    {
                        case InstanceSelectionType.SingleSelection:
                            // SingleSelection here means the selected instances share a stack that
                            // AllocationStacks could not find, or that no shared stack was found.
                            this.MessageLabelText = ManagedMemoryResource.MessageCallStackHidden;
                            break;
                        case InstanceSelectionType.MultipleCallStacksSelected:
                            this.MessageLabelText = ManagedMemoryResource.MessageMultipleCallStacks;
                            break;
                        case InstanceSelectionType.NoInstances:
                            this.MessageLabelText = null;
                            this.userChangedStackSelection = false;
                            break;
                        case InstanceSelectionType.SingleSelectionInCompared:
                            this.MessageLabelText = null;
                            break;
                    }

                    this.AllocationStacks.SelectedEntry = resourceStack;
                }
            }
        }

        /// <summary>
        /// Walks the selected rows. For example, rows A and B with the same stack S, where S is
        /// found in AllocationStacks, give SingleSelectionInCompared with resourceStack set to S's
        /// node. Rows with stacks S and T stop at the first mismatch and give
        /// MultipleCallStacksSelected. An empty selection gives NoInstances.
        /// </summary>
        private InstanceSelectionType GetStackSelectionType( out ComparedInstanceSetCallStack resourceStack )
        {
            resourceStack = null;

            InstanceSelectionType selectType = InstanceSelectionType.NoInstances;

            object[] selectedRows = gridControl.GetSelectedRowObjects();
            if ( selectedRows.Length > 0 )
            {
                CallStack commonInstanceStack = null;
                selectType = InstanceSelectionType.SingleSelection;

                foreach ( InstanceEntry instanceEntry in selectedRows )
                {
                    ResourceInstanceBase inst = this.detailsTree.GetResourceInstance( instanceEntry.InstanceNo );
                    // Rows whose instance lookup returns null are skipped.
                    if ( inst != null )
                    {
                        // An instance whose CallStack is null leaves commonInstanceStack null, so
                        // the stack of the next instance is adopted instead.
                        if ( commonInstanceStack == null )
                        {
                            commonInstanceStack = inst.CallStack;
                        }                        
                        else if ( commonInstanceStack != inst.CallStack )
                        {
                            selectType = InstanceSelectionType.MultipleCallStacksSelected;
                            commonInstanceStack = null;
                            break;
                        }
                    }
                }

                if ( commonInstanceStack != null )
                {
                    resourceStack = this.AllocationStacks.FindCallStackNode( commonInstanceStack );
                    if ( resourceStack != null )
                        selectType = InstanceSelectionType.SingleSelectionInCompared;
                }
            }

            return selectType;
        }

        /// <summary>
        /// Replaces the grid selection with every bound row whose instance passes the filter. It
        /// then scrolls so that the highest selected visible row is at the top. Wrapping the work
        /// in BeginSelection/EndSelection batches the selection changes; when ComparedResource is
        /// null, the selection is simply left empty.
        /// </summary>
        internal void SelectInstancesUsingFilter( Predicate<ResourceInstanceBase> filter )
        {
            this.gridView.BeginSelection();

            try
            {
                this.gridView.ClearSelection();

                if ( this.ComparedResource != null )
                {
                    int topIndex = int.MaxValue;

                    for ( int i = 0; i < this.instancesBindingSource.Count; ++i )
                    {
                        InstanceEntry instanceEntry = (InstanceEntry)this.instancesBindingSource[i];
                        ResourceInstanceBase inst = this.detailsTree.GetResourceInstance( instanceEntry.InstanceNo );

                        if ( inst != null && filter( inst ) )
                        {
                            // Binding-source list index i is turned into a grid row handle before
                            // selecting; the rows bound by UpdateInstanceData are not re-sorted by
                            // the view.
                            int rowHandle = this.gridView.GetRowHandle( i );
                            this.gridView.SelectRow( rowHandle );

                            int visibleIndex = this.gridView.GetVisibleIndex( rowHandle );
                            // Negative visible indexes belong to rows that are not currently
                            // visible, so they are ignored when choosing where to scroll.
                            if ( visibleIndex >= 0 && visibleIndex != int.MinValue )
                                topIndex = Math.Min( topIndex, visibleIndex );
                        }
                    }

                    // If no row matched, topIndex is still int.MaxValue and the scroll position is
                    // left alone.
                    if ( topIndex != int.MaxValue )
                        gridView.TopRowIndex = topIndex;
                }
            }
            finally
            {
                this.gridView.EndSelection();
            }
        }

        internal void SelectResourcesByStack( CallStack selectedStack, int rootHideFrames )
        {
            // The extra root frames are fetched only for a non-null stack; with matchFirstFrame
            // false they are stored but not used by Filter.
            CallStackFrame[] additionalRootFrames = selectedStack != null ? this.ComparedResource.GetCallStackFunctions( selectedStack ) : null;
            FilterByCallStack filter = new FilterByCallStack( selectedStack, additionalRootFrames, rootHideFrames, false );
            this.SelectInstancesUsingFilter( filter.Filter );
        }

        /// <summary>
        /// Predicate that works in one of two modes. When matchFirstFrame is false, it compares
        /// whole stacks while ignoring hideFrames frames. When it is true, it checks whether the
        /// instance's stack contains the first of the additional frames. An instance without a
        /// stack, or a filter without a stack, never matches.
        /// </summary>
        private sealed class FilterByCallStack
        {
            private CallStack filteredStack;
            private int hideFrames;
            private bool matchFirstFrame;
            private CallStackFrame[] filteredAdditionalFrames;

            internal FilterByCallStack( CallStack filteredStack, CallStackFrame[] filteredAdditionalFrames, int hideFrames, bool matchFirstFrame )
            {
                this.filteredStack = filteredStack;
                this.hideFrames = hideFrames;
                this.matchFirstFrame = matchFirstFrame;
                this.filteredAdditionalFrames = filteredAdditionalFrames;
            }

            internal bool Filter( ResourceInstanceBase inst )
            {
                CallStack resStack = inst.CallStack;
                if ( resStack != null && filteredStack != null )
                {
                    if ( !matchFirstFrame )
                        return resStack.Equals( filteredStack, hideFrames );

                    if ( filteredAdditionalFrames.Length > 0 )
                        return resStack.Contains( filteredAdditionalFrames[0] );
                }

                return false;
            }
        }

        /// <summary>
        /// Reselects the given ids. The check is a linear scan per row, so the work is rows × ids;
        /// for example, 2,001 rows and 50 ids give about 100,000 comparisons.
        /// </summary>
        internal void SelectResourcesByInstanceNo( ResourceInstanceId[] selectInstances )
        {
            FilterSortedByInstanceNo filter = new FilterSortedByInstanceNo( selectInstances );
            this.SelectInstancesUsingFilter( filter.Filter );
        }

        private sealed class FilterSortedByInstanceNo
        {
            ResourceInstanceId[] selectedInstances;

            internal FilterSortedByInstanceNo( ResourceInstanceId[] selectInstances )
            {
                this.selectedInstances = selectInstances;
            }

            internal bool Filter( ResourceInstanceBase inst )
            {
                // A null list, passed when UpdateInstanceData does not restore a selection,
                // matches nothing.
                if ( selectedInstances == null )
                    return false;

                ResourceInstanceId instanceId = inst.InstanceId;
                for ( int i = 0; i < selectedInstances.Length; ++i )
                {
                    if ( selectedInstances[i] == instanceId )
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Orders rows by the grid's sort fields, in priority order. Placeholder rows, whose id
        /// equals ResourceInstanceId.Empty, always go last whatever the direction. For example,
        /// with [Size descending, InstanceNo ascending], sizes 100 and 40 give CompareTo = 1, which
        /// is negated to -1, so the size-100 row comes first; equal sizes fall through to
        /// InstanceNo.
        /// </summary>
        private sealed class InstanceEntryComparer : IComparer<InstanceEntry>
        {
            private ResourceInstanceFieldSortInfo[] sortFields;

            internal InstanceEntryComparer( ResourceInstanceFieldSortInfo[] sortFields )
            {
                this.sortFields = sortFields;
            }

            public int Compare( InstanceEntry x, InstanceEntry y )
            {
                ResourceInstanceId xInstId = x.InstanceNo;
                ResourceInstanceId yInstId = y.InstanceNo;

                if ( xInstId == ResourceInstanceId.Empty )
                {
                    if ( yInstId == ResourceInstanceId.Empty )
                        return 0;
                    else
                        return 1;
                }
                else if ( yInstId == ResourceInstanceId.Empty )
                    return -1;

                foreach ( ResourceInstanceFieldSortInfo info in sortFields )
                {
                    int res;
                    switch ( info.Field )
                    {
                        case ResourceInstanceField.IsNew:
                            res = x.IsNew.CompareTo( y.IsNew );
                            break;
                        case ResourceInstanceField.InstanceNo:
                            res = xInstId.CompareTo( yInstId );
                            break;
                        case ResourceInstanceField.Size:
                            res = x.Size.CompareTo( y.Size );
                            break;
                        case ResourceInstanceField.WrappedByCount:
                            res = x.WrappedByCount.CompareTo( y.WrappedByCount );
                            break;
                        case ResourceInstanceField.Identifier:
                            res = x.Identifier.CompareTo( y.Identifier );
                            break;
                        case ResourceInstanceField.CreationContext:
                            res = x.CreationContext.CompareTo( y.CreationContext );
                            break;
                        default:
                            // Reached only if a new ResourceInstanceField value is added without a
                            // case here.
                            throw new InvalidOperationException( "Unexpected field identifier" );
                    }

                    if ( res != 0 )
                    {
                        // Only the first non-zero result is flipped for descending order, so later
                        // fields are never consulted once one field decides.
                        if ( info.Direction == SortDirection.Descending )
                            return -res;
                        else
                            return res;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Fills the two statistics columns for the full layout. In size-supported mode the
        /// "Associated" field variants are used, and showSize follows HasAssociatedSize; otherwise
        /// showSize follows IsMemoryResource. With no resource, showSize stays true. The order of
        /// AddField calls is the order in which lines are shown.
        /// </summary>
        private void UpdateStatisticsForClassic( ResourceStatisticsData descData, ResourceStatisticsData numericData )
        {
            bool showSize = true;
            bool useAssociated = ProfilerProductMode.SizeSupported();
            ComparedResourceInfo resource = resourceInfo;
            if ( resource != null )
            {
                if ( useAssociated )
                    showSize = resource.HasAssociatedSize;
                else
                    showSize = resource.Resource.IsMemoryResource;
            }

            descData.AddField( useAssociated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            descData.AddField( useAssociated ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount" );
            if ( showSize )
            {
                descData.AddField( useAssociated ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
                descData.AddField( useAssociated ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount" );
            }

            descData.AddField( useAssociated ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount" );
            if ( showSize )
            {
                descData.AddField( useAssociated ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount" );
            }

            numericData.AddField( useAssociated ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount" );
            numericData.AddField( useAssociated ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount" );
            numericData.AddSeparator();

            if ( showSize )
            {
                numericData.AddField( useAssociated ? "AssociatedMaxSize" : "MaxSize" );
                numericData.AddField( useAssociated ? "AssociatedMinSize" : "MinSize" );
                numericData.AddSeparator();
            }
        }

        /// <summary>
        /// Compact-layout version of the same field selection: only live count, live bytes and the
        /// max/min sizes, with the same associated/size rules as the classic version.
        /// </summary>
        private void UpdateStatisticsForExtended( ResourceStatisticsData descData, ResourceStatisticsData numericData )
        {
            bool showSize = true;
            bool useAssociated = ProfilerProductMode.SizeSupported();
            ComparedResourceInfo resource = resourceInfo;
            if ( resource != null )
            {
                if ( useAssociated )
                    showSize = resource.HasAssociatedSize;
                else
                    showSize = resource.Resource.IsMemoryResource;
            }

            descData.AddField( useAssociated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount" );
            if ( showSize )
            {
                descData.AddField( useAssociated ? "AssociatedLiveBytesCount" : "LiveBytesCount" );
            }

            if ( showSize )
            {
                numericData.AddField( useAssociated ? "AssociatedMaxSize" : "MaxSize" );
                numericData.AddField( useAssociated ? "AssociatedMinSize" : "MinSize" );
                numericData.AddSeparator();
            }
        }

        /// <summary>
        /// Builds the statistics text from the resource and the runtime between the two snapshots
        /// (primary minus comparison), then puts it into infoControl1. descData fills the
        /// description area, numericData fills the value area, and the tooltips come from the same
        /// objects.
        /// </summary>
        private void UpdateStatisticsData()
        {
            ComparedResourceInfo resource = resourceInfo;

            TimeSpan timeDiff = detailsTree.PrimarySnapshot.AccumulatedRuntime - detailsTree.ComparisonSnapshot.AccumulatedRuntime;
            ComparedResourceStatisticsData descData = new ComparedResourceStatisticsData( resource, timeDiff, this.NewInstances, this.ShowCompound );
            ComparedResourceStatisticsData numericData = new ComparedResourceStatisticsData( resource, timeDiff, this.NewInstances, this.ShowCompound );

            if ( !CompactLayout )
            {
                UpdateStatisticsForClassic( descData, numericData );
            }
            else
                UpdateStatisticsForExtended( descData, numericData );

            infoControl1.DescriptionToolTips = descData.ToToolTips();
            infoControl1.ValueToolTips = numericData.ToToolTips();

            infoControl1.DescriptionText = descData.ToText();
            infoControl1.ValueText = numericData.ToText();
        }

        /// <summary>
        /// Full refresh of one resource. A local copy of resourceInfo is kept so the catch handlers
        /// still name the resource that failed after setSortedInstances replaces the field. The ids
        /// and the AllocationStacks resource are set inside an update block; the New column is
        /// shown only when the tree has new/removed data; and the stack-to-instance sync runs after
        /// the block so it is not suppressed.
        /// </summary>
        private void UpdateResourceInfo()
        {
            ComparedResourceInfo resourceInfo = this.resourceInfo;

            try
            {
                userChangedStackSelection = false;
                UpdateStatisticsData();

                using ( UpdateHandle updateHandle = UIUpdatingState.BeginUpdate() )
                {
                    if ( resourceInfo != null )
                    {
                        instances = this.detailsTree.GetResourceInstances( resourceInfo.Resource );
                        this.AllocationStacks.Resource = resourceInfo;
                    }
                    else
                    {
                        instances = null;
                        this.AllocationStacks.Resource = null;
                    }

                    this.gcNew.Visible = this.detailsTree.HasNewAndRemovedData;

                    UpdateSortedInstances();

                    // Passing false drops the selection of the previous resource instead of trying
                    // to match its ids.
                    UpdateInstanceData( false );
                }

                if ( ProfilerProductMode.InternalSupported() )
                    UpdateStackSelection( false );
            }
            catch ( OutOfMemoryException e )
            {
                // With no resource there is nothing smaller to fall back to, so the exception is
                // rethrown.
                if ( resourceInfo == null )
                    throw;

                Log.Error( "OutOfMemoryException caught in UpdateTypeDetails for " + resourceInfo.FullName, e );
                // Reloads with a null resource to empty the view. That nested call rethrows if it
                // runs out of memory again, so the recovery cannot repeat.
                this.setSortedInstances( null, "Not enough memory to retrieve Resource information." );
            }
            catch ( Exception e )
            {
                // Fatal exceptions are never swallowed. Other exceptions are reported and replaced
                // by an error message when a resource was shown.
                if ( ExceptionManager.IsFatalException( e ) )
                    throw;
                
                ExceptionManager.UnexpectedException( e );
                if ( resourceInfo != null )
                    this.setSortedInstances( null, "An error occured while retrieving Resource information." );
            }
        }

        /// <summary>
        /// When there are more than maxInstances ids, asks detailsTree for a subset, passing the
        /// current sort fields and, if set, the New column's boolean filter value; the call also
        /// returns retrievedInstances and the total count. Otherwise every id is shown, and a null
        /// instances array leaves truncatedInstances null.
        /// </summary>
        private void UpdateSortedInstances()
        {
            if ( instances != null && instances.Length > maxInstances )
            {
                ResourceInstanceFieldSortInfo[] sortFields = GetCurrentInstanceSortFields();
                ResourceInstancesFilter filter = new ResourceInstancesFilter();
                filter.MaxInstances = maxInstances;
                filter.SortedFields = sortFields;

                ColumnFilterInfo newFilterInfo = gcNew.FilterInfo;
                if ( newFilterInfo != null && newFilterInfo.Value is bool )
                {
                    filter.UseNewFilter = true;
                    filter.NewFilter = (bool)newFilterInfo.Value;
                }

                truncatedInstances = this.detailsTree.FilterResourceInstances( instances, filter, out retrievedInstances, out totalInstanceCount );
            }
            else
            {
                truncatedInstances = instances;
                retrievedInstances = RetrievedInstances.AllInstances;
            }
        }

        /// <summary>
        /// Turns the grid's SortInfo, in priority order, into ResourceInstanceFieldSortInfo
        /// entries. Because reversed is never set to true here, each direction mirrors the grid's
        /// own order. An empty SortInfo gives an empty array, and the comparer then only moves
        /// placeholders last; List.Sort is not stable, so equal rows may then change order.
        /// </summary>
        private ResourceInstanceFieldSortInfo[] GetCurrentInstanceSortFields()
        {
            GridColumnSortInfoCollection GridSortInfo = this.gridView.SortInfo;

            List<ResourceInstanceFieldSortInfo> sortFields = new List<ResourceInstanceFieldSortInfo>( GridSortInfo.Count );

            for ( int idx = 0; idx < GridSortInfo.Count; ++idx )
            {
                GridColumnSortInfo sinfo = GridSortInfo[idx];
                ResourceInstanceField field;
                bool reversed = false;

                switch ( sinfo.Column.FieldName )
                {
                    case "IsNew":
                        field = ResourceInstanceField.IsNew;
                        break;
                    case "InstanceNo":
                        field = ResourceInstanceField.InstanceNo;
                        break;
                    case "Size":
                        field = ResourceInstanceField.Size;
                        break;
                    case "Identifier":
                        field = ResourceInstanceField.Identifier;
                        break;
                    case "WrappedByCount":
                        field = ResourceInstanceField.WrappedByCount;
                        break;
                    case "CreationContext":
                        field = ResourceInstanceField.CreationContext;
                        break;
                    default:
                        // Every sortable column's FieldName needs a case here; otherwise sorting
                        // by it throws.
                        throw new InvalidOperationException( "Unexpected field name in UpdateSortedInstances" );
                }

                SortDirection direction;
                if ( sinfo.SortOrder == ColumnSortOrder.Ascending )
                    direction = !reversed ? SortDirection.Ascending : SortDirection.Descending;
                else
                    direction = !reversed ? SortDirection.Descending : SortDirection.Ascending;

                sortFields.Add( new ResourceInstanceFieldSortInfo( field, direction ) );
            }

            return sortFields.ToArray();
        }

        /// <summary>
        /// Focus changes in the stack view reselect instances, except while this control is itself
        /// updating.
        /// </summary>
        void HandleFocusedNodeChanged( object sender, EventArgs e )
        {
            if ( !UIUpdatingState.IsUpdating )
                UpdateStackSelection( false );
        }

        /// <summary>
        /// While the stack selection follows selected instances, a pending stack change is
        /// cancelled, and the stack derived from the instances is selected again. Once the instance
        /// selection is empty, the stack change is allowed.
        /// </summary>
        void HandleAllocationSelectionChanging( object sender, SelectionChangingEventArgs<ComparedInstanceSetCallStack> e )
        {
            ComparedInstanceSetCallStack stack;
            if ( userChangedStackSelection && GetStackSelectionType( out stack ) != InstanceSelectionType.NoInstances )
            {
                UpdateInstanceSelection( false );
                e.CancelChange( true );
            }
        }

        /// <summary>
        /// Selection events raised by this control's own updates are ignored.
        /// </summary>
        void HandleInstanceSelectionChanged( object sender, DevExpress.Data.SelectionChangedEventArgs e )
        {
            if ( UIUpdatingState.IsUpdating )
                return;

            UpdateInstanceSelection( false );
        }

        private enum InstanceSelectionType
        {
            SingleSelectionInCompared = 0,
            NoInstances = 1,
            SingleSelection = 2,
            MultipleCallStacksSelected = 3,
        };

        /// <summary>
        /// Parameter changes only affect the statistics text, not the instance rows.
        /// </summary>
        protected override void OnParameterInfoChanged( EventArgs e )
        {
            base.OnParameterInfoChanged( e );
            UpdateStatisticsData();
        }

        /// <summary>
        /// Only the statistics text is refreshed here; the instance rows are not rebuilt.
        /// </summary>
        protected override void OnResourceChanged( EventArgs e )
        {
            base.OnResourceChanged( e );
            UpdateStatisticsData();
        }

        protected override void OnResourceChanging( EventArgs e )
        {
            base.OnResourceChanging( e );
        }

        /// <summary>
        /// A new session invalidates the instance ids, so everything is reloaded.
        /// </summary>
        protected override void OnSessionChanged( EventArgs e )
        {
            base.OnSessionChanged( e );
            UpdateResourceInfo();
        }

        void infoControl1_ButtonClick( object sender, EventArgs e )
        {

        }

        /// <summary>
        /// components owns imageCollection, so disposing it also releases the grid images.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
                components.Dispose();

            base.Dispose( disposing );
        }

        /// <summary>
        /// Lays out infoControl1 across the top and a split container below it, with the instance
        /// grid and truncatedLabel on the left and the stack controls on the right. It also wires
        /// the grid's display-text and row-style handlers, the New check editor's EditValueChanging
        /// and the creation-context combo's Click. Each column FieldName must match an
        /// InstanceEntry property.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControl1 = new InfoControl();
            this.hideZeroValuesCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.allocationStackBox = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.progressLabel = new DevExpress.XtraEditors.LabelControl();
            this.allocStackMessageLabel = new DevExpress.XtraEditors.LabelControl();
            this.pathList = new PathListControl();
            this.infoControl2 = new InfoControl();
            this.gridControl = new InstancesGridControl();
            this.gridView = new InstancesGridView();
            this.gcNew = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckNewInstance = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcCreationContext = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riComboCreationContext = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.gcInstance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcWrappedByCount = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcIdentifier = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.truncatedLabel = new DevExpress.XtraEditors.LabelControl();
            this.sortCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboStackDepth = new DevExpress.XtraEditors.ComboBoxEdit();
            this.navigatorControl1 = new NavigatorControl();
            this.allocationStackBox.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pathList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sortCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboStackDepth.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControl1
            // 
            this.infoControl1.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl1.ValueText = "";
            this.infoControl1.DescriptionText = "Total instances: 123 etc.";
            this.infoControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl1.ShowClose = false;
            this.infoControl1.ContentPadding = new System.Windows.Forms.Padding(1);
            this.infoControl1.Location = new System.Drawing.Point(0, 0);
            this.infoControl1.MaxLines = int.MaxValue;
            this.infoControl1.Name = "infoControl1";
            this.infoControl1.Size = new System.Drawing.Size(946, 26);
            this.infoControl1.TabIndex = 4;
            this.infoControl1.Text = "Total instances: 123 etc.";
            this.infoControl1.TextMargin = new System.Windows.Forms.Padding(3);
            // 
            // hideZeroValuesCheckBox
            // 
            this.hideZeroValuesCheckBox.Checked = true;
            this.hideZeroValuesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.hideZeroValuesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hideZeroValuesCheckBox.Location = new System.Drawing.Point(311, 1);
            this.hideZeroValuesCheckBox.Name = "hideZeroValuesCheckBox";
            this.hideZeroValuesCheckBox.Size = new System.Drawing.Size(182, 24);
            this.hideZeroValuesCheckBox.TabIndex = 2;
            this.hideZeroValuesCheckBox.Text = "Hide stacks with zero sort value";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(3, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(86, 18);
            this.label3.TabIndex = 0;
            this.label3.Text = "Sort stacks by:";
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.Location = new System.Drawing.Point(3, 37);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 14);
            this.label4.TabIndex = 3;
            this.label4.Text = "Stack depth:";
            // 
            // allocationStackBox
            // 
            this.allocationStackBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.allocationStackBox.Controls.Add(this.panel2);
            this.allocationStackBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.allocationStackBox.Location = new System.Drawing.Point(6, 58);
            this.allocationStackBox.Name = "allocationStackBox";
            this.allocationStackBox.Padding = new System.Windows.Forms.Padding(6);
            this.allocationStackBox.Size = new System.Drawing.Size(479, 426);
            this.allocationStackBox.TabIndex = 5;
            this.allocationStackBox.TabStop = false;
            this.allocationStackBox.Text = "Call stack:";
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.Add(this.progressBar);
            this.panel2.Controls.Add(this.progressLabel);
            this.panel2.Controls.Add(this.allocStackMessageLabel);
            this.panel2.Controls.Add(this.pathList);
            this.panel2.Controls.Add(this.infoControl2);
            this.panel2.Location = new System.Drawing.Point(7, 27);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(463, 394);
            this.panel2.TabIndex = 10;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBar.Location = new System.Drawing.Point(185, 156);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 18);
            this.progressBar.TabIndex = 6;
            // 
            // progressLabel
            // 
            this.progressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressLabel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.progressLabel.Appearance.Options.UseBackColor = true;
            this.progressLabel.Location = new System.Drawing.Point(159, 141);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(142, 13);
            this.progressLabel.TabIndex = 5;
            this.progressLabel.Text = "Retrieving allocation stacks...";
            // 
            // allocStackMessageLabel
            // 
            this.allocStackMessageLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.allocStackMessageLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.allocStackMessageLabel.Appearance.Options.UseBackColor = true;
            this.allocStackMessageLabel.Appearance.Options.UseTextOptions = true;
            this.allocStackMessageLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.allocStackMessageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.allocStackMessageLabel.Location = new System.Drawing.Point(58, 169);
            this.allocStackMessageLabel.Name = "allocStackMessageLabel";
            this.allocStackMessageLabel.Size = new System.Drawing.Size(354, 27);
            this.allocStackMessageLabel.TabIndex = 2;
            this.allocStackMessageLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.allocStackMessageLabel.Visible = false;
            // 
            // pathList
            // 
            this.pathList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pathList.Editable = false;
            this.pathList.HorizontalScrollbar = true;
            this.pathList.Location = new System.Drawing.Point(0, 0);
            this.pathList.Name = "pathList";
            this.pathList.EmptyMessage = null;
            this.pathList.Size = new System.Drawing.Size(463, 372);
            this.pathList.TabIndex = 0;
            // 
            // infoControl2
            // 
            this.infoControl2.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl2.ValueText = "";
            this.infoControl2.DescriptionText = "infoControl1 in allocation stacks";
            this.infoControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoControl2.ShowClose = false;
            this.infoControl2.ContentPadding = new System.Windows.Forms.Padding(1);
            this.infoControl2.Location = new System.Drawing.Point(0, 372);
            this.infoControl2.MaxLines = int.MaxValue;
            this.infoControl2.Name = "infoControl2";
            this.infoControl2.Size = new System.Drawing.Size(463, 22);
            this.infoControl2.TabIndex = 1;
            this.infoControl2.Text = "infoControl1 in allocation stacks";
            this.infoControl2.TextMargin = new System.Windows.Forms.Padding(3);
            // 
            // gridControl
            // 
            this.gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl.Location = new System.Drawing.Point(3, 2);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Name = "gridControl";
            this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riCheckNewInstance,
            this.repositoryItemCheckEdit2,
            this.riComboCreationContext});
            this.gridControl.Size = new System.Drawing.Size(448, 469);
            this.gridControl.TabIndex = 4;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.gridControl.PopupMenu = null;
            // 
            // gridView
            // 
            this.gridView.Columns.AddRange( new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNew,
            this.gcCreationContext,
            this.gcInstance,
            this.gcWrappedByCount,
            this.gcIdentifier,
            this.gcSize} );
            this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.gridView.GridControl = this.gridControl;
            this.gridView.Images = this.imageCollection;
            this.gridView.Name = "gridView";
            this.gridView.OptionsBehavior.Editable = false;
            this.gridView.OptionsCustomization.AllowColumnMoving = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            this.gridView.RowHeight = 12;
            this.gridView.CustomColumnDisplayText += gridView_CustomColumnDisplayText;
            this.gridView.RowStyle += gridView_RowStyle;
            // 
            // gcNew
            // 
            this.gcNew.Caption = "New";
            this.gcNew.ColumnEdit = this.riCheckNewInstance;
            this.gcNew.FieldName = "IsNew";
            this.gcNew.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gcNew.ImageIndex = 6;
            this.gcNew.MinWidth = 26;
            this.gcNew.Name = "gcIsNew";
            this.gcNew.OptionsColumn.AllowMove = false;
            this.gcNew.OptionsColumn.AllowSize = false;
            this.gcNew.OptionsColumn.FixedWidth = true;
            this.gcNew.OptionsColumn.ShowCaption = false;
            this.gcNew.OptionsFilter.AllowFilter = false;
            this.gcNew.ToolTip = "New instance";
            this.gcNew.Visible = true;
            this.gcNew.VisibleIndex = 0;
            this.gcNew.Width = 26;
            // 
            // riCheckNewInstance
            // 
            this.riCheckNewInstance.AutoHeight = false;
            this.riCheckNewInstance.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style16;
            this.riCheckNewInstance.Name = "riCheckNewInstance";
            this.riCheckNewInstance.PictureChecked = ((System.Drawing.Image)(resources.GetObject("E.PictureChecked")));
            this.riCheckNewInstance.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("E.PictureGrayed")));
            this.riCheckNewInstance.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("E.PictureUnchecked")));
            this.riCheckNewInstance.EditValueChanging += riCheckNewInstance_EditValueChanging;
            // 
            // gcCreationContext
            // 
            this.gcCreationContext.Caption = "Creation context";
            this.gcCreationContext.ColumnEdit = this.riComboCreationContext;
            this.gcCreationContext.FieldName = "CreationContext";
            this.gcCreationContext.MinWidth = 22;
            this.gcCreationContext.Name = "gcCreationContext";
            this.gcCreationContext.OptionsColumn.AllowMove = false;
            this.gcCreationContext.OptionsColumn.AllowSize = false;
            this.gcCreationContext.OptionsColumn.FixedWidth = true;
            this.gcCreationContext.OptionsColumn.ShowCaption = false;
            this.gcCreationContext.OptionsFilter.AllowFilter = false;
            this.gcCreationContext.ToolTip = "Creation context";
            this.gcCreationContext.Visible = true;
            this.gcCreationContext.VisibleIndex = 1;
            this.gcCreationContext.Width = 22;
            // 
            // riComboCreationContext
            // 
            this.riComboCreationContext.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.riComboCreationContext.AutoHeight = false;
            this.riComboCreationContext.Items.AddRange( new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Unmanaged interop", (object)2, 3),
                    new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Managed runtime", (object)3, 5),
                    new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Other unmanaged", (object)4, 1)});
            this.riComboCreationContext.Name = "riComboCreationContext";
            this.riComboCreationContext.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.riComboCreationContext.SmallImages = this.imageCollection;
            this.riComboCreationContext.Click += new EventHandler( riComboCreationContext_Click );
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("W.ImageStream")));
            // 
            // gcInstance
            // 
            this.gcInstance.Caption = "Instance";
            this.gcInstance.DisplayFormat.FormatString = "\'#\'#,#";
            this.gcInstance.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcInstance.FieldName = "InstanceNo";
            this.gcInstance.Name = "gcInstance";
            this.gcInstance.OptionsFilter.AllowAutoFilter = false;
            this.gcInstance.OptionsFilter.AllowFilter = false;
            this.gcInstance.Visible = true;
            this.gcInstance.VisibleIndex = 2;
            this.gcInstance.Width = 81;
            // 
            // gcWrappedByCount
            // 
            this.gcWrappedByCount.AppearanceHeader.Options.UseTextOptions = true;
            this.gcWrappedByCount.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.gcWrappedByCount.Caption = "Wrapped by (count)";
            this.gcWrappedByCount.FieldName = "WrappedByCount";
            this.gcWrappedByCount.Name = "gcWrappedBy";
            this.gcWrappedByCount.OptionsFilter.AllowAutoFilter = false;
            this.gcWrappedByCount.OptionsFilter.AllowFilter = false;
            this.gcWrappedByCount.Visible = true;
            this.gcWrappedByCount.VisibleIndex = 3;
            this.gcWrappedByCount.Width = 114;
            // 
            // gcIdentifier
            // 
            this.gcIdentifier.Caption = "Identifier";
            this.gcIdentifier.DisplayFormat.FormatString = "\"0x\"x";
            this.gcIdentifier.FieldName = "Identifier";
            this.gcIdentifier.GroupFormat.FormatString = "\'0x\'x";
            this.gcIdentifier.GroupFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcIdentifier.Name = "gcIdentifier";
            this.gcIdentifier.OptionsFilter.AllowAutoFilter = false;
            this.gcIdentifier.OptionsFilter.AllowFilter = false;
            this.gcIdentifier.Visible = true;
            this.gcIdentifier.VisibleIndex = 4;
            this.gcIdentifier.Width = 87;
            // 
            // gcSize
            // 
            this.gcSize.Caption = "Size";
            this.gcSize.DisplayFormat.FormatString = "N0";
            this.gcSize.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcSize.FieldName = "Size";
            this.gcSize.Name = "gcSize";
            this.gcSize.OptionsFilter.AllowAutoFilter = false;
            this.gcSize.OptionsFilter.AllowFilter = false;
            this.gcSize.Visible = true;
            this.gcSize.VisibleIndex = 5;
            this.gcSize.Width = 76;
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 26);
            this.splitContainerControl1.Name = "splitContainerControl1";
            // 
            // splitContainerControl1.Panel1
            // 
            this.splitContainerControl1.Panel1.Controls.Add( this.gridControl );
            this.splitContainerControl1.Panel1.Controls.Add( this.truncatedLabel );
            this.splitContainerControl1.Panel1.Padding = new System.Windows.Forms.Padding( 3 );
            this.splitContainerControl1.Panel1.ShowCaption = true;
            this.splitContainerControl1.Panel1.Text = "Resource instances";
            // 
            // splitContainerControl1.Panel2
            // 
            this.splitContainerControl1.Panel2.Controls.Add( this.sortCombo );
            this.splitContainerControl1.Panel2.Controls.Add( this.comboStackDepth );
            this.splitContainerControl1.Panel2.Controls.Add( this.navigatorControl1 );
            this.splitContainerControl1.Panel2.Controls.Add( this.label3 );
            this.splitContainerControl1.Panel2.Controls.Add( this.label4 );
            this.splitContainerControl1.Panel2.Controls.Add( this.allocationStackBox );
            this.splitContainerControl1.Panel2.Controls.Add( this.hideZeroValuesCheckBox );
            this.splitContainerControl1.Panel2.ShowCaption = true;
            this.splitContainerControl1.Panel2.Text = "Allocation stacks";

            this.splitContainerControl1.Size = new System.Drawing.Size(946, 487);
            this.splitContainerControl1.SplitterPosition = 454;
            this.splitContainerControl1.TabIndex = 11;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // truncatedLabel
            // 
            this.truncatedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.truncatedLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.truncatedLabel.Location = new System.Drawing.Point( 3, 471 );
            this.truncatedLabel.Name = "truncatedLabel";
            this.truncatedLabel.Size = new System.Drawing.Size( 448, 13 );
            this.truncatedLabel.TabIndex = 5;
            this.truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // sortCombo
            // 
            this.sortCombo.Location = new System.Drawing.Point( 106, 30 );
            this.sortCombo.Name = "sortCombo";
            this.sortCombo.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.sortCombo.Size = new System.Drawing.Size( 202, 20 );
            this.sortCombo.TabIndex = 13;
            // 
            // comboStackDepth
            // 
            this.comboStackDepth.Location = new System.Drawing.Point( 106, 3 );
            this.comboStackDepth.Name = "comboStackDepth";
            this.comboStackDepth.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.comboStackDepth.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboStackDepth.Size = new System.Drawing.Size( 202, 20 );
            this.comboStackDepth.TabIndex = 12;
            // 
            // navigatorControl1
            // 
            this.navigatorControl1.Buttons.Append.Visible = false;
            this.navigatorControl1.Buttons.CancelEdit.Visible = false;
            this.navigatorControl1.Buttons.Edit.Visible = false;
            this.navigatorControl1.Buttons.EndEdit.Visible = false;
            this.navigatorControl1.Buttons.NextPage.Visible = false;
            this.navigatorControl1.Buttons.PrevPage.Visible = false;
            this.navigatorControl1.Buttons.Remove.Visible = false;
            this.navigatorControl1.Location = new System.Drawing.Point( 106, 57 );
            this.navigatorControl1.Name = "navigatorControl1";
            this.navigatorControl1.Size = new System.Drawing.Size( 202, 20 );
            this.navigatorControl1.TabIndex = 11;
            this.navigatorControl1.TabStop = true;
            this.navigatorControl1.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.navigatorControl1.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add( this.splitContainerControl1 );
            this.Controls.Add( this.infoControl1 );
            this.Name = "ResourceDetailsControl";
            this.Size = new System.Drawing.Size( 946, 513 );
            this.allocationStackBox.ResumeLayout( false );
            this.panel2.ResumeLayout( false );
            this.panel2.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.progressBar.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pathList ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.gridControl ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.gridView ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.riCheckNewInstance ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.riComboCreationContext ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.imageCollection ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.repositoryItemCheckEdit2 ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainerControl1 ) ).EndInit();
            this.splitContainerControl1.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.sortCombo.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.comboStackDepth.Properties ) ).EndInit();
            this.ResumeLayout( false );
        }

        void showConnectionGridMenuItem_Click( object sender, EventArgs args )
        {
        }

        /// <summary>
        /// Handles only ShowInstancesInStatisticsGrid and marks it handled even when nothing is
        /// selected. With one selected row, all real rows go to the statistics grid with that row
        /// focused. With several selected rows, only those go, focused on the grid's focused row if
        /// it is a real instance, or otherwise on the first selected one.
        /// </summary>
        private void HandleTreeCommand( object sender, ProcessUICommandEventArgs e )
        {
            if ( e.Command == DetailsCommand.ShowInstancesInStatisticsGrid )
            {
                e.Handled = true;

                ResourceInstanceId[] selectedInstances = GetInstanceNos( gridControl.GetSelectedRowObjects() );

                if ( selectedInstances.Length > 0 )
                {
                    ResourceInstanceId instanceNo;
                    ResourceInstanceId[] instances;
                    if ( selectedInstances.Length == 1 )
                    {
                        ResourceInstanceId[] everyInstance = GetInstanceNos( gridControl.GetAllRowObjects() );
                        instanceNo = selectedInstances[0];
                        instances = everyInstance;
                    }
                    else
                    {
                        instances = selectedInstances;

                        InstanceEntry instanceEntry = gridControl.FocusedRowObject as InstanceEntry;
                        if ( instanceEntry != null && instanceEntry.InstanceNo != ResourceInstanceId.Empty )
                            instanceNo = instanceEntry.InstanceNo;
                        else
                            instanceNo = instances[0];
                    }
                    ResourceController.ShowInstancesInStatisticsGrid( instanceNo, new ObjectsList( instances ), true, true );
                }
            }
        }

        /// <summary>
        /// Two passes size the result exactly, skipping non-InstanceEntry objects and placeholder
        /// rows; for example, [A, placeholder, B] gives [A, B].
        /// </summary>
        private static ResourceInstanceId[] GetInstanceNos( object[] entries )
        {
            int cnt = 0;
            foreach ( object item in entries )
            {
                InstanceEntry entry = item as InstanceEntry;
                if ( entry != null && entry.InstanceNo != ResourceInstanceId.Empty )
                    ++cnt;
            }

            ResourceInstanceId[] instances = new ResourceInstanceId[cnt];
            int idx = 0;
            foreach ( object item in entries )
            {
                InstanceEntry entry = item as InstanceEntry;
                if ( entry != null && entry.InstanceNo != ResourceInstanceId.Empty )
                    instances[idx++] = entry.InstanceNo;
            }

            return instances;
        }

        /// <summary>
        /// Captures the resource, its heading and the stack view's settings and selected index, so
        /// the view can be rebuilt later with RestoreViewState.
        /// </summary>
        internal ViewState SaveCurrentViewState()
        {
            ResourceControlViewState viewState = new ResourceControlViewState();
            viewState.ResourceInfo = this.resourceInfo;
            viewState.HeadingInfo = this.resourceDetails.Heading;
            viewState.SelectedStackIndex = this.AllocationStacks.SelectedIndex;
            viewState.HideZeroSortValues = this.AllocationStacks.HideZeroSortStacks;
            viewState.StackDepth = this.AllocationStacks.StackDepth;
            viewState.SortFieldName = this.AllocationStacks.CurrentSortField;

            return viewState;
        }

        /// <summary>
        /// Accepts only states made by SaveCurrentViewState. The resource is looked up again in the
        /// current detailsTree by its Resource, and a miss clears the view. The three stack
        /// settings are applied inside one BeginUpdate/EndUpdate, and the selected index is set
        /// only after that.
        /// </summary>
        internal void RestoreViewState( ViewState viewState )
        {
            ResourceControlViewState controlViewState = viewState as ResourceControlViewState;            
            if ( controlViewState == null )
                throw new ArgumentException( "Invalid viewState", "viewState" );

            ComparedResourceInfo details = detailsTree.GetComparedResource( controlViewState.ResourceInfo != null ? controlViewState.ResourceInfo.Resource : null );
            if ( details != null )
                this.resourceDetails.Update( details, controlViewState.HeadingInfo );
            else
                this.resourceDetails.Update( null, null );

            this.AllocationStacks.BeginUpdate();
            this.AllocationStacks.CurrentSortField = controlViewState.SortFieldName;
            this.AllocationStacks.HideZeroSortStacks = controlViewState.HideZeroSortValues;
            this.AllocationStacks.StackDepth = controlViewState.StackDepth;
            this.AllocationStacks.EndUpdate();

            this.AllocationStacks.SelectedIndex = controlViewState.SelectedStackIndex;
        }

        /// <summary>
        /// Cycles the New filter editor through three states: null, then true, then false, then
        /// back to null.
        /// </summary>
        void riCheckNewInstance_EditValueChanging( object sender, ChangingEventArgs e )
        {
            if ( e.OldValue == null )
                e.NewValue = true;
            else if ( (bool)e.OldValue )
                e.NewValue = false;
            else
                e.NewValue = null;
        }

        /// <summary>
        /// The placeholder row shows NotShownText in the Instance column and blank text everywhere
        /// else. Identifiers are shown as lowercase hex with a "0x" prefix; for example, 255
        /// becomes "0xff".
        /// </summary>
        void gridView_CustomColumnDisplayText( object sender, CustomColumnDisplayTextEventArgs e )
        {
            InstanceEntry instance = this.gridView.GetRow( e.RowHandle ) as InstanceEntry;

            if ( instance != null && instance.InstanceNo == ResourceInstanceId.Empty )
            {
                // Only the instance column shows text for the placeholder row
                if ( e.Column == gcInstance )
                    e.DisplayText = ManagedMemoryResource.NotShownText;
                else
                    e.DisplayText = "";
            }
            else if ( e.Value != null && e.Column == gcIdentifier )
                e.DisplayText = "0x" + ((ulong)e.Value).ToString( "x", ProfilerCulture.Current );
        }

        /// <summary>
        /// Reselects instances after the stack depth changes, because the depth sets how many
        /// frames the stack comparison ignores.
        /// </summary>
        void comboStackDepth_SelectedIndexChanged( object sender, EventArgs e )
        {
            ComparedInstanceSetCallStack resourceStack = this.AllocationStacks.SelectedEntry;
            if ( resourceStack != null )
            {
                int hideRoot = this.AllocationStacks.StackDepth;
                SelectResourcesByStack( resourceStack.CallStack, hideRoot );
                return;
            }

            SelectResourcesByStack( null, 0 );
        }

        /// <summary>
        /// Dims associated-memory rows. Selected rows keep the normal selection look, and negative
        /// handles, which belong to special rows such as the auto-filter row, are skipped.
        /// </summary>
        void gridView_RowStyle( object sender, RowStyleEventArgs e )
        {
            int rowHandle = e.RowHandle;
            if ( rowHandle >= 0 && !this.gridView.IsRowSelected( rowHandle ) )
            {
                InstanceEntry instance = this.gridView.GetRow( rowHandle ) as InstanceEntry;
                if ( instance != null && instance.IsAssociatedMemory )
                    e.Appearance.ForeColor = SystemColors.ControlDark;
            }
        }

        /// <summary>
        /// With the three items from InitializeComponent, the index goes 0, 1, 2 and back to 0; a
        /// SelectedIndex of -1 (no value) becomes 0.
        /// </summary>
        void riComboCreationContext_Click( object sender, EventArgs e )
        {
            ImageComboBoxEdit edit = (ImageComboBoxEdit)sender;
            // Each click advances the creation context selection by one. Once the index passes the
            // last item it wraps to the first item.
            int index = edit.SelectedIndex + 1;
            if ( index >= edit.Properties.Items.Count )
                index = 0;

            edit.SelectedIndex = index;
        }

        /// <summary>
        /// Overrides the text of the four allocation fields and leaves every other field to the
        /// base class. When no resource is loaded, every field reads "?".
        /// </summary>
        internal sealed class ComparedResourceStatisticsData : ResourceStatisticsData
        {
            private ComparedResourceInfo resourceInfo;

            public ComparedResourceStatisticsData( ComparedResourceInfo resourceInfo, TimeSpan timeDiff, bool newInstances, bool showCompound )
                : base( resourceInfo, timeDiff, newInstances, showCompound )
            {
                this.resourceInfo = resourceInfo;
            }

            protected override string GetPlainFieldText( string fieldName, CultureInfo culture )
            {
                if ( resourceInfo == null )
                    return "?";

                switch ( fieldName )
                {
                    case "AllocatedInstancesCount":
                        // TotalSeconds is a double, so the rate keeps its fraction; for example,
                        // 500 allocations over 4 seconds gives 125.00 with "N2".
                        if ( ShowPerSecond )
                            return ValueFormatter.FormatNumber( resourceInfo.AllocatedInstancesCount / ElapsedTime.TotalSeconds, "N2", culture );
                        return ValueFormatter.FormatCount( resourceInfo.AllocatedInstancesCount, culture );
                    case "AllocatedBytesCount":
                        if ( ShowPerSecond )
                            return ValueFormatter.FormatNumber( resourceInfo.AllocatedBytesCount / ElapsedTime.TotalSeconds, "N1", culture );
                        return ValueFormatter.FormatBytes( resourceInfo.AllocatedBytesCount, culture );
                    case "AssociatedAllocatedInstancesCount":
                        if ( ShowPerSecond )
                            return ValueFormatter.FormatNumber( new double?( resourceInfo.AssociatedAllocatedInstancesCount / ElapsedTime.TotalSeconds ), "N2", culture );
                        return ValueFormatter.FormatCount( new int?( resourceInfo.AssociatedAllocatedInstancesCount ), culture );
                    case "AssociatedAllocatedBytesCount":
                        if ( ShowPerSecond )
                            return ValueFormatter.FormatNumber( new double?( resourceInfo.AssociatedAllocatedBytesCount / ElapsedTime.TotalSeconds ), "N1", culture );
                        return ValueFormatter.FormatBytes( new long?( resourceInfo.AssociatedAllocatedBytesCount ), culture );
                    default:
                        return base.GetPlainFieldText( fieldName, culture );
                }
            }
        }

        /// <summary>
        /// Snapshot filled by SaveCurrentViewState; a state without a resource counts as empty.
        /// </summary>
        private sealed class ResourceControlViewState : ViewState
        {
            internal ComparedResourceInfo ResourceInfo;
            internal ResourceHeading HeadingInfo;
            internal string SortFieldName;
            internal bool HideZeroSortValues;
            internal int StackDepth;
            internal int SelectedStackIndex;

            public override bool IsEmpty
            {
                get { return ResourceInfo == null; }
            }
        }
    }
}
