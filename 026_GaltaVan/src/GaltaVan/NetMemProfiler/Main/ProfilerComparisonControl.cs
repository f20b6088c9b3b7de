/*
 * Hosts a tabbed set of memory-profiler views: the overview, class details, allocator details,
 * call stacks, native memory and real-time pages, plus an optional Start page and Summary page.
 * The constructor builds the shared menu and toolbar controllers. Initialize ties each view to its
 * tab page and the main view. InitializeApplication binds the control to the application's
 * comparison and session and must run before OnLoad, because OnLoad and UpdateTabs dereference
 * profilerApp and comp. Snapshot, profiling-state and settings events all end in UpdateTabs, which
 * decides which pages are shown. UI commands are routed to this control's ProcessCommand and
 * UpdateCommand subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;

using GaltaVan.UI;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Main
{
    public class ProfilerComparisonControl : MemProfilerUserControl,
        GaltaVan.UI.IUICommandListener, IMemProfilerUI, IMemProfilerEditor
    {
        /// <summary>
        /// Comparison taken from the application; it supplies the primary and comparison snapshots
        /// and session that UpdateTabs and OnLoad read.
        /// </summary>
        private ProfilerComparison comp;
        private SessionInfo sessionInfo;
        private ProfilerViewManager manager;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        internal OverviewView overviewView1;
        private DevExpress.XtraTab.XtraTabPage snapshotTabPage;
        private DevExpress.XtraTab.XtraTabPage nativeTabPage;
        private DevExpress.XtraTab.XtraTabPage allocatorDetailsTabPage;
        private DevExpress.XtraTab.XtraTabPage classDetailsTabPage;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private System.Windows.Forms.Label comparisonLabel;
        private System.Windows.Forms.Label snapshotLabel;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private DevExpress.XtraTab.XtraTabPage callstacksTabPage;
        private DevExpress.XtraTab.XtraTabPage overviewTabPage;
        internal ClassDetailsView classDetailsView1;
        internal StackCallControl stackCallControl1;
        internal RealTimeView realTimeGrid;
        internal AllocatorDetailsView allocatorDetailsView1;
        internal NativeDetailsView nativeDetailsView;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.ComboBoxEdit snapshotSelectionBox;
        private DevExpress.XtraEditors.ComboBoxEdit comparisonSelectionBox;
        private DevExpress.XtraEditors.ComboBoxEdit runtimeSelectionBox;
        private DevExpress.XtraEditors.LabelControl runtimeLabel;
        private DevExpress.XtraEditors.ComboBoxEdit appDomainSelectionBox;
        private DevExpress.XtraEditors.LabelControl appDomainLabel;
        private System.Windows.Forms.BindingSource selectionPresenterBindingSource;
        private SnapshotSelectionPresenter selectionPresenter;
        private DevExpress.XtraEditors.PanelControl selectionPanel;
        internal DevExpress.Utils.ToolTipController mainToolTip;
        private DevExpress.XtraEditors.SimpleButton runtimeFindButton;
        private DevExpress.XtraTab.XtraTabPage profileViewTabPage;
        private ProfileStartUserControl profileStartUserControl1;
        /// <summary>
        /// Presenter that owns the designer-created start control; UpdateTabs reaches that control
        /// only through _profilerView.View.
        /// </summary>
        private ProfileStartUserControl.StartPresenter _profilerView;
        private DevExpress.XtraTab.XtraTabPage realTimeTabPage;
        /// <summary>
        /// Summary presenter; UpdateTabs puts its View on a Summary page, created when the
        /// presenter reports Visible.
        /// </summary>
        private RealTimeSummaryControl.SummaryPresenter _realTimeView;
        private MenuItemController menuItemController;
        private ToolBarController toolBarController;
        private IMainView view;
        private ProcessUICommandEventHandler processCommand;
        private UpdateUICommandEventHandler updateCommand;
        /// <summary>
        /// Initialized here, and the setter rejects null, so the editor properties below can
        /// dereference it without checks.
        /// </summary>
        private ProfileProcessStartInfo profileStart = new ProfileProcessStartInfo();

        /// <summary>
        /// The controllers are created after InitializeComponent because both take mainToolTip,
        /// which InitializeComponent creates.
        /// </summary>
        public ProfilerComparisonControl()
        {
            InitializeComponent();

            menuItemController = new MenuItemController(mainToolTip);
            toolBarController = new ToolBarController(mainToolTip);

            this.overviewView1.InitializeControllers(menuItemController, mainToolTip);
            classDetailsView1.InitializeControllers(menuItemController, toolBarController, mainToolTip);
            this.allocatorDetailsView1.InitializeControllers(toolBarController, mainToolTip);

            _profilerView = new ProfileStartUserControl.StartPresenter(this, profileStartUserControl1);
            // The control now belongs to the presenter, so the field is cleared and nothing else
            // in this class refers to the control.
            profileStartUserControl1 = null;
            _realTimeView = new RealTimeSummaryControl.SummaryPresenter(this, null);
        }

        #region Offline analysis/compare snapshot methods

        /// <summary>
        /// Each view gets a ViewInfo that pairs the shared tab control with the view's own page and
        /// the main view.
        /// </summary>
        internal void Initialize(IMainView mainView)
        {
            view = mainView;

            ViewInfo allocatorDetailsInfo = new ViewInfo(tabControl, allocatorDetailsTabPage, mainView);
            this.allocatorDetailsView1.Initialize(allocatorDetailsInfo);
            ViewInfo classDetailsInfo = new ViewInfo(tabControl, classDetailsTabPage, mainView);
            classDetailsView1.Initialize(classDetailsInfo);
            realTimeGrid.Initialize(new ViewInfo(tabControl, snapshotTabPage, mainView));
            nativeDetailsView.Initialize(new ViewInfo(tabControl, nativeTabPage, mainView));
            this.overviewView1.Initialize(new ViewInfo(tabControl, overviewTabPage, mainView));
            stackCallControl1.Initialize(new ViewInfo(tabControl, callstacksTabPage, mainView));

            // UpdateTabs may already have discarded the Start page, leaving this null; when
            // UpdateTabs recreates the page it initializes it itself.
            if (profileViewTabPage != null)
            {
                ((IPageView)_profilerView).Initialize(new ViewInfo(tabControl, profileViewTabPage, mainView));
            }
        }

        /// <summary>
        /// Must be called before the control loads; until then profilerApp, comp and
        /// selectionPresenter are unset.
        /// </summary>
        internal void InitializeApplication(MemProfilerApplication application)
        {
            profilerApp = application;
            comp = application.Comparison;
            this.sessionInfo = application.SessionInfo;
            this.selectionPresenter = new SnapshotSelectionPresenter(profilerApp, new SnapshotSelectionView(snapshotSelectionBox, comparisonSelectionBox, runtimeFindButton, this.selectionPanel, runtimeSelectionBox, this.appDomainSelectionBox, appDomainLabel, selectionPresenterBindingSource));
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Scaling can run during construction, before InitializeApplication has created the
            // presenter.
            if (selectionPresenter != null)
            {
                selectionPresenter.UpdateScaling(factor, specified);
            }
        }

        private void InternalInvoke_Snapshot(object sender, System.EventArgs e)
        {
            UpdateTabs();
        }

        public ProfilerViewManager Manager
        {
            get { return manager; }
            set { manager = value; }
        }

        /// <summary>
        /// Owner window for dialogs: the manager's window when a manager is attached, otherwise the
        /// top-level control.
        /// </summary>
        private System.Windows.Forms.IWin32Window Owner
        {
            get
            {
                if (this.Manager != null)
                    return this.Manager.Windows;
                return this.TopLevelControl;
            }
        }
        #endregion

        #region Base method overrides

        /// <summary>
        /// Subscribes to settings, snapshot and profiling-state changes, builds the tab list, and
        /// only then shows the tab control and pushes the current selection to the views.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ((ProfilerApplicationCore)profilerApp.Core).DefaultSettings.SettingsChanged += new EventHandler(DefaultSessionSettings_SettingsChanged);

            profilerApp.SnapshotChanged += new EventHandler(Snapshot_Changed);
            profilerApp.ProfilingStateChanged += new EventHandler(InternalInvoke_Snapshot);

            UpdateTabs();

            tabControl.Visible = true;
            profilerApp.UpdateViews(comp.PrimarySnapshot, comp.ComparisonSnapshot, comp.ComparisonRuntime, comp.ComparisonAppDomain);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (selectionPresenter != null)
                    selectionPresenter.Dispose();

                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                if (profilerApp != null)
                    ((ProfilerApplicationCore)profilerApp.Core).DefaultSettings.SettingsChanged -= new EventHandler(DefaultSessionSettings_SettingsChanged);

                if (menuItemController != null)
                    menuItemController.Dispose();
                if (toolBarController != null)
                    toolBarController.Dispose();

                // Only pages still inside the tab control are disposed with it; UpdateTabs can
                // leave the call-stacks and real-time pages out, so they are disposed here when
                // detached.
                if (callstacksTabPage.Parent == null)
                    callstacksTabPage.Dispose();

                if (snapshotTabPage.Parent == null)
                    snapshotTabPage.Dispose();

                // The control disposes the application it was given; clearing the field stops a
                // second disposal on a repeated Dispose call.
                if (profilerApp != null)
                    profilerApp.Dispose();
                profilerApp = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region IMemProfileEditor implementation

        public GaltaVan.Profiler.ProfilingType ProfilingType
        {
            get { return profileStart.ProfilingType; }
        }

        public string ProfilingName
        {
            get { return profileStart.ProfilingName; }
        }


        public ProfileProcessStartInfo ProfileStartInfo
        {
            get { return profileStart; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Cannot set a null ProfileProcessStartInfo.");
                profileStart = value;
            }
        }

        public string ProgramArguments
        {
            get { return profileStart.ProgramArguments; }
            set { profileStart.ProgramArguments = value; }
        }

        public string WorkingDirectory
        {
            get { return profileStart.WorkingDirectory; }
            set { profileStart.WorkingDirectory = value; }
        }

        public string RequestUrl
        {
            get { return profileStart.RequestUrl; }
            set { profileStart.RequestUrl = value; }
        }

        #endregion

        #region UpdateTabs method

        /// <summary>
        /// Builds the ordered list of pages that should be visible, compares it with the tab
        /// control's current pages, and rebuilds the tab control only when they differ or a page
        /// was dropped. For example, with the Start page shown, the Summary hidden, call stacks
        /// enabled and real-time collection off, the list is Start, Overview, Class details,
        /// ProfilerPage, Call stacks/Methods, Native memory.
        /// </summary>
        private void UpdateTabs()
        {
            bool collectRealTime;
            // Settings of the open session win; the application defaults are used only when no
            // session is loaded.
            if (comp.PrimarySession != null)
                collectRealTime = comp.PrimarySession.CollectRealTime;
            else
                collectRealTime = ((ProfilerApplicationCore)profilerApp.Core).DefaultSettings.CollectRealTime;

            List<Control> controlsToRemove = new List<Control>();
            List<XtraTabPage> newTabPages = new List<XtraTabPage>();

            if (_profilerView.ShowProfileView)
            {
                // The Start page is created once and reused while the presenter keeps
                // ShowProfileView true.
                if (this.profileViewTabPage == null)
                {
                    profileViewTabPage = new XtraTabPage();
                    profileViewTabPage.Text = "Start";
                    this.profileViewTabPage.Controls.Add(_profilerView.View);
                    _profilerView.View.Dock = DockStyle.Fill;

                    ((IPageView)_profilerView).Initialize(new ViewInfo(tabControl, profileViewTabPage, view));
                }
            }
            else
            {
                if (profileViewTabPage != null)
                {
                    // The view is detached first so that disposing the page later does not dispose
                    // the presenter's view with it.
                    this.profileViewTabPage.Controls.Remove(_profilerView.View);
                    controlsToRemove.Add(this.profileViewTabPage);
                }
                // Cleared on both branches, so a later showing builds a fresh page.
                profileViewTabPage = null;
            }

            if (_realTimeView.Visible)
            {
                if (this.realTimeTabPage == null)
                {
                    realTimeTabPage = new XtraTabPage();
                    realTimeTabPage.Text = "Summary";
                    realTimeTabPage.Controls.Add(_realTimeView.View);
                    _realTimeView.View.Dock = DockStyle.Fill;

                    _realTimeView.Initialize(new ViewInfo(tabControl, realTimeTabPage, view));
                }
            }
            else
            {
                if (realTimeTabPage != null)
                {
                    // Same as for the Start page: the summary view is kept alive when its page is
                    // dropped.
                    this.realTimeTabPage.Controls.Remove(_realTimeView.View);
                    controlsToRemove.Add(this.realTimeTabPage);
                }
                realTimeTabPage = null;
            }

            // Update the tab pages starting with the start tab page
            if (profileViewTabPage != null)
                newTabPages.Add(profileViewTabPage);
            if (realTimeTabPage != null)
                newTabPages.Add(realTimeTabPage);
            newTabPages.Add(overviewTabPage);
            newTabPages.Add(classDetailsTabPage);
            newTabPages.Add(allocatorDetailsTabPage);
            // With a session, the comparison decides whether call stacks exist; without one, they
            // are shown only when allocation call stacks are enabled and native profiling is off.
            bool callStacksEnabled;
            if (comp.PrimarySession != null)
                callStacksEnabled = comp.HasComparisonCallStacks;
            else
            {
                var options = ((ProfilerApplicationCore)profilerApp.Core).DefaultSettings;
                callStacksEnabled = options.EnableAllocationCallStacks && !options.EnableNativeProfiling;
            }
            if (callStacksEnabled)
                newTabPages.Add(callstacksTabPage);
            newTabPages.Add(nativeTabPage);

            if (collectRealTime)
            {
                newTabPages.Add(snapshotTabPage);
            }

            // Remembered before the rebuild so the user's selection survives a rebuild.
            XtraTabPage oldSelectedPage = tabControl.SelectedTabPage;
            bool tabPagesChanged = true;
            // Pages are compared by position, so a reorder counts as a change even when the same
            // pages are present.
            if (newTabPages.Count == tabControl.TabPages.Count)
            {
                tabPagesChanged = false;

                for (int i = 0; i < newTabPages.Count; i++)
                {
                    if (newTabPages[i] != tabControl.TabPages[i])
                    {
                        tabPagesChanged = true;
                        break;
                    }
                }
            }

            // The control is hidden and its layout suspended while the pages are replaced. Dropped
            // pages are disposed only after they have left the tab control.
            if (tabPagesChanged || controlsToRemove.Count > 0)
            {
                tabControl.Visible = false;
                tabControl.SuspendLayout();
                tabControl.TabPages.Clear();
                tabControl.TabPages.AddRange(newTabPages.ToArray());
                tabControl.ResumeLayout();
                tabControl.Visible = true;

                foreach (Control control in controlsToRemove)
                {
                    control.Dispose();
                }
            }

            // The Overview page is always added, so newTabPages[0] exists.
            if (newTabPages.Contains(oldSelectedPage))
                tabControl.SelectedTabPage = oldSelectedPage;
            else
                tabControl.SelectedTabPage = newTabPages[0];
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.classDetailsTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.classDetailsView1 = new GaltaVan.NetMemProfiler.Main.ClassDetailsView();
            this.snapshotTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.realTimeGrid = new GaltaVan.NetMemProfiler.Main.RealTimeView();
            this.overviewTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.overviewView1 = new NetMemProfiler.Main.OverviewView();
            this.allocatorDetailsTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.allocatorDetailsView1 = new GaltaVan.NetMemProfiler.Main.AllocatorDetailsView();
            this.nativeTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.nativeDetailsView = new NetMemProfiler.Main.NativeDetailsView();
            this.callstacksTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.stackCallControl1 = new GaltaVan.NetMemProfiler.Main.StackCallControl();
            this.profileViewTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.profileStartUserControl1 = new GaltaVan.NetMemProfiler.Main.ProfileStartUserControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.runtimeFindButton = new DevExpress.XtraEditors.SimpleButton();
            this.selectionPanel = new DevExpress.XtraEditors.PanelControl();
            this.runtimeSelectionBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.selectionPresenterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.appDomainLabel = new DevExpress.XtraEditors.LabelControl();
            this.appDomainSelectionBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.runtimeLabel = new DevExpress.XtraEditors.LabelControl();
            this.comparisonSelectionBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comparisonLabel = new System.Windows.Forms.Label();
            this.snapshotLabel = new System.Windows.Forms.Label();
            this.snapshotSelectionBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.mainToolTip = new DevExpress.Utils.ToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.classDetailsTabPage.SuspendLayout();
            this.snapshotTabPage.SuspendLayout();
            this.overviewTabPage.SuspendLayout();
            this.allocatorDetailsTabPage.SuspendLayout();
            this.nativeTabPage.SuspendLayout();
            this.callstacksTabPage.SuspendLayout();
            this.profileViewTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.selectionPanel)).BeginInit();
            this.selectionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionPresenterBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainSelectionBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSelectionBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotSelectionBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 55);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = null;
            this.tabControl.Size = new System.Drawing.Size(1148, 565);
            this.tabControl.TabIndex = 1;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.snapshotTabPage,
            this.overviewTabPage,
            this.classDetailsTabPage,
            this.allocatorDetailsTabPage,
            this.nativeTabPage,
            this.callstacksTabPage,
            this.profileViewTabPage});
            // 
            // classDetailsTab
            // 
            this.classDetailsTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.classDetailsTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.classDetailsTabPage.Controls.Add(this.classDetailsView1);
            this.classDetailsTabPage.Name = "classDetailsTab";
            this.classDetailsTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.classDetailsTabPage.Size = new System.Drawing.Size(1142, 539);
            this.classDetailsTabPage.Text = "Class details";
            // 
            // classDetailsView1
            // 
            this.classDetailsView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classDetailsView1.Location = new System.Drawing.Point(7, 7);
            this.classDetailsView1.Name = "classDetailsView1";
            this.classDetailsView1.StatusCaption = "Class Details";
            this.classDetailsView1.Size = new System.Drawing.Size(1128, 525);
            this.classDetailsView1.TabIndex = 0;
            // 
            // snapshotTab
            // 
            this.snapshotTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.snapshotTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.snapshotTabPage.Controls.Add(this.realTimeGrid);
            this.snapshotTabPage.Name = "snapshotTab";
            this.snapshotTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.snapshotTabPage.Size = new System.Drawing.Size(1142, 539);
            this.snapshotTabPage.Text = "Real-time";
            // 
            // realTimeGrid
            // 
            this.realTimeGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.realTimeGrid.Location = new System.Drawing.Point(7, 7);
            this.realTimeGrid.Name = "realTimeGrid";
            this.realTimeGrid.Size = new System.Drawing.Size(1126, 522);
            this.realTimeGrid.TabIndex = 0;
            // 
            // overviewTab
            // 
            this.overviewTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.overviewTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.overviewTabPage.Controls.Add(this.overviewView1);
            this.overviewTabPage.Name = "overviewTab";
            this.overviewTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.overviewTabPage.Size = new System.Drawing.Size(1142, 539);
            this.overviewTabPage.Text = "Overview";
            // 
            // overviewView1
            // 
            this.overviewView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.overviewView1.Location = new System.Drawing.Point(7, 7);
            this.overviewView1.Name = "overviewView1";
            this.overviewView1.Size = new System.Drawing.Size(1128, 525);
            this.overviewView1.TabIndex = 0;
            // 
            // allocatorDetailsTab
            // 
            this.allocatorDetailsTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.allocatorDetailsTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.allocatorDetailsTabPage.Controls.Add(this.allocatorDetailsView1);
            this.allocatorDetailsTabPage.Name = "allocatorDetailsTab";
            this.allocatorDetailsTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.allocatorDetailsTabPage.Size = new System.Drawing.Size(1142, 539);
            this.allocatorDetailsTabPage.Text = "ProfilerPage";
            // 
            // allocatorDetailsView1
            // 
            this.allocatorDetailsView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allocatorDetailsView1.Location = new System.Drawing.Point(7, 7);
            this.allocatorDetailsView1.Name = "allocatorDetailsView1";
            this.allocatorDetailsView1.Size = new System.Drawing.Size(1126, 522);
            this.allocatorDetailsView1.TabIndex = 0;
            // 
            // nativeTab
            // 
            this.nativeTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.nativeTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.nativeTabPage.Controls.Add(this.nativeDetailsView);
            this.nativeTabPage.Name = "nativeTab";
            this.nativeTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.nativeTabPage.Size = new System.Drawing.Size(1142, 539);
            this.nativeTabPage.Text = "Native memory";
            // 
            // nativeDetailsView
            // 
            this.nativeDetailsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nativeDetailsView.Location = new System.Drawing.Point(7, 7);
            this.nativeDetailsView.Name = "nativeDetailsView";
            this.nativeDetailsView.Size = new System.Drawing.Size(1126, 522);
            this.nativeDetailsView.TabIndex = 8;
            // 
            // callstacksTab
            // 
            this.callstacksTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.callstacksTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.callstacksTabPage.Controls.Add(this.stackCallControl1);
            this.callstacksTabPage.Name = "callstacksTab";
            this.callstacksTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.callstacksTabPage.Size = new System.Drawing.Size(1142, 539);
            this.callstacksTabPage.Text = "Call stacks/Methods";
            // 
            // stackCallControl1
            // 
            this.stackCallControl1.ViewMode = CallStackViewMode.Default;
            this.stackCallControl1.Snapshot = null;
            this.stackCallControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stackCallControl1.Location = new System.Drawing.Point(7, 7);
            this.stackCallControl1.Name = "stackCallControl1";
            this.stackCallControl1.StatusCaption = "Call stacks/Methods";
            this.stackCallControl1.Size = new System.Drawing.Size(1126, 522);
            this.stackCallControl1.TabIndex = 0;
            // 
            // startTab
            // 
            this.profileViewTabPage.Controls.Add(this.profileStartUserControl1);
            this.profileViewTabPage.Name = "startTab";
            this.profileViewTabPage.Size = new System.Drawing.Size(1142, 539);
            this.profileViewTabPage.Text = "Start";
            // 
            // profileViewUserControl1
            // 
            this.profileStartUserControl1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.profileStartUserControl1.Appearance.Options.UseBackColor = true;
            this.profileStartUserControl1.AutoScroll = true;
            this.profileStartUserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.profileStartUserControl1.Location = new System.Drawing.Point(0, 0);
            this.profileStartUserControl1.Name = "profileViewUserControl1";
            this.profileStartUserControl1.Size = new System.Drawing.Size(1140, 536);
            this.profileStartUserControl1.TabIndex = 1;
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.runtimeFindButton);
            this.panelControl1.Controls.Add(this.selectionPanel);
            this.panelControl1.Controls.Add(this.comparisonSelectionBox);
            this.panelControl1.Controls.Add(this.comparisonLabel);
            this.panelControl1.Controls.Add(this.snapshotLabel);
            this.panelControl1.Controls.Add(this.snapshotSelectionBox);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(1148, 55);
            this.panelControl1.TabIndex = 0;
            // 
            // runtimeFindButton
            // 
            this.runtimeFindButton.Image = Icons.SelectRuntime;
            this.runtimeFindButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleRight;
            this.runtimeFindButton.Location = new System.Drawing.Point(659, 3);
            this.runtimeFindButton.Name = "runtimeFindButton";
            this.runtimeFindButton.Size = new System.Drawing.Size(141, 23);
            this.runtimeFindButton.TabIndex = 13;
            this.runtimeFindButton.Text = "Runtimes/AppDomains";
            // 
            // selectionPanel
            // 
            this.selectionPanel.Appearance.BackColor = System.Drawing.SystemColors.ControlLight;
            this.selectionPanel.Appearance.Options.UseBackColor = true;
            this.selectionPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.selectionPanel.Controls.Add(this.runtimeSelectionBox);
            this.selectionPanel.Controls.Add(this.appDomainLabel);
            this.selectionPanel.Controls.Add(this.appDomainSelectionBox);
            this.selectionPanel.Controls.Add(this.runtimeLabel);
            this.selectionPanel.Location = new System.Drawing.Point(4, 25);
            this.selectionPanel.Name = "selectionPanel";
            this.selectionPanel.Size = new System.Drawing.Size(796, 25);
            this.selectionPanel.TabIndex = 11;
            this.selectionPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.selectionPanel_Paint);
            // 
            // runtimeSelectionBox
            // 
            this.runtimeSelectionBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionPresenterBindingSource, "SelectedRuntime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.runtimeSelectionBox.EditValue = "(all)";
            this.runtimeSelectionBox.Location = new System.Drawing.Point(97, 3);
            this.runtimeSelectionBox.Name = "runtimeSelectionBox";
            this.runtimeSelectionBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.runtimeSelectionBox.Properties.NullText = "(all)";
            this.runtimeSelectionBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.runtimeSelectionBox.Size = new System.Drawing.Size(216, 20);
            this.runtimeSelectionBox.TabIndex = 9;
            this.runtimeSelectionBox.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.comboBoxEdit_DrawItem);
            // 
            // selectionPresenterBindingSource
            // 
            this.selectionPresenterBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);
            // 
            // appDomainLabel
            // 
            this.appDomainLabel.Location = new System.Drawing.Point(373, 6);
            this.appDomainLabel.Name = "appDomainLabel";
            this.appDomainLabel.Size = new System.Drawing.Size(58, 13);
            this.appDomainLabel.TabIndex = 6;
            this.appDomainLabel.Text = "AppDomain:";
            // 
            // appDomainSelectionBox
            // 
            this.appDomainSelectionBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionPresenterBindingSource, "SelectedAppDomain", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.appDomainSelectionBox.EditValue = "(all)";
            this.appDomainSelectionBox.Location = new System.Drawing.Point(437, 3);
            this.appDomainSelectionBox.Name = "appDomainSelectionBox";
            this.appDomainSelectionBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.appDomainSelectionBox.Properties.NullText = "(all)";
            this.appDomainSelectionBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.appDomainSelectionBox.Size = new System.Drawing.Size(216, 20);
            this.appDomainSelectionBox.TabIndex = 7;
            this.appDomainSelectionBox.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.comboBoxEdit_DrawItem);
            // 
            // runtimeLabel
            // 
            this.runtimeLabel.Location = new System.Drawing.Point(14, 6);
            this.runtimeLabel.Name = "runtimeLabel";
            this.runtimeLabel.Size = new System.Drawing.Size(66, 13);
            this.runtimeLabel.TabIndex = 8;
            this.runtimeLabel.Text = ".NET runtime:";
            // 
            // comparisonSelectionBox
            // 
            this.comparisonSelectionBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionPresenterBindingSource, "ComparisonSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.comparisonSelectionBox.Location = new System.Drawing.Point(441, 4);
            this.comparisonSelectionBox.Name = "comparisonSelectionBox";
            this.comparisonSelectionBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comparisonSelectionBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comparisonSelectionBox.Size = new System.Drawing.Size(216, 20);
            this.comparisonSelectionBox.TabIndex = 5;
            // 
            // comparisonLabel
            // 
            this.comparisonLabel.AutoSize = true;
            this.comparisonLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comparisonLabel.Location = new System.Drawing.Point(325, 7);
            this.comparisonLabel.Name = "comparisonLabel";
            this.comparisonLabel.Size = new System.Drawing.Size(114, 13);
            this.comparisonLabel.TabIndex = 2;
            this.comparisonLabel.Text = "Comparison snapshot:";
            // 
            // snapshotLabel
            // 
            this.snapshotLabel.AutoSize = true;
            this.snapshotLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotLabel.Location = new System.Drawing.Point(8, 7);
            this.snapshotLabel.Name = "snapshotLabel";
            this.snapshotLabel.Size = new System.Drawing.Size(84, 13);
            this.snapshotLabel.TabIndex = 0;
            this.snapshotLabel.Text = "Show snapshot:";
            // 
            // snapshotSelectionBox
            // 
            this.snapshotSelectionBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.selectionPresenterBindingSource, "SelectedSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.snapshotSelectionBox.Location = new System.Drawing.Point(101, 4);
            this.snapshotSelectionBox.Name = "snapshotSelectionBox";
            this.snapshotSelectionBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.snapshotSelectionBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.snapshotSelectionBox.Size = new System.Drawing.Size(216, 20);
            this.snapshotSelectionBox.TabIndex = 4;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "exe";
            this.openFileDialog1.Filter = ".NET Application|*.exe";
            this.openFileDialog1.Title = "Profile Application";
            // 
            // ProfilerComparisonControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panelControl1);
            this.Name = "ProfilerComparisonControl";
            this.Size = new System.Drawing.Size(1148, 620);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.classDetailsTabPage.ResumeLayout(false);
            this.snapshotTabPage.ResumeLayout(false);
            this.overviewTabPage.ResumeLayout(false);
            this.allocatorDetailsTabPage.ResumeLayout(false);
            this.nativeTabPage.ResumeLayout(false);
            this.callstacksTabPage.ResumeLayout(false);
            this.profileViewTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.selectionPanel)).EndInit();
            this.selectionPanel.ResumeLayout(false);
            this.selectionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionPresenterBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainSelectionBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSelectionBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotSelectionBox.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region QuickSurfaceDetails

        /// <summary>
        /// Shortens a path to its first segment, "...", and its last two segments, and rejoins the
        /// parts with Path.DirectorySeparatorChar. For example, "C:\a\b\c\file.txt" splits into 5
        /// parts and gives "C:\...\c\file.txt". A two-part path such as "C:\file.txt" stays
        /// unchanged. A null argument throws from Split.
        /// </summary>
        public static string MakeShortForm(string fullFile)
        {
            StringBuilder buf = new StringBuilder();

            int i;
            char[] splitchars = new char[] { '\\', '/' };
            string[] splitFile = fullFile.Split(splitchars);

            for (i = 0; i < splitFile.Length; i++)
            {
                // The loop appends the first segment and stops at once when it is non-empty (i =
                // 0). When the path starts with a separator, splitFile[0] is empty and the loop
                // copies every segment.
                if (i > 0)
                    buf.Append(Path.DirectorySeparatorChar);

                buf.Append(splitFile[i]);

                if (splitFile[0].Length > 0)
                    break;
            }
            // j points at the second-to-last segment; "..." is added only when that lies past the
            // segments already copied. Otherwise j moves past them, and the loop below adds
            // nothing for a fully copied path.
            int j = splitFile.Length - 2;
            if (j > i)
            {
                buf.Append(Path.DirectorySeparatorChar);
                buf.Append("...");
            }
            else
                j = i + 1;

            while (j < splitFile.Length)
            {
                buf.Append(Path.DirectorySeparatorChar);
                buf.Append(splitFile[j]);
                ++j;
            }

            return buf.ToString();
        }
        #endregion

        #region Event handler methods

        #region Messages causing events

        /// <summary>
        /// Rebuilds the tabs, then asks for a first snapshot when no change is in progress, a
        /// session exists and no primary snapshot exists yet.
        /// </summary>
        private void Snapshot_Changed(object sender, EventArgs e)
        {
            UpdateTabs();

            if (!comp.IsModifying && comp.PrimarySession != null && comp.PrimarySnapshot == SnapshotHeader.Empty)
                //If not in transaction and no snapshots exist yet, then snapshot is requested.
                profilerApp.ThreadPool.QueueUserWorkItem(new WaitCallback(snapShotThread), null);
        }

        /// <summary>
        /// Runs on the application's thread pool so the snapshot does not block the UI thread.
        /// </summary>
        private void snapShotThread(Object stateInfo)
        {
            profilerApp.DoSnapshot();
        }

        private void DefaultSessionSettings_SettingsChanged(object sender, EventArgs e)
        {
            UpdateTabs();
        }

        /// <summary>
        /// Draws selection items that are not available in the disabled text color; all other items
        /// keep the default appearance.
        /// </summary>
        private void comboBoxEdit_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            SelectionItem item = e.Item as SelectionItem;
            if (item != null && !item.IsAvailable)
            {
                e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
            }
        }

        private void selectionPanel_Paint(object sender, PaintEventArgs e)
        {
            Size clientArea = selectionPanel.ClientSize;
            // The size is reduced by one so the right and bottom edges of the one-pixel border
            // fall inside the client area.
            e.Graphics.DrawRectangle(System.Drawing.SystemPens.Window, new Rectangle(0, 0, clientArea.Width - 1, clientArea.Height - 1));
        }
        #endregion

        #region Outgoing Events

        /// <summary>
        /// Forwarded only when a manager is attached; otherwise the call does nothing.
        /// </summary>
        public void FileName(PresenterStateData state)
        {
            if (manager != null)
                manager.FileName(state);
        }

        #region Event IUICommandListener.ProcessCommand

        public event ProcessUICommandEventHandler ProcessCommand
        {

            // Lock-free add: it combines against a snapshot of the field and retries when another
            // thread changed the field before CompareExchange could swap it in.
            add
            {
                // The following code is thread-safe
                ProcessUICommandEventHandler prevHandler;
                ProcessUICommandEventHandler newHandler;

                do
                {
                    prevHandler = processCommand;
                    newHandler = (ProcessUICommandEventHandler)Delegate.Combine(prevHandler, value);
                } while (Interlocked.CompareExchange(ref processCommand, newHandler, prevHandler) != prevHandler);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                // The following code is thread-safe
                ProcessUICommandEventHandler prevHandler;
                ProcessUICommandEventHandler newHandler;

                do
                {
                    prevHandler = processCommand;
                    newHandler = (ProcessUICommandEventHandler)Delegate.Remove(prevHandler, value);
                } while (Interlocked.CompareExchange(ref processCommand, newHandler, prevHandler) != prevHandler);
            }
        }
        #endregion

        #region Event IUICommandListener.UpdateCommand

        public event UpdateUICommandEventHandler UpdateCommand
        {
            // Same compare-and-swap pattern as ProcessCommand, applied to the update handler list.
            add
            {
                // The following code is thread-safe
                UpdateUICommandEventHandler prevHandler;
                UpdateUICommandEventHandler newHandler;

                do
                {
                    prevHandler = updateCommand;
                    newHandler = (UpdateUICommandEventHandler)Delegate.Combine(prevHandler, value);
                } while (Interlocked.CompareExchange(ref updateCommand, newHandler, prevHandler) != prevHandler);
            }
            remove
            {
                // The following code is thread-safe
                UpdateUICommandEventHandler prevHandler;
                UpdateUICommandEventHandler newHandler;

                do
                {
                    prevHandler = updateCommand;
                    newHandler = (UpdateUICommandEventHandler)Delegate.Remove(prevHandler, value);
                } while (Interlocked.CompareExchange(ref updateCommand, newHandler, prevHandler) != prevHandler);
            }
        }
        #endregion


        /// <summary>
        /// Null when no manager is attached.
        /// </summary>
        public UICommandBindingCollection CommandBindings
        {
            get
            {
                if (manager == null)
                    return null;
                return manager.UICommandBindings;
            }
        }
        #endregion
        #endregion

        #region IUICommandListener Members

        /// <summary>
        /// All subscribers share one args object; the command counts as handled when Handled is
        /// true after the whole invocation list has run. It returns false when nobody subscribed.
        /// </summary>
        bool IUICommandListener.ProcessCommand(UICommand command, CommandState args)
        {
            if (processCommand != null)
            {
                ProcessUICommandEventArgs e = new ProcessUICommandEventArgs(command, args);

                processCommand(this, e);

                if (e.Handled)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract as ProcessCommand, for command-state updates.
        /// </summary>
        bool IUICommandListener.UpdateCommand(UICommand command, CommandUpdater args)
        {
            if (updateCommand != null)
            {
                UpdateUICommandEventArgs e = new UpdateUICommandEventArgs(command, args);

                updateCommand(this, e);

                if (e.Handled)
                    return true;
            }
            return false;
        }

        #endregion

        #region IMemProfilerUI Members


        IProfileStartView IMemProfilerUI.ProfileStart
        {
            get { return _profilerView; }
        }
        /// <summary>
        /// Null when no manager is attached.
        /// </summary>
        ISnapshotView IMemProfilerUI.SnapshotUI
        {
            get
            {
                if (manager == null)
                    return null;
                return manager.SnapshotView;
            }
        }

        IRealTimeView IMemProfilerUI.RealTimeView
        {
            get
            {
                return _realTimeView;
            }
        }

        IToolBarController IMemProfilerUI.ToolBars
        {
            get { return toolBarController; }
        }

        /// <summary>
        /// The manager must be set before anyone subscribes or unsubscribes, or these accessors
        /// throw a NullReferenceException.
        /// </summary>
        event EventHandler IMemProfilerUI.ProfilingStateChanged
        {
            add
            {
                manager.ProfilingStateChanged += value;
            }
            remove
            {
                manager.ProfilingStateChanged -= value;
            }
        }
        #endregion


        /// <summary>
        /// Applies inline GC to the allocator, class and overview views; UnDoInleineGC reverses the
        /// same three views.
        /// </summary>
        public void InleineGC()
        {
            this.allocatorDetailsView1.Presenter.ApplyInlineGC();
            classDetailsView1.Presenter.ApplyInlineGC();
            this.overviewView1.ApplyInlineGC();
        }

        public void UnDoInleineGC()
        {
            this.allocatorDetailsView1.Presenter.UndoInlineGC();
            classDetailsView1.Presenter.UndoInlineGC();
            this.overviewView1.UndoInlineGC();
        }

        /// <summary>
        /// Queues UpdateTabs on the UI thread, so it can be called from any thread. The handle
        /// check is needed because BeginInvoke requires a created handle. Non-fatal exceptions are
        /// swallowed, and fatal ones are rethrown.
        /// </summary>
        internal void InvokeStartChanged()
        {
            if (this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke((MethodInvoker)UpdateTabs);
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Applies start changes that were skipped while no handle existed.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            InvokeStartChanged();
        }
    }
}
