/*
 * A WinForms user control that shows the instances of one type from a memory snapshot. It hosts an
 * instance grid, allocation call stacks, shortest root paths, static field values and an instance
 * graph, each in a docked panel. Presenters talk to it through the view interfaces it implements:
 * they push rows in with SetInstances and read back filters, sorting and selection. Grid and
 * button events are re-raised as plain EventHandler events. The constructor wires presenters to
 * the designer-built controls, AttachState binds them to profiler state, and ConfigureGrid adds
 * issue, sort and tooltip support. The graph is built lazily on first request.
 */
namespace App.Profiling.Ui {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    public partial class TypeDetailsControl : ProfilerViewBase, ITypeDetailsView, IInstanceListView, IInstanceGridView {
        /// <summary>
        /// Shared logger; in the shown code only RestoreLayoutState writes to it.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.TypeDetailsControl");

        private InfoControl summaryInfo;
        private DevExpress.XtraEditors.GroupControl callStackGroup;
        private System.Windows.Forms.Panel callStackPanel;
        private CallStackList callStackList;
        private InfoControl callStackInfo;
        private System.Windows.Forms.Panel instancesPanel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button showDetailsButton;
        private DevExpress.XtraEditors.PanelControl allocationStacksPanel;
        private InstanceSummaryName instancesGrid;
        private TypeDetailsControl.InstanceGridView instancesView;
        private DevExpress.XtraGrid.Columns.GridColumn isNewColumn;
        private DevExpress.XtraGrid.Columns.GridColumn isDisposedColumn;
        private DevExpress.XtraGrid.Columns.GridColumn isMemoryLeakColumn;
        private DevExpress.XtraGrid.Columns.GridColumn instanceColumn;
        private DevExpress.XtraGrid.Columns.GridColumn addressColumn;
        private DevExpress.XtraGrid.Columns.GridColumn referencedByColumn;
        private DevExpress.XtraGrid.Columns.GridColumn sizeColumn;
        private DevExpress.XtraGrid.Columns.GridColumn ageColumn;
        private DevExpress.XtraGrid.Columns.GridColumn heldBytesColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isNewCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isDisposedCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isMemoryLeakCheckEdit;
        private DevExpress.Utils.ImageCollection gridImages;
        private DevExpress.XtraGrid.Columns.GridColumn rootKindColumn;
        private DevExpress.XtraEditors.LabelControl truncatedLabel;
        private DevExpress.XtraEditors.PanelControl progressPanel;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.LabelControl progressLabel;
        private InstanceNavigator instanceNavigator;
        private DevExpress.XtraEditors.LabelControl callStackHiddenLabel;
        private DevExpress.XtraGrid.Columns.GridColumn analysisIssueColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox analysisIssueComboBox;
        private DevExpress.XtraEditors.ComboBoxEdit stackSortComboBox;
        private DevExpress.XtraEditors.ProgressBarControl callStackProgressBar;
        private DevExpress.XtraEditors.LabelControl callStackStatusLabel;
        private AllocationStacksPanel rootPathsPanel;
        private DevExpress.XtraEditors.LabelControl rootPathHiddenLabel;
        private DevExpress.XtraEditors.ComboBoxEdit stackDepthComboBox;
        private DevExpress.XtraGrid.Columns.GridColumn reachableBytesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn heldInstancesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn reachableInstancesColumn;
        private DevExpress.XtraEditors.LabelControl stackDepthLabel;
        private DevExpress.XtraEditors.LabelControl sortStacksLabel;
        private DevExpress.XtraEditors.CheckEdit hideZeroStacksCheckEdit;
        private System.Windows.Forms.LinkLabel calculateNowLink;
        private System.Windows.Forms.LinkLabel callStackCalculateNowLink;
        private InstancesPresenter instancesPresenter;
        private CallStackPresenter callStackPresenter;
        private IInfoDisplay instancesInfoDisplay;
        private ProgressDisplayBinder progressDisplay;
        private RootPathPresenter rootPathPresenter;
        private int rootKindVisibleIndex;
        private DevExpress.XtraGrid.Columns.GridColumn typeColumn;
        private GridViewBase compactView;
        private StackFilterPanel stackFilterPanel;
        private DevExpress.XtraEditors.CheckEdit groupByTypeCheckEdit;
        private System.Windows.Forms.BindingSource settingsBindingSource;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox rootKindComboBox;
        private System.Windows.Forms.BindingSource instancesBindingSource;
        private DevExpress.XtraGrid.Columns.GridColumn valueColumn;
        private DevExpress.XtraGrid.Columns.GridColumn usedArrayComponentsColumn;
        private DevExpress.XtraGrid.Columns.GridColumn arrayComponentsColumn;
        private DevExpress.XtraGrid.Columns.GridColumn arrayUsageColumn;
        private DevExpress.XtraGrid.Columns.GridColumn unusedArrayComponentsColumn;
        private FillDockManager dockManager;
        private DockPanelBase allocationStacksDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer allocationStacksContainer;
        private DockPanelBase rootPathsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer rootPathsContainer;
        private DockPanelBase instancesDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer instancesContainer;
        private System.Windows.Forms.Button showPathDetailsButton;
        private DevExpress.XtraEditors.XtraUserControl dockHost;
        private DockPanelBase graphDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer graphContainer;
        private DevExpress.XtraEditors.LabelControl graphUnavailableLabel;
        private IInfoDisplay parentInfoDisplay;
        private DevExpress.Utils.ToolTipController toolTipController;

        public event System.EventHandler ShowDetailsRequested;

        public event System.EventHandler ShowPathDetailsRequested;

        /// <summary>
        /// Created by AttachState and handed out through ITypeDetailsView.InstancesState; it stays
        /// null until AttachState runs.
        /// </summary>
        private AppServices.ProfilerState instancesState;
        /// <summary>
        /// Set before the graph is first attempted, so a failed TryCreate is not retried on later
        /// GraphHost or GraphState reads.
        /// </summary>
        private bool graphInitialized;
        private InstanceGraphHost graphHost;
        /// <summary>
        /// Stays null when graph creation fails or has not happened yet; OnDockLayoutLoaded and the
        /// graph properties rely on that.
        /// </summary>
        private InstanceGraphSource graphSource;
        private AppServices.ProfilerState graphState;
        private DockPanelBase staticFieldsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer staticFieldsContainer;
        internal FieldValuesTree staticFieldsTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn fieldNameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn fieldValueColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn fieldTypeColumn;
        private CheckBox showHexCheckBox;
        private DevExpress.Utils.ImageCollection staticFieldImages;
        private DockPanelBase tabContainerPanel;
        private DevExpress.XtraEditors.SimpleButton rootPathSyncButton;
        private DevExpress.XtraEditors.SimpleButton callStackSyncButton;
        private GraphPresenter graphPresenter;
        /// <summary>
        /// Together with showCallStack, this flag picks one of four base layout names in
        /// UpdateBaseLayoutName.
        /// </summary>
        private bool filterLayoutEnabled;
        /// <summary>
        /// The grid's data source for the control's whole lifetime: SetInstances refills this list
        /// in place rather than swapping it. SelectInstances assumes that list index i maps to the
        /// grid row given by GetRowHandle(i).
        /// </summary>
        private InstanceEntryList<InstanceEntry> instanceEntries = new InstanceEntryList<InstanceEntry>();
        private bool showCallStack = true;
        /// <summary>
        /// InitializeComponent must run first, because every presenter built below is handed child
        /// controls that it creates.
        /// </summary>
        public TypeDetailsControl() {
            this.InitializeComponent();
            this.instancesPresenter = new InstancesPresenter(this.callStackList, this.instanceNavigator, this.stackSortComboBox, this.stackDepthComboBox, this.hideZeroStacksCheckEdit, this.callStackInfo);
            this.callStackPresenter = new CallStackPresenter(this.callStackProgressBar, this.callStackStatusLabel, this.callStackCalculateNowLink);
            this.instancesInfoDisplay = new InfoDisplayBinder (this.instancesPanel);
            this.progressDisplay = new ProgressDisplayBinder(this.progressPanel, this.progressBar, null, this.calculateNowLink);
            this.rootPathPresenter = new RootPathPresenter (this.summaryInfo);
            // Replaces the designer's binding source, so the grid shows the live entry list that
            // SetInstances fills.
            this.instancesGrid.DataSource = this.instanceEntries;
            this.instancesView.Owner = this;
            this.instancesGrid.FilterChanged += new System.EventHandler(this.OnGridFilterChanged);
            // The designer's string items are cleared and replaced with RootKindItem objects. A
            // root kind chosen in the auto-filter row is then a RootKindItem, whose Flags
            // GetInstancesFilter reads.
            this.rootKindComboBox.Items.Clear();
            this.rootKindComboBox.Items.AddRange(new object[] {
                new RootKindItem(RootFlags.None),
                new RootKindItem(RootFlags.Static),
                new RootKindItem(RootFlags.Explicit),
                new RootKindItem(RootFlags.Static | RootFlags.Explicit),
                new RootKindItem(RootFlags.Local),
                new RootKindItem(RootFlags.Static | RootFlags.Local),
                new RootKindItem(RootFlags.Unknown)});
            this.rootKindVisibleIndex = this.rootKindColumn.VisibleIndex;
            this.dockManager.LayoutLoaded += new System.EventHandler(this.OnDockLayoutLoaded);            
            // With both flags at their initial values (filter layout off, call stack shown), this
            // sets the base layout name to "TypeDetails".
            this.UpdateBaseLayoutName();
        }
        /// <summary>
        /// After the dock manager loads a layout, automatic graph layout is switched off. This
        /// happens only if the graph has already been created; otherwise nothing is done.
        /// </summary>
        private void OnDockLayoutLoaded(object sender, System.EventArgs e) {
            if (this.graphSource != null) {
                this.graphSource.AutoLayout = false;
            }
        }
        /// <summary>
        /// Each of the three tab panels gets its own PresenterBinding of its dock panel and the
        /// given state. The graph panel is bound later in EnsureGraphCreated, and only if a current
        /// state exists then.
        /// </summary>
        public override void AttachState(AppServices.ProfilerState state) {
            base.AttachState(state);
            PresenterBinding allocationStacksBinding = new PresenterBinding(this.allocationStacksDockPanel, state);
            this.instancesPresenter.SetBinding(allocationStacksBinding);
            PresenterBinding rootPathsBinding = new PresenterBinding(this.rootPathsDockPanel, state);
            this.rootPathsPanel.SetBinding(rootPathsBinding);
            this.instancesState = new PresenterBinding(this.instancesDockPanel, state);
        }
        /// <summary>
        /// Builds the instance graph at most once, on the first read of GraphHost or GraphState. If
        /// TryCreate fails, the new source is disposed and graphSource, graphHost, graphState and
        /// graphPresenter all stay null. The designer's "not available" label then remains in the
        /// graph panel.
        /// </summary>
        private void EnsureGraphCreated() {
            if (this.graphInitialized) {
                return;
            }
            this.graphInitialized = true;
            InstanceGraphSource source = new InstanceGraphSource();
            if (source.TryCreate()) {
                this.graphSource = source;
                this.graphHost = source.Host;
                // The graph state is made only if a current state exists now. If the graph is
                // first requested before one exists, graphState stays null and is not made later.
                if (base.CurrentState != null) {
                    this.graphState = new PresenterBinding(this.graphDockPanel, base.CurrentState);
                }
                this.graphPresenter = new GraphPresenter(((GraphHostBase)this.graphHost).GetGraph().GetModel());
                this.graphPresenter.SetSource(source);
                source.Dock = System.Windows.Forms.DockStyle.Fill;
                // The children are copied to an array first, because disposing a control removes
                // it from its parent's Controls collection while the loop is running. This clears
                // out the unavailable label before the graph source is added.
                foreach (System.Windows.Forms.Control control in global::App.Profiling.Utilities.CollectionUtil.ToArray<System.Windows.Forms.Control>(this.graphContainer.Controls)) {
                    control.Dispose();
                }
                this.graphContainer.Controls.Add(source);
                
            } else {
                source.Dispose();
            }
        }
        /// <summary>
        /// Links the grid to the shared toolbar, snapshot and tooltip controller. The analysis
        /// issue column gets its issues from GetIssuesForRow, and sorting by the instance column
        /// uses keys from GetSortKey. The controller is kept so that Dispose can unhook
        /// OnGetActiveObjectInfo from it.
        /// </summary>
        internal void ConfigureGrid(RuntimeToolbar toolbar, ProfilerSnapshot snapshot, DevExpress.Utils.ToolTipController toolTipController) {
            this.stackFilterPanel.Initialize(toolbar, snapshot, toolTipController);
            toolbar.RegisterIssueColumn(this.analysisIssueColumn,
                new AnalysisIssuesGetter(this.GetIssuesForRow));
            snapshot.RegisterSortColumn(
                this.instanceColumn,
                new SortKeyGetter(this.GetSortKey));
            this.toolTipController = toolTipController;
            this.toolTipController.GetActiveObjectInfo +=
                new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(
                    this.OnGetActiveObjectInfo);
            this.instancesGrid.ToolTipController = toolTipController;
        }
        
