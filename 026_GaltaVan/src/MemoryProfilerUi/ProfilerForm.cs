/*
 * A WinForms control that hosts the memory profiler's tabbed views under a header of snapshot,
 * comparison, runtime and AppDomain selectors. The constructor builds the designer controls, the
 * command set and router, and the start and summary presenters. AttachProfilingSession binds every
 * page control to its tab. BindProfilerContext stores presenter M and its comparison, and must run
 * before OnLoad, which dereferences both. OnLoad subscribes to presenter and settings events, and
 * each of them rebuilds the tab set through UpdateTabs. Commands from the UI command framework are
 * re-raised as ProcessCommandRequested and UpdateCommandRequested events, and the optional host
 * supplies the owner window, command bindings and profile source.
 */
#pragma warning disable 1591

namespace MemoryProfilerUi
{
    using GaltaVan;

    using System;
    using System.Collections;
    using System.Text;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    public class ProfilerForm : ProfilerBaseForm, GaltaVan.UI.IUICommandListener, IProfilerView, ILayoutSource
    {
        private const int LargeOffset = 30;
        private const int SmallOffset = 10;
        private const int MessageBase = 4096;
        private const int MessageId = 4137;
        /// <summary>
        /// Taken from presenter.Y in BindProfilerContext; its session and snapshot state decide
        /// which tabs UpdateTabs shows and whether OnComparisonChanged queues a snapshot load.
        /// </summary>
        private GaltaVan.Profiler.Memory.ProfilerComparison comparison;
        private CallStackData callStackData;
        /// <summary>
        /// Null until assigned; OwnerWindow, UiCommands, ProfileSource and ForwardCommand fall back
        /// to null or do nothing without it, but it must be set before anyone subscribes to
        /// IProfilerView.HostEvent.
        /// </summary>
        private ProfilerHost host;

        public ProfilerForm()
        {
            // Must come first: ToolTips, the page controls and startView used by the following
            // lines are all created here.
            this.InitializeComponent();

            this.commandSet = new CommandSet(this.ToolTips);
            this.commandRouter = new CommandRouter(this.ToolTips);

            this.OverviewControl.qs(this.commandSet, this.ToolTips);
            this.ClassDetailsControl.ForwardToolTip(this.commandSet, this.commandRouter, this.ToolTips);
            this.ProfilerPageControl.ShowToolTip(commandRouter, ToolTips);

            // The controller is built from startView before the field is cleared, so later code
            // reaches that view only through startController.
            this.startController = new StartView.StartController(this, this.startView);
            this.startView = null;

            this.summaryPresenter = new SummaryPresenter(this, null);
        }

        /// <summary>
        /// Stores loadArgs for pages that UpdateTabs creates later, then gives each page control a
        /// PageBinding that ties it to its own tab page on the shared tab control.
        /// </summary>
        internal void AttachProfilingSession(ControlLoadArgs loadArgs)
        {
            this.loadArgs = loadArgs;
            PageBinding c = new PageBinding(tabControl, this.profilerPage, loadArgs);
            this.ProfilerPageControl.lV(c);

            PageBinding g = new PageBinding(this.tabControl, this.classDetailsPage, loadArgs);
            this.ClassDetailsControl.lV(g);

            this.RealTimeControl.lV(new PageBinding(this.tabControl, this.realTimePage, loadArgs));
            this.NativeMemoryControl.lV(new PageBinding(this.tabControl, this.nativeMemoryPage, loadArgs));

            this.OverviewControl.TI(new PageBinding(tabControl, this.overviewPage, loadArgs));
            this.CallStacksControl.lV(new PageBinding(this.tabControl, this.callStacksPage, loadArgs));

            // startPage is null once UpdateTabs has dropped the start tab; when that tab comes
            // back, UpdateTabs binds the new page itself.
            if (this.startPage != null)
            {
                this.startController.XK(new PageBinding(this.tabControl, this.startPage, loadArgs));
            }
        }

        internal void BindProfilerContext(ParentPresenter presenter)
        {
            this.M = presenter;
            this.comparison = presenter.Y;
            this.callStackData = presenter.F;

            // The ViewPresenter is created here, so it is null in a form disposed without being
            // bound.
            this.viewPresenter = new ViewPresenter(M,
                new ProfilerControls(this.snapshotCombo, this.comparisonSnapshotCombo, this.runtimesButton, this.runtimeSelectionPanel, this.runtimeCombo, this.appDomainCombo,
                        appDomainLabel, this.snapshotSelectionSource));
        }

        /// <summary>
        /// Scales the base control first, then lets the view presenter adjust its controls;
        /// viewPresenter is null until BindProfilerContext runs, so earlier scaling touches only
        /// the base.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (viewPresenter != null)
                this.viewPresenter.Ql(factor, specified);
        }

