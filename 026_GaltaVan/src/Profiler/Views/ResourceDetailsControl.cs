/*
 * Shows the instances of one compared resource in a grid, with summary figures in an info panel
 * above it and a call stack selector beside it, and keeps the grid selection and the call stack
 * selection in step. A resource change runs UpdateTypeDetails. It refreshes the info panel,
 * fetches the instance ids, caps them at MaxInstances through UpdateSortedInstances and builds
 * sorted rows in UpdateDetails. The grid's data controller does no row sorting of its own, so a
 * refresh after a sort or filter change goes back through UpdateSortedInstances and UpdateDetails.
 * The shared updateState marks programmatic changes so the selection handlers on both sides do not
 * echo them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using DevExpress.XtraGrid.Columns;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace Profiler.Views
{
    public partial class ResourceDetailsControl : DetailsControlBase
	{
		/// <summary>
		/// Upper bound on rows loaded into the grid. When a resource has more instance ids than
		/// this, UpdateSortedInstances asks FilterResourceInstances for only the top 2,000 under
		/// the grid's current sort and New filter, and the truncation label reports 2,000 against
		/// totalInstancesCount.
		/// </summary>
		private const int MaxInstances = 2000;
        private static readonly GaltaVan.Diagnostics.ILogger Logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.ResourceDetailsControl");

        private System.Windows.Forms.Label labelSortStacks;
        private System.Windows.Forms.Label labelStackDepth;
        private System.Windows.Forms.GroupBox groupCallStack;
        private System.Windows.Forms.Panel panelCallStack;
        private CallStackList callStackList;
        private InfoControl infoControl;
        private System.Windows.Forms.CheckBox checkHideZero;
        private InfoControl infoAllocationStacks;
        private System.ComponentModel.IContainer components;
        private InstanceGridControl gridControl;
        private InstanceGridView gridView;
        private GridColumn gcNew;
        private GridColumn gcInstance;
        private GridColumn gcSize;
        private GridColumn gcWrappedBy;
        private GridColumn gcIdentifier;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private GridColumn gcCreationContext;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit riCheckNewInstance;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox riComboCreationContext;
        private DevExpress.Utils.ImageCollection imageCollection;
        private InstanceNavigator instanceNavigator;
        private DevExpress.XtraEditors.LabelControl labelStatus;
        private DevExpress.XtraEditors.ProgressBarControl progressRetrieving;
        private DevExpress.XtraEditors.LabelControl labelRetrieving;
        private DevExpress.XtraEditors.LabelControl labelTruncated;
        private DevExpress.XtraEditors.ComboBoxEdit comboStackDepth;
        private DevExpress.XtraEditors.ComboBoxEdit comboSortStacks;

        /// <summary>
        /// Resource whose instances and figures are shown; null means an empty grid and a cleared
        /// call stack selector. ShowErrorMessage and UpdateTypeDetails read and replace it.
        /// </summary>
        private GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo comparedResource = null;
        private string errorMessage = null;
        /// <summary>
        /// Extra text appended under the truncation notice by UpdateInstanceTruncatedMessage;
        /// ShowErrorMessage resets it to null.
        /// </summary>
        private string instanceTruncatedMessage = null;

        /// <summary>
        /// Every instance id of the current resource, filled by UpdateTypeDetails and set to null
        /// when there is no resource.
        /// </summary>
        private ResourceInstanceId[] instanceNos = new ResourceInstanceId[0];

        /// <summary>
        /// Ids actually turned into grid rows: the same array as instanceNos when it holds at most
        /// MaxInstances ids, otherwise the filtered top set.
        /// </summary>
        private ResourceInstanceId[] topInstanceNos;
        /// <summary>
        /// How much of the instance list was retrieved; SomeInstances and NoInstances each add one
        /// placeholder row in UpdateDetails and turn on the truncation label.
        /// </summary>
        private RetrievedInstances retrievedInstances;
        /// <summary>
        /// Written only on the filtered path of UpdateSortedInstances; the truncation label reads
        /// it only when retrievedInstances is not AllInstances.
        /// </summary>
        private int totalInstancesCount;
        /// <summary>
        /// Binding list used as the grid's data source; UpdateDetails replaces its contents with
        /// freshly built InstanceEntry rows.
        /// </summary>
        private InstanceBindingList instanceStore = new InstanceBindingList(typeof(InstanceEntry));
        /// <summary>
        /// Designed width of the creation context icon column, captured once in the constructor and
        /// restored by ScaleCore.
        /// </summary>
        private int originalWidth;
        /// <summary>
        /// Set by UpdateCallStackSelection when the grid selection has been pushed into the call
        /// stack selector. While it is true, UpdateDetails re-resolves the selection after every
        /// reload and CallStackDetailsControl_RequestDetailsUpdate acts on selector refreshes.
        /// UpdateCallStack, UpdateTypeDetails and the NoSelection case clear it.
        /// </summary>
        private bool requestStackDetailsAfterLoad;
        /// <summary>
        /// Re-entrancy guard shared by all update paths: code that changes selection from one side
        /// holds a BeginUpdate handle, and the handlers that check IsUpdating skip their work until
        /// it is disposed.
        /// </summary>
        private UpdatingState updateState = new UpdatingState();
        
        public ResourceDetailsControl()
        {
            this.InitializeComponent();
            // Owner must be set so the grid subclass can reach gcNew, gcCreationContext and the
            // update methods from its overrides.
            this.gridControl.Owner = this;
            this.gridControl.DataSource = this.instanceStore;
			// Captured after InitializeComponent, so it holds the designed width before any DPI
			// scaling.
			this.originalWidth = this.gcCreationContext.Width;
		}

        protected override void ScaleCore(float dx, float dy)
        {
            // Scaling would otherwise widen the fixed-width creation context icon column; its
            // width is put back after the base class scales everything else.
            base.ScaleCore(dx, dy);
            this.gcCreationContext.Width = this.originalWidth;
        }

        private void sortedInstances_ServiceProviderChanged(object sender, EventArgs e)
        {
            // Passes ResourceSelector.X with no message, which rebuilds the whole view for that
            // resource.
            ShowErrorMessage(ResourceSelector.X, null);
        }

        /// <summary>
        /// Shared entry for switching resource and for the error fallbacks: stores the resource and
        /// message, drops any extra truncation text, and rebuilds through UpdateTypeDetails.
        /// </summary>
        private void ShowErrorMessage(ComparedResourceInfo rt, string message)
        {
            this.comparedResource = rt;
            this.errorMessage = message;
            this.instanceTruncatedMessage = null;
            UpdateTypeDetails();
        }		
		
        /// <summary>
        /// Rebuilds the grid rows from topInstanceNos. With mustUpdate true (the path from
        /// OnDataRefreshed) it first records the ids of the selected rows and selects them again
        /// afterwards, since the row objects are replaced and a selection kept by reference would
        /// be lost.
        /// </summary>
        private void UpdateDetails(bool mustUpdate)
        {
            UpdateInstanceTruncatedMessage();
            // This local holds the captured selection and hides the field of the same name inside
            // this method.
            ResourceInstanceId[] instanceNos = null;
            if (mustUpdate)
            {
                object[] selectedRows = this.gridControl.sr();
                instanceNos = Array.ConvertAll<object, ResourceInstanceId>(selectedRows,
                    delegate (object row) { return ((InstanceEntry)row).InstanceNo; });
            }

            List<InstanceEntry> instances;
            ComparedResourceInfo rt = comparedResource;
            bool hasSize = false;
            if (rt != null)
            {
                // Non-null whenever a resource is set, because UpdateSortedInstances runs first
                // and copies or filters instanceNos.
                ResourceInstanceId[] topNos = this.topInstanceNos;
                // One slot more than the id count leaves room for the placeholder row added below.
                instances = new List<InstanceEntry>(topNos.Length + 1);
                foreach (ResourceInstanceId id in topNos)
                {
                    ResourceInstanceBase instance = this.s.GetResourceInstance(id);
                    bool isNew = instance.IsNew;
                    CallStack callStack = instance.CallStack;
                    bool isAssociatedMemory = false;
                    MemoryResourceInstance memInst = instance as MemoryResourceInstance;
                    // Memory instances count as associated memory if nested, or, when r.Wy() is
                    // true, if they have an outer instance; gridView_RowStyle greys such rows.
                    if (memInst != null)
                        isAssociatedMemory = memInst.IsNestedMemory || 
                            r.Wy() && 
                                memInst.OuterInstanceId != null;
                    
                    // An instance with no call stack gets the default CallContext value as its
                    // creation context.
                    instances.Add(new InstanceEntry(isNew, callStack != null ? callStack.CallContext : default(CallContext), instance.InstanceId, 
                        instance.WrapperInstances.Count, instance.UnmanagedInstanceId, instance.Size, isAssociatedMemory));
                }
                // Size column is shown for memory resources, or when r.Wy() is true and the
                // resource has an associated size.
                hasSize = rt.Resource.IsMemoryResource || 
                    (r.Wy() && rt.HasAssociatedSize);
            }
            else
            {
                instances = new List<InstanceEntry>();
            }
            
            // The placeholder keeps the default InstanceNo; its isNew flag is false when the list
            // was cut short and true when nothing was retrieved. The comparer and the display text
            // handler treat a row whose InstanceNo equals ResourceInstanceId.Empty as the
            // placeholder.
            if (this.retrievedInstances == RetrievedInstances.SomeInstances)
            {
                instances.Add(new InstanceEntry(false));
            }
            else if (this.retrievedInstances == RetrievedInstances.NoInstances)
            {
                instances.Add(new InstanceEntry(true));
            }

            // Holding the update handle makes gridView_SelectionChanged ignore the ClearSelection
            // and reselection below, so reloading rows does not push a stale selection into the
            // call stack selector.
            using (UpdateHandle handle = updateState.BeginUpdate())
            {
                this.gridView.BeginUpdate();
                this.gridView.ClearSelection();

                this.gridView.BeginDataUpdate();
                // Rows are sorted here because the grid's data controller skips sorting; the field
                // order comes from the grid's SortInfo, so clicking a header still changes the
                // displayed order.
                instances.Sort(new InstanceEntryComparer(GetSortedFields()));
                instanceStore.rt(instances);
                this.gridView.EndDataUpdate();

                // Restores the selection captured above, matched by instance id, against the new
                // row objects.
                if (instanceNos != null)
                    SelectByInstanceIds(instanceNos);

                gcSize.Visible = hasSize;
                this.gridView.EndUpdate();
            }

            // Runs after the update handle is released; otherwise the IsUpdating check in
            // UpdateCallStackSelection would skip it, or with r.WO() false it would do nothing.
            if (this.requestStackDetailsAfterLoad)
                UpdateCallStackSelection(false);
        }

        private void UpdateStatusVisibility()
        {
            this.labelStatus.Visible = !string.IsNullOrEmpty(this.StatusText);
        }

        /// <summary>
        /// Shows the truncation label only when a resource is set and either the list was cut short
        /// or extra text is pending; otherwise hides it. For example, with totalInstancesCount
        /// 12345 the first sentence reads as the top 2,000 of 12,345 instances, with separators
        /// from Culture.E. It relies on UpdateSortedInstances having set retrievedInstances first.
        /// </summary>
        private void UpdateInstanceTruncatedMessage()
        {
            if (retrievedInstances != RetrievedInstances.AllInstances ||
                this.instanceTruncatedMessage != null)
            {
                if (comparedResource != null)
                {
                    StringBuilder text = new StringBuilder();
                    if (retrievedInstances != RetrievedInstances.AllInstances)
                    {
                        text.AppendFormat(Culture.E, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
                            MaxInstances, totalInstancesCount);
                    }                    
                    if (instanceTruncatedMessage != null)
                    {
                        // A newline separates the extra text from the truncation sentence only
                        // when both are present.
                        if (text.Length > 0)
                            text.Append(Environment.NewLine);
                        text.Append(this.instanceTruncatedMessage);
                    }

                    this.labelTruncated.Text = text.ToString();
                    this.labelTruncated.Visible = true;
                    return;
                }
            }
            this.labelTruncated.Visible = false;
        }

        public string StatusText
        {
            get { return this.labelStatus.Text; }
            // Null or empty text hides the status label; any other text shows it over the call
            // stack list.
            set
            {
                this.labelStatus.Text = value;
                UpdateStatusVisibility();
            }
        }

        /// <summary>
        /// Pushes the call stack selector's current entry into the grid selection. It runs when
        /// forced, or when r.WO() is true and no other update is in progress. With a selected
        /// entry, the rows whose call stacks match it to the selector's depth O are selected.
        /// Without one, SelectByCallStack(null, 0) matches nothing, so the grid selection ends up
        /// cleared.
        /// </summary>
        private void UpdateCallStack(bool mustUpdate)
        {
            if ( mustUpdate || (r.WO() && !updateState.IsUpdating ))
            {
                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack selectedEntry;
                int listBoxRowCount;
                // The handle stops the grid's SelectionChanged handler from sending the new
                // selection straight back to the selector.
                using (UpdateHandle handle = updateState.BeginUpdate())
                {
                    selectedEntry = CallStackSelector.SelectedEntry;

                    // Checked again so that a forced call still leaves the grid alone when r.WO()
                    // is false.
                    if (r.WO())
                    {
                        if (selectedEntry != null)
                        {
                            listBoxRowCount = CallStackSelector.O;                            
                            SelectByCallStack(selectedEntry.CallStack, listBoxRowCount);
                        }
                        else
                        {
                            SelectByCallStack(null, 0);
                        }
                    }

                    this.StatusText = null;
                }
                // The selection now follows the selector, so no re-resolve is needed after the
                // next reload.
                this.requestStackDetailsAfterLoad = false;
            }
        }

        /// <summary>
        /// Reverse direction of UpdateCallStack: maps the grid selection to a call stack selector
        /// entry and a status message. The flag is set before the switch and cleared only for
        /// NoSelection, so after the other outcomes the next UpdateDetails recomputes the mapping
        /// against the reloaded rows.
        /// </summary>
        private void UpdateCallStackSelection(bool mustUpdate)
        {
            if (mustUpdate || (r.WO() && !updateState.IsUpdating))
            {
                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack selectedEntry;
                CallStackSelectionState selectionState;
                using (UpdateHandle handle = updateState.BeginUpdate())
                {
                    selectionState = GetSelectedCallStack(out selectedEntry);
                    this.requestStackDetailsAfterLoad = true;
                    switch (selectionState)
                    {
                        case CallStackSelectionState.SingleCallStack:
                            this.StatusText = ProfilerTexts.s;
                            break;
                        case CallStackSelectionState.MultipleCallStacks:
                            this.StatusText = ProfilerTexts.vU;
                            break;
                        case CallStackSelectionState.NoSelection:
                            this.StatusText = null;
                            this.requestStackDetailsAfterLoad = false;
                            break;
                        case CallStackSelectionState.CallStackFound:
                            this.StatusText = null;
                            break;
                    }
                    // selectedEntry is non-null only for CallStackFound, so a multi-stack or
                    // unmatched selection clears the selector's entry.
                    CallStackSelector.SelectedEntry = selectedEntry;
                }
            }
        }

        /// <summary>
        /// Classifies the selected rows by call stack. Rows whose instance lookup returns null are
        /// skipped. Stacks are compared by reference, and the first one that differs gives
        /// MultipleCallStacks at once. If one stack is shared, CallStackSelector.tu looks it up: a
        /// hit gives CallStackFound with that entry, a miss stays SingleCallStack. For example,
        /// three rows with stacks A, A and B give MultipleCallStacks and a null entry.
        /// </summary>
        private CallStackSelectionState GetSelectedCallStack(out GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack selectedEntry)
        {
            selectedEntry = null;
            CallStackSelectionState selectionState = CallStackSelectionState.NoSelection;
            object[] selectedRows = this.gridControl.sr();
            if (selectedRows.Length > 0)
            {
                CallStack callStack = null;
                selectionState = CallStackSelectionState.SingleCallStack;
                foreach (InstanceEntry entry in selectedRows)
                {
                    ResourceInstanceBase instance = this.s.GetResourceInstance(entry.InstanceNo);
                    if (instance != null)
                    {
                        // A null stack before any non-null one leaves callStack null, so the next
                        // instance's stack is taken; a null after a non-null stack counts as a
                        // different stack.
                        if (callStack == null)
                        {
                            callStack = instance.CallStack;
                        }
                        else if (!object.ReferenceEquals(callStack, instance.CallStack))
                        {
                            selectionState = CallStackSelectionState.MultipleCallStacks;
                            callStack = null;
                            break;
                        }
                    }
                }

                // If no selected instance had a stack, the state stays SingleCallStack with a null
                // entry.
                if (callStack != null)
                {
                    selectedEntry = CallStackSelector.tu(callStack);
                    if (selectedEntry != null)
                        selectionState = CallStackSelectionState.CallStackFound;
                }
            }
            return selectionState;
        }

        /// <summary>
        /// Replaces the grid selection with every row whose instance passes the filter, then
        /// scrolls so the first selected visible row is at the top. The try/finally makes sure
        /// EndSelection runs even if the filter throws, so the view is not left in selection mode.
        /// </summary>
        internal void SelectInstances(Predicate<ResourceInstanceBase> filter)
        {
            this.gridView.BeginSelection();
            try
            {
                this.gridView.ClearSelection();

                // When this.C is null, the method only clears the selection.
                if (this.C != null)
                {
                    int firstSelectedIndex = int.MaxValue;
                    // Walks the data source by list index; GetRowHandle maps each index to the
                    // grid's row handle, and the visible index is negative for rows hidden by the
                    // auto filter row.
                    for (int i = 0; i < instanceStore.s; i++)
                    {
                        InstanceEntry entry = (InstanceEntry)instanceStore[i];
                        ResourceInstanceBase resourceInstance = this.s.GetResourceInstance(entry.InstanceNo);
                        if ((resourceInstance != null) && filter(resourceInstance))
                        {
                            int rowHandle = gridView.GetRowHandle(i);
                            
                            this.gridView.SelectRow(rowHandle);

                            int selectedIndex = gridView.GetVisibleIndex(rowHandle);
                            if (selectedIndex >= 0 && selectedIndex != DevExpress.XtraGrid.GridControl.InvalidRowHandle)
                                firstSelectedIndex = Math.Min(firstSelectedIndex, selectedIndex);
                        }
                    }

                    // int.MaxValue is the sentinel for no visible match, in which case the scroll
                    // position is left unchanged.
                    if (firstSelectedIndex != int.MaxValue)
                    {
                        this.gridView.TopRowIndex = firstSelectedIndex;
                    }
                }
            }
            finally
            {
                this.gridView.EndSelection();
            }
        }                           

        /// <summary>
        /// Selects the rows whose instance call stack equals callStack up to sortIndex frames.
        /// Frames are fetched only for a non-null stack; a null stack builds a filter that matches
        /// nothing, which clears the selection.
        /// </summary>
        internal void SelectByCallStack(CallStack callStack, int sortIndex)
        {
            CallStackFrame[] functions = null;
            if (callStack != null)
            {
                functions = this.C.GetCallStackFunctions(callStack);
            }
            // isWrappedCall is false here, so Matches uses CallStack.Equals with the depth and
            // never reads functions.
            CallStackFilter filter = new CallStackFilter(callStack, functions, sortIndex, false);

            SelectInstances(filter.Matches);
        }

        /// <summary>
        /// Each row is checked by a linear scan of the id array, so 2,000 rows against 2,000
        /// selected ids take up to 4,000,000 comparisons.
        /// </summary>
        internal void SelectByInstanceIds(ResourceInstanceId[] instanceNos)
        {
            InstanceIdFilter filter = new InstanceIdFilter(instanceNos);
            SelectInstances(filter.Matches);
        }

        /// <summary>
        /// Fills the two info panels for snapshot comparison: live counts, their deltas and
        /// allocation totals in the main panel, and new/removed counts and size range in the
        /// details panel. r.Wy() switches every field to its Associated variant. Byte and size
        /// fields appear only when the resource has a size of the chosen kind; with no resource
        /// they all appear.
        /// </summary>
        private void AddComparisonFields(InfoBuilder mainInfo, InfoBuilder detailsInfo)
        {
            bool showSize = true;
            bool associated = r.Wy();
            ComparedResourceInfo rt = this.comparedResource;
            if (rt != null)
            {
                if (associated)
                    showSize = rt.HasAssociatedSize;
                else
                    showSize = rt.Resource.IsMemoryResource;
            }

            mainInfo.Hs(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            mainInfo.Hs(associated ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount");
            if (showSize)
            {
                mainInfo.Hs(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
                mainInfo.Hs(associated ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount");
            }
            mainInfo.Hs(associated ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount");
            if (showSize)
            {
                mainInfo.Hs(associated ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount");
            }

            detailsInfo.Hs(associated ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount");
            detailsInfo.Hs(associated ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount");
            // Called after each group of detail fields, here after the new/removed pair and again
            // after the size pair.
            detailsInfo.wD();
            if (showSize)
            {
                detailsInfo.Hs(associated ? "AssociatedMaxSize" : "MaxSize");
                detailsInfo.Hs(associated ? "AssociatedMinSize" : "MinSize");
                detailsInfo.wD();
            }
        }

        /// <summary>
        /// Snapshot-only counterpart of AddComparisonFields: live count and bytes in the main panel
        /// and the size range in the details panel, with no deltas or allocation figures. It uses
        /// the same Associated and size rules.
        /// </summary>
        private void AddSnapshotFields(InfoBuilder mainInfo, InfoBuilder detailsInfo)
        {
            bool showSize = true;
            bool associated = r.Wy();
            ComparedResourceInfo rt = this.comparedResource;
            if (rt != null)
            {
                if (associated)
                    showSize = rt.HasAssociatedSize;
                else
                    showSize = rt.Resource.IsMemoryResource;
            }

            mainInfo.Hs(associated ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            if (showSize)
            {
                mainInfo.Hs(associated ? "AssociatedLiveBytesCount" : "LiveBytesCount");
            }
            // Uses the same showSize test as above; the size range goes to the details panel.
            if (showSize)
            {
                detailsInfo.Hs(associated ? "AssociatedMaxSize" : "MaxSize");
                detailsInfo.Hs(associated ? "AssociatedMinSize" : "MinSize");
                detailsInfo.wD();
            }
        }

        private void UpdateInfoControl()
        {
            ComparedResourceInfo rt = this.comparedResource;
            TimeSpan timeDelta = this.s.PrimarySnapshot.AccumulatedRuntime - this.s.ComparisonSnapshot.AccumulatedRuntime;
            ComparedFieldTextFormatter mainInfo = new ComparedFieldTextFormatter(rt, timeDelta, v, base.o);
            ComparedFieldTextFormatter detailsInfo = new ComparedFieldTextFormatter(rt, timeDelta, v, base.o);
            if (!I)
                AddComparisonFields(mainInfo, detailsInfo);
            else
                AddSnapshotFields(mainInfo, detailsInfo);

            this.infoControl.d = mainInfo.wI();
            this.infoControl.f = detailsInfo.wI();
            this.infoControl.s = mainInfo.wU();
            this.infoControl.C = detailsInfo.wU();
        }
        
        /// <summary>
        /// Full rebuild after a resource change. The info panel and instance ids are refreshed, the
        /// call stack selector is pointed at the resource, the New column is shown only when the
        /// data has new/removed information, and rows are capped and rebuilt. All of this runs
        /// inside one update handle. UpdateCallStack runs after the handle is released, because its
        /// IsUpdating check would otherwise skip it.
        /// </summary>
        private void UpdateTypeDetails()
        {
            GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo rt = this.comparedResource;
            try
            {
                this.requestStackDetailsAfterLoad = false;
                UpdateInfoControl();
                using (UpdateHandle handle = updateState.BeginUpdate())
                {
                    if (rt != null)
                    {
                        this.instanceNos = this.s.GetResourceInstances(rt.Resource);
                        CallStackSelector.Resource = rt;
                    }
                    else
                    {
                        this.instanceNos = null;
                        CallStackSelector.Resource = null;
                    }

                    gcNew.Visible = this.s.HasNewAndRemovedData;
                    // Must precede UpdateDetails, which reads topInstanceNos and
                    // retrievedInstances.
                    UpdateSortedInstances();
                    UpdateDetails(false);

                }
                if (r.WO())
                {
                    UpdateCallStack(false);
                }
            }
            catch (OutOfMemoryException outOfMem)
            {
                // With no resource the exception is rethrown. The fallback passes a null resource,
                // so a second OutOfMemoryException inside it propagates instead of recursing
                // again.
                if (rt == null)
                    throw;
                Logger.Error("OutOfMemoryException caught in UpdateTypeDetails for " + rt.FullName, outOfMem);
                ShowErrorMessage(null, "Not enough memory to retrieve Resource information.");
            }
            catch (Exception ex)
            {
                // Fatal exceptions are rethrown; any other exception is reported. The fallback to
                // an empty view runs only when a resource was set, so an error while showing
                // nothing does not recurse.
                if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                    throw;

                GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(ex);
                if (rt != null)
                    ShowErrorMessage(null, "An error occured while retrieving Resource information.");
            }
        }

		/// <summary>
		/// Chooses which instance ids become rows. A null list or up to 2,000 ids are used whole
		/// and marked AllInstances. Larger lists go to FilterResourceInstances with the grid's sort
		/// fields and, if the New column has a bool filter value, that filter too, so the kept
		/// subset matches the order and filter the user sees. For example, 5,000 ids sorted by Size
		/// descending keep at most the 2,000 largest.
		/// </summary>
		private void UpdateSortedInstances()
		{
			if ( this.instanceNos == null || this.instanceNos.Length <= MaxInstances )
			{
				this.topInstanceNos	= this.instanceNos;
				this.retrievedInstances		= RetrievedInstances.AllInstances;
			}
			else
			{
				var sortInfo = GetSortedFields();
                var filter = new ResourceInstancesFilter();
                filter.MaxInstances = MaxInstances;
                filter.SortedFields = sortInfo;

                var gridFilterInfo = gcNew.FilterInfo;
                // A null filter value on the New column, the third state of its check editor,
                // means no New filter is passed.
                if (gridFilterInfo != null && gridFilterInfo.Value is bool)
                {
                    filter.UseNewFilter = true;
                    filter.NewFilter = (bool)gridFilterInfo.Value;
                }

                this.topInstanceNos = this.s.FilterResourceInstances(this.instanceNos,
                    filter, out this.retrievedInstances, out this.totalInstancesCount);
			}
		}

		/// <summary>
		/// Maps the grid's sort columns, in priority order, to ResourceInstanceField entries, with
		/// direction copied from each column. For example, Size descending then Instance ascending
		/// gives [Size Descending, InstanceNo Ascending]. A column whose FieldName is not listed
		/// throws, so any new sortable column needs a case here and in InstanceEntryComparer.
		/// </summary>
		private ResourceInstanceFieldSortInfo[] GetSortedFields()
		{
			GridColumnSortInfoCollection gridSortInfoColl = this.gridView.SortInfo;

            var sortInfo = new List<ResourceInstanceFieldSortInfo>(gridSortInfoColl.Count);

            for (int j = 0; j < gridSortInfoColl.Count; j++)
            {
                var gridSortInfo = gridSortInfoColl[j];
                ResourceInstanceField field;
                bool isReverse = false;
                switch (gridSortInfo.Column.FieldName)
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
                    // The Identifier column holds each instance's UnmanagedInstanceId, so it maps
                    // to that field.
                    case "Identifier":
                        field = ResourceInstanceField.UnmanagedInstanceId;
                        break;
                    case "WrappedByCount":
                        field = ResourceInstanceField.WrapperCount;
                        break;
                    case "CreationContext":
                        field = ResourceInstanceField.CreationContext;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected field name in UpdateSortedInstances");
                }

                SortDirection direction;
                if (gridSortInfo.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending)
                {
                    direction = (!isReverse) ? SortDirection.Ascending : SortDirection.Descending;
                }
                else
                {
                    direction = (!isReverse) ? SortDirection.Descending : SortDirection.Ascending;
                }
                sortInfo.Add(new ResourceInstanceFieldSortInfo(field, direction));
            }
            return sortInfo.ToArray();
        }

        #region Event handlers
        protected override void OnPrimarySnapshotChanged(EventArgs e)
        {
            base.OnPrimarySnapshotChanged(e);
            // A snapshot change alters the time delta and figures but not the rows, so only the
            // info panel is rebuilt.
            UpdateInfoControl();
        }

        protected override void OnComparisonSnapshotChanged(EventArgs e)
        {
            base.OnComparisonSnapshotChanged(e);
            UpdateInfoControl();
        }

        protected override void OnSnapshotsCleared(EventArgs e)
        {
            base.OnSnapshotsCleared(e);
        }

        protected override void OnComparedResourceChanged(EventArgs e)
        {
            base.OnComparedResourceChanged(e);
            // A new resource needs new rows, figures and selector state, so the whole view is
            // rebuilt.
            UpdateTypeDetails();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the image collection created with it in InitializeComponent.
                if (components != null)
                {
                    components.Dispose();
                }                
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the info panel docked at the top, and a split container below with
        /// the instance grid and truncation label on one side and the call stack controls on the
        /// other. It sets up six grid columns bound by FieldName to InstanceEntry properties and
        /// hooks the display text, row style, New editor and creation context click handlers. Label
        /// texts set here are samples that runtime code replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceDetailsControl));
            this.infoControl = new InfoControl();
            this.checkHideZero = new System.Windows.Forms.CheckBox();
            this.labelSortStacks = new System.Windows.Forms.Label();
            this.labelStackDepth = new System.Windows.Forms.Label();
            this.groupCallStack = new System.Windows.Forms.GroupBox();
            this.panelCallStack = new System.Windows.Forms.Panel();
            this.progressRetrieving = new DevExpress.XtraEditors.ProgressBarControl();
            this.labelRetrieving = new DevExpress.XtraEditors.LabelControl();
            this.labelStatus = new DevExpress.XtraEditors.LabelControl();
            this.callStackList = new CallStackList();
            this.infoAllocationStacks = new InfoControl();
            this.gridControl = new InstanceGridControl();
            this.gridView = new InstanceGridView();
            this.gcNew = new GridColumn();
            this.riCheckNewInstance = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcCreationContext = new GridColumn();
            this.riComboCreationContext = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.gcInstance = new GridColumn();
            this.gcWrappedBy = new GridColumn();
            this.gcIdentifier = new GridColumn();
            this.gcSize = new GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.labelTruncated = new DevExpress.XtraEditors.LabelControl();
            this.comboStackDepth = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboSortStacks = new DevExpress.XtraEditors.ComboBoxEdit();
            this.instanceNavigator = new InstanceNavigator();
            this.groupCallStack.SuspendLayout();
            this.panelCallStack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressRetrieving.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboStackDepth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboSortStacks.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.C = "";
            this.infoControl.s = "Total instances: 123 etc.";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControl.w = false;
            this.infoControl.F = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.m = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(946, 26);
            this.infoControl.TabIndex = 4;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.I = new System.Windows.Forms.Padding(3);
            // 
            // checkHideZero
            // 
            this.checkHideZero.Checked = true;
            this.checkHideZero.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkHideZero.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkHideZero.Location = new System.Drawing.Point(311, 1);
            this.checkHideZero.Name = "checkHideZero";
            this.checkHideZero.Size = new System.Drawing.Size(182, 24);
            this.checkHideZero.TabIndex = 2;
            this.checkHideZero.Text = "Hide stacks with zero sort value";
            // 
            // labelSortStacks
            // 
            this.labelSortStacks.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSortStacks.Location = new System.Drawing.Point(3, 6);
            this.labelSortStacks.Name = "labelSortStacks";
            this.labelSortStacks.Size = new System.Drawing.Size(86, 18);
            this.labelSortStacks.TabIndex = 0;
            this.labelSortStacks.Text = "Sort stacks by:";
            // 
            // labelStackDepth
            // 
            this.labelStackDepth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelStackDepth.Location = new System.Drawing.Point(3, 37);
            this.labelStackDepth.Name = "labelStackDepth";
            this.labelStackDepth.Size = new System.Drawing.Size(100, 14);
            this.labelStackDepth.TabIndex = 3;
            this.labelStackDepth.Text = "Stack depth:";
            // 
            // groupCallStack
            // 
            this.groupCallStack.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.groupCallStack.Controls.Add(this.panelCallStack);
            this.groupCallStack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupCallStack.Location = new System.Drawing.Point(6, 58);
            this.groupCallStack.Name = "groupCallStack";
            this.groupCallStack.Padding = new System.Windows.Forms.Padding(6);
            this.groupCallStack.Size = new System.Drawing.Size(479, 426);
            this.groupCallStack.TabIndex = 5;
            this.groupCallStack.TabStop = false;
            this.groupCallStack.Text = "Call stack:";
            // 
            // panelCallStack
            // 
            this.panelCallStack.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCallStack.Controls.Add(this.progressRetrieving);
            this.panelCallStack.Controls.Add(this.labelRetrieving);
            this.panelCallStack.Controls.Add(this.labelStatus);
            this.panelCallStack.Controls.Add(this.callStackList);
            this.panelCallStack.Controls.Add(this.infoAllocationStacks);
            this.panelCallStack.Location = new System.Drawing.Point(7, 27);
            this.panelCallStack.Name = "panelCallStack";
            this.panelCallStack.Size = new System.Drawing.Size(463, 394);
            this.panelCallStack.TabIndex = 10;
            // 
            // progressRetrieving
            // 
            this.progressRetrieving.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressRetrieving.Location = new System.Drawing.Point(185, 156);
            this.progressRetrieving.Name = "progressRetrieving";
            this.progressRetrieving.Size = new System.Drawing.Size(100, 18);
            this.progressRetrieving.TabIndex = 6;
            // 
            // labelRetrieving
            // 
            this.labelRetrieving.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelRetrieving.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.labelRetrieving.Appearance.Options.UseBackColor = true;
            this.labelRetrieving.Location = new System.Drawing.Point(159, 141);
            this.labelRetrieving.Name = "labelRetrieving";
            this.labelRetrieving.Size = new System.Drawing.Size(142, 13);
            this.labelRetrieving.TabIndex = 5;
            this.labelRetrieving.Text = "Retrieving allocation stacks...";
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelStatus.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.labelStatus.Appearance.Options.UseBackColor = true;
            this.labelStatus.Appearance.Options.UseTextOptions = true;
            this.labelStatus.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelStatus.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelStatus.Location = new System.Drawing.Point(58, 169);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(354, 27);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.labelStatus.Visible = false;
            // 
            // callStackList
            // 
            this.callStackList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackList.r = false;
            this.callStackList.HorizontalScrollbar = true;
            this.callStackList.Location = new System.Drawing.Point(0, 0);
            this.callStackList.Name = "callStackList";
            this.callStackList.v = null;
            this.callStackList.Size = new System.Drawing.Size(463, 372);
            this.callStackList.TabIndex = 0;
            // 
            // infoAllocationStacks
            // 
            this.infoAllocationStacks.BackColor = System.Drawing.SystemColors.Info;
            this.infoAllocationStacks.C = "";
            this.infoAllocationStacks.s = "infoControl1 in allocation stacks";
            this.infoAllocationStacks.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoAllocationStacks.w = false;
            this.infoAllocationStacks.F = new System.Windows.Forms.Padding(1);
            this.infoAllocationStacks.Location = new System.Drawing.Point(0, 372);
            this.infoAllocationStacks.m = int.MaxValue;
            this.infoAllocationStacks.Name = "infoAllocationStacks";
            this.infoAllocationStacks.Size = new System.Drawing.Size(463, 22);
            this.infoAllocationStacks.TabIndex = 1;
            this.infoAllocationStacks.Text = "infoControl1 in allocation stacks";
            this.infoAllocationStacks.I = new System.Windows.Forms.Padding(3);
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
            this.gridControl.B = null;
            // 
            // gridView
            // 
            this.gridView.Columns.AddRange(new GridColumn[] {
            this.gcNew,
            this.gcCreationContext,
            this.gcInstance,
            this.gcWrappedBy,
            this.gcIdentifier,
            this.gcSize});
            this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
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
            this.gridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.gridView_CustomColumnDisplayText);
            this.gridView.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridView_RowStyle);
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
            this.riCheckNewInstance.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckNewInstance.Name = "riCheckNewInstance";
            this.riCheckNewInstance.PictureChecked = ((System.Drawing.Image)(resources.GetObject("i.PictureChecked")));
            this.riCheckNewInstance.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("i.PictureGrayed")));
            this.riCheckNewInstance.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("i.PictureUnchecked")));
            this.riCheckNewInstance.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.gcNew_EditValueChanging);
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
            this.riComboCreationContext.SmallImages = this.imageCollection;
            this.riComboCreationContext.Click += new System.EventHandler(this.repositoryItemImageComboBox_Click);
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("x.ImageStream")));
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
            this.splitContainerControl1.Panel1.Controls.Add(this.labelTruncated);
            this.splitContainerControl1.Panel1.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainerControl1.Panel1.ShowCaption = true;
            this.splitContainerControl1.Panel1.Text = "Resource instances";
            this.splitContainerControl1.Panel2.Controls.Add(this.comboStackDepth);
            this.splitContainerControl1.Panel2.Controls.Add(this.comboSortStacks);
            this.splitContainerControl1.Panel2.Controls.Add(this.instanceNavigator);
            this.splitContainerControl1.Panel2.Controls.Add(this.labelSortStacks);
            this.splitContainerControl1.Panel2.Controls.Add(this.labelStackDepth);
            this.splitContainerControl1.Panel2.Controls.Add(this.groupCallStack);
            this.splitContainerControl1.Panel2.Controls.Add(this.checkHideZero);
            this.splitContainerControl1.Panel2.ShowCaption = true;
            this.splitContainerControl1.Panel2.Text = "Allocation stacks";
            this.splitContainerControl1.Size = new System.Drawing.Size(946, 487);
            this.splitContainerControl1.SplitterPosition = 454;
            this.splitContainerControl1.TabIndex = 11;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // labelTruncated
            // 
            this.labelTruncated.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelTruncated.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelTruncated.Location = new System.Drawing.Point(3, 471);
            this.labelTruncated.Name = "labelTruncated";
            this.labelTruncated.Size = new System.Drawing.Size(448, 13);
            this.labelTruncated.TabIndex = 5;
            this.labelTruncated.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // comboStackDepth
            // 
            this.comboStackDepth.Location = new System.Drawing.Point(106, 30);
            this.comboStackDepth.Name = "comboStackDepth";
            this.comboStackDepth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboStackDepth.Size = new System.Drawing.Size(202, 20);
            this.comboStackDepth.TabIndex = 13;
            // 
            // comboSortStacks
            // 
            this.comboSortStacks.Location = new System.Drawing.Point(106, 3);
            this.comboSortStacks.Name = "comboSortStacks";
            this.comboSortStacks.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboSortStacks.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboSortStacks.Size = new System.Drawing.Size(202, 20);
            this.comboSortStacks.TabIndex = 12;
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
            this.instanceNavigator.Name = "instanceNavigator";
            this.instanceNavigator.Size = new System.Drawing.Size(202, 20);
            this.instanceNavigator.TabIndex = 11;
            this.instanceNavigator.TabStop = true;
            this.instanceNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.instanceNavigator.TextStringFormat = "N/A of 12,345";
            // 
            // ResourceDetailsControl
            // 
            this.Controls.Add(this.splitContainerControl1);
            this.Controls.Add(this.infoControl);
            this.Name = "ResourceDetailsControl";
            this.Size = new System.Drawing.Size(946, 513);
            this.groupCallStack.ResumeLayout(false);
            this.panelCallStack.ResumeLayout(false);
            this.panelCallStack.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressRetrieving.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckNewInstance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riComboCreationContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.comboStackDepth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboSortStacks.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Handles the ProfilerCommands.e command. It collects the real instance ids of the rows
        /// from gridControl.sr() and does nothing when there are none. With exactly one id, the
        /// rows from gridControl.sa() form the list and that id is focused. With more, the selected
        /// ids form the list and the focused grid row is used when it holds a real instance,
        /// otherwise the first id. The focused id and list are then passed to ResourceViewer.u.
        /// </summary>
        private void nodeCommandManager_ProcessCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerCommands.e)
            {
                e.Handled = true;

                var allInstanceHandles = this.gridControl.sr();
                ResourceInstanceId[] allRows = GetInstanceIds(allInstanceHandles);
                if (allRows.Length > 0)
                {
                    ResourceInstanceId[] includedRows;
                    ResourceInstanceId focusedInstance;
                    if (allRows.Length == 1)
                    {
                        ResourceInstanceId[] excludedRows = GetInstanceIds(this.gridControl.sa());
                        focusedInstance = allRows[0];
                        includedRows = excludedRows;
                    }
                    else
                    {                        
                        includedRows = allRows;
                        InstanceEntry focusedEntry = this.gridControl.t as InstanceEntry;
                        // The focused row may be the placeholder or not an InstanceEntry, so the
                        // first listed id is the fallback.
                        if ((focusedEntry != null) && (focusedEntry.InstanceNo != ResourceInstanceId.Empty))
                            focusedInstance = focusedEntry.InstanceNo;
                        else
                            focusedInstance = includedRows[0];
                    }

                    ResourceViewer.u(focusedInstance, 
                        new g.InstanceListSource(includedRows), true, true);
                }
            }
        }

        /// <summary>
        /// Extracts the real instance ids from grid rows, skipping anything that is not an
        /// InstanceEntry and the placeholder's Empty id. The first pass counts and the second
        /// fills, so the array has exactly the needed length; rows for instances 5, a placeholder
        /// and 9 give [5, 9].
        /// </summary>
        private static ResourceInstanceId[] GetInstanceIds(object[] selectedRows)
        {
            int count = 0;
            foreach (object row in selectedRows)
            {
                InstanceEntry entry = row as InstanceEntry;
                if ((entry != null) && (entry.InstanceNo != ResourceInstanceId.Empty))
                    count++;
            }
            ResourceInstanceId[] rows = new ResourceInstanceId[count];
            count = 0;
            foreach (object row in selectedRows)
            {
                InstanceEntry entry = row as InstanceEntry;
                if ((entry != null) && (entry.InstanceNo != ResourceInstanceId.Empty))
                    rows[count++] = entry.InstanceNo;
            }            
            return rows;
        }

        /// <summary>
        /// Saves the resource, its details source and the call stack selector's index, hide-zero
        /// flag, depth and sort field, so RestoreViewState can rebuild the same view later.
        /// </summary>
        internal g.IInstanceSelection CaptureViewState()
        {
            ControlViewState result = new ControlViewState();
            result.ProfilerData = this.comparedResource;
            result.detailsSource = ResourceSelector.n;
            result.selectedIndex = CallStackSelector.SelectedIndex;
            result.hideZeroSortStacks = CallStackSelector.HideZeroSortStacks;
            result.stackDepth = CallStackSelector.O;
            result.sortField = CallStackSelector.CurrentSortField;
            return result;
        }

        /// <summary>
        /// Inverse of CaptureViewState; any other IInstanceSelection type throws ArgumentException.
        /// The saved resource is looked up again in the current data through
        /// this.s.GetComparedResource, and a miss clears the resource. Selector settings are
        /// applied between BeginUpdate and EndUpdate. The selected index is set afterwards, so it
        /// refers to the list as rebuilt under the restored sort and depth.
        /// </summary>
        internal void RestoreViewState(g.IInstanceSelection viewState)
        {
            ControlViewState resourceDetailState = viewState as ControlViewState;
            if (resourceDetailState == null)
                throw new ArgumentException("Invalid viewState", "viewState");

            ComparedResourceInfo newResource = this.s.GetComparedResource(
                resourceDetailState.ProfilerData != null ? resourceDetailState.ProfilerData.Resource : null);
            if (newResource != null )
                ResourceSelector.GM(newResource, resourceDetailState.detailsSource);
            else
                ResourceSelector.GM(null, null);

            CallStackSelector.BeginUpdate();
            CallStackSelector.CurrentSortField = resourceDetailState.sortField;
            CallStackSelector.HideZeroSortStacks = resourceDetailState.hideZeroSortStacks;
            CallStackSelector.O = resourceDetailState.stackDepth;
            CallStackSelector.EndUpdate();
            CallStackSelector.SelectedIndex = resourceDetailState.selectedIndex;
        }

        /// <summary>
        /// Makes the New check editor cycle through three states: null to true, true to false,
        /// false to null. UpdateSortedInstances and GetFilterDescription use a bool value as the
        /// New filter and treat null as no filter.
        /// </summary>
        private void gcNew_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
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
        /// The placeholder row shows ProfilerTexts.fA in the Instance column and blank text in
        /// every other column. Identifier values are shown as lowercase hex with a 0x prefix; for
        /// example, 255 becomes 0xff.
        /// </summary>
        private void gridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry entry = this.gridView.GetRow(e.RowHandle) as InstanceEntry;
            if ((entry != null) && (entry.InstanceNo == ResourceInstanceId.Empty))
            {                
                if (e.Column == gcInstance)
                    e.DisplayText = ProfilerTexts.fA;
                else
                    e.DisplayText = string.Empty;
            }
            else if ((e.Value != null) && (e.Column == this.gcIdentifier))
            {
                e.DisplayText = "0x" + ((ulong)e.Value).ToString("x", Culture.E);
            }
        }       

        /// <summary>
        /// Applies the call stack selector's current entry to the grid selection, as
        /// UpdateCallStack does, but with no update guard and without changing the status text or
        /// the request flag.
        /// </summary>
        private void toolShow_Update(object sender, EventArgs e)
        {
            GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack selectedEntry = CallStackSelector.SelectedEntry;
            if (selectedEntry != null)
            {
                int listBoxRowCount = CallStackSelector.O;
                SelectByCallStack(selectedEntry.CallStack, listBoxRowCount);
                return;
            }
            SelectByCallStack(null, 0);
        }

        private void gridView_RowStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowStyleEventArgs e)
        {
            int handle = e.RowHandle;
            // Negative handles belong to special rows such as the auto filter row, which keep
            // their default style.
            if (handle >= 0)
            {
                // Selected rows keep the selection colours; only unselected associated-memory rows
                // are greyed.
                if (!gridView.IsRowSelected(handle))
                {
                    InstanceEntry entry = this.gridView.GetRow(handle) as InstanceEntry;
                    if (entry != null && entry.IsAssociatedMemory)
                        e.Appearance.ForeColor = SystemColors.ControlDark;
                }
            }
        }

        private void repositoryItemImageComboBox_Click(object sender, EventArgs e)
        {
            DevExpress.XtraEditors.ImageComboBoxEdit combo = (DevExpress.XtraEditors.ImageComboBoxEdit)sender;
            // Moves to the next creation context on each click. Passing the last item wraps to 0.
            int index = (combo.SelectedIndex + 1);
            // With no current item SelectedIndex is -1, so the first click picks item 0.
            if (index >= combo.Properties.Items.Count)
            {
                index = 0;
            }
            combo.SelectedIndex = index;
        }

        private void radioHideZero_CheckedChanged(object sender, EventArgs e)
        {
            // Skipped while another update holds the guard; otherwise the grid selection is
            // refreshed from the call stack selector.
            if (!updateState.IsUpdating)
            {
                UpdateCallStack(false);                
            }
        }

        private void CallStackDetailsControl_RequestDetailsUpdate(object sender, g.EntriesUpdatedEventArgs<GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> e)
        {
            GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack newStack;
            // Acts only while a grid-driven selection is pending and rows are selected; it
            // re-resolves the entry against the refreshed selector, then calls e.qC(true).
            if (requestStackDetailsAfterLoad && GetSelectedCallStack(out newStack) != CallStackSelectionState.NoSelection)
            {
                UpdateCallStackSelection(false);
                e.qC(true);
            }
        }

        private void gridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            // Selection changes made by the control's own update paths are ignored here, which
            // breaks the loop between grid and selector.
            if (updateState.IsUpdating)
                return;

            UpdateCallStackSelection(false);
        }

        /// <summary>
        /// Outcome of GetSelectedCallStack. CallStackFound means all selected instances share one
        /// stack that the selector lists. SingleCallStack means a shared stack the selector does
        /// not list, or none at all. MultipleCallStacks means at least two different stacks.
        /// NoSelection means no rows are selected.
        /// </summary>
        private enum CallStackSelectionState
        {
            CallStackFound,
            NoSelection,
            SingleCallStack,
            MultipleCallStacks
        }

        /// <summary>
        /// One grid row; its property names are the FieldName values of the grid columns,
        /// GetSortedFields and GetColumnCaption, so renaming one breaks binding, sorting and
        /// captions. Real rows are filled from a resource instance in UpdateDetails.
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

            /// <summary>
            /// Placeholder row: only isNew is set, which tells the SomeInstances row (false) from
            /// the NoInstances row (true), and every other field keeps its default.
            /// </summary>
            internal InstanceEntry(bool isNew)
            {
                this.isNew = isNew;
            }

            public bool IsNew
            {
                get { return isNew; }
            }

            /// <summary>
            /// Exposed as an int so it matches the int values of the creation context image combo;
            /// GetFilterDescription casts the filter value back to CallContext.
            /// </summary>
            public int CreationContext
            {
                get { return (int)creationContext; }
            }

            public ResourceInstanceId InstanceNo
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

        /// <summary>
        /// Row predicate for call stack selection. Both the instance's stack and the target stack
        /// must be non-null, otherwise nothing matches. In the non-wrapped mode stacks are compared
        /// with CallStack.Equals to sortIndex frames; in the wrapped mode an instance matches if
        /// its stack contains the first target frame, and an empty frame array matches nothing.
        /// </summary>
        private sealed class CallStackFilter
        {
            private CallStack instance;
            private int sortIndex;
            private bool isWrappedCall;
            private CallStackFrame[] functions;

            internal CallStackFilter(CallStack instance, CallStackFrame[] functions, int sortIndex, bool isWrappedCall)
            {
                this.instance = instance;
                this.sortIndex = sortIndex;
                this.isWrappedCall = isWrappedCall;
                this.functions = functions;
            }

            internal bool Matches(ResourceInstanceBase instance)
            {
                CallStack instanceStack = instance.CallStack;
                if (instanceStack != null && this.instance != null)
                {
                    if (!this.isWrappedCall)
                    {
                        return instanceStack.Equals(this.instance, this.sortIndex);
                    }
                    else if (functions.Length > 0)
                    {
                        return instanceStack.Contains(functions[0]);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Row predicate matching instances whose id appears in the given array; a null array
        /// matches nothing.
        /// </summary>
        private sealed class InstanceIdFilter
        {
            private ResourceInstanceId[] instanceNos;

            internal InstanceIdFilter(ResourceInstanceId[] instanceNos)
            {
                this.instanceNos = instanceNos;
            }

            internal bool Matches(ResourceInstanceBase instance)
            {
                if (this.instanceNos == null)
                    return false;
                ResourceInstanceId id = instance.InstanceId;
                for (int i = 0; i < this.instanceNos.Length; i++)
                {
                    if (this.instanceNos[i] == id)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Orders rows by the sort fields in priority order, the first nonzero comparison winning
        /// and descending fields negating it. For example, with Size descending, sizes 100 and 40
        /// compare as 1, which becomes -1, so the larger row comes first. Fully equal rows return
        /// 0, and List.Sort is not stable, so their relative order may change between reloads.
        /// </summary>
        private sealed class InstanceEntryComparer : IComparer<InstanceEntry>
        {
            private ResourceInstanceFieldSortInfo[] instanceFields;

            internal InstanceEntryComparer(ResourceInstanceFieldSortInfo[] instanceFields)
            {
                this.instanceFields = instanceFields;
            }

            public int Compare(InstanceEntry x, InstanceEntry y)
            {
                ResourceInstanceId idx = x.InstanceNo;
                ResourceInstanceId idy = y.InstanceNo;

                // Don't sort zero row
                if (idx == ResourceInstanceId.Empty)
                {
                    // The Empty check runs before any field or direction is applied, so a
                    // placeholder sorts after every real row whatever the sort order, and two
                    // placeholders compare equal.
                    if (idy == ResourceInstanceId.Empty)
                        return 0;
                    else
                        return 1;
                }
                else if (idy == ResourceInstanceId.Empty)
                    return -1;

                for (int i = 0; i < instanceFields.Length; i++)
                {
                    var fieldSortInfo = instanceFields[i];
                    int compareResult;
                    switch (fieldSortInfo.Field)
                    {
                        case ResourceInstanceField.IsNew:
                            compareResult = x.IsNew.CompareTo(y.IsNew);
                            break;
                        case ResourceInstanceField.InstanceNo:
                            compareResult = idx.CompareTo(idy);
                            break;
                        case ResourceInstanceField.Size:
                            compareResult = x.Size.CompareTo(y.Size);
                            break;
                        case ResourceInstanceField.WrapperCount:
                            int iwx = x.WrappedByCount;
                            compareResult = iwx.CompareTo(y.WrappedByCount);
                            break;
                        case ResourceInstanceField.UnmanagedInstanceId:
                            compareResult = x.Identifier.CompareTo(y.Identifier);
                            break;
                        case ResourceInstanceField.CreationContext:
                            compareResult = x.CreationContext.CompareTo(y.CreationContext);
                            break;
                        default:
                            throw new InvalidOperationException("Unexpected field identifier");
                    }
                    if (compareResult != 0)
                    {
                        if (fieldSortInfo.Direction == SortDirection.Descending)
                            return -compareResult;
                        else
                            return compareResult;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Info panel formatter that overrides the text of the four allocation fields and leaves
        /// all other fields to InfoBuilder. With no resource these fields read "?". When this.P is
        /// true a count is divided by this.b.TotalSeconds: 1,200 allocated instances over 60 s
        /// gives 20 formatted with N2, while byte rates use N1. A zero-second span gives infinity
        /// or NaN before formatting.
        /// </summary>
        internal sealed class ComparedFieldTextFormatter : InfoBuilder
        {
            private GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo rt;

            public ComparedFieldTextFormatter(GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo rt,
                TimeSpan timeDelta, bool deltaValues, bool extendedValues) :
                base(rt, timeDelta, deltaValues, extendedValues)
            {
                this.rt = rt;
            }

            protected override string GetPlainFieldText(string fieldName, CultureInfo culture)
            {
                if (this.rt == null)
                    return "?";
                switch (fieldName)
                {
                    case "AllocatedInstancesCount":
                        if (this.P)
                            return NumberFormatter.I((double?)rt.AllocatedInstancesCount / this.b.TotalSeconds, "N2", culture);
                        else
                            return NumberFormatter.NN(rt.AllocatedInstancesCount, culture);
                    case "AllocatedBytesCount":
                        if (this.P)
                            return NumberFormatter.I((double?)rt.AllocatedBytesCount / this.b.TotalSeconds, "N1", culture);
                        else
                            return NumberFormatter.NO(rt.AllocatedBytesCount, culture);
                    case "AssociatedAllocatedInstancesCount":
                        if (this.P)
                            return NumberFormatter.I(((double?)rt.AssociatedAllocatedInstancesCount) / this.b.TotalSeconds, "N2", culture);
                        else
                            return NumberFormatter.NN(rt.AssociatedAllocatedInstancesCount, culture);
                    case "AssociatedAllocatedBytesCount":
                        if (this.P)
                            return NumberFormatter.I(((double?)rt.AssociatedAllocatedBytesCount) / this.b.TotalSeconds, "N1", culture);
                        else
                            return NumberFormatter.NO(rt.AssociatedAllocatedBytesCount, culture);
                }
                return base.GetPlainFieldText(fieldName, culture);
            }
        }

        /// <summary>
        /// Grid subclass that describes the active filters, chooses default sort directions and
        /// captions, and reloads rows on refresh. The filter text combines the New column's bool
        /// filter with the creation context int filter; for example, true with ManagedRuntime gives
        /// "Only show new managed runtime instances". It returns null when neither filter is set.
        /// </summary>
        private sealed class InstanceGridControl : GridControlBase
        {
            internal ResourceDetailsControl Owner;

            public override string GetFilterDescription(DevExpress.XtraGrid.Views.Base.ViewFilter filter)
            {
                bool hasNewFilter = false;
                bool showNew = false;
                DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo columnFilter = filter[this.Owner.gcNew];
                if (columnFilter != null && columnFilter.Filter.Value is bool)
                {
                    hasNewFilter = true;
                    showNew = (bool)columnFilter.Filter.Value;
                }

                columnFilter = filter[this.Owner.gcCreationContext];
                if (columnFilter != null && columnFilter.Filter.Value is int)
                {
                    CallContext callContext = (CallContext)(int)columnFilter.Filter.Value;
                    switch (callContext)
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
            /// New flag, wrapper count and size start descending on first click; the other columns
            /// start ascending.
            /// </summary>
            protected override DevExpress.Data.ColumnSortOrder GetDefaultSortOrder(string fieldName)
            {
                if (fieldName == "IsNew" || fieldName == "WrappedByCount" || fieldName == "Size")
                    return DevExpress.Data.ColumnSortOrder.Descending;
                return DevExpress.Data.ColumnSortOrder.Ascending;
            }

            /// <summary>
            /// Captions for the bound field names, kept in step with the column captions set in
            /// InitializeComponent; other names fall through to the base class.
            /// </summary>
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
                }
                return base.GetColumnCaption(fieldName);
            }

            public override string GetDisplayName(string fieldName)
            {
                return GetColumnCaption(fieldName);
            }

            /// <summary>
            /// Called after the grid refreshes its data, for example after a sort or filter change.
            /// The capped id set is recomputed under the new sort and filter, then the rows are
            /// rebuilt with the selection kept, in that order because UpdateDetails reads what
            /// UpdateSortedInstances writes.
            /// </summary>
            protected override void OnDataRefreshed(EventArgs e)
            {
                base.OnDataRefreshed(e);
                this.Owner.UpdateSortedInstances();
                this.Owner.UpdateDetails(true);
            }
        }

        /// <summary>
        /// Grid view whose data controller skips row sorting, so rows stay in the order
        /// UpdateDetails gives them while header clicks still update SortInfo for GetSortedFields
        /// to read.
        /// </summary>
        private sealed class InstanceGridView : GridViewBase
        {
            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                return new InstanceDataController();
            }

            private sealed class InstanceDataController : DevExpress.Data.GridDataController
            {
                /// <summary>
                /// Left empty so the controller never reorders rows itself.
                /// </summary>
                protected override void DoSortRows()
                {
                }
            }
        }
    }
}