        /// <summary>
        /// Supplies cell tooltips for the instance grid only. Just data-row cells count: negative
        /// handles, such as the auto-filter row, are skipped. The type column shows the full type
        /// name when there is one. The three flag columns show a tooltip only when their flag is
        /// true, and other columns get none.
        /// </summary>
        private void OnGetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e) {
            if (e.SelectedControl == this.instancesGrid) {
                GridHitInfo hitInfo = this.instancesView.CalcHitInfo(e.ControlMousePosition);
                if (hitInfo != null && hitInfo.InRowCell && hitInfo.RowHandle >= 0) {
                    InstanceEntry entry = this.instancesView.GetRow(hitInfo.RowHandle)
                        as InstanceEntry;
                    if (entry != null) {
                        String toolTip = null;
                        switch(hitInfo.Column.FieldName) {
                            case "TypeName":
                                String typeName = entry.FullTypeName;
                                if (!string.IsNullOrEmpty(typeName)) {
                                    toolTip = entry.FullTypeName;
                                }                                
                                break;
                            case "IsNew":
                                if (entry.IsNew) {
                                    toolTip = "New instance";
                                }
                                break;
                            case "IsDisposed":
                                if (entry.IsDisposed) {
                                    toolTip = "Disposed instance";
                                }
                                break;
                            case "IsMemoryLeak":
                                if (entry.IsMemoryLeak) {
                                    toolTip = "Potential memory leak instance";
                                }
                                break;
                        }
                        if (!string.IsNullOrEmpty(toolTip)) {
                            // The CellToolTipInfo ties the tooltip to this row handle and column,
                            // so moving to another cell produces a new tooltip.
                            e.Info =
                                new DevExpress.Utils.ToolTipControlInfo(
                                    new DevExpress.XtraGrid.Views.Base.CellToolTipInfo(
                                        hitInfo.RowHandle, hitInfo.Column, "cell"),
                                        toolTip);    
                        }                            
                    }
                }
            }
        }

        protected override void OnResize(System.EventArgs e) {
            base.OnResize(e);
        }

        /// <summary>
        /// Returns null when no analysis result is present; otherwise it returns the result's
        /// issues for this entry's instance id.
        /// </summary>
        private FoundAnalysisIssue[] GetInstanceIssues(InstanceEntry entry) {
            AnalysisResult result = base.AnalysisContext.Result;
            if (result != null) {
                FoundAnalysisIssue[] issues = result.GetInstanceIssues(entry.InstanceId);
                return issues;
            }
            return null;
        }

        /// <summary>
        /// Each label is shown only while its text is non-empty; the two message setters below call
        /// this after changing the text.
        /// </summary>
        private void UpdateHiddenMessages() {
            this.callStackHiddenLabel.Visible = !string.IsNullOrEmpty(this.CallStackHiddenMessage);
            this.rootPathHiddenLabel.Visible = !string.IsNullOrEmpty(this.RootPathHiddenMessage);
        }

        public IInstancesPresenter Presenter {
            get {
                return this.instancesPresenter;
            }
        }
        
        /// <summary>
        /// Gives out the call stack presenter through the IInfoDisplay interface only.
        /// </summary>
        public IInfoDisplay CallStackPresenter {
            get {
                return this.callStackPresenter;
            }
        }

        /// <summary>
        /// The control is its own instance list view, so ITypeDetailsView consumers get this object
        /// back.
        /// </summary>
        IInstanceListView ITypeDetailsView.InstanceList {
            get {
                return this;
            }
        }

        ISummaryPresenter ITypeDetailsView.Summary {
            get {
                return this.summaryInfo;
            }
        }

        IStackFilterView ITypeDetailsView.StackFilter {
            get {
                return this.stackFilterPanel;
            }
        }

        IRootPathPresenter ITypeDetailsView.RootPath {
            get {
                return this.rootPathPresenter;
            }
        }

        /// <summary>
        /// Both root path members forward to the nested rootPathsPanel rather than to a control
        /// owned here.
        /// </summary>
        public IRootPathsView RootPathsView {
            get {
                return this.rootPathsPanel.PathsView;
            }
        }
        
        public IInfoDisplay RootPathsInfo {
            get {
                return this.rootPathsPanel.InfoDisplay;
            }
        }

        /// <summary>
        /// Hidden from the designer's property grid and never written into designer code, since the
        /// value lives on a child control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(
                System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool GroupByTypeVisible {
            get {
                return this.groupByTypeCheckEdit.Visible;
            }
            set {
                this.groupByTypeCheckEdit.Visible = value;
            }
        }
        
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool FilterLayoutEnabled {
            get {
                return this.filterLayoutEnabled;
            }
            set {
                // The layout name is only recomputed when the value actually changes.
                if (this.filterLayoutEnabled != value) {
                    this.filterLayoutEnabled = value;
                    this.UpdateBaseLayoutName();
                }
            }
        }
        
