/*
 * Shows the details of one profiled type instance in docked panels: root paths, field values,
 * references, referenced-by, allocation call stack and a lazily built instance graph. Each panel
 * is exposed through ITypeInstanceDetailsView for a presenter to fill. The constructor builds the
 * controls and wraps the root-path grid in an adapter with a progress indicator. SetPresenter and
 * AddPresenter must then be called, because the update methods and event handlers read Provider
 * and instanceIssuesPresenter, which AddPresenter assigns. Current-instance and snapshot changes
 * go through UpdateContents, while analysis-result changes refresh only the issues. The maximized
 * panel is saved to and restored from user preferences.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Columns;

using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.BaseUI;
using GaltaVan.NetMemProfiler.Forms.Common;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class TypeInstanceDetailsControl : ProfilerViewControl, ITypeInstanceDetailsView, IUICommandBindingsProvider
    {
        /// <summary>
        /// Used only by ApplySavedDockingLayout to log the layout restore.
        /// </summary>
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        /// <summary>
        /// Adapts the root-path grid to IInstanceListView. The base class receives the record
        /// navigator, and list behaviour is delegated to an InstanceListView built over the same
        /// grid and its left/right navigation editors.
        /// </summary>
        private sealed class InstanceListViewAdapter : GridListViewAdapter, IInstanceListView<TypeInstanceId>, IProgressViewProvider, IUICommandBindingsProvider
        {
            private IBackgroundProgressView progressView;
            private IGridListView<TypeInstanceId> listView;
            private InstanceListViewControl view;
            private GridView gridView;

            internal InstanceListViewAdapter(ControlNavigator navigator, RepositoryItemButtonEdit leftNavEditItem,
                RepositoryItemButtonEdit rightNavEditItem, InstanceListViewControl view, IBackgroundProgressView progressView) :
                base(navigator)
            {
                view.AddCommandBinding(ProfilerCommands.Copy, CommandTargets.Focused);
                // The constructor runs after InitializeComponent, so this overrides the
                // MultiSelect = false set there.
                view.MultiSelect = true;
                this.view = view;
                this.gridView = (GridView)view.MainView;
                this.progressView = progressView;

                listView = new InstanceListView<TypeInstanceId>(view, leftNavEditItem, rightNavEditItem);
            }

            public IBackgroundProgressView ProgressView
            {
                get { return this.progressView; }
            }

            public IGridListView<TypeInstanceId> ListView
            {
                get { return listView; }
            }

            /// <summary>
            /// Bindings are looked up from UICommandManager on every read, so the Copy binding
            /// added in the constructor is included.
            /// </summary>
            public UICommandBindingCollection CommandBindings
            {
                get { return UICommandManager.GetCommandBindings(this.view); }
            }
        }

        private InstanceInfoPanel infoPanel;
        private CallStackListBox allocationCallStackList;
        private System.ComponentModel.IContainer components;
        private InstanceNavigator recordNavigator;
        private GroupBox groupBoxRootPath;
        private Panel panelRootPaths;
        private ProfilerGridView rootPathsGridView;
        private GridColumn gcRootPathNamespace;
        private GridColumn gcRootPathTypeName;
        private GridColumn gcRootPathFieldOrMethod;
        private InstanceIssuesPresenter instanceIssuesPresenter;
        private FillDockManager dockManager;
        private ProfilerDockPanel dockPanelReferences;
        private ControlContainer dockPanelReferences_Container;
        private ProfilerDockPanel dockPanelReferencedBy;
        private ProfilerDockPanel panelContainer3;
        private ProfilerDockPanel panelContainer2;
        private ProfilerDockPanel dockPanelRootPaths;
        private ControlContainer dockPanelRootPaths_Container;
        private ProfilerDockPanel dockPanelAllocStack;
        private ControlContainer dockPanelAllocStack_Container;
        private ProfilerDockPanel dockPanelFieldValues;
        private ControlContainer dockPanelFieldValues_Container;
        internal InstanceReferencedByControl referencedBy;
        private InstanceReferencesControl references;
        internal FieldValuesTreeList fieldValuesTree;
        private TreeListColumn treeListColumn1;
        private TreeListColumn treeListColumn2;
        private TreeListColumn treeListColumn3;
        private CheckBox showHexValuesCheck;
        private BarAndDockingController barAndDockingController;
        private XtraUserControl dockHostControl;
        private ProfilerDockPanel dockPanelInstanceGraph;
        private ControlContainer dockPanelInstanceGraph_Container;
        private InstanceListViewControl gridControlRootPaths;
        private LabelControl instanceGraphNotAvailableLabel;
        private ImageCollection fieldImages;
        private GridColumn gcNavLeft;
        private RepositoryItemButtonEdit leftNavEditItem;
        private GridColumn gcNavRight;
        private RepositoryItemButtonEdit rightNavEditItem;
        private InstanceListViewAdapter viewAdapter;
        private ProgressBarControl progressBar;
        private LabelControl progressMessage;
        private LinkLabel calculateNowLink;
        private RepositoryItemButtonEdit noNavEditItem;
        /// <summary>
        /// Set before the graph view is attempted, so a failed attempt is never retried and
        /// instanceGraphView stays null.
        /// </summary>
        private bool instanceGraphInitialized;
        /// <summary>
        /// Stays null until InitInstanceGraphView succeeds; instanceGraphController is likewise
        /// created only on success.
        /// </summary>
        private IInstanceGraphView instanceGraphView;
        private InstanceGraphController instanceGraphController;
        private IPresenter presenter;

        /// <summary>
        /// InitializeComponent must run first, because the progress indicator and adapter take
        /// controls it creates.
        /// </summary>
        public TypeInstanceDetailsControl()
        {
            InitializeComponent();
            BackgroundProgressIndicator progressIndicator = new BackgroundProgressIndicator(progressBar, progressMessage, calculateNowLink);
            this.viewAdapter = new InstanceListViewAdapter(recordNavigator, leftNavEditItem, 
                rightNavEditItem, gridControlRootPaths, progressIndicator);
        }

        /// <summary>
        /// Only stores the presenter and hands it to the reference panels. The event wiring and the
        /// first content update happen in AddPresenter.
        /// </summary>
        internal void SetPresenter(IPresenter presenter, ToolTipController toolTipController)
        {
            this.presenter = presenter;
            this.fieldValuesTree.ToolTipController = toolTipController;

            this.references.SetPresenter(presenter);
            this.referencedBy.SetPresenter(presenter);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Provider and instanceIssuesPresenter must be set before UpdateContents, which reads
        /// both. UpdateContents runs once before the handlers are attached, so the panels show the
        /// current instance straight away. Each call adds another set of handlers, so calling it
        /// twice would run every update twice.
        /// </summary>
        internal void AddPresenter(PresenterProvider p)
        {
            base.InitializeSelectionPresenters(p.Global);
            this.Provider = p;
            this.references.TextChanged += new EventHandler(references_TextChanged);
            this.fieldValuesTree.AddCommandBinding(ProfilerCommands.Copy, CommandTargets.Focused);
            this.fieldValuesTree.AddCommandHandler(ProfilerCommands.SelectAll);

            // Issues for the current instance are written into the info panel at the top of the
            // control.
            InfoPanelIssuesView issuesView = new InfoPanelIssuesView(infoPanel);
            this.instanceIssuesPresenter = new InstanceIssuesPresenter(Session, new IssueDescriptionProvider(Session), issuesView);

            UpdateContents();

            p.AddCurrentInstanceChangedHandler(new CurrentInstanceChangedEventHandler(OnCurrentInstanceChanged));
            Session.AnalysisResultChanged += new EventHandler(Session_AnalysisResultChanged);
        }

        /// <summary>
        /// Each sub-view gets settings bound to its own dock panel, so per-panel state stays
        /// separate.
        /// </summary>
        public override void OnNewSummary(SummaryViewSettings settings)
        {
            base.OnNewSummary(settings);
            viewAdapter.OnNewSummary(new FormSettings(this.dockPanelRootPaths, settings));
            referencedBy.OnNewSummary(new FormSettings(this.dockPanelReferencedBy, settings));
            references.OnNewSummary(new FormSettings(this.dockPanelReferences, settings));
        }

        /// <summary>
        /// Runs at most once and is reached on the first read of
        /// ITypeInstanceDetailsView.InstanceGraph. On success the graph host replaces the children
        /// of the graph container. On failure the host is disposed and the "not available" label
        /// stays.
        /// </summary>
        void InitInstanceGraphView()
        {
            if (instanceGraphInitialized)
                return;

            instanceGraphInitialized = true;
            InstanceGraphHostControl graphControl = new InstanceGraphHostControl();
            if (base.SummarySettings != null)
                new FormSettings(this.dockPanelInstanceGraph, base.SummarySettings);

            if (graphControl.TryCreateView())
            {
                instanceGraphView = graphControl.View;
                // The controller is built over the zoom controller of the new view's graph
                // control, then attached to the host.
                instanceGraphController = new InstanceGraphController(((IInstanceGraphViewHost)instanceGraphView).GetGraphControl().GetZoomController());
                instanceGraphController.Attach(graphControl);
                graphControl.Dock = DockStyle.Fill;
                // Disposing a child removes it from Controls, so the loop goes over the list from
                // THelper.GetList instead of enumerating the collection directly.
                foreach (Control c in THelper.GetList<Control>(dockPanelInstanceGraph_Container.Controls))
                    c.Dispose();
                dockPanelInstanceGraph_Container.Controls.Add(graphControl);
                return;
            }

            graphControl.Dispose();
        }

        /// <summary>
        /// BeginUpdate comes before the try and EndUpdate sits in finally, so the info panel is
        /// released even if a step throws. Pending presenter updates are cancelled first so that
        /// results queued for the previous instance do not overwrite the new one. presenter is null
        /// until SetPresenter runs.
        /// </summary>
        void UpdateContents()
        {
            infoPanel.BeginUpdate();
            if (presenter != null)
                presenter.CancelPendingUpdates();

            try
            {
                UpdateLayoutName();
                UpdateFieldValues();
                UpdateInstanceIssues();
            }
            finally
            {
                infoPanel.EndUpdate();
            }
        }

        /// <summary>
        /// Picks the saved layout family: sessions with instance call stacks use the variant that
        /// includes the allocation stack panel. For example, HasInstanceCallStacks true gives
        /// "InstanceDetailsPanels_Allocs".
        /// </summary>
        void UpdateLayoutName()
        {
            if (SessionInfo.HasInstanceCallStacks)
            {
                dockManager.BaseLayoutName = "InstanceDetailsPanels_Allocs";
                return;
            }

            dockManager.BaseLayoutName = "InstanceDetailsPanels";
        }

        void UpdateFieldValues()
        {
            fieldValuesTree.Instance = Provider.CurrentInstance;
        }

        void OnCurrentInstanceChanged(object sender, CurrentInstanceChangedEventArgs e)
        {
            UpdateContents();
        }

        void Session_AnalysisResultChanged(object sender, EventArgs e)
        {
            UpdateInstanceIssues();
        }

        /// <summary>
        /// Shows the issues that the current analysis result holds for the current instance. With
        /// no instance or no analysis result it passes null, which clears the issues display.
        /// </summary>
        void UpdateInstanceIssues()
        {
            AnalysisResult analysisResult = Session.AnalysisResult;
            TypeInstance instance = Provider.CurrentInstance;
            if (instance != null && analysisResult != null)
            {
                FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(instance.InstanceId);
                instanceIssuesPresenter.ShowIssues(issues);
                return;
            }

            instanceIssuesPresenter.ShowIssues(null);
        }

        /// <summary>
        /// A session-info change can change HasInstanceCallStacks, so only the layout name is
        /// recomputed here.
        /// </summary>
        protected override void OnSessionInfoChanged(EventArgs e)
        {
            base.OnSessionInfoChanged(e);
            UpdateLayoutName();
        }

        /// <summary>
        /// A new snapshot changes what the current instance refers to, so every part of the display
        /// is refreshed.
        /// </summary>
        protected override void OnSnapshotChanged(EventArgs e)
        {
            base.OnSnapshotChanged(e);
            UpdateContents();
        }

        /// <summary>
        /// components owns fieldImages, dockManager and barAndDockingController. The graph
        /// controller is not in that container, so it is disposed separately, and only if the graph
        /// was ever created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (instanceGraphController != null)
                    instanceGraphController.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the docked layout: a tabbed left container holds the instance graph and root
        /// paths, and a second holds field values, references, referenced-by and the allocation
        /// stack. The info panel is docked on top. Layout and initialization are suspended until
        /// all properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ControlContainer fillDockPanel1_Container;
            ProfilerDockPanel panelContainer1;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TypeInstanceDetailsControl));
            this.referencedBy = new InstanceReferencedByControl();
            this.dockPanelFieldValues = new ProfilerDockPanel();
            this.dockPanelFieldValues_Container = new ControlContainer();
            this.fieldValuesTree = new FieldValuesTreeList();
            this.treeListColumn1 = new TreeListColumn();
            this.treeListColumn2 = new TreeListColumn();
            this.treeListColumn3 = new TreeListColumn();
            this.fieldImages = new ImageCollection(this.components);
            this.showHexValuesCheck = new CheckBox();
            this.dockPanelReferencedBy = new ProfilerDockPanel();
            this.dockPanelReferences = new ProfilerDockPanel();
            this.dockPanelReferences_Container = new ControlContainer();
            this.references = new InstanceReferencesControl();
            this.dockPanelAllocStack = new ProfilerDockPanel();
            this.dockPanelAllocStack_Container = new ControlContainer();
            this.allocationCallStackList = new CallStackListBox();
            this.infoPanel = new InstanceInfoPanel();
            this.recordNavigator = new InstanceNavigator();
            this.groupBoxRootPath = new GroupBox();
            this.panelRootPaths = new Panel();
            this.progressBar = new ProgressBarControl();
            this.progressMessage = new LabelControl();
            this.calculateNowLink = new LinkLabel();
            this.gridControlRootPaths = new InstanceListViewControl();
            this.rootPathsGridView = new ProfilerGridView();
            this.gcNavLeft = new GridColumn();
            this.leftNavEditItem = new RepositoryItemButtonEdit();
            this.gcRootPathNamespace = new GridColumn();
            this.gcRootPathTypeName = new GridColumn();
            this.gcRootPathFieldOrMethod = new GridColumn();
            this.gcNavRight = new GridColumn();
            this.rightNavEditItem = new RepositoryItemButtonEdit();
            this.noNavEditItem = new RepositoryItemButtonEdit();
            this.dockManager = new FillDockManager(this.components);
            this.barAndDockingController = new BarAndDockingController(this.components);
            this.dockHostControl = new XtraUserControl();
            this.panelContainer2 = new ProfilerDockPanel();
            this.dockPanelInstanceGraph = new ProfilerDockPanel();
            this.dockPanelInstanceGraph_Container = new ControlContainer();
            this.instanceGraphNotAvailableLabel = new LabelControl();
            this.dockPanelRootPaths = new ProfilerDockPanel();
            this.dockPanelRootPaths_Container = new ControlContainer();
            this.panelContainer3 = new ProfilerDockPanel();
            fillDockPanel1_Container = new ControlContainer();
            panelContainer1 = new ProfilerDockPanel();
            fillDockPanel1_Container.SuspendLayout();
            panelContainer1.SuspendLayout();
            this.dockPanelFieldValues.SuspendLayout();
            this.dockPanelFieldValues_Container.SuspendLayout();
            ((ISupportInitialize)this.fieldValuesTree).BeginInit();
            ((ISupportInitialize)this.fieldImages).BeginInit();
            this.dockPanelReferencedBy.SuspendLayout();
            this.dockPanelReferences.SuspendLayout();
            this.dockPanelReferences_Container.SuspendLayout();
            this.dockPanelAllocStack.SuspendLayout();
            this.dockPanelAllocStack_Container.SuspendLayout();
            ((ISupportInitialize)this.allocationCallStackList).BeginInit();
            this.groupBoxRootPath.SuspendLayout();
            this.panelRootPaths.SuspendLayout();
            ((ISupportInitialize)this.progressBar.Properties).BeginInit();
            ((ISupportInitialize)this.gridControlRootPaths).BeginInit();
            ((ISupportInitialize)this.rootPathsGridView).BeginInit();
            ((ISupportInitialize)this.leftNavEditItem).BeginInit();
            ((ISupportInitialize)this.rightNavEditItem).BeginInit();
            ((ISupportInitialize)this.noNavEditItem).BeginInit();
            ((ISupportInitialize)this.dockManager).BeginInit();
            ((ISupportInitialize)this.barAndDockingController).BeginInit();
            this.dockHostControl.SuspendLayout();
            this.panelContainer2.SuspendLayout();
            this.dockPanelInstanceGraph.SuspendLayout();
            this.dockPanelInstanceGraph_Container.SuspendLayout();
            this.dockPanelRootPaths.SuspendLayout();
            this.dockPanelRootPaths_Container.SuspendLayout();
            this.SuspendLayout();
            // 
            // fillDockPanel1_Container
            // 
            fillDockPanel1_Container.Controls.Add(this.referencedBy);
            fillDockPanel1_Container.Location = new Point(0, 0);
            fillDockPanel1_Container.Name = "fillDockPanel1_Container";
            fillDockPanel1_Container.Padding = new Padding(8);
            fillDockPanel1_Container.Size = new Size(635, 594);
            fillDockPanel1_Container.TabIndex = 0;
            // 
            // referencedBy
            // 
            this.referencedBy.Dock = DockStyle.Fill;
            this.referencedBy.Location = new Point(8, 8);
            this.referencedBy.Name = "referencedBy";
            this.referencedBy.Size = new Size(619, 578);
            this.referencedBy.TabIndex = 8;
            // 
            // panelContainer1
            // 
            panelContainer1.ActiveChild = this.dockPanelFieldValues;
            panelContainer1.Appearance.BackColor = SystemColors.Control;
            panelContainer1.Appearance.Options.UseBackColor = true;
            panelContainer1.Controls.Add(this.dockPanelReferencedBy);
            panelContainer1.Controls.Add(this.dockPanelReferences);
            panelContainer1.Controls.Add(this.dockPanelFieldValues);
            panelContainer1.Controls.Add(this.dockPanelAllocStack);
            panelContainer1.Dock = DockingStyle.Left;
            panelContainer1.FloatVertical = true;
            panelContainer1.ID = new Guid("02f3633f-6085-477c-84d1-90639aabc1c7");
            panelContainer1.Location = new Point(669, 0);
            panelContainer1.Name = "panelContainer1";
            panelContainer1.OriginalSize = new Size(641, 200);
            panelContainer1.Size = new Size(641, 639);
            panelContainer1.Tabbed = true;
            // 
            // dockPanelFieldValues
            // 
            this.dockPanelFieldValues.Appearance.BackColor = SystemColors.Control;
            this.dockPanelFieldValues.Appearance.Options.UseBackColor = true;
            this.dockPanelFieldValues.Controls.Add(this.dockPanelFieldValues_Container);
            this.dockPanelFieldValues.Dock = DockingStyle.Fill;
            this.dockPanelFieldValues.ID = new Guid("9809151a-0f05-4edb-b94b-cd4d15f6d05f");
            this.dockPanelFieldValues.Location = new Point(3, 21);
            this.dockPanelFieldValues.Name = "dockPanelFieldValues";
            this.dockPanelFieldValues.OriginalSize = new Size(425, 293);
            this.dockPanelFieldValues.SavedDock = DockingStyle.Fill;
            this.dockPanelFieldValues.SavedIndex = 2;
            this.dockPanelFieldValues.SavedTabbed = true;
            this.dockPanelFieldValues.Size = new Size(635, 594);
            this.dockPanelFieldValues.Text = "Field values";
            // 
            // dockPanelFieldValues_Container
            // 
            this.dockPanelFieldValues_Container.Controls.Add(this.fieldValuesTree);
            this.dockPanelFieldValues_Container.Controls.Add(this.showHexValuesCheck);
            this.dockPanelFieldValues_Container.Location = new Point(0, 0);
            this.dockPanelFieldValues_Container.Name = "dockPanelFieldValues_Container";
            this.dockPanelFieldValues_Container.Padding = new Padding(8);
            this.dockPanelFieldValues_Container.Size = new Size(635, 594);
            this.dockPanelFieldValues_Container.TabIndex = 0;
            // 
            // fieldValuesTree
            // 
            this.fieldValuesTree.AccessibleRole = AccessibleRole.None;
            this.fieldValuesTree.AllowContextMenu = false;
            this.fieldValuesTree.Columns.AddRange(new TreeListColumn[] {
                this.treeListColumn1,
                this.treeListColumn2,
                this.treeListColumn3});
            this.fieldValuesTree.Dock = DockStyle.Fill;
            this.fieldValuesTree.ShowStaticFields = true;
            this.fieldValuesTree.DisplayMode = FieldValuesDisplayMode.Normal;
            this.fieldValuesTree.GroupBackColor = SystemColors.Control;
            this.fieldValuesTree.GroupForeColor = SystemColors.ControlDark;
            this.fieldValuesTree.ShowGroups = true;
            this.fieldValuesTree.Location = new Point(8, 8);
            this.fieldValuesTree.Name = "fieldValuesTree";
            this.fieldValuesTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.fieldValuesTree.OptionsBehavior.Editable = false;
            this.fieldValuesTree.OptionsMenu.EnableFooterMenu = false;
            this.fieldValuesTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.fieldValuesTree.OptionsView.ShowIndicator = false;
            this.fieldValuesTree.SelectImageList = this.fieldImages;
            this.fieldValuesTree.Size = new Size(619, 560);
            this.fieldValuesTree.TabIndex = 5;
            this.fieldValuesTree.RootValue = null;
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
            // fieldImages
            // 
            this.fieldImages.ImageStream = (ImageCollectionStreamer)resources.GetObject("fieldImages.ImageStream");
            this.fieldImages.TransparentColor = Color.Magenta;
            this.fieldImages.Images.SetKeyName(13, "static.png");
            // 
            // showHexValuesCheck
            // 
            this.showHexValuesCheck.Dock = DockStyle.Bottom;
            this.showHexValuesCheck.FlatStyle = FlatStyle.System;
            this.showHexValuesCheck.Location = new Point(8, 568);
            this.showHexValuesCheck.Name = "showHexValuesCheck";
            this.showHexValuesCheck.Size = new Size(619, 18);
            this.showHexValuesCheck.TabIndex = 4;
            this.showHexValuesCheck.Text = "Show hexadecimal values";
            this.showHexValuesCheck.CheckedChanged += new EventHandler(this.showHexValuesCheck_CheckedChanged);
            // 
            // dockPanelReferencedBy
            // 
            this.dockPanelReferencedBy.Appearance.BackColor = SystemColors.Control;
            this.dockPanelReferencedBy.Appearance.Options.UseBackColor = true;
            this.dockPanelReferencedBy.Controls.Add(fillDockPanel1_Container);
            this.dockPanelReferencedBy.Dock = DockingStyle.Fill;
            this.dockPanelReferencedBy.FloatVertical = true;
            this.dockPanelReferencedBy.ID = new Guid("da857fca-4807-4ce2-a0d0-7749fd076410");
            this.dockPanelReferencedBy.Location = new Point(3, 21);
            this.dockPanelReferencedBy.Name = "dockPanelReferencedBy";
            this.dockPanelReferencedBy.OriginalSize = new Size(425, 293);
            this.dockPanelReferencedBy.Size = new Size(635, 594);
            this.dockPanelReferencedBy.Text = "Referenced by";
            // 
            // dockPanelReferences
            // 
            this.dockPanelReferences.Appearance.BackColor = SystemColors.Control;
            this.dockPanelReferences.Appearance.Options.UseBackColor = true;
            this.dockPanelReferences.Controls.Add(this.dockPanelReferences_Container);
            this.dockPanelReferences.Dock = DockingStyle.Fill;
            this.dockPanelReferences.ID = new Guid("a3786b77-b6a3-4337-aa11-9456b1845e1b");
            this.dockPanelReferences.Location = new Point(3, 21);
            this.dockPanelReferences.Name = "dockPanelReferences";
            this.dockPanelReferences.OriginalSize = new Size(425, 293);
            this.dockPanelReferences.Size = new Size(635, 594);
            this.dockPanelReferences.Text = "References";
            this.dockPanelReferences.Click += new EventHandler(this.dockPanelReferences_Click);
            // 
            // dockPanelReferences_Container
            // 
            this.dockPanelReferences_Container.Controls.Add(this.references);
            this.dockPanelReferences_Container.Location = new Point(0, 0);
            this.dockPanelReferences_Container.Name = "dockPanelReferences_Container";
            this.dockPanelReferences_Container.Padding = new Padding(8);
            this.dockPanelReferences_Container.Size = new Size(635, 594);
            this.dockPanelReferences_Container.TabIndex = 0;
            // 
            // references
            // 
            this.references.ShowHeader = false;
            this.references.Dock = DockStyle.Fill;
            this.references.ShowReferenceCount = true;
            this.references.Location = new Point(8, 8);
            this.references.Name = "references";
            this.references.Size = new Size(619, 578);
            this.references.TabIndex = 8;
            // 
            // dockPanelAllocStack
            // 
            this.dockPanelAllocStack.Appearance.BackColor = SystemColors.Control;
            this.dockPanelAllocStack.Appearance.Options.UseBackColor = true;
            this.dockPanelAllocStack.Controls.Add(this.dockPanelAllocStack_Container);
            this.dockPanelAllocStack.Dock = DockingStyle.Fill;
            this.dockPanelAllocStack.FloatVertical = true;
            this.dockPanelAllocStack.ID = new Guid("6fccf197-af47-4520-b5eb-f40ff41cb732");
            this.dockPanelAllocStack.Location = new Point(3, 21);
            this.dockPanelAllocStack.Name = "dockPanelAllocStack";
            this.dockPanelAllocStack.OriginalSize = new Size(425, 293);
            this.dockPanelAllocStack.Size = new Size(635, 594);
            this.dockPanelAllocStack.Text = "Allocation call stack";
            // 
            // dockPanelAllocStack_Container
            // 
            this.dockPanelAllocStack_Container.Controls.Add(this.allocationCallStackList);
            this.dockPanelAllocStack_Container.Location = new Point(0, 0);
            this.dockPanelAllocStack_Container.Name = "dockPanelAllocStack_Container";
            this.dockPanelAllocStack_Container.Padding = new Padding(8);
            this.dockPanelAllocStack_Container.Size = new Size(635, 594);
            this.dockPanelAllocStack_Container.TabIndex = 0;
            // 
            // allocationCallStackList
            // 
            this.allocationCallStackList.Dock = DockStyle.Fill;
            this.allocationCallStackList.ShowLineNumbers = false;
            this.allocationCallStackList.HorizontalScrollbar = true;
            this.allocationCallStackList.Location = new Point(8, 8);
            this.allocationCallStackList.Name = "allocationCallStackList";
            this.allocationCallStackList.CallStack = null;
            this.allocationCallStackList.Size = new Size(619, 578);
            this.allocationCallStackList.TabIndex = 0;
            // 
            // infoPanel
            // 
            this.infoPanel.BackColor = SystemColors.Info;
            this.infoPanel.LinkText = "";
            this.infoPanel.DefaultText = "Total instances: 123 etc.";
            this.infoPanel.Dock = DockStyle.Top;
            this.infoPanel.ShowIcon = false;
            this.infoPanel.BorderPadding = new Padding(1);
            this.infoPanel.Location = new Point(0, 0);
            this.infoPanel.MaxLines = int.MaxValue;
            this.infoPanel.Name = "infoPanel";
            this.infoPanel.Size = new Size(1310, 26);
            this.infoPanel.TabIndex = 5;
            this.infoPanel.Text = "Total instances: 123 etc.";
            this.infoPanel.TextPadding = new Padding(4);
            // 
            // recordNavigator
            // 
            this.recordNavigator.Buttons.Append.Visible = false;
            this.recordNavigator.Buttons.CancelEdit.Visible = false;
            this.recordNavigator.Buttons.Edit.Visible = false;
            this.recordNavigator.Buttons.EndEdit.Visible = false;
            this.recordNavigator.Buttons.NextPage.Visible = false;
            this.recordNavigator.Buttons.PrevPage.Visible = false;
            this.recordNavigator.Buttons.Remove.Visible = false;
            this.recordNavigator.Location = new Point(69, 8);
            this.recordNavigator.Name = "recordNavigator";
            this.recordNavigator.Size = new Size(180, 20);
            this.recordNavigator.TabIndex = 5;
            this.recordNavigator.TabStop = true;
            this.recordNavigator.TextLocation = NavigatorButtonsTextLocation.End;
            this.recordNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // groupBoxRootPath
            // 
            this.groupBoxRootPath.Controls.Add(this.panelRootPaths);
            this.groupBoxRootPath.Dock = DockStyle.Fill;
            this.groupBoxRootPath.FlatStyle = FlatStyle.System;
            this.groupBoxRootPath.Location = new Point(8, 10);
            this.groupBoxRootPath.Name = "groupBoxRootPath";
            this.groupBoxRootPath.Size = new Size(647, 576);
            this.groupBoxRootPath.TabIndex = 4;
            this.groupBoxRootPath.TabStop = false;
            this.groupBoxRootPath.Text = "Root path:";
            // 
            // panelRootPaths
            // 
            this.panelRootPaths.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelRootPaths.Controls.Add(this.progressBar);
            this.panelRootPaths.Controls.Add(this.progressMessage);
            this.panelRootPaths.Controls.Add(this.calculateNowLink);
            this.panelRootPaths.Controls.Add(this.gridControlRootPaths);
            this.panelRootPaths.Location = new Point(4, 20);
            this.panelRootPaths.Name = "panelRootPaths";
            this.panelRootPaths.Size = new Size(637, 550);
            this.panelRootPaths.TabIndex = 10;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.None;
            this.progressBar.Location = new Point(270, 273);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(100, 18);
            this.progressBar.TabIndex = 8;
            // 
            // progressMessage
            // 
            this.progressMessage.Anchor = AnchorStyles.None;
            this.progressMessage.Appearance.BackColor = SystemColors.Window;
            this.progressMessage.Location = new Point(240, 258);
            this.progressMessage.Name = "progressMessage";
            this.progressMessage.Size = new Size(160, 13);
            this.progressMessage.TabIndex = 7;
            this.progressMessage.Text = "Calculating shortest root paths...";
            // 
            // calculateNowLink
            // 
            this.calculateNowLink.Anchor = AnchorStyles.None;
            this.calculateNowLink.AutoSize = true;
            this.calculateNowLink.BackColor = SystemColors.Window;
            this.calculateNowLink.LinkArea = new LinkArea(54, 14);
            this.calculateNowLink.Location = new Point(146, 275);
            this.calculateNowLink.Name = "calculateNowLink";
            this.calculateNowLink.Size = new Size(345, 18);
            this.calculateNowLink.TabIndex = 9;
            this.calculateNowLink.TabStop = true;
            this.calculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calculateNowLink.UseCompatibleTextRendering = true;
            this.calculateNowLink.Visible = false;
            // 
            // gridControlRootPaths
            // 
            this.gridControlRootPaths.MultiSelect = false;
            this.gridControlRootPaths.Dock = DockStyle.Fill;
            this.gridControlRootPaths.ContextMenuPresenter = null;
            this.gridControlRootPaths.Location = new Point(0, 0);
            this.gridControlRootPaths.MainView = this.rootPathsGridView;
            this.gridControlRootPaths.Name = "gridControlRootPaths";
            this.gridControlRootPaths.RepositoryItems.AddRange(new RepositoryItem[] {
                this.leftNavEditItem,
                this.rightNavEditItem,
                this.noNavEditItem});
            this.gridControlRootPaths.Size = new Size(637, 550);
            this.gridControlRootPaths.TabIndex = 0;
            this.gridControlRootPaths.ViewCollection.AddRange(new BaseView[] {
                this.rootPathsGridView});
            // 
            // rootPathsGridView
            // 
            this.rootPathsGridView.Columns.AddRange(new GridColumn[] {
                this.gcNavLeft,
                this.gcRootPathNamespace,
                this.gcRootPathTypeName,
                this.gcRootPathFieldOrMethod,
                this.gcNavRight});
            this.rootPathsGridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            this.rootPathsGridView.GridControl = this.gridControlRootPaths;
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
            this.rootPathsGridView.ShowingEditor += new CancelEventHandler(this.rootPathsGridView_ShowingEditor);
            this.rootPathsGridView.ShownEditor += new EventHandler(this.rootPathsGridView_ShownEditor);
            // 
            // gcNavLeft
            // 
            this.gcNavLeft.ColumnEdit = this.leftNavEditItem;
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
            this.gcNavLeft.UnboundType = UnboundColumnType.Integer;
            this.gcNavLeft.Visible = true;
            this.gcNavLeft.VisibleIndex = 0;
            this.gcNavLeft.Width = 20;
            // 
            // leftNavEditItem
            // 
            this.leftNavEditItem.AutoHeight = false;
            this.leftNavEditItem.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Left)});
            this.leftNavEditItem.Name = "leftNavEditItem";
            this.leftNavEditItem.TextEditStyle = TextEditStyles.DisableTextEditor;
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
            // rightNavEditItem
            // 
            this.rightNavEditItem.AutoHeight = false;
            this.rightNavEditItem.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Right)});
            this.rightNavEditItem.Name = "rightNavEditItem";
            this.rightNavEditItem.TextEditStyle = TextEditStyles.DisableTextEditor;
            // 
            // noNavEditItem
            // 
            this.noNavEditItem.AutoHeight = false;
            this.noNavEditItem.Name = "noNavEditItem";
            this.noNavEditItem.TextEditStyle = TextEditStyles.DisableTextEditor;
            // 
            // dockManager
            // 
            this.dockManager.BaseLayoutName = null;
            this.dockManager.Controller = this.barAndDockingController;
            this.dockManager.DockingOptions.ShowAutoHideButton = false;
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.Form = this.dockHostControl;
            this.dockManager.RootPanels.AddRange(new DockPanel[] {
                this.panelContainer2,
                panelContainer1});
            this.dockManager.TopZIndexControls.AddRange(new string[] {
                "DevExpress.XtraBars.BarDockControl",
                "DevExpress.XtraBars.StandaloneBarDockControl",
                "System.Windows.Forms.StatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // barAndDockingController
            // 
            this.barAndDockingController.AppearancesDocking.Panel.BackColor = SystemColors.Control;
            this.barAndDockingController.AppearancesDocking.Panel.Options.UseBackColor = true;
            this.barAndDockingController.AppearancesDocking.PanelCaption.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.barAndDockingController.AppearancesDocking.PanelCaption.Options.UseFont = true;
            this.barAndDockingController.AppearancesDocking.PanelCaptionActive.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.barAndDockingController.AppearancesDocking.PanelCaptionActive.Options.UseFont = true;
            this.barAndDockingController.LookAndFeel.Style = LookAndFeelStyle.Style3D;
            this.barAndDockingController.LookAndFeel.UseDefaultLookAndFeel = false;
            this.barAndDockingController.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // dockHostControl
            // 
            this.dockHostControl.Controls.Add(panelContainer1);
            this.dockHostControl.Controls.Add(this.panelContainer2);
            this.dockHostControl.Dock = DockStyle.Fill;
            this.dockHostControl.Location = new Point(0, 26);
            this.dockHostControl.Name = "dockHostControl";
            this.dockHostControl.Size = new Size(1310, 639);
            this.dockHostControl.TabIndex = 8;
            // 
            // panelContainer2
            // 
            this.panelContainer2.ActiveChild = this.dockPanelInstanceGraph;
            this.panelContainer2.Appearance.BackColor = SystemColors.Control;
            this.panelContainer2.Appearance.Options.UseBackColor = true;
            this.panelContainer2.Controls.Add(this.dockPanelInstanceGraph);
            this.panelContainer2.Controls.Add(this.dockPanelRootPaths);
            this.panelContainer2.Dock = DockingStyle.Left;
            this.panelContainer2.ID = new Guid("9c4111df-0697-414b-880a-986bac1092d8");
            this.panelContainer2.Location = new Point(0, 0);
            this.panelContainer2.Name = "panelContainer2";
            this.panelContainer2.OriginalSize = new Size(669, 200);
            this.panelContainer2.Size = new Size(669, 639);
            this.panelContainer2.Tabbed = true;
            this.panelContainer2.Text = "panelContainer2";
            // 
            // dockPanelInstanceGraph
            // 
            this.dockPanelInstanceGraph.Appearance.BackColor = SystemColors.Control;
            this.dockPanelInstanceGraph.Appearance.Options.UseBackColor = true;
            this.dockPanelInstanceGraph.Controls.Add(this.dockPanelInstanceGraph_Container);
            this.dockPanelInstanceGraph.Dock = DockingStyle.Fill;
            this.dockPanelInstanceGraph.ID = new Guid("18d288b2-54cf-442f-a8a2-efa4c229502d");
            this.dockPanelInstanceGraph.Location = new Point(3, 21);
            this.dockPanelInstanceGraph.Name = "dockPanelInstanceGraph";
            this.dockPanelInstanceGraph.OriginalSize = new Size(440, 293);
            this.dockPanelInstanceGraph.Size = new Size(663, 594);
            this.dockPanelInstanceGraph.Text = "Instance graph";
            // 
            // dockPanelInstanceGraph_Container
            // 
            this.dockPanelInstanceGraph_Container.Controls.Add(this.instanceGraphNotAvailableLabel);
            this.dockPanelInstanceGraph_Container.Location = new Point(0, 0);
            this.dockPanelInstanceGraph_Container.Name = "dockPanelInstanceGraph_Container";
            this.dockPanelInstanceGraph_Container.Size = new Size(663, 594);
            this.dockPanelInstanceGraph_Container.TabIndex = 0;
            // 
            // instanceGraphNotAvailableLabel
            // 
            this.instanceGraphNotAvailableLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.instanceGraphNotAvailableLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            this.instanceGraphNotAvailableLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.instanceGraphNotAvailableLabel.Dock = DockStyle.Fill;
            this.instanceGraphNotAvailableLabel.Location = new Point(0, 0);
            this.instanceGraphNotAvailableLabel.Name = "instanceGraphNotAvailableLabel";
            this.instanceGraphNotAvailableLabel.Size = new Size(663, 594);
            this.instanceGraphNotAvailableLabel.TabIndex = 0;
            this.instanceGraphNotAvailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // dockPanelRootPaths
            // 
            this.dockPanelRootPaths.Appearance.BackColor = SystemColors.Control;
            this.dockPanelRootPaths.Appearance.Options.UseBackColor = true;
            this.dockPanelRootPaths.Controls.Add(this.dockPanelRootPaths_Container);
            this.dockPanelRootPaths.Dock = DockingStyle.Fill;
            this.dockPanelRootPaths.FloatVertical = true;
            this.dockPanelRootPaths.ID = new Guid("14331b2c-fccf-48c8-ad5e-1d82d5d638ee");
            this.dockPanelRootPaths.Location = new Point(3, 21);
            this.dockPanelRootPaths.Name = "dockPanelRootPaths";
            this.dockPanelRootPaths.OriginalSize = new Size(440, 293);
            this.dockPanelRootPaths.Size = new Size(663, 594);
            this.dockPanelRootPaths.Text = "Root paths";
            // 
            // dockPanelRootPaths_Container
            // 
            this.dockPanelRootPaths_Container.Controls.Add(this.recordNavigator);
            this.dockPanelRootPaths_Container.Controls.Add(this.groupBoxRootPath);
            this.dockPanelRootPaths_Container.Location = new Point(0, 0);
            this.dockPanelRootPaths_Container.Name = "dockPanelRootPaths_Container";
            this.dockPanelRootPaths_Container.Padding = new Padding(8, 10, 8, 8);
            this.dockPanelRootPaths_Container.Size = new Size(663, 594);
            this.dockPanelRootPaths_Container.TabIndex = 0;
            // 
            // panelContainer3
            // 
            this.panelContainer3.Appearance.BackColor = SystemColors.Control;
            this.panelContainer3.Appearance.Options.UseBackColor = true;
            this.panelContainer3.Dock = DockingStyle.Left;
            this.panelContainer3.ID = new Guid("f5d65a04-8a44-4a27-9304-94643dab8de7");
            this.panelContainer3.Location = new Point(519, 0);
            this.panelContainer3.Name = "panelContainer3";
            this.panelContainer3.OriginalSize = new Size(629, 200);
            this.panelContainer3.Size = new Size(698, 627);
            this.panelContainer3.Text = "panelContainer3";
            // 
            // TypeInstanceDetailsControl
            // 
            this.Controls.Add(this.dockHostControl);
            this.Controls.Add(this.infoPanel);
            this.Name = "TypeInstanceDetailsControl";
            this.Size = new Size(1310, 665);
            fillDockPanel1_Container.ResumeLayout(false);
            panelContainer1.ResumeLayout(false);
            this.dockPanelFieldValues.ResumeLayout(false);
            this.dockPanelFieldValues_Container.ResumeLayout(false);
            ((ISupportInitialize)this.fieldValuesTree).EndInit();
            ((ISupportInitialize)this.fieldImages).EndInit();
            this.dockPanelReferencedBy.ResumeLayout(false);
            this.dockPanelReferences.ResumeLayout(false);
            this.dockPanelReferences_Container.ResumeLayout(false);
            this.dockPanelAllocStack.ResumeLayout(false);
            this.dockPanelAllocStack_Container.ResumeLayout(false);
            ((ISupportInitialize)this.allocationCallStackList).EndInit();
            this.groupBoxRootPath.ResumeLayout(false);
            this.panelRootPaths.ResumeLayout(false);
            this.panelRootPaths.PerformLayout();
            ((ISupportInitialize)this.progressBar.Properties).EndInit();
            ((ISupportInitialize)this.gridControlRootPaths).EndInit();
            ((ISupportInitialize)this.rootPathsGridView).EndInit();
            ((ISupportInitialize)this.leftNavEditItem).EndInit();
            ((ISupportInitialize)this.rightNavEditItem).EndInit();
            ((ISupportInitialize)this.noNavEditItem).EndInit();
            ((ISupportInitialize)this.dockManager).EndInit();
            ((ISupportInitialize)this.barAndDockingController).EndInit();
            this.dockHostControl.ResumeLayout(false);
            this.panelContainer2.ResumeLayout(false);
            this.dockPanelInstanceGraph.ResumeLayout(false);
            this.dockPanelInstanceGraph_Container.ResumeLayout(false);
            this.dockPanelRootPaths.ResumeLayout(false);
            this.dockPanelRootPaths_Container.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Copies the references control's text into its dock tab caption so the tab follows what
        /// that control shows.
        /// </summary>
        private void references_TextChanged(object sender, EventArgs e)
        {
            dockPanelReferences.Text = references.Text;
        }

        private void showHexValuesCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Writes only to the shared display settings. The field tree is not refreshed here, so
            // any redraw depends on code reacting to that setting.
            Provider.DisplaySettings.ShowHexFields = showHexValuesCheck.Checked;
        }

        private void dockPanelReferences_Click(object sender, EventArgs e)
        {
        }

        IInstanceListView<TypeInstanceId> ITypeInstanceDetailsView.InstanceListView
        {
            get { return viewAdapter; }
        }

        IInfoPanelView ITypeInstanceDetailsView.InfoPanel
        {
            get { return infoPanel; }
        }

        IInstanceReferencesView ITypeInstanceDetailsView.References
        {
            get { return references; }
        }

        IInstanceReferencedByView ITypeInstanceDetailsView.ReferencedBy
        {
            get { return referencedBy; }
        }

        ICallStackView ITypeInstanceDetailsView.AllocationCallStack
        {
            get { return allocationCallStackList; }
        }

        IFieldValuesView ITypeInstanceDetailsView.FieldValues
        {
            get { return fieldValuesTree; }
        }

        /// <summary>
        /// The first read creates the graph view. It returns null when creation failed.
        /// </summary>
        IInstanceGraphView ITypeInstanceDetailsView.InstanceGraph
        {
            get
            {
                InitInstanceGraphView();
                return instanceGraphView;
            }
        }

        /// <summary>
        /// Null until InstanceGraph has been read once and view creation succeeded.
        /// </summary>
        IInstanceGraphController ITypeInstanceDetailsView.InstanceGraphController
        {
            get { return instanceGraphController; }
        }

        private void rootPathsGridView_ShowingEditor(object sender, CancelEventArgs e)
        {
        }

        private void rootPathsGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses each navigation cell's editor per row from the item's Navigation flags. For
        /// example, an item whose flags include Left but not Right gets the left arrow in gcNavLeft
        /// and the button-less noNavEditItem in gcNavRight. Rows that are not RootGraphPathViewItem
        /// get no arrows.
        /// </summary>
        private void rootPathsGridView_CustomRowCellEdit(object sender,
            DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            if (e.Column == gcNavLeft)
            {
                RootGraphPathViewItem<TypeInstanceId> item =
                    rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;

                if (item != null && ((item.Navigation & RootPathViewNavigation.Left) != 0))
                    e.RepositoryItem = this.leftNavEditItem;
                else
                    e.RepositoryItem = this.noNavEditItem;
            }
            else if (e.Column == gcNavRight)
            {
                RootGraphPathViewItem<TypeInstanceId> item =
                    rootPathsGridView.GetRow(e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;

                if (item != null && ((item.Navigation & RootPathViewNavigation.Right) != 0))
                    e.RepositoryItem = this.rightNavEditItem;
                else
                    e.RepositoryItem = this.noNavEditItem;
            }
        }

        /// <summary>
        /// Stores the maximized panel's Guid as a string, or an empty string when nothing is
        /// maximized, so a later restore does not maximize a panel from an earlier session. The
        /// dock layout itself is then saved by the dock manager.
        /// </summary>
        internal void SaveLayout()
        {
            UserPreferences userPrefs = ProfilerSettings.GetInstance().GetUserPreferences();
            DockPanel maximizedDockPanel = this.dockManager.MaximizedPanel;
            if (maximizedDockPanel != null)
            {
                userPrefs.TypeInstanceDetails_MaximizedPanel = maximizedDockPanel.ID.ToString();
            }
            else
            {
                userPrefs.TypeInstanceDetails_MaximizedPanel = string.Empty;
            }

            dockManager.SaveLayout();
        }

        /// <summary>
        /// Restores only the maximized panel from preferences. An empty value skips the step. A
        /// malformed Guid or an unknown panel throws inside the try; non-fatal exceptions are
        /// swallowed and the layout stays as it is, while fatal ones are rethrown.
        /// </summary>
        internal void ApplySavedDockingLayout()
        {
            logger.Info("Restoring ITypeInstanceDetailsView layout");
            UserPreferences userPrefs = ProfilerSettings.GetInstance().GetUserPreferences();
            string maximizedPanel = userPrefs.TypeInstanceDetails_MaximizedPanel;
            logger.Info("Maximized panel" + maximizedPanel);
            if (!string.IsNullOrEmpty(maximizedPanel))
                try
                {
                    this.dockManager.Maximize(new Guid(maximizedPanel));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
        }
    }
}