        /// <summary>
        /// Raised through presenter event M.A; any refresh may change which tabs belong on screen.
        /// </summary>
        private void OnPresenterRefresh(object sender, System.EventArgs e)
        {
            UpdateTabs();
        }

        public ProfilerHost Host
        {
            get
            {
                return this.host;
            }
            set
            {
                this.host = value;
            }
        }

        /// <summary>
        /// Dispose detaches the settings handler; the M.e and M.A handlers live on M itself, which
        /// Dispose disposes.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            this.M.j.DefaultSettings.SettingsChanged += new EventHandler(this.OnDefaultSettingsChanged);

            this.M.e += new EventHandler(this.OnComparisonChanged);
            this.M.A += new System.EventHandler(this.OnPresenterRefresh);

            this.UpdateTabs();
            tabControl.Visible = true;

            // Hands the comparison's current primary snapshot, comparison snapshot, runtime and
            // AppDomain to the presenter once the first tab layout is in place.
            this.M.p(this.comparison.PrimarySnapshot, this.comparison.ComparisonSnapshot, this.comparison.ComparisonRuntime, this.comparison.ComparisonAppDomain);
        }

        private System.Windows.Forms.IWin32Window OwnerWindow
        {
            get
            {
                if (this.host != null)
                    return this.host.v;
                else
                    return this.TopLevelControl;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }

        /// <summary>
        /// callStacksPage and realTimePage are disposed explicitly only when UpdateTabs has left
        /// them out of the tab control, since a detached page is not disposed with its former
        /// parent. M is nulled last so a second Dispose call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();

                if (this.viewPresenter != null)
                    this.viewPresenter.Dispose();

                if (this.M != null)
                {
                    this.M.j.DefaultSettings.SettingsChanged -= new
                        EventHandler(this.OnDefaultSettingsChanged);
                }
                if (this.commandSet != null)
                    this.commandSet.Dispose();
                if (this.commandRouter != null)
                    this.commandRouter.Dispose();
                if (this.callStacksPage.Parent == null)
                    this.callStacksPage.Dispose();
                if (realTimePage.Parent == null)
                    this.realTimePage.Dispose();

                if (this.M != null)
                    this.M.Dispose();

                this.M = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// startInfo is never null: the field is initialised and the StartInfo setter rejects null,
        /// so this and the pass-through properties below need no checks.
        /// </summary>
        public GaltaVan.Profiler.ProfilingType ProfilingMode
        {
            get
            {
                return this.startInfo.ProfilingType;
            }
        }

        public string ProfilingName
        {
            get { return this.startInfo.ProfilingName; }
        }

        public GaltaVan.Profiler.ProfileProcessStartInfo StartInfo
        {
            get
            {
                return this.startInfo;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Cannot set a null ProfileProcessStartInfo.");
                this.startInfo = value;
            }
        }

        /// <summary>
        /// Reads and writes go to whatever startInfo object is current, so replacing StartInfo
        /// changes what this property sees.
        /// </summary>
        public string ProgramArguments
        {
            get
            {
                return this.startInfo.ProgramArguments;
            }
            set
            {
                this.startInfo.ProgramArguments = value;
            }
        }

        public string WorkingDirectory
        {
            get
            {
                return this.startInfo.WorkingDirectory;
            }

            set
            {
                this.startInfo.WorkingDirectory = value;
            }
        }

        public string RequestUrl
        {
            get
            {
                return this.startInfo.RequestUrl;
            }
            set
            {
                this.startInfo.RequestUrl = value;
            }
        }

        /// <summary>
        /// Rebuilds the tab list in a fixed order: Start and Summary when their presenters ask for
        /// them, then Overview, Class details, ProfilerPage, Call stacks if enabled, Native memory,
        /// and Real-time if enabled. The tab control is reset only when that list differs from what
        /// is shown. Pages dropped from the list are detached and disposed.
        /// </summary>
        private void UpdateTabs()
        {
            // A loaded session decides for itself; before one exists the default settings stand
            // in, so the Real-time tab follows the user's settings.
            bool collectRealTime;
            if (this.comparison.PrimarySession != null)
            {
                collectRealTime = this.comparison.PrimarySession.CollectRealTime;
            }
            else
            {
                collectRealTime = this.M.j.DefaultSettings.CollectRealTime;
            }
          
            System.Collections.Generic.List<System.Windows.Forms.Control> removedTabs = new System.Collections.Generic.List<Control>();
            System.Collections.Generic.List<DevExpress.XtraTab.XtraTabPage> currentTabs = new System.Collections.Generic.List<DevExpress.XtraTab.XtraTabPage>();


            if (this.startController.j)
            {
                // The designer creates a start page, so this path runs only after an earlier call
                // removed it; the controller's view is docked into a fresh page, which is then
                // bound.
                if (this.startPage == null)
                {
                    startPage = new DevExpress.XtraTab.XtraTabPage();
                    this.startPage.Text = "Start";
                    this.startPage.Controls.Add(this.startController.w);
                    this.startController.w.Dock = System.Windows.Forms.DockStyle.Fill;

                    this.startController.XK(new PageBinding(tabControl, this.startPage, this.loadArgs));
                }
            }
            else
            {
                // Queued for disposal only after it leaves the tab control, and the field is
                // nulled so a later call recreates it.
                if (this.startPage != null)
                    removedTabs.Add(this.startPage);
                this.startPage = null;
            }

            if (this.summaryPresenter.c)
            {
                if (this.summaryPage == null)
                {
                    this.summaryPage = new DevExpress.XtraTab.XtraTabPage();
                    this.summaryPage.Text = "Summary";
                    this.summaryPage.Controls.Add(this.summaryPresenter.q);
                    this.summaryPresenter.q.Dock = System.Windows.Forms.DockStyle.Fill;

                    // Unlike the start page, the summary page is never created in
                    // InitializeComponent and first appears here.
                    this.summaryPresenter.XK(new PageBinding(tabControl, this.summaryPage, this.loadArgs));
                }
            }
            else
            {
                if (this.summaryPage != null)
                    removedTabs.Add(this.summaryPage);
                this.summaryPage = null;
            }

            if (this.startPage != null)
                currentTabs.Add(this.startPage);
            if (this.summaryPage != null)
                currentTabs.Add(this.summaryPage);
            currentTabs.Add(this.overviewPage);
            currentTabs.Add(this.classDetailsPage);
            currentTabs.Add(this.profilerPage);

            bool showCallStacks;
            if (this.comparison.PrimarySession != null)
            {
                
                // With no session, the tab needs allocation call stacks on and native profiling
                // off; for example, call stacks on with native profiling also on hides the tab.
                showCallStacks = this.comparison.HasComparisonCallStacks;
            }
            else
            {
                GaltaVan.Profiler.SessionSettings ss = this.M.j.DefaultSettings;
                showCallStacks = ss.EnableAllocationCallStacks && !ss.EnableNativeProfiling;
            }

            if (showCallStacks)
                currentTabs.Add(this.callStacksPage);
            currentTabs.Add(this.nativeMemoryPage);
            if (collectRealTime)
                currentTabs.Add(this.realTimePage);
            // Captured before Clear, which would otherwise lose the selection.
            DevExpress.XtraTab.XtraTabPage prev = this.tabControl.SelectedTabPage;

            // A count mismatch means different; with equal counts, pages are compared by reference
            // position by position. [Overview, Class details, ProfilerPage, Native memory] against
            // identical tabs leaves different false.
            bool different = true;
            if (currentTabs.Count == this.tabControl.TabPages.Count)
            {
                different = false;
                for (int i = 0; i < currentTabs.Count; i++)
                {
                    if (currentTabs[i] != this.tabControl.TabPages[i])
                    {
                        different = true;
                        break;
                    }
                }
            }

            if (different || removedTabs.Count > 0)
            {
                // Hidden and layout-suspended so the empty state between Clear and AddRange is
                // never laid out or painted.
                tabControl.Visible = false;
                tabControl.SuspendLayout();
                this.tabControl.TabPages.Clear();
                this.tabControl.TabPages.AddRange(currentTabs.ToArray());
                tabControl.ResumeLayout();
                tabControl.Visible = true;

                foreach (Control c in removedTabs)
                {
                    // Clearing the page's children first keeps the controller or presenter view
                    // alive when the page is disposed, so it can be docked into a recreated page.
                    c.Controls.Clear();
                    c.Dispose();
                }
            }
            // prev may be null or a page just removed; currentTabs always holds at least Overview,
            // Class details, ProfilerPage and Native memory, so index 0 exists.
            if (currentTabs.Contains(prev))
                this.tabControl.SelectedTabPage = prev;
            else
                this.tabControl.SelectedTabPage = currentTabs[0];
        }

        /// <summary>
        /// Designer layout. The initial tab order (Real-time first, Start last) differs from the
        /// order UpdateTabs builds, so the first UpdateTabs call rebuilds the tabs. The four
        /// selector combos bind to SnapshotSelection properties with OnPropertyChanged, so a pick
        /// reaches the binding source at once.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.classDetailsPage = new DevExpress.XtraTab.XtraTabPage();
            this.ClassDetailsControl = new ComparisonDetailsView();
            this.realTimePage = new DevExpress.XtraTab.XtraTabPage();
            this.RealTimeControl = new RealTimePage();
            this.overviewPage = new DevExpress.XtraTab.XtraTabPage();
            this.OverviewControl = new OverviewView();
            this.profilerPage = new DevExpress.XtraTab.XtraTabPage();
            this.ProfilerPageControl = new InstanceBrowserView();
            this.nativeMemoryPage = new DevExpress.XtraTab.XtraTabPage();
            this.NativeMemoryControl = new MemoryOverviewControl();
            this.callStacksPage = new DevExpress.XtraTab.XtraTabPage();
            this.CallStacksControl = new CallStacksView();
            this.startPage = new DevExpress.XtraTab.XtraTabPage();
            this.startView = new StartView();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.runtimesButton = new DevExpress.XtraEditors.SimpleButton();
            this.runtimeSelectionPanel = new DevExpress.XtraEditors.PanelControl();
            this.runtimeCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.snapshotSelectionSource = new System.Windows.Forms.BindingSource(this.components);
            this.appDomainLabel = new DevExpress.XtraEditors.LabelControl();
            this.appDomainCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.runtimeLabel = new DevExpress.XtraEditors.LabelControl();
            this.comparisonSnapshotCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comparisonSnapshotLabel = new System.Windows.Forms.Label();
            this.showSnapshotLabel = new System.Windows.Forms.Label();
            this.snapshotCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.ToolTips = new DevExpress.Utils.ToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.classDetailsPage.SuspendLayout();
            this.realTimePage.SuspendLayout();
            this.overviewPage.SuspendLayout();
            this.profilerPage.SuspendLayout();
            this.nativeMemoryPage.SuspendLayout();
            this.callStacksPage.SuspendLayout();
            this.startPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionPanel)).BeginInit();
            this.runtimeSelectionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotSelectionSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSnapshotCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotCombo.Properties)).BeginInit();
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
            this.realTimePage,
            this.overviewPage,
            this.classDetailsPage,
            this.profilerPage,
            this.nativeMemoryPage,
            this.callStacksPage,
            this.startPage});
            // 
            // classDetailsPage
            // 
            this.classDetailsPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.classDetailsPage.Appearance.PageClient.Options.UseBackColor = true;
            this.classDetailsPage.Controls.Add(this.ClassDetailsControl);
            this.classDetailsPage.Name = "classDetailsPage";
            this.classDetailsPage.Padding = new System.Windows.Forms.Padding(7);
            this.classDetailsPage.Size = new System.Drawing.Size(1142, 539);
            this.classDetailsPage.Text = "Class details";
            // 
            // ClassDetailsControl
            // 
            this.ClassDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ClassDetailsControl.Location = new System.Drawing.Point(7, 7);
            this.ClassDetailsControl.Name = "ClassDetailsControl";
            this.ClassDetailsControl.n = "Class Details";
            this.ClassDetailsControl.Size = new System.Drawing.Size(1128, 525);
            this.ClassDetailsControl.TabIndex = 0;
            // 
            // realTimePage
            // 
            this.realTimePage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.realTimePage.Appearance.PageClient.Options.UseBackColor = true;
            this.realTimePage.Controls.Add(this.RealTimeControl);
            this.realTimePage.Name = "realTimePage";
            this.realTimePage.Padding = new System.Windows.Forms.Padding(7);
            this.realTimePage.Size = new System.Drawing.Size(1142, 539);
            this.realTimePage.Text = "Real-time";
            // 
            // RealTimeControl
            // 
            this.RealTimeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RealTimeControl.Location = new System.Drawing.Point(7, 7);
            this.RealTimeControl.Name = "RealTimeControl";
            this.RealTimeControl.Size = new System.Drawing.Size(1126, 522);
            this.RealTimeControl.TabIndex = 0;
            // 
            // overviewPage
            // 
            this.overviewPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.overviewPage.Appearance.PageClient.Options.UseBackColor = true;
            this.overviewPage.Controls.Add(this.OverviewControl);
            this.overviewPage.Name = "overviewPage";
            this.overviewPage.Padding = new System.Windows.Forms.Padding(7);
            this.overviewPage.Size = new System.Drawing.Size(1142, 539);
            this.overviewPage.Text = "Overview";
            // 
            // OverviewControl
            // 
            this.OverviewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OverviewControl.Location = new System.Drawing.Point(7, 7);
            this.OverviewControl.Name = "OverviewControl";
            this.OverviewControl.Size = new System.Drawing.Size(1128, 525);
            this.OverviewControl.TabIndex = 0;
            // 
            // profilerPage
            // 
            this.profilerPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.profilerPage.Appearance.PageClient.Options.UseBackColor = true;
            this.profilerPage.Controls.Add(this.ProfilerPageControl);
            this.profilerPage.Name = "profilerPage";
            this.profilerPage.Padding = new System.Windows.Forms.Padding(7);
            this.profilerPage.Size = new System.Drawing.Size(1142, 539);
            this.profilerPage.Text = "ProfilerPage";
            // 
            // ProfilerPageControl
            // 
            this.ProfilerPageControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProfilerPageControl.Location = new System.Drawing.Point(7, 7);
            this.ProfilerPageControl.Name = "ProfilerPageControl";
            this.ProfilerPageControl.Size = new System.Drawing.Size(1126, 522);
            this.ProfilerPageControl.TabIndex = 0;
            // 
            // nativeMemoryPage
            // 
            this.nativeMemoryPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.nativeMemoryPage.Appearance.PageClient.Options.UseBackColor = true;
            this.nativeMemoryPage.Controls.Add(this.NativeMemoryControl);
            this.nativeMemoryPage.Name = "nativeMemoryPage";
            this.nativeMemoryPage.Padding = new System.Windows.Forms.Padding(7);
            this.nativeMemoryPage.Size = new System.Drawing.Size(1142, 539);
            this.nativeMemoryPage.Text = "Native memory";
            // 
            // NativeMemoryControl
            // 
            this.NativeMemoryControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NativeMemoryControl.Location = new System.Drawing.Point(7, 7);
            this.NativeMemoryControl.Name = "NativeMemoryControl";
            this.NativeMemoryControl.Size = new System.Drawing.Size(1126, 522);
            this.NativeMemoryControl.TabIndex = 8;
            // 
            // callStacksPage
            // 
            this.callStacksPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.callStacksPage.Appearance.PageClient.Options.UseBackColor = true;
            this.callStacksPage.Controls.Add(this.CallStacksControl);
            this.callStacksPage.Name = "callStacksPage";
            this.callStacksPage.Padding = new System.Windows.Forms.Padding(7);
            this.callStacksPage.Size = new System.Drawing.Size(1142, 539);
            this.callStacksPage.Text = "Call stacks/Methods";
            // 
            // CallStacksControl
            // 
            this.CallStacksControl.b = null;
            this.CallStacksControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CallStacksControl.i = default(CallStackMode);
            this.CallStacksControl.Location = new System.Drawing.Point(7, 7);
            this.CallStacksControl.Name = "CallStacksControl";
            this.CallStacksControl.n = "Call stacks/Methods";
            this.CallStacksControl.Size = new System.Drawing.Size(1126, 522);
            this.CallStacksControl.TabIndex = 0;
            // 
            // startPage
            // 
            this.startPage.Controls.Add(this.startView);
            this.startPage.Name = "startPage";
            this.startPage.Size = new System.Drawing.Size(1142, 539);
            this.startPage.Text = "Start";
            // 
            // startView
            // 
            this.startView.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.startView.Appearance.Options.UseBackColor = true;
            this.startView.AutoScroll = true;
            this.startView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.startView.Location = new System.Drawing.Point(0, 0);
            this.startView.Name = "startView";
            this.startView.Size = new System.Drawing.Size(1140, 536);
            this.startView.TabIndex = 1;
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.runtimesButton);
            this.headerPanel.Controls.Add(this.runtimeSelectionPanel);
            this.headerPanel.Controls.Add(this.comparisonSnapshotCombo);
            this.headerPanel.Controls.Add(this.comparisonSnapshotLabel);
            this.headerPanel.Controls.Add(this.showSnapshotLabel);
            this.headerPanel.Controls.Add(this.snapshotCombo);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(1148, 55);
            this.headerPanel.TabIndex = 0;
            // 
            // runtimesButton
            // 
            this.runtimesButton.Image = IconResources.b;
            this.runtimesButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleRight;
            this.runtimesButton.Location = new System.Drawing.Point(659, 3);
            this.runtimesButton.Name = "runtimesButton";
            this.runtimesButton.Size = new System.Drawing.Size(141, 23);
            this.runtimesButton.TabIndex = 13;
            this.runtimesButton.Text = "Runtimes/AppDomains";
            // 
            // runtimeSelectionPanel
            // 
            this.runtimeSelectionPanel.Appearance.BackColor = System.Drawing.SystemColors.ControlLight;
            this.runtimeSelectionPanel.Appearance.Options.UseBackColor = true;
            this.runtimeSelectionPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.runtimeSelectionPanel.Controls.Add(this.runtimeCombo);
            this.runtimeSelectionPanel.Controls.Add(this.appDomainLabel);
            this.runtimeSelectionPanel.Controls.Add(this.appDomainCombo);
            this.runtimeSelectionPanel.Controls.Add(this.runtimeLabel);
            this.runtimeSelectionPanel.Location = new System.Drawing.Point(4, 25);
            this.runtimeSelectionPanel.Name = "runtimeSelectionPanel";
            this.runtimeSelectionPanel.Size = new System.Drawing.Size(796, 25);
            this.runtimeSelectionPanel.TabIndex = 11;
            this.runtimeSelectionPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnSelectionPanelPaint);
            // 
            // runtimeCombo
            // 
            this.runtimeCombo.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.snapshotSelectionSource, "SelectedRuntime", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.runtimeCombo.EditValue = "(all)";
            this.runtimeCombo.Location = new System.Drawing.Point(97, 3);
            this.runtimeCombo.Name = "runtimeCombo";
            this.runtimeCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.runtimeCombo.Properties.NullText = "(all)";
            this.runtimeCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.runtimeCombo.Size = new System.Drawing.Size(216, 20);
            this.runtimeCombo.TabIndex = 9;
            this.runtimeCombo.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.OnSelectionDrawItem);
            // 
            // snapshotSelectionSource
            // 
            this.snapshotSelectionSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);
            // 
            // appDomainLabel
            // 
            this.appDomainLabel.Location = new System.Drawing.Point(373, 6);
            this.appDomainLabel.Name = "appDomainLabel";
            this.appDomainLabel.Size = new System.Drawing.Size(58, 13);
            this.appDomainLabel.TabIndex = 6;
            this.appDomainLabel.Text = "AppDomain:";
            // 
            // appDomainCombo
            // 
            this.appDomainCombo.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.snapshotSelectionSource, "SelectedAppDomain", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.appDomainCombo.EditValue = "(all)";
            this.appDomainCombo.Location = new System.Drawing.Point(437, 3);
            this.appDomainCombo.Name = "appDomainCombo";
            this.appDomainCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.appDomainCombo.Properties.NullText = "(all)";
            this.appDomainCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.appDomainCombo.Size = new System.Drawing.Size(216, 20);
            this.appDomainCombo.TabIndex = 7;
            this.appDomainCombo.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.OnSelectionDrawItem);
            // 
            // runtimeLabel
            // 
            this.runtimeLabel.Location = new System.Drawing.Point(14, 6);
            this.runtimeLabel.Name = "runtimeLabel";
            this.runtimeLabel.Size = new System.Drawing.Size(66, 13);
            this.runtimeLabel.TabIndex = 8;
            this.runtimeLabel.Text = ".NET runtime:";
            // 
            // comparisonSnapshotCombo
            // 
            this.comparisonSnapshotCombo.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.snapshotSelectionSource, "ComparisonSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.comparisonSnapshotCombo.Location = new System.Drawing.Point(441, 4);
            this.comparisonSnapshotCombo.Name = "comparisonSnapshotCombo";
            this.comparisonSnapshotCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comparisonSnapshotCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comparisonSnapshotCombo.Size = new System.Drawing.Size(216, 20);
            this.comparisonSnapshotCombo.TabIndex = 5;
            // 
            // comparisonSnapshotLabel
            // 
            this.comparisonSnapshotLabel.AutoSize = true;
            this.comparisonSnapshotLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comparisonSnapshotLabel.Location = new System.Drawing.Point(325, 7);
            this.comparisonSnapshotLabel.Name = "comparisonSnapshotLabel";
            this.comparisonSnapshotLabel.Size = new System.Drawing.Size(114, 13);
            this.comparisonSnapshotLabel.TabIndex = 2;
            this.comparisonSnapshotLabel.Text = "Comparison snapshot:";
            // 
            // showSnapshotLabel
            // 
            this.showSnapshotLabel.AutoSize = true;
            this.showSnapshotLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showSnapshotLabel.Location = new System.Drawing.Point(8, 7);
            this.showSnapshotLabel.Name = "showSnapshotLabel";
            this.showSnapshotLabel.Size = new System.Drawing.Size(84, 13);
            this.showSnapshotLabel.TabIndex = 0;
            this.showSnapshotLabel.Text = "Show snapshot:";
            // 
            // snapshotCombo
            // 
            this.snapshotCombo.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.snapshotSelectionSource, "SelectedSnapshot", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.snapshotCombo.Location = new System.Drawing.Point(101, 4);
            this.snapshotCombo.Name = "snapshotCombo";
            this.snapshotCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.snapshotCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.snapshotCombo.Size = new System.Drawing.Size(216, 20);
            this.snapshotCombo.TabIndex = 4;
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "exe";
            this.openFileDialog.Filter = ".NET Application|*.exe";
            this.openFileDialog.Title = "Profile Application";
            // 
            // ProfilerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.headerPanel);
            this.Name = "ProfilerForm";
            this.Size = new System.Drawing.Size(1148, 620);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.classDetailsPage.ResumeLayout(false);
            this.realTimePage.ResumeLayout(false);
            this.overviewPage.ResumeLayout(false);
            this.profilerPage.ResumeLayout(false);
            this.nativeMemoryPage.ResumeLayout(false);
            this.callStacksPage.ResumeLayout(false);
            this.startPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeSelectionPanel)).EndInit();
            this.runtimeSelectionPanel.ResumeLayout(false);
            this.runtimeSelectionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotSelectionSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSnapshotCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotCombo.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Keeps the first part and the last two parts, joined with the platform separator, and
        /// puts an ellipsis in place of anything between. For example, "C:\a\b\c\d.txt" splits into
        /// [C:, a, b, c, d.txt]; i stays 0 and k=3, giving "C:\...\c\d.txt". With two parts,
        /// "C:\a.txt", k=0 is not greater than i, and the result is "C:\a.txt".
        /// </summary>
        public static string ShortenPath(string path)
        {
            StringBuilder builder = new StringBuilder();

            char[] separators = { '\\', '/' };
            string[] parts = path.Split(separators);

            int i = 0;
            for (; i < parts.Length; i++)
            {
                if (i > 0)
                    builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append(parts[i]);
                // This tests parts[0], not parts[i]. When the path starts with a separator,
                // parts[0] is empty, the loop copies every part, and the path comes back
                // unshortened.
                if (parts[0].Length > 0)
                    break;
            }

            int k = parts.Length - 2;
            if (k > i)
            {
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append("...");
            }
            else
            {
                k = i + 1;
            }
            for (; k < parts.Length; k++)
            {
                builder.Append(System.IO.Path.DirectorySeparatorChar);
                builder.Append(parts[k]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// After the tabs are rebuilt, a loaded session with no primary snapshot picked, and no
        /// edit in progress, gets a snapshot load queued through M.q instead of a direct call to
        /// M.NN.
        /// </summary>
        private void OnComparisonChanged(object sender, EventArgs e)
        {
            UpdateTabs();
            if (!this.comparison.IsModifying && this.comparison.PrimarySession != null
                && this.comparison.PrimarySnapshot == GaltaVan.Profiler.SnapshotHeader.Empty)
            {
                M.q.e(new System.Threading.WaitCallback(this.LoadSnapshot), null);
            }
        }

        private void LoadSnapshot(Object state)
        {
            this.M.NN();
        }
  
        private void OnDefaultSettingsChanged(object sender, EventArgs e)
        {
            UpdateTabs();
        }

        /// <summary>
        /// Only ProfileItem entries whose K is false are greyed; any other item keeps the default
        /// appearance.
        /// </summary>
        private void OnSelectionDrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            ProfileItem item = e.Item as ProfileItem;
            if (item != null)
            {
                if (!item.K)
                    e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
            }            
        }

        /// <summary>
        /// DrawRectangle covers width+1 by height+1 pixels, so subtracting 1 keeps the right and
        /// bottom edges inside the client area.
        /// </summary>
        private void OnSelectionPanelPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Size clientSize = this.runtimeSelectionPanel.ClientSize;
            e.Graphics.DrawRectangle(System.Drawing.SystemPens.Window, new
                Rectangle(0, 0, clientSize.Width - 1, clientSize.Height - 1));
        }

        /// <summary>
        /// Without a host the command is dropped silently.
        /// </summary>
        public void ForwardCommand(ProfilerCommand command)
        {
            if (host != null)
                host.e(command);
        }

        public event GaltaVan.UI.ProcessUICommandEventHandler ProcessCommandRequested;

        public event GaltaVan.UI.UpdateUICommandEventHandler UpdateCommandRequested;

        public GaltaVan.UI.UICommandBindingCollection UiCommands
        {
            get 
            {
                if (this.host != null)
                    return host.G;
                else
                    return null; 
            }
        }

        StartHost IProfilerView.StartPanel
        {
            get
            {
                return this.startController;
            }
        }

        ProfileSourceBase IProfilerView.ProfileSource
        {
            get
            {
                if (this.host != null)
                    return this.host.A;
                else
                    return null;
            }
        }

        SummaryContent IProfilerView.SummaryPanel
        {
            get
            {
                return this.summaryPresenter;
            }
        }

        CommandSource IProfilerView.CommandHost
        {
            get
            {
                return this.commandRouter;
            }
        }

        event EventHandler IProfilerView.HostEvent
        {
            add
            {
                this.host.v += value;
            }
            remove
            {
                this.host.v -= value;
            }
        }

        /// <summary>
        /// Returns true only when a subscriber sets Handled; with no subscribers, or none handling
        /// it, the result is false.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.ProcessCommand
            (GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
        {
            if (this.ProcessCommandRequested != null)
            {
                GaltaVan.UI.ProcessUICommandEventArgs e = new GaltaVan.UI.
                    ProcessUICommandEventArgs(command, state);
                this.ProcessCommandRequested(this, e);

                if (e.Handled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern as ProcessCommand, for command state updates.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.UpdateCommand
            (GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
        {
            if (this.UpdateCommandRequested != null)
            {
                GaltaVan.UI.UpdateUICommandEventArgs e = new GaltaVan.UI.
                    UpdateUICommandEventArgs(command, updater);
                this.UpdateCommandRequested(this, e);

                if (e.Handled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// ResumeProfiling calls the matching members on the same three views; a view added to one
        /// method needs its counterpart in the other.
        /// </summary>
        public void PauseProfiling()
        {
            this.ProfilerPageControl.typeView.yD();
            this.ClassDetailsControl.typeFilterView.GG();
            this.OverviewControl.qq();
        }

        public void ResumeProfiling()
        {
            this.ProfilerPageControl.typeView.yv();
            this.ClassDetailsControl.typeFilterView.Gj();
            this.OverviewControl.qt();
        }

        /// <summary>
        /// BeginInvoke needs a window handle, so calls made before one exists are skipped, and
        /// OnHandleCreated repeats the request. UpdateTabs then runs on the UI thread whatever
        /// thread called this. Non-fatal errors from BeginInvoke, for example when the handle is
        /// destroyed between the check and the call, are swallowed.
        /// </summary>
        internal void QueueRefresh()
        {
            if (this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke(new System.Windows.Forms.MethodInvoker(this.UpdateTabs));
                }
                catch (Exception ex)
                {
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.QueueRefresh();
        }

        [DllImport("User32")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam,
            ScrollMessageData data);
        [DllImport("User32")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr
            wParam, IntPtr lParam);
        [DllImport("User32")]
        private static extern int GetScrollPos(IntPtr hWnd, int bar);

        private enum ScrollMode : int
        {
            Auto = 0,
            Manual = 1,
            Hidden = 2,
        }

        /// <summary>
        /// Sequential layout keeps Position before Range when the object is marshalled to the
        /// SendMessage overload that takes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class ScrollMessageData
        {
            internal int Position;
            internal int Range;
        }

        /// <summary>
        /// Initialised here so that the properties that read startInfo work before any StartInfo is
        /// assigned.
        /// </summary>
        private GaltaVan.Profiler.ProfileProcessStartInfo startInfo = new
            GaltaVan.Profiler.ProfileProcessStartInfo();

        private ArrayList itemList = new ArrayList();
        private CommandSet commandSet;
        private CommandRouter commandRouter;

        private DevExpress.XtraTab.XtraTabControl tabControl;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.ComboBoxEdit snapshotCombo;
        private DevExpress.XtraEditors.ComboBoxEdit comparisonSnapshotCombo;
        private DevExpress.XtraEditors.ComboBoxEdit runtimeCombo;
        private DevExpress.XtraEditors.LabelControl runtimeLabel;
        private DevExpress.XtraEditors.ComboBoxEdit appDomainCombo;
        private DevExpress.XtraEditors.LabelControl appDomainLabel;
        private BindingSource snapshotSelectionSource;
        private ViewPresenter viewPresenter;
        private DevExpress.XtraEditors.PanelControl runtimeSelectionPanel;
        /// <summary>
        /// The one tooltip controller, shared by the command set, the command router and the child
        /// views.
        /// </summary>
        internal DevExpress.Utils.ToolTipController ToolTips;
        private DevExpress.XtraEditors.SimpleButton runtimesButton;
        /// <summary>
        /// Null while the start tab is absent; UpdateTabs recreates it on demand.
        /// </summary>
        private DevExpress.XtraTab.XtraTabPage startPage;
        private StartView startView;
        private StartView.StartController startController;
        private DevExpress.XtraTab.XtraTabPage summaryPage;
        private SummaryPresenter summaryPresenter;
        internal MemoryOverviewControl NativeMemoryControl;
        private DevExpress.XtraTab.XtraTabPage overviewPage;

        /// <summary>
        /// Null until AttachProfilingSession; UpdateTabs passes it to pages it creates later.
        /// </summary>
        private ControlLoadArgs loadArgs;
        private DevExpress.XtraTab.XtraTabPage realTimePage;
        private DevExpress.XtraTab.XtraTabPage nativeMemoryPage;
        internal ComparisonDetailsView ClassDetailsControl;
        internal CallStacksView CallStacksControl;
        internal RealTimePage RealTimeControl;
        internal OverviewView OverviewControl;
        internal InstanceBrowserView ProfilerPageControl;
        private DevExpress.XtraTab.XtraTabPage profilerPage;
        private DevExpress.XtraTab.XtraTabPage classDetailsPage;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private Label comparisonSnapshotLabel;
        private Label showSnapshotLabel;
        private OpenFileDialog openFileDialog;
        private DevExpress.XtraTab.XtraTabPage callStacksPage;
    }
}

#pragma warning restore 1591