        /// <summary>
        /// Grouping is stored on the grid control itself; this member only forwards to it.
        /// </summary>
        InstanceGroupKind IInstanceListView.GroupKind {
            get {
                return instancesGrid.Group;
            }
            set {
                instancesGrid.Group = value;
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool ShowDetailsEnabled {
            get {
                return this.showDetailsButton.Enabled;
            }
            set {
                this.showDetailsButton.Enabled = value;
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool ShowStackDetailsEnabled {
            get {
                return this.showPathDetailsButton.Enabled;
            }
            set {
                this.showPathDetailsButton.Enabled = value;
            }
        }
                
        [Browsable(false)]
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string CallStackHiddenMessage {
            get {
                return this.callStackHiddenLabel.Text;
            }
            set {
                this.callStackHiddenLabel.Text = value;
                this.UpdateHiddenMessages();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string RootPathHiddenMessage {
            get {
                return this.rootPathHiddenLabel.Text;
            }
            set {
                this.rootPathHiddenLabel.Text = value;
                this.UpdateHiddenMessages();
            }
        }
        
        /// <summary>
        /// The getter always reads from the base analysis context. Assigned values are discarded.
        /// </summary>
        GaltaVan.Profiler.Memory.Analysis.AnalysisResult
            IInstanceGridView.AnalysisResult {
            get {
                return base.AnalysisContext.Result;
            }
            set {
            }
        }

        /// <summary>
        /// A direct cast: a focused item that is not an InstanceEntry throws, while no focused item
        /// gives null.
        /// </summary>
        InstanceEntry IInstanceGridView.FocusedEntry {
            get {
                return (InstanceEntry)this.instancesGrid.FocusedItem;
            }
        }
        
        /// <summary>
        /// Each selected row object is cast to InstanceEntry, so a row of any other type would
        /// throw here.
        /// </summary>
        InstanceEntry[] IInstanceGridView.GetSelectedEntries() {
            return Array.ConvertAll<object, InstanceEntry>(
                this.instancesGrid.GetSelectedRows(),
                delegate(object row) {
                    InstanceEntry entry = (InstanceEntry)row;
                    return entry;
                });
        }
        
        InstanceEntry[] IInstanceGridView.GetAllEntries() {
            return Array.ConvertAll<object, InstanceEntry>(
                this.instancesGrid.GetAllRows(),
                delegate(object row) {
                    InstanceEntry entry = (InstanceEntry)row;
                    return entry;
                });
        }

        /// <summary>
        /// Selects every listed entry whose instance still resolves in the instance source and
        /// matches the predicate, then scrolls the topmost match into view. BeginSelection and
        /// EndSelection batch the changes, and the finally block ends the batch even if the
        /// predicate throws. Example: matches at visible indexes 7 and 3 set TopRowIndex to 3.
        /// Matches with no visible index, such as filtered-out rows, are selected but never
        /// scrolled to.
        /// </summary>
        void IInstanceGridView.SelectInstances(Predicate<TypeInstanceId> predicate) {
            this.instancesView.BeginSelection();
            try {
                this.instancesView.ClearSelection();
                // Without a current snapshot, the selection is only cleared.
                if (base.CurrentSnapshot != null) {
                    int topIndex = int.MaxValue;
                    for (int i = 0; i < this.instanceEntries.Count; i++) {
                        InstanceEntry entry = this.instanceEntries[i];
                        TypeInstance instance = base.InstanceSource.GetTypeInstance(entry.InstanceId);
                        if (instance != null && predicate(entry.InstanceId)) {
                            int rowHandle = this.instancesView.GetRowHandle(i);
                            this.instancesView.SelectRow(rowHandle);
                            int visibleIndex = this.instancesView.GetVisibleIndex(rowHandle);
                            if (visibleIndex >= 0 && visibleIndex != int.MinValue) {
                                topIndex = Math.Min(topIndex, visibleIndex);
                            }
                        }
                    }
                    if (topIndex != int.MaxValue) {
                        this.instancesView.TopRowIndex = topIndex;
                    }
                }
            } finally {
                this.instancesView.EndSelection();
            }
        }
        
        bool IInstanceGridView.GridVisible {
            get {
                return this.instancesGrid.Visible;
            }
            set {
                this.instancesGrid.Visible = value;
            }
        }
        
        /// <summary>
        /// True when either held column is shown; the reachable check below follows the same rule.
        /// </summary>
        bool IInstanceGridView.HeldColumnsVisible {
            get {
                return this.heldInstancesColumn.Visible || this.heldBytesColumn.Visible;
            }
        }
        
        bool IInstanceGridView.ReachableColumnsVisible {
            get {
                return this.reachableInstancesColumn.Visible || this.reachableBytesColumn.Visible;
            }
        }

        /// <summary>
        /// Returns the command bindings that UICommandManager keeps for the instance grid control.
        /// </summary>
        GaltaVan.UI.UICommandBindingCollection IInstanceGridView.CommandBindings {
            get {
                return GaltaVan.UI.UICommandManager.GetCommandBindings(this.instancesGrid);
            }
        }

        IInfoDisplay ITypeDetailsView.InstancesInfo {
            get {
                return this.instancesInfoDisplay;
            }
        }
        
        /// <summary>
        /// Made on first use around the parent control at that moment, or around this control if it
        /// has none. Later reparenting does not change the cached binder.
        /// </summary>
        IInfoDisplay ITypeDetailsView.ParentInfo {
            get {
                if (this.parentInfoDisplay == null) {
                    this.parentInfoDisplay = new InfoDisplayBinder (base.Parent ?? this);
                }
                return this.parentInfoDisplay;
            }
        }
        
        public event System.EventHandler CallStackSyncRequested;

        bool ITypeDetailsView.CallStackSyncVisible {
            get {
                return this.callStackSyncButton.Visible;
            }
            set {
                this.callStackSyncButton.Visible = value;
            }
        }
        
        bool ITypeDetailsView.RootPathSyncVisible {
            get {
                return this.rootPathSyncButton.Visible;
            }
            set {
                this.rootPathSyncButton.Visible = value;
            }
        }
        
        public event System.EventHandler RootPathSyncRequested;

        /// <summary>
        /// Wraps the progress panel, progress bar and calculate-now link that the constructor
        /// passed to ProgressDisplayBinder.
        /// </summary>
        IInfoDisplay IInstanceListView.ProgressInfo {
            get {
                return this.progressDisplay;
            }
        }

        string IInstanceListView.ProgressText {
            get {
                return this.progressLabel.Text;
            }
            set {
                this.progressLabel.Text = value;
            }
        }

        /// <summary>
        /// Reading this triggers lazy graph creation; it returns null when the graph could not be
        /// created.
        /// </summary>
        InstanceGraphHost ITypeDetailsView.GraphHost {
            get {
                this.EnsureGraphCreated();
                return this.graphHost;
            }
        }

        /// <summary>
        /// Also triggers creation, and stays null if no current state existed when the graph was
        /// built.
        /// </summary>
        AppServices.ProfilerState ITypeDetailsView.GraphState {
            get {
                this.EnsureGraphCreated();
                return this.graphState;
            }
        }

        AppServices.ProfilerState ITypeDetailsView.InstancesState {
            get {
                return this.instancesState;
            }
        }

        /// <summary>
        /// Does not trigger creation: it stays null until GraphHost or GraphState has built the
        /// graph successfully.
        /// </summary>
        IGraphPresenter ITypeDetailsView.GraphPresenter {
            get {
                return this.graphPresenter;
            }
        }
        
        public event System.EventHandler FilterChanged;

        public event System.EventHandler SelectionChanged;
        
        public event System.EventHandler LayoutChanged;
        
        public event System.EventHandler DataRefreshed;
        
        public event System.EventHandler DetailsRefreshed;
        
        /// <summary>
        /// Turns the grid's current column filters and sort into an InstancesFilter. A column with
        /// no filter, or a filter value of another type, gives null, which leaves that criterion
        /// unset. Root flags are taken only from a RootKindItem in the root kind filter. The value
        /// pattern is taken only from a string filter.
        /// </summary>
        GaltaVan.Profiler.Memory.InstancesFilter IInstanceGridView.GetInstancesFilter() {
            System.Nullable<RootFlags> rootFlags = null;
            DevExpress.XtraGrid.Columns.ColumnFilterInfo filterInfo = this.rootKindColumn.FilterInfo;
            if (filterInfo != null && filterInfo.Value is RootKindItem) {
                rootFlags = ((RootKindItem)filterInfo.Value).Flags;
            }
            return new GaltaVan.Profiler.Memory.InstancesFilter {
                SortedFields = SummaryBase.GetSortedFields(this.instancesView),
                IncludeNew = GetFilterValue<bool>(this.isNewColumn),
                IncludeDisposed = GetFilterValue<bool>(this.isDisposedColumn),
                IncludeMemLeak = GetFilterValue<bool>(this.isMemoryLeakColumn),
                IncludeRoot = rootFlags,
                ValuePattern = GetFilterObject<string>(this.valueColumn)};
        }

        /// <summary>
        /// Example: a filter value of true on the New column returns true, while no filter or a
        /// non-bool value returns null. GetFilterObject below does the same for reference types.
        /// </summary>
        private static System.Nullable<T> GetFilterValue<T>(DevExpress.XtraGrid.Columns.GridColumn column)
            where T : struct {
            DevExpress.XtraGrid.Columns.ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T) {
                return (T)filterInfo.Value;
            }
            return null;
        }
        
        private static T GetFilterObject<T>(DevExpress.XtraGrid.Columns.GridColumn column)
            where T : class {
            DevExpress.XtraGrid.Columns.ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T) {
                return (T)filterInfo.Value;
            }
            return null;
        }

        /// <summary>
        /// The getter follows GetFilterValue's rule. The setter does nothing when the value is
        /// unchanged. Null removes the New column's filter, and true or false installs a filter
        /// with that value.
        /// </summary>
        System.Nullable<bool> IInstanceGridView.NewFilter {
            get {
                DevExpress.XtraGrid.Columns.ColumnFilterInfo filterInfo = this.isNewColumn.FilterInfo;
                if (filterInfo != null && filterInfo.Value is bool) {
                    return (bool)filterInfo.Value;
                }
                return null;
            }
            set {
                if (value != ((IInstanceGridView)this).NewFilter) {
                    if (value != null) {
                        DevExpress.XtraGrid.Columns.ColumnFilterInfo filterInfo = new DevExpress.XtraGrid.Columns.ColumnFilterInfo(
                            this.isNewColumn,
                            value);
                        this.isNewColumn.FilterInfo = filterInfo;
                    } else {
                        this.isNewColumn.FilterInfo = null;
                    }
                }
            }
        }

        InstanceEntryList<InstanceEntry> IInstanceListView.Entries {
            get {
                return this.instanceEntries;
            }
        }

        /// <summary>
        /// Replaces the grid rows and sets which flag columns are available from the summary flags.
        /// Selection is then fixed up in one of three ways. If only row 0 was selected before, only
        /// the new row 0 is selected. If nothing is selected and rows exist, row 0 is selected.
        /// Otherwise the lowest selected row handle is scrolled into view; for example, with
        /// handles 5 and 2 selected, row 2 is made visible.
        /// </summary>
        void IInstanceListView.SetInstances(
            System.Collections.IList instances,
            InstancesSummaryFlags flags) {
            // Taken before the data changes, since SetItems can change both the selection and
            // which row is first.
            bool firstRowOnlySelected = this.instancesView.SelectedRowsCount == 1 && this.instancesView.IsRowSelected(0);
            // Column availability, grid flags and the new items are applied inside one
            // SuspendColumnUpdates scope, which is disposed before the selection is touched.
            using (this.instancesGrid.SuspendColumnUpdates(this.instancesView)) {
                this.instancesGrid.SetColumnAvailable(this.isNewColumn, flags.HasNewRemoved);
                this.instancesGrid.SetColumnAvailable(this.ageColumn, flags.HasAge);
                this.instancesGrid.SetColumnAvailable(this.isDisposedColumn, flags.HasDisposed);
                this.instancesGrid.SetColumnAvailable(this.isMemoryLeakColumn, flags.HasMemLeak);
                this.instancesGrid.Flags = flags;
                this.instanceEntries.SetItems(instances);
            }
            if (firstRowOnlySelected) {
                this.instancesView.ClearSelection();
                this.instancesView.SelectRows(0, 0);
            } else if (this.instancesView.SelectedRowsCount == 0 &&
                        this.instancesView.RowCount > 0) {
                this.instancesView.SelectRows(0, 0);
            } else if (this.instancesView.SelectedRowsCount > 0) {
                int firstSelected = int.MaxValue;
                foreach (int rowHandle in this.instancesView.GetSelectedRows()) {
                    firstSelected = Math.Min(firstSelected, rowHandle);
                }
                this.instancesView.MakeRowVisible(firstSelected);
            }
        }
        
        /// <summary>
        /// Setting the text also shows the label when the text is non-empty and hides it when it is
        /// empty.
        /// </summary>
        string IInstanceListView.TruncationMessage {
            get {
                return this.truncatedLabel.Text;
            }
            set {
                this.truncatedLabel.Text = value;
                this.truncatedLabel.Visible = this.truncatedLabel.Text.Length != 0;
            }
        }

        /// <summary>
        /// True if any column in the current sort is a reachable count column. SortInfo is
        /// enumerated through its CollectionBase form, and IsSortedByHeld below checks the two held
        /// fields the same way.
        /// </summary>
        bool IInstanceGridView.IsSortedByReachable {
            get {
                DevExpress.XtraGrid.Columns.GridColumnSortInfoCollection sortInfo = this.instancesView.SortInfo;
                foreach (DevExpress.XtraGrid.Columns.GridColumnSortInfo columnSortInfo in
                    (System.Collections.CollectionBase)sortInfo) {
                    string fieldName = columnSortInfo.Column.FieldName;
                    if (fieldName == "ReachableInstancesCount" || fieldName == "ReachableBytesCount") {
                        return true;
                    }
                }
                return false;
            }
        }

        bool IInstanceGridView.IsSortedByHeld {
            get {
                DevExpress.XtraGrid.Columns.GridColumnSortInfoCollection sortInfo = this.instancesView.SortInfo;
                foreach (DevExpress.XtraGrid.Columns.GridColumnSortInfo columnSortInfo in
                    (System.Collections.CollectionBase)sortInfo) {
                    string fieldName = columnSortInfo.Column.FieldName;
                    if (fieldName == "HeldBytesCount" || fieldName == "HeldInstancesCount") {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Like FilterLayoutEnabled, a real change re-selects the base layout name.
        /// </summary>
        bool ITypeDetailsView.ShowCallStack {
            get {
                return this.showCallStack;
            }
            set {
                if (this.showCallStack != value) {
                    this.showCallStack = value;
                    this.UpdateBaseLayoutName();
                }
            }
        }

        IFieldValuesPresenter ITypeDetailsView.StaticFields {
            get {
                return this.staticFieldsTree;
            }
        }
        
        /// <summary>
        /// Maps the two flags to four layout names. Example: filter layout on and call stack hidden
        /// gives "FilterDetailsNoStack"; both off gives "TypeDetailsNoStack".
        /// </summary>
        private void UpdateBaseLayoutName() {
            if (this.filterLayoutEnabled) {
                this.dockManager.BaseLayoutName = this.showCallStack ? "FilterDetails" : "FilterDetailsNoStack";
            } else {
                this.dockManager.BaseLayoutName = this.showCallStack ? "TypeDetails" : "TypeDetailsNoStack";
            }
        }

        /// <summary>
        /// Stores the maximized dock panel's ID as a GUID string, or an empty string when no panel
        /// is maximized, then has the dock manager save its layout.
        /// </summary>
        internal void SaveLayoutState() {
            UserPreferences preferences = AppServices.ApplicationBase.GetCurrent().GetUserPreferences();
            DevExpress.XtraBars.Docking.DockPanel maximizedPanel = this.dockManager.MaximizedPanel;
            if (maximizedPanel != null) {
                preferences.TypeDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            } else {
                preferences.TypeDetails_MaximizedPanel = "";
            }
            this.dockManager.SaveLayout();
        }

        /// <summary>
        /// Only the maximized panel is restored here: an empty stored ID means none is maximized. A
        /// stored ID that is not a valid GUID, or a failed Maximize, is swallowed unless
        /// ExceptionManager treats the exception as fatal.
        /// </summary>
        internal void RestoreLayoutState() {
            log.Info("Restoring ITypeDetailsView layout");
            UserPreferences preferences = AppServices.ApplicationBase.GetCurrent().GetUserPreferences();
            string maximizedPanelId = preferences.TypeDetails_MaximizedPanel;
            log.Info("Maximized panel" + maximizedPanelId);
            if (!string.IsNullOrEmpty(maximizedPanelId)) {
                try {
                    this.dockManager.Maximize(new Guid(maximizedPanelId));
                } catch (Exception ex) {
                    if (ExceptionManager.IsFatalException(ex)) {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The tooltip controller comes from outside through ConfigureGrid. Unhooking the handler
        /// drops the controller's reference to this control. The graph presenter is disposed
        /// directly, and components owns the designer's binding sources, image collections and dock
        /// manager.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.toolTipController != null) {
                    this.toolTipController.GetActiveObjectInfo -= new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.OnGetActiveObjectInfo);
                }
                if (this.graphPresenter != null) {
                    this.graphPresenter.Dispose();
                }
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. A tabbed container holds the instances, root paths, allocation
        /// stacks and static fields panels, and the graph panel docks beside it. Every grid column
        /// uses custom sort mode, so comparisons go through OnCustomColumnSort. The three flag
        /// check edits share OnCheckEditValueChanging. The constructor later replaces the grid's
        /// data source and the root kind combo items set here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeDetailsControl));
            this.callStackSyncButton = new DevExpress.XtraEditors.SimpleButton();
            this.compactView = new GridViewBase();
            this.instancesGrid = new InstanceSummaryName();
            this.instancesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.instancesView = new TypeDetailsControl.InstanceGridView();
            this.analysisIssueColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.analysisIssueComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.gridImages = new DevExpress.Utils.ImageCollection(this.components);
            this.isNewColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isNewCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.isDisposedColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isDisposedCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.isMemoryLeakColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isMemoryLeakCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.instanceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.addressColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootKindColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootKindComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.referencedByColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.sizeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.heldInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.heldBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.reachableInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.reachableBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ageColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.typeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.valueColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.usedArrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.arrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.arrayUsageColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.unusedArrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.summaryInfo = new InfoControl();
            this.allocationStacksPanel = new DevExpress.XtraEditors.PanelControl();
            this.stackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.hideZeroStacksCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.sortStacksLabel = new DevExpress.XtraEditors.LabelControl();
            this.stackDepthComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.stackSortComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.instanceNavigator = new InstanceNavigator();
            this.showDetailsButton = new System.Windows.Forms.Button();
            this.callStackGroup = new DevExpress.XtraEditors.GroupControl();
            this.callStackPanel = new System.Windows.Forms.Panel();
            this.callStackHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackCalculateNowLink = new System.Windows.Forms.LinkLabel();
            this.callStackProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.callStackStatusLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackList = new CallStackList();
            this.callStackInfo = new InfoControl();
            this.rootPathHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathsPanel = new AllocationStacksPanel();
            this.instancesPanel = new System.Windows.Forms.Panel();
            this.stackFilterPanel = new StackFilterPanel();
            this.progressPanel = new DevExpress.XtraEditors.PanelControl();
            this.calculateNowLink = new System.Windows.Forms.LinkLabel();
            this.progressLabel = new DevExpress.XtraEditors.LabelControl();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.truncatedLabel = new DevExpress.XtraEditors.LabelControl();
            this.groupByTypeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dockManager = new FillDockManager(this.components);
            this.dockHost = new DevExpress.XtraEditors.XtraUserControl();
            this.graphDockPanel = new DockPanelBase();
            this.graphContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.graphUnavailableLabel = new DevExpress.XtraEditors.LabelControl();
            this.tabContainerPanel = new DockPanelBase();
            this.instancesDockPanel = new DockPanelBase();
            this.instancesContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathsDockPanel = new DockPanelBase();
            this.rootPathsContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathSyncButton = new DevExpress.XtraEditors.SimpleButton();
            this.showPathDetailsButton = new System.Windows.Forms.Button();
            this.allocationStacksDockPanel = new DockPanelBase();
            this.allocationStacksContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsDockPanel = new DockPanelBase();
            this.staticFieldsContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsTree = new FieldValuesTree();
            this.fieldNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.fieldValueColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.fieldTypeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.staticFieldImages = new DevExpress.Utils.ImageCollection(this.components);
            this.showHexCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.compactView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.analysisIssueComboBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isNewCheckEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isDisposedCheckEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isMemoryLeakCheckEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootKindComboBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocationStacksPanel)).BeginInit();
            this.allocationStacksPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hideZeroStacksCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackDepthComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackSortComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackGroup)).BeginInit();
            this.callStackGroup.SuspendLayout();
            this.callStackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.callStackProgressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).BeginInit();
            this.instancesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressPanel)).BeginInit();
            this.progressPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupByTypeCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).BeginInit();
            this.dockHost.SuspendLayout();
            this.graphDockPanel.SuspendLayout();
            this.graphContainer.SuspendLayout();
            this.tabContainerPanel.SuspendLayout();
            this.instancesDockPanel.SuspendLayout();
            this.instancesContainer.SuspendLayout();
            this.rootPathsDockPanel.SuspendLayout();
            this.rootPathsContainer.SuspendLayout();
            this.allocationStacksDockPanel.SuspendLayout();
            this.allocationStacksContainer.SuspendLayout();
            this.staticFieldsDockPanel.SuspendLayout();
            this.staticFieldsContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldsTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldImages)).BeginInit();
            this.SuspendLayout();
            // 
            // callStackSyncButton
            // 
            this.callStackSyncButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackSyncButton.Image = ImageResources.SyncImage;
            this.callStackSyncButton.Location = new System.Drawing.Point(425, 0);
            this.callStackSyncButton.Name = "callStackSyncButton";
            this.callStackSyncButton.Size = new System.Drawing.Size(51, 23);
            this.callStackSyncButton.TabIndex = 8;
            this.callStackSyncButton.Text = "Sync";
            this.callStackSyncButton.Click += new System.EventHandler(this.OnCallStackSyncClick);
            // 
            // compactView
            // 
            this.compactView.GridControl = this.instancesGrid;
            this.compactView.Name = "gridView1";
            this.compactView.OptionsView.ShowColumnHeaders = false;
            this.compactView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.compactView.OptionsView.ShowGroupPanel = false;
            this.compactView.OptionsView.ShowIndicator = false;
            // 
            // instancesGrid
            // 
            this.instancesGrid.AutoPopulateColumns = false;
            this.instancesGrid.DataSource = this.instancesBindingSource;
            this.instancesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesGrid.SummaryPresenter = null;
            this.instancesGrid.Location = new System.Drawing.Point(4, 4);
            this.instancesGrid.MainView = this.instancesView;
            this.instancesGrid.Name = "instancesGrid";
            this.instancesGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                this.isNewCheckEdit,
                this.isDisposedCheckEdit,
                this.isMemoryLeakCheckEdit,
                this.analysisIssueComboBox,
                this.rootKindComboBox});
            this.instancesGrid.Size = new System.Drawing.Size(495, 350);
            this.instancesGrid.TabIndex = 0;
            this.instancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                this.instancesView,
                this.compactView});
            // 
            // instancesBindingSource
            // 
            this.instancesBindingSource.DataSource = typeof(InstanceEntry);
            // 
            // instancesView
            // 
            this.instancesView.ColumnPanelRowHeight = 40;
            this.instancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
                this.analysisIssueColumn,
                this.isNewColumn,
                this.isDisposedColumn,
                this.isMemoryLeakColumn,
                this.instanceColumn,
                this.addressColumn,
                this.rootKindColumn,
                this.referencedByColumn,
                this.sizeColumn,
                this.heldInstancesColumn,
                this.heldBytesColumn,
                this.reachableInstancesColumn,
                this.reachableBytesColumn,
                this.ageColumn,
                this.typeColumn,
                this.valueColumn,
                this.usedArrayComponentsColumn,
                this.arrayComponentsColumn,
                this.arrayUsageColumn,
                this.unusedArrayComponentsColumn});
            this.instancesView.FixedLineWidth = 1;
            this.instancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.instancesView.GridControl = this.instancesGrid;
            this.instancesView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            this.instancesView.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
                new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Instances: {0:N0}"),
                new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Max, "HeldBytesCount", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Max held bytes: {0:N0}"),
                new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Sum, "Size", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Total bytes: {0:N0}")});
            this.instancesView.Images = this.gridImages;
            this.instancesView.Name = "gridView";
            this.instancesView.OptionsBehavior.AllowIncrementalSearch = true;
            this.instancesView.OptionsBehavior.Editable = false;
            this.instancesView.OptionsCustomization.AllowGroup = false;
            this.instancesView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.instancesView.OptionsFilter.AllowFilterEditor = false;
            this.instancesView.OptionsFilter.AllowMRUFilterList = false;
            this.instancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.instancesView.OptionsSelection.MultiSelect = true;
            this.instancesView.OptionsView.ShowAutoFilterRow = true;
            this.instancesView.OptionsView.ShowGroupPanel = false;
            this.instancesView.OptionsView.ShowIndicator = false;
            this.instancesView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.OnCustomRowCellEdit);
            this.instancesView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.OnGridSelectionChanged);
            this.instancesView.ColumnFilterChanged += new System.EventHandler(this.OnColumnFilterChanged);
            this.instancesView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.OnCustomColumnSort);
            this.instancesView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.OnCustomColumnDisplayText);
            this.instancesView.Layout += new System.EventHandler(this.OnGridLayout);
            // 
            // analysisIssueColumn
            // 
            this.analysisIssueColumn.AppearanceCell.Options.UseTextOptions = true;
            this.analysisIssueColumn.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.Word;
            this.analysisIssueColumn.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.analysisIssueColumn.Caption = "Analysis Issue";
            this.analysisIssueColumn.ColumnEdit = this.analysisIssueComboBox;
            this.analysisIssueColumn.FieldName = "AnalysisIssue";
            this.analysisIssueColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.analysisIssueColumn.MinWidth = 22;
            this.analysisIssueColumn.Name = "gcAnalysisIssue";
            this.analysisIssueColumn.OptionsColumn.AllowEdit = false;
            this.analysisIssueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.analysisIssueColumn.OptionsColumn.AllowMove = false;
            this.analysisIssueColumn.OptionsColumn.AllowSize = false;
            this.analysisIssueColumn.OptionsColumn.FixedWidth = true;
            this.analysisIssueColumn.OptionsColumn.ShowCaption = false;
            this.analysisIssueColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.analysisIssueColumn.OptionsFilter.AllowFilter = false;
            this.analysisIssueColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.analysisIssueColumn.Visible = true;
            this.analysisIssueColumn.VisibleIndex = 0;
            this.analysisIssueColumn.Width = 22;
            // 
            // analysisIssueComboBox
            // 
            this.analysisIssueComboBox.AutoHeight = false;
            this.analysisIssueComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.analysisIssueComboBox.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect information", 0, 14),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Pending", 1, 15),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Information", 2, 8),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Suggestion", 3, 13),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect warning", 4, 11),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Minor warning", 5, 12),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Warning", 6, 10),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Serious warning", 7, 9),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Error", 8, 9)});
            this.analysisIssueComboBox.Name = "analysisIssueComboBox";
            this.analysisIssueComboBox.SmallImages = this.gridImages;
            // 
            // gridImages
            // 
            this.gridImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("yr.ImageStream")));
            this.gridImages.Images.SetKeyName(8, "Information-16.png");
            this.gridImages.Images.SetKeyName(9, "SeriousWarning-16.png");
            this.gridImages.Images.SetKeyName(11, "IndirectWarning-16.png");
            this.gridImages.Images.SetKeyName(12, "MinorWarning-16.png");
            this.gridImages.Images.SetKeyName(13, "Suggestion-16.png");
            this.gridImages.Images.SetKeyName(14, "IndirectInformation-16.png");
            this.gridImages.Images.SetKeyName(15, "Pending16.png");
            // 
            // isNewColumn
            // 
            this.isNewColumn.Caption = "New";
            this.isNewColumn.ColumnEdit = this.isNewCheckEdit;
            this.isNewColumn.FieldName = "IsNew";
            this.isNewColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isNewColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isNewColumn.ImageIndex = 6;
            this.isNewColumn.MinWidth = 28;
            this.isNewColumn.Name = "gcIsNew";
            this.isNewColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isNewColumn.OptionsColumn.AllowMove = false;
            this.isNewColumn.OptionsColumn.AllowSize = false;
            this.isNewColumn.OptionsColumn.FixedWidth = true;
            this.isNewColumn.OptionsColumn.ShowCaption = false;
            this.isNewColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isNewColumn.OptionsFilter.AllowFilter = false;
            this.isNewColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isNewColumn.ToolTip = "New instance";
            this.isNewColumn.Visible = true;
            this.isNewColumn.VisibleIndex = 1;
            this.isNewColumn.Width = 29;
            // 
            // isNewCheckEdit
            // 
            this.isNewCheckEdit.AutoHeight = false;
            this.isNewCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isNewCheckEdit.DisplayValueChecked = "New";
            this.isNewCheckEdit.DisplayValueUnchecked = " ";
            this.isNewCheckEdit.Name = "riCheckIsNew";
            this.isNewCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("yp.PictureChecked")));
            this.isNewCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("yp.PictureGrayed")));
            this.isNewCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("yp.PictureUnchecked")));
            this.isNewCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // isDisposedColumn
            // 
            this.isDisposedColumn.Caption = "Disposed";
            this.isDisposedColumn.ColumnEdit = this.isDisposedCheckEdit;
            this.isDisposedColumn.FieldName = "IsDisposed";
            this.isDisposedColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isDisposedColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isDisposedColumn.ImageIndex = 2;
            this.isDisposedColumn.MinWidth = 28;
            this.isDisposedColumn.Name = "gcIsDisposed";
            this.isDisposedColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isDisposedColumn.OptionsColumn.AllowMove = false;
            this.isDisposedColumn.OptionsColumn.AllowSize = false;
            this.isDisposedColumn.OptionsColumn.FixedWidth = true;
            this.isDisposedColumn.OptionsColumn.ShowCaption = false;
            this.isDisposedColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isDisposedColumn.OptionsFilter.AllowFilter = false;
            this.isDisposedColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isDisposedColumn.ToolTip = "Disposed instance";
            this.isDisposedColumn.Visible = true;
            this.isDisposedColumn.VisibleIndex = 2;
            this.isDisposedColumn.Width = 29;
            // 
            // isDisposedCheckEdit
            // 
            this.isDisposedCheckEdit.AutoHeight = false;
            this.isDisposedCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isDisposedCheckEdit.DisplayValueChecked = "Disposed";
            this.isDisposedCheckEdit.DisplayValueUnchecked = " ";
            this.isDisposedCheckEdit.Name = "riCheckIsDisposed";
            this.isDisposedCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("yt.PictureChecked")));
            this.isDisposedCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("yt.PictureGrayed")));
            this.isDisposedCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("yt.PictureUnchecked")));
            this.isDisposedCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // isMemoryLeakColumn
            // 
            this.isMemoryLeakColumn.Caption = "Memory leak";
            this.isMemoryLeakColumn.ColumnEdit = this.isMemoryLeakCheckEdit;
            this.isMemoryLeakColumn.FieldName = "IsMemoryLeak";
            this.isMemoryLeakColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isMemoryLeakColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isMemoryLeakColumn.ImageIndex = 4;
            this.isMemoryLeakColumn.MinWidth = 28;
            this.isMemoryLeakColumn.Name = "gcIsMemLeak";
            this.isMemoryLeakColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isMemoryLeakColumn.OptionsColumn.AllowMove = false;
            this.isMemoryLeakColumn.OptionsColumn.AllowSize = false;
            this.isMemoryLeakColumn.OptionsColumn.FixedWidth = true;
            this.isMemoryLeakColumn.OptionsColumn.ShowCaption = false;
            this.isMemoryLeakColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isMemoryLeakColumn.OptionsFilter.AllowFilter = false;
            this.isMemoryLeakColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isMemoryLeakColumn.ToolTip = "Memory leak instance";
            this.isMemoryLeakColumn.Visible = true;
            this.isMemoryLeakColumn.VisibleIndex = 3;
            this.isMemoryLeakColumn.Width = 29;
            // 
            // isMemoryLeakCheckEdit
            // 
            this.isMemoryLeakCheckEdit.AutoHeight = false;
            this.isMemoryLeakCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isMemoryLeakCheckEdit.DisplayValueChecked = "Memory leak";
            this.isMemoryLeakCheckEdit.DisplayValueUnchecked = " ";
            this.isMemoryLeakCheckEdit.Name = "riCheckIsMemLeak";
            this.isMemoryLeakCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("yO.PictureChecked")));
            this.isMemoryLeakCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("yO.PictureGrayed")));
            this.isMemoryLeakCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("yO.PictureUnchecked")));
            this.isMemoryLeakCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // instanceColumn
            // 
            this.instanceColumn.Caption = "Instance";
            this.instanceColumn.FieldName = "InstanceNo";
            this.instanceColumn.FilterMode = DevExpress.XtraGrid.ColumnFilterMode.DisplayText;
            this.instanceColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instanceColumn.Name = "gcInstance";
            this.instanceColumn.OptionsFilter.AllowAutoFilter = false;
            this.instanceColumn.OptionsFilter.AllowFilter = false;
            this.instanceColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instanceColumn.Visible = true;
            this.instanceColumn.VisibleIndex = 4;
            this.instanceColumn.Width = 28;
            // 
            // addressColumn
            // 
            this.addressColumn.Caption = "Address";
            this.addressColumn.DisplayFormat.FormatString = "0x{0:x}";
            this.addressColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.addressColumn.FieldName = "InstanceAddress";
            this.addressColumn.Name = "gcInstanceAddress";
            this.addressColumn.OptionsFilter.AllowAutoFilter = false;
            this.addressColumn.OptionsFilter.AllowFilter = false;
            this.addressColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.addressColumn.Width = 40;
            // 
            // rootKindColumn
            // 
            this.rootKindColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.rootKindColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.rootKindColumn.Caption = "Root kind";
            this.rootKindColumn.ColumnEdit = this.rootKindComboBox;
            this.rootKindColumn.FieldName = "RootKind";
            this.rootKindColumn.Name = "gcRootKind";
            this.rootKindColumn.OptionsColumn.AllowEdit = false;
            this.rootKindColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.rootKindColumn.OptionsFilter.AllowFilter = false;
            this.rootKindColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Equals;
            this.rootKindColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.rootKindColumn.Visible = true;
            this.rootKindColumn.VisibleIndex = 6;
            this.rootKindColumn.Width = 32;
            // 
            // rootKindComboBox
            // 
            this.rootKindComboBox.AutoHeight = false;
            this.rootKindComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.rootKindComboBox.Items.AddRange(new object[] {
                "Normal",
                "Weak",
                "Pinned",
                "RefCounted",
                "Weak RefCounted",
                "Pinned RefCounted"});
            this.rootKindComboBox.Name = "riRootKindEdit";
            this.rootKindComboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // referencedByColumn
            // 
            this.referencedByColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.referencedByColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.referencedByColumn.Caption = "Referenced by (count)";
            this.referencedByColumn.DisplayFormat.FormatString = "N0";
            this.referencedByColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.referencedByColumn.FieldName = "ReferencedByCount";
            this.referencedByColumn.Name = "gcRefBy";
            this.referencedByColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.referencedByColumn.OptionsFilter.AllowAutoFilter = false;
            this.referencedByColumn.OptionsFilter.AllowFilter = false;
            this.referencedByColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.referencedByColumn.Visible = true;
            this.referencedByColumn.VisibleIndex = 7;
            this.referencedByColumn.Width = 37;
            // 
            // sizeColumn
            // 
            this.sizeColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.sizeColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.sizeColumn.Caption = "Instance bytes";
            this.sizeColumn.DisplayFormat.FormatString = "N0";
            this.sizeColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.sizeColumn.FieldName = "Size";
            this.sizeColumn.Name = "gcSize";
            this.sizeColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.sizeColumn.OptionsFilter.AllowAutoFilter = false;
            this.sizeColumn.OptionsFilter.AllowFilter = false;
            this.sizeColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.sizeColumn.Visible = true;
            this.sizeColumn.VisibleIndex = 8;
            this.sizeColumn.Width = 29;
            // 
            // heldInstancesColumn
            // 
            this.heldInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.heldInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.heldInstancesColumn.Caption = "Held instances";
            this.heldInstancesColumn.DisplayFormat.FormatString = "N0";
            this.heldInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.heldInstancesColumn.FieldName = "HeldInstancesCount";
            this.heldInstancesColumn.Name = "gcHeldInstances";
            this.heldInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldInstancesColumn.OptionsFilter.AllowFilter = false;
            this.heldInstancesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.heldInstancesColumn.Visible = true;
            this.heldInstancesColumn.VisibleIndex = 9;
            this.heldInstancesColumn.Width = 29;
            // 
            // heldBytesColumn
            // 
            this.heldBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.heldBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.heldBytesColumn.Caption = "Held bytes";
            this.heldBytesColumn.DisplayFormat.FormatString = "N0";
            this.heldBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.heldBytesColumn.FieldName = "HeldBytesCount";
            this.heldBytesColumn.Name = "gcHeldBytes";
            this.heldBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldBytesColumn.OptionsFilter.AllowFilter = false;
            this.heldBytesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.heldBytesColumn.Visible = true;
            this.heldBytesColumn.VisibleIndex = 10;
            this.heldBytesColumn.Width = 29;
            // 
            // reachableInstancesColumn
            // 
            this.reachableInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.reachableInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.reachableInstancesColumn.Caption = "Reachable instances";
            this.reachableInstancesColumn.DisplayFormat.FormatString = "N0";
            this.reachableInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.reachableInstancesColumn.FieldName = "ReachableInstancesCount";
            this.reachableInstancesColumn.Name = "gcReachableInstances";
            this.reachableInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableInstancesColumn.OptionsFilter.AllowFilter = false;
            this.reachableInstancesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.reachableInstancesColumn.Visible = true;
            this.reachableInstancesColumn.VisibleIndex = 11;
            this.reachableInstancesColumn.Width = 29;
            // 
            // reachableBytesColumn
            // 
            this.reachableBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.reachableBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.reachableBytesColumn.Caption = "Reachable bytes";
            this.reachableBytesColumn.DisplayFormat.FormatString = "N0";
            this.reachableBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.reachableBytesColumn.FieldName = "ReachableBytesCount";
            this.reachableBytesColumn.Name = "gcReachableBytes";
            this.reachableBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableBytesColumn.OptionsFilter.AllowFilter = false;
            this.reachableBytesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.reachableBytesColumn.Visible = true;
            this.reachableBytesColumn.VisibleIndex = 12;
            this.reachableBytesColumn.Width = 22;
            // 
            // ageColumn
            // 
            this.ageColumn.Caption = "Age";
            this.ageColumn.DisplayFormat.FormatString = "N0";
            this.ageColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.ageColumn.FieldName = "Age";
            this.ageColumn.Name = "gcAge";
            this.ageColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.ageColumn.OptionsFilter.AllowAutoFilter = false;
            this.ageColumn.OptionsFilter.AllowFilter = false;
            this.ageColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.ageColumn.Visible = true;
            this.ageColumn.VisibleIndex = 13;
            this.ageColumn.Width = 36;
            // 
            // typeColumn
            // 
            this.typeColumn.Caption = "Type";
            this.typeColumn.FieldName = "TypeName";
            this.typeColumn.Name = "gcType";
            this.typeColumn.OptionsFilter.AllowFilter = false;
            this.typeColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.typeColumn.Visible = true;
            this.typeColumn.VisibleIndex = 5;
            this.typeColumn.Width = 59;
            // 
            // valueColumn
            // 
            this.valueColumn.Caption = "Value";
            this.valueColumn.FieldName = "Value";
            this.valueColumn.Name = "gcValue";
            this.valueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.valueColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.valueColumn.Visible = true;
            this.valueColumn.VisibleIndex = 14;
            // 
            // usedArrayComponentsColumn
            // 
            this.usedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.usedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.usedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.usedArrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.usedArrayComponentsColumn.FieldName = "UsedArrayComponentsCount";
            this.usedArrayComponentsColumn.Name = "gcUsedArrayComponents";
            this.usedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.usedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.usedArrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.usedArrayComponentsColumn.Visible = true;
            this.usedArrayComponentsColumn.VisibleIndex = 15;
            // 
            // arrayComponentsColumn
            // 
            this.arrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.arrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.arrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.arrayComponentsColumn.FieldName = "ArrayComponentsCount";
            this.arrayComponentsColumn.Name = "gcArrayComponents";
            this.arrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.arrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.arrayComponentsColumn.Visible = true;
            this.arrayComponentsColumn.VisibleIndex = 16;
            // 
            // arrayUsageColumn
            // 
            this.arrayUsageColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayUsageColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.arrayUsageColumn.DisplayFormat.FormatString = "P1";
            this.arrayUsageColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.arrayUsageColumn.FieldName = "ArrayUsageFraction";
            this.arrayUsageColumn.Name = "gcArrayUsage";
            this.arrayUsageColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayUsageColumn.OptionsFilter.AllowFilter = false;
            this.arrayUsageColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.arrayUsageColumn.Visible = true;
            this.arrayUsageColumn.VisibleIndex = 17;
            // 
            // unusedArrayComponentsColumn
            // 
            this.unusedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.unusedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.unusedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.unusedArrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.unusedArrayComponentsColumn.FieldName = "UnusedArrayComponentsCount";
            this.unusedArrayComponentsColumn.Name = "gcUnusedArrayComponents";
            this.unusedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.unusedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.unusedArrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.unusedArrayComponentsColumn.Visible = true;
            this.unusedArrayComponentsColumn.VisibleIndex = 18;
            // 
            // summaryInfo
            // 
            this.summaryInfo.BackColor = System.Drawing.SystemColors.Info;
            this.summaryInfo.LinkText = "";
            this.summaryInfo.DesignText = "Total instances: 123 etc.";
            this.summaryInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.summaryInfo.ShowIcon = false;
            this.summaryInfo.BorderPadding = new System.Windows.Forms.Padding(1);
            this.summaryInfo.Location = new System.Drawing.Point(0, 0);
            this.summaryInfo.MaxLines = int.MaxValue;
            this.summaryInfo.Name = "summaryInfo";
            this.summaryInfo.Size = new System.Drawing.Size(941, 26);
            this.summaryInfo.TabIndex = 0;
            this.summaryInfo.Text = "Total instances: 123 etc.";
            this.summaryInfo.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // allocationStacksPanel
            // 
            this.allocationStacksPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.allocationStacksPanel.Appearance.Options.UseBackColor = true;
            this.allocationStacksPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.allocationStacksPanel.Controls.Add(this.stackDepthLabel);
            this.allocationStacksPanel.Controls.Add(this.hideZeroStacksCheckEdit);
            this.allocationStacksPanel.Controls.Add(this.sortStacksLabel);
            this.allocationStacksPanel.Controls.Add(this.stackDepthComboBox);
            this.allocationStacksPanel.Controls.Add(this.stackSortComboBox);
            this.allocationStacksPanel.Controls.Add(this.instanceNavigator);
            this.allocationStacksPanel.Controls.Add(this.showDetailsButton);
            this.allocationStacksPanel.Controls.Add(this.callStackGroup);
            this.allocationStacksPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allocationStacksPanel.Location = new System.Drawing.Point(0, 0);
            this.allocationStacksPanel.Name = "allocationStacksPanel";
            this.allocationStacksPanel.Padding = new System.Windows.Forms.Padding(6, 57, 6, 6);
            this.allocationStacksPanel.Size = new System.Drawing.Size(499, 433);
            this.allocationStacksPanel.TabIndex = 0;
            // 
            // stackDepthLabel
            // 
            this.stackDepthLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.stackDepthLabel.Location = new System.Drawing.Point(12, 31);
            this.stackDepthLabel.Name = "stackDepthLabel";
            this.stackDepthLabel.Size = new System.Drawing.Size(61, 13);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            // 
            // hideZeroStacksCheckEdit
            // 
            this.hideZeroStacksCheckEdit.EditValue = true;
            this.hideZeroStacksCheckEdit.Location = new System.Drawing.Point(298, 6);
            this.hideZeroStacksCheckEdit.Name = "hideZeroStacksCheckEdit";
            this.hideZeroStacksCheckEdit.Properties.Caption = "Hide stacks with zero sort value";
            this.hideZeroStacksCheckEdit.Size = new System.Drawing.Size(174, 19);
            this.hideZeroStacksCheckEdit.TabIndex = 2;
            // 
            // sortStacksLabel
            // 
            this.sortStacksLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.sortStacksLabel.Location = new System.Drawing.Point(12, 8);
            this.sortStacksLabel.Name = "sortStacksLabel";
            this.sortStacksLabel.Size = new System.Drawing.Size(72, 13);
            this.sortStacksLabel.TabIndex = 0;
            this.sortStacksLabel.Text = "Sort stacks by:";
            // 
            // stackDepthComboBox
            // 
            this.stackDepthComboBox.Location = new System.Drawing.Point(112, 29);
            this.stackDepthComboBox.Name = "stackDepthComboBox";
            this.stackDepthComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.stackDepthComboBox.Size = new System.Drawing.Size(180, 20);
            this.stackDepthComboBox.TabIndex = 4;
            // 
            // stackSortComboBox
            // 
            this.stackSortComboBox.Location = new System.Drawing.Point(112, 6);
            this.stackSortComboBox.Name = "stackSortComboBox";
            this.stackSortComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.stackSortComboBox.Properties.DropDownRows = 10;
            this.stackSortComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.stackSortComboBox.Size = new System.Drawing.Size(180, 20);
            this.stackSortComboBox.TabIndex = 1;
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
            this.instanceNavigator.Location = new System.Drawing.Point(112, 56);
            this.instanceNavigator.Name = "instanceNavigator";
            this.instanceNavigator.Size = new System.Drawing.Size(180, 21);
            this.instanceNavigator.TabIndex = 6;
            this.instanceNavigator.TabStop = true;
            this.instanceNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.instanceNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // showDetailsButton
            // 
            this.showDetailsButton.Enabled = false;
            this.showDetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showDetailsButton.Location = new System.Drawing.Point(298, 56);
            this.showDetailsButton.Name = "showDetailsButton";
            this.showDetailsButton.Size = new System.Drawing.Size(85, 23);
            this.showDetailsButton.TabIndex = 7;
            this.showDetailsButton.Text = "Show details";
            this.showDetailsButton.Click += new System.EventHandler(this.OnShowDetailsClick);
            // 
            // callStackGroup
            // 
            this.callStackGroup.Controls.Add(this.callStackSyncButton);
            this.callStackGroup.Controls.Add(this.callStackPanel);
            this.callStackGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackGroup.Location = new System.Drawing.Point(6, 57);
            this.callStackGroup.Name = "callStackGroup";
            this.callStackGroup.Padding = new System.Windows.Forms.Padding(6, 13, 6, 6);
            this.callStackGroup.Size = new System.Drawing.Size(487, 370);
            this.callStackGroup.TabIndex = 5;
            this.callStackGroup.Text = "Call stack:";
            // 
            // callStackPanel
            // 
            this.callStackPanel.Controls.Add(this.callStackHiddenLabel);
            this.callStackPanel.Controls.Add(this.callStackCalculateNowLink);
            this.callStackPanel.Controls.Add(this.callStackProgressBar);
            this.callStackPanel.Controls.Add(this.callStackStatusLabel);
            this.callStackPanel.Controls.Add(this.callStackList);
            this.callStackPanel.Controls.Add(this.callStackInfo);
            this.callStackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackPanel.Location = new System.Drawing.Point(8, 35);
            this.callStackPanel.Name = "callStackPanel";
            this.callStackPanel.Size = new System.Drawing.Size(471, 327);
            this.callStackPanel.TabIndex = 10;
            // 
            // callStackHiddenLabel
            // 
            this.callStackHiddenLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackHiddenLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.callStackHiddenLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.callStackHiddenLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.callStackHiddenLabel.Location = new System.Drawing.Point(58, 109);
            this.callStackHiddenLabel.Name = "callStackHiddenLabel";
            this.callStackHiddenLabel.Size = new System.Drawing.Size(354, 27);
            this.callStackHiddenLabel.TabIndex = 1;
            this.callStackHiddenLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.callStackHiddenLabel.Visible = false;
            // 
            // callStackCalculateNowLink
            // 
            this.callStackCalculateNowLink.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackCalculateNowLink.AutoSize = true;
            this.callStackCalculateNowLink.BackColor = System.Drawing.SystemColors.Window;
            this.callStackCalculateNowLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.callStackCalculateNowLink.Location = new System.Drawing.Point(67, 123);
            this.callStackCalculateNowLink.Name = "callStackCalculateNowLink";
            this.callStackCalculateNowLink.Size = new System.Drawing.Size(345, 18);
            this.callStackCalculateNowLink.TabIndex = 3;
            this.callStackCalculateNowLink.TabStop = true;
            this.callStackCalculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.callStackCalculateNowLink.UseCompatibleTextRendering = true;
            this.callStackCalculateNowLink.Visible = false;
            // 
            // callStackProgressBar
            // 
            this.callStackProgressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackProgressBar.Location = new System.Drawing.Point(185, 122);
            this.callStackProgressBar.Name = "callStackProgressBar";
            this.callStackProgressBar.Size = new System.Drawing.Size(100, 18);
            this.callStackProgressBar.TabIndex = 4;
            // 
            // callStackStatusLabel
            // 
            this.callStackStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackStatusLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.callStackStatusLabel.Location = new System.Drawing.Point(159, 107);
            this.callStackStatusLabel.Name = "callStackStatusLabel";
            this.callStackStatusLabel.Size = new System.Drawing.Size(142, 13);
            this.callStackStatusLabel.TabIndex = 2;
            this.callStackStatusLabel.Text = "Retrieving allocation stacks...";
            // 
            // callStackList
            // 
            this.callStackList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackList.ShowSourceLinks = false;
            this.callStackList.HorizontalScrollbar = true;
            this.callStackList.Location = new System.Drawing.Point(0, 0);
            this.callStackList.Name = "callStackList";
            this.callStackList.Session = null;
            this.callStackList.Size = new System.Drawing.Size(471, 305);
            this.callStackList.TabIndex = 0;
            // 
            // callStackInfo
            // 
            this.callStackInfo.BackColor = System.Drawing.SystemColors.Info;
            this.callStackInfo.LinkText = "";
            this.callStackInfo.DesignText = "infoControl1 in allocation stacks";
            this.callStackInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.callStackInfo.ShowIcon = false;
            this.callStackInfo.BorderPadding = new System.Windows.Forms.Padding(1);
            this.callStackInfo.Location = new System.Drawing.Point(0, 305);
            this.callStackInfo.MaxLines = int.MaxValue;
            this.callStackInfo.Name = "callStackInfo";
            this.callStackInfo.Size = new System.Drawing.Size(471, 22);
            this.callStackInfo.TabIndex = 5;
            this.callStackInfo.Text = "infoControl1 in allocation stacks";
            this.callStackInfo.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // rootPathHiddenLabel
            // 
            this.rootPathHiddenLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathHiddenLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.rootPathHiddenLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.rootPathHiddenLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.rootPathHiddenLabel.Location = new System.Drawing.Point(82, 242);
            this.rootPathHiddenLabel.Name = "rootPathHiddenLabel";
            this.rootPathHiddenLabel.Size = new System.Drawing.Size(354, 27);
            this.rootPathHiddenLabel.TabIndex = 1;
            this.rootPathHiddenLabel.Text = "Root path is hidden for the selected instance(s)";
            this.rootPathHiddenLabel.Visible = false;
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsPanel.Location = new System.Drawing.Point(0, 0);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.Padding = new System.Windows.Forms.Padding(6);
            this.rootPathsPanel.Size = new System.Drawing.Size(499, 433);
            this.rootPathsPanel.TabIndex = 0;
            // 
            // instancesPanel
            // 
            this.instancesPanel.BackColor = System.Drawing.SystemColors.Control;
            this.instancesPanel.Controls.Add(this.instancesGrid);
            this.instancesPanel.Controls.Add(this.stackFilterPanel);
            this.instancesPanel.Controls.Add(this.progressPanel);
            this.instancesPanel.Controls.Add(this.truncatedLabel);
            this.instancesPanel.Controls.Add(this.groupByTypeCheckEdit);
            this.instancesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesPanel.Location = new System.Drawing.Point(0, 0);
            this.instancesPanel.Name = "instancesPanel";
            this.instancesPanel.Padding = new System.Windows.Forms.Padding(4, 4, 0, 4);
            this.instancesPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesPanel.TabIndex = 0;
            // 
            // stackFilterPanel
            // 
            this.stackFilterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stackFilterPanel.Location = new System.Drawing.Point(4, 4);
            this.stackFilterPanel.Name = "stackFilterPanel";
            this.stackFilterPanel.Size = new System.Drawing.Size(495, 350);
            this.stackFilterPanel.TabIndex = 3;
            // 
            // progressPanel
            // 
            this.progressPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.progressPanel.Controls.Add(this.calculateNowLink);
            this.progressPanel.Controls.Add(this.progressLabel);
            this.progressPanel.Controls.Add(this.progressBar);
            this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressPanel.Location = new System.Drawing.Point(4, 354);
            this.progressPanel.Name = "progressPanel";
            this.progressPanel.Size = new System.Drawing.Size(495, 43);
            this.progressPanel.TabIndex = 1;
            // 
            // calculateNowLink
            // 
            this.calculateNowLink.AutoSize = true;
            this.calculateNowLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.calculateNowLink.Location = new System.Drawing.Point(4, 20);
            this.calculateNowLink.Name = "calculateNowLink";
            this.calculateNowLink.Size = new System.Drawing.Size(345, 18);
            this.calculateNowLink.TabIndex = 1;
            this.calculateNowLink.TabStop = true;
            this.calculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calculateNowLink.UseCompatibleTextRendering = true;
            this.calculateNowLink.Visible = false;
            // 
            // progressLabel
            // 
            this.progressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressLabel.Location = new System.Drawing.Point(4, 4);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(225, 13);
            this.progressLabel.TabIndex = 0;
            this.progressLabel.Text = "Calculating size (with children) - All instances...";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(4, 20);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(485, 18);
            this.progressBar.TabIndex = 2;
            // 
            // truncatedLabel
            // 
            this.truncatedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.truncatedLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.truncatedLabel.Location = new System.Drawing.Point(4, 397);
            this.truncatedLabel.Name = "truncatedLabel";
            this.truncatedLabel.Size = new System.Drawing.Size(495, 13);
            this.truncatedLabel.TabIndex = 2;
            this.truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // groupByTypeCheckEdit
            // 
            this.groupByTypeCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "GroupByType", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.groupByTypeCheckEdit.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupByTypeCheckEdit.Location = new System.Drawing.Point(4, 410);
            this.groupByTypeCheckEdit.Name = "groupByTypeCheckEdit";
            this.groupByTypeCheckEdit.Properties.Caption = "Group by type";
            this.groupByTypeCheckEdit.Size = new System.Drawing.Size(495, 19);
            this.groupByTypeCheckEdit.TabIndex = 3;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(TypeDetailsPresenterSettings);
            // 
            // dockManager
            // 
            this.dockManager.BaseLayoutName = null;
            this.dockManager.DockingOptions.ShowAutoHideButton = false;
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.Form = this.dockHost;
            this.dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
                this.tabContainerPanel,
                this.graphDockPanel});
            this.dockManager.TopZIndexControls.AddRange(new string[] {
                "DevExpress.XtraBars.BarDockControl",
                "DevExpress.XtraBars.StandaloneBarDockControl",
                "System.Windows.Forms.StatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // dockHost
            // 
            this.dockHost.Controls.Add(this.graphDockPanel);
            this.dockHost.Controls.Add(this.tabContainerPanel);
            this.dockHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockHost.Location = new System.Drawing.Point(0, 26);
            this.dockHost.Name = "dockHost";
            this.dockHost.Size = new System.Drawing.Size(941, 487);
            this.dockHost.TabIndex = 0;
            // 
            // graphDockPanel
            // 
            this.graphDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.graphDockPanel.Appearance.Options.UseBackColor = true;
            this.graphDockPanel.Controls.Add(this.graphContainer);
            this.graphDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.graphDockPanel.FloatSize = new System.Drawing.Size(434, 487);
            this.graphDockPanel.ID = new System.Guid("3297ed56-a4d5-4279-b31d-ed37d0397ad3");
            this.graphDockPanel.Location = new System.Drawing.Point(507, 0);
            this.graphDockPanel.Name = "graphDockPanel";
            this.graphDockPanel.OriginalSize = new System.Drawing.Size(434, 200);
            this.graphDockPanel.Size = new System.Drawing.Size(434, 487);
            this.graphDockPanel.Text = "Instances graph";
            // 
            // graphContainer
            // 
            this.graphContainer.Controls.Add(this.graphUnavailableLabel);
            this.graphContainer.Location = new System.Drawing.Point(4, 23);
            this.graphContainer.Name = "graphContainer";
            this.graphContainer.Size = new System.Drawing.Size(426, 460);
            this.graphContainer.TabIndex = 0;
            // 
            // graphUnavailableLabel
            // 
            this.graphUnavailableLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.graphUnavailableLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.graphUnavailableLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.graphUnavailableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphUnavailableLabel.Location = new System.Drawing.Point(0, 0);
            this.graphUnavailableLabel.Name = "graphUnavailableLabel";
            this.graphUnavailableLabel.Size = new System.Drawing.Size(426, 460);
            this.graphUnavailableLabel.TabIndex = 1;
            this.graphUnavailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // tabContainerPanel
            // 
            this.tabContainerPanel.ActiveChild = this.allocationStacksDockPanel;
            this.tabContainerPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.tabContainerPanel.Appearance.Options.UseBackColor = true;
            this.tabContainerPanel.Controls.Add(this.instancesDockPanel);
            this.tabContainerPanel.Controls.Add(this.rootPathsDockPanel);
            this.tabContainerPanel.Controls.Add(this.allocationStacksDockPanel);
            this.tabContainerPanel.Controls.Add(this.staticFieldsDockPanel);
            this.tabContainerPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.tabContainerPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.tabContainerPanel.FloatVertical = true;
            this.tabContainerPanel.ID = new System.Guid("1cdd3156-02ff-4e9d-beac-eca3dc111aa0");
            this.tabContainerPanel.Location = new System.Drawing.Point(0, 0);
            this.tabContainerPanel.Name = "tabContainerPanel";
            this.tabContainerPanel.OriginalSize = new System.Drawing.Size(507, 200);
            this.tabContainerPanel.Size = new System.Drawing.Size(507, 487);
            this.tabContainerPanel.Tabbed = true;
            this.tabContainerPanel.Text = "panelContainer1";
            // 
            // instancesDockPanel
            // 
            this.instancesDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.instancesDockPanel.Appearance.Options.UseBackColor = true;
            this.instancesDockPanel.Controls.Add(this.instancesContainer);
            this.instancesDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instancesDockPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.instancesDockPanel.FloatVertical = true;
            this.instancesDockPanel.ID = new System.Guid("6163fbda-8fc7-44c3-95b0-f8ffabeb00ee");
            this.instancesDockPanel.Location = new System.Drawing.Point(4, 23);
            this.instancesDockPanel.Name = "instancesDockPanel";
            this.instancesDockPanel.OriginalSize = new System.Drawing.Size(200, 200);
            this.instancesDockPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesDockPanel.Text = "Instances";
            // 
            // instancesContainer
            // 
            this.instancesContainer.Controls.Add(this.instancesPanel);
            this.instancesContainer.Location = new System.Drawing.Point(0, 0);
            this.instancesContainer.Name = "instancesContainer";
            this.instancesContainer.Size = new System.Drawing.Size(499, 433);
            this.instancesContainer.TabIndex = 0;
            // 
            // rootPathsDockPanel
            // 
            this.rootPathsDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.rootPathsDockPanel.Appearance.Options.UseBackColor = true;
            this.rootPathsDockPanel.Controls.Add(this.rootPathsContainer);
            this.rootPathsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPathsDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.rootPathsDockPanel.FloatVertical = true;
            this.rootPathsDockPanel.ID = new System.Guid("30ac342c-69d5-41ed-a97b-b98843f28c55");
            this.rootPathsDockPanel.Location = new System.Drawing.Point(4, 23);
            this.rootPathsDockPanel.Name = "rootPathsDockPanel";
            this.rootPathsDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.rootPathsDockPanel.Size = new System.Drawing.Size(499, 433);
            this.rootPathsDockPanel.Text = "Shortest root paths";
            // 
            // rootPathsContainer
            // 
            this.rootPathsContainer.Controls.Add(this.rootPathSyncButton);
            this.rootPathsContainer.Controls.Add(this.showPathDetailsButton);
            this.rootPathsContainer.Controls.Add(this.rootPathHiddenLabel);
            this.rootPathsContainer.Controls.Add(this.rootPathsPanel);
            this.rootPathsContainer.Location = new System.Drawing.Point(0, 0);
            this.rootPathsContainer.Name = "rootPathsContainer";
            this.rootPathsContainer.Size = new System.Drawing.Size(499, 433);
            this.rootPathsContainer.TabIndex = 0;
            // 
            // rootPathSyncButton
            // 
            this.rootPathSyncButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rootPathSyncButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.rootPathSyncButton.Image = ImageResources.SyncImage;
            this.rootPathSyncButton.Location = new System.Drawing.Point(435, 75);
            this.rootPathSyncButton.Name = "rootPathSyncButton";
            this.rootPathSyncButton.Size = new System.Drawing.Size(51, 23);
            this.rootPathSyncButton.TabIndex = 9;
            this.rootPathSyncButton.Text = "Sync";
            this.rootPathSyncButton.Click += new System.EventHandler(this.OnRootPathSyncClick);
            // 
            // showPathDetailsButton
            // 
            this.showPathDetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showPathDetailsButton.Location = new System.Drawing.Point(296, 75);
            this.showPathDetailsButton.Name = "showPathDetailsButton";
            this.showPathDetailsButton.Size = new System.Drawing.Size(85, 23);
            this.showPathDetailsButton.TabIndex = 2;
            this.showPathDetailsButton.Text = "Show details";
            this.showPathDetailsButton.Click += new System.EventHandler(this.OnShowPathDetailsClick);
            // 
            // allocationStacksDockPanel
            // 
            this.allocationStacksDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.allocationStacksDockPanel.Appearance.Options.UseBackColor = true;
            this.allocationStacksDockPanel.Controls.Add(this.allocationStacksContainer);
            this.allocationStacksDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.allocationStacksDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.allocationStacksDockPanel.FloatVertical = true;
            this.allocationStacksDockPanel.ID = new System.Guid("ae5d1325-84fb-4692-9114-648c2b5e7d2a");
            this.allocationStacksDockPanel.Location = new System.Drawing.Point(4, 23);
            this.allocationStacksDockPanel.Name = "allocationStacksDockPanel";
            this.allocationStacksDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.allocationStacksDockPanel.Size = new System.Drawing.Size(499, 433);
            this.allocationStacksDockPanel.Text = "Allocation stacks";
            this.allocationStacksDockPanel.Click += new System.EventHandler(this.OnAllocationStacksPanelClick);
            // 
            // allocationStacksContainer
            // 
            this.allocationStacksContainer.Controls.Add(this.allocationStacksPanel);
            this.allocationStacksContainer.Location = new System.Drawing.Point(0, 0);
            this.allocationStacksContainer.Name = "allocationStacksContainer";
            this.allocationStacksContainer.Size = new System.Drawing.Size(499, 433);
            this.allocationStacksContainer.TabIndex = 0;
            // 
            // staticFieldsDockPanel
            // 
            this.staticFieldsDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.staticFieldsDockPanel.Appearance.Options.UseBackColor = true;
            this.staticFieldsDockPanel.Controls.Add(this.staticFieldsContainer);
            this.staticFieldsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.staticFieldsDockPanel.FloatSize = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.FloatVertical = true;
            this.staticFieldsDockPanel.ID = new System.Guid("c541f5be-584e-4373-ae80-29ab507ea602");
            this.staticFieldsDockPanel.Location = new System.Drawing.Point(4, 23);
            this.staticFieldsDockPanel.Name = "staticFieldsDockPanel";
            this.staticFieldsDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.staticFieldsDockPanel.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.Text = "Static field values";
            // 
            // staticFieldsContainer
            // 
            this.staticFieldsContainer.Controls.Add(this.staticFieldsTree);
            this.staticFieldsContainer.Controls.Add(this.showHexCheckBox);
            this.staticFieldsContainer.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsContainer.Name = "staticFieldsContainer";
            this.staticFieldsContainer.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsContainer.TabIndex = 0;
            // 
            // staticFieldsTree
            // 
            this.staticFieldsTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.staticFieldsTree.ShowRootNode = false;
            this.staticFieldsTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
                this.fieldNameColumn,
                this.fieldValueColumn,
                this.fieldTypeColumn});
            this.staticFieldsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.staticFieldsTree.ShowStaticIcons = true;
            this.staticFieldsTree.ValueDisplayMode = AppServices.ValueDisplayMode.Default;
            this.staticFieldsTree.StaticBackColor = System.Drawing.SystemColors.Control;
            this.staticFieldsTree.SeparatorColor = System.Drawing.SystemColors.ControlDark;
            this.staticFieldsTree.ShowSeparators = true;
            this.staticFieldsTree.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsTree.Name = "staticFieldsTree";
            this.staticFieldsTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.staticFieldsTree.OptionsBehavior.Editable = false;
            this.staticFieldsTree.OptionsMenu.EnableFooterMenu = false;
            this.staticFieldsTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.staticFieldsTree.OptionsView.ShowIndicator = false;
            this.staticFieldsTree.SelectImageList = this.staticFieldImages;
            this.staticFieldsTree.Size = new System.Drawing.Size(499, 415);
            this.staticFieldsTree.TabIndex = 7;
            ((DockState)(this.staticFieldsTree)).Context = null;
            // 
            // fieldNameColumn
            // 
            this.fieldNameColumn.Caption = "Name";
            this.fieldNameColumn.FieldName = "Name";
            this.fieldNameColumn.MinWidth = 63;
            this.fieldNameColumn.Name = "treeListColumn1";
            this.fieldNameColumn.OptionsColumn.AllowMove = false;
            this.fieldNameColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.fieldNameColumn.OptionsColumn.AllowSort = false;
            this.fieldNameColumn.Visible = true;
            this.fieldNameColumn.VisibleIndex = 0;
            // 
            // fieldValueColumn
            // 
            this.fieldValueColumn.Caption = "Value";
            this.fieldValueColumn.FieldName = "Value";
            this.fieldValueColumn.Name = "treeListColumn2";
            this.fieldValueColumn.OptionsColumn.AllowMove = false;
            this.fieldValueColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.fieldValueColumn.OptionsColumn.AllowSort = false;
            this.fieldValueColumn.Visible = true;
            this.fieldValueColumn.VisibleIndex = 1;
            // 
            // fieldTypeColumn
            // 
            this.fieldTypeColumn.Caption = "Type";
            this.fieldTypeColumn.FieldName = "Type";
            this.fieldTypeColumn.Name = "treeListColumn3";
            this.fieldTypeColumn.OptionsColumn.AllowMove = false;
            this.fieldTypeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.fieldTypeColumn.OptionsColumn.AllowSort = false;
            this.fieldTypeColumn.Visible = true;
            this.fieldTypeColumn.VisibleIndex = 2;
            // 
            // staticFieldImages
            // 
            this.staticFieldImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("HE.ImageStream")));
            this.staticFieldImages.TransparentColor = System.Drawing.Color.Magenta;
            this.staticFieldImages.Images.SetKeyName(13, "static.png");
            // 
            // showHexCheckBox
            // 
            this.showHexCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.showHexCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHexCheckBox.Location = new System.Drawing.Point(0, 415);
            this.showHexCheckBox.Name = "showHexCheckBox";
            this.showHexCheckBox.Size = new System.Drawing.Size(499, 18);
            this.showHexCheckBox.TabIndex = 6;
            this.showHexCheckBox.Text = "Show hexadecimal values";
            this.showHexCheckBox.CheckedChanged += new System.EventHandler(this.OnShowHexCheckedChanged);
            // 
            // TypeDetailsControl
            // 
            this.Controls.Add(this.dockHost);
            this.Controls.Add(this.summaryInfo);
            this.Name = "TypeDetailsControl";
            this.Title = "Type Details";
            this.Size = new System.Drawing.Size(941, 513);
            ((System.ComponentModel.ISupportInitialize)(this.compactView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.analysisIssueComboBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.isNewCheckEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.isDisposedCheckEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.isMemoryLeakCheckEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootKindComboBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocationStacksPanel)).EndInit();
            this.allocationStacksPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hideZeroStacksCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackDepthComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackSortComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackGroup)).EndInit();
            this.callStackGroup.ResumeLayout(false);
            this.callStackPanel.ResumeLayout(false);
            this.callStackPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.callStackProgressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackList)).EndInit();
            this.instancesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.progressPanel)).EndInit();
            this.progressPanel.ResumeLayout(false);
            this.progressPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupByTypeCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).EndInit();
            this.dockHost.ResumeLayout(false);
            this.graphDockPanel.ResumeLayout(false);
            this.graphContainer.ResumeLayout(false);
            this.tabContainerPanel.ResumeLayout(false);
            this.instancesDockPanel.ResumeLayout(false);
            this.instancesContainer.ResumeLayout(false);
            this.rootPathsDockPanel.ResumeLayout(false);
            this.rootPathsContainer.ResumeLayout(false);
            this.allocationStacksDockPanel.ResumeLayout(false);
            this.allocationStacksContainer.ResumeLayout(false);
            this.staticFieldsDockPanel.ResumeLayout(false);
            this.staticFieldsContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldsTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldImages)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Re-raises grid selection changes with empty arguments, so listeners never depend on the
        /// grid's own event data.
        /// </summary>
        private void OnGridSelectionChanged(
            object sender,
            DevExpress.Data.SelectionChangedEventArgs e) {
            if (this.SelectionChanged != null) {
                this.SelectionChanged(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Both details buttons only forward their click as a request event. What happens next is
        /// up to whoever subscribed.
        /// </summary>
        private void OnShowPathDetailsClick(object sender, System.EventArgs e) {
            if (this.ShowPathDetailsRequested != null) {
                this.ShowPathDetailsRequested(this, System.EventArgs.Empty);
            }
        }
        
        private void OnShowDetailsClick(object sender, System.EventArgs e) {
            if (this.ShowDetailsRequested != null) {
                this.ShowDetailsRequested (this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Makes each click step through three states: null, then true, then false, then back to
        /// null. In the flag columns, null means no filter and true or false filters for that
        /// value.
        /// </summary>
        private void OnCheckEditValueChanging(object sender,
            DevExpress.XtraEditors.Controls.ChangingEventArgs e) {
            if (e.OldValue == null) {
                e.NewValue = true;
            } else if ((bool)e.OldValue) {
                e.NewValue = false;
            } else {
                e.NewValue = null;
            }
        }
        
        /// <summary>
        /// The view's column filter event and the grid control's FilterChanged, wired in the
        /// constructor, both feed the same public FilterChanged event.
        /// </summary>
        private void OnColumnFilterChanged(object sender, System.EventArgs e) {
            if (this.FilterChanged != null) {
                this.FilterChanged (this, System.EventArgs.Empty);
            }
        }
        
        private void OnGridFilterChanged(object sender, System.EventArgs e) {
            if (this.FilterChanged != null) {
                this.FilterChanged(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Rows whose InstanceId equals TypeInstanceId.Empty show
        /// ImageResources.RemainingInstancesText in the instance column and a blank in every other
        /// cell. In the value column, a non-empty value on a string-typed instance is wrapped in
        /// double quotes, so abc is displayed as "abc".
        /// </summary>
        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e) {
            InstanceEntry entry = this.instancesView.GetRow(e.RowHandle) as InstanceEntry;
            if (entry != null) {
                if (entry.InstanceId == TypeInstanceId.Empty) {
                    if (e.Column == this.instanceColumn) {
                        e.DisplayText = ImageResources.RemainingInstancesText;
                    } else {
                        e.DisplayText = "";
                    }
                } else if (e.Column == this.valueColumn &&
                    !string.IsNullOrEmpty(e.Value as string) &&
                    entry.Type.CorElementType == CorElementType.String) {
                    e.DisplayText = "\"" + e.Value + "\"";
                }
            }
        }

        /// <summary>
        /// Custom comparison for all columns. A row with an empty instance id compares greater than
        /// any other row, and a null cell value compares greater than a non-null one. When both
        /// sides match, the result is 0. Pairs that none of these rules handle fall back to the
        /// grid's normal comparison.
        /// </summary>
        private void OnCustomColumnSort(
            object sender,
            CustomColumnSortEventArgs e) {
            InstanceEntry first = e.RowObject1 as InstanceEntry;
            InstanceEntry second = e.RowObject2 as InstanceEntry;
            if (first != null && second != null) {
                if (first.InstanceId == TypeInstanceId.Empty) {
                    if (second.InstanceId == TypeInstanceId.Empty) {
                        e.Result = 0;
                    } else {
                        e.Result = 1;
                    }
                    e.Handled = true;
                } else if (second.InstanceId == TypeInstanceId.Empty) {
                    e.Result = -1;
                    e.Handled = true;
                } else if (e.Value1 == null) {
                    if (e.Value2 == null) {
                        e.Result = 0;
                    } else {
                        e.Result = 1;
                    }
                    e.Handled = true;
                } else if (e.Value2 == null) {
                    e.Result = -1;
                    e.Handled = true;
                }
            }
            // Only results set here are negated for descending order. Example: first row empty id
            // and second normal gives 1 in ascending order and -1 in descending.
            if (e.Handled && e.SortOrder == DevExpress.Data.ColumnSortOrder.Descending) {
                e.Result = -e.Result;
            }
        }

        /// <summary>
        /// Forwards grid layout changes, such as column moves or resizing, to LayoutChanged
        /// subscribers.
        /// </summary>
        private void OnGridLayout(
            object sender,
            System.EventArgs e) {
            if (this.LayoutChanged != null) {
                this.LayoutChanged(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Lets code elsewhere in the assembly raise DataRefreshed, and likewise DetailsRefreshed
        /// below, from this control.
        /// </summary>
        internal void RaiseDataRefreshed() {
            if (this.DataRefreshed != null) {
                this.DataRefreshed (this, System.EventArgs.Empty);
            }
        }
        
        internal void RaiseDetailsRefreshed() {
            if (this.DetailsRefreshed != null) {
                this.DetailsRefreshed (this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Only the auto-filter row of the root kind column gets the combo editor. Its items are
        /// the RootKindItem objects set in the constructor.
        /// </summary>
        private void OnCustomRowCellEdit(
            object sender,
            CustomRowCellEditEventArgs e) {
            if (e.Column == this.rootKindColumn &&
                e.RowHandle == DevExpress.XtraGrid.GridControl.AutoFilterRowHandle) {
                e.RepositoryItem = this.rootKindComboBox;
            }
        }

        private void OnAllocationStacksPanelClick(object sender, System.EventArgs e) {
        }
        
        /// <summary>
        /// The two Sync buttons, like the details buttons, only raise request events.
        /// </summary>
        private void OnCallStackSyncClick(object sender, System.EventArgs e) {
            if (this.CallStackSyncRequested != null) {
                this.CallStackSyncRequested (this, System.EventArgs.Empty);
            }
        }
        
        private void OnRootPathSyncClick(object sender, System.EventArgs e) {
            if (this.RootPathSyncRequested != null) {
                this.RootPathSyncRequested (this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Adapts the per-row lookup to the AnalysisIssuesGetter delegate registered in
        /// ConfigureGrid.
        /// </summary>
        private FoundAnalysisIssue[] GetIssuesForRow(object row) {
            return this.GetInstanceIssues(row as InstanceEntry);
        }
        
        /// <summary>
        /// Returns null for anything that is not an InstanceEntry and for rows with an empty id.
        /// Otherwise it returns a key with the instance id, held and reachable counts, and analysis
        /// issues, which are null when no analysis result exists.
        /// </summary>
        private InstanceSortKey GetSortKey(object row) {
            InstanceEntry entry = row as InstanceEntry;
            if (entry != null && entry.InstanceId != TypeInstanceId.Empty) {
                InstanceSortKey sortKey = new InstanceSortKey ();
                sortKey.InstanceId = entry.InstanceId;
                sortKey.HeldInstances = entry.HeldInstances;
                sortKey.ReachableInstances = entry.ReachableInstances;
                sortKey.Issues = this.GetInstanceIssues(entry);
                return sortKey;
            }

            return null;
        }

        /// <summary>
        /// Main view for the instance grid. The constructor sets Owner so the view can reach its
        /// control; the overrides shown just call their base methods.
        /// </summary>
        internal sealed class InstanceGridView : GridViewBase {
            internal TypeDetailsControl Owner;

            public InstanceGridView() {
            }

            protected override void OnColumnSortInfoCollectionChanged(System.ComponentModel.CollectionChangeEventArgs e) {
                base.OnColumnSortInfoCollectionChanged(e);
            }

            protected override DevExpress.Data.BaseGridController CreateDataController() {
                DevExpress.Data.BaseGridController controller = base.CreateDataController();
                return controller;
            }

            private sealed class NoSortDataController : DevExpress.Data.GridDataController {
                public NoSortDataController() {
                }

                /// <summary>
                /// An empty body skips the base controller's row sorting for any grid that uses
                /// this controller.
                /// </summary>
                protected override void DoSortRows() {
                }
            }
        }
    }
}
