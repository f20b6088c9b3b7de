/*
 * Hosts a type-details panel that shows the instances of a type in a grid bound to m_instances,
 * next to dockable tabs for allocation stacks, shortest root paths, static fields and a graph of
 * instances that is built on demand. A presenter drives it through ITypeDetailsView,
 * ITypeDetailsViewActions and IHostedDetailsView: data arrives through SetInstances and the
 * operation-state objects, and user actions leave as the panel's own events (selection, filter,
 * layout, button clicks). The constructor must run InitializeComponent before it wraps the
 * designer controls in helper views. HostInit then supplies status targets, and InitRenderers
 * registers the cell renderers and the tooltip controller that Dispose later unhooks. The graph
 * panel is created the first time InstanceGraph or GraphStatusInfo is read, and only once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.UI
{
    public partial class TypeDetailsPanel : DocumentPanelUserControl,
        ITypeDetailsView, ITypeDetailsViewActions, IHostedDetailsView
    {
        /// <summary>
        /// Written to only by RestoreDockLayout, which records the maximized panel it is about to
        /// restore.
        /// </summary>
        static readonly ILogger logger = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.TypeDetailsControl");

        /// <summary>
        /// Grid view type used for instancesGridView; its owner back-reference is set by the panel
        /// constructor right after InitializeComponent.
        /// </summary>
        internal sealed class InstanceGridView : LayoutGridView
        {
            internal TypeDetailsPanel owner;

            protected override void OnColumnSortInfoCollectionChanged(System.ComponentModel.CollectionChangeEventArgs e)
            {
                base.OnColumnSortInfoCollectionChanged(e);
            }

            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                DevExpress.Data.BaseGridController dataController = base.CreateDataController();

                return dataController;
            }

            private sealed class NoSortDataController : DevExpress.Data.GridDataController
            {
                protected override void DoSortRows()
                {
                }
            }
        }

        /// <summary>
        /// The list the instance grid is actually bound to: the constructor replaces the designer's
        /// bsGridData source with it, SetInstances resets its contents, and SelectInstances walks
        /// it by list index and converts each index to a grid row handle.
        /// </summary>
        private FastBindingList<InstanceEntry> m_instances = new FastBindingList<InstanceEntry>();
        private CallStackView m_callStackView;
        private IBackgroundOperationsState m_instancesOperations;
        private TypeInfoDisplay m_typeInfoDisplay;
        /// <summary>
        /// Starts true; together with m_isFilterView it picks one of four base layout names in
        /// UpdateBaseLayoutName.
        /// </summary>
        private bool m_allocationStacksAvailable = true;
        private int m_rootKindColumnIndex;
        /// <summary>
        /// Created lazily by the TypeDetailsOperations getter, wrapping whatever Parent was at that
        /// first read (or the panel itself when it had no parent).
        /// </summary>
        private IBackgroundOperationsState m_typeDetailsOperations;
        private ToolTipController m_toolTipController;
        private StatusInfo m_instancesStatusInfo;
        /// <summary>
        /// Set on the first creation attempt even when the graph is not available, so availability
        /// is tested once; after a failed attempt m_instanceGraphView and m_graphCommands stay
        /// null.
        /// </summary>
        private bool m_graphPanelCreated;
        private IInstanceGraphView m_instanceGraphView;
        private InstanceGraphControl m_instanceGraphControl;
        private StatusInfo m_graphStatusInfo;
        private InstanceGraphCommands m_graphCommands;
        private bool m_isFilterView;

        public TypeDetailsPanel()
        {
            // Must come first: every helper object built below wraps a control that
            // InitializeComponent creates.
            InitializeComponent();

            m_callStackView = new CallStackView(m_callStackControl, stackNavigator, cmbStackSortBy, cmbStackDepth, hideZeroSortMetric, m_infoControlStack);
            m_stackLoadingOperations = new StackLoadingOperationsState(progressStackLoading, progressStackLoadingLabel, m_linkStackLoadingWaiting);
            m_instancesOperations = new ControlOperationsState(panelInstances);
            m_calculationOperations = new ProgressOperationsState(panelCalculationProgress, m_barStaticItemCalculationProgress, null, m_linkBackgroundAnalysisWaiting);
            m_typeInfoDisplay = new TypeInfoDisplay(m_infoControlInstances);

            // Replaces the designer binding to bsGridData, so rows come only from m_instances.
            instanceListControl.DataSource = m_instances;
            instancesGridView.owner = this;
            // The grid control's FilterChanged and the view's ColumnFilterChanged both re-raise
            // the panel's ColumnFilterChanged event.
            instanceListControl.FilterChanged += new EventHandler(OnInstanceListFilterChanged);

            // Replaces the designer's six string items with seven RootKindItem objects, so a
            // root-kind filter picked in the auto-filter row holds a RootKindItem that
            // GetInstancesFilter can turn back into RootFlags.
            riRootKindEdit.Items.Clear();
            riRootKindEdit.Items.AddRange(new object[]
            {
                new RootKindItem(RootFlags.None),
                new RootKindItem(RootFlags.RefCounted),
                new RootKindItem(RootFlags.Strong),
                new RootKindItem(RootFlags.Strong | RootFlags.RefCounted),
                new RootKindItem(RootFlags.Weak),
                new RootKindItem(RootFlags.Weak | RootFlags.RefCounted),
                new RootKindItem(RootFlags.Pinned)
            });

            m_rootKindColumnIndex = instancesColumnRootKind.VisibleIndex;
            // When the dock manager reloads a layout, the graph control is told its own layout
            // must be applied again.
            m_dockManager.LayoutLoaded += new EventHandler(OnDockManagerLayoutLoaded);
            // With the defaults (not a filter view, stacks available) this selects the
            // "TypeDetails" base layout.
            UpdateBaseLayoutName();
        }

        private void OnDockManagerLayoutLoaded(object sender, EventArgs e)
        {
            // Before the graph panel has been created there is nothing to reset.
            if (m_instanceGraphControl != null)
            {
                m_instanceGraphControl.GraphLayoutLoaded = false;
            }
        }

        /// <summary>
        /// Wraps the host status once per dock panel, so stack, root-path and instance messages are
        /// shown on their own panels. InstancesStatusInfo stays null until this has run.
        /// </summary>
        public override void HostInit(StatusInfo status)
        {
            base.HostInit(status);

            DockPanelStatusInfo stacksStatusInfo = new DockPanelStatusInfo(stacksDockPanel, status);
            m_callStackView.InitSync(stacksStatusInfo);

            DockPanelStatusInfo rootPathStatusInfo = new DockPanelStatusInfo(rootPathDockPanel, status);
            m_rootPathControl.InitSync(rootPathStatusInfo);

            m_instancesStatusInfo = new DockPanelStatusInfo(instancesDockPanel, status);
        }

        /// <summary>
        /// Builds the instance graph the first time it is needed and swaps it in for the "not
        /// available" label. When the control reports it is unavailable, the control is disposed
        /// and the label stays in place.
        /// </summary>
        void EnsureCreateGraphPanel()
        {
            if (m_graphPanelCreated)
            {
                return;
            }

            m_graphPanelCreated = true;

            InstanceGraphControl panelContents = new InstanceGraphControl();
            if (panelContents.IsAvailable())
            {
                m_instanceGraphControl = panelContents;
                m_instanceGraphView = panelContents.GraphView;
                // If no host status is set at this moment, m_graphStatusInfo stays null for good,
                // because the body of this method never runs again.
                if (StatusInfo != null)
                {
                    m_graphStatusInfo = new DockPanelStatusInfo(graphDockPanel, StatusInfo);
                }

                // The graph commands are bound to the command context of the graph's presenter;
                // Dispose disposes them together with the panel.
                m_graphCommands = new InstanceGraphCommands(((IGraphView)m_instanceGraphView).GetGraphPresenter().GetCommandContext());
                m_graphCommands.Attach(panelContents);
                panelContents.Dock = DockStyle.Fill;

                // Clear the graph panel from the "not available" label
                foreach (Control control in ListUtil.ToArray<Control>(graphPanelContainer.Controls))
                {
                    // The container's children are copied to an array first, because disposing a
                    // control removes it from its parent's Controls collection while that
                    // collection would still be enumerated.
                    control.Dispose();
                }

                graphPanelContainer.Controls.Add(panelContents);
                // Returns early so that the control that was just installed is not disposed by the
                // line below.
                return;
            }

            panelContents.Dispose();
        }

        /// <summary>
        /// Call once after construction. The grouped-instances control gets the same renderers, the
        /// issue and instance columns get getters that read from the grid rows, and the tooltip
        /// controller is shared with the grid. Dispose removes the GetActiveObjectInfo handler.
        /// </summary>
        internal void InitRenderers(AnalysisIssueRenderer issueRenderer, InstanceCellRenderer instanceRenderer, ToolTipController toolTipController)
        {
            m_groupedInstancesControl.InitRenderers(issueRenderer, instanceRenderer, toolTipController);
            issueRenderer.RegisterColumn(instancesColumnAnalysisIssue, new AnalysisIssuesGetter(GetAnalysisIssues));

            InstanceInfoGetter instanceInfoGetter = new InstanceInfoGetter(GetInstanceCellInfo);
            instanceRenderer.RegisterColumn(instancesColumnInstance, instanceInfoGetter);

            m_toolTipController = toolTipController;
            m_toolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler(OnToolTipGetActiveObjectInfo);
            instanceListControl.ToolTipController = toolTipController;
        }

        /// <summary>
        /// Supplies tooltips for cells in the instance grid only. The type column shows the full
        /// type name. The three flag columns show text only when the flag is set, so hovering the
        /// New cell of an instance that is not new shows nothing.
        /// </summary>
        void OnToolTipGetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == instanceListControl)
            {
                GridHitInfo hitInfo = instancesGridView.CalcHitInfo(e.ControlMousePosition);
                // Row handles below zero (the auto-filter row and group rows) are skipped, as are
                // points outside a data cell.
                if (hitInfo != null && hitInfo.InRowCell && hitInfo.RowHandle >= 0)
                {
                    InstanceEntry entry = instancesGridView.GetRow(hitInfo.RowHandle) as InstanceEntry;
                    if (entry != null)
                    {
                        string toolTip = null;
                        switch (hitInfo.Column.FieldName)
                        {
                            case "TypeName":
                                if (!string.IsNullOrEmpty(entry.FullTypeName))
                                {
                                    toolTip = entry.FullTypeName;
                                }
                                break;
                            case "IsNew":
                                if (entry.IsNew)
                                {
                                    toolTip = "New instance";
                                }
                                break;
                            case "IsDisposed":
                                if (entry.IsDisposed)
                                {
                                    toolTip = "Disposed instance";
                                }
                                break;
                            case "IsMemoryLeak":
                                if (entry.IsMemoryLeak)
                                {
                                    toolTip = "Potential memory leak instance";
                                }
                                break;
                        }

                        if (!string.IsNullOrEmpty(toolTip))
                        {
                            // The tooltip object is keyed by row handle and column, so moving to
                            // another cell counts as a new tooltip target.
                            e.Info = new ToolTipControlInfo(new CellToolTipInfo(hitInfo.RowHandle, hitInfo.Column, "cell"), toolTip);
                        }
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// Returns null when the session has no analysis result yet; otherwise the issues come from
        /// that result, looked up by the row's instance id.
        /// </summary>
        FoundAnalysisIssue[] GetInstanceIssues(InstanceEntry row)
        {
            AnalysisResult analysisResult = Session.AnalysisResult;
            if (analysisResult != null)
            {
                FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(row.InstanceId);
                return issues;
            }

            return null;
        }

        /// <summary>
        /// Each "not available" label is shown exactly when its text is non-empty; the two text
        /// properties call this after every change.
        /// </summary>
        void UpdateNotAvailableLabels()
        {
            lblCallStackNotAvailable.Visible = !string.IsNullOrEmpty(CallStackNotAvailableText);
            this.lblRootPathNotAvailable.Visible = !string.IsNullOrEmpty(this.RootPathNotAvailableText);
        }

        bool IHostedDetailsView.InstanceListVisible
        {
            get { return instanceListControl.Visible; }
            set { instanceListControl.Visible = value; }
        }

        InstanceEntry IHostedDetailsView.FocusedInstance
        {
            get { return (InstanceEntry)instanceListControl.FocusedRow; }
        }

        InstanceEntry[] IHostedDetailsView.GetSelectedInstances()
        {
            object[] rows = instanceListControl.GetSelectedRowObjects();
            // Each row object is cast to InstanceEntry; the order follows what the grid control
            // returns.
            return Array.ConvertAll<object, InstanceEntry>(rows, row => (InstanceEntry)row);
        }

        InstanceEntry[] IHostedDetailsView.GetVisibleInstances()
        {
            object[] rows = instanceListControl.GetVisibleRowObjects();
            return Array.ConvertAll<object, InstanceEntry>(rows, row => (InstanceEntry)row);
        }

        AnalysisResult IHostedDetailsView.AnalysisResult
        {
            get { return Session.AnalysisResult; }
            set { }
        }

        /// <summary>
        /// Reselects every row whose instance is still in the snapshot and matches the predicate,
        /// then scrolls to the highest match that is visible. For example, matches at visible
        /// indices 40 and 12 give TopRowIndex 12. Begin/EndSelection batch the changes into one
        /// selection update.
        /// </summary>
        void IHostedDetailsView.SelectInstances(Predicate<TypeInstanceId> predicate)
        {
            instancesGridView.BeginSelection();
            try
            {
                instancesGridView.ClearSelection();
                // Without a snapshot presenter the selection is only cleared.
                if (SnapshotPresenter != null)
                {
                    int topRowIndex = int.MaxValue;
                    for (int i = 0; i < m_instances.Count; i++)
                    {
                        InstanceEntry entry = m_instances[i];
                        TypeInstance instance = Snapshot.GetTypeInstance(entry.InstanceId);
                        if (instance != null && predicate(entry.InstanceId))
                        {
                            int rowHandle = instancesGridView.GetRowHandle(i);
                            instancesGridView.SelectRow(rowHandle);
                            int visibleIndex = instancesGridView.GetVisibleIndex(rowHandle);
                            // Matching rows that the current filter hides have a negative visible
                            // index; they are still selected but do not affect scrolling.
                            if (visibleIndex >= 0 && visibleIndex != int.MinValue)
                            {
                                topRowIndex = Math.Min(topRowIndex, visibleIndex);
                            }
                        }
                    }

                    // If no match is visible, topRowIndex is still int.MaxValue and the scroll
                    // position is left as it was.
                    if (topRowIndex != int.MaxValue)
                    {
                        instancesGridView.TopRowIndex = topRowIndex;
                    }
                }
            }
            finally
            {
                // In finally, so that the selection batch is closed even when the predicate
                // throws.
                instancesGridView.EndSelection();
            }
        }

        IBackgroundOperationsState ITypeDetailsView.InstancesOperations
        {
            get { return m_instancesOperations; }
        }

        IBackgroundOperationsState ITypeDetailsView.TypeDetailsOperations
        {
            get
            {
                if (m_typeDetailsOperations == null)
                {
                    m_typeDetailsOperations = new ControlOperationsState(Parent ?? this);
                }

                return m_typeDetailsOperations;
            }
        }

        bool ITypeDetailsView.SyncDetailsVisible
        {
            get { return m_buttonSyncDetails.Visible; }
            set { m_buttonSyncDetails.Visible = value; }
        }

        bool ITypeDetailsView.SyncRootPathVisible
        {
            get { return m_buttonSyncRootPath.Visible; }
            set { m_buttonSyncRootPath.Visible = value; }
        }

        IBackgroundOperationsState ITypeDetailsViewActions.CalculationOperations
        {
            get { return m_calculationOperations; }
        }

        string ITypeDetailsViewActions.CalculationText
        {
            get { return m_labelBackgroundCalculationPreview.Text; }
            set { m_labelBackgroundCalculationPreview.Text = value; }
        }

        UICommandBindingCollection IHostedDetailsView.CommandBindings
        {
            get { return UICommandManager.GetCommandBindings(instanceListControl); }
        }

        IInstanceGraphView ITypeDetailsView.InstanceGraph
        {
            // Reading this property triggers graph creation; it returns null when the graph is not
            // available.
            get
            {
                EnsureCreateGraphPanel();
                return m_instanceGraphView;
            }
        }

        StatusInfo ITypeDetailsView.GraphStatusInfo
        {
            get
            {
                EnsureCreateGraphPanel();
                return m_graphStatusInfo;
            }
        }

        StatusInfo ITypeDetailsView.InstancesStatusInfo
        {
            get { return m_instancesStatusInfo; }
        }

        /// <summary>
        /// Does not create the graph: it stays null until InstanceGraph or GraphStatusInfo has been
        /// read on a machine where the graph is available.
        /// </summary>
        IInstanceGraphCommands ITypeDetailsView.GraphCommands
        {
            get { return m_graphCommands; }
        }

        /// <summary>
        /// True if at least one of the two held columns is shown; the reachable variant below works
        /// the same way.
        /// </summary>
        bool IHostedDetailsView.HeldColumnsVisible
        {
            get { return instancesColumnHeldInstances.Visible || instancesColumnHeldBytes.Visible; }
        }

        bool IHostedDetailsView.ReachableColumnsVisible
        {
            get { return instancesColumnReachableInstances.Visible || instancesColumnReachableBytes.Visible; }
        }

        /// <summary>
        /// Turns the grid's current column filters into an InstancesFilter. Any part whose column
        /// has no filter, or a filter value of another type, comes out null. For example, picking
        /// the Weak root kind in the auto-filter row gives IncludeRoot = RootFlags.Weak, while the
        /// sort order comes from all sorted columns of the view.
        /// </summary>
        InstancesFilter IHostedDetailsView.GetInstancesFilter()
        {
            RootFlags? rootFilter = null;
            ColumnFilterInfo rootFilterInfo = instancesColumnRootKind.FilterInfo;
            if (rootFilterInfo != null && rootFilterInfo.Value is RootKindItem)
            {
                rootFilter = ((RootKindItem)rootFilterInfo.Value).Flags;
            }

            return new InstancesFilter
            {
                SortedFields = GridLayoutHelper.GetSortedFields(instancesGridView),
                IncludeNew = GetFilterValue<bool>(instancesColumnIsNew),
                IncludeDisposed = GetFilterValue<bool>(instancesColumnIsDisposed),
                IncludeMemLeak = GetFilterValue<bool>(instancesColumnIsLeak),
                IncludeRoot = rootFilter,
                ValuePattern = GetFilterObject<string>(instancesColumnValue)
            };
        }

        /// <summary>
        /// For value types: returns the filter value as a nullable, or null when no filter is set
        /// or the value has a different type. No exception is thrown for a mismatch.
        /// </summary>
        static T? GetFilterValue<T>(GridColumn column) where T : struct
        {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T)
            {
                return (T)filterInfo.Value;
            }

            return null;
        }

        /// <summary>
        /// Reference-type counterpart of GetFilterValue, used for the Value column's text pattern.
        /// </summary>
        static T GetFilterObject<T>(GridColumn column) where T : class
        {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T)
            {
                return (T)filterInfo.Value;
            }

            return null;
        }

        /// <summary>
        /// Reads and writes the IsNew column filter directly. true or false filter on that flag;
        /// null clears the filter.
        /// </summary>
        bool? IHostedDetailsView.NewInstancesFilter
        {
            get
            {
                ColumnFilterInfo filterInfo = instancesColumnIsNew.FilterInfo;
                if (filterInfo != null && filterInfo.Value is bool)
                {
                    return (bool)filterInfo.Value;
                }

                return null;
            }
            set
            {
                // Compared with the current filter first, so that assigning the same value does
                // not reassign FilterInfo.
                if (value != ((IHostedDetailsView)this).NewInstancesFilter)
                {
                    if (value.HasValue)
                    {
                        instancesColumnIsNew.FilterInfo = new ColumnFilterInfo(instancesColumnIsNew, value);
                        return;
                    }

                    instancesColumnIsNew.FilterInfo = null;
                }
            }
        }

        FastBindingList<InstanceEntry> ITypeDetailsViewActions.Instances
        {
            get { return m_instances; }
        }

        /// <summary>
        /// Replaces all rows and shows or hides the optional columns (new/removed, age, disposed,
        /// leak) according to the summary flags. All of this happens inside one suspended update,
        /// after which the selection is restored.
        /// </summary>
        void ITypeDetailsViewActions.SetInstances(IList instances, InstancesSummaryFlags summaryFlags)
        {
            // Captured before the reset, because resetting the list changes which row handles are
            // selected.
            bool firstRowSelected = instancesGridView.SelectedRowsCount == 1 && instancesGridView.IsRowSelected(0);

            using (instanceListControl.SuspendUpdates(instancesGridView))
            {
                instanceListControl.SetColumnAvailable(instancesColumnIsNew, summaryFlags.HasNewRemoved);
                instanceListControl.SetColumnAvailable(instancesColumnAge, summaryFlags.HasAge);
                instanceListControl.SetColumnAvailable(instancesColumnIsDisposed, summaryFlags.HasDisposed);
                instanceListControl.SetColumnAvailable(instancesColumnIsLeak, summaryFlags.HasMemLeak);
                instanceListControl.SummaryFlags = summaryFlags;
                m_instances.Reset(instances);
            }

            // If exactly row 0 was selected before, row 0 of the new data is selected, even when
            // it is a different instance now.
            if (firstRowSelected)
            {
                instancesGridView.ClearSelection();
                instancesGridView.SelectRows(0, 0);
                return;
            }

            // Keeps the selection from being empty while the list has rows.
            if (instancesGridView.SelectedRowsCount == 0 && instancesGridView.RowCount > 0)
            {
                instancesGridView.SelectRows(0, 0);
                return;
            }

            // Otherwise the selection survived the reset, and the lowest selected row handle is
            // scrolled into view; for example, with handles 7 and 3 selected, row 3 is made
            // visible.
            if (instancesGridView.SelectedRowsCount > 0)
            {
                int firstSelectedRow = int.MaxValue;
                foreach (int rowHandle in instancesGridView.GetSelectedRows())
                {
                    firstSelectedRow = Math.Min(firstSelectedRow, rowHandle);
                }

                instancesGridView.MakeRowVisible(firstSelectedRow);
            }
        }

        string ITypeDetailsViewActions.TruncatedText
        {
            get { return lblTruncated.Text; }
            set
            {
                lblTruncated.Text = value;
                // An empty text hides the truncation label, so the presenter hides it by assigning
                // an empty string.
                lblTruncated.Visible = lblTruncated.Text.Length != 0;
            }
        }

        /// <summary>
        /// True if any sort column is a reachable column, including secondary sorts, not only the
        /// first one.
        /// </summary>
        bool IHostedDetailsView.SortedByReachable
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in instancesGridView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if (fieldName == "ReachableInstancesCount" || fieldName == "ReachableBytesCount")
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same test as SortedByReachable, for the held-bytes and held-instances columns.
        /// </summary>
        bool IHostedDetailsView.SortedByHeld
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in instancesGridView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if (fieldName == "HeldBytesCount" || fieldName == "HeldInstancesCount")
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        bool ITypeDetailsView.AllocationStacksAvailable
        {
            get { return m_allocationStacksAvailable; }
            set
            {
                // Only a real change updates the layout name.
                if (m_allocationStacksAvailable != value)
                {
                    m_allocationStacksAvailable = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        IStaticFieldsView ITypeDetailsView.StaticFieldsView
        {
            get { return staticFieldsTree; }
        }

        /// <summary>
        /// Maps the two flags to a base layout name: filter view with stacks gives "FilterDetails",
        /// filter view without gives "FilterDetailsNoStack", and a type view gives "TypeDetails" or
        /// "TypeDetailsNoStack".
        /// </summary>
        void UpdateBaseLayoutName()
        {
            if (m_isFilterView)
            {
                m_dockManager.BaseLayoutName = m_allocationStacksAvailable ? "FilterDetails" : "FilterDetailsNoStack";
                return;
            }

            m_dockManager.BaseLayoutName = m_allocationStacksAvailable ? "TypeDetails" : "TypeDetailsNoStack";
        }

        /// <summary>
        /// Stores the ID of the maximized dock panel in user preferences, or an empty string when
        /// none is maximized, and then saves the dock layout. RestoreDockLayout reads the same
        /// preference.
        /// </summary>
        internal void SaveDockLayout()
        {
            UserPreferences preferences = ProfilerSettings.GetInstance().GetUserPreferences();
            DockPanel maximizedPanel = m_dockManager.MaximizedPanel;
            if (maximizedPanel != null)
            {
                preferences.TypeDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else
            {
                preferences.TypeDetails_MaximizedPanel = "";
            }

            m_dockManager.SaveLayout();
        }

        /// <summary>
        /// Only restores which panel is maximized; an empty preference means nothing is done. A
        /// malformed GUID string or a failed Maximize call is swallowed unless ExceptionManager
        /// classes the exception as fatal.
        /// </summary>
        internal void RestoreDockLayout()
        {
            logger.Info("Restoring ITypeDetailsView layout");
            UserPreferences preferences = ProfilerSettings.GetInstance().GetUserPreferences();
            string maximizedPanelId = preferences.TypeDetails_MaximizedPanel;
            logger.Info("Maximized panel" + maximizedPanelId);
            if (!string.IsNullOrEmpty(maximizedPanelId))
            {
                try
                {
                    m_dockManager.Maximize(new Guid(maximizedPanelId));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// This and the click handlers below re-raise under the panel's own events, with the panel
        /// as sender and EventArgs.Empty as arguments.
        /// </summary>
        void InstanceListSelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnButtonShowRootPathDetails_Click(object sender, System.EventArgs e)
        {
            ShowRootPathDetails?.Invoke(this, EventArgs.Empty);
        }

        void OnButtonShowDetails_Click(object sender, System.EventArgs e)
        {
            ShowDetails?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used by the three flag check editors, whose values cycle through three states: null,
        /// then true, then false, then back to null. In the auto-filter row this gives no filter,
        /// then flagged only, then unflagged only, which GetFilterValue later reads back.
        /// </summary>
        void OnComboColoredKindEdit_EditValueChanging(object sender, ChangingEventArgs e)
        {
            if (e.OldValue == null)
            {
                e.NewValue = true;
            }
            else if (((bool)e.OldValue) == true)
            {
                e.NewValue = false;
            }
            else
            {
                e.NewValue = null;
            }
        }

        void OnGridView1_ColumnFilterChanged(object sender, EventArgs e)
        {
            ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnInstanceListFilterChanged(object sender, EventArgs e)
        {
            ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A row with an empty instance id is a placeholder: it shows the localized empty-instance
        /// text in the Instance column and blanks in every other column. Non-empty values of
        /// string-typed instances are shown in quotes, so abc displays as "abc".
        /// </summary>
        void OnGridView1_CustomDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry entry = instancesGridView.GetRow(e.RowHandle) as InstanceEntry;
            if (entry != null)
            {
                if (entry.InstanceId == TypeInstanceId.Empty)
                {
                    if (e.Column == instancesColumnInstance)
                    {
                        e.DisplayText = Local.EmptyInstanceRowText;
                    }
                    else
                    {
                        e.DisplayText = "";
                    }
                }
                else if (e.Column == this.instancesColumnValue &&
                    !string.IsNullOrEmpty(e.Value as string) &&
                    entry.Type.CorElementType == Metadata.Managed.CorElementType.String)
                {
                    e.DisplayText = "\"" + e.Value + "\"";
                }
            }
        }

        /// <summary>
        /// Handles only placeholder rows and null values; any other pair leaves e.Handled false, so
        /// the grid's default comparison applies. Example: sorting descending with row2 as
        /// placeholder sets Result to -1, which is flipped to 1, and the grid's implicit reversal
        /// makes it -1 again, so the placeholder still sorts last.
        /// </summary>
        void gridView1_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            InstanceEntry row1 = e.RowObject1 as InstanceEntry;
            InstanceEntry row2 = e.RowObject2 as InstanceEntry;

            if (row1 != null && row2 != null)
            {
                if (row1.InstanceId == TypeInstanceId.Empty)
                {
                    // Default newItem row last in sorting.
                    if (row2.InstanceId == TypeInstanceId.Empty)
                    {
                        e.Result = 0;
                    }
                    else
                    {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if (row2.InstanceId == TypeInstanceId.Empty)
                {
                    // Default newItem row last in sorting.
                    e.Result = -1;
                    e.Handled = true;
                }
                else if (e.Value1 == null)
                {
                    // Nulls last in sorting.
                    if (e.Value2 == null)
                    {
                        e.Result = 0;
                    }
                    else
                    {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if (e.Value2 == null)
                {
                    // Nulls last in sorting.
                    e.Result = -1;
                    e.Handled = true;
                }
            }

            if (e.Handled)
            {
                if (e.SortOrder == DevExpress.Data.ColumnSortOrder.Descending)
                {
                    // The result of comparison is being reversed implicitly in case of descending sorting.
                    // Specify that user-defined comparison result (e.Result) has the same (inverted) sorting order.
                    e.Result = -e.Result;
                }
            }
        }

        /// <summary>
        /// Raised when the call-stack Show details button is clicked; the button starts disabled,
        /// and ShowDetailsButtonVisible enables it.
        /// </summary>
        public event EventHandler ShowDetails;

        public event EventHandler ShowRootPathDetails;

        public event EventHandler SyncDetails;

        public event EventHandler SyncRootPath;

        public event EventHandler ColumnFilterChanged;

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised on every Layout event of the instance grid view.
        /// </summary>
        public event EventHandler GridLayoutChanged;

        /// <summary>
        /// Raised only through RaisePanelActivated, which the hosting code calls; the deactivated
        /// event works the same way.
        /// </summary>
        public event EventHandler PanelActivated;

        public event EventHandler PanelDeactivated;

        public ICallStackView CallStackView
        {
            get { return m_callStackView; }
        }

        public IBackgroundOperationsState StackLoadingOperations
        {
            get { return m_stackLoadingOperations; }
        }

        IInfoControl ITypeDetailsView.InstancesInfoControl
        {
            get { return m_infoControlInstances; }
        }

        ITypeInfoDisplay ITypeDetailsView.TypeInfo
        {
            get { return m_typeInfoDisplay; }
        }

        public IRootPathView RootPathView
        {
            get { return m_rootPathControl.RootPathView; }
        }

        public IBackgroundOperationsState RootPathOperations
        {
            get { return m_rootPathControl.BackgroundOperations; }
        }

        /// <summary>
        /// The panel implements ITypeDetailsViewActions itself, so the same object is returned.
        /// </summary>
        ITypeDetailsViewActions ITypeDetailsView.ViewActions
        {
            get { return this; }
        }

        IGroupedInstancesView ITypeDetailsView.GroupedInstancesView
        {
            get { return m_groupedInstancesControl; }
        }

        /// <summary>
        /// Shows or hides the group-by-type check box. The check box is bound to GroupByType of the
        /// settings binding source and updates on each property change.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Grouping
        {
            get { return chkGroupByType.Visible; }
            set { chkGroupByType.Visible = value; }
        }

        /// <summary>
        /// Switching between a filter view and a type view selects a different pair of dock layout
        /// names.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFilterView
        {
            get { return m_isFilterView; }
            set
            {
                if (m_isFilterView != value)
                {
                    m_isFilterView = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        IInstanceFormatter ITypeDetailsViewActions.InstanceFormatter
        {
            get { return instanceListControl.InstanceFormatter; }
            set { instanceListControl.InstanceFormatter = value; }
        }

        /// <summary>
        /// Despite its name, this toggles Enabled: the button is always shown and is greyed out
        /// when the value is false.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDetailsButtonVisible
        {
            get { return m_buttonShowDetails.Enabled; }
            set { m_buttonShowDetails.Enabled = value; }
        }
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowRootPathDetailsButtonVisible
        {
            get { return m_buttonShowRootPathDetails.Enabled; }
            set { m_buttonShowRootPathDetails.Enabled = value; }
        }

        /// <summary>
        /// Assigning the text also shows or hides the label, so an empty string hides it.
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CallStackNotAvailableText
        {
            get { return lblCallStackNotAvailable.Text; }
            set
            {
                lblCallStackNotAvailable.Text = value;
                UpdateNotAvailableLabels();
            }
        }

        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RootPathNotAvailableText
        {
            get { return lblRootPathNotAvailable.Text; }
            set
            {
                lblRootPathNotAvailable.Text = value;
                UpdateNotAvailableLabels();
            }
        }

        void gridView1_Layout(object sender, EventArgs e)
        {
            GridLayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaisePanelActivated()
        {
            PanelActivated?.Invoke(this, EventArgs.Empty);
        }

        internal void RaisePanelDeactivated()
        {
            PanelDeactivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the Root kind auto-filter cell the combo whose items the constructor replaced with
        /// RootKindItem objects, so filter values picked there are RootKindItem instances.
        /// </summary>
        void OnViewGridControl_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column == instancesColumnRootKind && e.RowHandle == GridControl.AutoFilterRowHandle)
            {
                e.RepositoryItem = riRootKindEdit;
            }
        }

        void itemAllStackTrace_Click(object sender, EventArgs e)
        {
        }

        void OnButtonSyncDetails_Click(object sender, System.EventArgs e)
        {
            SyncDetails?.Invoke(this, EventArgs.Empty);
        }

        void OnButtonSyncRootPath_Click(object sender, System.EventArgs e)
        {
            SyncRootPath?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adapter for the AnalysisIssuesGetter delegate registered in InitRenderers; it casts the
        /// row to InstanceEntry before the issue lookup.
        /// </summary>
        FoundAnalysisIssue[] GetAnalysisIssues(object row)
        {
            return GetInstanceIssues(row as InstanceEntry);
        }

        /// <summary>
        /// Builds the data the instance-column renderer needs from a grid row. It returns null for
        /// placeholder rows with an empty id and for rows that are not InstanceEntry objects.
        /// </summary>
        InstanceCellInfo GetInstanceCellInfo(object row)
        {
            InstanceEntry entry = row as InstanceEntry;
            if (entry != null && entry.InstanceId != TypeInstanceId.Empty)
            {
                return new InstanceCellInfo
                {
                    InstanceId = entry.InstanceId,
                    HeldInstances = entry.HeldInstances,
                    ReachableInstances = entry.ReachableInstances,
                    AnalysisIssues = GetInstanceIssues(entry)
                };
            }

            return null;
        }
    }
}
