/*
 * Shows the details of one type instance in a docked layout with field values, references, a
 * referenced-by graph, the allocation call stack, root paths and an instance graph. The
 * constructor builds the designer layout and then a RootPathsPresenter that drives the root-path
 * grid through the navigator, the arrow edit items and a progress tracker. BindModel attaches the
 * instance model to w, wires the text, instance-changed and analysis-result events, creates the
 * issue list and runs the first RefreshContents. Later instance changes and activations repeat
 * that refresh. The instance graph panel is filled lazily the first time the AnalysisContext
 * property is read. SaveLayout and RestoreLayout persist the dock layout and the maximized panel's
 * ID through user preferences.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Columns;
using Framework;
using Support;

namespace App.Inspector
{
    /// <summary>
    /// Shows the details of a single type instance.
    /// </summary>
    public partial class TypeInstanceDetailsControl : ProfilerViewBase, IInstanceDetailsView, IRealTimeView
    {
        #region Fields

        /// <summary>
        /// Used only by RestoreLayout to record which panel is being restored as maximized.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        private InfoBanner infoBanner;
        private AllocationListBox allocationStackList;
        private System.ComponentModel.IContainer components;
        private NavigatorControl controlNavigator1;
        private GroupBox rootPathGroupBox;
        private Panel panel1;
        private ClassGridViewBase rootPathsGridView;
        private GridColumn rootPathNamespaceColumn;
        private GridColumn rootPathTypeColumn;
        private GridColumn rootPathFieldOrMethodColumn;
        private IssueListView analysisIssuesControl_;
        private FillDockManager dockManager;
        private DockPanelHost referencesPanel;
        private ControlContainer referencesPanelContainer;
        private DockPanelHost referencedByPanel;
        private DockPanelHost panelContainer3;
        private DockPanelHost panelContainer2;
        private DockPanelHost rootPathsPanel;
        private ControlContainer rootPathsPanelContainer;
        private DockPanelHost allocationStackPanel;
        private ControlContainer allocationStackPanelContainer;
        private DockPanelHost fieldValuesPanel;
        private ControlContainer fieldValuesPanelContainer;
        internal InstanceGraphControl instanceGraphView;
        private ReferencesTreeControl referencesTree;
        internal FieldValuesTreeList fieldValuesGrid;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn2;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn3;
        private System.Windows.Forms.CheckBox ShowHexCheckBox;
        private DevExpress.XtraBars.BarAndDockingController barAndDockingController2;
        private DevExpress.XtraEditors.XtraUserControl dockingHost;
        private DockPanelHost instanceGraphPanel;
        private ControlContainer instanceGraphPanelContainer;
        private ClassGridControlBase instanceDirectoryTreeList;
        private DevExpress.XtraEditors.LabelControl graphUnavailableLabel;
        private DevExpress.Utils.ImageCollection imageCollection;
        private GridColumn rootPathLeftNavColumn;
        private RepositoryItemButtonEdit leftNavEditItem;
        private GridColumn rootPathRightNavColumn;
        private RepositoryItemButtonEdit rightNavEditItem;
        private TypeInstanceDetailsControl.RootPathsPresenter rootPathsPresenter;
        private DevExpress.XtraEditors.ProgressBarControl shortestPathsProgress;
        private DevExpress.XtraEditors.LabelControl pathCalcLabel;
        private System.Windows.Forms.LinkLabel calcNowLink;
        private RepositoryItemButtonEdit noNavEditItem;

        /// <summary>
        /// Set by the first LoadChildControls call, so the graph panel is built at most once for
        /// each control.
        /// </summary>
        private bool m_childControlsLoaded;
        /// <summary>
        /// This field and analysisGraphHost stay null until LoadChildControls succeeds; the
        /// AnalysisContext and DockedView properties return them as they are.
        /// </summary>
        private u.IAnalysisContext analysisContext;
        private AnalysisGraphHost analysisGraphHost;
        /// <summary>
        /// Stored by ApplySelection; RefreshContents skips it while it is still null.
        /// </summary>
        private SelectionModel2 m_appOptions;

        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// The presenter has to be created after InitializeComponent because it takes the
        /// navigator, the arrow edit items and the grid that are built there. The ProgressTracker
        /// ties the progress bar, label and "Calculate now" link together and becomes the
        /// presenter's Helpers.
        /// </summary>
        public TypeInstanceDetailsControl()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            ProgressTracker reporter = new ProgressTracker(shortestPathsProgress, pathCalcLabel, calcNowLink);
            rootPathsPresenter = new TypeInstanceDetailsControl.RootPathsPresenter(controlNavigator1, leftNavEditItem, rightNavEditItem, instanceDirectoryTreeList, reporter);
        }

        /// <summary>
        /// Keeps the options for RefreshContents and passes them on to the references tree and the
        /// instance graph. The tooltip controller is shared with the field value grid.
        /// </summary>
        internal void ApplySelection(SelectionModel2 options, DevExpress.Utils.ToolTipController tooltipController)
        {
            m_appOptions = options;
            fieldValuesGrid.ToolTipController = tooltipController;
            referencesTree.vL(options);
            instanceGraphView.yn(options);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Has to run before OnActivated or any of the handlers, because they all dereference w.
        /// </summary>
        internal void BindModel(InstanceModel model)
        {
            base.QN(((InstanceWrapper)model).f);
            w = model;
            // The checkbox starts from the model's stored ShowHexFields value. If this changes
            // Checked, ShowHexCheckBox_CheckedChanged writes the same value back.
            ShowHexCheckBox.Checked = w.R.ShowHexFields;

            this.referencesTree.TextChanged += new EventHandler(referencesTree_TextChanged);

            // CommandIds.k and CommandIds.W are the ids that commandManager_ProcessCommand maps to
            // the research-instance and research-type actions.
            this.fieldValuesGrid.At(CommandIds.k, LayoutMode.Right);
            this.fieldValuesGrid.GE(CommandIds.W);
            InfoBarUpdater infoBarUpdater = new InfoBarUpdater(infoBanner);
            // The issue list is created here, not in the designer, because its analysis source
            // needs base.F. It must exist before RefreshContents, which calls
            // UpdateAnalysisIssues.
            this.analysisIssuesControl_ = new IssueListView(base.F, new AnalysisSource(base.F), infoBarUpdater);
            RefreshContents();
            // The subscriptions are added after the first refresh, so the initial content comes
            // from the direct RefreshContents call above.
            model.B += new InstanceChangedHandler(model_InstanceChanged);
            base.F.Q += new EventHandler(presenter__CurrentAnalysisResultChanged);
        }

        public override void ApplyViewState(Subview view)
        {
            base.ApplyViewState(view);
            // Each PanelBinding pairs one of this control's dock panels with the subview, after
            // the base class has applied its own state.
            rootPathsPresenter.cE(new PanelBinding(rootPathsPanel, view));
            this.instanceGraphView.NC(new PanelBinding(referencedByPanel, view));
            this.referencesTree.NC(new PanelBinding(referencesPanel, view));
        }

        /// <summary>
        /// If DA() returns true, M becomes analysisContext, a host is built around it, and the
        /// graph panel replaces the container's contents. Otherwise the new panel is disposed and
        /// the "not available" label stays. The flag is set before any of this work, so a failed
        /// attempt is not repeated.
        /// </summary>
        private void LoadChildControls()
        {
            if (m_childControlsLoaded)
                return;
            m_childControlsLoaded = true;

            GraphControlPanel graphPanel = new GraphControlPanel();
            // Binds the instance graph dock panel to base.x only when that value is non-null.
            if (base.x != null)
            {
                new PanelBinding(instanceGraphPanel, base.x);
            }

            if (graphPanel.DA())
            {
                this.analysisContext = graphPanel.M;
                this.analysisGraphHost = new AnalysisGraphHost(((u.Hn)this.analysisContext).NN().cl());
                this.analysisGraphHost.MS(graphPanel);

                graphPanel.Dock = DockStyle.Fill;
                // Each existing child, including the designer's "not available" label, is disposed
                // before the graph panel is added, so only the graph fills the container. In
                // WinForms, disposing a child also removes it from its parent.
                foreach (Control c in CollectionUtilities.II<Control>(instanceGraphPanelContainer.Controls))
                    c.Dispose();
                instanceGraphPanelContainer.Controls.Add(graphPanel);
            }
            else
                graphPanel.Dispose();
        }

        /// <summary>
        /// uL and un bracket the updates. The finally block makes sure un runs even when one of the
        /// updates throws.
        /// </summary>
        private void RefreshContents()
        {
            infoBanner.uL();
            if (m_appOptions != null)
            {
                m_appOptions.Qt();
            }

            try
            {
                // Order of updates: dock layout name, then field values, then analysis issues.
                UpdateDockLayoutName();
                UpdateFieldValues();
                UpdateAnalysisIssues();
            }
            finally
            {
                infoBanner.un();
            }
        }

        /// <summary>
        /// Picks one of two base layout names depending on base.h.HasInstanceCallStacks.
        /// OnLayoutChanged reruns this as well.
        /// </summary>
        private void UpdateDockLayoutName()
        {
            if (base.h.HasInstanceCallStacks)
            {
                dockManager.BaseLayoutName = "InstanceDetailsPanels_Allocs";
                return;
            }
            dockManager.BaseLayoutName = "InstanceDetailsPanels";
        }

        private void UpdateFieldValues()
        {
            // The field grid is pointed at the model's X instance; UpdateAnalysisIssues reads the
            // same instance.
            fieldValuesGrid.a = w.X;
        }

        private void model_InstanceChanged(object sender, InstanceChangedEventArgs e)
        {
            RefreshContents();
        }

        private void presenter__CurrentAnalysisResultChanged(object sender, EventArgs e)
        {
            this.UpdateAnalysisIssues();
        }

        /// <summary>
        /// Runs from RefreshContents and whenever base.F raises Q. When both the current result
        /// base.F.G and w.X are non-null, issues are looked up by the instance's ID. Otherwise the
        /// list receives null.
        /// </summary>
        private void UpdateAnalysisIssues()
        {
            AnalysisResult analysisResult = base.F.G;
            TypeInstance instance = w.X;
            if (instance != null && analysisResult != null)
            {
                FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(instance.InstanceId);
                analysisIssuesControl_.oo(issues);
                return;
            }
            analysisIssuesControl_.oo(null);
        }

        #endregion


        #region Methods

        protected override void OnLayoutChanged(EventArgs e)
        {
            base.OnLayoutChanged(e);
            // Recomputes the layout name, since base.h may now report call stacks differently.
            UpdateDockLayoutName();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Refreshes first, then re-reads ShowHexFields so the checkbox matches the model's
            // setting again.
            RefreshContents();
            ShowHexCheckBox.Checked = w.R.ShowHexFields;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container disposes what the designer created with it, such as
            // imageCollection, dockManager and barAndDockingController2. The graph host is not in
            // that container because LoadChildControls creates it, so it is disposed separately.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (analysisGraphHost != null)
                    analysisGraphHost.Dispose();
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
            DevExpress.XtraBars.Docking.ControlContainer fillDockPanel1_Container;
            DockPanelHost panelContainer1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeInstanceDetailsControl));
            this.instanceGraphView = new InstanceGraphControl();
            this.fieldValuesPanel = new DockPanelHost();
            this.fieldValuesPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.fieldValuesGrid = new FieldValuesTreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn3 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.ShowHexCheckBox = new System.Windows.Forms.CheckBox();
            this.referencedByPanel = new DockPanelHost();
            this.referencesPanel = new DockPanelHost();
            this.referencesPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.referencesTree = new ReferencesTreeControl();
            this.allocationStackPanel = new DockPanelHost();
            this.allocationStackPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.allocationStackList = new AllocationListBox();
            this.infoBanner = new InfoBanner();
            this.controlNavigator1 = new NavigatorControl();
            this.rootPathGroupBox = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.shortestPathsProgress = new DevExpress.XtraEditors.ProgressBarControl();
            this.pathCalcLabel = new DevExpress.XtraEditors.LabelControl();
            this.calcNowLink = new System.Windows.Forms.LinkLabel();
            this.instanceDirectoryTreeList = new ClassGridControlBase();
            this.rootPathsGridView = new ClassGridViewBase();
            this.rootPathLeftNavColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.leftNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.rootPathNamespaceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootPathTypeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootPathFieldOrMethodColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootPathRightNavColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rightNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.noNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.dockManager = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.barAndDockingController2 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.dockingHost = new DevExpress.XtraEditors.XtraUserControl();
            this.panelContainer2 = new DockPanelHost();
            this.instanceGraphPanel = new DockPanelHost();
            this.instanceGraphPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.graphUnavailableLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathsPanel = new DockPanelHost();
            this.rootPathsPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.panelContainer3 = new DockPanelHost();
            fillDockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            panelContainer1 = new DockPanelHost();
            fillDockPanel1_Container.SuspendLayout();
            panelContainer1.SuspendLayout();
            this.fieldValuesPanel.SuspendLayout();
            this.fieldValuesPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            this.referencedByPanel.SuspendLayout();
            this.referencesPanel.SuspendLayout();
            this.referencesPanelContainer.SuspendLayout();
            this.allocationStackPanel.SuspendLayout();
            this.allocationStackPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.allocationStackList)).BeginInit();
            this.rootPathGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.shortestPathsProgress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instanceDirectoryTreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController2)).BeginInit();
            this.dockingHost.SuspendLayout();
            this.panelContainer2.SuspendLayout();
            this.instanceGraphPanel.SuspendLayout();
            this.instanceGraphPanelContainer.SuspendLayout();
            this.rootPathsPanel.SuspendLayout();
            this.rootPathsPanelContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.instanceGraphView);
            fillDockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new System.Windows.Forms.Padding(8);
            fillDockPanel1_Container.Size = new System.Drawing.Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // instanceGraphView
            // 
            this.instanceGraphView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceGraphView.Location = new System.Drawing.Point(8, 8);
            this.instanceGraphView.Name = "instanceGraphView";
            this.instanceGraphView.Size = new System.Drawing.Size(619, 578);
            this.instanceGraphView.TabIndex = 8;
            // 
            // panelContainer1
            // 
            panelContainer1.ActiveChild = this.fieldValuesPanel;
            panelContainer1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            panelContainer1.Appearance.Options.UseBackColor = true;
            panelContainer1.Controls.Add(this.referencedByPanel);
            panelContainer1.Controls.Add(this.referencesPanel);
            panelContainer1.Controls.Add(this.fieldValuesPanel);
            panelContainer1.Controls.Add(this.allocationStackPanel);
            panelContainer1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            panelContainer1.FloatVertical = true;
            panelContainer1.ID = new System.Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            panelContainer1.Location = new System.Drawing.Point(669, 0);
            panelContainer1.Name = "panelContainer1";
            panelContainer1.OriginalSize = new System.Drawing.Size(641, 200);
            panelContainer1.Size = new System.Drawing.Size(641, 639);
            panelContainer1.Tabbed = true;
            // 
            // fieldValuesPanel
            // 
            this.fieldValuesPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesPanel.Appearance.Options.UseBackColor = true;
            this.fieldValuesPanel.Controls.Add(this.fieldValuesPanelContainer);
            this.fieldValuesPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldValuesPanel.ID = new System.Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.fieldValuesPanel.Location = new System.Drawing.Point(3, 21);
            this.fieldValuesPanel.Name = "fieldValuesPanel";
            this.fieldValuesPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.fieldValuesPanel.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.fieldValuesPanel.SavedIndex = 2;
            this.fieldValuesPanel.SavedTabbed = true;
            this.fieldValuesPanel.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesPanel.Text = "Field values";
            // 
            // fieldValuesPanelContainer
            // 
            this.fieldValuesPanelContainer.Controls.Add(this.fieldValuesGrid);
            this.fieldValuesPanelContainer.Controls.Add(this.ShowHexCheckBox);
            this.fieldValuesPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.fieldValuesPanelContainer.Name = "fieldValuesPanelContainer";
            this.fieldValuesPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.fieldValuesPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesPanelContainer.TabIndex = 0;
            // 
            // fieldValuesGrid
            // 
            this.fieldValuesGrid.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fieldValuesGrid.p = false;
            this.fieldValuesGrid.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2,
            this.treeListColumn3});
            this.fieldValuesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldValuesGrid.w = true;
            this.fieldValuesGrid.N = default(ValueDisplayMode);
            this.fieldValuesGrid.X = System.Drawing.SystemColors.Control;
            ((ColumnStyle)this.fieldValuesGrid).w = System.Drawing.SystemColors.ControlDark;
            this.fieldValuesGrid.V = true;
            this.fieldValuesGrid.Location = new System.Drawing.Point(8, 8);
            this.fieldValuesGrid.Name = "fieldValuesGrid";
            this.fieldValuesGrid.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValuesGrid.OptionsBehavior.Editable = false;
            this.fieldValuesGrid.OptionsMenu.EnableFooterMenu = false;
            this.fieldValuesGrid.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValuesGrid.OptionsView.ShowIndicator = false;
            this.fieldValuesGrid.SelectImageList = this.imageCollection;
            this.fieldValuesGrid.Size = new System.Drawing.Size(619, 560);
            this.fieldValuesGrid.TabIndex = 5;
            ((ColumnStyle)this.fieldValuesGrid).a = null;
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Name";
            this.treeListColumn1.FieldName = "Name";
            this.treeListColumn1.MinWidth = 63;
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowMove = false;
            this.treeListColumn1.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn1.OptionsColumn.AllowSort = false;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.Caption = "Value";
            this.treeListColumn2.FieldName = "Value";
            this.treeListColumn2.Name = "treeListColumn2";
            this.treeListColumn2.OptionsColumn.AllowMove = false;
            this.treeListColumn2.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn2.OptionsColumn.AllowSort = false;
            this.treeListColumn2.Visible = true;
            this.treeListColumn2.VisibleIndex = 1;
            // 
            // treeListColumn3
            // 
            this.treeListColumn3.Caption = "Type";
            this.treeListColumn3.FieldName = "Type";
            this.treeListColumn3.Name = "treeListColumn3";
            this.treeListColumn3.OptionsColumn.AllowMove = false;
            this.treeListColumn3.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn3.OptionsColumn.AllowSort = false;
            this.treeListColumn3.Visible = true;
            this.treeListColumn3.VisibleIndex = 2;
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("dH.ImageStream")));
            this.imageCollection.TransparentColor = System.Drawing.Color.Magenta;
            this.imageCollection.Images.SetKeyName(13, "static.png");
            // 
            // ShowHexCheckBox
            // 
            this.ShowHexCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ShowHexCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ShowHexCheckBox.Location = new System.Drawing.Point(8, 568);
            this.ShowHexCheckBox.Name = "ShowHexCheckBox";
            this.ShowHexCheckBox.Size = new System.Drawing.Size(619, 18);
            this.ShowHexCheckBox.TabIndex = 4;
            this.ShowHexCheckBox.Text = "Show hexadecimal values";
            this.ShowHexCheckBox.CheckedChanged += new System.EventHandler(this.ShowHexCheckBox_CheckedChanged);
            // 
            // referencedByPanel
            // 
            this.referencedByPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencedByPanel.Appearance.Options.UseBackColor = true;
            this.referencedByPanel.Controls.Add(fillDockPanel1_Container);
            this.referencedByPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.referencedByPanel.FloatVertical = true;
            this.referencedByPanel.ID = new System.Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.referencedByPanel.Location = new System.Drawing.Point(3, 21);
            this.referencedByPanel.Name = "referencedByPanel";
            this.referencedByPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencedByPanel.Size = new System.Drawing.Size(635, 594);
            this.referencedByPanel.Text = "Referenced by";
            // 
            // referencesPanel
            // 
            this.referencesPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencesPanel.Appearance.Options.UseBackColor = true;
            this.referencesPanel.Controls.Add(this.referencesPanelContainer);
            this.referencesPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.referencesPanel.ID = new System.Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.referencesPanel.Location = new System.Drawing.Point(3, 21);
            this.referencesPanel.Name = "referencesPanel";
            this.referencesPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencesPanel.Size = new System.Drawing.Size(635, 594);
            this.referencesPanel.Text = "References";
            this.referencesPanel.Click += new System.EventHandler(this.referencesPanel_Click);
            // 
            // referencesPanelContainer
            // 
            this.referencesPanelContainer.Controls.Add(this.referencesTree);
            this.referencesPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.referencesPanelContainer.Name = "referencesPanelContainer";
            this.referencesPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.referencesPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.referencesPanelContainer.TabIndex = 0;
            // 
            // referencesTree
            // 
            this.referencesTree.q = false;
            this.referencesTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referencesTree.L = true;
            this.referencesTree.Location = new System.Drawing.Point(8, 8);
            this.referencesTree.Name = "referencesTree";
            this.referencesTree.Size = new System.Drawing.Size(619, 578);
            this.referencesTree.TabIndex = 8;
            // 
            // allocationStackPanel
            // 
            this.allocationStackPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.allocationStackPanel.Appearance.Options.UseBackColor = true;
            this.allocationStackPanel.Controls.Add(this.allocationStackPanelContainer);
            this.allocationStackPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.allocationStackPanel.FloatVertical = true;
            this.allocationStackPanel.ID = new System.Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.allocationStackPanel.Location = new System.Drawing.Point(3, 21);
            this.allocationStackPanel.Name = "allocationStackPanel";
            this.allocationStackPanel.OriginalSize = new System.Drawing.Size(425, 293);
            this.allocationStackPanel.Size = new System.Drawing.Size(635, 594);
            this.allocationStackPanel.Text = "Allocation call stack";
            // 
            // allocationStackPanelContainer
            // 
            this.allocationStackPanelContainer.Controls.Add(this.allocationStackList);
            this.allocationStackPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.allocationStackPanelContainer.Name = "allocationStackPanelContainer";
            this.allocationStackPanelContainer.Padding = new System.Windows.Forms.Padding(8);
            this.allocationStackPanelContainer.Size = new System.Drawing.Size(635, 594);
            this.allocationStackPanelContainer.TabIndex = 0;
            // 
            // allocationStackList
            // 
            this.allocationStackList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allocationStackList.A = false;
            this.allocationStackList.HorizontalScrollbar = true;
            this.allocationStackList.Location = new System.Drawing.Point(8, 8);
            this.allocationStackList.Name = "allocationStackList";
            this.allocationStackList.t = null;
            this.allocationStackList.Size = new System.Drawing.Size(619, 578);
            this.allocationStackList.TabIndex = 0;
            // 
            // infoBanner
            // 
            this.infoBanner.BackColor = System.Drawing.SystemColors.Info;
            this.infoBanner.w = "";
            this.infoBanner.b = "Total instances: 123 etc.";
            this.infoBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoBanner.E = false;
            this.infoBanner.A = new System.Windows.Forms.Padding(1);
            this.infoBanner.Location = new System.Drawing.Point(0, 0);
            this.infoBanner.T = int.MaxValue;
            this.infoBanner.Name = "infoBanner";
            this.infoBanner.Size = new System.Drawing.Size(1310, 26);
            this.infoBanner.TabIndex = 5;
            this.infoBanner.Text = "Total instances: 123 etc.";
            this.infoBanner.U = new System.Windows.Forms.Padding(4);
            // 
            // controlNavigator1
            // 
            this.controlNavigator1.Buttons.Append.Visible = false;
            this.controlNavigator1.Buttons.CancelEdit.Visible = false;
            this.controlNavigator1.Buttons.Edit.Visible = false;
            this.controlNavigator1.Buttons.EndEdit.Visible = false;
            this.controlNavigator1.Buttons.NextPage.Visible = false;
            this.controlNavigator1.Buttons.PrevPage.Visible = false;
            this.controlNavigator1.Buttons.Remove.Visible = false;
            this.controlNavigator1.Location = new System.Drawing.Point(69, 8);
            this.controlNavigator1.Name = "controlNavigator1";
            this.controlNavigator1.Size = new System.Drawing.Size(180, 20);
            this.controlNavigator1.TabIndex = 5;
            this.controlNavigator1.TabStop = true;
            this.controlNavigator1.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.Center;
            this.controlNavigator1.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // rootPathGroupBox
            // 
            this.rootPathGroupBox.Controls.Add(this.panel1);
            this.rootPathGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rootPathGroupBox.Location = new System.Drawing.Point(8, 10);
            this.rootPathGroupBox.Name = "rootPathGroupBox";
            this.rootPathGroupBox.Size = new System.Drawing.Size(647, 576);
            this.rootPathGroupBox.TabIndex = 4;
            this.rootPathGroupBox.TabStop = false;
            this.rootPathGroupBox.Text = "Root path:";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.shortestPathsProgress);
            this.panel1.Controls.Add(this.pathCalcLabel);
            this.panel1.Controls.Add(this.calcNowLink);
            this.panel1.Controls.Add(this.instanceDirectoryTreeList);
            this.panel1.Location = new System.Drawing.Point(4, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(637, 550);
            this.panel1.TabIndex = 10;
            // 
            // shortestPathsProgress
            // 
            this.shortestPathsProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.shortestPathsProgress.Location = new System.Drawing.Point(270, 273);
            this.shortestPathsProgress.Name = "shortestPathsProgress";
            this.shortestPathsProgress.Size = new System.Drawing.Size(100, 18);
            this.shortestPathsProgress.TabIndex = 8;
            // 
            // pathCalcLabel
            // 
            this.pathCalcLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pathCalcLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.pathCalcLabel.Location = new System.Drawing.Point(240, 258);
            this.pathCalcLabel.Name = "pathCalcLabel";
            this.pathCalcLabel.Size = new System.Drawing.Size(160, 13);
            this.pathCalcLabel.TabIndex = 7;
            this.pathCalcLabel.Text = "Calculating shortest root paths...";
            // 
            // calcNowLink
            // 
            this.calcNowLink.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.calcNowLink.AutoSize = true;
            this.calcNowLink.BackColor = System.Drawing.SystemColors.Window;
            this.calcNowLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.calcNowLink.Location = new System.Drawing.Point(146, 275);
            this.calcNowLink.Name = "calcNowLink";
            this.calcNowLink.Size = new System.Drawing.Size(345, 18);
            this.calcNowLink.TabIndex = 9;
            this.calcNowLink.TabStop = true;
            this.calcNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calcNowLink.UseCompatibleTextRendering = true;
            this.calcNowLink.Visible = false;
            // 
            // instanceDirectoryTreeList
            // 
            this.instanceDirectoryTreeList.m = false;
            this.instanceDirectoryTreeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceDirectoryTreeList.I = null;
            this.instanceDirectoryTreeList.Location = new System.Drawing.Point(0, 0);
            this.instanceDirectoryTreeList.MainView = this.rootPathsGridView;
            this.instanceDirectoryTreeList.Name = "instanceDirectoryTreeList";
            this.instanceDirectoryTreeList.RepositoryItems.AddRange(new RepositoryItem[] {
            this.leftNavEditItem,
            this.rightNavEditItem,
            this.noNavEditItem});
            this.instanceDirectoryTreeList.Size = new System.Drawing.Size(637, 550);
            this.instanceDirectoryTreeList.TabIndex = 0;
            this.instanceDirectoryTreeList.ViewCollection.AddRange(new BaseView[] {
            this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new GridColumn[] {
            this.rootPathLeftNavColumn,
            this.rootPathNamespaceColumn,
            this.rootPathTypeColumn,
            this.rootPathFieldOrMethodColumn,
            this.rootPathRightNavColumn});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.rootPathsGridView.GridControl = this.instanceDirectoryTreeList;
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
            this.rootPathsGridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.rootPathsGridView_CustomRowCellEdit);
            this.rootPathsGridView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.rootPathsGridView_ShowingEditor);
            this.rootPathsGridView.ShownEditor += new System.EventHandler(this.rootPathsGridView_ShownEditor);
            // 
            // rootPathLeftNavColumn
            // 
            this.rootPathLeftNavColumn.ColumnEdit = this.leftNavEditItem;
            this.rootPathLeftNavColumn.FieldName = "gcNavLeft";
            this.rootPathLeftNavColumn.MaxWidth = 20;
            this.rootPathLeftNavColumn.Name = "gcNavLeft";
            this.rootPathLeftNavColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.rootPathLeftNavColumn.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.rootPathLeftNavColumn.OptionsColumn.AllowMove = false;
            this.rootPathLeftNavColumn.OptionsColumn.AllowShowHide = false;
            this.rootPathLeftNavColumn.OptionsColumn.AllowSize = false;
            this.rootPathLeftNavColumn.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.rootPathLeftNavColumn.OptionsColumn.FixedWidth = true;
            this.rootPathLeftNavColumn.OptionsColumn.ShowCaption = false;
            this.rootPathLeftNavColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.rootPathLeftNavColumn.OptionsFilter.AllowAutoFilter = false;
            this.rootPathLeftNavColumn.OptionsFilter.AllowFilter = false;
            this.rootPathLeftNavColumn.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.rootPathLeftNavColumn.Visible = true;
            this.rootPathLeftNavColumn.VisibleIndex = 0;
            this.rootPathLeftNavColumn.Width = 20;
            // 
            // leftNavEditItem
            // 
            this.leftNavEditItem.AutoHeight = false;
            this.leftNavEditItem.Buttons.AddRange(new EditorButton[] {
            new EditorButton(ButtonPredefines.Left)});
            this.leftNavEditItem.Name = "leftNavEditItem";
            this.leftNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // rootPathNamespaceColumn
            // 
            this.rootPathNamespaceColumn.Caption = "Namespace";
            this.rootPathNamespaceColumn.FieldName = "Namespace";
            this.rootPathNamespaceColumn.Name = "gcRootPathNamespace";
            this.rootPathNamespaceColumn.OptionsColumn.AllowEdit = false;
            this.rootPathNamespaceColumn.Visible = true;
            this.rootPathNamespaceColumn.VisibleIndex = 1;
            this.rootPathNamespaceColumn.Width = 175;
            // 
            // rootPathTypeColumn
            // 
            this.rootPathTypeColumn.Caption = "Name";
            this.rootPathTypeColumn.FieldName = "Name";
            this.rootPathTypeColumn.Name = "gcRootPathTypeName";
            this.rootPathTypeColumn.OptionsColumn.AllowEdit = false;
            this.rootPathTypeColumn.Visible = true;
            this.rootPathTypeColumn.VisibleIndex = 2;
            this.rootPathTypeColumn.Width = 175;
            // 
            // rootPathFieldOrMethodColumn
            // 
            this.rootPathFieldOrMethodColumn.Caption = "Instance/Field/Method";
            this.rootPathFieldOrMethodColumn.FieldName = "Field";
            this.rootPathFieldOrMethodColumn.Name = "gcRootPathFieldOrMethod";
            this.rootPathFieldOrMethodColumn.OptionsColumn.AllowEdit = false;
            this.rootPathFieldOrMethodColumn.Visible = true;
            this.rootPathFieldOrMethodColumn.VisibleIndex = 3;
            this.rootPathFieldOrMethodColumn.Width = 180;
            // 
            // rootPathRightNavColumn
            // 
            this.rootPathRightNavColumn.ColumnEdit = this.rightNavEditItem;
            this.rootPathRightNavColumn.MaxWidth = 20;
            this.rootPathRightNavColumn.Name = "gcNavRight";
            this.rootPathRightNavColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.rootPathRightNavColumn.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.rootPathRightNavColumn.OptionsColumn.AllowMove = false;
            this.rootPathRightNavColumn.OptionsColumn.AllowShowHide = false;
            this.rootPathRightNavColumn.OptionsColumn.AllowSize = false;
            this.rootPathRightNavColumn.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.rootPathRightNavColumn.OptionsColumn.FixedWidth = true;
            this.rootPathRightNavColumn.OptionsColumn.ShowCaption = false;
            this.rootPathRightNavColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.rootPathRightNavColumn.OptionsFilter.AllowAutoFilter = false;
            this.rootPathRightNavColumn.OptionsFilter.AllowFilter = false;
            this.rootPathRightNavColumn.Visible = true;
            this.rootPathRightNavColumn.VisibleIndex = 4;
            this.rootPathRightNavColumn.Width = 20;
            // 
            // rightNavEditItem
            // 
            this.rightNavEditItem.AutoHeight = false;
            this.rightNavEditItem.Buttons.AddRange(new EditorButton[] {
            new EditorButton(ButtonPredefines.Right)});
            this.rightNavEditItem.Name = "rightNavEditItem";
            this.rightNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // dockManager
            // 
            this.dockManager.BaseLayoutName = null;
            this.dockManager.Controller = this.barAndDockingController2;
            this.dockManager.DockingOptions.ShowAutoHideButton = false;
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.Form = this.dockingHost;
            this.dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panelContainer2,
            panelContainer1});
            this.dockManager.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // barAndDockingController2
            // 
            this.barAndDockingController2.AppearancesDocking.Panel.BackColor = System.Drawing.SystemColors.Control;
            this.barAndDockingController2.AppearancesDocking.Panel.Options.UseBackColor = true;
            this.barAndDockingController2.AppearancesDocking.PanelCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.barAndDockingController2.AppearancesDocking.PanelCaption.Options.UseFont = true;
            this.barAndDockingController2.AppearancesDocking.PanelCaptionActive.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.barAndDockingController2.AppearancesDocking.PanelCaptionActive.Options.UseFont = true;
            this.barAndDockingController2.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.barAndDockingController2.LookAndFeel.UseDefaultLookAndFeel = false;
            this.barAndDockingController2.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // dockingHost
            // 
            this.dockingHost.Controls.Add(panelContainer1);
            this.dockingHost.Controls.Add(this.panelContainer2);
            this.dockingHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockingHost.Location = new System.Drawing.Point(0, 26);
            this.dockingHost.Name = "dockingHost";
            this.dockingHost.Size = new System.Drawing.Size(1310, 639);
            this.dockingHost.TabIndex = 8;
            // 
            // panelContainer2
            // 
            this.panelContainer2.ActiveChild = this.instanceGraphPanel;
            this.panelContainer2.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer2.Appearance.Options.UseBackColor = true;
            this.panelContainer2.Controls.Add(this.instanceGraphPanel);
            this.panelContainer2.Controls.Add(this.rootPathsPanel);
            this.panelContainer2.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.panelContainer2.ID = new System.Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer2.Location = new System.Drawing.Point(0, 0);
            this.panelContainer2.Name = "panelContainer2";
            this.panelContainer2.OriginalSize = new System.Drawing.Size(669, 200);
            this.panelContainer2.Size = new System.Drawing.Size(669, 639);
            this.panelContainer2.Tabbed = true;
            this.panelContainer2.Text = "panelContainer2";
            // 
            // instanceGraphPanel
            // 
            this.instanceGraphPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.instanceGraphPanel.Appearance.Options.UseBackColor = true;
            this.instanceGraphPanel.Controls.Add(this.instanceGraphPanelContainer);
            this.instanceGraphPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instanceGraphPanel.ID = new System.Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.instanceGraphPanel.Location = new System.Drawing.Point(3, 21);
            this.instanceGraphPanel.Name = "instanceGraphPanel";
            this.instanceGraphPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.instanceGraphPanel.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphPanel.Text = "Instance graph";
            // 
            // instanceGraphPanelContainer
            // 
            this.instanceGraphPanelContainer.Controls.Add(this.graphUnavailableLabel);
            this.instanceGraphPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphPanelContainer.Name = "instanceGraphPanelContainer";
            this.instanceGraphPanelContainer.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphPanelContainer.TabIndex = 0;
            // 
            // graphUnavailableLabel
            // 
            this.graphUnavailableLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.graphUnavailableLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.graphUnavailableLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.graphUnavailableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphUnavailableLabel.Location = new System.Drawing.Point(0, 0);
            this.graphUnavailableLabel.Name = "graphUnavailableLabel";
            this.graphUnavailableLabel.Size = new System.Drawing.Size(663, 594);
            this.graphUnavailableLabel.TabIndex = 0;
            this.graphUnavailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.rootPathsPanel.Appearance.Options.UseBackColor = true;
            this.rootPathsPanel.Controls.Add(this.rootPathsPanelContainer);
            this.rootPathsPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPathsPanel.FloatVertical = true;
            this.rootPathsPanel.ID = new System.Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.rootPathsPanel.Location = new System.Drawing.Point(3, 21);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.OriginalSize = new System.Drawing.Size(440, 293);
            this.rootPathsPanel.Size = new System.Drawing.Size(663, 594);
            this.rootPathsPanel.Text = "Root paths";
            // 
            // rootPathsPanelContainer
            // 
            this.rootPathsPanelContainer.Controls.Add(this.controlNavigator1);
            this.rootPathsPanelContainer.Controls.Add(this.rootPathGroupBox);
            this.rootPathsPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.rootPathsPanelContainer.Name = "rootPathsPanelContainer";
            this.rootPathsPanelContainer.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            this.rootPathsPanelContainer.Size = new System.Drawing.Size(663, 594);
            this.rootPathsPanelContainer.TabIndex = 0;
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
            this.Controls.Add(this.dockingHost);
            this.Controls.Add(this.infoBanner);
            this.Name = "TypeInstanceDetailsControl";
            this.Size = new System.Drawing.Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            panelContainer1.ResumeLayout(false);
            this.fieldValuesPanel.ResumeLayout(false);
            this.fieldValuesPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            this.referencedByPanel.ResumeLayout(false);
            this.referencesPanel.ResumeLayout(false);
            this.referencesPanelContainer.ResumeLayout(false);
            this.allocationStackPanel.ResumeLayout(false);
            this.allocationStackPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.allocationStackList)).EndInit();
            this.rootPathGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.shortestPathsProgress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instanceDirectoryTreeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.leftNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rightNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController2)).EndInit();
            this.dockingHost.ResumeLayout(false);
            this.panelContainer2.ResumeLayout(false);
            this.instanceGraphPanel.ResumeLayout(false);
            this.instanceGraphPanelContainer.ResumeLayout(false);
            this.rootPathsPanel.ResumeLayout(false);
            this.rootPathsPanelContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion


        #region Event Handling

        /// <summary>
        /// Copies the references tree's text into the References panel caption. BindModel hooks
        /// this handler up.
        /// </summary>
        private void referencesTree_TextChanged(object sender, EventArgs e)
        {
            this.referencesPanel.Text = this.referencesTree.Text;
        }

        /// <summary>
        /// Writes the checkbox state back to the model. CheckedChanged fires only when the value
        /// actually changes, so the syncs in BindModel and OnActivated reach here only on a real
        /// difference.
        /// </summary>
        private void ShowHexCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            w.R.ShowHexFields = ShowHexCheckBox.Checked;
        }

        /// <summary>
        /// Opens a modal ReferenceDialog for w.X, owned by the model's top-level window. The using
        /// block disposes the dialog once it closes.
        /// </summary>
        private void researchItToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (ReferenceDialog f = new ReferenceDialog(base.F))
            {
                f.a = Y;
                f.q = w.X;
                f.ShowDialog(((InstanceWrapper)w).f.t.TopLevelWindow);
            }
        }

        #region Commands
        /// <summary>
        /// CommandIds.k runs ExecuteResearchInstance and CommandIds.W runs ExecuteResearchType, and
        /// both mark the command handled. Any other command is left unhandled for other handlers.
        /// </summary>
        private void commandManager_ProcessCommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.k)
            {
                ExecuteResearchInstance();
                e.Handled = true;
            }
            else if (e.Command == CommandIds.W)
            {
                ExecuteResearchType();
                e.Handled = true;
            }
        }

        private void commandManager_UpdateCommand(object sender, UpdateUICommandEventArgs e)
        {
        }

        #endregion

        private void rootPathsListView_DoubleClick(object sender, EventArgs e)
        {
        }

        private void searchListView_DoubleClick(object sender, EventArgs e)
        {
        }

        private void referencesPanel_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region Implementation of IInstanceDetailsView
        /// <summary>
        /// These explicit implementations hand child controls to the presenter side; only
        /// AnalysisContext has a side effect.
        /// </summary>
        IInstancePresenter<TypeInstanceId> IInstanceDetailsView.InstancePresenter
        {
            get { return rootPathsPresenter; }
        }

        IInfoBar IInstanceDetailsView.TotalInstancesLabel
        {
            get { return infoBanner; }
        }

        Subview IInstanceDetailsView.ReferencesView
        {
            get { return referencesTree; }
        }

        IGraphView IInstanceDetailsView.InstanceGraphView
        {
            get { return instanceGraphView; }
        }

        IAllocationView IInstanceDetailsView.AllocationStackList
        {
            get { return allocationStackList; }
        }

        IFieldValuesView IInstanceDetailsView.FieldValuesGrid
        {
            get { return fieldValuesGrid; }
        }

        /// <summary>
        /// Reading this property triggers the lazy graph load. It returns null when DA() failed on
        /// that first attempt.
        /// </summary>
        u.IAnalysisContext IInstanceDetailsView.AnalysisContext
        {
            get
            {
                LoadChildControls();
                return analysisContext;
            }
        }

        /// <summary>
        /// Returns the host without calling LoadChildControls, so it is null until AnalysisContext
        /// has been read with success.
        /// </summary>
        IDockedView IInstanceDetailsView.DockedView
        {
            get { return analysisGraphHost; }
        }
        #endregion

        private void rootPathsGridView_ShowingEditor(object sender, CancelEventArgs e)
        {
        }

        private void rootPathsGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the editor for each cell. The left column gets the left arrow only when the
        /// row's Navigation has flag C, and the right column gets the right arrow only with flag i.
        /// Rows without the flag, or rows that are not RootGraphPathViewItem, get noNavEditItem,
        /// which has no buttons. Example: a row with only C set shows a left arrow and a blank
        /// right cell.
        /// </summary>
        private void rootPathsGridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column == rootPathLeftNavColumn)
            {
                RootGraphPathViewItem<TypeInstanceId> row = rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (row != null && (row.Navigation & NavigationFlags.C) != 0)
                {
                    e.RepositoryItem = this.leftNavEditItem;
                }
                else
                {
                    e.RepositoryItem = this.noNavEditItem;
                }
            }
            else if (e.Column == rootPathRightNavColumn)
            {
                RootGraphPathViewItem<TypeInstanceId> row = rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (row != null && (row.Navigation & NavigationFlags.i) != 0)
                {
                    e.RepositoryItem = this.rightNavEditItem;
                }
                else
                {
                    e.RepositoryItem = this.noNavEditItem;
                }
            }
        }

        /// <summary>
        /// Stores the maximized panel's GUID as a string, or an empty string when no panel is
        /// maximized, before saving the dock layout. RestoreLayout reads that preference back.
        /// </summary>
        internal void SaveLayout()
        {
            GaltaVan.NetMemProfiler.UserPreferences userPreferences = ProfileSettings.LR().LW();
            DockPanel maximizedPanel = dockManager.MaximizedPanel;
            if (maximizedPanel != null)
            {
                userPreferences.TypeInstanceDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else
            {
                userPreferences.TypeInstanceDetails_MaximizedPanel = "";
            }
            dockManager.SaveLayout();
        }

        /// <summary>
        /// Restores only the maximized panel from preferences; an empty value leaves every panel
        /// unmaximized.
        /// </summary>
        internal void RestoreLayout()
        {
            log.Info("Restoring ITypeInstanceDetailsView layout");

            GaltaVan.NetMemProfiler.UserPreferences userPreferences = ProfileSettings.LR().LW();

            string maximizedPanel = userPreferences.TypeInstanceDetails_MaximizedPanel;
            log.Info("Maximized panel" + maximizedPanel);

            if (!string.IsNullOrEmpty(maximizedPanel))
            {
                // Any exception from parsing the stored GUID or from Maximize is swallowed unless
                // ExceptionManager.IsFatalException says it is fatal, so a bad stored value just
                // leaves the layout as it was.
                try
                {
                    dockManager.Maximize(new Guid(maximizedPanel));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// NavigatorPresenterBase receives the navigator. Root path rows come from a
        /// RootPathsSource built over the grid and the two arrow edit items. CommandBindings
        /// exposes the commands bound to that grid through UICommandManager.
        /// </summary>
        private sealed class RootPathsPresenter : NavigatorPresenterBase, IInstancePresenter<TypeInstanceId>, ICommandHost, IRealTimeView
        {
            private u.IInstanceSource m_helpers;
            private ItemSource<TypeInstanceId> rootPathsHelper_;
            private ClassGridControlBase instanceDirectoryTreeList_;
            private GridView rootPathsGridView_;

            internal RootPathsPresenter(
                ControlNavigator navigator, RepositoryItemButtonEdit leftNavEditItem,
                RepositoryItemButtonEdit rightNavEditItem, ClassGridControlBase instanceDirectoryTreeList,
                u.IInstanceSource helpers) :
                base(navigator)
            {
                // Attaches CommandIds.k to the root-path grid so commandManager_ProcessCommand can
                // route research-instance from there too.
                instanceDirectoryTreeList.XE(CommandIds.k, LayoutMode.Right);
                instanceDirectoryTreeList.m = true;
                this.instanceDirectoryTreeList_ = instanceDirectoryTreeList;
                // The cast requires the grid's MainView to be a GridView; in the designer that is
                // rootPathsGridView.
                this.rootPathsGridView_ = (GridView) instanceDirectoryTreeList.MainView;
                m_helpers = helpers;

                rootPathsHelper_ = new RootPathsSource<TypeInstanceId>(instanceDirectoryTreeList, leftNavEditItem, rightNavEditItem);
            }

            public u.IInstanceSource Helpers
            {
                // Returns the ProgressTracker that the control's constructor passed in.
                get { return m_helpers; }
            }

            public ItemSource<TypeInstanceId> Source
            {
                get { return rootPathsHelper_; }
            }

            public UICommandBindingCollection CommandBindings
            {
                get { return UICommandManager.GetCommandBindings(instanceDirectoryTreeList_); }
            }
        }
    }
}
