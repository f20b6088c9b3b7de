/*
 * Shows the details of one type instance as a set of docked panels: field values with an optional
 * hexadecimal display, references, referrers, the allocation call stack, root paths and an
 * instance graph, with an info strip along the top. The constructor builds the controls and joins
 * the root-path grid, navigator and progress widgets into a RootPathBinding. BindViewModel must
 * then be called with a presenter; it stores the presenter in T, fills the views and hooks the
 * instance-changed and result-updated events. The instance graph is built lazily the first time
 * IDetailsView.A is read. SaveLayoutState and RestoreLayoutState store and restore which dock
 * panel is maximized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraTreeList.Columns;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Diagnostics;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using GaltaVan.UI;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;

namespace ProfilerUi
{
    public class TypeInstanceDetailsControl : DetailPanelBase, IDetailsView, IPresenterAware
    {
        /// <summary>
        /// Static logger with a fixed name; only RestoreLayoutState writes to it.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        private InfoControl infoControl;

        private AllocationCallStackList stackTraceView;

        private System.ComponentModel.IContainer components = null;
        private NavigatorControl rootPathsBoundNavigator;

        private GroupBox mRootPathGroupBox;
        private Panel mRootPathPanel;
        private InstanceGridViewBase rootPathsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathTypeName;
        private DevExpress.XtraGrid.Columns.GridColumn gcRootPathFieldOrMethod;

        private AnalysisIssueList2 issueList;

        private GaltaVan.NetMemProfiler.Controls.FillDockManager fillDockManager1;

        private DockPanelContainer panelReferenceBy;

        private DevExpress.XtraBars.Docking.ControlContainer referenceByDockPanelContainer;

        private DockPanelContainer panelReferrers;
        private DockPanelContainer panelContainer3;
        private DockPanelContainer panelContainer2;
        private DockPanelContainer panelRootPaths;
        private DevExpress.XtraBars.Docking.ControlContainer rootPathPanelControl;

        private DockPanelContainer panelStackTrace;
        private DevExpress.XtraBars.Docking.ControlContainer stackTraceDockPanelContainer;

        private DockPanelContainer panelReferencesTo;
        private DevExpress.XtraBars.Docking.ControlContainer referencesToDockPanelContainer;

        internal FillDockContainer fillDockHost;
        private ReferenceListView referencesView;
        internal FieldValueTreeList fieldValueTree;

        private DevExpress.XtraTreeList.Columns.TreeListColumn nameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn valueColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn typeColumn;

        private System.Windows.Forms.CheckBox showHex;

        private DevExpress.XtraBars.BarAndDockingController barAndDockingController1;
        private XtraUserControl dockHostControl;

        private DockPanelContainer panelInstanceGraph;
        private DevExpress.XtraBars.Docking.ControlContainer instanceGraphDockPanelContainer;

        private IGridAccessor rootPaths;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private ImageCollection imageCollection1;
        private DevExpress.XtraGrid.Columns.GridColumn leftNavColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit leftNavEditItem;
        private DevExpress.XtraGrid.Columns.GridColumn gcNavRight;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit rightNavEditItem;
        private RootPathBinding allRootPathLink;
        private DevExpress.XtraEditors.ProgressBarControl calculateProgress;
        private DevExpress.XtraEditors.LabelControl calculateLabel;
        private System.Windows.Forms.LinkLabel calcNowLabel;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit noNavEditItem;

        /// <summary>
        /// Set on the first EnsureInstanceGraph call before loading is attempted, so a load that
        /// fails is not attempted again.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Both stay null until EnsureInstanceGraph succeeds; IDetailsView.A and IDetailsView.h
        /// return them.
        /// </summary>
        private ContentSource instanceGraphSource;
        private DetailsPresenter instanceGraphPresenter;
        /// <summary>
        /// Null until SetToolTipController runs, which is why InitializeData checks it before
        /// calling JU.
        /// </summary>
        private DetailsContext detailsContext;

        public TypeInstanceDetailsControl()
        {
            // InitializeComponent must run first, because it creates the progress widgets, the
            // navigator, the grid and the button editors passed on the next two lines.
            this.InitializeComponent();
            ProgressPresenter status = new ProgressPresenter(calculateProgress, calculateLabel, calcNowLabel);
            allRootPathLink = new RootPathBinding(rootPathsBoundNavigator, leftNavEditItem, rightNavEditItem, rootPaths, status);
        }

        /// <summary>
        /// Stores the context for later use by InitializeData and passes it to the references view
        /// and the referrers host, as well as setting the tooltip controller on the field tree.
        /// </summary>
        internal void SetToolTipController(DetailsContext context, ToolTipController toolTipController)
        {
            detailsContext = context;
            fieldValueTree.ToolTipController = toolTipController;
            referencesView.yL(context);
            fillDockHost.X(context);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        internal void BindViewModel(TypeInstanceDetailsPresenter presenter)
        {
            // Order matters here: T must be set before T.f and T.Instance are read, and issueList
            // must exist before InitializeData reaches UpdateStatus, which writes to it.
            base.We(((BrowserBase)presenter).C);
            T = presenter;

            // If the value changes, setting Checked raises CheckedChanged, and its handler writes
            // the same value back to T.f.ShowHexFields.
            this.showHex.Checked = T.f.ShowHexFields;
            this.referencesView.TextChanged += new EventHandler(this.OnReferencesTextChanged);

            fieldValueTree.rg(ProfilerCommands.ShowDetailsCommand, ReportFormat.Csv);

            fieldValueTree.Jb(ProfilerCommands.ShowTypeDetailsCommand);

            ColumnStateHelper columnState = new ColumnStateHelper(this.infoControl);
            // Built here rather than in InitializeComponent because it uses base.C, which is read
            // only after We has been given the presenter's C.
            this.issueList = new AnalysisIssueList2(base.C, new ResultSource(base.C), columnState);

            InitializeData();

            // The handlers are attached after the first InitializeData call, so the initial fill
            // happens exactly once here.
            presenter.InstancesChanged += new j.InstanceChangedHandler(OnInstancesChanged);
            base.C.V += new EventHandler(OnResultUpdated);
        }

        public override void OnContextChanged(j.ContextArgs e)
        {
            base.OnContextChanged(e);

            // Each view gets its own xO, built from its own dock panel and the same event
            // arguments, after the base handling has run.
            allRootPathLink.k(new xO(panelRootPaths, e));
            fillDockHost.R(new xO(panelReferrers, e));
            referencesView.R(new xO(panelReferenceBy, e));
        }

        /// <summary>
        /// Runs at most once. If loader.dV() returns true, the method keeps loader.n as the graph
        /// source, wraps it in a DetailsPresenter and replaces the contents of the instance graph
        /// container with the loader. Otherwise it disposes the loader, and the placeholder label
        /// stays visible.
        /// </summary>
        private void EnsureInstanceGraph()
        {
            if (this.initialized)
                return;

            this.initialized = true;
            ContentLoader loader = new ContentLoader();
            if (base.N != null)
            {
                new xO(panelInstanceGraph, base.N);
            }
            if (loader.dV())
            {
                this.instanceGraphSource = loader.n;
                this.instanceGraphPresenter = new DetailsPresenter(((DwD)this.instanceGraphSource).Cb().jw());
                this.instanceGraphPresenter.Pu(loader);
                loader.Dock = DockStyle.Fill;

                // Existing children are disposed before the loader is added; at first the only
                // child is labelControl1 with its notice.
                foreach (Control currentControl in Helpers.CollectionHelpers.X<Control>(this.instanceGraphDockPanelContainer.Controls))
                {
                    currentControl.Dispose();
                }

                this.instanceGraphDockPanelContainer.Controls.Add(loader);
                return;
            }

            loader.Dispose();
        }

        private void InitializeData()
        {
            // Batches the three updates between BeginUpdate and EndUpdate; the finally block makes
            // EndUpdate run even if an update throws.
            infoControl.BeginUpdate();

            if (detailsContext != null)
                detailsContext.JU();

            try
            {
                UpdateInstanceDetails();
                UpdateFieldValues();
                UpdateStatus();
            }
            finally
            {
                infoControl.EndUpdate();
            }
        }

        /// <summary>
        /// Picks the dock manager's base layout name from base.J.HasInstanceCallStacks, choosing
        /// the "_Allocs" variant when call stacks exist. OnDockShown runs this again.
        /// </summary>
        private void UpdateInstanceDetails()
        {
            if (base.J.HasInstanceCallStacks)
                this.fillDockManager1.BaseLayoutName = "InstanceDetailsPanels_Allocs";
            else
                this.fillDockManager1.BaseLayoutName = "InstanceDetailsPanels";
        }

        private void UpdateFieldValues()
        {
            // Rebinds the field tree to the presenter's current instance every time the data is
            // refreshed.
            fieldValueTree.E = T.Instance;
        }

        private void OnInstancesChanged(object sender, j.InstanceChangedEventArgs e)
        {
            InitializeData();
        }

        private void OnResultUpdated(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Issues are shown only when both the analysis result base.C.R and the current instance
        /// exist. For example, if no result is available yet, issueList.R receives null even though
        /// an instance is selected.
        /// </summary>
        private void UpdateStatus()
        {
            AnalysisResult result = base.C.R;
            TypeInstance instance = T.Instance;

            if (instance != null && result != null)
            {
                FoundAnalysisIssue[] issues = result.GetInstanceIssues(instance.InstanceId);
                this.issueList.R(issues);
                return;
            }

            this.issueList.R((FoundAnalysisIssue[])null);
        }

        protected override void OnDockShown(EventArgs e)
        {
            base.OnDockShown(e);

            this.UpdateInstanceDetails();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Refreshes all data each time the control is activated and syncs the checkbox with
            // the stored hex preference.
            InitializeData();

            this.showHex.Checked = T.f.ShowHexFields;
        }

        /// <summary>
        /// instanceGraphPresenter exists only if EnsureInstanceGraph succeeded. The loader is a
        /// child control, so it is disposed with the rest of the control tree in base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (this.instanceGraphPresenter != null)
                {
                    this.instanceGraphPresenter.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. dockHostControl holds two tabbed, left-docked containers: one
        /// for the instance graph and root paths, the other for referrers, references, field values
        /// and the call stack. infoControl docks above them, and layout is suspended until all
        /// properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraBars.Docking.ControlContainer fillDockPanel1_Container;
            DockPanelContainer panelContainer1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeInstanceDetailsControl));
            this.fillDockHost = new FillDockContainer();
            this.panelReferencesTo = new DockPanelContainer();
            this.referencesToDockPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.fieldValueTree = new FieldValueTreeList();
            this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.valueColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.typeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.showHex = new System.Windows.Forms.CheckBox();
            this.panelReferrers = new DockPanelContainer();
            this.panelReferenceBy = new DockPanelContainer();
            this.referenceByDockPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.referencesView = new ReferenceListView();
            this.panelStackTrace = new DockPanelContainer();
            this.stackTraceDockPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.stackTraceView = new AllocationCallStackList();
            this.infoControl = new InfoControl();
            this.rootPathsBoundNavigator = new NavigatorControl();
            this.mRootPathGroupBox = new System.Windows.Forms.GroupBox();
            this.mRootPathPanel = new System.Windows.Forms.Panel();
            this.calculateProgress = new DevExpress.XtraEditors.ProgressBarControl();
            this.calculateLabel = new DevExpress.XtraEditors.LabelControl();
            this.calcNowLabel = new System.Windows.Forms.LinkLabel();
            this.rootPaths = new IGridAccessor();
            this.rootPathsGridView = new InstanceGridViewBase();
            this.leftNavColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.leftNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcNavRight = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rightNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.noNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.fillDockManager1 = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.barAndDockingController1 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.dockHostControl = new DevExpress.XtraEditors.XtraUserControl();
            this.panelContainer2 = new DockPanelContainer();
            this.panelInstanceGraph = new DockPanelContainer();
            this.instanceGraphDockPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.panelRootPaths = new DockPanelContainer();
            this.rootPathPanelControl = new DevExpress.XtraBars.Docking.ControlContainer();
            this.panelContainer3 = new DockPanelContainer();
            fillDockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            panelContainer1 = new DockPanelContainer();
            fillDockPanel1_Container.SuspendLayout();
            panelContainer1.SuspendLayout();
            this.panelReferencesTo.SuspendLayout();
            this.referencesToDockPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldValueTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            this.panelReferrers.SuspendLayout();
            this.panelReferenceBy.SuspendLayout();
            this.referenceByDockPanelContainer.SuspendLayout();
            this.panelStackTrace.SuspendLayout();
            this.stackTraceDockPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stackTraceView)).BeginInit();
            this.mRootPathGroupBox.SuspendLayout();
            this.mRootPathPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.calculateProgress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPaths)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).BeginInit();
            this.dockHostControl.SuspendLayout();
            this.panelContainer2.SuspendLayout();
            this.panelInstanceGraph.SuspendLayout();
            this.instanceGraphDockPanelContainer.SuspendLayout();
            this.panelRootPaths.SuspendLayout();
            this.rootPathPanelControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.fillDockHost);
            fillDockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new System.Windows.Forms.Padding(8);
            fillDockPanel1_Container.Size = new System.Drawing.Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // fillDockHost
            // 
            this.fillDockHost.Dock = DockStyle.Fill;
            this.fillDockHost.Location = new System.Drawing.Point(8, 8);
            this.fillDockHost.Name = "fillDockHost";
            this.fillDockHost.Size = new System.Drawing.Size(619, 578);
            this.fillDockHost.TabIndex = 8;
            // 
            // panelContainer1
            // 
            panelContainer1.ActiveChild = this.panelReferencesTo;
            panelContainer1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            panelContainer1.Appearance.Options.UseBackColor = true;
            panelContainer1.Controls.Add(this.panelReferrers);
            panelContainer1.Controls.Add(this.panelReferenceBy);
            panelContainer1.Controls.Add(this.panelReferencesTo);
            panelContainer1.Controls.Add(this.panelStackTrace);
            panelContainer1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            panelContainer1.FloatVertical = true;
            panelContainer1.ID = new System.Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            panelContainer1.Location = new System.Drawing.Point(669, 0);
            panelContainer1.Name = "panelContainer1";
            panelContainer1.OriginalSize = new System.Drawing.Size(641, 200);
            panelContainer1.Size = new System.Drawing.Size(641, 639);
            panelContainer1.Tabbed = true;
            // 
            // panelReferencesTo
            // 
            this.panelReferencesTo.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelReferencesTo.Appearance.Options.UseBackColor = true;
            this.panelReferencesTo.Controls.Add(this.referencesToDockPanelContainer);
            this.panelReferencesTo.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelReferencesTo.ID = new System.Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.panelReferencesTo.Location = new System.Drawing.Point(3, 21);
            this.panelReferencesTo.Name = "panelReferencesTo";
            this.panelReferencesTo.OriginalSize = new System.Drawing.Size(425, 293);
            this.panelReferencesTo.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelReferencesTo.SavedIndex = 2;
            this.panelReferencesTo.SavedTabbed = true;
            this.panelReferencesTo.Size = new System.Drawing.Size(635, 594);
            this.panelReferencesTo.Text = "Field values";
            // 
            // referencesToDockPanelContainer
            // 
            this.referencesToDockPanelContainer.Controls.Add(this.fieldValueTree);
            this.referencesToDockPanelContainer.Controls.Add(this.showHex);
            this.referencesToDockPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.referencesToDockPanelContainer.Name = "referencesToDockPanelContainer";
            this.referencesToDockPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.referencesToDockPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.referencesToDockPanelContainer.TabIndex = 0;
            // 
            // fieldValueTree
            // 
            this.fieldValueTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fieldValueTree.v = false;
            this.fieldValueTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.valueColumn,
            this.typeColumn});
            this.fieldValueTree.Dock = DockStyle.Fill;
            this.fieldValueTree.F = true;
            this.fieldValueTree.Q = default(j.Kp);
            this.fieldValueTree.f = System.Drawing.SystemColors.Control;
            this.fieldValueTree.X = System.Drawing.SystemColors.ControlDark;
            this.fieldValueTree.s = true;
            this.fieldValueTree.Location = new System.Drawing.Point(8, 8);
            this.fieldValueTree.Name = "fieldValueTree";
            this.fieldValueTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValueTree.OptionsBehavior.Editable = false;
            this.fieldValueTree.OptionsMenu.EnableFooterMenu = false;
            this.fieldValueTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValueTree.OptionsView.ShowIndicator = false;
            this.fieldValueTree.SelectImageList = this.imageCollection1;
            this.fieldValueTree.Size = new System.Drawing.Size(619, 560);
            this.fieldValueTree.TabIndex = 5;
            this.fieldValueTree.K = null;
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Name";
            this.nameColumn.FieldName = "Name";
            this.nameColumn.MinWidth = 63;
            this.nameColumn.Name = "treeListColumn1";
            this.nameColumn.OptionsColumn.AllowMove = false;
            this.nameColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.nameColumn.OptionsColumn.AllowSort = false;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 0;
            // 
            // valueColumn
            // 
            this.valueColumn.Caption = "Value";
            this.valueColumn.FieldName = "Value";
            this.valueColumn.Name = "treeListColumn2";
            this.valueColumn.OptionsColumn.AllowMove = false;
            this.valueColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.valueColumn.OptionsColumn.AllowSort = false;
            this.valueColumn.Visible = true;
            this.valueColumn.VisibleIndex = 1;
            // 
            // typeColumn
            // 
            this.typeColumn.Caption = "Type";
            this.typeColumn.FieldName = "Type";
            this.typeColumn.Name = "treeListColumn3";
            this.typeColumn.OptionsColumn.AllowMove = false;
            this.typeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.typeColumn.OptionsColumn.AllowSort = false;
            this.typeColumn.Visible = true;
            this.typeColumn.VisibleIndex = 2;
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("np.ImageStream")));
            this.imageCollection1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageCollection1.Images.SetKeyName(13, "static.png");
            // 
            // showHex
            // 
            this.showHex.Dock = DockStyle.Bottom;
            this.showHex.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHex.Location = new System.Drawing.Point(8, 568);
            this.showHex.Name = "showHex";
            this.showHex.Size = new System.Drawing.Size(619, 18);
            this.showHex.TabIndex = 4;
            this.showHex.Text = "Show hexadecimal values";
            this.showHex.CheckedChanged += new System.EventHandler(this.showHex_CheckedChanged);
            // 
            // panelReferrers
            // 
            this.panelReferrers.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelReferrers.Appearance.Options.UseBackColor = true;
            this.panelReferrers.Controls.Add(fillDockPanel1_Container);
            this.panelReferrers.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelReferrers.FloatVertical = true;
            this.panelReferrers.ID = new System.Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.panelReferrers.Location = new System.Drawing.Point(3, 21);
            this.panelReferrers.Name = "panelReferrers";
            this.panelReferrers.OriginalSize = new System.Drawing.Size(425, 293);
            this.panelReferrers.Size = new System.Drawing.Size(635, 594);
            this.panelReferrers.Text = "Referenced by";
            // 
            // panelReferenceBy
            // 
            this.panelReferenceBy.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelReferenceBy.Appearance.Options.UseBackColor = true;
            this.panelReferenceBy.Controls.Add(this.referenceByDockPanelContainer);
            this.panelReferenceBy.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelReferenceBy.ID = new System.Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.panelReferenceBy.Location = new System.Drawing.Point(3, 21);
            this.panelReferenceBy.Name = "panelReferenceBy";
            this.panelReferenceBy.OriginalSize = new System.Drawing.Size(425, 293);
            this.panelReferenceBy.Size = new System.Drawing.Size(635, 594);
            this.panelReferenceBy.Text = "References";
            this.panelReferenceBy.Click += new System.EventHandler(this.panelReferenceBy_Click);
            // 
            // referenceByDockPanelContainer
            // 
            this.referenceByDockPanelContainer.Controls.Add(this.referencesView);
            this.referenceByDockPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.referenceByDockPanelContainer.Name = "referenceByDockPanelContainer";
            this.referenceByDockPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.referenceByDockPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.referenceByDockPanelContainer.TabIndex = 0;
            // 
            // referencesView
            // 
            this.referencesView.r = false;
            this.referencesView.Dock = DockStyle.Fill;
            this.referencesView.y = true;
            this.referencesView.Location = new System.Drawing.Point(8, 8);
            this.referencesView.Name = "referencesView";
            this.referencesView.Size = new System.Drawing.Size(619, 578);
            this.referencesView.TabIndex = 8;
            // 
            // panelStackTrace
            // 
            this.panelStackTrace.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelStackTrace.Appearance.Options.UseBackColor = true;
            this.panelStackTrace.Controls.Add(this.stackTraceDockPanelContainer);
            this.panelStackTrace.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelStackTrace.FloatVertical = true;
            this.panelStackTrace.ID = new System.Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.panelStackTrace.Location = new System.Drawing.Point(3, 21);
            this.panelStackTrace.Name = "panelStackTrace";
            this.panelStackTrace.OriginalSize = new System.Drawing.Size(425, 293);
            this.panelStackTrace.Size = new System.Drawing.Size(635, 594);
            this.panelStackTrace.Text = "Allocation call stack";
            // 
            // stackTraceDockPanelContainer
            // 
            this.stackTraceDockPanelContainer.Controls.Add(this.stackTraceView);
            this.stackTraceDockPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.stackTraceDockPanelContainer.Name = "stackTraceDockPanelContainer";
            this.stackTraceDockPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.stackTraceDockPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.stackTraceDockPanelContainer.TabIndex = 0;
            // 
            // stackTraceView
            // 
            this.stackTraceView.Dock = DockStyle.Fill;
            this.stackTraceView.b = false;
            this.stackTraceView.HorizontalScrollbar = true;
            this.stackTraceView.Location = new System.Drawing.Point(8, 8);
            this.stackTraceView.Name = "stackTraceView";
            this.stackTraceView.r = null;
            this.stackTraceView.Size = new System.Drawing.Size(619, 578);
            this.stackTraceView.TabIndex = 0;
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.PlainHeader = "";
            this.infoControl.PlainContent = "Total instances: 123 etc.";
            this.infoControl.Dock = DockStyle.Top;
            this.infoControl.Active = false;
            this.infoControl.OuterPadding = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 0);
            this.infoControl.MaxHeight = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(1310, 26);
            this.infoControl.TabIndex = 5;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.InnerPadding = new System.Windows.Forms.Padding(4);
            // 
            // rootPathsBoundNavigator
            // 
            this.rootPathsBoundNavigator.Buttons.Append.Visible = false;
            this.rootPathsBoundNavigator.Buttons.CancelEdit.Visible = false;
            this.rootPathsBoundNavigator.Buttons.Edit.Visible = false;
            this.rootPathsBoundNavigator.Buttons.EndEdit.Visible = false;
            this.rootPathsBoundNavigator.Buttons.NextPage.Visible = false;
            this.rootPathsBoundNavigator.Buttons.PrevPage.Visible = false;
            this.rootPathsBoundNavigator.Buttons.Remove.Visible = false;
            this.rootPathsBoundNavigator.Location = new System.Drawing.Point(69, 8);
            this.rootPathsBoundNavigator.Name = "rootPathsBoundNavigator";
            this.rootPathsBoundNavigator.Size = new System.Drawing.Size(180, 20);
            this.rootPathsBoundNavigator.TabIndex = 5;
            this.rootPathsBoundNavigator.TabStop = true;
            this.rootPathsBoundNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.rootPathsBoundNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // mRootPathGroupBox
            // 
            this.mRootPathGroupBox.Controls.Add(this.mRootPathPanel);
            this.mRootPathGroupBox.Dock = DockStyle.Fill;
            this.mRootPathGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mRootPathGroupBox.Location = new System.Drawing.Point(8, 10);
            this.mRootPathGroupBox.Name = "mRootPathGroupBox";
            this.mRootPathGroupBox.Size = new System.Drawing.Size(647, 576);
            this.mRootPathGroupBox.TabIndex = 4;
            this.mRootPathGroupBox.TabStop = false;
            this.mRootPathGroupBox.Text = "Root path:";
            // 
            // mRootPathPanel
            // 
            this.mRootPathPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mRootPathPanel.Controls.Add(this.calculateProgress);
            this.mRootPathPanel.Controls.Add(this.calculateLabel);
            this.mRootPathPanel.Controls.Add(this.calcNowLabel);
            this.mRootPathPanel.Controls.Add(this.rootPaths);
            this.mRootPathPanel.Location = new System.Drawing.Point(4, 20);
            this.mRootPathPanel.Name = "mRootPathPanel";
            this.mRootPathPanel.Size = new System.Drawing.Size(637, 550);
            this.mRootPathPanel.TabIndex = 10;
            // 
            // calculateProgress
            // 
            this.calculateProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.calculateProgress.Location = new System.Drawing.Point(270, 273);
            this.calculateProgress.Name = "calculateProgress";
            this.calculateProgress.Size = new System.Drawing.Size(100, 18);
            this.calculateProgress.TabIndex = 8;
            // 
            // calculateLabel
            // 
            this.calculateLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.calculateLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.calculateLabel.Location = new System.Drawing.Point(240, 258);
            this.calculateLabel.Name = "calculateLabel";
            this.calculateLabel.Size = new System.Drawing.Size(160, 13);
            this.calculateLabel.TabIndex = 7;
            this.calculateLabel.Text = "Calculating shortest root paths...";
            // 
            // calcNowLabel
            // 
            this.calcNowLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.calcNowLabel.AutoSize = true;
            this.calcNowLabel.BackColor = System.Drawing.SystemColors.Window;
            this.calcNowLabel.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.calcNowLabel.Location = new System.Drawing.Point(146, 275);
            this.calcNowLabel.Name = "calcNowLabel";
            this.calcNowLabel.Size = new System.Drawing.Size(345, 18);
            this.calcNowLabel.TabIndex = 9;
            this.calcNowLabel.TabStop = true;
            this.calcNowLabel.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calcNowLabel.UseCompatibleTextRendering = true;
            this.calcNowLabel.Visible = false;
            // 
            // rootPaths
            // 
            this.rootPaths.i = false;
            this.rootPaths.Dock = DockStyle.Fill;
            this.rootPaths.V = null;
            this.rootPaths.Location = new System.Drawing.Point(0, 0);
            this.rootPaths.MainView = this.rootPathsGridView;
            this.rootPaths.Name = "rootPaths";
            this.rootPaths.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.leftNavEditItem,
            this.rightNavEditItem,
            this.noNavEditItem});
            this.rootPaths.Size = new System.Drawing.Size(637, 550);
            this.rootPaths.TabIndex = 0;
            this.rootPaths.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.leftNavColumn,
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod,
            this.gcNavRight});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.rootPathsGridView.GridControl = this.rootPaths;
            this.rootPathsGridView.Name = "rootPathsGridView";
            this.rootPathsGridView.OptionsBehavior.AutoPopulateColumns = false;
            this.rootPathsGridView.OptionsCustomization.AllowColumnMoving = false;
            this.rootPathsGridView.OptionsCustomization.AllowFilter = false;
            this.rootPathsGridView.OptionsCustomization.AllowGroup = false;
            this.rootPathsGridView.OptionsCustomization.AllowSort = false;
            this.rootPathsGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.rootPathsGridView.OptionsView.ShowGroupPanel = false;
            this.rootPathsGridView.OptionsView.ShowHorzLines = false;
            this.rootPathsGridView.OptionsView.ShowIndicator = false;
            this.rootPathsGridView.OptionsView.ShowVertLines = false;
            this.rootPathsGridView.CustomRowCellEdit += new CustomRowCellEditEventHandler(this.rootPathsGridView_CustomRowCellEdit);
            this.rootPathsGridView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.rootPathsGridView_ShowingEditor);
            this.rootPathsGridView.ShownEditor += new EventHandler(this.rootPathsGridView_ShownEditor);
            // 
            // leftNavColumn
            // 
            this.leftNavColumn.ColumnEdit = this.leftNavEditItem;
            this.leftNavColumn.FieldName = "gcNavLeft";
            this.leftNavColumn.MaxWidth = 20;
            this.leftNavColumn.Name = "gcNavLeft";
            this.leftNavColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.leftNavColumn.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.leftNavColumn.OptionsColumn.AllowMove = false;
            this.leftNavColumn.OptionsColumn.AllowShowHide = false;
            this.leftNavColumn.OptionsColumn.AllowSize = false;
            this.leftNavColumn.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.leftNavColumn.OptionsColumn.FixedWidth = true;
            this.leftNavColumn.OptionsColumn.ShowCaption = false;
            this.leftNavColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.leftNavColumn.OptionsFilter.AllowAutoFilter = false;
            this.leftNavColumn.OptionsFilter.AllowFilter = false;
            this.leftNavColumn.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.leftNavColumn.Visible = true;
            this.leftNavColumn.VisibleIndex = 0;
            this.leftNavColumn.Width = 20;
            // 
            // leftNavEditItem
            // 
            this.leftNavEditItem.AutoHeight = false;
            this.leftNavEditItem.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Left)});
            this.leftNavEditItem.Name = "leftNavEditItem";
            this.leftNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // gcRootPathNamespace
            // 
            this.gcRootPathNamespace.Caption = "Namespace";
            this.gcRootPathNamespace.FieldName = "Namespace";
            this.gcRootPathNamespace.Name = "gcRootPathNamespace";
            this.gcRootPathNamespace.OptionsColumn.AllowEdit = false;
            this.gcRootPathNamespace.Visible = true;
            this.gcRootPathNamespace.VisibleIndex = 1;
            this.gcRootPathNamespace.Width = 175;
            // 
            // gcRootPathTypeName
            // 
            this.gcRootPathTypeName.Caption = "Name";
            this.gcRootPathTypeName.FieldName = "Name";
            this.gcRootPathTypeName.Name = "gcRootPathTypeName";
            this.gcRootPathTypeName.OptionsColumn.AllowEdit = false;
            this.gcRootPathTypeName.Visible = true;
            this.gcRootPathTypeName.VisibleIndex = 2;
            this.gcRootPathTypeName.Width = 175;
            // 
            // gcRootPathFieldOrMethod
            // 
            this.gcRootPathFieldOrMethod.Caption = "Instance/Field/Method";
            this.gcRootPathFieldOrMethod.FieldName = "Field";
            this.gcRootPathFieldOrMethod.Name = "gcRootPathFieldOrMethod";
            this.gcRootPathFieldOrMethod.OptionsColumn.AllowEdit = false;
            this.gcRootPathFieldOrMethod.Visible = true;
            this.gcRootPathFieldOrMethod.VisibleIndex = 3;
            this.gcRootPathFieldOrMethod.Width = 180;
            // 
            // gcNavRight
            // 
            this.gcNavRight.ColumnEdit = this.rightNavEditItem;
            this.gcNavRight.MaxWidth = 20;
            this.gcNavRight.Name = "gcNavRight";
            this.gcNavRight.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNavRight.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.AllowMove = false;
            this.gcNavRight.OptionsColumn.AllowShowHide = false;
            this.gcNavRight.OptionsColumn.AllowSize = false;
            this.gcNavRight.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.FixedWidth = true;
            this.gcNavRight.OptionsColumn.ShowCaption = false;
            this.gcNavRight.OptionsColumn.ShowInCustomizationForm = false;
            this.gcNavRight.OptionsFilter.AllowAutoFilter = false;
            this.gcNavRight.OptionsFilter.AllowFilter = false;
            this.gcNavRight.Visible = true;
            this.gcNavRight.VisibleIndex = 4;
            this.gcNavRight.Width = 20;
            // 
            // rightNavEditItem
            // 
            this.rightNavEditItem.AutoHeight = false;
            this.rightNavEditItem.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Right)});
            this.rightNavEditItem.Name = "rightNavEditItem";
            this.rightNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // fillDockManager1
            // 
            this.fillDockManager1.BaseLayoutName = null;
            this.fillDockManager1.Controller = this.barAndDockingController1;
            this.fillDockManager1.DockingOptions.ShowAutoHideButton = false;
            this.fillDockManager1.DockingOptions.ShowCloseButton = false;
            this.fillDockManager1.Form = this.dockHostControl;
            this.fillDockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panelContainer2,
            panelContainer1});
            this.fillDockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // barAndDockingController1
            // 
            this.barAndDockingController1.AppearancesDocking.Panel.BackColor = System.Drawing.SystemColors.Control;
            this.barAndDockingController1.AppearancesDocking.Panel.Options.UseBackColor = true;
            this.barAndDockingController1.AppearancesDocking.PanelCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.barAndDockingController1.AppearancesDocking.PanelCaption.Options.UseFont = true;
            this.barAndDockingController1.AppearancesDocking.PanelCaptionActive.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.barAndDockingController1.AppearancesDocking.PanelCaptionActive.Options.UseFont = true;
            this.barAndDockingController1.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.barAndDockingController1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.barAndDockingController1.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // dockHostControl
            // 
            this.dockHostControl.Controls.Add(panelContainer1);
            this.dockHostControl.Controls.Add(this.panelContainer2);
            this.dockHostControl.Dock = DockStyle.Fill;
            this.dockHostControl.Location = new System.Drawing.Point(0, 26);
            this.dockHostControl.Name = "dockHostControl";
            this.dockHostControl.Size = new System.Drawing.Size(1310, 639);
            this.dockHostControl.TabIndex = 8;
            // 
            // panelContainer2
            // 
            this.panelContainer2.ActiveChild = this.panelInstanceGraph;
            this.panelContainer2.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer2.Appearance.Options.UseBackColor = true;
            this.panelContainer2.Controls.Add(this.panelInstanceGraph);
            this.panelContainer2.Controls.Add(this.panelRootPaths);
            this.panelContainer2.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer2.ID = new System.Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer2.Location = new System.Drawing.Point(0, 0);
            this.panelContainer2.Name = "panelContainer2";
            this.panelContainer2.OriginalSize = new System.Drawing.Size(669, 200);
            this.panelContainer2.Size = new System.Drawing.Size(669, 639);
            this.panelContainer2.Tabbed = true;
            this.panelContainer2.Text = "panelContainer2";
            // 
            // panelInstanceGraph
            // 
            this.panelInstanceGraph.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelInstanceGraph.Appearance.Options.UseBackColor = true;
            this.panelInstanceGraph.Controls.Add(this.instanceGraphDockPanelContainer);
            this.panelInstanceGraph.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelInstanceGraph.ID = new System.Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.panelInstanceGraph.Location = new System.Drawing.Point(3, 21);
            this.panelInstanceGraph.Name = "panelInstanceGraph";
            this.panelInstanceGraph.OriginalSize = new System.Drawing.Size(440, 293);
            this.panelInstanceGraph.Size = new System.Drawing.Size(663, 594);
            this.panelInstanceGraph.Text = "Instance graph";
            // 
            // instanceGraphDockPanelContainer
            // 
            this.instanceGraphDockPanelContainer.Controls.Add(this.labelControl1);
            this.instanceGraphDockPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphDockPanelContainer.Name = "instanceGraphDockPanelContainer";
            this.instanceGraphDockPanelContainer.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphDockPanelContainer.TabIndex = 0;
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelControl1.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl1.Dock = DockStyle.Fill;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(663, 594);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // panelRootPaths
            // 
            this.panelRootPaths.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelRootPaths.Appearance.Options.UseBackColor = true;
            this.panelRootPaths.Controls.Add(this.rootPathPanelControl);
            this.panelRootPaths.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.panelRootPaths.FloatVertical = true;
            this.panelRootPaths.ID = new System.Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.panelRootPaths.Location = new System.Drawing.Point(3, 21);
            this.panelRootPaths.Name = "panelRootPaths";
            this.panelRootPaths.OriginalSize = new System.Drawing.Size(440, 293);
            this.panelRootPaths.Size = new System.Drawing.Size(663, 594);
            this.panelRootPaths.Text = "Root paths";
            // 
            // rootPathPanelControl
            // 
            this.rootPathPanelControl.Controls.Add(this.rootPathsBoundNavigator);
            this.rootPathPanelControl.Controls.Add(this.mRootPathGroupBox);
            this.rootPathPanelControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathPanelControl.Name = "rootPathPanelControl";
            this.rootPathPanelControl.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            this.rootPathPanelControl.Size = new System.Drawing.Size(663, 594);
            this.rootPathPanelControl.TabIndex = 0;
            // 
            // panelContainer3
            // 
            this.panelContainer3.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer3.Appearance.Options.UseBackColor = true;
            this.panelContainer3.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer3.ID = new System.Guid("f5d65a04-8a44-4a27-9304-94643dab8de7");
            this.panelContainer3.Location = new System.Drawing.Point(519, 0);
            this.panelContainer3.Name = "panelContainer3";
            this.panelContainer3.OriginalSize = new System.Drawing.Size(629, 200);
            this.panelContainer3.Size = new System.Drawing.Size(698, 627);
            this.panelContainer3.Text = "panelContainer3";
            // 
            // TypeInstanceDetailsControl
            // 
            this.Controls.Add(this.dockHostControl);
            this.Controls.Add(this.infoControl);
            this.Name = "TypeInstanceDetailsControl";
            this.Size = new System.Drawing.Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            panelContainer1.ResumeLayout(false);
            this.panelReferencesTo.ResumeLayout(false);
            this.referencesToDockPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldValueTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            this.panelReferrers.ResumeLayout(false);
            this.panelReferenceBy.ResumeLayout(false);
            this.referenceByDockPanelContainer.ResumeLayout(false);
            this.panelStackTrace.ResumeLayout(false);
            this.stackTraceDockPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stackTraceView)).EndInit();
            this.mRootPathGroupBox.ResumeLayout(false);
            this.mRootPathPanel.ResumeLayout(false);
            this.mRootPathPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.calculateProgress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPaths)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).EndInit();
            this.dockHostControl.ResumeLayout(false);
            this.panelContainer2.ResumeLayout(false);
            this.panelInstanceGraph.ResumeLayout(false);
            this.instanceGraphDockPanelContainer.ResumeLayout(false);
            this.panelRootPaths.ResumeLayout(false);
            this.rootPathPanelControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void OnReferencesTextChanged(object sender, EventArgs e)
        {
            // Mirrors the references view's text in the caption of the References dock panel.
            this.panelReferenceBy.Text = this.referencesView.Text;
        }

        private void showHex_CheckedChanged(object sender, EventArgs e)
        {
            // Writes the checkbox state to T.f.ShowHexFields; BindViewModel and OnActivated read
            // it back into the checkbox.
            T.f.ShowHexFields = this.showHex.Checked;
        }

        private void panelReferenceBy_Click(object sender, System.EventArgs e)
        {

        }

        IItemSource<TypeInstanceId> IDetailsView.R
        {
            get
            {
                // The root-path binding built in the constructor serves as the root-path item
                // source.
                return allRootPathLink;
            }
        }

        DetailsView IDetailsView.K
        {
            get
            {
                return infoControl;
            }
        }

        cH IDetailsView.w
        {
            get
            {
                return referencesView;
            }
        }

        cO IDetailsView.x
        {
            get
            {
                return fillDockHost;
            }
        }

        ui IDetailsView.N
        {
            get
            {
                return stackTraceView;
            }
        }

        wi IDetailsView.O
        {
            get
            {
                return fieldValueTree;
            }
        }

        ContentSource IDetailsView.A
        {
            get
            {
                // Reading this property triggers the one-time creation of the instance graph; the
                // result stays null if the loader could not be prepared.
                EnsureInstanceGraph();
                return this.instanceGraphSource;
            }
        }

        ElementSource IDetailsView.h
        {
            get
            {
                // Does not trigger creation itself, so it stays null until A has been read and the
                // load has succeeded.
                return this.instanceGraphPresenter;
            }
        }

        private void rootPathsGridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void rootPathsGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the editor for each cell in the two navigation columns. A row whose Navigation
        /// includes Direction.U gets the left arrow, and one that includes Direction.b gets the
        /// right arrow. Rows without the flag, or rows that are not a RootGraphPathViewItem, get
        /// noNavEditItem, which has no buttons. For example, a row with only Direction.b shows
        /// nothing on the left and an arrow on the right.
        /// </summary>
        private void rootPathsGridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column == leftNavColumn)
            {
                RootGraphPathViewItem<TypeInstanceId> item = this.rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (item != null)
                {
                    if ((item.Navigation & Direction.U) != 0)
                    {
                        e.RepositoryItem = this.leftNavEditItem;
                        return;
                    }
                    e.RepositoryItem = this.noNavEditItem;
                    return;
                }
                e.RepositoryItem = this.noNavEditItem;
            }
            else if (e.Column == gcNavRight)
            {
                RootGraphPathViewItem<TypeInstanceId> item = this.rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (item != null)
                {
                    if ((item.Navigation & Direction.b) != 0)
                    {
                        e.RepositoryItem = this.rightNavEditItem;
                        return;
                    }
                    e.RepositoryItem = this.noNavEditItem;
                    return;
                }
                e.RepositoryItem = this.noNavEditItem;
            }
        }

        internal void SaveLayoutState()
        {
            // Records the maximized panel's ID as a GUID string, or an empty string when no panel
            // is maximized, then saves the dock layout.
            GaltaVan.NetMemProfiler.UserPreferences preferences = j.ProfileConfig.PN().PD();

            DockPanel maximizedPanel = this.fillDockManager1.MaximizedPanel;
            if (maximizedPanel != null)
            {
                preferences.TypeInstanceDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else
            {
                preferences.TypeInstanceDetails_MaximizedPanel = "";
            }
            this.fillDockManager1.SaveLayout();
        }

        internal void RestoreLayoutState()
        {
            log.Info("Restoring ITypeInstanceDetailsView layout");
            GaltaVan.NetMemProfiler.UserPreferences preferences = j.ProfileConfig.PN().PD();
            string maximizedPanel = preferences.TypeInstanceDetails_MaximizedPanel;
            log.Info("Maximized panel" + maximizedPanel);
            // An empty preference leaves the layout unmaximized. A malformed string makes the Guid
            // constructor throw, and that error is swallowed like any other non-fatal error from
            // Maximize; fatal exceptions are rethrown.
            if (!string.IsNullOrEmpty(maximizedPanel))
            {
                try
                {
                    this.fillDockManager1.Maximize(new Guid(maximizedPanel));
                }
                catch (Exception e)
                {
                    if (ExceptionManager.IsFatalException(e))
                        throw;
                }
            }
        }

        /// <summary>
        /// Connects the root-path grid, its left and right navigation editors, the navigator and
        /// the progress view, and exposes them as an item source for TypeInstanceId.
        /// </summary>
        private sealed class RootPathBinding : NavigatorBindingBase, IItemSource<TypeInstanceId>, ICommandSource, IPresenterAware
        {
            private IProgressView progressView;
            private RootPathItemCollection<TypeInstanceId> items;
            private IGridAccessor grid;
            private GridView gridView;

            internal RootPathBinding(ControlNavigator navigator, RepositoryItemButtonEdit leftNavEditItem, RepositoryItemButtonEdit rightNavEditItem, IGridAccessor grid, IProgressView progressView)
                : base(navigator)
            {
                grid.JR(ProfilerCommands.ShowDetailsCommand, ReportFormat.Csv);
                grid.i = true;
                this.grid = grid;
                // The cast requires grid.MainView to be a GridView; InitializeComponent sets it to
                // rootPathsGridView.
                this.gridView = (GridView)grid.MainView;
                this.progressView = progressView;
                // The item collection is built as a vi over the grid and both arrow editors;
                // noNavEditItem is not passed in.
                this.items = new vi<TypeInstanceId>(grid, leftNavEditItem, rightNavEditItem);
            }

            public IProgressView ItemPresenter
            {
                get
                {
                    return progressView;
                }
            }

            public RootPathItemCollection<TypeInstanceId> ItemCollection
            {
                get
                {
                    return items;
                }
            }

            public UICommandBindingCollection CommandBindings
            {
                get
                {
                    // Fetched from UICommandManager on every read rather than cached, using the
                    // grid that was registered with JR in the constructor.
                    return UICommandManager.GetCommandBindings(grid);
                }
            }
        }
    }
}
