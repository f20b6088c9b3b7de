/*
 * Shows the details of one selected type instance in a memory profiler. Docked tabs hold field
 * values, references, referrers, the allocation call stack, root paths and an instance graph that
 * is built only when first requested, and the IDetailsView interface exposes these views to
 * callers. The constructor builds the designer controls, then wraps the root-path grid, navigator
 * and progress widgets in the nested RootPathPresenter. SetReportSource passes the command router
 * and tooltip controller to the child views, and OnAnalysisChanged binds three dock panels to the
 * current load arguments. Changes to the view mode or the analysis state refresh field values and
 * issues from InstanceSelection.Instance. The maximized panel and the dock layout are saved to and
 * restored from user preferences.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Utils;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Columns;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;

#endregion

namespace MemoryProfilerUi
{
    public partial class TypeInstanceDetailsControl : ProfilerViewBase, IDetailsView, IDisposableView
    {
        /// <summary>
        /// Written to only by RestoreMaximizedPanel, to record the restore and the stored panel id.
        /// </summary>
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        private InfoControl totalLabel;
        private CallStackListBox callStacksControl;
        private System.ComponentModel.IContainer components;
        private InstanceNavigator tiNavigator;
        private System.Windows.Forms.GroupBox gbRootPath;
        private System.Windows.Forms.Panel rootPathsPanel;
        private ColumnGridView rootPathsGridView;
        private GridColumn gcRootPathNamespace;
        private GridColumn gcRootPathTypeName;
        private GridColumn gcRootPathFieldOrMethod;
        private IssuesPresenter issuesPresenter;
        private FillDockManager fillDockManager;
        private DetailsDockPanel referencesNode;
        private ControlContainer referencesDock;
        private DetailsDockPanel referencedByNode;
        private DetailsDockPanel panelContainer3;
        private DetailsDockPanel panelContainer2;
        private DetailsDockPanel rootPathNode;
        private ControlContainer selectRootPathDock;
        private DetailsDockPanel callStackNode;
        private ControlContainer callStackDock;
        private DetailsDockPanel fieldValuesNode;
        private ControlContainer fieldValuesDock;
        internal ReferenceGraphView referenceGraphView;
        private ReferencesView referencesView;
        internal FieldValuesTree fieldValuesTree;
        private TreeListColumn nameColumn;
        private TreeListColumn valueColumn;
        private TreeListColumn typeColumn;
        private System.Windows.Forms.CheckBox showHexCB;
        private BarAndDockingController barAndDockingController1;
        private XtraUserControl navDockForm;
        private DetailsDockPanel instanceGraphNode;
        private ControlContainer instanceGraphDock;
        private GridHost rootPathsGridControl;
        private LabelControl instanceGraphControl1;
        private ImageCollection imageCollection1;
        private GridColumn gcNavLeft;
        private RepositoryItemButtonEdit navLeftRepButtonEditItem;
        private GridColumn gcNavRight;
        private RepositoryItemButtonEdit navRightRepButtonEditItem;
        private RootPathPresenter selectRootGraphPathPresenter;
        private ProgressBarControl progressBarControl1;
        private LabelControl waitingLabel;
        private System.Windows.Forms.LinkLabel waitingLinkLabel;
        private RepositoryItemButtonEdit noNavEditItem;
        /// <summary>
        /// Set before creation is attempted, so a failed attempt is never retried and
        /// instanceGraphHost stays null for the life of the control.
        /// </summary>
        private bool isInstanceGraphCreated;
        private G.IGraphViewHost instanceGraphHost;
        /// <summary>
        /// Null until EnsureInstanceGraph succeeds, which is why Dispose and the DetailsPresenter
        /// getter can meet a null value.
        /// </summary>
        private DetailsPresenter detailsPresenter;
        private CommandRouter commandRouter;

        public TypeInstanceDetailsControl()
        {
            InitializeComponent();

            // Must run after InitializeComponent, because the progress bar, labels, navigator and
            // grid passed here are created there.
            ProgressPresenter rootPathStatus = new ProgressPresenter(progressBarControl1, waitingLabel, waitingLinkLabel);
            selectRootGraphPathPresenter = new RootPathPresenter(this.tiNavigator, navLeftRepButtonEditItem, navRightRepButtonEditItem, rootPathsGridControl, rootPathStatus);
        }

        /// <summary>
        /// Until this runs, commandRouter is null and ShowInstanceDetails skips invalidating it.
        /// </summary>
        internal void SetReportSource(CommandRouter router, ToolTipController tipController)
        {
            this.commandRouter = router;
            this.fieldValuesTree.ToolTipController = tipController;
            this.referencesView.SetCommandRouter(router);
            this.referenceGraphView.SetCommandRouter(router);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Runs on each analysis change and builds fresh bindings for the root paths, "Referenced
        /// by" and "References" panels from the new load arguments.
        /// </summary>
        public override void OnAnalysisChanged(s.ControlLoadArgs e)
        {
            base.OnAnalysisChanged(e);
            this.selectRootGraphPathPresenter.BindDockPanel(new DockPanelBinding(rootPathNode, e));
            this.referenceGraphView.BindDockPanel(new DockPanelBinding(referencedByNode, e));
            this.referencesView.BindDockPanel(new DockPanelBinding(referencesNode, e));
        }

        /// <summary>
        /// Builds the graph panel at most once, on the first read of IDetailsView.InstanceDetails.
        /// On success the existing children of instanceGraphDock, the "not available" label, are
        /// disposed and replaced by the panel. On failure the panel is disposed and the label
        /// stays.
        /// </summary>
        private void EnsureInstanceGraph()
        {
            if (isInstanceGraphCreated)
            {
                return;
            }
            isInstanceGraphCreated = true;

            LazyDetailsPanel graphPanel = new LazyDetailsPanel();
            if (base.LoadArgs != null)
            {
                new DockPanelBinding(instanceGraphNode, base.LoadArgs);
            }

            if (graphPanel.TryInitialize())
            {
                instanceGraphHost = graphPanel.GraphViewHost;
                // The presenter is created from the dispatcher of the session reached through the
                // graph host, so it only exists when graph creation succeeded.
                detailsPresenter = new DetailsPresenter(((G.IAnalysisSession)instanceGraphHost).GetSession().GetDispatcher());
                detailsPresenter.Attach(graphPanel);
                graphPanel.Dock = DockStyle.Fill;
                // The loop runs over an array copy because disposing a child control detaches it
                // from the Controls collection being enumerated.
                foreach (Control control in global::i.CollectionExtensions.ToArray<Control>(instanceGraphDock.Controls))
                {
                    control.Dispose();
                }
                instanceGraphDock.Controls.Add(graphPanel);
                return;
            }

            graphPanel.Dispose();
        }

        /// <summary>
        /// Suspends info-bar updates so the layout name, field values and issues refresh as one
        /// batch; the finally block resumes updates even if one of the steps throws.
        /// </summary>
        private void ShowInstanceDetails()
        {
            totalLabel.SuspendUpdates();
            if (commandRouter != null)
            {
                commandRouter.Invalidate();
            }
            try
            {
                _ = InstanceSelection.Instance;
                UpdateLayoutName();
                ShowFieldValues();
                ShowIssues();
            }
            finally
            {
                totalLabel.ResumeUpdates();
            }
        }

        /// <summary>
        /// Sessions that have instance allocation call stacks use the "_Allocs" base layout name,
        /// and all other sessions use the plain one. This is also reapplied whenever the layout
        /// changes.
        /// </summary>
        private void UpdateLayoutName()
        {
            if (base.Session.HasInstanceCallStacks)
            {
                fillDockManager.BaseLayoutName = "InstanceDetailsPanels_Allocs";
                return;
            }
            fillDockManager.BaseLayoutName = "InstanceDetailsPanels";
        }

        private void ShowFieldValues()
        {
            fieldValuesTree.Instance = InstanceSelection.Instance;
        }

        private void OnViewModeChanged(object sender, s.ViewModeEventArgs e)
        {
            ShowInstanceDetails();
        }

        private void OnAnalysisStateChanged(object sender, EventArgs e)
        {
            ShowIssues();
        }

        /// <summary>
        /// Looks up the issues for the selected instance's id in the current analysis result. If
        /// there is no selection or no result yet, the presenter is cleared with null.
        /// </summary>
        private void ShowIssues()
        {
            AnalysisResult analysisResult = base.AnalysisState.Result;
            TypeInstance instance = InstanceSelection.Instance;
            if (instance != null && analysisResult != null)
            {
                FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(instance.InstanceId);
                issuesPresenter.SetIssues(issues);
                return;
            }
            issuesPresenter.SetIssues(null);
        }

        protected override void OnLayoutChanged(EventArgs e)
        {
            base.OnLayoutChanged(e);
            UpdateLayoutName();
        }

        /// <summary>
        /// detailsPresenter is disposed only if the instance graph was actually created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (this.detailsPresenter != null)
                    this.detailsPresenter.Dispose();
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
            DetailsDockPanel panelContainer1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeInstanceDetailsControl));
            this.referenceGraphView = new ReferenceGraphView();
            this.fieldValuesNode = new DetailsDockPanel();
            this.fieldValuesDock = new DevExpress.XtraBars.Docking.ControlContainer();
            this.fieldValuesTree = new FieldValuesTree();
            this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.valueColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.typeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.showHexCB = new System.Windows.Forms.CheckBox();
            this.referencedByNode = new DetailsDockPanel();
            this.referencesNode = new DetailsDockPanel();
            this.referencesDock = new DevExpress.XtraBars.Docking.ControlContainer();
            this.referencesView = new ReferencesView();
            this.callStackNode = new DetailsDockPanel();
            this.callStackDock = new DevExpress.XtraBars.Docking.ControlContainer();
            this.callStacksControl = new CallStackListBox();
            this.totalLabel = new InfoControl();
            this.tiNavigator = new InstanceNavigator();
            this.gbRootPath = new System.Windows.Forms.GroupBox();
            this.rootPathsPanel = new System.Windows.Forms.Panel();
            this.progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            this.waitingLabel = new DevExpress.XtraEditors.LabelControl();
            this.waitingLinkLabel = new System.Windows.Forms.LinkLabel();
            this.rootPathsGridControl = new GridHost();
            this.rootPathsGridView = new ColumnGridView();
            this.gcNavLeft = new DevExpress.XtraGrid.Columns.GridColumn();
            this.navLeftRepButtonEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.gcRootPathNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathTypeName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootPathFieldOrMethod = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcNavRight = new DevExpress.XtraGrid.Columns.GridColumn();
            this.navRightRepButtonEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.noNavEditItem = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.fillDockManager = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.barAndDockingController1 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.navDockForm = new DevExpress.XtraEditors.XtraUserControl();
            this.panelContainer2 = new DetailsDockPanel();
            this.instanceGraphNode = new DetailsDockPanel();
            this.instanceGraphDock = new DevExpress.XtraBars.Docking.ControlContainer();
            this.instanceGraphControl1 = new DevExpress.XtraEditors.LabelControl();
            this.rootPathNode = new DetailsDockPanel();
            this.selectRootPathDock = new DevExpress.XtraBars.Docking.ControlContainer();
            this.panelContainer3 = new DetailsDockPanel();
            fillDockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            panelContainer1 = new DetailsDockPanel();
            fillDockPanel1_Container.SuspendLayout();
            panelContainer1.SuspendLayout();
            this.fieldValuesNode.SuspendLayout();
            this.fieldValuesDock.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            this.referencedByNode.SuspendLayout();
            this.referencesNode.SuspendLayout();
            this.referencesDock.SuspendLayout();
            this.callStackNode.SuspendLayout();
            this.callStackDock.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksControl)).BeginInit();
            this.gbRootPath.SuspendLayout();
            this.rootPathsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.navLeftRepButtonEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.navRightRepButtonEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).BeginInit();
            this.navDockForm.SuspendLayout();
            this.panelContainer2.SuspendLayout();
            this.instanceGraphNode.SuspendLayout();
            this.instanceGraphDock.SuspendLayout();
            this.rootPathNode.SuspendLayout();
            this.selectRootPathDock.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.referenceGraphView);
            fillDockPanel1_Container.Location = new System.Drawing.Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new System.Windows.Forms.Padding(8);
            fillDockPanel1_Container.Size = new System.Drawing.Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // referenceGraphView
            // 
            this.referenceGraphView.Dock = DockStyle.Fill;
            this.referenceGraphView.Location = new System.Drawing.Point(8, 8);
            this.referenceGraphView.Name = "referenceGraphView";
            this.referenceGraphView.Size = new System.Drawing.Size(619, 578);
            this.referenceGraphView.TabIndex = 8;
            // 
            // panelContainer1
            // 
            panelContainer1.ActiveChild = this.fieldValuesNode;
            panelContainer1.Appearance.BackColor = System.Drawing.SystemColors.Control;
            panelContainer1.Appearance.Options.UseBackColor = true;
            panelContainer1.Controls.Add(this.referencedByNode);
            panelContainer1.Controls.Add(this.referencesNode);
            panelContainer1.Controls.Add(this.fieldValuesNode);
            panelContainer1.Controls.Add(this.callStackNode);
            panelContainer1.Dock = DockingStyle.Left;
            panelContainer1.FloatVertical = true;
            panelContainer1.ID = new System.Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            panelContainer1.Location = new System.Drawing.Point(669, 0);
            panelContainer1.Name = "panelContainer1";
            panelContainer1.OriginalSize = new System.Drawing.Size(641, 200);
            panelContainer1.Size = new System.Drawing.Size(641, 639);
            panelContainer1.Tabbed = true;
            // 
            // fieldValuesNode
            // 
            this.fieldValuesNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesNode.Appearance.Options.UseBackColor = true;
            this.fieldValuesNode.Controls.Add(this.fieldValuesDock);
            this.fieldValuesNode.Dock = DockingStyle.Fill;
            this.fieldValuesNode.ID = new System.Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.fieldValuesNode.Location = new System.Drawing.Point(3, 21);
            this.fieldValuesNode.Name = "fieldValuesNode";
            this.fieldValuesNode.OriginalSize = new System.Drawing.Size(425, 293);
            this.fieldValuesNode.SavedDock = DockingStyle.Fill;
            this.fieldValuesNode.SavedIndex = 2;
            this.fieldValuesNode.SavedTabbed = true;
            this.fieldValuesNode.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesNode.Text = "Field values";
            // 
            // fieldValuesDock
            // 
            this.fieldValuesDock.Controls.Add(this.fieldValuesTree);
            this.fieldValuesDock.Controls.Add(this.showHexCB);
            this.fieldValuesDock.Location = new System.Drawing.Point(0, 0);
            this.fieldValuesDock.Name = "fieldValuesDock";
            this.fieldValuesDock.Padding = new System.Windows.Forms.Padding(8);
            this.fieldValuesDock.Size = new System.Drawing.Size(635, 594);
            this.fieldValuesDock.TabIndex = 0;
            // 
            // fieldValuesTree
            // 
            this.fieldValuesTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fieldValuesTree.HexadecimalDisplay = false;
            this.fieldValuesTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.valueColumn,
            this.typeColumn});
            this.fieldValuesTree.Dock = DockStyle.Fill;
            this.fieldValuesTree.AutoExpandRoot = true;
            this.fieldValuesTree.FieldStyle = s.FieldStyle.Default;
            this.fieldValuesTree.InnerBackColor = System.Drawing.SystemColors.Control;
            this.fieldValuesTree.InactiveTextColor = System.Drawing.SystemColors.ControlDark;
            this.fieldValuesTree.AutoColumnWidth = true;
            this.fieldValuesTree.Location = new System.Drawing.Point(8, 8);
            this.fieldValuesTree.Name = "fieldValuesTree";
            this.fieldValuesTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValuesTree.OptionsBehavior.Editable = false;
            this.fieldValuesTree.OptionsMenu.EnableFooterMenu = false;
            this.fieldValuesTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValuesTree.OptionsView.ShowIndicator = false;
            this.fieldValuesTree.SelectImageList = imageCollection1;
            this.fieldValuesTree.Size = new System.Drawing.Size(619, 560);
            this.fieldValuesTree.TabIndex = 5;
            this.fieldValuesTree.Source = null;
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
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("oa.ImageStream")));
            this.imageCollection1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageCollection1.Images.SetKeyName(13, "static.png");
            // 
            // showHexCB
            // 
            this.showHexCB.Dock = DockStyle.Bottom;
            this.showHexCB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHexCB.Location = new System.Drawing.Point(8, 568);
            this.showHexCB.Name = "showHexCB";
            this.showHexCB.Size = new System.Drawing.Size(619, 18);
            this.showHexCB.TabIndex = 4;
            this.showHexCB.Text = "Show hexadecimal values";
            this.showHexCB.CheckedChanged += new EventHandler(showHexCB_CheckedChanged);
            // 
            // referencedByNode
            // 
            this.referencedByNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencedByNode.Appearance.Options.UseBackColor = true;
            this.referencedByNode.Controls.Add(fillDockPanel1_Container);
            this.referencedByNode.Dock = DockingStyle.Fill;
            this.referencedByNode.FloatVertical = true;
            this.referencedByNode.ID = new System.Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.referencedByNode.Location = new System.Drawing.Point(3, 21);
            this.referencedByNode.Name = "referencedByNode";
            this.referencedByNode.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencedByNode.Size = new System.Drawing.Size(635, 594);
            this.referencedByNode.Text = "Referenced by";
            // 
            // referencesNode
            // 
            this.referencesNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.referencesNode.Appearance.Options.UseBackColor = true;
            this.referencesNode.Controls.Add(this.referencesDock);
            this.referencesNode.Dock = DockingStyle.Fill;
            this.referencesNode.ID = new System.Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.referencesNode.Location = new System.Drawing.Point(3, 21);
            this.referencesNode.Name = "referencesNode";
            this.referencesNode.OriginalSize = new System.Drawing.Size(425, 293);
            this.referencesNode.Size = new System.Drawing.Size(635, 594);
            this.referencesNode.Text = "References";
            this.referencesNode.Click += new EventHandler(referencesNode_Click);
            // 
            // referencesDock
            // 
            this.referencesDock.Controls.Add(this.referencesView);
            this.referencesDock.Location = new System.Drawing.Point(0, 0);
            this.referencesDock.Name = "referencesDock";
            this.referencesDock.Padding = new System.Windows.Forms.Padding(8);
            this.referencesDock.Size = new System.Drawing.Size(635, 594);
            this.referencesDock.TabIndex = 0;
            // 
            // referencesView
            // 
            this.referencesView.ShowReferrers = false;
            this.referencesView.Dock = DockStyle.Fill;
            this.referencesView.AllowNavigation = true;
            this.referencesView.Location = new System.Drawing.Point(8, 8);
            this.referencesView.Name = "referencesView";
            this.referencesView.Size = new System.Drawing.Size(619, 578);
            this.referencesView.TabIndex = 8;
            // 
            // callStackNode
            // 
            this.callStackNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.callStackNode.Appearance.Options.UseBackColor = true;
            this.callStackNode.Controls.Add(this.callStackDock);
            this.callStackNode.Dock = DockingStyle.Fill;
            this.callStackNode.FloatVertical = true;
            this.callStackNode.ID = new System.Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.callStackNode.Location = new System.Drawing.Point(3, 21);
            this.callStackNode.Name = "callStackNode";
            this.callStackNode.OriginalSize = new System.Drawing.Size(425, 293);
            this.callStackNode.Size = new System.Drawing.Size(635, 594);
            this.callStackNode.Text = "Allocation call stack";
            // 
            // callStackDock
            // 
            this.callStackDock.Controls.Add(this.callStacksControl);
            this.callStackDock.Location = new System.Drawing.Point(0, 0);
            this.callStackDock.Name = "callStackDock";
            this.callStackDock.Padding = new System.Windows.Forms.Padding(8);
            this.callStackDock.Size = new System.Drawing.Size(635, 594);
            this.callStackDock.TabIndex = 0;
            // 
            // callStacksControl
            // 
            this.callStacksControl.Dock = DockStyle.Fill;
            this.callStacksControl.ShowFileNames = false;
            this.callStacksControl.HorizontalScrollbar = true;
            this.callStacksControl.Location = new System.Drawing.Point(8, 8);
            this.callStacksControl.Name = "callStacksControl";
            this.callStacksControl.CallStack = null;
            this.callStacksControl.Size = new System.Drawing.Size(619, 578);
            this.callStacksControl.TabIndex = 0;
            // 
            // totalLabel
            // 
            this.totalLabel.BackColor = System.Drawing.SystemColors.Info;
            this.totalLabel.BodyPlainText = "";
            this.totalLabel.PlainText = "Total instances: 123 etc.";
            this.totalLabel.Dock = DockStyle.Top;
            this.totalLabel.AutoHide = false;
            this.totalLabel.ContentPadding = new System.Windows.Forms.Padding(1);
            this.totalLabel.Location = new System.Drawing.Point(0, 0);
            this.totalLabel.MaxHeight = int.MaxValue;
            this.totalLabel.Name = "totalLabel";
            this.totalLabel.Size = new System.Drawing.Size(1310, 26);
            this.totalLabel.TabIndex = 5;
            this.totalLabel.Text = "Total instances: 123 etc.";
            this.totalLabel.HtmlMargin = new System.Windows.Forms.Padding(4);
            // 
            // tiNavigator
            // 
            this.tiNavigator.Buttons.Append.Visible = false;
            this.tiNavigator.Buttons.CancelEdit.Visible = false;
            this.tiNavigator.Buttons.Edit.Visible = false;
            this.tiNavigator.Buttons.EndEdit.Visible = false;
            this.tiNavigator.Buttons.NextPage.Visible = false;
            this.tiNavigator.Buttons.PrevPage.Visible = false;
            this.tiNavigator.Buttons.Remove.Visible = false;
            this.tiNavigator.Location = new System.Drawing.Point(69, 8);
            this.tiNavigator.Name = "tiNavigator";
            this.tiNavigator.Size = new System.Drawing.Size(180, 20);
            this.tiNavigator.TabIndex = 5;
            this.tiNavigator.TabStop = true;
            this.tiNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.tiNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // gbRootPath
            // 
            this.gbRootPath.Controls.Add(this.rootPathsPanel);
            this.gbRootPath.Dock = DockStyle.Fill;
            this.gbRootPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbRootPath.Location = new System.Drawing.Point(8, 10);
            this.gbRootPath.Name = "gbRootPath";
            this.gbRootPath.Size = new System.Drawing.Size(647, 576);
            this.gbRootPath.TabIndex = 4;
            this.gbRootPath.TabStop = false;
            this.gbRootPath.Text = "Root path:";
            // 
            // rootPathsPanel
            // 
            this.rootPathsPanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            this.rootPathsPanel.Controls.Add(this.progressBarControl1);
            this.rootPathsPanel.Controls.Add(this.waitingLabel);
            this.rootPathsPanel.Controls.Add(this.waitingLinkLabel);
            this.rootPathsPanel.Controls.Add(this.rootPathsGridControl);
            this.rootPathsPanel.Location = new System.Drawing.Point(4, 20);
            this.rootPathsPanel.Name = "rootPathsPanel";
            this.rootPathsPanel.Size = new System.Drawing.Size(637, 550);
            this.rootPathsPanel.TabIndex = 10;
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Anchor = AnchorStyles.None;
            this.progressBarControl1.Location = new System.Drawing.Point(270, 273);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(100, 18);
            this.progressBarControl1.TabIndex = 8;
            // 
            // waitingLabel
            // 
            this.waitingLabel.Anchor = AnchorStyles.None;
            this.waitingLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.waitingLabel.Location = new System.Drawing.Point(240, 258);
            this.waitingLabel.Name = "waitingLabel";
            this.waitingLabel.Size = new System.Drawing.Size(160, 13);
            this.waitingLabel.TabIndex = 7;
            this.waitingLabel.Text = "Calculating shortest root paths...";
            // 
            // waitingLinkLabel
            // 
            this.waitingLinkLabel.Anchor = AnchorStyles.None;
            this.waitingLinkLabel.AutoSize = true;
            this.waitingLinkLabel.BackColor = System.Drawing.SystemColors.Window;
            this.waitingLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.waitingLinkLabel.Location = new System.Drawing.Point(146, 275);
            this.waitingLinkLabel.Name = "waitingLinkLabel";
            this.waitingLinkLabel.Size = new System.Drawing.Size(345, 18);
            this.waitingLinkLabel.TabIndex = 9;
            this.waitingLinkLabel.TabStop = true;
            this.waitingLinkLabel.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.waitingLinkLabel.UseCompatibleTextRendering = true;
            this.waitingLinkLabel.Visible = false;
            // 
            // rootPathsGridControl
            // 
            this.rootPathsGridControl.IsCommandSource = false;
            this.rootPathsGridControl.Dock = DockStyle.Fill;
            this.rootPathsGridControl.DataProvider = null;
            this.rootPathsGridControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathsGridControl.MainView = this.rootPathsGridView;
            this.rootPathsGridControl.Name = "rootPathsGridControl";
            this.rootPathsGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.navLeftRepButtonEditItem,
            this.navRightRepButtonEditItem,
            this.noNavEditItem});
            this.rootPathsGridControl.Size = new System.Drawing.Size(637, 550);
            this.rootPathsGridControl.TabIndex = 0;
            this.rootPathsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcNavLeft,
            this.gcRootPathNamespace,
            this.gcRootPathTypeName,
            this.gcRootPathFieldOrMethod,
            this.gcNavRight});
            this.rootPathsGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.rootPathsGridView.GridControl = this.rootPathsGridControl;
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
            this.rootPathsGridView.CustomRowCellEdit += new CustomRowCellEditEventHandler(rootPathsGridView_CustomRowCellEdit);
            this.rootPathsGridView.ShowingEditor += new CancelEventHandler(rootPathsGridView_ShowingEditor);
            this.rootPathsGridView.ShownEditor += new EventHandler(rootPathsGridView_ShownEditor);
            // 
            // gcNavLeft
            // 
            this.gcNavLeft.ColumnEdit = this.navLeftRepButtonEditItem;
            this.gcNavLeft.FieldName = "gcNavLeft";
            this.gcNavLeft.MaxWidth = 20;
            this.gcNavLeft.Name = "gcNavLeft";
            this.gcNavLeft.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNavLeft.OptionsColumn.AllowMerge = DefaultBoolean.False;
            this.gcNavLeft.OptionsColumn.AllowMove = false;
            this.gcNavLeft.OptionsColumn.AllowShowHide = false;
            this.gcNavLeft.OptionsColumn.AllowSize = false;
            this.gcNavLeft.OptionsColumn.AllowSort = DefaultBoolean.False;
            this.gcNavLeft.OptionsColumn.FixedWidth = true;
            this.gcNavLeft.OptionsColumn.ShowCaption = false;
            this.gcNavLeft.OptionsColumn.ShowInCustomizationForm = false;
            this.gcNavLeft.OptionsFilter.AllowAutoFilter = false;
            this.gcNavLeft.OptionsFilter.AllowFilter = false;
            this.gcNavLeft.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
            this.gcNavLeft.Visible = true;
            this.gcNavLeft.VisibleIndex = 0;
            this.gcNavLeft.Width = 20;
            // 
            // navLeftRepButtonEditItem
            // 
            this.navLeftRepButtonEditItem.AutoHeight = false;
            this.navLeftRepButtonEditItem.Buttons.AddRange(new EditorButton[] {
            new EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Left)});
            this.navLeftRepButtonEditItem.Name = "leftNavEditItem";
            this.navLeftRepButtonEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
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
            this.gcNavRight.ColumnEdit = this.navRightRepButtonEditItem;
            this.gcNavRight.MaxWidth = 20;
            this.gcNavRight.Name = "gcNavRight";
            this.gcNavRight.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNavRight.OptionsColumn.AllowMerge = DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.AllowMove = false;
            this.gcNavRight.OptionsColumn.AllowShowHide = false;
            this.gcNavRight.OptionsColumn.AllowSize = false;
            this.gcNavRight.OptionsColumn.AllowSort = DefaultBoolean.False;
            this.gcNavRight.OptionsColumn.FixedWidth = true;
            this.gcNavRight.OptionsColumn.ShowCaption = false;
            this.gcNavRight.OptionsColumn.ShowInCustomizationForm = false;
            this.gcNavRight.OptionsFilter.AllowAutoFilter = false;
            this.gcNavRight.OptionsFilter.AllowFilter = false;
            this.gcNavRight.Visible = true;
            this.gcNavRight.VisibleIndex = 4;
            this.gcNavRight.Width = 20;
            // 
            // navRightRepButtonEditItem
            // 
            this.navRightRepButtonEditItem.AutoHeight = false;
            this.navRightRepButtonEditItem.Buttons.AddRange(new EditorButton[] {
            new EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Right)});
            this.navRightRepButtonEditItem.Name = "rightNavEditItem";
            this.navRightRepButtonEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // fillDockManager
            // 
            this.fillDockManager.BaseLayoutName = null;
            this.fillDockManager.Controller = this.barAndDockingController1;
            this.fillDockManager.DockingOptions.ShowAutoHideButton = false;
            this.fillDockManager.DockingOptions.ShowCloseButton = false;
            this.fillDockManager.Form = this.navDockForm;
            this.fillDockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.panelContainer2,
            panelContainer1});
            this.fillDockManager.TopZIndexControls.AddRange(new string[] {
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
            // navDockForm
            // 
            this.navDockForm.Controls.Add(panelContainer1);
            this.navDockForm.Controls.Add(this.panelContainer2);
            this.navDockForm.Dock = DockStyle.Fill;
            this.navDockForm.Location = new System.Drawing.Point(0, 26);
            this.navDockForm.Name = "navDockForm";
            this.navDockForm.Size = new System.Drawing.Size(1310, 639);
            this.navDockForm.TabIndex = 8;
            // 
            // panelContainer2
            // 
            this.panelContainer2.ActiveChild = this.instanceGraphNode;
            this.panelContainer2.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer2.Appearance.Options.UseBackColor = true;
            this.panelContainer2.Controls.Add(this.instanceGraphNode);
            this.panelContainer2.Controls.Add(this.rootPathNode);
            this.panelContainer2.Dock = DockingStyle.Left;
            this.panelContainer2.ID = new System.Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer2.Location = new System.Drawing.Point(0, 0);
            this.panelContainer2.Name = "panelContainer2";
            this.panelContainer2.OriginalSize = new System.Drawing.Size(669, 200);
            this.panelContainer2.Size = new System.Drawing.Size(669, 639);
            this.panelContainer2.Tabbed = true;
            this.panelContainer2.Text = "panelContainer2";
            // 
            // instanceGraphNode
            // 
            this.instanceGraphNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.instanceGraphNode.Appearance.Options.UseBackColor = true;
            this.instanceGraphNode.Controls.Add(this.instanceGraphDock);
            this.instanceGraphNode.Dock = DockingStyle.Fill;
            this.instanceGraphNode.ID = new System.Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.instanceGraphNode.Location = new System.Drawing.Point(3, 21);
            this.instanceGraphNode.Name = "instanceGraphNode";
            this.instanceGraphNode.OriginalSize = new System.Drawing.Size(440, 293);
            this.instanceGraphNode.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphNode.Text = "Instance graph";
            // 
            // instanceGraphDock
            // 
            this.instanceGraphDock.Controls.Add(this.instanceGraphControl1);
            this.instanceGraphDock.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphDock.Name = "instanceGraphDock";
            this.instanceGraphDock.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphDock.TabIndex = 0;
            // 
            // instanceGraphControl1
            // 
            this.instanceGraphControl1.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.instanceGraphControl1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.instanceGraphControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.instanceGraphControl1.Dock = DockStyle.Fill;
            this.instanceGraphControl1.Location = new System.Drawing.Point(0, 0);
            this.instanceGraphControl1.Name = "instanceGraphControl1";
            this.instanceGraphControl1.Size = new System.Drawing.Size(663, 594);
            this.instanceGraphControl1.TabIndex = 0;
            this.instanceGraphControl1.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // rootPathNode
            // 
            this.rootPathNode.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.rootPathNode.Appearance.Options.UseBackColor = true;
            this.rootPathNode.Controls.Add(this.selectRootPathDock);
            this.rootPathNode.Dock = DockingStyle.Fill;
            this.rootPathNode.FloatVertical = true;
            this.rootPathNode.ID = new System.Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.rootPathNode.Location = new System.Drawing.Point(3, 21);
            this.rootPathNode.Name = "rootPathNode";
            this.rootPathNode.OriginalSize = new System.Drawing.Size(440, 293);
            this.rootPathNode.Size = new System.Drawing.Size(663, 594);
            this.rootPathNode.Text = "Root paths";
            // 
            // selectRootPathDock
            // 
            this.selectRootPathDock.Controls.Add(this.tiNavigator);
            this.selectRootPathDock.Controls.Add(this.gbRootPath);
            this.selectRootPathDock.Location = new System.Drawing.Point(0, 0);
            this.selectRootPathDock.Name = "selectRootPathDock";
            this.selectRootPathDock.Padding = new System.Windows.Forms.Padding(8, 10, 8, 8);
            this.selectRootPathDock.Size = new System.Drawing.Size(663, 594);
            this.selectRootPathDock.TabIndex = 0;
            // 
            // panelContainer3
            // 
            this.panelContainer3.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.panelContainer3.Appearance.Options.UseBackColor = true;
            this.panelContainer3.Dock = DockingStyle.Left;
            this.panelContainer3.ID = new System.Guid("f5d65a04-8a44-4a27-9304-94643dab8de7");
            this.panelContainer3.Location = new System.Drawing.Point(519, 0);
            this.panelContainer3.Name = "panelContainer3";
            this.panelContainer3.OriginalSize = new System.Drawing.Size(629, 200);
            this.panelContainer3.Size = new System.Drawing.Size(698, 627);
            this.panelContainer3.Text = "panelContainer3";
            // 
            // TypeInstanceDetailsControl
            // 
            this.Controls.Add(this.navDockForm);
            this.Controls.Add(this.totalLabel);
            this.Name = "TypeInstanceDetailsControl";
            this.Size = new System.Drawing.Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            panelContainer1.ResumeLayout(false);
            this.fieldValuesNode.ResumeLayout(false);
            this.fieldValuesDock.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fieldValuesTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            this.referencedByNode.ResumeLayout(false);
            this.referencesNode.ResumeLayout(false);
            this.referencesDock.ResumeLayout(false);
            this.callStackNode.ResumeLayout(false);
            this.callStackDock.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.callStacksControl)).EndInit();
            this.gbRootPath.ResumeLayout(false);
            this.rootPathsPanel.ResumeLayout(false);
            this.rootPathsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rootPathsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.navLeftRepButtonEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.navRightRepButtonEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noNavEditItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fillDockManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).EndInit();
            this.navDockForm.ResumeLayout(false);
            this.panelContainer2.ResumeLayout(false);
            this.instanceGraphNode.ResumeLayout(false);
            this.instanceGraphDock.ResumeLayout(false);
            this.rootPathNode.ResumeLayout(false);
            this.selectRootPathDock.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private void referencesView_TextChanged(object sender, EventArgs e)
        {
            // Copies the references view's text into the caption of its dock tab.
            this.referencesNode.Text = this.referencesView.Text;
        }

        /// <summary>
        /// Only the root-path and instance-graph commands are marked Handled; every other command
        /// is left for other handlers.
        /// </summary>
        private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.ViewRootPaths)
            {
                CalculateRootGraph();
                e.Handled = true;
            }
            else if (e.Command == CommandIds.ViewInstanceGraph)
            {
                CalculateInstanceGraph();
                e.Handled = true;
            }
        }

        private void OnUpdateUICommand(object sender, UpdateUICommandEventArgs e)
        {
        }

        private void referencesNode_Click(object sender, EventArgs e)
        {
        }

        #region IDetailsView Members

        IRootPathsView<TypeInstanceId> IDetailsView.RootPathsPresenter
        {
            get { return this.selectRootGraphPathPresenter; }
        }

        IInfoBarView IDetailsView.InfoBar
        {
            get { return this.totalLabel; }
        }

        IReferencesView IDetailsView.ReferencesView
        {
            get { return this.referencesView; }
        }

        IReferenceGraphView IDetailsView.ReferenceGraphView
        {
            get { return this.referenceGraphView; }
        }

        ICallStackView IDetailsView.CallStackListBox
        {
            get { return this.callStacksControl; }
        }

        IStaticFieldsView IDetailsView.FieldValuesTree
        {
            get { return this.fieldValuesTree; }
        }

        /// <summary>
        /// Reading this property triggers the one-time graph creation, and it returns null if that
        /// creation failed.
        /// </summary>
        G.IGraphViewHost IDetailsView.InstanceDetails
        {
            get
            {
                EnsureInstanceGraph();
                return instanceGraphHost;
            }
        }

        IDetailsPresenter IDetailsView.DetailsPresenter
        {
            // Returns null until InstanceDetails has been read and graph creation has succeeded.
            get { return detailsPresenter; }
        }

        #endregion

        private void rootPathsGridView_ShowingEditor(object sender, CancelEventArgs e)
        {
        }

        private void rootPathsGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the editor for each cell in the two navigation columns. The arrow button appears
        /// only when the row's Navigation flags contain that direction; otherwise the cell gets
        /// noNavEditItem, which has no buttons added and hides its text. For example, a row whose
        /// Navigation is Left only shows a left arrow and a blank right cell. Cells in other
        /// columns keep their default editor.
        /// </summary>
        private void rootPathsGridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column == gcNavLeft)
            {
                RootGraphPathViewItem<TypeInstanceId> item = rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (item != null && (item.Navigation & RootPathNavigation.Left) != 0)
                {
                    e.RepositoryItem = navLeftRepButtonEditItem;
                    return;
                }
                e.RepositoryItem = noNavEditItem;
                return;
            }

            if (e.Column == gcNavRight)
            {
                RootGraphPathViewItem<TypeInstanceId> item = rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if (item != null && (item.Navigation & RootPathNavigation.Right) != 0)
                {
                    e.RepositoryItem = navRightRepButtonEditItem;
                    return;
                }
                e.RepositoryItem = noNavEditItem;
            }
        }

        /// <summary>
        /// Stores the maximized panel's Guid as a string, or an empty string when no panel is
        /// maximized, then saves the dock layout. RestoreMaximizedPanel reads back the same
        /// preference.
        /// </summary>
        internal void SaveMaximizedPanel()
        {
            UserPreferences preferences = global::s.ApplicationHost.GetInstance().GetPreferences();

            DockPanel mazimizedPanel = this.fillDockManager.MaximizedPanel;

            if (mazimizedPanel != null)
            {
                preferences.TypeInstanceDetails_MaximizedPanel = mazimizedPanel.ID.ToString();
            }
            else
            {
                preferences.TypeInstanceDetails_MaximizedPanel = "";
            }

            fillDockManager.SaveLayout();
        }

        internal void RestoreMaximizedPanel()
        {
            logger.Info("Restoring ITypeInstanceDetailsView layout");
            UserPreferences preferences = global::s.ApplicationHost.GetInstance().GetPreferences();

            string mazimizedPanelIDStr = preferences.TypeInstanceDetails_MaximizedPanel;
            logger.Info("Maximized panel" + mazimizedPanelIDStr);
            // An empty or missing value means no panel was maximized, so nothing is restored.
            if (!string.IsNullOrEmpty(mazimizedPanelIDStr))
            {
                try
                {
                    this.fillDockManager.Maximize(new Guid(mazimizedPanelIDStr));
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown. Any other failure, such as a malformed Guid
                    // string or a panel id the dock manager cannot maximize, is ignored and the
                    // current layout is kept.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Adapts the instance navigator and the root-path grid to IRootPathsView, using the
        /// progress widgets as the status indicator.
        /// </summary>
        private sealed class RootPathPresenter : NavigatorPresenter, IRootPathsView<TypeInstanceId>, ICommandBindingSource, IDisposableView
        {
            private G.IStatusIndicator statusIndicator;
            private IRootPathItemList<TypeInstanceId> rootPathItems;
            private GridHost gridHost;

            internal RootPathPresenter(ControlNavigator navigator, RepositoryItemButtonEdit navLeftItem, RepositoryItemButtonEdit navRightItem, GridHost grid, G.IStatusIndicator status)
                : base(navigator)
            {
                // Double-clicking the grid raises ViewRootPaths. IsCommandSource is set to true
                // here, replacing the false value set by the designer.
                grid.BindCommand(CommandIds.ViewRootPaths, CommandTriggers.DoubleClick);
                grid.IsCommandSource = true;
                gridHost = grid;
                statusIndicator = status;
                // The item list receives both arrow editors so it can work with the same editor
                // objects that the grid's CustomRowCellEdit handler assigns.
                this.rootPathItems = new RootPathItemList<TypeInstanceId>(grid, navLeftItem, navRightItem);
            }

            public G.IStatusIndicator NavigationHost
            {
                get { return statusIndicator; }
            }

            public IRootPathItemList<TypeInstanceId> RootPathItems
            {
                get { return this.rootPathItems; }
            }

            public UICommandBindingCollection CommandBindings
            {
                // Looked up from the grid on every read rather than cached.
                get { return UICommandManager.GetCommandBindings(gridHost); }
            }
        }
    }
}
