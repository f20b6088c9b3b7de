/*
 * Shows one compared resource as a detail panel: summary fields at the top, a grid of its
 * instances on the left, and a browser of their allocation call stacks on the right.
 * ShowResourceDetails wires the stack browser, the grid and the presenter events.
 * UpdateInstanceDetails then recomputes the summary, fetches the resource's instance ids, caps
 * them at MaxVisibleInstances, and rebuilds the grid rows in the control's own sort order.
 * Selection is kept in step both ways: choosing a stack selects the matching rows, and selecting
 * rows selects their shared stack. The shared updatingState guard stops each side's change
 * handlers from reacting to changes the other side is making.
 */
namespace ProfilerUi
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using DevExpress.Data;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.UI;

    /// <summary>
    /// Most methods use presenter and callStackBrowser, which ShowResourceDetails assigns, so it
    /// must run before any update or selection method is called.
    /// </summary>
    public class ResourceDetailsControl : DetailPanelBase
    {
        /// <summary>
        /// Upper bound on grid rows. When a resource has more ids than this, UpdateVisibleInstances
        /// asks the snapshot manager for only the top 2000 in the current sort order. For example,
        /// 5000 ids give 2000 real rows plus one placeholder row, and the truncation label reports
        /// the cut.
        /// </summary>
        private const int MaxVisibleInstances = 2000;

        /// <summary>
        /// Written to only when UpdateInstanceDetails catches an OutOfMemoryException for a
        /// selected resource.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl");

        private System.Windows.Forms.Label sortFieldLabel;
        private System.Windows.Forms.Label stackDepthLabel;
        private System.Windows.Forms.GroupBox stackGroupBox;
        private System.Windows.Forms.Panel panel1;
        private AllocationCallStackList m_ControlListBoxCallStack;
        private InfoControl infoControlResults;
        private System.Windows.Forms.CheckBox hideZeroCheckBox;
        private InfoControl infoControlCallStack;
        private System.ComponentModel.IContainer components;
        private InstanceGrid grid;
        private InstanceGridView m_gridView;
        private DevExpress.XtraGrid.Columns.GridColumn NewColumn;
        private DevExpress.XtraGrid.Columns.GridColumn InstanceColumn;
        private DevExpress.XtraGrid.Columns.GridColumn SizeColumn;
        private DevExpress.XtraGrid.Columns.GridColumn WrappedByColumn;
        private DevExpress.XtraGrid.Columns.GridColumn IdentifierColumn;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private DevExpress.XtraGrid.Columns.GridColumn colCreationContext;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit riCheckNewInstance;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
        private DevExpress.Utils.ImageCollection imageCollection1;
        /// <summary>
        /// Resource whose instances are shown. Null means nothing is selected: the grid is emptied
        /// and the summary formatter prints "?" for its fields.
        /// </summary>
        private ComparedResourceInfo instanceTypeInfo;
        /// <summary>
        /// Reason text given to SetResource, such as the message passed when retrieving details
        /// failed.
        /// </summary>
        private string resourceMessage;
        /// <summary>
        /// Extra note appended under the truncation message by InvalidateCallStackInformation.
        /// SetResource resets it to null.
        /// </summary>
        private string stackDescription;
        /// <summary>
        /// All instance ids of the current resource. It starts as an empty array and becomes null
        /// when UpdateInstanceDetails runs with no resource.
        /// </summary>
        private ResourceInstanceId[] resourceInstanceIds;
        /// <summary>
        /// Ids actually turned into rows. This is the same array as resourceInstanceIds when there
        /// are at most MaxVisibleInstances, otherwise the filtered top subset.
        /// </summary>
        private ResourceInstanceId[] visibleInstanceIds;
        /// <summary>
        /// Tells how visibleInstanceIds was obtained. Any value other than Full adds a placeholder
        /// row and makes the truncation label visible.
        /// </summary>
        private RetrievedInstances retrievedInstances;
        /// <summary>
        /// Total count reported by the snapshot manager's filter, shown as the "of N" figure in the
        /// truncation message.
        /// </summary>
        private int totalVisibleInstances;
        private NavigatorControl callStackNavigator;
        /// <summary>
        /// Width of the creation-context icon column as laid out at construction. ScaleCore
        /// restores it so DPI scaling does not stretch this fixed-width column.
        /// </summary>
        private int modelWidth;
        /// <summary>
        /// Re-entrancy guard shared by every selection path. Handlers test IsUpdating so that
        /// selection changes made by code are not treated as user actions.
        /// </summary>
        private UpdatingState updatingState;
        private DevExpress.XtraEditors.LabelControl callStackHiddenLabel;
        private DevExpress.XtraEditors.ProgressBarControl m_ProgressBar;
        private DevExpress.XtraEditors.LabelControl m_ProgressLabel;
        private DevExpress.XtraEditors.LabelControl truncationMessageLabel;
        private DevExpress.XtraEditors.ComboBoxEdit stackDepthEdit;
        private DevExpress.XtraEditors.ComboBoxEdit sortFieldEdit;
        /// <summary>
        /// True when the stack browser's selection was derived from the selected grid rows rather
        /// than chosen by the user. While it is set, rebuilding rows or stack entries re-derives
        /// the stack from the rows instead of re-selecting rows from the stack.
        /// </summary>
        private bool callStackFromInstances;

        public ResourceDetailsControl()
        {
            // Empty rather than null, so the array is valid before any resource is shown.
            this.resourceInstanceIds = new ResourceInstanceId[0];

            // Binding list that feeds the grid. UpdateInstances replaces its whole contents with
            // SetList rather than editing individual rows.
            instanceList = new ReadOnlyBindingList(typeof(InstanceEntry));
            this.updatingState = new UpdatingState();

            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();

            // Gives the grid a back-reference so InstanceGrid.OnDataChanged can call
            // UpdateVisibleInstances and UpdateInstances on this control.
            this.grid.owner = this;
            grid.DataSource = this.instanceList;
            // Captured after InitializeComponent so it holds the designed width of the column, not
            // a default.
            modelWidth = colCreationContext.Width;
        }

        protected override void ScaleCore(float dx, float dy)
        {
            base.ScaleCore(dx, dy);

            // Undoes the base scaling for this one column. Without it the icon column would grow
            // with the scale factor even though it is fixed-width and cannot be resized by the
            // user.
            this.colCreationContext.Width = modelWidth;
        }

        /// <summary>
        /// Initializes the control for the specified resource selection.
        /// </summary>
        /// <param name="presenter">The resource selection.</param>
        internal void ShowResourceDetails(ResourceComparisonSelection presenter)
        {
            // Runs before the fields below are assigned, using the selection's unit type.
            this.InitializeBase(presenter.UnitType);

            this.presenter = presenter;

            // The browser takes the stack list, its navigator, the sort and depth editors, the
            // hide-zero checkbox and the stack info box as one presenter, plus a progress
            // presenter for the progress bar and label shown while stacks load.
            this.callStackBrowser = new ResourceCallStackBrowser(this.Host,
                new ResourceBrowserPresenter(this.m_ControlListBoxCallStack, this.callStackNavigator, this.sortFieldEdit, this.stackDepthEdit, this.hideZeroCheckBox, this.infoControlCallStack),
                new ProgressPresenter(this.m_ProgressBar, this.m_ProgressLabel));
            // Stack selection drives row selection, and entry refreshes may re-derive the stack
            // from the rows (see OnCallStackSelected and OnCallEntriesUpdated).
            callStackBrowser.EntrySelected += new EventHandler(this.OnCallStackSelected);
            callStackBrowser.EntriesUpdated += new EventHandler<EntriesUpdatedEventArgs<ComparedInstanceSetCallStack>>(OnCallEntriesUpdated);
            // The grid routes ShowDetailsCommand back through ProcessUICommand, which
            // OnProcessUICommand handles.
            this.grid.InitializeGrid(this.m_gridView, this.Options, ProfilerCommands.ShowDetailsCommand, ReportFormat.Xml);
            this.grid.ProcessUICommand += new ProcessUICommandEventHandler(OnProcessUICommand);
            this.m_gridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(OnGridSelectionChanged);
            // First fill, using whatever instanceTypeInfo holds at this point.
            UpdateInstanceDetails();

            // Later comparison changes re-read presenter.SelectedResource through OnScopeChanged.
            presenter.ComparisonChanged += new EventHandler(OnScopeChanged);
        }

        void OnScopeChanged(object sender, EventArgs e)
        {
            // A comparison change carries no reason message, so any earlier message is cleared.
            SetResource(this.presenter.SelectedResource, null);
        }

        /// <summary>
        /// Single entry point for switching resources. Clearing stackDescription removes a stale
        /// note from the truncation label. The error handlers in UpdateInstanceDetails call this
        /// with null, which re-runs the update with an empty view.
        /// </summary>
        private void SetResource(ComparedResourceInfo resourceInfo, string reasonMessage)
        {
            instanceTypeInfo = resourceInfo;
            this.resourceMessage = reasonMessage;
            this.stackDescription = null;

            this.UpdateInstanceDetails();
        }

        /// <summary>
        /// Rebuilds the grid rows from visibleInstanceIds, so UpdateVisibleInstances must run
        /// first. forceToggle is true only when called from InstanceGrid.OnDataChanged; in that
        /// case the ids of the rows the grid currently returns are captured and re-selected after
        /// the rebuild.
        /// </summary>
        private void UpdateInstances(bool forceToggle)
        {
            // Refreshes the truncation label from retrievedInstances and totalVisibleInstances,
            // which UpdateVisibleInstances has just set.
            this.InvalidateCallStackInformation();

            ResourceInstanceId[] instanceIds = null;

            if (forceToggle)
            {
                // Remember the currently filtered instances, so that they can be selected again after the update.
                object[] values = grid.GetValues();
                // Each value is cast to InstanceEntry. The placeholder row yields its empty id,
                // which no real instance matches when the ids are re-selected.
                instanceIds = Array.ConvertAll<object, ResourceInstanceId>(values, ConvertInstanceEntryToInstanceId);
            }

            List<InstanceEntry> filteredInstances;
            ComparedResourceInfo resourceInfo = this.instanceTypeInfo;
            bool isAssociatedMemoryTable = false;
            if (resourceInfo != null)
            {
                // Assumed non-null here because UpdateInstanceDetails filled resourceInstanceIds
                // from the snapshot manager whenever a resource is set.
                ResourceInstanceId[] selectedIds = this.visibleInstanceIds;

                // One spare slot for the placeholder row that may be appended below.
                filteredInstances = new List<InstanceEntry>(selectedIds.Length + 1);

                for (int i = 0; i < selectedIds.Length; i++)
                {
                    ResourceInstanceBase resourceInstance = comparedSnapshotManager.GetResourceInstance(selectedIds[i]);
                    bool instanceNew = resourceInstance.IsNew;
                    CallStack callStack = resourceInstance.CallStack;

                    bool associatedMemory = false;
                    MemoryResourceInstance memInst = resourceInstance as MemoryResourceInstance;
                    if (memInst != null)
                    {
                        // Rows are marked as associated memory when the instance is nested memory,
                        // or when the associated-memory option is on and the instance has an outer
                        // instance. gridView_RowStyle greys these rows out.
                        associatedMemory = memInst.IsNestedMemory ||
                            (this.Options.UseAssociatedMemory() && memInst.OuterInstanceId != null);
                    }

                    // An instance without a call stack gets the default CallContext for its
                    // creation-context icon.
                    filteredInstances.Add(new InstanceEntry(instanceNew, callStack != null ? callStack.CallContext : default(CallContext),
                        resourceInstance.InstanceId, resourceInstance.WrapperInstances.Count,
                        resourceInstance.UnmanagedInstanceId, resourceInstance.Size, associatedMemory));
                }

                // Decides whether the Size column is shown: always for memory resources, otherwise
                // only when associated sizes are in use and the resource has them.
                isAssociatedMemoryTable = resourceInfo.Resource.IsMemoryResource
                    || (this.Options.UseAssociatedMemory() && resourceInfo.HasAssociatedSize);
            }
            else
            {
                filteredInstances = new List<InstanceEntry>();
            }

            // When the list is truncated, one placeholder row without an instance id is added. Its
            // IsNew flag mirrors whether the subset was retrieved as random or as new instances.
            // The comparer keeps it last, and OnCustomColumnDisplayText renders it as the
            // not-retrieved notice.
            if (this.retrievedInstances == RetrievedInstances.Random)
                filteredInstances.Add(new InstanceEntry(false));
            else if (this.retrievedInstances == RetrievedInstances.New)
                filteredInstances.Add(new InstanceEntry(true));

            // Guard held for the whole rebuild, so the SelectionChanged events raised by
            // ClearSelection and by re-selection do not reach UpdateOverviewCallStack.
            using (UpdateHandle updating = this.updatingState.BeginUpdate())
            {
                // BeginUpdate and BeginDataUpdate batch repainting and the data reload until the
                // matching End calls below.
                this.m_gridView.BeginUpdate();
                this.m_gridView.ClearSelection();
                this.m_gridView.BeginDataUpdate();

                // The rows are sorted here because InstanceGridView's data controller does not
                // sort. The sort keys are read from the grid's current SortInfo.
                filteredInstances.Sort(new InstanceRowComparer(this.GetFieldSortInfo()));

                this.instanceList.SetList(filteredInstances);

                this.m_gridView.EndDataUpdate();

                // Re-selection happens after EndDataUpdate, so row handles refer to the new list.
                if (instanceIds != null)
                {
                    SelectByInstanceIds(instanceIds);
                }

                this.SizeColumn.Visible = isAssociatedMemoryTable;
                this.m_gridView.EndUpdate();
            }

            // Once the guard is released, a stack that was derived from rows is derived again from
            // whatever is now selected.
            if (this.callStackFromInstances)
                UpdateOverviewCallStack(false);
        }

        /// <summary>
        /// The label is shown only when HiddenStackNotice holds non-empty text.
        /// </summary>
        private void UpdateObjectStackInformationText()
        {
            bool showMessage = !(string.IsNullOrEmpty(this.HiddenStackNotice));
            this.callStackHiddenLabel.Visible = showMessage;
        }

        /// <summary>
        /// Shows the label under the grid when a resource is selected and the list is truncated or
        /// a stack note exists, otherwise hides it. For example, with Random retrieval and 5000
        /// total instances the text reads "Only the top 2,000 of 5,000 instances are included." If
        /// there is also a note, it follows on a new line.
        /// </summary>
        private void InvalidateCallStackInformation()
        {
            if (this.retrievedInstances != RetrievedInstances.Full
                || this.stackDescription != null)
            {
                if (this.instanceTypeInfo != null)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    if (this.retrievedInstances != RetrievedInstances.Full)
                    {
                        sb.AppendFormat(CultureHelper.FormatCulture, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
                            MaxVisibleInstances, this.totalVisibleInstances);
                    }
                    if (this.stackDescription != null)
                    {
                        if (sb.Length > 0)
                            sb.Append(Environment.NewLine);

                        sb.Append(this.stackDescription);
                    }

                    this.truncationMessageLabel.Text = sb.ToString();
                    this.truncationMessageLabel.Visible = true;
                    return;
                }
            }

            this.truncationMessageLabel.Visible = false;
        }

        /// <summary>
        /// Text of the notice shown over the stack list. Setting it also updates the label's
        /// visibility, so null or empty hides the label.
        /// </summary>
        public string HiddenStackNotice
        {
            get
            {
                return this.callStackHiddenLabel.Text;
            }
            set
            {
                this.callStackHiddenLabel.Text = value;
                this.UpdateObjectStackInformationText();
            }
        }

        /// <summary>
        /// Stack-to-rows direction. It acts when forced, or when the sync option is on and no other
        /// update is running. Even when forced, rows are selected only if the sync option is on,
        /// but the hidden-stack notice is always cleared.
        /// </summary>
        private void UpdateInstanceSelection(bool forceUpdate)
        {
            if (forceUpdate || (this.Options.SyncSelection() && !this.updatingState.IsUpdating))
            {
                using (UpdateHandle updating = this.updatingState.BeginUpdate())
                {
                    ComparedInstanceSetCallStack selectedEntry = this.callStackBrowser.SelectedEntry;
                    if (this.Options.SyncSelection())
                    {
                        if (selectedEntry != null)
                        {
                            // Rows whose stacks match the chosen entry down to the browser's
                            // current depth are selected.
                            int resultDepth = this.callStackBrowser.Depth;
                            SelectByCallStack(selectedEntry.CallStack, resultDepth);
                        }
                        else
                        {
                            // A null stack matches no instance in CallStackFilter, so this clears
                            // the row selection.
                            SelectByCallStack(null, 0);
                        }
                    }

                    this.HiddenStackNotice = null;
                }

                // After a stack-driven selection, the browser's stack no longer comes from the
                // rows.
                this.callStackFromInstances = false;
            }
        }

        /// <summary>
        /// Rows-to-stack direction, with the same forced-or-synced gating as the stack-to-rows
        /// method. The flag is set before the switch and reset only when nothing is selected.
        /// </summary>
        private void UpdateOverviewCallStack(bool forceUpdate)
        {
            if (forceUpdate || (this.Options.SyncSelection() && !this.updatingState.IsUpdating))
            {
                using (UpdateHandle updating = this.updatingState.BeginUpdate())
                {
                    ComparedInstanceSetCallStack entryToSelect;
                    SelectionState selectionState = UpdateInstanceSelection(out entryToSelect);
                    this.callStackFromInstances = true;
                    switch (selectionState)
                    {
                        case SelectionState.SingleCallStack:
                            // Every selected row shares one stack (or has none), but the browser
                            // has no entry for it, so the list shows the hidden-stack notice
                            // instead.
                            this.HiddenStackNotice = ButtonImages.HiddenCallStackNotice;
                            break;
                        case SelectionState.MixedCallStacks:
                            this.HiddenStackNotice = ButtonImages.MixedCallStacksNotice;
                            break;
                        case SelectionState.NoSelection:
                            this.HiddenStackNotice = null;
                            this.callStackFromInstances = false;
                            break;
                        case SelectionState.StackFound:
                            this.HiddenStackNotice = null;
                            break;
                    }

                    // entryToSelect is non-null only in the StackFound case; in every other case
                    // this clears the browser's selection. Any EntrySelected event raised here is
                    // ignored by OnCallStackSelected because the guard is active.
                    this.callStackBrowser.SelectedEntry = entryToSelect;
                }
            }
        }

        /// <summary>
        /// Classifies the selected rows. Stacks are compared by reference, not by value. Instances
        /// that cannot be found, such as the placeholder row, are skipped. An instance with a null
        /// stack does not set currentCallStack, so the next stack found replaces it.
        /// </summary>
        private SelectionState UpdateInstanceSelection(out ComparedInstanceSetCallStack itemToSelect)
        {
            itemToSelect = null;
            SelectionState instanceReason = SelectionState.NoSelection;
            object[] selectedInstances = this.grid.GetSelectedValues();
            if (selectedInstances.Length > 0)
            {
                CallStack currentCallStack = null;
                instanceReason = SelectionState.SingleCallStack;
                foreach (InstanceEntry instanceEntry in selectedInstances)
                {
                    ResourceInstanceBase resourceInstance = this.comparedSnapshotManager.GetResourceInstance(instanceEntry.InstanceNo);
                    if (resourceInstance != null)
                    {
                        // Trace: rows A and B both hold stack S, so the result becomes StackFound
                        // if the browser lists S. If B holds T instead, the result is
                        // MixedCallStacks and the loop stops.
                        if (currentCallStack == null)
                        {
                            currentCallStack = resourceInstance.CallStack;
                        }
                        else if ((object)currentCallStack != (object)resourceInstance.CallStack)
                        {
                            instanceReason = SelectionState.MixedCallStacks;
                            currentCallStack = null;
                            break;
                        }
                    }
                }

                // If all selected instances lack a stack, nothing is looked up and the result
                // stays SingleCallStack.
                if (currentCallStack != null)
                {
                    itemToSelect = this.callStackBrowser.FindCallStack(currentCallStack);
                    if (itemToSelect != null)
                        instanceReason = SelectionState.StackFound;
                }
            }

            return instanceReason;
        }

        /// <summary>
        /// Selects every row whose instance satisfies the predicate and scrolls to the topmost one.
        /// BeginSelection and EndSelection, called in finally, batch the selection-change
        /// notifications. When UnitType is null, the method only clears the selection.
        /// </summary>
        internal void SelectInstances(Predicate<ResourceInstanceBase> predicate)
        {
            this.m_gridView.BeginSelection();
            try
            {
                this.m_gridView.ClearSelection();
                if (this.UnitType != null)
                {
                    int minHandle = int.MaxValue;
                    for (int i = 0; i < this.instanceList.Count; i++)
                    {
                        InstanceEntry instanceEntry = (InstanceEntry)this.instanceList[i];
                        ResourceInstanceBase resourceInstance = this.comparedSnapshotManager.GetResourceInstance(instanceEntry.InstanceNo);

                        if (resourceInstance == null
                            || !predicate(resourceInstance))
                        {
                            continue;
                        }

                        // i indexes the bound list; GetRowHandle maps that index to the grid's row
                        // handle.
                        int handle = this.m_gridView.GetRowHandle(i);

                        this.m_gridView.SelectRow(handle);

                        // Rows hidden by the grid's filter have no valid visible index, so they
                        // are selected but do not affect scrolling.
                        int rowIndex = this.m_gridView.GetVisibleIndex(handle);
                        if (rowIndex >= 0 && rowIndex != int.MinValue)
                            minHandle = Math.Min(minHandle, rowIndex);
                    }

                    if (minHandle != int.MaxValue)
                    {
                        // Example: matches at visible indices 40 and 12 make row 12 the top row.
                        this.m_gridView.TopRowIndex = minHandle;
                    }
                }
            }
            finally
            {
                this.m_gridView.EndSelection();
            }
        }

        internal void SelectByCallStack(CallStack callStack, int matchDepth)
        {
            // Frames are resolved only for a non-null stack. CallStackFilter uses them only in its
            // nested-unmanaged mode, which this call does not enable.
            CallStackFrame[] frames = callStack != null ? this.UnitType.GetCallStackFunctions(callStack) : null;

            SelectInstances(new CallStackFilter(callStack, frames, matchDepth, false).Matches);
        }

        internal void SelectByInstanceIds(ResourceInstanceId[] instanceIds)
        {
            // Each row is checked against the whole id array, a linear search per row.
            SelectInstances(new InstanceIdFilter(instanceIds).Contains);
        }

        /// <summary>
        /// Fills the comparison summary. The left builder becomes the content and the right builder
        /// the header (see CalculateResourceInfo). The associated-memory option switches every
        /// field to its "Associated" variant. Size fields appear only for memory resources, or for
        /// resources with associated sizes when that option is on; with no resource selected, all
        /// fields are shown.
        /// </summary>
        private void AddComparisonFields(InfoBuilder leftFields, InfoBuilder rightFields)
        {
            bool showSizes = true;
            bool associated = this.Options.UseAssociatedMemory();
            ComparedResourceInfo resourceInfo = this.instanceTypeInfo;
            if (resourceInfo != null)
            {
                if (associated)
                    showSizes = resourceInfo.HasAssociatedSize;
                else
                    showSizes = resourceInfo.Resource.IsMemoryResource;
            }

            leftFields.AddField(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            leftFields.AddField(associated ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount");
            if (showSizes)
            {
                leftFields.AddField(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
                leftFields.AddField(associated ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount");
            }
            leftFields.AddField(associated ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount");
            if (showSizes)
            {
                leftFields.AddField(associated ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount");
            }

            rightFields.AddField(associated ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount");
            rightFields.AddField(associated ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount");
            rightFields.AddSeparator();
            if (showSizes)
            {
                rightFields.AddField(associated ? "AssociatedMaxSize" : "MaxSize");
                rightFields.AddField(associated ? "AssociatedMinSize" : "MinSize");
                rightFields.AddSeparator();
            }
        }

        /// <summary>
        /// Single-snapshot variant of AddComparisonFields with the same size rule. It lists only
        /// live counts, live bytes and min/max sizes, because deltas, new/removed counts and
        /// allocation totals need two snapshots.
        /// </summary>
        private void AddSnapshotFields(InfoBuilder leftFields, InfoBuilder rightFields)
        {
            bool showSizes = true;
            bool associated = this.Options.UseAssociatedMemory();
            ComparedResourceInfo resourceInfo = this.instanceTypeInfo;
            if (resourceInfo != null)
            {
                if (associated)
                    showSizes = resourceInfo.HasAssociatedSize;
                else
                    showSizes = resourceInfo.Resource.IsMemoryResource;
            }

            leftFields.AddField(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            if (showSizes)
            {
                leftFields.AddField(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
            }

            if (showSizes)
            {
                rightFields.AddField(associated ? "AssociatedMaxSize" : "MaxSize");
                rightFields.AddField(associated ? "AssociatedMinSize" : "MinSize");
                rightFields.AddSeparator();
            }
        }

        /// <summary>
        /// Computes the runtime between the two snapshots, which the formatters use for rates.
        /// Example: primary at 120 s and comparison at 90 s gives 30 s, so 600 allocations show as
        /// 20.00 per second. The left formatter's text goes to the summary content and the right
        /// formatter's text to its header.
        /// </summary>
        private void CalculateResourceInfo()
        {
            ComparedResourceInfo resourceInfo = this.instanceTypeInfo;
            TimeSpan duration = this.comparedSnapshotManager.PrimarySnapshot.AccumulatedRuntime - this.comparedSnapshotManager.ComparisonSnapshot.AccumulatedRuntime;
            ComparedFieldFormatter leftFields = new ComparedFieldFormatter(resourceInfo, duration, this.ShowRates, this.UseCompactFormat);
            ComparedFieldFormatter rightFields = new ComparedFieldFormatter(resourceInfo, duration, this.ShowRates, this.UseCompactFormat);
            if (!this.IsSingleSnapshot)
                AddComparisonFields(leftFields, rightFields);
            else
                AddSnapshotFields(leftFields, rightFields);

            this.infoControlResults.ContentText = leftFields.GetText();
            this.infoControlResults.HeaderText = rightFields.GetText();
            this.infoControlResults.PlainContent = leftFields.GetPlainText();
            this.infoControlResults.PlainHeader = rightFields.GetPlainText();
        }

        private void UpdateInstanceDetails()
        {
            ComparedResourceInfo resourceInfo = this.instanceTypeInfo;
            try
            {
                // Reset first, since a new resource means the browser's stack is no longer tied to
                // the row selection.
                this.callStackFromInstances = false;

                // The summary is recomputed outside the guard.
                CalculateResourceInfo();

                using (UpdateHandle updating = this.updatingState.BeginUpdate())
                {
                    if (resourceInfo != null)
                    {
                        // Loads the full id set and points the stack browser at the same resource,
                        // so both panes describe one resource.
                        this.resourceInstanceIds = comparedSnapshotManager.GetResourceInstances(resourceInfo.Resource);
                        this.callStackBrowser.Resource = resourceInfo;
                    }
                    else
                    {
                        this.resourceInstanceIds = null;
                        this.callStackBrowser.Resource = null;
                    }

                    // The New column is shown only when the snapshot manager has new/removed data.
                    this.NewColumn.Visible = this.comparedSnapshotManager.HasNewAndRemovedData;

                    // Order matters here: the visible subset must be computed before
                    // UpdateInstances builds rows from it.
                    UpdateVisibleInstances();
                    this.UpdateInstances(false);
                }

                // Runs after the guard is released, because UpdateInstanceSelection(false) does
                // nothing while IsUpdating is true.
                if (this.Options.SyncSelection())
                    UpdateInstanceSelection(false);
            }
            catch (OutOfMemoryException ex)
            {
                // With no resource, there is nothing to fall back to, so the exception is
                // rethrown.
                if (resourceInfo == null)
                    throw;

                log.Error("OutOfMemoryException caught in UpdateTypeDetails for " + resourceInfo.FullName, ex);
                // Re-runs the update with a null resource, which empties the view. The reason text
                // is stored with it.
                SetResource(null, "Not enough memory to retrieve Resource information.");
            }
            catch (Exception ex)
            {
                // Fatal exceptions are rethrown; any other exception is reported.
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                ExceptionManager.UnexpectedException(ex);
                // The view is cleared only if a resource was shown. A failure while showing
                // nothing ends here, so this path cannot recurse.
                if (resourceInfo != null)
                    SetResource(null, "An error occured while retrieving Resource information.");
            }
        }

        /// <summary>
        /// Chooses the ids that become rows. Null or at most 2000 ids are used as they are, marked
        /// Full. Larger sets go to the snapshot manager, which returns the top 2000 in the current
        /// grid sort order. If the New column holds a bool filter, only new (true) or only old
        /// (false) instances are kept. The manager also reports which kind of subset it returned
        /// and the total count.
        /// </summary>
        private void UpdateVisibleInstances()
        {
            if (this.resourceInstanceIds == null
                || this.resourceInstanceIds.Length <= MaxVisibleInstances)
            {
                this.visibleInstanceIds = this.resourceInstanceIds;
                this.retrievedInstances = RetrievedInstances.Full;
            }
            else
            {
                ResourceInstanceFieldSortInfo[] sortInfo = GetFieldSortInfo();

                ResourceInstancesFilter filter = new ResourceInstancesFilter();
                filter.MaxInstances = MaxVisibleInstances;
                filter.SortedFields = sortInfo;
                ColumnFilterInfo filterInfo = this.NewColumn.FilterInfo;
                if (filterInfo != null && filterInfo.Value is bool)
                {
                    filter.UseNewFilter = true;
                    filter.NewFilter = (bool)filterInfo.Value;
                }

                this.visibleInstanceIds = comparedSnapshotManager.FilterResourceInstances(this.resourceInstanceIds, filter, out this.retrievedInstances, out this.totalVisibleInstances);
            }
        }

        /// <summary>
        /// Turns the grid's sort columns, kept in priority order, into instance sort keys using
        /// each column's FieldName. Each direction follows the column's sort order. Any column
        /// other than the six InstanceEntry fields throws.
        /// </summary>
        private ResourceInstanceFieldSortInfo[] GetFieldSortInfo()
        {
            GridColumnSortInfoCollection sortInfo = this.m_gridView.SortInfo;
            List<ResourceInstanceFieldSortInfo> resultSortInfo =
                new List<ResourceInstanceFieldSortInfo>(sortInfo.Count);

            for (int i = 0; i < sortInfo.Count; i++)
            {
                ResourceInstanceField field;
                GridColumnSortInfo colSortInfo = sortInfo[i];
                bool changeSortDirection = false;
                switch (colSortInfo.Column.FieldName)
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
                        field = ResourceInstanceField.WrapperInstances;
                        break;
                    case "CreationContext":
                        field = ResourceInstanceField.CreationContext;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected field name in UpdateSortedInstances");
                }

                SortDirection dir;
                if (colSortInfo.SortOrder == ColumnSortOrder.Ascending)
                    dir = changeSortDirection ? SortDirection.Descending : SortDirection.Ascending;
                else
                    dir = changeSortDirection ? SortDirection.Ascending : SortDirection.Descending;

                resultSortInfo.Add(new ResourceInstanceFieldSortInfo(field, dir));
            }

            return resultSortInfo.ToArray();
        }

        protected override void OnSnapshotChanged(EventArgs e)
        {
            base.OnSnapshotChanged(e);

            // Snapshot changes refresh only the summary fields; the grid is not rebuilt here.
            CalculateResourceInfo();
        }

        protected override void OnResourceChanged(EventArgs e)
        {
            base.OnResourceChanged(e);

            // Same as the snapshot case: only the summary fields are recomputed.
            CalculateResourceInfo();
        }

        protected override void OnVisibilityChanged(EventArgs e)
        {
            base.OnVisibilityChanged(e);
        }

        protected override void OnRefreshRequested(EventArgs e)
        {
            base.OnRefreshRequested(e);
            // An explicit refresh does the full rebuild: summary, ids, visible subset, rows and
            // selection.
            this.UpdateInstanceDetails();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControlResults = new InfoControl();
            this.hideZeroCheckBox = new System.Windows.Forms.CheckBox();
            this.sortFieldLabel = new System.Windows.Forms.Label();
            this.stackDepthLabel = new System.Windows.Forms.Label();
            this.stackGroupBox = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_ProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.m_ProgressLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.m_ControlListBoxCallStack = new AllocationCallStackList();
            this.infoControlCallStack = new InfoControl();
            this.grid = new InstanceGrid();
            this.m_gridView = new InstanceGridView();
            this.NewColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckNewInstance = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.colCreationContext = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.InstanceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.WrappedByColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.IdentifierColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.SizeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.truncationMessageLabel = new DevExpress.XtraEditors.LabelControl();
            this.stackDepthEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.sortFieldEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.callStackNavigator = new NavigatorControl();
            this.stackGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ProgressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ControlListBoxCallStack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stackDepthEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortFieldEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControlResults
            // 
            this.infoControlResults.BackColor = System.Drawing.SystemColors.Info;
            this.infoControlResults.PlainHeader = "";
            this.infoControlResults.PlainContent = "Total instances: 123 etc.";
            this.infoControlResults.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControlResults.Active = false;
            this.infoControlResults.OuterPadding = new System.Windows.Forms.Padding(1);
            this.infoControlResults.Location = new System.Drawing.Point(0, 0);
            this.infoControlResults.MaxHeight = int.MaxValue;
            this.infoControlResults.Name = "infoControlResults";
            this.infoControlResults.Size = new System.Drawing.Size(946, 26);
            this.infoControlResults.TabIndex = 4;
            this.infoControlResults.Text = "Total instances: 123 etc.";
            this.infoControlResults.InnerPadding = new System.Windows.Forms.Padding(3);
            // 
            // hideZeroCheckBox
            // 
            this.hideZeroCheckBox.Checked = true;
            this.hideZeroCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.hideZeroCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hideZeroCheckBox.Location = new System.Drawing.Point(311, 1);
            this.hideZeroCheckBox.Name = "hideZeroCheckBox";
            this.hideZeroCheckBox.Size = new System.Drawing.Size(182, 24);
            this.hideZeroCheckBox.TabIndex = 2;
            this.hideZeroCheckBox.Text = "Hide stacks with zero sort value";
            // 
            // sortFieldLabel
            // 
            this.sortFieldLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sortFieldLabel.Location = new System.Drawing.Point(3, 6);
            this.sortFieldLabel.Name = "sortFieldLabel";
            this.sortFieldLabel.Size = new System.Drawing.Size(86, 18);
            this.sortFieldLabel.TabIndex = 0;
            this.sortFieldLabel.Text = "Sort stacks by:";
            // 
            // stackDepthLabel
            // 
            this.stackDepthLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stackDepthLabel.Location = new System.Drawing.Point(3, 37);
            this.stackDepthLabel.Name = "stackDepthLabel";
            this.stackDepthLabel.Size = new System.Drawing.Size(100, 14);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            // 
            // stackGroupBox
            // 
            this.stackGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stackGroupBox.Controls.Add(this.panel1);
            this.stackGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stackGroupBox.Location = new System.Drawing.Point(6, 58);
            this.stackGroupBox.Name = "stackGroupBox";
            this.stackGroupBox.Padding = new System.Windows.Forms.Padding(6);
            this.stackGroupBox.Size = new System.Drawing.Size(479, 426);
            this.stackGroupBox.TabIndex = 5;
            this.stackGroupBox.TabStop = false;
            this.stackGroupBox.Text = "Call stack:";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.m_ProgressBar);
            this.panel1.Controls.Add(this.m_ProgressLabel);
            this.panel1.Controls.Add(this.callStackHiddenLabel);
            this.panel1.Controls.Add(this.m_ControlListBoxCallStack);
            this.panel1.Controls.Add(this.infoControlCallStack);
            this.panel1.Location = new System.Drawing.Point(7, 27);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(463, 394);
            this.panel1.TabIndex = 10;
            // 
            // m_ProgressBar
            // 
            this.m_ProgressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_ProgressBar.Location = new System.Drawing.Point(185, 156);
            this.m_ProgressBar.Name = "m_ProgressBar";
            this.m_ProgressBar.Size = new System.Drawing.Size(100, 18);
            this.m_ProgressBar.TabIndex = 6;
            // 
            // m_ProgressLabel
            // 
            this.m_ProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_ProgressLabel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.m_ProgressLabel.Appearance.Options.UseBackColor = true;
            this.m_ProgressLabel.Location = new System.Drawing.Point(159, 156 - 15);
            this.m_ProgressLabel.Name = "m_ProgressLabel";
            this.m_ProgressLabel.Size = new System.Drawing.Size(142, 13);
            this.m_ProgressLabel.TabIndex = 5;
            this.m_ProgressLabel.Text = "Retrieving allocation stacks...";
            // 
            // callStackHiddenLabel
            // 
            this.callStackHiddenLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackHiddenLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.callStackHiddenLabel.Appearance.Options.UseBackColor = true;
            this.callStackHiddenLabel.Appearance.Options.UseTextOptions = true;
            this.callStackHiddenLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.callStackHiddenLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.callStackHiddenLabel.Location = new System.Drawing.Point(58, 169);
            this.callStackHiddenLabel.Name = "callStackHiddenLabel";
            this.callStackHiddenLabel.Size = new System.Drawing.Size(354, 27);
            this.callStackHiddenLabel.TabIndex = 2;
            this.callStackHiddenLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.callStackHiddenLabel.Visible = false;
            // 
            // m_ControlListBoxCallStack
            // 
            this.m_ControlListBoxCallStack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ControlListBoxCallStack.ShowSourceLinks = false;
            this.m_ControlListBoxCallStack.HorizontalScrollbar = true;
            this.m_ControlListBoxCallStack.Location = new System.Drawing.Point(0, 0);
            this.m_ControlListBoxCallStack.Name = "m_ControlListBoxCallStack";
            this.m_ControlListBoxCallStack.FontDynamicsCache = null;
            this.m_ControlListBoxCallStack.Size = new System.Drawing.Size(463, 372);
            this.m_ControlListBoxCallStack.TabIndex = 0;
            // 
            // infoControlCallStack
            // 
            this.infoControlCallStack.BackColor = System.Drawing.SystemColors.Info;
            this.infoControlCallStack.PlainHeader = "";
            this.infoControlCallStack.PlainContent = "infoControl1 in allocation stacks";
            this.infoControlCallStack.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoControlCallStack.Active = false;
            this.infoControlCallStack.OuterPadding = new System.Windows.Forms.Padding(1);
            this.infoControlCallStack.Location = new System.Drawing.Point(0, 372);
            this.infoControlCallStack.MaxHeight = int.MaxValue;
            this.infoControlCallStack.Name = "infoControlCallStack";
            this.infoControlCallStack.Size = new System.Drawing.Size(463, 22);
            this.infoControlCallStack.TabIndex = 1;
            this.infoControlCallStack.Text = "infoControl1 in allocation stacks";
            this.infoControlCallStack.InnerPadding = new System.Windows.Forms.Padding(3);
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(3, 2);
            this.grid.MainView = this.m_gridView;
            this.grid.Name = "grid";
            this.grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riCheckNewInstance,
            this.repositoryItemCheckEdit1,
            this.repositoryItemImageComboBox1});
            this.grid.Size = new System.Drawing.Size(448, 469);
            this.grid.TabIndex = 4;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
            this.grid.ViewTotals = null;
            // 
            // m_gridView
            // 
            this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.NewColumn,
            this.colCreationContext,
            this.InstanceColumn,
            this.WrappedByColumn,
            this.IdentifierColumn,
            this.SizeColumn});
            this.m_gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.m_gridView.GridControl = this.grid;
            this.m_gridView.Images = this.imageCollection1;
            this.m_gridView.Name = "gridView";
            this.m_gridView.OptionsBehavior.Editable = false;
            this.m_gridView.OptionsCustomization.AllowColumnMoving = false;
            this.m_gridView.OptionsCustomization.AllowGroup = false;
            this.m_gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.m_gridView.OptionsFilter.AllowMRUFilterList = false;
            this.m_gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_gridView.OptionsSelection.MultiSelect = true;
            this.m_gridView.OptionsView.ShowAutoFilterRow = true;
            this.m_gridView.OptionsView.ShowGroupPanel = false;
            this.m_gridView.OptionsView.ShowIndicator = false;
            this.m_gridView.RowHeight = 12;
            this.m_gridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(OnCustomColumnDisplayText);
            this.m_gridView.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(gridView_RowStyle);
            // 
            // NewColumn
            // 
            this.NewColumn.Caption = "New";
            this.NewColumn.ColumnEdit = this.riCheckNewInstance;
            this.NewColumn.FieldName = "IsNew";
            this.NewColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.NewColumn.ImageIndex = 6;
            this.NewColumn.MinWidth = 26;
            this.NewColumn.Name = "gcIsNew";
            this.NewColumn.OptionsColumn.AllowMove = false;
            this.NewColumn.OptionsColumn.AllowSize = false;
            this.NewColumn.OptionsColumn.FixedWidth = true;
            this.NewColumn.OptionsColumn.ShowCaption = false;
            this.NewColumn.OptionsFilter.AllowFilter = false;
            this.NewColumn.ToolTip = "New instance";
            this.NewColumn.Visible = true;
            this.NewColumn.VisibleIndex = 0;
            this.NewColumn.Width = 26;
            // 
            // riCheckNewInstance
            // 
            this.riCheckNewInstance.AutoHeight = false;
            this.riCheckNewInstance.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckNewInstance.Name = "riCheckNewInstance";
            this.riCheckNewInstance.PictureChecked = ((System.Drawing.Image)(resources.GetObject("l.PictureChecked")));
            this.riCheckNewInstance.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("l.PictureGrayed")));
            this.riCheckNewInstance.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("l.PictureUnchecked")));
            this.riCheckNewInstance.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(riCheckNewInstance_EditValueChanging);
            // 
            // colCreationContext
            // 
            this.colCreationContext.Caption = "Creation context";
            this.colCreationContext.ColumnEdit = this.repositoryItemImageComboBox1;
            this.colCreationContext.FieldName = "CreationContext";
            this.colCreationContext.MinWidth = 22;
            this.colCreationContext.Name = "gcCreationContext";
            this.colCreationContext.OptionsColumn.AllowMove = false;
            this.colCreationContext.OptionsColumn.AllowSize = false;
            this.colCreationContext.OptionsColumn.FixedWidth = true;
            this.colCreationContext.OptionsColumn.ShowCaption = false;
            this.colCreationContext.OptionsFilter.AllowFilter = false;
            this.colCreationContext.ToolTip = "Creation context";
            this.colCreationContext.Visible = true;
            this.colCreationContext.VisibleIndex = 1;
            this.colCreationContext.Width = 22;
            // 
            // repositoryItemImageComboBox1
            // 
            this.repositoryItemImageComboBox1.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.repositoryItemImageComboBox1.AutoHeight = false;
            this.repositoryItemImageComboBox1.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Unmanaged interop", (int)CallContext.UnmanagedToManaged, 3),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Managed runtime", (int)CallContext.Managed, 5),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Creation context: Other unmanaged", (int)CallContext.Unmanaged, 1)});
            this.repositoryItemImageComboBox1.Name = "riComboCreationContext";
            this.repositoryItemImageComboBox1.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.repositoryItemImageComboBox1.SmallImages = this.imageCollection1;
            this.repositoryItemImageComboBox1.Click += new EventHandler(OnCreationContextClicked);
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("I.ImageStream")));
            // 
            // InstanceColumn
            // 
            this.InstanceColumn.Caption = "Instance";
            this.InstanceColumn.DisplayFormat.FormatString = "'#'#,#";
            this.InstanceColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.InstanceColumn.FieldName = "InstanceNo";
            this.InstanceColumn.Name = "gcInstance";
            this.InstanceColumn.OptionsFilter.AllowAutoFilter = false;
            this.InstanceColumn.OptionsFilter.AllowFilter = false;
            this.InstanceColumn.Visible = true;
            this.InstanceColumn.VisibleIndex = 2;
            this.InstanceColumn.Width = 81;
            // 
            // WrappedByColumn
            // 
            this.WrappedByColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.WrappedByColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.WrappedByColumn.Caption = "Wrapped by (count)";
            this.WrappedByColumn.FieldName = "WrappedByCount";
            this.WrappedByColumn.Name = "gcWrappedBy";
            this.WrappedByColumn.OptionsFilter.AllowAutoFilter = false;
            this.WrappedByColumn.OptionsFilter.AllowFilter = false;
            this.WrappedByColumn.Visible = true;
            this.WrappedByColumn.VisibleIndex = 3;
            this.WrappedByColumn.Width = 114;
            // 
            // IdentifierColumn
            // 
            this.IdentifierColumn.Caption = "Identifier";
            this.IdentifierColumn.DisplayFormat.FormatString = "\"0x\"x";
            this.IdentifierColumn.FieldName = "Identifier";
            this.IdentifierColumn.GroupFormat.FormatString = "'0x'x";
            this.IdentifierColumn.GroupFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.IdentifierColumn.Name = "gcIdentifier";
            this.IdentifierColumn.OptionsFilter.AllowAutoFilter = false;
            this.IdentifierColumn.OptionsFilter.AllowFilter = false;
            this.IdentifierColumn.Visible = true;
            this.IdentifierColumn.VisibleIndex = 4;
            this.IdentifierColumn.Width = 87;
            // 
            // SizeColumn
            // 
            this.SizeColumn.Caption = "Size";
            this.SizeColumn.DisplayFormat.FormatString = "N0";
            this.SizeColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.SizeColumn.FieldName = "Size";
            this.SizeColumn.Name = "gcSize";
            this.SizeColumn.OptionsFilter.AllowAutoFilter = false;
            this.SizeColumn.OptionsFilter.AllowFilter = false;
            this.SizeColumn.Visible = true;
            this.SizeColumn.VisibleIndex = 5;
            this.SizeColumn.Width = 76;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit2";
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
            this.splitContainerControl1.Panel1.Controls.Add(this.grid);
            this.splitContainerControl1.Panel1.Controls.Add(this.truncationMessageLabel);
            this.splitContainerControl1.Panel1.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainerControl1.Panel1.ShowCaption = true;
            this.splitContainerControl1.Panel1.Text = "Resource instances";
            // 
            // splitContainerControl1.Panel2
            // 
            this.splitContainerControl1.Panel2.Controls.Add(this.stackDepthEdit);
            this.splitContainerControl1.Panel2.Controls.Add(this.sortFieldEdit);
            this.splitContainerControl1.Panel2.Controls.Add(this.callStackNavigator);
            this.splitContainerControl1.Panel2.Controls.Add(this.sortFieldLabel);
            this.splitContainerControl1.Panel2.Controls.Add(this.stackDepthLabel);
            this.splitContainerControl1.Panel2.Controls.Add(this.stackGroupBox);
            this.splitContainerControl1.Panel2.Controls.Add(this.hideZeroCheckBox);
            this.splitContainerControl1.Panel2.ShowCaption = true;
            this.splitContainerControl1.Panel2.Text = "Allocation stacks";
            this.splitContainerControl1.Size = new System.Drawing.Size(946, 487);
            this.splitContainerControl1.SplitterPosition = 454;
            this.splitContainerControl1.TabIndex = 11;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // truncationMessageLabel
            // 
            this.truncationMessageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.truncationMessageLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.truncationMessageLabel.Location = new System.Drawing.Point(3, 471);
            this.truncationMessageLabel.Name = "truncationMessageLabel";
            this.truncationMessageLabel.Size = new System.Drawing.Size(448, 13);
            this.truncationMessageLabel.TabIndex = 5;
            this.truncationMessageLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // stackDepthEdit
            // 
            this.stackDepthEdit.Location = new System.Drawing.Point(106, 30);
            this.stackDepthEdit.Name = "stackDepthEdit";
            this.stackDepthEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.stackDepthEdit.Size = new System.Drawing.Size(202, 20);
            this.stackDepthEdit.TabIndex = 13;
            // 
            // sortFieldEdit
            // 
            this.sortFieldEdit.Location = new System.Drawing.Point(106, 3);
            this.sortFieldEdit.Name = "sortFieldEdit";
            this.sortFieldEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.sortFieldEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.sortFieldEdit.Size = new System.Drawing.Size(202, 20);
            this.sortFieldEdit.TabIndex = 12;
            // 
            // callStackNavigator
            // 
            this.callStackNavigator.Buttons.Append.Visible = false;
            this.callStackNavigator.Buttons.CancelEdit.Visible = false;
            this.callStackNavigator.Buttons.Edit.Visible = false;
            this.callStackNavigator.Buttons.EndEdit.Visible = false;
            this.callStackNavigator.Buttons.NextPage.Visible = false;
            this.callStackNavigator.Buttons.PrevPage.Visible = false;
            this.callStackNavigator.Buttons.Remove.Visible = false;
            this.callStackNavigator.Location = new System.Drawing.Point(106, 57);
            this.callStackNavigator.Name = "callStackNavigator";
            this.callStackNavigator.Size = new System.Drawing.Size(202, 20);
            this.callStackNavigator.TabIndex = 11;
            this.callStackNavigator.TabStop = true;
            this.callStackNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.callStackNavigator.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add(this.splitContainerControl1);
            this.Controls.Add(this.infoControlResults);
            this.Name = "ResourceDetailsControl";
            this.Size = new System.Drawing.Size(946, 513);
            this.stackGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ProgressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ControlListBoxCallStack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stackDepthEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sortFieldEdit.Properties)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Handles "show details" for the grid. Placeholder rows are dropped from the ids. With
        /// exactly one filtered row, that row's instance is the base and the current selection is
        /// the set passed along. With several rows, the whole filtered set is passed, and the base
        /// is the focused row's instance if it is a real instance, otherwise the first row's.
        /// </summary>
        private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerCommands.ShowDetailsCommand)
            {
                e.Handled = true;
                ResourceInstanceId[] filteredDataRows = ToResourceInstanceIds(grid.GetValues());
                if (filteredDataRows.Length > 0)
                {
                    ResourceInstanceId baseInstance;
                    ResourceInstanceId[] baseSet;
                    if (filteredDataRows.Length == 1)
                    {
                        ResourceInstanceId[] selection = ToResourceInstanceIds(this.grid.GetSelectedValues());
                        baseInstance = filteredDataRows[0];
                        baseSet = selection;
                    }
                    else
                    {
                        // Pick the instance for the focused row, if applicable, otherwise use the first row.
                        // Use the full set as instance set.
                        baseSet = filteredDataRows;
                        InstanceEntry selectedInstance = (this.grid.FocusedValue as InstanceEntry);
                        if (selectedInstance != null && selectedInstance.InstanceNo != ResourceInstanceId.Empty)
                            baseInstance = selectedInstance.InstanceNo;
                        else
                            baseInstance = baseSet[0];
                    }
                    // The two true flags are passed to NavigateToInstance as they are.
                    this.Navigator.NavigateToInstance(baseInstance, new ResourceInstanceIdList(baseSet), true, true);
                }
            }
        }

        /// <summary>
        /// Collects real instance ids from row values in two passes: the first counts them so the
        /// array can be sized exactly, the second fills it. Values that are not InstanceEntry, and
        /// the placeholder row, are skipped. Example: rows [A, placeholder, B] give [A, B].
        /// </summary>
        private static ResourceInstanceId[] ToResourceInstanceIds(object[] rowValues)
        {
            int instanceCount = 0;
            foreach (object rowValue in rowValues)
            {
                InstanceEntry instanceEntry = rowValue as InstanceEntry;
                if (instanceEntry != null && instanceEntry.InstanceNo != ResourceInstanceId.Empty)
                    instanceCount++;
            }

            ResourceInstanceId[] result = new ResourceInstanceId[instanceCount];
            int n = 0;
            foreach (object rowValue in rowValues)
            {
                InstanceEntry instanceEntry = rowValue as InstanceEntry;
                if (instanceEntry != null && instanceEntry.InstanceNo != ResourceInstanceId.Empty)
                    result[n++] = instanceEntry.InstanceNo;
            }
            return result;
        }

        /// <summary>
        /// Records the shown resource, the presenter's view mode, and the stack browser's
        /// selection, depth, sort field and hide-zero setting, so RestoreViewState can bring them
        /// back.
        /// </summary>
        internal ViewState CaptureViewState()
        {
            return new ResourceViewState()
            {
                comparedResource = this.instanceTypeInfo,
                viewMode = this.presenter.Resources,
                selectedIndex = this.callStackBrowser.SelectedIndex,
                hideZeroSort = this.callStackBrowser.HideZeroSortStacks,
                stackIndexDepth = this.callStackBrowser.Depth,
                sortField = this.callStackBrowser.CurrentSortField
            };
        }

        /// <summary>
        /// Looks up the saved resource again in the current comparison by its underlying Resource.
        /// If it is absent, the presenter's selection is cleared. Any state that is not a
        /// ResourceViewState throws.
        /// </summary>
        internal void RestoreViewState(ViewState viewState)
        {
            ResourceViewState state = viewState as ResourceViewState;

            if (state == null)
                throw new ArgumentException("Invalid viewState", "viewState");

            ComparedResourceInfo resource = comparedSnapshotManager.GetComparedResource(state.comparedResource != null ?
                state.comparedResource.Resource : null);
            if (resource != null)
            {
                this.presenter.SetSelectedResource(resource, state.viewMode);
            }
            else
            {
                this.presenter.SetSelectedResource(null, null);
            }

            // Begining/ending update here will just disable updating of the control until
            // restore completes.
            this.callStackBrowser.BeginUpdate();
            this.callStackBrowser.CurrentSortField = state.sortField;
            this.callStackBrowser.HideZeroSortStacks = state.hideZeroSort;
            this.callStackBrowser.Depth = state.stackIndexDepth;
            this.callStackBrowser.EndUpdate();
            // Set after EndUpdate, once the restored sort, filter and depth are in effect.
            this.callStackBrowser.SelectedIndex = state.selectedIndex;
        }

        /// <summary>
        /// Cycles the New column's check editor through three states: null → true → false → null.
        /// The New column's filter value is read only when it is a bool, so null means no new/old
        /// restriction.
        /// </summary>
        private void riCheckNewInstance_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (e.OldValue == null)
            {
                e.NewValue = true;
            }
            else
            {
                if ((bool)e.OldValue)
                {
                    e.NewValue = false;
                }
                else
                {
                    e.NewValue = null;
                }
            }
        }

        /// <summary>
        /// The placeholder row shows the not-retrieved notice in the Instance column and blanks
        /// every other cell. Identifiers are shown as lowercase hex with a 0x prefix; for example,
        /// 255 becomes "0xff".
        /// </summary>
        private void OnCustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry instanceEntry = this.m_gridView.GetRow(e.RowHandle) as InstanceEntry;
            if (instanceEntry != null && instanceEntry.InstanceNo == ResourceInstanceId.Empty)
            {
                if (e.Column == InstanceColumn)
                {
                    e.DisplayText = ButtonImages.InstancesNotRetrieved;
                }
                else
                    e.DisplayText = "";
            }
            else if (e.Value != null && e.Column == IdentifierColumn)
            {
                e.DisplayText = "0x" + ((UInt64)e.Value).ToString("x", CultureHelper.FormatCulture);
            }
        }

        /// <summary>
        /// Greys the text of associated-memory rows, but leaves selected rows with the normal
        /// selection look. Negative handles, such as the auto-filter row, are skipped.
        /// </summary>
        private void gridView_RowStyle(object sender, RowStyleEventArgs e)
        {
            int rowHandle = e.RowHandle;
            if (rowHandle >= 0 && !this.m_gridView.IsRowSelected(rowHandle))
            {
                InstanceEntry instanceEntry = this.m_gridView.GetRow(rowHandle) as InstanceEntry;
                if (instanceEntry != null && instanceEntry.IsAssociatedMemory)
                {
                    e.Appearance.ForeColor = SystemColors.ControlDark;
                }
            }
        }

        /// <summary>
        /// Each click moves the creation-context editor to the next item, wrapping around. With
        /// three items, index 2 goes to 0; with no selection (-1), the first item is chosen.
        /// </summary>
        private void OnCreationContextClicked(object sender, EventArgs e)
        {
            DevExpress.XtraEditors.ImageComboBoxEdit edit = (DevExpress.XtraEditors.ImageComboBoxEdit)sender;
            int index = edit.SelectedIndex + 1;
            if (index >= edit.Properties.Items.Count)
            {
                index = 0;
            }
            edit.SelectedIndex = index;
        }

        /// <summary>
        /// Stack changes made by code while the guard is held are ignored; only outside changes
        /// select rows.
        /// </summary>
        private void OnCallStackSelected(object sender, EventArgs e)
        {
            if (!updatingState.IsUpdating)
                UpdateInstanceSelection(false);
        }

        /// <summary>
        /// When the browser rebuilds its entries while its stack came from the rows and rows are
        /// still selected, the stack is derived again from those rows and cancel is signalled back
        /// through the event args.
        /// </summary>
        private void OnCallEntriesUpdated(object sender, EntriesUpdatedEventArgs<ComparedInstanceSetCallStack> e)
        {
            ComparedInstanceSetCallStack entryToSelect;

            if (callStackFromInstances
                && UpdateInstanceSelection(out entryToSelect) != SelectionState.NoSelection)
            {
                UpdateOverviewCallStack(false);
                e.SetCancel(true);
            }
        }

        private void OnGridSelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (updatingState.IsUpdating)
                return;

            UpdateOverviewCallStack(false);
        }

        /// <summary>
        /// Casts each value to InstanceEntry. The placeholder row yields its empty id.
        /// </summary>
        private static ResourceInstanceId ConvertInstanceEntryToInstanceId(object value)
        {
            return ((InstanceEntry)value).InstanceNo;
        }

        /// <summary>
        /// One immutable grid row. The property names match the grid columns' FieldName values,
        /// which GetFieldSortInfo and InstanceGrid switch on.
        /// </summary>
        private sealed class InstanceEntry
        {
            private bool isNew;
            private CallContext creationContext;
            private ResourceInstanceId instanceNo;
            private int wrappedByCount;
            private UInt64 identifier;
            private long size;
            private bool isAssociatedMemory;

            internal InstanceEntry(bool isNew, CallContext creationContext, ResourceInstanceId instanceNo, int wrappedByCount, UInt64 identifier,
                long size, bool isAssociatedMemory)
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
            /// Placeholder constructor: every field except isNew keeps its default, including the
            /// instance id that the rest of the control tests against ResourceInstanceId.Empty.
            /// </summary>
            internal InstanceEntry(bool isNew)
            {
                this.isNew = isNew;
            }

            public bool IsNew
            {
                get { return this.isNew; }
            }

            /// <summary>
            /// Exposed as int so it matches the (int)CallContext values of the creation-context
            /// image items.
            /// </summary>
            public int CreationContext
            {
                get { return (int)this.creationContext; }
            }

            public ResourceInstanceId InstanceNo
            {
                get { return this.instanceNo; }
            }

            public int WrappedByCount
            {
                get { return this.wrappedByCount; }
            }

            public UInt64 Identifier
            {
                get { return this.identifier; }
            }

            public long Size
            {
                get { return this.size; }
            }

            public bool IsAssociatedMemory
            {
                get { return this.isAssociatedMemory; }
            }
        }

        /// <summary>
        /// Predicate used by SelectByCallStack to pick rows for a chosen stack.
        /// </summary>
        private sealed class CallStackFilter
        {
            private CallStack callStack;
            private int matchDepth;
            private bool nestedUnmanaged;
            private CallStackFrame[] frames;

            internal CallStackFilter(CallStack callStack, CallStackFrame[] frames, int matchDepth, bool nestedUnmanaged)
            {
                this.callStack = callStack;
                this.matchDepth = matchDepth;
                this.nestedUnmanaged = nestedUnmanaged;
                this.frames = frames;
            }

            internal bool Matches(ResourceInstanceBase o)
            {
                CallStack objCallStack = o.CallStack;

                // A missing stack on either side never matches, so a null filter stack selects
                // nothing.
                if (objCallStack == null || callStack == null)
                    return false;

                if (!this.nestedUnmanaged)
                {
                    // Default mode: the two stacks must be equal down to matchDepth.
                    return objCallStack.Equals(callStack, matchDepth);
                }
                else if (frames.Length > 0)
                {
                    // Nested-unmanaged mode: a match only needs the instance's stack to contain
                    // the first resolved frame, and an empty frame list matches nothing.
                    return objCallStack.Contains(frames[0]);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Predicate used by SelectByInstanceIds and SelectInstances.
        /// </summary>
        private sealed class InstanceIdFilter
        {
            private ResourceInstanceId[] instanceIds;

            internal InstanceIdFilter(ResourceInstanceId[] instanceIds)
            {
                this.instanceIds = instanceIds;
            }

            internal bool Contains(ResourceInstanceBase instance)
            {
                // A null id array matches no instance.
                if (this.instanceIds == null)
                    return false;

                ResourceInstanceId instanceId = instance.InstanceId;
                for (int i = 0; i < this.instanceIds.Length; i++)
                {
                    if (this.instanceIds[i] == instanceId)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Orders rows by the grid's sort keys. Placeholder rows with empty ids always come last,
        /// whatever the direction.
        /// </summary>
        private sealed class InstanceRowComparer : IComparer<InstanceEntry>
        {
            private ResourceInstanceFieldSortInfo[] sortInfo;

            internal InstanceRowComparer(ResourceInstanceFieldSortInfo[] sortInfo)
            {
                this.sortInfo = sortInfo;
            }

            public int Compare(InstanceEntry x, InstanceEntry y)
            {
                ResourceInstanceId xId = x.InstanceNo;
                ResourceInstanceId yId = y.InstanceNo;

                if (xId == ResourceInstanceId.Empty)
                {
                    if (yId == ResourceInstanceId.Empty)
                        return 0;
                    else
                        return 1;
                }
                else if (yId == ResourceInstanceId.Empty)
                {
                    return -1;
                }
                else
                {
                    // Keys are compared in priority order and the first difference decides.
                    // Example: Size descending, then InstanceNo ascending: sizes 100 and 40
                    // compare as 1, which is negated to -1, so 100 comes first; equal sizes fall
                    // through to the id. With no keys, all real rows compare equal, and the order
                    // is left to List.Sort, which is not stable.
                    for (int j = 0; j < this.sortInfo.Length; j++)
                    {
                        ResourceInstanceFieldSortInfo sortInfoEntry = this.sortInfo[j];
                        int result;

                        switch (sortInfoEntry.Field)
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
                            case ResourceInstanceField.WrapperInstances:
                                int wrapped = x.WrappedByCount;
                                result = wrapped.CompareTo(y.WrappedByCount);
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
                            if (sortInfoEntry.Direction == SortDirection.Descending)
                                return -result;
                            else
                                return result;
                        }
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Summary formatter that adds rate output for allocation fields. When ShowRates is on,
        /// each value is divided by the runtime between snapshots. For example, 600 allocations
        /// over 30 s become 20.00 with format N2; byte rates use N1. A null count gives a null
        /// rate. Other fields are handled by the base builder.
        /// </summary>
        internal sealed class ComparedFieldFormatter : InfoBuilder
        {
            private ComparedResourceInfo resourceInfo;

            public ComparedFieldFormatter(ComparedResourceInfo resourceInfo, TimeSpan duration, bool showRates, bool compact)
                : base(resourceInfo, duration, showRates, compact)
            {
                this.resourceInfo = resourceInfo;
            }

            protected override string GetPlainFieldText(string fieldName, CultureInfo culture)
            {
                // With no resource selected, every field reads "?".
                if (this.resourceInfo == null)
                    return "?";

                switch (fieldName)
                {
                    case "AllocatedInstancesCount":
                        if (this.ShowRates)
                        {
                            int? count = this.resourceInfo.AllocatedInstancesCount;
                            double seconds = this.Duration.TotalSeconds;
                            return FieldFormatter.FormatRate(count.HasValue ? count.GetValueOrDefault() / seconds : (double?)null, "N2", culture);
                        }
                        return FieldFormatter.FormatCount(this.resourceInfo.AllocatedInstancesCount, culture);
                    case "AllocatedBytesCount":
                        if (this.ShowRates)
                        {
                            long? bytes = this.resourceInfo.AllocatedBytesCount;
                            double seconds = this.Duration.TotalSeconds;
                            return FieldFormatter.FormatRate(bytes.HasValue ? bytes.GetValueOrDefault() / seconds : (double?)null, "N1", culture);
                        }
                        return FieldFormatter.FormatBytes(this.resourceInfo.AllocatedBytesCount, culture);
                    case "AssociatedAllocatedInstancesCount":
                        if (this.ShowRates)
                        {
                            return FieldFormatter.FormatRate(new double?(this.resourceInfo.AssociatedAllocatedInstancesCount / this.Duration.TotalSeconds), "N2", culture);
                        }
                        return FieldFormatter.FormatCount(new int?(this.resourceInfo.AssociatedAllocatedInstancesCount), culture);
                    case "AssociatedAllocatedBytesCount":
                        if (this.ShowRates)
                        {
                            return FieldFormatter.FormatRate(new double?(this.resourceInfo.AssociatedAllocatedBytesCount / this.Duration.TotalSeconds), "N1", culture);
                        }
                        return FieldFormatter.FormatBytes(new long?(this.resourceInfo.AssociatedAllocatedBytesCount), culture);
                    default:
                        return base.GetPlainFieldText(fieldName, culture);
                }
            }
        }

        /// <summary>
        /// Grid control that describes the instance filters and default sort orders.
        /// </summary>
        private sealed class InstanceGrid : IGridAccessor
        {
            /// <summary>
            /// Set by the control's constructor; every override below reads the owner's columns or
            /// calls back into it.
            /// </summary>
            internal ResourceDetailsControl owner;

            /// <summary>
            /// Builds a readable description of the active grid filter from the New filter and the
            /// creation-context filter. Example: New = true and context Managed give "Only show new
            /// managed runtime instances". An unrecognised context falls through to the
            /// new/old-only text, and no filter at all gives null.
            /// </summary>
            public override string GetFilterDescription(ViewFilter filterValues)
            {
                bool newInstance = false;
                bool isNew = false;
                ViewColumnFilterInfo columnInfo = filterValues[this.owner.NewColumn];
                if (columnInfo != null && columnInfo.Filter.Value is bool)
                {
                    newInstance = true;
                    isNew = (bool)columnInfo.Filter.Value;
                }

                columnInfo = filterValues[this.owner.colCreationContext];
                if (columnInfo != null && columnInfo.Filter.Value is int)
                {
                    CallContext creationcontext = (CallContext)(int)columnInfo.Filter.Value;
                    switch (creationcontext)
                    {
                        case CallContext.Managed:
                            if (newInstance)
                            {
                                if (isNew)
                                    return "Only show new managed runtime instances";
                                else
                                    return "Only show old managed runtime instances";
                            }
                            else
                            {
                                return "Only show managed runtime instances";
                            }
                        case CallContext.UnmanagedToManaged:
                            if (newInstance)
                            {
                                if (isNew)
                                    return "Only show new unmanaged interop instances";
                                else
                                    return "Only show old unmanaged interop instances";
                            }
                            else
                            {
                                return "Only show unmanaged interop instances";
                            }
                        case CallContext.Unmanaged:
                            if (newInstance)
                            {
                                if (isNew)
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

                if (newInstance)
                {
                    if (isNew)
                        return "Only show new instances";
                    else
                        return "Only show old instances";
                }

                return null;
            }

            /// <summary>
            /// IsNew, WrappedByCount and Size default to descending order; all other columns
            /// default to ascending.
            /// </summary>
            protected override ColumnSortOrder GetDefaultSortOrder(string fieldName)
            {
                switch (fieldName)
                {
                    case "IsNew":
                    case "WrappedByCount":
                    case "Size":
                        return ColumnSortOrder.Descending;
                    default:
                        return ColumnSortOrder.Ascending;
                }
            }

            public override string GetColumnCaption(string fieldName)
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
                    default:
                        return base.GetColumnCaption(fieldName);
                }
            }

            public override string GetDisplayCaption(string fieldName)
            {
                // Display captions are the same as the column captions.
                return GetColumnCaption(fieldName);
            }

            /// <summary>
            /// When the grid's data settings change, the capped subset is recomputed, because its
            /// top-N selection depends on the sort and on the New filter. The rows are then
            /// rebuilt, with the previously returned rows selected again.
            /// </summary>
            protected override void OnDataChanged(EventArgs e)
            {
                base.OnDataChanged(e);
                owner.UpdateVisibleInstances();
                owner.UpdateInstances(true);
            }
        }

        /// <summary>
        /// Grid view whose controller skips row sorting, so rows appear in list order.
        /// UpdateInstances applies the sort with InstanceRowComparer instead.
        /// </summary>
        private sealed class InstanceGridView : InstanceGridViewBase
        {
            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                return new UnsortedDataController();
            }

            private sealed class UnsortedDataController : DevExpress.Data.GridDataController
            {
                protected override void DoSortRows()
                {
                    // Take no action
                }
            }
        }

        /// <summary>
        /// Saved view data for CaptureViewState and RestoreViewState. It counts as empty when no
        /// resource was shown.
        /// </summary>
        private sealed class ResourceViewState : ViewState
        {
            internal ComparedResourceInfo comparedResource;
            internal UnmanagedResourceList viewMode;
            internal string sortField;
            internal bool hideZeroSort;
            internal int stackIndexDepth;
            internal int selectedIndex;

            public override bool IsEmpty
            {
                get { return this.comparedResource == null; }
            }
        }

        /// <summary>
        /// Result of matching the selected rows to a stack. StackFound means the browser has the
        /// shared stack; NoSelection means no rows are selected; SingleCallStack means one stack
        /// (or none) is shared but not listed; MixedCallStacks means the rows have different
        /// stacks.
        /// </summary>
        private enum SelectionState
        {
            StackFound = 0,
            NoSelection = 1,
            SingleCallStack = 2,
            MixedCallStacks = 3,
        }
    }
}
