/*
 * Shows the instances of the current resource in a grid and their allocation call stacks in a
 * list, and keeps the selection of each in step with the other. When the current resource changes,
 * UpdateTypeDetails fetches the instance ids from the controller. UpdateResourceInstances cuts
 * them to at most MaxAllocationInstances through the controller's filter, and UpdateInstanceTable
 * turns them into sorted InstanceEntry rows for the grid. Selecting grid rows picks the call stack
 * they share (UpdateUIInstanceCallStacksSerialized); picking a call stack selects the matching
 * rows (UpdateUICurrInstanceSerialized, ShowCallStack, SelectView). Programmatic changes run
 * inside an updatingState scope, and the event handlers check IsUpdating so they do not feed back
 * into each other. The isCallStackUpdatePending flag keeps the list box pinned to the grid
 * selection until a call-stack-driven update clears it.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

#endregion Using Directives

namespace NetMemProfilerBase
{
#pragma warning disable 1591

    /// <summary>
    /// User control for one resource: an instance grid on the left, allocation call stacks on the
    /// right, and a summary header above both.
    /// </summary>
    public class ResourceDetailsControl : ResourceInspectorControlBase
    {
        public ResourceDetailsControl()
        {
            // The owner link is set right after the designer code because
            // InstanceGridControl.OnSortOrFilterChanged calls back through owner. maxWidth keeps
            // the designer width of the creation-context icon column so ScaleCore can restore it.
            this.InitializeComponent();
            this.gridControl.owner = this;
            this.gridControl.DataSource = gridTable;
            maxWidth = gcCreationContext.Width;
        }

        /// <summary>
        /// Shared logger; UpdateTypeDetails uses it to record out-of-memory failures.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl");

        /// <summary>
        /// Compared resource now shown; null means nothing is selected, and every builder then
        /// produces empty output.
        /// </summary>
        private ComparedResourceInfo typeInfo;
        /// <summary>
        /// Message passed in with a reset from an error path; it is stored together with a null
        /// typeInfo.
        /// </summary>
        private string unexpectedErrorMessage;
        /// <summary>
        /// Extra text that SetInstanceInfoLabelText appends below the truncation notice;
        /// UpdateInstancesListBox resets it to null on each reset.
        /// </summary>
        private string resourceXml;
        /// <summary>
        /// Ids actually turned into grid rows: either allInstances itself or the capped result of
        /// the controller filter.
        /// </summary>
        private ResourceInstanceId[] filteredInstances;
        /// <summary>
        /// Every instance id of the current resource. UpdateTypeDetails sets it to null when no
        /// resource is selected.
        /// </summary>
        private ResourceInstanceId[] allInstances = new ResourceInstanceId[0];
        /// <summary>
        /// Tells whether filteredInstances holds all instances, or whether some were filtered out
        /// or cut at the limit. This decides the placeholder row and the truncation label.
        /// </summary>
        private RetrievedInstances retrievedInstances;
        /// <summary>
        /// Count reported by FilterResourceInstances before capping; only the truncation message
        /// reads it.
        /// </summary>
        private int totalNumberOfInstances;
        /// <summary>
        /// Re-entrancy guard. BeginUpdate opens a disposable scope, and while it is open IsUpdating
        /// makes the selection and list box handlers skip their work.
        /// </summary>
        private UpdatingState updatingState = new UpdatingState();
        /// <summary>
        /// Width of gcCreationContext captured in the constructor, before any scaling.
        /// </summary>
        private int maxWidth;
        /// <summary>
        /// True while the call stack list box shows the stack chosen from the grid selection rather
        /// than one the user picked. UpdateUICurrInstanceSerialized and UpdateTypeDetails clear it.
        /// </summary>
        private bool isCallStackUpdatePending;

        /// <summary>
        /// Data source bound to the grid. UpdateInstanceTable refills it in one ReplaceRange call.
        /// </summary>
        private CollectionTable gridTable = new CollectionTable(typeof(InstanceEntry));

        /// <summary>
        /// Cap on grid rows. Above it, UpdateResourceInstances asks the controller for only the top
        /// 2000 by the current sort.
        /// </summary>
        const int MaxAllocationInstances = 2000;

        protected override void ScaleCore(float dx, float dy)
        {
            // Base scaling would also widen the fixed-width icon column, so its designer width is
            // put back afterwards.
            base.ScaleCore(dx, dy);

            gcCreationContext.Width = maxWidth;
        }

        private void bnSnapshotComparisonChanged(object sender, EventArgs e)
        {
            // Reloads the details with no error message whenever the comparison snapshots change.
            UpdateInstancesListBox(ResourceNavigator.CurrentResource, null);
        }

        /// <summary>
        /// Resets the control to a resource, or to null with an error message, and rebuilds
        /// everything through UpdateTypeDetails.
        /// </summary>
        private void UpdateInstancesListBox(ComparedResourceInfo typeInfo, string errorMessage)
        {
            this.typeInfo = typeInfo;
            this.unexpectedErrorMessage = errorMessage;
            resourceXml = null;
            UpdateTypeDetails();
        }

        /// <summary>
        /// Rebuilds the grid rows from filteredInstances. With restoreSelection, the rows selected
        /// before the rebuild are selected again by instance id, which is how sort and filter
        /// changes keep the user's selection.
        /// </summary>
        private void UpdateInstanceTable(bool restoreSelection)
        {
            SetInstanceInfoLabelText();

            ResourceInstanceId[] selectedIds = null;
            if (restoreSelection)
            {
                object[] selectedRecords = gridControl.GetSelectedRecords();
                // Ids are captured before ReplaceRange, because the old InstanceEntry objects are
                // thrown away.
                selectedIds = Array.ConvertAll(selectedRecords, record => ((InstanceEntry)record).InstanceNo);
            }

            List<InstanceEntry> entries;
            ComparedResourceInfo typeInfo = this.typeInfo;
            bool isSizeVisible = false;
            if (typeInfo != null)
            {
                ResourceInstanceId[] instanceIds = filteredInstances;
                // One spare slot for the placeholder row that may be appended below.
                entries = new List<InstanceEntry>(instanceIds.Length + 1);

                for (int i = 0; i < instanceIds.Length; i++)
                {
                    ResourceInstanceBase instance = controller.GetResourceInstance(instanceIds[i]);

                    bool instanceIsNew = instance.IsNew;

                    CallStack callStack = instance.CallStack;

                    bool isAssociatedMemory = false;
                    MemoryResourceInstance memInstance = instance as MemoryResourceInstance;
                    if (memInstance != null)
                    {
                        // A row counts as associated memory if it is nested memory or, under full
                        // memory profiling, has an outer instance; gridView_RowStyle greys such
                        // rows.
                        isAssociatedMemory = memInstance.IsNestedMemory ||
                                            (HeadQuarters.IsFullMemoryProfiling && memInstance.OuterInstanceId.HasValue);
                    }
                    // An instance with no call stack gets the default CallContext as its creation
                    // context.
                    entries.Add(new InstanceEntry(instanceIsNew, callStack != null ? callStack.CallContext : default(CallContext), instance.InstanceId,
                                    instance.WrapperInstances.Count,
                                    instance.UnmanagedInstanceId, instance.Size, isAssociatedMemory));
                }

                // The Size column is shown for memory resources, or under full memory profiling
                // when the resource has associated size.
                isSizeVisible = typeInfo.Resource.IsMemoryResource || (HeadQuarters.IsFullMemoryProfiling && typeInfo.HasAssociatedSize);
            }
            else
            {
                entries = new List<InstanceEntry>();
            }

            // A placeholder row stands for the instances left out. Only its IsNew flag is set:
            // false when they were filtered out, true when they were cut at the limit.
            if (retrievedInstances == RetrievedInstances.FilteredOut)
            {
                entries.Add(new InstanceEntry(false));
            }
            else if (retrievedInstances == RetrievedInstances.UpToLimit)
            {
                entries.Add(new InstanceEntry(true));
            }

            // Everything below runs inside the update scope, so the selection changes it causes do
            // not trigger View_SelectionChanged.
            using (updatingState.BeginUpdate())
            {
                this.gridView.BeginUpdate();
                this.gridView.ClearSelection();
                this.gridView.BeginDataUpdate();
                // Sorting is done here because InstanceGridView's data controller does not sort
                // rows; the grid shows rows in exactly this order.
                entries.Sort(new InstanceEntryComparer(GetInstanceSortOrder()));
                this.gridTable.ReplaceRange(entries);
                this.gridView.EndDataUpdate();
                if (selectedIds != null)
                {
                    // Selection is restored only after EndDataUpdate, when the new rows have row
                    // handles.
                    SelectInstances(selectedIds);
                }
                gcSize.Visible = isSizeVisible;
                this.gridView.EndUpdate();
            }

            // If the list box was following the grid selection, it is synced again to the restored
            // selection.
            if (isCallStackUpdatePending)
            {
                UpdateUIInstanceCallStacksSerialized(false);
            }
        }

        private void UpdateInstanceListLabelText()
        {
            // The call stack overlay label is shown only when InfoMessage has text.
            this.infoLabel.Visible = !string.IsNullOrEmpty(InfoMessage);
        }

        /// <summary>
        /// Shows lblInfo with the truncation notice and/or resourceXml. It is hidden when both are
        /// absent or when no resource is selected. For example, 5,000 instances with the 2,000
        /// limit gives "Only the top 2,000 of 5,000 instances are included."
        /// </summary>
        private void SetInstanceInfoLabelText()
        {
            if (retrievedInstances != RetrievedInstances.Complete || resourceXml != null)
            {
                if (typeInfo != null)
                {
                    StringBuilder sb = new StringBuilder();
                    if (retrievedInstances != RetrievedInstances.Complete)
                    {
                        sb.AppendFormat(Formatting.Culture,
                            "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
                                MaxAllocationInstances, this.totalNumberOfInstances);
                    }
                    if (resourceXml != null)
                    {
                        // The two parts are split by a line break only when both are present.
                        if (sb.Length > 0)
                            sb.Append(Environment.NewLine);

                        sb.Append(resourceXml);
                    }
                    lblInfo.Text = sb.ToString();
                    lblInfo.Visible = true;
                    return;
                }
            }

            lblInfo.Visible = false;
        }

        /// <summary>
        /// Text of the overlay label on the call stack list. Setting it also updates the label's
        /// visibility.
        /// </summary>
        public string InfoMessage
        {
            get
            {
                return infoLabel.Text;
            }
            set
            {
                infoLabel.Text = value;
                UpdateInstanceListLabelText();
            }
        }

        /// <summary>
        /// Drives the grid from the list box: selects the instances whose call stack matches the
        /// selected entry at the current depth, or clears the selection when no entry is selected.
        /// It runs when forced, or when the UI is active and no update is in progress.
        /// </summary>
        private void UpdateUICurrInstanceSerialized(bool forceUpdate)
        {
            if (forceUpdate || (HeadQuarters.IsUIActive && !this.updatingState.IsUpdating))
            {
                ComparedInstanceSetCallStack uniqueCallStack;
                int depth;

                using (updatingState.BeginUpdate())
                {
                    // The selected entry is read inside the update scope, so the grid selection
                    // changes made by ShowCallStack do not come back through
                    // View_SelectionChanged.
                    uniqueCallStack = listBox.SelectedEntry;

                    if (HeadQuarters.IsUIActive)
                    {
                        if (uniqueCallStack != null)
                        {
                            depth = this.listBox.CurrentDepthIndex;

                            ShowCallStack(uniqueCallStack.CallStack, depth);
                        }
                        else
                        {
                            ShowCallStack(null, 0);
                        }
                    }

                    // The overlay message is cleared even when the UI is inactive and no rows are
                    // selected.
                    InfoMessage = null;
                }
                // The list box now reflects its own choice, so later list box events are no longer
                // redirected to the grid selection.
                this.isCallStackUpdatePending = false;
            }
        }

        /// <summary>
        /// Drives the list box from the grid. It selects the entry for the call stack shared by all
        /// selected rows, or null, and sets the overlay message for the other cases.
        /// </summary>
        private void UpdateUIInstanceCallStacksSerialized(bool forceUpdate)
        {
            if (forceUpdate || (HeadQuarters.IsUIActive && !this.updatingState.IsUpdating))
            {
                ComparedInstanceSetCallStack uniqueCallStack;
                InstanceSelection state;

                using (updatingState.BeginUpdate())
                {
                    state = TryGetSelectedSingluarEntry(out uniqueCallStack);

                    // Pending stays true for every state except NoSelection, so
                    // listBox_SelectedIndexChanged keeps pulling the list box back to the grid
                    // selection.
                    isCallStackUpdatePending = true;
                    switch (state)
                    {
                        case InstanceSelection.NoCallStack:
                            InfoMessage = StringResources.ResourceDetails_CallStackNotAvailable;
                            break;
                        case InstanceSelection.VariousCallStacks:
                            InfoMessage = StringResources.ResourceDetails_CallStackNotShown;
                            break;
                        case InstanceSelection.NoSelection:
                            InfoMessage = null;
                            isCallStackUpdatePending = false;
                            break;
                        case InstanceSelection.SingleCallStack:
                            InfoMessage = null;
                            break;
                    }
                    // May be null, which clears the list box selection for the NoCallStack and
                    // VariousCallStacks states.
                    this.listBox.SelectedEntry = uniqueCallStack;
                }
            }
        }

        /// <summary>
        /// Classifies the grid selection. Call stacks are compared by reference. Instances with a
        /// null stack are passed over until a first non-null stack is found, but a null stack after
        /// that counts as a different stack. Example: rows sharing stack S give SingleCallStack
        /// only if the list box has an entry for S; otherwise the result is NoCallStack.
        /// </summary>
        private InstanceSelection TryGetSelectedSingluarEntry(out ComparedInstanceSetCallStack uniqueCallStack)
        {
            uniqueCallStack = null;
            InstanceSelection state = InstanceSelection.NoSelection;

            object[] selectedRecords = gridControl.GetSelectedRecords();
            if (selectedRecords.Length > 0)
            {
                CallStack callStack = null;
                state = InstanceSelection.NoCallStack;

                foreach (InstanceEntry entry in selectedRecords)
                {
                    ResourceInstanceBase instance = controller.GetResourceInstance(entry.InstanceNo);
                    if (instance != null)
                    {
                        if (callStack == null)
                        {
                            callStack = instance.CallStack;
                        }
                        else if (!object.ReferenceEquals(callStack, instance.CallStack))
                        {
                            state = InstanceSelection.VariousCallStacks;
                            // The loop stops at the first mismatch, and the null stack keeps the
                            // state at VariousCallStacks.
                            callStack = null;
                            break;
                        }
                    }
                }

                if (callStack != null)
                {
                    uniqueCallStack = listBox.FindEntry(callStack);
                    if (uniqueCallStack != null)
                    {
                        state = InstanceSelection.SingleCallStack;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Full reload for the current typeInfo: header, instance ids, list box resource, New
        /// column visibility, filtering and the grid table, then the list box to grid sync.
        /// Failures reset the control through UpdateInstancesListBox with a null resource. With
        /// null, OutOfMemory is rethrown and other errors are not reset again, so the recursion
        /// goes at most one level deep.
        /// </summary>
        private void UpdateTypeDetails()
        {
            ComparedResourceInfo typeInfo = this.typeInfo;
            try
            {
                // Cleared first, because the new rows have no link to the previous list box
                // selection.
                this.isCallStackUpdatePending = false;
                UpdateUIControlState();

                using (updatingState.BeginUpdate())
                {
                    if (typeInfo != null)
                    {
                        allInstances = controller.GetResourceInstances(typeInfo.Resource);
                        listBox.Resource = typeInfo;
                    }
                    else
                    {
                        allInstances = null;
                        listBox.Resource = null;
                    }

                    // The New column is shown only when the controller has new and removed data.
                    this.gcIsNew.Visible = controller.HasNewAndRemovedData;
                    UpdateResourceInstances();
                    // Selection is not restored, because the rows belong to a different resource.
                    UpdateInstanceTable(false);
                }

                if (HeadQuarters.IsUIActive)
                {
                    // Runs outside the update scope; inside it, the IsUpdating check would make
                    // the call do nothing.
                    UpdateUICurrInstanceSerialized(false);
                }
            }
            catch (OutOfMemoryException err)
            {
                // With no resource selected there is no smaller state to fall back to, so the
                // exception propagates.
                if (typeInfo == null)
                    throw;

                log.Error(
                    "OutOfMemoryException caught in UpdateTypeDetails for " + typeInfo.FullName,
                    err);

                UpdateInstancesListBox(null, "Not enough memory to retrieve Resource information.");
            }
            catch (Exception err)
            {
                // Fatal exceptions propagate; others are reported, and the control is reset when a
                // resource was selected.
                if (ExceptionManager.IsFatalException(err))
                    throw;

                ExceptionManager.UnexpectedException(err);
                if (typeInfo != null)
                    UpdateInstancesListBox(null, "An error occured while retrieving Resource information.");
            }
        }

        /// <summary>
        /// Sets filteredInstances and retrievedInstances. Up to 2000 ids are used as they are and
        /// counted as Complete. Above that, the controller picks the top 2000 by the grid's current
        /// sort and the New column filter, and reports the total.
        /// </summary>
        private void UpdateResourceInstances()
        {
            if (this.allInstances == null || this.allInstances.Length <= MaxAllocationInstances)
            {
                this.filteredInstances = this.allInstances;
                retrievedInstances = RetrievedInstances.Complete;
                return;
            }

            ResourceInstanceFieldSortInfo[] sortedFields = GetInstanceSortOrder();

            ResourceInstancesFilter filter = new ResourceInstancesFilter();
            filter.MaxInstances = MaxAllocationInstances;
            filter.SortedFields = sortedFields;

            ColumnFilterInfo columnFilterInfo = this.gcIsNew.FilterInfo;
            // The New column filter applies only when its value is a bool; a null value means no
            // New filter.
            if (columnFilterInfo != null && columnFilterInfo.Value is bool)
            {
                filter.UseNewFilter = true;
                filter.NewFilter = (bool)columnFilterInfo.Value;
            }

            this.filteredInstances = controller.FilterResourceInstances(this.allInstances, filter, out retrievedInstances,
                out this.totalNumberOfInstances);
        }

        /// <summary>
        /// Turns the grid's sort columns, in priority order, into field and direction pairs for the
        /// controller filter and for InstanceEntryComparer. A column the switch does not know
        /// throws InvalidOperationException. An ascending column maps to Ascending; any other order
        /// maps to Descending.
        /// </summary>
        private ResourceInstanceFieldSortInfo[] GetInstanceSortOrder()
        {
            GridColumnSortInfoCollection sortInfos = this.gridView.SortInfo;
            List<ResourceInstanceFieldSortInfo> fieldSortInfos = new List<ResourceInstanceFieldSortInfo>(sortInfos.Count);
            for (int i = 0; i < sortInfos.Count; i++)
            {
                ResourceInstanceField field;
                GridColumnSortInfo columnInfo = sortInfos[i];
                bool descending = false;
                switch (columnInfo.Column.FieldName)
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
                        throw new InvalidOperationException("Unexpected field name in UpdateSortedInstances");
                }
                SortDirection direction;
                if (columnInfo.SortOrder == ColumnSortOrder.Ascending)
                {
                    direction = !descending ? SortDirection.Ascending : SortDirection.Descending;
                }
                else
                {
                    direction = !descending ? SortDirection.Descending : SortDirection.Ascending;
                }

                fieldSortInfos.Add(new ResourceInstanceFieldSortInfo(field, direction));
            }

            return fieldSortInfos.ToArray();
        }

        #region External Methods

        /// <summary>
        /// Captures the current resource, list mode and list box settings so SetViewState can
        /// restore them later.
        /// </summary>
        internal ResourceInspectorView GetViewState()
        {
            return new ViewState()
            {
                typeInfo = this.typeInfo,
                listMode = ResourceNavigator.ListMode,
                selectedIndex = this.listBox.SelectedIndex,
                hideZeroSortStacks = this.listBox.HideZeroSortStacks,
                depthIndex = this.listBox.CurrentDepthIndex,
                selectedSortField = this.listBox.CurrentSortField,
            };
        }

        /// <summary>
        /// Restores a captured view. The resource is looked up again by its Resource through the
        /// controller; if it is not found, the current resource is cleared. Passing a state from
        /// another control type throws ArgumentException.
        /// </summary>
        internal void SetViewState(ResourceInspectorView viewState)
        {
            ViewState typedViewState = viewState as ViewState;

            if (typedViewState == null)
                throw new ArgumentException("Invalid viewState", "viewState");

            ComparedResourceInfo comparedResource = controller.GetComparedResource(typedViewState.typeInfo != null ? typedViewState.typeInfo.Resource : null);
            if (comparedResource != null)
                ResourceNavigator.SetCurrentResource(comparedResource, typedViewState.listMode);
            else
                ResourceNavigator.SetCurrentResource(null, null);

            // Sort field, zero-stack hiding and depth are applied in one batch; the selected index
            // is set after EndUpdate so it is applied once those settings are in place.
            this.listBox.BeginUpdate();
            this.listBox.CurrentSortField = typedViewState.selectedSortField;
            this.listBox.HideZeroSortStacks = typedViewState.hideZeroSortStacks;
            this.listBox.CurrentDepthIndex = typedViewState.depthIndex;
            this.listBox.EndUpdate();

            this.listBox.SelectedIndex = typedViewState.selectedIndex;
        }

        /// <summary>
        /// Selects every grid row whose instance passes the predicate and scrolls so the first
        /// selected visible row is at the top. For example, matches at visible indexes 7 and 3 put
        /// row 3 at the top. Nothing is selected when PrimarySnapshot is null.
        /// </summary>
        internal void SelectView(Predicate<ResourceInstanceBase> isSelected)
        {
            this.gridView.BeginSelection();
            try
            {
                this.gridView.ClearSelection();
                if (PrimarySnapshot != null)
                {
                    int firstVisibleIndex = Int32.MaxValue;
                    for (int i = 0; i < this.gridTable.Count; i++)
                    {
                        InstanceEntry entry = (InstanceEntry)gridTable[i];
                        ResourceInstanceBase instance = controller.GetResourceInstance(entry.InstanceNo);
                        if (instance != null && isSelected(instance))
                        {
                            int rowHandle = gridView.GetRowHandle(i);
                            gridView.SelectRow(rowHandle);
                            int visibleIndex = gridView.GetVisibleIndex(rowHandle);
                            // Invalid or hidden rows give negative visible indexes and are left
                            // out of the scroll target.
                            if (visibleIndex >= 0 && visibleIndex != Int32.MinValue)
                                firstVisibleIndex = Math.Min(firstVisibleIndex, visibleIndex);
                        }
                    }

                    if (firstVisibleIndex != Int32.MaxValue)
                    {
                        gridView.TopRowIndex = firstVisibleIndex;
                    }
                }
            }
            finally
            {
                // EndSelection runs in finally so the view is not left in selection mode if the
                // predicate throws.
                this.gridView.EndSelection();
            }
        }

        internal void ShowCallStack(CallStack callStack, int depth)
        {
            // With a null call stack the matcher matches nothing, so the grid selection just ends
            // up cleared.
            CallStackFrame[] functions = callStack != null ? PrimarySnapshot.GetCallStackFunctions(callStack) : null;
            CallStackMatcher matcher = new CallStackMatcher(callStack, functions, depth, false);
            SelectView(matcher.IsMatch);
        }

        /// <summary>
        /// Selects rows by id. Each row is checked against the whole id array, so the cost is rows
        /// × ids.
        /// </summary>
        internal void SelectInstances(ResourceInstanceId[] instanceIds)
        {
            InstanceIdMatcher matcher = new InstanceIdMatcher(instanceIds);
            SelectView(matcher.IsMatch);
        }

        /// <summary>
        /// Lays out the comparison-mode header. Full memory profiling switches every field to its
        /// Associated* form. Byte and size fields appear only when the resource has sizes: a memory
        /// resource, or associated size under full profiling. The secondary line holds new and
        /// removed counts on one header row, then max and min size on another.
        /// </summary>
        private void UpdatePrimaryColumnVisibility(CallStatsLine primary, CallStatsLine secondary)
        {
            bool isPrimaryColumnVisible = true;
            bool isNestedMemory = HeadQuarters.IsFullMemoryProfiling;
            ComparedResourceInfo typeInfo = this.typeInfo;
            if (typeInfo != null)
            {
                if (isNestedMemory)
                    isPrimaryColumnVisible = typeInfo.HasAssociatedSize;
                else
                    isPrimaryColumnVisible = typeInfo.Resource.IsMemoryResource;
            }

            primary.AddFieldByName(isNestedMemory ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            primary.AddFieldByName(isNestedMemory ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount");
            if (isPrimaryColumnVisible)
            {
                primary.AddFieldByName(isNestedMemory ? "AssociatedLiveBytesCount" : "LiveBytesCount");
                primary.AddFieldByName(isNestedMemory ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount");
            }

            primary.AddFieldByName(isNestedMemory ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount");
            if (isPrimaryColumnVisible)
                primary.AddFieldByName(isNestedMemory ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount");

            secondary.AddFieldByName(isNestedMemory ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount");
            secondary.AddFieldByName(isNestedMemory ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount");

            secondary.NextHeaderRow();

            if (isPrimaryColumnVisible)
            {
                secondary.AddFieldByName(isNestedMemory ? "AssociatedMaxSize" : "MaxSize");
                secondary.AddFieldByName(isNestedMemory ? "AssociatedMinSize" : "MinSize");
                secondary.NextHeaderRow();
            }
        }

        /// <summary>
        /// Snapshot-only header: live count, plus live bytes and max and min size when the resource
        /// has sizes.
        /// </summary>
        private void UpdateSecondaryColumnVisibility(CallStatsLine primary, CallStatsLine secondary)
        {
            bool isPrimaryColumnVisible = true;
            bool isNestedMemory = HeadQuarters.IsFullMemoryProfiling;
            ComparedResourceInfo typeInfo = this.typeInfo;
            if (typeInfo != null)
            {
                if (isNestedMemory)
                    isPrimaryColumnVisible = typeInfo.HasAssociatedSize;
                else
                    isPrimaryColumnVisible = typeInfo.Resource.IsMemoryResource;
            }

            primary.AddFieldByName(isNestedMemory ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            if (isPrimaryColumnVisible)
                primary.AddFieldByName(isNestedMemory ? "AssociatedLiveBytesCount" : "LiveBytesCount");
            if (isPrimaryColumnVisible)
            {
                secondary.AddFieldByName(isNestedMemory ? "AssociatedMaxSize" : "MaxSize");
                secondary.AddFieldByName(isNestedMemory ? "AssociatedMinSize" : "MinSize");
                secondary.NextHeaderRow();
            }
        }

        /// <summary>
        /// Rebuilds the summary header above the grid. timeDiff is the primary minus the comparison
        /// snapshot's accumulated runtime, and it is passed to both lines as the time span.
        /// IsSnapshotOnly chooses which field layout is used.
        /// </summary>
        private void UpdateUIControlState()
        {
            ComparedResourceInfo typeInfo = this.typeInfo;
            TimeSpan timeDiff = controller.PrimarySnapshot.AccumulatedRuntime - controller.ComparisonSnapshot.AccumulatedRuntime;

            UICurrInstanceCallStackInfo primary = new UICurrInstanceCallStackInfo(typeInfo, timeDiff, ShowRates, ShowAssociatedMemory);
            UICurrInstanceCallStackInfo secondary = new UICurrInstanceCallStackInfo(typeInfo, timeDiff, ShowRates, ShowAssociatedMemory);
            if (!IsSnapshotOnly)
                UpdatePrimaryColumnVisibility(primary, secondary);
            else
                UpdateSecondaryColumnVisibility(primary, secondary);

            // Both lines are filled first, then turned into text and header, so the info control
            // gets a consistent pair.
            this.infoControl.InfoText = primary.Create();
            this.infoControl.Info = secondary.Create();
            this.infoControl.Header = primary.CreateHeader();
            this.infoControl.InfoHeader = secondary.CreateHeader();
        }

        #endregion External Methods

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            // Source and option changes can alter which fields and rates apply, so the header is
            // rebuilt.
            UpdateUIControlState();
        }

        protected override void OnPageOptionsChanged(EventArgs e)
        {
            base.OnPageOptionsChanged(e);
            UpdateUIControlState();
        }

        protected override void OnPresentationModeChanged(EventArgs e)
        {
            base.OnPresentationModeChanged(e);
        }

        protected override void OnCurrentResourceChanged(EventArgs e)
        {
            base.OnCurrentResourceChanged(e);
            // A new resource requires a full reload of instances and call stacks.
            UpdateTypeDetails();
        }

        #region GroupBoxSizeAdjustments

        private void gbLayout_Resize(object sender, EventArgs e)
        {
        }

        #endregion GroupBoxSizeAdjustments

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region UICreationControl

        /// <summary>
        /// Designer layout: a summary info control on top, and a split container with the instance
        /// grid and truncation label on the left and the call stack controls on the right. It also
        /// wires the grid display and row style events, the New check editor and the
        /// creation-context combo click.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControl = new InfoControl();
            this.cbStackDepth = new System.Windows.Forms.CheckBox();
            this.lblSortBy = new System.Windows.Forms.Label();
            this.lblStackDepth = new System.Windows.Forms.Label();
            this.allocGroupBox = new System.Windows.Forms.GroupBox();
            this.callerContainer = new System.Windows.Forms.Panel();
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.pbLoadingAllocStacks = new DevExpress.XtraEditors.LabelControl();
            this.infoLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackListBox = new CallStackListBox();
            this.infoControlCallStackList = new InfoControl();
            this.gridControl = new InstanceGridControl();
            this.gridView = new InstanceGridView();
            this.gcIsNew = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckNewInstance = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcCreationContext = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riComboCreationContext = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollectionNotes = new DevExpress.Utils.ImageCollection(this.components);
            this.gcInstance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcWrappedBy = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcIdentifier = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.lblInfo = new DevExpress.XtraEditors.LabelControl();
            this.cbListMode = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbGroupBy = new DevExpress.XtraEditors.ComboBoxEdit();
            this.indicatorPager1 = new IndicatorPager();
            this.allocGroupBox.SuspendLayout();
            this.callerContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionNotes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbListMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbGroupBy.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.InfoHeader = "";
            this.infoControl.Header = "Total instances: 123 etc.";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl.IsTab = false;
            this.infoControl.ContentPadding = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.MaximumInfoWidth = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(946, 26);
            this.infoControl.TabIndex = 4;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.TrailingPadding = new System.Windows.Forms.Padding(3);
            // 
            // cbStackDepth
            // 
            this.cbStackDepth.Checked = true;
            this.cbStackDepth.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbStackDepth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbStackDepth.Location = new System.Drawing.Point(311, 1);
            this.cbStackDepth.Name = "cbStackDepth";
            this.cbStackDepth.Size = new System.Drawing.Size(182, 24);
            this.cbStackDepth.TabIndex = 2;
            this.cbStackDepth.Text = "Hide stacks with zero sort value";
            // 
            // lblSortBy
            // 
            this.lblSortBy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSortBy.Location = new System.Drawing.Point(3, 6);
            this.lblSortBy.Name = "lblSortBy";
            this.lblSortBy.Size = new System.Drawing.Size(86, 18);
            this.lblSortBy.TabIndex = 0;
            this.lblSortBy.Text = "Sort stacks by:";
            // 
            // lblStackDepth
            // 
            this.lblStackDepth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStackDepth.Location = new System.Drawing.Point(3, 37);
            this.lblStackDepth.Name = "lblStackDepth";
            this.lblStackDepth.Size = new System.Drawing.Size(100, 14);
            this.lblStackDepth.TabIndex = 3;
            this.lblStackDepth.Text = "Stack depth:";
            // 
            // allocGroupBox
            // 
            this.allocGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.allocGroupBox.Controls.Add(this.callerContainer);
            this.allocGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.allocGroupBox.Location = new System.Drawing.Point(6, 58);
            this.allocGroupBox.Name = "allocGroupBox";
            this.allocGroupBox.Padding = new System.Windows.Forms.Padding(6);
            this.allocGroupBox.Size = new System.Drawing.Size(479, 426);
            this.allocGroupBox.TabIndex = 5;
            this.allocGroupBox.TabStop = false;
            this.allocGroupBox.Text = "Call stack:";
            // 
            // callerContainer
            // 
            this.callerContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.callerContainer.Controls.Add(this.progressBarControl1);
            this.callerContainer.Controls.Add(this.pbLoadingAllocStacks);
            this.callerContainer.Controls.Add(this.infoLabel);
            this.callerContainer.Controls.Add(this.callStackListBox);
            this.callerContainer.Controls.Add(this.infoControlCallStackList);
            this.callerContainer.Location = new System.Drawing.Point(7, 27);
            this.callerContainer.Name = "callerContainer";
            this.callerContainer.Size = new System.Drawing.Size(463, 394);
            this.callerContainer.TabIndex = 10;
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBarControl1.Location = new System.Drawing.Point(185, 156);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(100, 18);
            this.progressBarControl1.TabIndex = 6;
            // 
            // pbLoadingAllocStacks
            // 
            this.pbLoadingAllocStacks.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pbLoadingAllocStacks.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.pbLoadingAllocStacks.Appearance.Options.UseBackColor = true;
            this.pbLoadingAllocStacks.Location = new System.Drawing.Point(159, 141);
            this.pbLoadingAllocStacks.Name = "pbLoadingAllocStacks";
            this.pbLoadingAllocStacks.Size = new System.Drawing.Size(142, 13);
            this.pbLoadingAllocStacks.TabIndex = 5;
            this.pbLoadingAllocStacks.Text = "Retrieving allocation stacks...";
            // 
            // infoLabel
            // 
            this.infoLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.infoLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.infoLabel.Appearance.Options.UseBackColor = true;
            this.infoLabel.Appearance.Options.UseTextOptions = true;
            this.infoLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.infoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.infoLabel.Location = new System.Drawing.Point(58, 169);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(354, 27);
            this.infoLabel.TabIndex = 2;
            this.infoLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.infoLabel.Visible = false;
            // 
            // callStackListBox
            // 
            this.callStackListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackListBox.ShowHeader = false;
            this.callStackListBox.HorizontalScrollbar = true;
            this.callStackListBox.Location = new System.Drawing.Point(0, 0);
            this.callStackListBox.Name = "callStackListBox";
            this.callStackListBox.ItemSource = null;
            this.callStackListBox.Size = new System.Drawing.Size(463, 372);
            this.callStackListBox.TabIndex = 0;
            // 
            // infoControlCallStackList
            // 
            this.infoControlCallStackList.BackColor = System.Drawing.SystemColors.Info;
            this.infoControlCallStackList.InfoHeader = "";
            this.infoControlCallStackList.Header = "infoControl1 in allocation stacks";
            this.infoControlCallStackList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoControlCallStackList.IsTab = false;
            this.infoControlCallStackList.ContentPadding = new System.Windows.Forms.Padding(1);
            this.infoControlCallStackList.Location = new System.Drawing.Point(0, 372);
            this.infoControlCallStackList.MaximumInfoWidth = int.MaxValue;
            this.infoControlCallStackList.Name = "infoControlCallStackList";
            this.infoControlCallStackList.Size = new System.Drawing.Size(463, 22);
            this.infoControlCallStackList.TabIndex = 1;
            this.infoControlCallStackList.Text = "infoControl1 in allocation stacks";
            this.infoControlCallStackList.TrailingPadding = new System.Windows.Forms.Padding(3);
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
            this.gridControl.AdoNetColumns = null;
            // 
            // gridView
            // 
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcIsNew,
            this.gcCreationContext,
            this.gcInstance,
            this.gcWrappedBy,
            this.gcIdentifier,
            this.gcSize});
            this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridView.GridControl = this.gridControl;
            this.gridView.Images = this.imageCollectionNotes;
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
            this.gridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.gridView_CustomColumnDisplayText);
            this.gridView.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridView_RowStyle);
            // 
            // gcIsNew
            // 
            this.gcIsNew.Caption = "New";
            this.gcIsNew.ColumnEdit = this.riCheckNewInstance;
            this.gcIsNew.FieldName = "IsNew";
            this.gcIsNew.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gcIsNew.ImageIndex = 6;
            this.gcIsNew.MinWidth = 26;
            this.gcIsNew.Name = "gcIsNew";
            this.gcIsNew.OptionsColumn.AllowMove = false;
            this.gcIsNew.OptionsColumn.AllowSize = false;
            this.gcIsNew.OptionsColumn.FixedWidth = true;
            this.gcIsNew.OptionsColumn.ShowCaption = false;
            this.gcIsNew.OptionsFilter.AllowFilter = false;
            this.gcIsNew.ToolTip = "New instance";
            this.gcIsNew.Visible = true;
            this.gcIsNew.VisibleIndex = 0;
            this.gcIsNew.Width = 26;
            // 
            // riCheckNewInstance
            // 
            this.riCheckNewInstance.AutoHeight = false;
            this.riCheckNewInstance.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckNewInstance.Name = "riCheckNewInstance";
            this.riCheckNewInstance.PictureChecked = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureChecked")));
            this.riCheckNewInstance.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureGrayed")));
            this.riCheckNewInstance.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("riCheckNewInstance.PictureUnchecked")));
            this.riCheckNewInstance.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.checkNew_EditValueChanging);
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
            this.riComboCreationContext.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Unmanaged interop", 2, 3),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Managed runtime", 3, 5),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Other unmanaged", 4, 1)});
            this.riComboCreationContext.Name = "riComboCreationContext";
            this.riComboCreationContext.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.riComboCreationContext.SmallImages = this.imageCollectionNotes;
            this.riComboCreationContext.Click += new System.EventHandler(this.riComboCreationContext_Click);
            // 
            // imageCollectionNotes
            // 
            this.imageCollectionNotes.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollectionNotes.ImageStream")));
            // 
            // gcInstance
            // 
            this.gcInstance.Caption = "Instance";
            this.gcInstance.DisplayFormat.FormatString = "'#'#,#";
            this.gcInstance.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcInstance.FieldName = "InstanceNo";
            this.gcInstance.Name = "gcInstance";
            this.gcInstance.OptionsFilter.AllowAutoFilter = false;
            this.gcInstance.OptionsFilter.AllowFilter = false;
            this.gcInstance.Visible = true;
            this.gcInstance.VisibleIndex = 2;
            this.gcInstance.Width = 81;
            // 
            // gcWrappedBy
            // 
            this.gcWrappedBy.AppearanceHeader.Options.UseTextOptions = true;
            this.gcWrappedBy.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcWrappedBy.Caption = "Wrapped by (count)";
            this.gcWrappedBy.FieldName = "WrappedByCount";
            this.gcWrappedBy.Name = "gcWrappedBy";
            this.gcWrappedBy.OptionsFilter.AllowAutoFilter = false;
            this.gcWrappedBy.OptionsFilter.AllowFilter = false;
            this.gcWrappedBy.Visible = true;
            this.gcWrappedBy.VisibleIndex = 3;
            this.gcWrappedBy.Width = 114;
            // 
            // gcIdentifier
            // 
            this.gcIdentifier.Caption = "Identifier";
            this.gcIdentifier.DisplayFormat.FormatString = "\"0x\"x";
            this.gcIdentifier.FieldName = "Identifier";
            this.gcIdentifier.GroupFormat.FormatString = "'0x'x";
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
            this.splitContainerControl1.Panel1.Controls.Add(this.gridControl);
            this.splitContainerControl1.Panel1.Controls.Add(this.lblInfo);
            this.splitContainerControl1.Panel1.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainerControl1.Panel1.ShowCaption = true;
            this.splitContainerControl1.Panel1.Text = "Resource instances";
            this.splitContainerControl1.Panel2.Controls.Add(this.cbListMode);
            this.splitContainerControl1.Panel2.Controls.Add(this.cbGroupBy);
            this.splitContainerControl1.Panel2.Controls.Add(this.indicatorPager1);
            this.splitContainerControl1.Panel2.Controls.Add(this.lblSortBy);
            this.splitContainerControl1.Panel2.Controls.Add(this.lblStackDepth);
            this.splitContainerControl1.Panel2.Controls.Add(this.allocGroupBox);
            this.splitContainerControl1.Panel2.Controls.Add(this.cbStackDepth);
            this.splitContainerControl1.Panel2.ShowCaption = true;
            this.splitContainerControl1.Panel2.Text = "Allocation stacks";
            this.splitContainerControl1.Size = new System.Drawing.Size(946, 487);
            this.splitContainerControl1.SplitterPosition = 454;
            this.splitContainerControl1.TabIndex = 11;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblInfo.Location = new System.Drawing.Point(3, 471);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(448, 13);
            this.lblInfo.TabIndex = 5;
            this.lblInfo.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // cbListMode
            // 
            this.cbListMode.Location = new System.Drawing.Point(106, 30);
            this.cbListMode.Name = "cbListMode";
            this.cbListMode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbListMode.Size = new System.Drawing.Size(202, 20);
            this.cbListMode.TabIndex = 13;
            // 
            // cbGroupBy
            // 
            this.cbGroupBy.Location = new System.Drawing.Point(106, 3);
            this.cbGroupBy.Name = "cbGroupBy";
            this.cbGroupBy.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbGroupBy.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cbGroupBy.Size = new System.Drawing.Size(202, 20);
            this.cbGroupBy.TabIndex = 12;
            // 
            // indicatorPager1
            // 
            this.indicatorPager1.Buttons.Append.Visible = false;
            this.indicatorPager1.Buttons.CancelEdit.Visible = false;
            this.indicatorPager1.Buttons.Edit.Visible = false;
            this.indicatorPager1.Buttons.EndEdit.Visible = false;
            this.indicatorPager1.Buttons.NextPage.Visible = false;
            this.indicatorPager1.Buttons.PrevPage.Visible = false;
            this.indicatorPager1.Buttons.Remove.Visible = false;
            this.indicatorPager1.Location = new System.Drawing.Point(106, 57);
            this.indicatorPager1.Name = "indicatorPager1";
            this.indicatorPager1.Size = new System.Drawing.Size(202, 20);
            this.indicatorPager1.TabIndex = 11;
            this.indicatorPager1.TabStop = true;
            this.indicatorPager1.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.indicatorPager1.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add(this.splitContainerControl1);
            this.Controls.Add(this.infoControl);
            this.Name = "ResourceDetailsControl";
            this.Size = new System.Drawing.Size(946, 513);
            this.allocGroupBox.ResumeLayout(false);
            this.callerContainer.ResumeLayout(false);
            this.callerContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionNotes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbListMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbGroupBy.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblSortBy;
        private System.Windows.Forms.Label lblStackDepth;
        private System.Windows.Forms.GroupBox allocGroupBox;
        private System.Windows.Forms.Panel callerContainer;
        private CallStackListBox callStackListBox;
        private InfoControl infoControl;
        private System.Windows.Forms.CheckBox cbStackDepth;
        private InfoControl infoControlCallStackList;
        /// <summary>
        /// Grid subclass that reports sort and filter changes back to this control through its
        /// owner field.
        /// </summary>
        private InstanceGridControl gridControl;
        /// <summary>
        /// Grid view whose data controller leaves rows in the order UpdateInstanceTable gives them.
        /// </summary>
        private InstanceGridView gridView;
        private GridColumn gcIsNew;
        private GridColumn gcInstance;
        private GridColumn gcSize;
        private GridColumn gcWrappedBy;
        private GridColumn gcIdentifier;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private GridColumn gcCreationContext;
        private RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private RepositoryItemCheckEdit riCheckNewInstance;
        /// <summary>
        /// Shows the creation context as an icon; clicking it cycles through the items.
        /// </summary>
        private RepositoryItemImageComboBox riComboCreationContext;
        private DevExpress.Utils.ImageCollection imageCollectionNotes;
        private DevExpress.XtraEditors.LabelControl infoLabel;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
        private DevExpress.XtraEditors.LabelControl pbLoadingAllocStacks;
        private DevExpress.XtraEditors.LabelControl lblInfo;
        private DevExpress.XtraEditors.ComboBoxEdit cbListMode;
        private DevExpress.XtraEditors.ComboBoxEdit cbGroupBy;
        private IndicatorPager indicatorPager1;

        #endregion UICreationControl

        private void allocGroupBox_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the command that opens a single instance. With one row selected, the navigation
        /// list is all visible instances and the selected one is shown. With several selected, the
        /// list is the selection and the shown instance is the right-clicked row if it is a real
        /// instance, otherwise the first selected one. Other commands are left unhandled.
        /// </summary>
        private void gridControl_Feedback(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == UICommands.CreateNetProfSingleInstanceLeakCommand)
            {
                e.Handled = true;

                ResourceInstanceId[] allSelectedInstanceIds = GetSelectedInstanceIds(gridControl.GetSelectedRecords());

                if (allSelectedInstanceIds.Length > 0)
                {
                    ResourceInstanceId instanceId;
                    ResourceInstanceId[] selectedIds;
                    if (allSelectedInstanceIds.Length == 1)
                    {
                        ResourceInstanceId[] instanceIds = GetSelectedInstanceIds(gridControl.GetVisibleRecords());

                        instanceId = allSelectedInstanceIds[0];
                        selectedIds = instanceIds;
                    }
                    else
                    {
                        selectedIds = allSelectedInstanceIds;

                        InstanceEntry sourceRow = gridControl.ContextRecord as InstanceEntry;

                        if (sourceRow != null && sourceRow.InstanceNo != ResourceInstanceId.Empty)
                        {
                            instanceId = sourceRow.InstanceNo;
                        }
                        else
                        {
                            instanceId = selectedIds[0];
                        }
                    }

                    InstanceNavigator.ShowInstance(instanceId, new InstanceListArgs(selectedIds), true, true);
                }
            }
        }

        /// <summary>
        /// Collects the ids of real instance rows, in order, skipping non-InstanceEntry records and
        /// placeholder rows with an Empty id. The first pass counts them so the array is allocated
        /// at its exact size.
        /// </summary>
        private static ResourceInstanceId[] GetSelectedInstanceIds(object[] records)
        {
            int lenght = 0;
            foreach (object rec in records)
            {
                InstanceEntry ie = rec as InstanceEntry;
                if (ie != null && ie.InstanceNo != ResourceInstanceId.Empty)
                {
                    lenght++;
                }
            }

            ResourceInstanceId[] instanceIds = new ResourceInstanceId[lenght];
            int index = 0;

            foreach (object rec in records)
            {
                InstanceEntry ie = rec as InstanceEntry;
                if (ie != null && ie.InstanceNo != ResourceInstanceId.Empty)
                {
                    instanceIds[index++] = ie.InstanceNo;
                }
            }

            return instanceIds;
        }

        /// <summary>
        /// Cycles the New editor through three states: null to true, true to false, false back to
        /// null. A null value means the New filter is not applied in UpdateResourceInstances.
        /// </summary>
        private void checkNew_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (e.OldValue == null)
            {
                e.NewValue = true;
            }
            else if ((bool)e.OldValue)
            {
                e.NewValue = false;
            }
            else
            {
                e.NewValue = null;
            }
        }

        /// <summary>
        /// A row with an Empty id shows the "other allocations" text in the Instance column and is
        /// blank elsewhere. Identifiers are shown as lowercase hex, e.g. 255 becomes "0xff".
        /// </summary>
        private void gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry entry = gridView.GetRow(e.RowHandle) as InstanceEntry;
            if (entry != null && entry.InstanceNo == ResourceInstanceId.Empty)
            {
                if (e.Column == this.gcInstance)
                {
                    e.DisplayText = StringResources.ResourceDetails_OtherAllocations;
                }
                else
                {
                    e.DisplayText = "";
                }
            }
            else if (e.Value != null && e.Column == this.gcIdentifier)
            {
                e.DisplayText = "0x" + ((ulong)e.Value).ToString("x", Formatting.Culture);
            }
        }

        /// <summary>
        /// Reselects the grid rows for the selected call stack at the current depth, or clears the
        /// selection when no entry is selected.
        /// </summary>
        private void cbSortBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComparedInstanceSetCallStack uniqueCallStack = listBox.SelectedEntry;
            if (uniqueCallStack != null)
            {
                int depth = listBox.CurrentDepthIndex;
                ShowCallStack(uniqueCallStack.CallStack, depth);
            }
            else
            {
                ShowCallStack(null, 0);
            }
        }

        private void gridView_RowStyle(object sender, RowStyleEventArgs e)
        {
            int rowHandle = e.RowHandle;
            // Selected rows keep the selection colour; negative handles are not data rows and are
            // skipped.
            if (rowHandle >= 0 && !gridView.IsRowSelected(rowHandle))
            {
                InstanceEntry entry = gridView.GetRow(rowHandle) as InstanceEntry;
                if (entry != null && entry.IsAssociatedMemory)
                {
                    e.Appearance.ForeColor = SystemColors.ControlDark;
                }
            }
        }

        /// <summary>
        /// Each click moves to the next item and wraps to the first. With three items, index 2 goes
        /// to 0, and no selection (-1) goes to 0.
        /// </summary>
        private void riComboCreationContext_Click(object sender, EventArgs e)
        {
            ImageComboBoxEdit combo = (ImageComboBoxEdit)sender;
            int newIndex = combo.SelectedIndex + 1;
            if (newIndex >= combo.Properties.Items.Count)
                newIndex = 0;

            combo.SelectedIndex = newIndex;
        }

        /// <summary>
        /// Re-selects the grid rows when the sort field changes, unless the change comes from a
        /// programmatic update.
        /// </summary>
        private void listBox_CurrentSortFieldIndexChanged(object sender, EventArgs e)
        {
            if (!updatingState.IsUpdating)
                UpdateUICurrInstanceSerialized(false);
        }

        /// <summary>
        /// While the list box is following the grid selection and some rows are selected, a list
        /// box selection change is overridden: the list is synced back to the grid and the event is
        /// marked handled.
        /// </summary>
        private void listBox_SelectedIndexChanged(object sender, UpdateEventArgs<ComparedInstanceSetCallStack> e)
        {
            ComparedInstanceSetCallStack uniqueCallStack;
            if (this.isCallStackUpdatePending && (TryGetSelectedSingluarEntry(out uniqueCallStack) != InstanceSelection.NoSelection))
            {
                UpdateUIInstanceCallStacksSerialized(false);
                e.SetHandled(true);
            }
        }

        /// <summary>
        /// A user selection change in the grid updates the call stack list; changes made during
        /// updates are ignored.
        /// </summary>
        private void View_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (this.updatingState.IsUpdating)
                return;

            UpdateUIInstanceCallStacksSerialized(false);
        }

        /// <summary>
        /// Immutable grid row for one instance, or a placeholder row built with only the IsNew
        /// flag. Property names must match the grid column FieldNames.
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

            internal InstanceEntry(bool isNew, CallContext creationContext, ResourceInstanceId instanceNo,
                int wrappedByCount, ulong identifier, long size, bool isAssociatedMemory)
            {
                this.isNew = isNew;
                this.creationContext = creationContext;
                this.instanceNo = instanceNo;
                this.wrappedByCount = wrappedByCount;
                this.identifier = identifier;
                this.size = size;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            internal InstanceEntry(bool isNew)
            {
                this.isNew = isNew;
            }

            public bool IsNew { get { return isNew; } }

            /// <summary>
            /// Exposed as an int so it matches the int values of the creation-context combo items
            /// and the int filter value read in GetFilterDescription.
            /// </summary>
            public int CreationContext
            {
                get
                {
                    return (int)creationContext;
                }
            }

            public ResourceInstanceId InstanceNo { get { return instanceNo; } }

            public int WrappedByCount { get { return wrappedByCount; } }

            public ulong Identifier { get { return identifier; } }

            public long Size { get { return size; } }

            public bool IsAssociatedMemory { get { return isAssociatedMemory; } }
        }

        /// <summary>
        /// Predicate for SelectView. Without matchFunction, it compares the instance's call stack
        /// to the target up to the given depth. With matchFunction, it tests whether the instance's
        /// stack contains the first frame. A null stack on either side never matches.
        /// </summary>
        private sealed class CallStackMatcher
        {
            private CallStack callStack;
            private int depth;
            private bool matchFunction;
            private CallStackFrame[] functions;

            internal CallStackMatcher(CallStack callStack, CallStackFrame[] functions, int depth, bool matchFunction)
            {
                this.callStack = callStack;
                this.depth = depth;
                this.matchFunction = matchFunction;
                this.functions = functions;
            }

            internal bool IsMatch(ResourceInstanceBase instance)
            {
                CallStack instanceCallStack = instance.CallStack;
                if (instanceCallStack != null && callStack != null)
                {
                    if (!matchFunction)
                        return instanceCallStack.Equals(callStack, depth);

                    if (functions.Length > 0)
                        return instanceCallStack.Contains(functions[0]);
                }
                return false;
            }
        }

        /// <summary>
        /// Matches instances whose id appears in the array; a null array matches nothing.
        /// </summary>
        private sealed class InstanceIdMatcher
        {
            private ResourceInstanceId[] instanceIds;

            internal InstanceIdMatcher(ResourceInstanceId[] instanceIds)
            {
                this.instanceIds = instanceIds;
            }

            internal bool IsMatch(ResourceInstanceBase instance)
            {
                if (instanceIds == null)
                    return false;

                ResourceInstanceId instanceId = instance.InstanceId;
                for (int i = 0; i < instanceIds.Length; i++)
                {
                    if (instanceIds[i] == instanceId)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Orders rows by the sort fields in priority order, negating a result for Descending
        /// fields. Rows with an Empty id always go last, whatever the direction. Example: Size
        /// descending, then InstanceNo ascending puts sizes 100, 100, 50 first by size, with the
        /// two 100s ordered by id.
        /// </summary>
        private sealed class InstanceEntryComparer : IComparer<InstanceEntry>
        {
            private ResourceInstanceFieldSortInfo[] sortedFields;

            internal InstanceEntryComparer(ResourceInstanceFieldSortInfo[] sortedFields)
            {
                this.sortedFields = sortedFields;
            }

            public int Compare(InstanceEntry x, InstanceEntry y)
            {
                ResourceInstanceId xId = x.InstanceNo;
                ResourceInstanceId yId = y.InstanceNo;
                if (xId == ResourceInstanceId.Empty)
                {
                    if (yId == ResourceInstanceId.Empty)
                        return 0;
                    return 1;
                }
                if (yId == ResourceInstanceId.Empty)
                    return -1;

                for (int i = 0; i < this.sortedFields.Length; i++)
                {
                    ResourceInstanceFieldSortInfo sortInfo = this.sortedFields[i];
                    int result;
                    switch (sortInfo.Field)
                    {
                        case ResourceInstanceField.IsNew:
                            result = x.IsNew.CompareTo(y.IsNew);
                            break;
                        case ResourceInstanceField.InstanceNo:
                            result = xId.CompareTo(yId);
                            break;
                        case ResourceInstanceField.Size:
                            result = x.Size.CompareTo(y.Size);
                            break;
                        case ResourceInstanceField.WrappedByCount:
                            result = x.WrappedByCount.CompareTo(y.WrappedByCount);
                            break;
                        case ResourceInstanceField.Identifier:
                            result = x.Identifier.CompareTo(y.Identifier);
                            break;
                        case ResourceInstanceField.CreationContext:
                            result = x.CreationContext.CompareTo(y.CreationContext);
                            break;
                        default:
                            throw new InvalidOperationException("Unexpected field identifier");
                    }

                    if (result != 0)
                    {
                        if (sortInfo.Direction == SortDirection.Descending)
                            return -result;
                        return result;
                    }
                }
                // Rows equal on every field compare as 0; List.Sort is not stable, so their final
                // order is not fixed.
                return 0;
            }
        }

        /// <summary>
        /// Header line that formats the allocated-count fields itself and passes every other field
        /// to CallStatsLine. When IsMemory is set, allocated counts are shown as per-second rates
        /// over Duration: with 400 instances over 20 seconds, the line shows 20.00. Otherwise they
        /// are plain counts or byte sizes. With no resource, every field shows "?".
        /// </summary>
        internal sealed class UICurrInstanceCallStackInfo : CallStatsLine
        {
            private ComparedResourceInfo typeInfo;

            public UICurrInstanceCallStackInfo(ComparedResourceInfo typeInfo, TimeSpan timeSpan, bool showRates, bool isNestedMemory)
                : base(typeInfo, timeSpan, showRates, isNestedMemory)
            {
                this.typeInfo = typeInfo;
            }

            protected override string GetPlainFieldText(string fieldName, CultureInfo culture)
            {
                if (typeInfo == null)
                    return "?";

                switch (fieldName)
                {
                    case "AllocatedInstancesCount":
                        if (IsMemory)
                            return Conversions.FormatRate(typeInfo.AllocatedInstancesCount / Duration.TotalSeconds, "N2", culture);
                        else
                            return Conversions.FormatCount(typeInfo.AllocatedInstancesCount, culture);
                    case "AllocatedBytesCount":
                        if (IsMemory)
                            return Conversions.FormatRate(typeInfo.AllocatedBytesCount / Duration.TotalSeconds, "N1", culture);
                        else
                            return Conversions.FormatBytes(typeInfo.AllocatedBytesCount, culture);
                    case "AssociatedAllocatedInstancesCount":
                        if (IsMemory)
                            return Conversions.FormatRate(typeInfo.AssociatedAllocatedInstancesCount / Duration.TotalSeconds, "N2", culture);
                        else
                            return Conversions.FormatCount(typeInfo.AssociatedAllocatedInstancesCount, culture);
                    case "AssociatedAllocatedBytesCount":
                        if (IsMemory)
                            return Conversions.FormatRate(typeInfo.AssociatedAllocatedBytesCount / Duration.TotalSeconds, "N1", culture);
                        else
                            return Conversions.FormatBytes(typeInfo.AssociatedAllocatedBytesCount, culture);
                }
                return base.GetPlainFieldText(fieldName, culture);
            }
        }

        /// <summary>
        /// Grid control that describes the active filters in words and sets default sort
        /// directions. After any sort or filter change it reruns the filter and rebuilds the rows.
        /// </summary>
        private sealed class InstanceGridControl : RecordGridControl
        {
            internal ResourceDetailsControl owner;

            /// <summary>
            /// Combines the New filter with the creation-context filter into one sentence. For
            /// example, New = true with the managed runtime context gives "Only show new managed
            /// runtime instances". With no usable filter it returns null.
            /// </summary>
            public override string GetFilterDescription(ViewFilter filter)
            {
                bool hasNewFilter = false;
                bool showNew = false;

                ViewColumnFilterInfo filterInfo = filter[owner.gcIsNew];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    hasNewFilter = true;
                    showNew = (bool)filterInfo.Filter.Value;
                }

                filterInfo = filter[owner.gcCreationContext];
                if (filterInfo != null && filterInfo.Filter.Value is int)
                {
                    CallContext creationContext = (CallContext)(int)filterInfo.Filter.Value;
                    switch (creationContext)
                    {
                        case CallContext.ManagedRuntime:
                            if (hasNewFilter)
                            {
                                if (showNew)
                                    return "Only show new managed runtime instances";
                                return "Only show old managed runtime instances";
                            }
                            return "Only show managed runtime instances";
                        case CallContext.UnmanagedInterop:
                            if (hasNewFilter)
                            {
                                if (showNew)
                                    return "Only show new unmanaged interop instances";
                                return "Only show old unmanaged interop instances";
                            }
                            return "Only show unmanaged interop instances";
                        case CallContext.OtherUnmanaged:
                            if (hasNewFilter)
                            {
                                if (showNew)
                                    return "Only show new instances with other unmanaged creation context";
                                return "Only show old instances with other unmanaged creation context";
                            }
                            return "Only show instances with other unmanaged creation context";
                    }
                }

                if (hasNewFilter)
                {
                    if (showNew)
                        return "Only show new instances";
                    return "Only show old instances";
                }
                return null;
            }

            /// <summary>
            /// New, wrapped-by count and size sort descending on the first click; the other fields
            /// sort ascending.
            /// </summary>
            protected override ColumnSortOrder GetDefaultSortOrder(string fieldName)
            {
                if (fieldName == "IsNew" || fieldName == "WrappedByCount" || fieldName == "Size")
                    return ColumnSortOrder.Descending;

                return ColumnSortOrder.Ascending;
            }

            public override string GetFieldCaption(string fieldName)
            {
                switch (fieldName)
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
                return base.GetFieldCaption(fieldName);
            }

            public override string GetFieldToolTip(string fieldName)
            {
                return GetFieldCaption(fieldName);
            }

            protected override void OnSortOrFilterChanged(EventArgs e)
            {
                base.OnSortOrFilterChanged(e);
                // Filtering must come before the rebuild, because UpdateInstanceTable reads
                // filteredInstances; selection is restored across the change.
                owner.UpdateResourceInstances();
                owner.UpdateInstanceTable(true);
            }
        }

        /// <summary>
        /// Grid view with a no-op row sort. The sort columns still drive GetInstanceSortOrder,
        /// while the row order comes from InstanceEntryComparer and the controller filter.
        /// </summary>
        private sealed class InstanceGridView : RecordView
        {
            protected override BaseGridController CreateDataController()
            {
                return new UnsortedDataController();
            }

            private sealed class UnsortedDataController : GridDataController
            {
                protected override void DoSortRows()
                {
                }
            }
        }

        /// <summary>
        /// Saved state for GetViewState and SetViewState; it is empty when no resource was
        /// selected.
        /// </summary>
        private sealed class ViewState : ResourceInspectorView
        {
            internal ComparedResourceInfo typeInfo;
            internal ResourceListMode listMode;
            internal string selectedSortField;
            internal bool hideZeroSortStacks;
            internal int depthIndex;
            internal int selectedIndex;

            public override bool IsEmpty
            {
                get
                {
                    return this.typeInfo == null;
                }
            }
        }

        /// <summary>
        /// Result of TryGetSelectedSingluarEntry, which decides the overlay message and whether the
        /// list box keeps following the grid selection.
        /// </summary>
        private enum InstanceSelection
        {
            SingleCallStack = 0,
            NoSelection = 1,
            NoCallStack = 2,
            VariousCallStacks = 3,
        }
    }

#pragma warning restore 1591
}
