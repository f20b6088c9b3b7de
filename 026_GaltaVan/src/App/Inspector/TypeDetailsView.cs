/*
 * Runs the type-details screen of a memory profiler. It shows a grid of instances with three-state
 * filter columns, panes for allocation stacks, root paths and static field values, and a graph
 * pane created on demand, all inside docked panels. The constructor lets the designer build the
 * controls, then wraps several of them in helper objects and points the grid at an internal
 * instance list. A presenter drives the screen through the interface members: LoadState attaches
 * the presenter and its settings, ReplaceInstances hands over new rows, and GetGridViewFilter
 * reads the column filters back. Clicks, selection, filter and layout changes come back to the
 * presenter as parameterless events.
 */
namespace App.Inspector
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using DevExpress.XtraBars.Docking;
    using Framework;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.UI;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class TypeDetailsView : ProfilerViewBase, ITypeDetailsView, IInstancesPresenter, IInstancesView
    {
        /// <summary>
        /// Rows shown by the grid. It becomes the grid's data source in the constructor, and
        /// SelectInstances treats positions in this list as list indices for GetRowHandle.
        /// </summary>
        private InstanceEntryList<InstanceEntry> instancesList;
        private CallStackController callStackController;
        private u.IInstanceSource instancesOverlay;
        private InfoBarUpdater infoBarUpdater;
        /// <summary>
        /// Starts as true. Together with filterLayoutMode it picks which of the four base layout
        /// names UpdateLayoutName applies.
        /// </summary>
        private bool stackLayoutEnabled;
        /// <summary>
        /// Taken from gcRootKind right after the designer runs, so it holds the designer's visible
        /// index of 6.
        /// </summary>
        private int rootKindVisibleIndex;
        /// <summary>
        /// Created on first read of ITypeDetailsView.ViewHost and reused after that.
        /// </summary>
        private u.IInstanceSource hostOverlay;
        private DevExpress.Utils.ToolTipController toolTipController;
        private Subview instancesSubview;
        /// <summary>
        /// Set on the first LoadGraphPanel call even when the graph cannot be created, so a failed
        /// attempt is never repeated.
        /// </summary>
        private bool graphPanelLoaded;
        private u.IAnalysisContext analysisContext;
        private GraphControlPanel graphControlPanel;
        private Subview graphSubview;
        private AnalysisGraphHost graphHost;
        /// <summary>
        /// Switches UpdateLayoutName to the Filter* layout names. It only changes through the
        /// FilterLayoutMode property, which reapplies the name.
        /// </summary>
        private bool filterLayoutMode;

        private static readonly GaltaVan.Diagnostics.ILogger Log = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.TypeDetailsControl");

        public event EventHandler ShowDetailsRequested;

        public event EventHandler ShowPathDetailsRequested;

        public event EventHandler SyncDetailsRequested;

        public event EventHandler SyncPathsRequested;

        public event EventHandler FilterChanged;

        public event EventHandler SelectionChanged;

        public event EventHandler LayoutChanged;

        public event EventHandler DataRefreshed;

        public event EventHandler ViewRefreshed;

        /// <summary>
        /// The order matters. The list and flag are set first, the designer controls come next, and
        /// the helpers are built after that because each one receives controls that
        /// InitializeComponent creates.
        /// </summary>
        public TypeDetailsView()
        {
            instancesList = new InstanceEntryList<InstanceEntry>();
            this.stackLayoutEnabled = true;

            this.InitializeComponent();

            // The stack controller gets the list box, navigator, depth and sort combos, the
            // zero-value checkbox and the bottom info banner, so the allocation-stacks pane is
            // driven through it.
            this.callStackController = new CallStackController(this._callStacksBox, this.stackNavigator, this.comboStackDepth, this.comboSortBy, this.hideZeroSortValueEdit, this._callStackInfoControlComponent);
            cA = new ProgressTracker(this.loadingStacksProgressBar, this.callStackLoadingLabel, this.waitingForStacksLinkLabel);
            this.instancesOverlay = new ProgressOverlay(this.instancesPanel);
            this.ci = new ProgressStatusPresenter(this.infoPanelCalcSize, this.progressBarSizeCalc, (DevExpress.XtraEditors.LabelControl)null, this.waitingForCalcLinkLabel);
            this.infoBarUpdater = new InfoBarUpdater(this.infoControlComponent);

            // This replaces the designer's binding to instancesBindingSource, so the grid shows
            // instancesList rather than the typed binding source.
            this.dataGrid.DataSource = this.instancesList;
            this.gridView.ParentView = this;
            // Filter changes reported by the grid control itself are sent to the same
            // FilterChanged event that gridView_ColumnFilterChanged raises.
            this.dataGrid.Y += new EventHandler(dataGrid_FilterChanged);

            // The designer's plain string items are replaced with RootFlagsItem objects. A value
            // picked in the Root kind filter is then a RootFlagsItem, which is the only type
            // GetGridViewFilter turns into IncludeRoot.
            this.riRootKindEdit.Items.Clear();
            riRootKindEdit.Items.AddRange(new object[]
            {
                new RootFlagsItem(RootFlags.None), 
                new RootFlagsItem(RootFlags.RefCounted), 
                new RootFlagsItem(RootFlags.Weak), 
                new RootFlagsItem(RootFlags.Weak | RootFlags.RefCounted), 
                new RootFlagsItem(RootFlags.Pinned), 
                new RootFlagsItem(RootFlags.Pinned | RootFlags.RefCounted), 
                new RootFlagsItem(RootFlags.Static)
            });
            this.rootKindVisibleIndex = this.gcRootKind.VisibleIndex;

            // UpdateLayoutName runs last. With filterLayoutMode false and stackLayoutEnabled true
            // it sets the base layout name to "TypeDetails".
            fillDockManager1.LayoutLoaded += new EventHandler(fillDockManager1_LayoutLoaded);
            UpdateLayoutName();
        }

        /// <summary>
        /// Runs each time the dock manager loads a layout. It does nothing until LoadGraphPanel has
        /// stored a working graph panel.
        /// </summary>
        void fillDockManager1_LayoutLoaded(object sender, EventArgs e)
        {
            if (this.graphControlPanel != null)
            {
                this.graphControlPanel.Y = false;
            }
        }

        /// <summary>
        /// Each docked pane is paired with the target in its own PanelBinding. The stacks and
        /// root-path bindings go straight to their controls, and the instances binding is kept and
        /// returned by ShortestPathsResult.
        /// </summary>
        public override void BindTarget(Subview target)
        {
            base.BindTarget(target);
            PanelBinding stacksBinding = new PanelBinding(this.dockAllocationStacks, target);
            this.callStackController.cE(stacksBinding);
            PanelBinding rootPathsBinding = new PanelBinding(this.dockRootPaths, target);
            this.rootPathView.sq(rootPathsBinding);

            this.instancesSubview = new PanelBinding(this.dockTypeInstances, target);
        }

        /// <summary>
        /// Builds the graph pane on first use. If the panel reports it can run, the panel, its
        /// analysis context, a binding and a graph host are stored. If not, the panel is disposed
        /// and the fields stay null, so AnalysisSource, AnalysisTarget and GraphHost return null
        /// and the designer's "not available" label stays visible.
        /// </summary>
        private void LoadGraphPanel()
        {
            if (graphPanelLoaded)
            {
                return;
            }
            graphPanelLoaded = true;

            GraphControlPanel graphPanel = new GraphControlPanel();
            if (graphPanel.DA())
            {
                this.graphControlPanel = graphPanel;

                this.analysisContext = graphPanel.M;

                // When the base member tested here is null, graphSubview stays null even though
                // the graph panel itself is created.
                if (base.x != null)
                {
                    this.graphSubview = new PanelBinding(this.dockInstancesGraph, base.x);
                }

                graphHost = new AnalysisGraphHost(((u.Hn)analysisContext).NN().cl());
                graphHost.MS(graphPanel);

                graphPanel.Dock = DockStyle.Fill;

                // The container's current children, including the not-available label, are
                // disposed before the graph panel is added, so only the graph is left in the pane.
                foreach (Control ctrl in global::Support.CollectionUtilities.II<Control>(this.dockInstancesGraph_Container.Controls))
                    ctrl.Dispose();
                this.dockInstancesGraph_Container.Controls.Add(graphPanel);
                return;
            }

            graphPanel.Dispose();
        }

        /// <summary>
        /// Links the view to shared services. The Analysis Issue column gets its issues from
        /// GetAnalysisIssueOfRow, the Instance column gets cell tooltip data from
        /// GetCellToolTipData, and the tooltip controller, which Dispose unsubscribes from again,
        /// supplies tooltips for the other grid cells.
        /// </summary>
        internal void InitializeDependencies(PM analysisColumns, SelectionModel2 selectionModel, DevExpress.Utils.ToolTipController controller)
        {
            this.instanceListView.sx(analysisColumns, selectionModel, controller);
            analysisColumns.NC(this.gcAnalysisIssue, new Pd(this.GetAnalysisIssueOfRow));
            ToolTipInfoProvider toolTipProvider = new ToolTipInfoProvider(GetCellToolTipData);
            selectionModel.wL(this.gcInstance, toolTipProvider);
            this.toolTipController = controller;
            this.toolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler(ToolTipControllerGetActiveObjectInfo);
            this.dataGrid.ToolTipController = controller;
        }

        /// <summary>
        /// Supplies tooltips for data cells of four columns only. Negative row handles, such as the
        /// auto-filter row, are skipped. A flag column gets text only when its flag is set, and the
        /// Type column shows the full type name when one exists. Keying the info on row handle and
        /// column makes the tooltip follow the cell.
        /// </summary>
        void ToolTipControllerGetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {

            if (e.SelectedControl == dataGrid)
            {
                GridHitInfo hitInfo = gridView.CalcHitInfo(e.ControlMousePosition);
                if (hitInfo != null)
                {
                    if (hitInfo.InRowCell && hitInfo.RowHandle >= 0)
                    {
                        InstanceEntry entry = gridView.GetRow(hitInfo.RowHandle) as InstanceEntry;
                        if (entry != null)
                        {
                            string txt = null;
                            switch (hitInfo.Column.FieldName)
                            {
                                case "TypeName":
                                    if (!String.IsNullOrEmpty(entry.FullTypeName))
                                        txt = entry.FullTypeName;
                                    break;
                                case "IsNew":
                                    if (entry.IsNew)
                                        txt = "New instance";
                                    break;
                                case "IsDisposed":
                                    if (entry.IsDisposed)
                                        txt = "Disposed instance";
                                    break;
                                case "IsMemoryLeak":
                                    if (entry.IsMemoryLeak)
                                        txt = "Potential memory leak instance";
                                    break;
                            }

                            if (!String.IsNullOrEmpty(txt))
                            {
                                e.Info = new ToolTipControlInfo(new CellToolTipInfo(hitInfo.RowHandle, hitInfo.Column, "cell"), txt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// co has to be assigned before the hex checkbox is set. Changing Checked raises
        /// hexadecimalCheckBox_CheckedChanged, which writes through co. Clearing both hidden
        /// messages hides their labels. Binding the settings source connects the Group by type
        /// checkbox to the presenter's GroupByType setting.
        /// </summary>
        internal void LoadState(TypeDetailsPresenter presenter)
        {
            base.QN(presenter.f);
            co = presenter;
            this.dataGrid.Mt(this.gridView, base.G, CommandIds.k, LayoutMode.Center);
            stackHiddenMessage = null;
            rootPathHiddenMessage = null;
            settingsBindingSource.DataSource = presenter.Settings;
            showHexFieldValuesCheckBox.Checked = co.R.ShowHexFields;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// Returns null when no analysis result is available, so rows then show no analysis issue.
        /// </summary>
        private FoundAnalysisIssue[] GetAnalysisIssues(InstanceEntry entry)
        {           
            AnalysisResult res = base.F.G;
            if (res != null)
            {
                FoundAnalysisIssue[] issues = res.GetInstanceIssues(entry.InstanceId);
                return issues;
            }
            return null;
        }

        /// <summary>
        /// A label is shown only when its message is non-empty. Both null and "" hide it.
        /// </summary>
        private void UpdateVisibility()
        {
            this.stackHiddenLabel.Visible = !String.IsNullOrEmpty(stackHiddenMessage);
            this.rootPathHiddenLabel.Visible = !String.IsNullOrEmpty(rootPathHiddenMessage);
        }

        bool IInstancesView.IsGridVisible
        {
            get
            {
                return dataGrid.Visible;
            }
            set
            {
                dataGrid.Visible = value;
            }
        }

        InstanceEntry IInstancesView.FocusedEntry
        {
            get
            {
                return (InstanceEntry)dataGrid.o;
            }
        }

        /// <summary>
        /// Each selected row object is cast to InstanceEntry, and the array keeps the order the
        /// grid returns.
        /// </summary>
        InstanceEntry[] IInstancesView.GetSelectedInstances()
        {
            object[] objs = this.dataGrid.OA();
            return Array.ConvertAll<object, InstanceEntry>(objs,
                                                           delegate(object rowObj)
                                                           {
                                                               return (InstanceEntry)rowObj;
                                                           });
        }

        InstanceEntry[] IInstancesView.GetFocusedInstances()
        {
            object[] objs = this.dataGrid.OP();
            return Array.ConvertAll<object, InstanceEntry>(objs,
                                                           delegate(object rowObj)
                                                           {
                                                               return (InstanceEntry)rowObj;
                                                           });
        }

        AnalysisResult IInstancesView.AnalysisResult2
        {
            get
            {
                return base.F.G;
            }
            set
            {
            }
        }

        /// <summary>
        /// Selects every row whose entry still resolves to a type instance and matches the
        /// predicate, then scrolls to the top-most selected visible row. For example, matches at
        /// visible indices 7 and 3 give TopRowIndex 3. Rows with a negative visible index, or no
        /// match at all, leave the scroll position unchanged. The old selection is cleared even
        /// when the base member tested below is null.
        /// </summary>
        void IInstancesView.SelectInstances(Predicate<GaltaVan.Profiler.Memory.TypeInstanceId> instanceIdPredicate)
        {
            this.gridView.BeginSelection();
            try
            {
                this.gridView.ClearSelection();

                if (base.Y != null)
                {
                    int topRowIndex = Int32.MaxValue;

                    for (int i = 0; i < instancesList.M; i++)
                    {
                        InstanceEntry entry = this.instancesList[i];

                        TypeInstance instance = base.h.GetTypeInstance(entry.InstanceId);
                        if ((instance != null) && instanceIdPredicate(entry.InstanceId))
                        {
                            int rowHandle = this.gridView.GetRowHandle(i);
                            this.gridView.SelectRow(rowHandle);
                            int index = this.gridView.GetVisibleIndex(rowHandle);
                            if ((index >= 0) && (index != Int32.MinValue))
                                topRowIndex = Math.Min(topRowIndex, index);
                        }
                    }

                    if (topRowIndex != Int32.MaxValue)
                    {
                        this.gridView.TopRowIndex = topRowIndex;
                    }
                }
            }
            finally
            {
                // This sits in finally so the batched selection update always ends, even if the
                // predicate throws.
                this.gridView.EndSelection();
            }
        }

        u.IInstanceSource ITypeDetailsView.InstancesOverlay
        {
            get { return instancesOverlay; }
        }

        /// <summary>
        /// The overlay covers the parent control, or this view when there is no parent yet. Once
        /// created it is kept, even if the parent changes later.
        /// </summary>
        u.IInstanceSource ITypeDetailsView.ViewHost
        {
            get
            {
                if (hostOverlay == null)
                {
                    hostOverlay = new ProgressOverlay(base.Parent ?? this);
                }
                return hostOverlay;
            }
        }

        bool ITypeDetailsView.SyncVisible
        {
            get { return this.syncStacksButton.Visible; }
            set { this.syncStacksButton.Visible = value; }
        }

        bool ITypeDetailsView.ShowDetailsVisible
        {
            get { return this.rootPathsSyncButton.Visible; }
            set { this.rootPathsSyncButton.Visible = value; }
        }

        u.IInstanceSource IInstancesPresenter.HostControl
        {
            get { return this.ci; }
        }

        string IInstancesPresenter.InfoText
        {
            get { return calcSizeLabel.Text; }
            set { calcSizeLabel.Text = value; }
        }

        UICommandBindingCollection IInstancesView.CommandBindings
        {
            get { return UICommandManager.GetCommandBindings(dataGrid); }
        }

        /// <summary>
        /// Reading this property or AnalysisTarget creates the graph pane on first use. Both return
        /// null when the graph is unavailable.
        /// </summary>
        u.IAnalysisContext ITypeDetailsView.AnalysisSource
        {
            get
            {
                LoadGraphPanel();
                return analysisContext;
            }
        }

        Subview ITypeDetailsView.AnalysisTarget
        {
            get
            {
                LoadGraphPanel();
                return graphSubview;
            }
        }

        Subview ITypeDetailsView.ShortestPathsResult
        {
            get { return instancesSubview; }
        }

        IDockedView ITypeDetailsView.GraphHost
        {
            get { return graphHost; }
        }

        /// <summary>
        /// Checks whether the held columns are visible, while HasHeldSort checks whether the grid
        /// is actually sorted by them.
        /// </summary>
        bool IInstancesView.HasHeldSortActive
        {
            get
            {
                return this.gcHeldInstances.Visible ||
                    this.gcHeldBytes.Visible;
            }
        }

        bool IInstancesView.HasReachableSortActive
        {
            get
            {
                return this.gcReachableInstances.Visible ||
                    this.gcReachableBytes.Visible;
            }
        }

        /// <summary>
        /// Converts the grid's column filters into an InstancesFilter. Any column without a filter,
        /// or with a value of an unexpected type, gives null. For example, when only the New filter
        /// holds true, IncludeNew is true and IncludeDisposed, IncludeMemLeak, IncludeRoot and
        /// ValuePattern are null.
        /// </summary>
        InstancesFilter IInstancesView.GetGridViewFilter()
        {
            RootFlags? rootKind = null;

            ColumnFilterInfo columnFilter = gcRootKind.FilterInfo;
            if ((columnFilter != null) && (columnFilter.Value is RootFlagsItem))
            {
                rootKind = ((RootFlagsItem)columnFilter.Value).s;
            }

            return new InstancesFilter
            {
                SortedFields = SummaryNodeBase.ip(gridView),
                IncludeNew = GetCheckEnumValue<bool>(gcIsNew),
                IncludeDisposed = GetCheckEnumValue<bool>(gcIsDisposed),
                IncludeMemLeak = GetCheckEnumValue<bool>(gcIsMemLeak),
                IncludeRoot = rootKind,
                ValuePattern = GetFilterValue<String>(gcValue)
            };
        }

        /// <summary>
        /// Used for the bool flag columns. It returns the filter value only when it has exactly
        /// type E, and null otherwise.
        /// </summary>
        private static Nullable<E> GetCheckEnumValue<E>(GridColumn column) where E : struct
        {
            ColumnFilterInfo columnFilter = column.FilterInfo;
            if ((columnFilter != null) && (columnFilter.Value is E))
            {
                return (E)columnFilter.Value;
            }
            else
                return null;
        }

        private static X GetFilterValue<X>(GridColumn column) where X : class
        {
            ColumnFilterInfo columnFilter = column.FilterInfo;
            if ((columnFilter != null) && (columnFilter.Value is X))
            {
                return (X)columnFilter.Value;
            }
            else
                return null;
        }

        bool? IInstancesView.HasNewFilter
        {
            get
            {
                ColumnFilterInfo info = gcIsNew.FilterInfo;
                if ((info != null) && info.Value is Boolean)
                    return (bool)info.Value;
                else
                    return null;
            }
            // The filter is written only when the requested value differs from the current one.
            // Null removes the column filter, and true or false installs it.
            set
            {
                bool? oldValue = ((IInstancesView)this).HasNewFilter;
                if (value != oldValue)
                {
                    if (value.HasValue)
                        gcIsNew.FilterInfo = new ColumnFilterInfo(gcIsNew, value);
                    else
                        gcIsNew.FilterInfo = null;
                }
            }
        }

        InstanceEntryList<InstanceEntry> IInstancesPresenter.InstanceEntries
        {
            get { return this.instancesList; }
        }

        /// <summary>
        /// The single-selection check is taken before the rows change, because replacing the rows
        /// changes what is selected. The column updates, flags and new list are all applied inside
        /// the grid's update scope.
        /// </summary>
        void IInstancesPresenter.ReplaceInstances(IList newInstances, GaltaVan.Profiler.Memory.InstancesSummaryFlags instancesFlags)
        {
            bool onlyOneSelected = (this.gridView.SelectedRowsCount == 1) && (this.gridView.IsRowSelected(0));

            using (dataGrid.MC(this.gridView))
            {
                dataGrid.KM(gcIsNew, instancesFlags.HasNewRemoved);
                dataGrid.KM(gcAge, instancesFlags.HasAge);
                dataGrid.KM(gcIsDisposed, instancesFlags.HasDisposed);
                dataGrid.KM(gcIsMemLeak, instancesFlags.HasMemLeak);

                dataGrid.Flags = instancesFlags;

                this.instancesList.aa(newInstances);
            }

            // Afterwards, a previous selection of only the first row is restored to the first row.
            // An empty selection on a non-empty grid selects the first row. Any other selection
            // scrolls its smallest row handle into view.
            if (onlyOneSelected)
            {
                this.gridView.ClearSelection();
                this.gridView.SelectRows(0, 0);
            }
            else if ((this.gridView.SelectedRowsCount == 0) && (this.gridView.RowCount > 0))
            {
                this.gridView.SelectRows(0, 0);
            }
            else if (this.gridView.SelectedRowsCount > 0)
            {
                int topRow = Int32.MaxValue;
                foreach (int index in this.gridView.GetSelectedRows())
                {
                    topRow = Math.Min(topRow, index);
                }
                this.gridView.MakeRowVisible(topRow);
            }            
        }

        /// <summary>
        /// Setting an empty string also hides the note label, so the note shows only when there is
        /// text.
        /// </summary>
        string IInstancesPresenter.StatusText
        {
            get { return instancesNote.Text; }
            set
            {
                instancesNote.Text = value;
                instancesNote.Visible = instancesNote.Text.Length != 0;
            }
        }

        /// <summary>
        /// True when any sorted column is one of the two reachable columns, whatever their
        /// visibility. HasHeldSort below does the same for the held columns.
        /// </summary>
        bool IInstancesView.HasReachableSort
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in this.gridView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if (fieldName == "ReachableInstancesCount" || fieldName == "ReachableBytesCount")
                        return true;
                }
                return false;
            }
        }

        bool IInstancesView.HasHeldSort
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in this.gridView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if (fieldName == "HeldBytesCount" || fieldName == "HeldInstancesCount")
                        return true;
                }
                return false;
            }
        }

        bool ITypeDetailsView.StackLayoutEnabled
        {
            get { return this.stackLayoutEnabled; }
            set
            {
                if (this.stackLayoutEnabled != value)
                {
                    this.stackLayoutEnabled = value;
                    UpdateLayoutName();
                }
            }
        }

        IFieldValuesView ITypeDetailsView.ViewFields
        {
            get { return this.staticFieldsTree; }
        }

        /// <summary>
        /// Picks one of four layout names. For example, filter mode on with stacks disabled gives
        /// "FilterDetailsNoStack", and both off gives "TypeDetailsNoStack".
        /// </summary>
        private void UpdateLayoutName()
        {
            if (this.filterLayoutMode)
            {
                fillDockManager1.BaseLayoutName = this.stackLayoutEnabled ? "FilterDetails" : "FilterDetailsNoStack";
                return;
            }
            fillDockManager1.BaseLayoutName = this.stackLayoutEnabled ? "TypeDetails" : "TypeDetailsNoStack";
        }

        /// <summary>
        /// Stores the ID of the maximized panel as a string, or "" when none is maximized, so
        /// RestoreLayout can maximize it again. Then the dock layout is saved.
        /// </summary>
        internal void SaveLayoutState()
        {
            UserPreferences preferences = ProfileSettings.LR().LW();
            DockPanel maximizedPanel = fillDockManager1.MaximizedPanel;
            if (maximizedPanel != null)
            {
                preferences.TypeDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else
            {
                preferences.TypeDetails_MaximizedPanel = "";
            }
            fillDockManager1.SaveLayout();
        }

        /// <summary>
        /// Only maximizes the remembered panel. A bad ID string or a failure to maximize is
        /// swallowed unless ExceptionManager rates it fatal, and then the layout simply stays
        /// unmaximized.
        /// </summary>
        internal void RestoreLayout()
        {
            Log.Info("Restoring ITypeDetailsView layout");
            UserPreferences preferences = ProfileSettings.LR().LW();
            string maximizedPanelId = preferences.TypeDetails_MaximizedPanel;
            Log.Info("Maximized panel" + maximizedPanelId);
            if (!String.IsNullOrEmpty(maximizedPanelId))
            {
                try
                {
                    fillDockManager1.Maximize(new Guid(maximizedPanelId));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Brings the checkbox back in line with the presenter's hex setting after the base class
        /// refreshes.
        /// </summary>
        protected override void RefreshHexOption(EventArgs e)
        {
            base.RefreshHexOption(e);
            showHexFieldValuesCheckBox.Checked = co.R.ShowHexFields;
        }

        /// <summary>
        /// The tooltip controller comes from outside through InitializeDependencies, so its handler
        /// is removed here. The graph host exists only if LoadGraphPanel succeeded.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.toolTipController != null)
                {
                    this.toolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler(ToolTipControllerGetActiveObjectInfo);
                }

                if (this.graphHost != null)
                    this.graphHost.Dispose();
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This and the other handlers below raise their event with EventArgs.Empty only when
        /// something is subscribed.
        /// </summary>
        void gridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        private void detailsButtonInstances_Click(object sender, EventArgs e)
        {
            if (ShowPathDetailsRequested != null)
                ShowPathDetailsRequested(this, EventArgs.Empty);
        }

        private void detailsButton_Click(object sender, EventArgs e)
        {
            if (ShowDetailsRequested != null)
                ShowDetailsRequested(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cycles the check cells through three states: null, then true, then false, then null
        /// again. In the auto-filter row this gives a no-filter state next to the two filter values
        /// that GetCheckEnumValue reads.
        /// </summary>
        private void riCheck_EditValueChanging(object sender, ChangingEventArgs e)
        {
            if (e.OldValue == null)
                e.NewValue = true;
            else if ((bool)e.OldValue == true)
                e.NewValue = false;
            else
                e.NewValue = null;
        }

        void gridView_ColumnFilterChanged(object sender, EventArgs e)
        {
            if (FilterChanged != null)
                FilterChanged(this, EventArgs.Empty);
        }

        void dataGrid_FilterChanged(object sender, EventArgs e)
        {
            if (FilterChanged != null)
                FilterChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rows with an empty instance ID are placeholders. They show a fixed text in the Instance
        /// column and blanks in every other column. Non-empty string values are quoted, so abc is
        /// shown as "abc".
        /// </summary>
        private void gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            InstanceEntry ent = gridView.GetRow(e.RowHandle) as InstanceEntry;
            if (ent != null)
            {
                if (ent.InstanceId == TypeInstanceId.Empty)
                {
                    if (e.Column == gcInstance)
                        e.DisplayText = DisplayStrings.Di;
                    else
                        e.DisplayText = "";
                    return;
                }
                if ((e.Column == gcValue) && (!String.IsNullOrEmpty(e.Value as String)) && 
                    ent.Type.CorElementType == CorElementType.String)
                {
                    e.DisplayText = "\""+e.Value+"\"";
                }
            }
        }

        /// <summary>
        /// Keeps placeholder rows, and then rows with null values, after normal rows. For example,
        /// with ascending order, a placeholder e1 against a real e2 gives 1, so e1 comes later.
        /// With descending order the handled result is negated, so placeholders stay at the bottom
        /// either way. Pairs not handled here use the grid's default comparison.
        /// </summary>
        private void gridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            InstanceEntry e1 = e.RowObject1 as InstanceEntry;
            InstanceEntry e2 = e.RowObject2 as InstanceEntry;
            if ((e1 != null) && (e2 != null))
            {
                if (e1.InstanceId == TypeInstanceId.Empty)
                {
                    if (e2.InstanceId == TypeInstanceId.Empty)
                        e.Result = 0;
                    else
                        e.Result = 1;

                    e.Handled = true;
                }
                else if (e2.InstanceId == TypeInstanceId.Empty)
                {
                    e.Result = -1;
                    e.Handled = true;
                }
                else if (e.Value1 == null)
                {
                    if (e.Value2 == null)
                        e.Result = 0;
                    else
                        e.Result = 1;

                    e.Handled = true;
                }
                else if (e.Value2 == null)
                {
                    e.Result = -1;
                    e.Handled = true;
                }
            }

            if (e.Handled)
            {
                if (e.SortOrder == DevExpress.Data.ColumnSortOrder.Descending)
                {
                    e.Result = -e.Result;
                }
            }
        }

        public IBrowserView CallStackController
        {
            get { return this.callStackController; }
        }

        public u.IInstanceSource ConnectionContext
        {
            get { return cA; }
        }

        IInfoBar ITypeDetailsView.InfoBannerHost
        {
            get { return this.infoControlComponent; }
        }

        OwnerView ITypeDetailsView.PresenterPanel
        {
            get { return this.infoBarUpdater; }
        }

        public PX RootPathCollection
        {
            get { return this.rootPathView.a; }
        }

        public u.IInstanceSource SelectedRootPath
        {
            get { return this.rootPathView.b; }
        }

        IInstancesPresenter ITypeDetailsView.InstancesPresenterSelf
        {
            get { return this; }
        }

        UE ITypeDetailsView.InstanceListView
        {
            get { return this.instanceListView; }
        }

        /// <summary>
        /// The getter and setter only read and set the visibility of the Group by type checkbox.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool StackLayoutVisible
        {
            get { return this.groupByTypeEdit.Visible; }
            set { this.groupByTypeEdit.Visible = value; }
        }

        /// <summary>
        /// A change here reapplies the layout name. Setting the same value does nothing.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FilterLayoutMode
        {
            get
            {
                return filterLayoutMode;
            }
            set
            {
                if (filterLayoutMode != value)
                {
                    filterLayoutMode = value;
                    UpdateLayoutName();
                }
            }
        }

        ComparisonOptions IInstancesPresenter.ShowTypeDetails
        {
            get { return dataGrid.Kind; }
            set { dataGrid.Kind = value; }
        }

        /// <summary>
        /// Gets or sets whether the details button of the allocation stacks is enabled.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDetailsEnabled
        {
            get { return detailsButton.Enabled; }
            set { detailsButton.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets whether the details button of the root paths is enabled.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowPathDetailsEnabled
        {
            get { return detailsButtonInstances.Enabled; }
            set { detailsButtonInstances.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the text shown when the allocation call stack is hidden.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string stackHiddenMessage
        {
            get { return stackHiddenLabel.Text; }
            // Each new message also updates the label's visibility, so an empty message hides it.
            set
            {
                stackHiddenLabel.Text = value;
                UpdateVisibility();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string rootPathHiddenMessage
        {
            get { return rootPathHiddenLabel.Text; }
            set
            {
                rootPathHiddenLabel.Text = value;
                UpdateVisibility();
            }
        }

        private void gridView_Layout(object sender, EventArgs e)
        {
            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }

        internal void RaiseDataRefreshed()
        {
            if (DataRefreshed != null)
                DataRefreshed(this, EventArgs.Empty);
        }

        internal void RaiseViewRefreshed()
        {
            if (ViewRefreshed != null)
                ViewRefreshed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the auto-filter cell of the Root kind column the RootFlagsItem combo. The filter
        /// value the user picks is then a RootFlagsItem that GetGridViewFilter can read.
        /// </summary>
        void gridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if ((e.Column == gcRootKind) && (e.RowHandle == GridControl.AutoFilterRowHandle))
            {
                e.RepositoryItem = riRootKindEdit;
            }
        }

        /// <summary>
        /// Writes the checkbox state into the presenter's settings, so LoadState must have set co
        /// before this can fire.
        /// </summary>
        private void hexadecimalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            co.R.ShowHexFields = showHexFieldValuesCheckBox.Checked;
        }

        private void dockAllocationStacks_Click(object sender, EventArgs e)
        {
        }

        private void syncStacksButton_Click(object sender, EventArgs e)
        {
            if (SyncDetailsRequested != null)
                SyncDetailsRequested(this, EventArgs.Empty);
        }

        private void rootPathsSyncButton_Click(object sender, EventArgs e)
        {
            if (SyncPathsRequested != null)
                SyncPathsRequested(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adapts the delegate signature used by the analysis-issue column. A row object that is
        /// not an InstanceEntry is passed on as null.
        /// </summary>
        private FoundAnalysisIssue[] GetAnalysisIssueOfRow(object obj)
        {
            return GetAnalysisIssues(obj as InstanceEntry);
        }

        /// <summary>
        /// Returns null for placeholder rows and for objects that are not entries, so those cells
        /// get no tooltip data. Otherwise it collects the instance ID, the held and reachable
        /// instances, and the analysis issues.
        /// </summary>
        private CellToolTipData GetCellToolTipData(object obj)
        {
            InstanceEntry entry = obj as InstanceEntry;

            if ((entry != null) && (entry.InstanceId != TypeInstanceId.Empty))
            {
                CellToolTipData data = new CellToolTipData();
                data.E = entry.InstanceId;
                data.N = entry.HeldInstances;
                data.jg = entry.ReachableInstances;
                data.L = GetAnalysisIssues(entry);
                return data;
            }
            return null;
        }

        /// <summary>
        /// The grid view class used by dataGrid. The constructor sets ParentView to this view.
        /// </summary>
        internal sealed class DetailsGridView : ClassGridViewBase
        {
            internal TypeDetailsView ParentView;

            protected override void OnColumnSortInfoCollectionChanged(CollectionChangeEventArgs e)
            {
                base.OnColumnSortInfoCollectionChanged(e);
            }

            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                DevExpress.Data.BaseGridController controller = base.CreateDataController();
                return controller;
            }

            private sealed class SortingDataController : DevExpress.Data.GridDataController
            {
                protected override void DoSortRows()
                {
                }
            }
        }
    }
}
