/*
 * Hosts a tabbed memory-profiler view. A top panel holds snapshot, comparison, runtime and
 * AppDomain combo boxes bound to a SnapshotSelection binding source, and a tab control below it
 * holds the overview, class-detail, numbers, call-stack, native-memory, real-time, start and
 * summary views. The constructor shares one snapshot presenter, command handler and tooltip
 * controller among the child controls. AttachTabs binds each page to the tab control, and Attach
 * connects a MainPresenter and subscribes to its events. UpdateTabs reads the comparison and q
 * fields that Attach sets, and recomputes the visible pages whenever the presenter, the default
 * settings or the window handle change. UI commands are forwarded to Status and UpdateUICommand
 * subscribers.
 */
namespace App.Memory.Presenters {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraTab;
    using DevExpress.XtraTab.ViewInfo;
    using GaltaVan.Diagnostics;
    using GaltaVan.Drawing;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.UI;
    using GaltaVan.Profiler.Memory;
    using System.IO;
    using GaltaVan.Profiler;

    /// <summary>
    /// Control for handling a profiled application, with multiple views.
    /// </summary>
    public class ProfilerForm : ProfilerViewBase, IUICommandListener, IProfilingView, X.IProfilingViewBase {
        /// <summary>
        /// Taken from presenter.Q in Attach; UpdateTabs reads its session and call-stack flag, and
        /// OnPresenterUpdated reads its snapshot state.
        /// </summary>
        private GaltaVan.Profiler.Memory.ProfilerComparison comparison;

        private t.Qw presenterData;
        /// <summary>
        /// Null until Host is assigned; CommandBindings, Actions and ApplyContext fall back to null
        /// or no-op while it is unset.
        /// </summary>
        private ICommandHost host;

        private XtraTabControl tabControl;
        internal OverviewControl overviewControl;
        private XtraTabPage rtPage;
        private XtraTabPage nativeMemories;
        private XtraTabPage numbers;
        private XtraTabPage classes;
        private PanelControl snapshotPanel;
        private System.Windows.Forms.Label comparisonSnapshotLabel;
        private System.Windows.Forms.Label snapshotLabel;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private XtraTabPage callStacksPage;
        private XtraTabPage overviewPage;
        internal ClassDetailsControl classDetailsControl;
        internal CallStacksControl callStacksControl;
        internal RealTimeInstancesView realTimeControl;
        internal ProfilerControl profilerControl;
        internal NativeMemoryControl nativeMemoryControl;
        private System.ComponentModel.IContainer components;
        private ComboBoxEdit snapshotTextEdit;
        private ComboBoxEdit comparisonSnapshotTextEdit;
        private ComboBoxEdit runtimeTextEdit;
        private LabelControl runtimeLabel;
        private ComboBoxEdit appDomainTextEdit;
        private LabelControl appDomainLabel;
        private System.Windows.Forms.BindingSource bindingSource1;
        /// <summary>
        /// Created in Attach from the snapshot and runtime combo boxes, so it stays null until
        /// then; ScaleControl and Dispose check for that.
        /// </summary>
        private ProfilerPresenter quickLinkManager;
        private PanelControl runtimePanel;
        internal ToolTipController toolTips;
        private SimpleButton buttonRuntimes;
        /// <summary>
        /// Null whenever the start presenter does not want a start page; UpdateTabs recreates it on
        /// demand.
        /// </summary>
        private XtraTabPage startPage;
        private StartControl startControl;
        private StartControl.StartPresenter startPresenter;
        /// <summary>
        /// Created lazily by UpdateTabs when the summary presenter asks for it, and released again
        /// when it stops asking.
        /// </summary>
        private XtraTabPage summaryPage;
        private aH.SummaryPresenter summaryPresenter;
        private SnapshotPresenter snapshotPresenter;
        private CommandHandler commandHandler;
        /// <summary>
        /// Kept from AttachTabs so pages that UpdateTabs creates later get bindings with the same
        /// arguments as the designer pages.
        /// </summary>
        private t.DataArgs dataArgs;
        /// <summary>
        /// Never null: the constructor creates it and the StartInfo setter rejects null, so the
        /// pass-through properties can dereference it freely.
        /// </summary>
        private GaltaVan.Profiler.ProfileProcessStartInfo startInfo;

        /// <summary>
        /// InitializeComponent must run first because the child controls and toolTips it creates
        /// are passed to the presenters. The overview and class-detail controls share one
        /// snapshotPresenter, and the class-detail and profiler controls share one commandHandler.
        /// </summary>
        public ProfilerForm() {
            InitializeComponent();
            startInfo = new GaltaVan.Profiler.ProfileProcessStartInfo();
            snapshotPresenter = new SnapshotPresenter(toolTips);
            commandHandler = new CommandHandler(toolTips);
            overviewControl.Z(snapshotPresenter, toolTips);
            classDetailsControl.Vt(snapshotPresenter, commandHandler, toolTips);
            profilerControl.OO(commandHandler, toolTips);
            startPresenter = new StartControl.StartPresenter(this, startControl);
            // From here the designer-created start control is reachable only through
            // startPresenter.c, which UpdateTabs uses when it rebuilds the start page.
            startControl = null;
            summaryPresenter = new aH.SummaryPresenter(this, null);
        }

        /// <summary>
        /// Each page gets its own TabPageBinding over the same tab control and arguments. The start
        /// page is bound only if UpdateTabs has not already removed it; the summary page is bound
        /// when UpdateTabs creates it.
        /// </summary>
        internal void AttachTabs(t.DataArgs M) {
            dataArgs = M;

            TabPageBinding aa = new TabPageBinding(tabControl, numbers, M);
            profilerControl.XK(aa);
            TabPageBinding aaa = new TabPageBinding(tabControl, classes, M);
            classDetailsControl.XK(aaa);

            realTimeControl.XK(new TabPageBinding(tabControl, rtPage, M));

            nativeMemoryControl.XK(new TabPageBinding(tabControl, nativeMemories, M));
            overviewControl.Z(new TabPageBinding(tabControl, overviewPage, M));
            callStacksControl.XK(new TabPageBinding(tabControl, callStacksPage, M));

            if (startPage != null) {
                startPresenter.H(new TabPageBinding(tabControl, startPage, M));
            }
        }

        /// <summary>
        /// UpdateTabs runs before the tab control is made visible, so the first visible state
        /// already has the right pages. Of the three subscriptions, Dispose removes only the
        /// settings one.
        /// </summary>
        internal void Attach(MainPresenter presenter) {
            q = presenter;
            comparison = presenter.Q;
            presenterData = presenter.J;

            presenter.W.DefaultSettings.SettingsChanged += OnDefaultSettingsChanged;
            presenter.E += OnPresenterUpdated;
            presenter.l += OnPresenterChanged;
            UpdateTabs();
            tabControl.Visible = true;
            quickLinkManager = new ProfilerPresenter(
                q,
                new PH(
                    snapshotTextEdit,
                    comparisonSnapshotTextEdit,
                    buttonRuntimes,
                    runtimePanel,
                    runtimeTextEdit,
                    appDomainTextEdit,
                    appDomainLabel,
                    bindingSource1));
            // Seeds q with the comparison's current primary and comparison snapshots, runtime and
            // AppDomain.
            q.DN(
                comparison.PrimarySnapshot,
                comparison.ComparisonSnapshot,
                comparison.ComparisonRuntime,
                comparison.ComparisonAppDomain);
        }

        /// <summary>
        /// Before Attach has created quickLinkManager, only the base scaling happens.
        /// </summary>
        protected override void ScaleControl(
            System.Drawing.SizeF factor, 
            BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
            if (quickLinkManager != null) {
                quickLinkManager.jb(factor, specified);
            }
        }

        private void OnPresenterChanged(object sender, EventArgs e) {
            UpdateTabs();
        }

        public ICommandHost Host {
            get {
                return host;
            }
            set {
                host = value;
            }
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
        }

        protected override void OnEnter(EventArgs e) {
            base.OnEnter(e);
        }


        /// <summary>
        /// Pages that UpdateTabs took out of the tab control are no longer in the control tree, so
        /// base disposal would not reach them. That is why the call-stack and real-time pages are
        /// disposed here when they have no parent.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                // quickLinkManager is created only in Attach, so it is null if Attach never ran.
                if (quickLinkManager != null) {
                    quickLinkManager.Dispose();
                }

                // Unsubscribes from the default settings so the long-lived settings object no
                // longer calls back into this disposed form.
                if (q != null) {
                    q.W.DefaultSettings.SettingsChanged -= OnDefaultSettingsChanged;
                }

                if (snapshotPresenter != null) {
                    snapshotPresenter.Dispose();
                }

                if (commandHandler != null) {
                    commandHandler.Dispose();
                }

                if (callStacksPage.Parent == null) {
                    callStacksPage.Dispose();
                }

                if (rtPage.Parent == null) {
                    rtPage.Dispose();
                }

                if (q != null) {
                    q.Dispose();
                }

                q = null;
            }

            base.Dispose(disposing);
        }

        public GaltaVan.Profiler.ProfilingType Source {
            get {
                return startInfo.ProfilingType;
            }
        }

        public string ProfilingTitle {
            get {
                return startInfo.ProfilingName;
            }
        }

        /// <summary>
        /// Replacing the start info discards arguments, folder and URL set earlier through the
        /// pass-through properties below.
        /// </summary>
        public ProfileProcessStartInfo StartInfo {
            get {
                return startInfo;
            }

            set {
                if (value == null) {
                    throw new System.ArgumentNullException(
                                  "Cannot set a null ProfileProcessStartInfo.");
                }

                startInfo = value;
            }
        }

        public string ProgramArguments {
            get {
                return startInfo.ProgramArguments;
            }

            set {
                startInfo.ProgramArguments = value;
            }
        }

        public string WorkingFolder {
            get {
                return startInfo.WorkingDirectory;
            }

            set {
                startInfo.WorkingDirectory = value;
            }
        }

        public string TargetUrl {
            get {
                return startInfo.RequestUrl;
            }

            set {
                startInfo.RequestUrl = value;
            }
        }

        /// <summary>
        /// The real-time and call-stack flags come from the primary session when one exists,
        /// otherwise from the default settings.
        /// </summary>
        private void UpdateTabs() {
            bool collectRealTime;
            if (comparison.PrimarySession != null) {
                collectRealTime = comparison.PrimarySession.CollectRealTime;
            }
            else {
                collectRealTime =
                    q.W.DefaultSettings.CollectRealTime;
            }

            List<System.Windows.Forms.Control> removePages = 
                new List<System.Windows.Forms.Control>();
            
            List<XtraTabPage> tabs = new List<XtraTabPage>();
            
            // The start page is built once and bound with the saved dataArgs. When the presenter
            // stops wanting it, the old page is queued for disposal and the field cleared so a
            // later call builds a fresh one.
            if (startPresenter.I) {
                if (startPage == null) {
                    startPage = new XtraTabPage();
                    startPage.Text = "Start";
                    startPage.Controls.Add(startPresenter.c);
                    startPresenter.c.Dock = DockStyle.Fill;
                    startPresenter.H(new TabPageBinding(tabControl, startPage, dataArgs));
                }
            }
            else {
                if (startPage != null) {
                    removePages.Add(startPage);
                }

                startPage = null;
            }

            if (summaryPresenter.F) {
                if (summaryPage == null) {
                    summaryPage = new XtraTabPage();
                    summaryPage.Text = "Summary";
                    summaryPage.Controls.Add(summaryPresenter.a_);
                    summaryPresenter.a_.Dock = DockStyle.Fill;
                    summaryPresenter.H(new TabPageBinding(tabControl, summaryPage, dataArgs));
                }
            }
            else {
                if (summaryPage != null) {
                    removePages.Add(summaryPage);
                }

                summaryPage = null;
            }

            // The page order is fixed: start, summary, overview, class details, numbers, call
            // stacks, native memory, real-time.
            if (startPage != null) {
                tabs.Add(startPage);
            }

            if (summaryPage != null) {
                tabs.Add(summaryPage);
            }

            tabs.Add(overviewPage);
            tabs.Add(classes);
            tabs.Add(numbers);

            // With default settings, call stacks need allocation call stacks on and native
            // profiling off; both on gives no call-stack page.
            bool enabled;
            if (comparison.PrimarySession != null) {
                enabled = comparison.HasComparisonCallStacks;
            }
            else {
                SessionSettings s =
                    q.W.DefaultSettings;
                enabled = s.EnableAllocationCallStacks &&
                          !s.EnableNativeProfiling;
            }

            if (enabled) {
                tabs.Add(callStacksPage);
            }

            tabs.Add(nativeMemories);

            // Example: no session, no start or summary page, real-time on and call stacks off
            // gives overview, classes, numbers, native memory and real-time, five pages.
            if (collectRealTime) {
                tabs.Add(rtPage);
            }

            // Remembered before any rebuild so the user's selection can be restored afterwards.
            XtraTabPage tp =
                tabControl.SelectedTabPage;

            // Pages are compared position by position; a different count, or the same count with
            // any page differing, forces a rebuild. Example: five current pages against six wanted
            // skips the loop and rebuilds.
            bool rebuildTabs = true;
            if (tabs.Count == tabControl.TabPages.Count) {
                rebuildTabs = false;
                for (int i = 0; i < tabs.Count; i++) {
                    if (tabs[i] != tabControl.TabPages[i]) {
                        rebuildTabs = true;
                        break;
                    }
                }
            }

            // Hiding the control and suspending layout around Clear and AddRange avoids laying out
            // half-built strips. Removed pages have their Controls cleared before Dispose, so the
            // presenter-owned child controls are not disposed with them and can be re-added later.
            if (rebuildTabs || removePages.Count > 0) {
                tabControl.Visible = false;
                tabControl.SuspendLayout();
                tabControl.TabPages.Clear();

                tabControl.TabPages.AddRange(tabs.ToArray());
                tabControl.ResumeLayout();
                tabControl.Visible = true;
                foreach (System.Windows.Forms.Control page in removePages) {
                    page.Controls.Clear();
                    page.Dispose();
                }
            }

            // tabs always holds at least the overview page, so tabs[0] exists when the old
            // selection was removed.
            if (tabs.Contains(tp)) {
                tabControl.SelectedTabPage = tp;
            }
            else {
                tabControl.SelectedTabPage = tabs[0];
            }
        }

        /// <summary>
        /// Designer layout. The initial page list and selection set here are replaced by the first
        /// UpdateTabs.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new XtraTabControl();
            this.classes = new XtraTabPage();
            this.classDetailsControl = new ClassDetailsControl();
            this.rtPage = new XtraTabPage();
            this.realTimeControl = new RealTimeInstancesView();
            this.overviewPage = new XtraTabPage();
            this.overviewControl = new OverviewControl();
            this.numbers = new XtraTabPage();
            this.profilerControl = new ProfilerControl();
            this.nativeMemories = new XtraTabPage();
            this.nativeMemoryControl = new NativeMemoryControl();
            this.callStacksPage = new XtraTabPage();
            this.callStacksControl = new CallStacksControl();
            this.startPage = new XtraTabPage();
            this.startControl = new StartControl();
            this.snapshotPanel = new PanelControl();
            this.buttonRuntimes = new SimpleButton();
            this.runtimePanel = new PanelControl();
            this.runtimeTextEdit = new ComboBoxEdit();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.appDomainLabel = new LabelControl();
            this.appDomainTextEdit = new ComboBoxEdit();
            this.runtimeLabel = new LabelControl();
            this.comparisonSnapshotTextEdit = new ComboBoxEdit();
            this.comparisonSnapshotLabel = new System.Windows.Forms.Label();
            this.snapshotLabel = new System.Windows.Forms.Label();
            this.snapshotTextEdit = new ComboBoxEdit();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.toolTips = new ToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.classes.SuspendLayout();
            this.rtPage.SuspendLayout();
            this.overviewPage.SuspendLayout();
            this.numbers.SuspendLayout();
            this.nativeMemories.SuspendLayout();
            this.callStacksPage.SuspendLayout();
            this.startPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotPanel)).BeginInit();
            this.snapshotPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimePanel)).BeginInit();
            this.runtimePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSnapshotTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotTextEdit.Properties)).BeginInit();
            this.SuspendLayout();

            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 55);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.classes;
            this.tabControl.Size = new System.Drawing.Size(1148, 565);
            this.tabControl.TabIndex = 1;
            this.tabControl.TabPages.AddRange(new XtraTabPage[] {
                this.rtPage,
                this.overviewPage,
                this.classes,
                this.numbers,
                this.nativeMemories,
                this.callStacksPage,
                this.startPage});

            this.classes.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.classes.Appearance.PageClient.Options.UseBackColor = true;
            this.classes.Controls.Add(this.classDetailsControl);
            this.classes.Name = "classes";
            this.classes.Padding = new System.Windows.Forms.Padding(7);
            this.classes.Size = new System.Drawing.Size(1142, 539);
            this.classes.Text = "Class details";

            this.classDetailsControl.Dock = DockStyle.Fill;
            this.classDetailsControl.Location = new System.Drawing.Point(7, 7);
            this.classDetailsControl.Name = "classDetailsControl";
            this.classDetailsControl.p = "Class Details";
            this.classDetailsControl.Size = new System.Drawing.Size(1128, 525);
            this.classDetailsControl.TabIndex = 0;

            this.rtPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.rtPage.Appearance.PageClient.Options.UseBackColor = true;
            this.rtPage.Controls.Add(this.realTimeControl);
            this.rtPage.Name = "rtPage";
            this.rtPage.Padding = new System.Windows.Forms.Padding(7);
            this.rtPage.Size = new System.Drawing.Size(1142, 539);
            this.rtPage.Text = "Real-time";

            this.realTimeControl.Dock = DockStyle.Fill;
            this.realTimeControl.Location = new System.Drawing.Point(7, 7);
            this.realTimeControl.Name = "realTimeControl";
            this.realTimeControl.Size = new System.Drawing.Size(1126, 522);
            this.realTimeControl.TabIndex = 0;

            this.overviewPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.overviewPage.Appearance.PageClient.Options.UseBackColor = true;
            this.overviewPage.Controls.Add(this.overviewControl);
            this.overviewPage.Name = "overviewPage";
            this.overviewPage.Padding = new System.Windows.Forms.Padding(7);
            this.overviewPage.Size = new System.Drawing.Size(1142, 539);
            this.overviewPage.Text = "Overview";

            this.overviewControl.Dock = DockStyle.Fill;
            this.overviewControl.Location = new System.Drawing.Point(7, 7);
            this.overviewControl.Name = "overviewControl";
            this.overviewControl.Size = new System.Drawing.Size(1128, 525);
            this.overviewControl.TabIndex = 0;

            this.numbers.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.numbers.Appearance.PageClient.Options.UseBackColor = true;
            this.numbers.Controls.Add(this.profilerControl);
            this.numbers.Name = "numbers";
            this.numbers.Padding = new System.Windows.Forms.Padding(7);
            this.numbers.Size = new System.Drawing.Size(1142, 539);
            this.numbers.Text = "ProfilerPage";

            this.profilerControl.Dock = DockStyle.Fill;
            this.profilerControl.Location = new System.Drawing.Point(7, 7);
            this.profilerControl.Name = "profilerControl";
            this.profilerControl.Size = new System.Drawing.Size(1126, 522);
            this.profilerControl.TabIndex = 0;

            this.nativeMemories.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.nativeMemories.Appearance.PageClient.Options.UseBackColor = true;
            this.nativeMemories.Controls.Add(this.nativeMemoryControl);
            this.nativeMemories.Name = "nativeMemories";
            this.nativeMemories.Padding = new System.Windows.Forms.Padding(7);
            this.nativeMemories.Size = new System.Drawing.Size(1142, 539);
            this.nativeMemories.Text = "Native memory";

            this.nativeMemoryControl.Dock = DockStyle.Fill;
            this.nativeMemoryControl.Location = new System.Drawing.Point(7, 7);
            this.nativeMemoryControl.Name = "nativeMemoryControl";
            this.nativeMemoryControl.Size = new System.Drawing.Size(1126, 522);
            this.nativeMemoryControl.TabIndex = 8;

            this.callStacksPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.callStacksPage.Appearance.PageClient.Options.UseBackColor = true;
            this.callStacksPage.Controls.Add(this.callStacksControl);
            this.callStacksPage.Name = "callStacksPage";
            this.callStacksPage.Padding = new System.Windows.Forms.Padding(7);
            this.callStacksPage.Size = new System.Drawing.Size(1142, 539);
            this.callStacksPage.Text = "Call stacks/Methods";

            this.callStacksControl.E = default(t.rT);
            this.callStacksControl.O = null;
            this.callStacksControl.Dock = DockStyle.Fill;
            this.callStacksControl.Location = new System.Drawing.Point(7, 7);
            this.callStacksControl.Name = "callStacksControl";
            this.callStacksControl.p = "Call stacks/Methods";
            this.callStacksControl.Size = new System.Drawing.Size(1126, 522);
            this.callStacksControl.TabIndex = 0;

            this.startPage.Controls.Add(this.startControl);
            this.startPage.Name = "startPage";
            this.startPage.Size = new System.Drawing.Size(1142, 539);
            this.startPage.Text = "Start";

            this.startControl.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.startControl.Appearance.Options.UseBackColor = true;
            this.startControl.AutoScroll = true;
            this.startControl.Dock = DockStyle.Fill;
            this.startControl.Location = new System.Drawing.Point(0, 0);
            this.startControl.Name = "startControl";
            this.startControl.Size = new System.Drawing.Size(1140, 536);
            this.startControl.TabIndex = 1;

            this.snapshotPanel.Controls.Add(this.buttonRuntimes);
            this.snapshotPanel.Controls.Add(this.runtimePanel);
            this.snapshotPanel.Controls.Add(this.comparisonSnapshotTextEdit);
            this.snapshotPanel.Controls.Add(this.comparisonSnapshotLabel);
            this.snapshotPanel.Controls.Add(this.snapshotLabel);
            this.snapshotPanel.Controls.Add(this.snapshotTextEdit);
            this.snapshotPanel.Dock = DockStyle.Top;
            this.snapshotPanel.Location = new System.Drawing.Point(0, 0);
            this.snapshotPanel.Name = "snapshotPanel";
            this.snapshotPanel.Size = new System.Drawing.Size(1148, 55);
            this.snapshotPanel.TabIndex = 0;

            this.buttonRuntimes.Image = Labels.g;
            this.buttonRuntimes.ImageLocation = ImageLocation.MiddleRight;
            this.buttonRuntimes.Location = new System.Drawing.Point(659, 3);
            this.buttonRuntimes.Name = "buttonRuntimes";
            this.buttonRuntimes.Size = new System.Drawing.Size(141, 23);
            this.buttonRuntimes.TabIndex = 13;
            this.buttonRuntimes.Text = "Runtimes/AppDomains";

            this.runtimePanel.Appearance.BackColor = System.Drawing.SystemColors.ControlLight;
            this.runtimePanel.Appearance.Options.UseBackColor = true;
            this.runtimePanel.BorderStyle = BorderStyles.NoBorder;
            this.runtimePanel.Controls.Add(this.runtimeTextEdit);
            this.runtimePanel.Controls.Add(this.appDomainLabel);
            this.runtimePanel.Controls.Add(this.appDomainTextEdit);
            this.runtimePanel.Controls.Add(this.runtimeLabel);
            this.runtimePanel.Location = new System.Drawing.Point(4, 25);
            this.runtimePanel.Name = "runtimePanel";
            this.runtimePanel.Size = new System.Drawing.Size(796, 25);
            this.runtimePanel.TabIndex = 11;
            this.runtimePanel.Paint += new PaintEventHandler(this.OnRuntimePanelPaint);

            this.runtimeTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource1, "SelectedRuntime", true, DataSourceUpdateMode.OnPropertyChanged));
            this.runtimeTextEdit.EditValue = "(all)";
            this.runtimeTextEdit.Location = new System.Drawing.Point(97, 3);
            this.runtimeTextEdit.Name = "runtimeTextEdit";
            this.runtimeTextEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.runtimeTextEdit.Properties.NullText = "(all)";
            this.runtimeTextEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.runtimeTextEdit.Size = new System.Drawing.Size(216, 20);
            this.runtimeTextEdit.TabIndex = 9;
            this.runtimeTextEdit.DrawItem += new ListBoxDrawItemEventHandler(this.OnRuntimeDrawItem);

            this.bindingSource1.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);

            this.appDomainLabel.Location = new System.Drawing.Point(373, 6);
            this.appDomainLabel.Name = "appDomainLabel";
            this.appDomainLabel.Size = new System.Drawing.Size(58, 13);
            this.appDomainLabel.TabIndex = 6;
            this.appDomainLabel.Text = "AppDomain:";

            this.appDomainTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource1, "SelectedAppDomain", true, DataSourceUpdateMode.OnPropertyChanged));
            this.appDomainTextEdit.EditValue = "(all)";
            this.appDomainTextEdit.Location = new System.Drawing.Point(437, 3);
            this.appDomainTextEdit.Name = "appDomainTextEdit";
            this.appDomainTextEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.appDomainTextEdit.Properties.NullText = "(all)";
            this.appDomainTextEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.appDomainTextEdit.Size = new System.Drawing.Size(216, 20);
            this.appDomainTextEdit.TabIndex = 7;
            this.appDomainTextEdit.DrawItem += new ListBoxDrawItemEventHandler(this.OnRuntimeDrawItem);

            this.runtimeLabel.Location = new System.Drawing.Point(14, 6);
            this.runtimeLabel.Name = "runtimeLabel";
            this.runtimeLabel.Size = new System.Drawing.Size(66, 13);
            this.runtimeLabel.TabIndex = 8;
            this.runtimeLabel.Text = ".NET runtime:";

            this.comparisonSnapshotTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource1, "ComparisonSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
            this.comparisonSnapshotTextEdit.Location = new System.Drawing.Point(441, 4);
            this.comparisonSnapshotTextEdit.Name = "comparisonSnapshotTextEdit";
            this.comparisonSnapshotTextEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.comparisonSnapshotTextEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.comparisonSnapshotTextEdit.Size = new System.Drawing.Size(216, 20);
            this.comparisonSnapshotTextEdit.TabIndex = 5;

            this.comparisonSnapshotLabel.AutoSize = true;
            this.comparisonSnapshotLabel.FlatStyle = FlatStyle.System;
            this.comparisonSnapshotLabel.Location = new System.Drawing.Point(325, 7);
            this.comparisonSnapshotLabel.Name = "comparisonSnapshotLabel";
            this.comparisonSnapshotLabel.Size = new System.Drawing.Size(114, 13);
            this.comparisonSnapshotLabel.TabIndex = 2;
            this.comparisonSnapshotLabel.Text = "Comparison snapshot:";

            this.snapshotLabel.AutoSize = true;
            this.snapshotLabel.FlatStyle = FlatStyle.System;
            this.snapshotLabel.Location = new System.Drawing.Point(8, 7);
            this.snapshotLabel.Name = "snapshotLabel";
            this.snapshotLabel.Size = new System.Drawing.Size(84, 13);
            this.snapshotLabel.TabIndex = 0;
            this.snapshotLabel.Text = "Show snapshot:";

            this.snapshotTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSource1, "SelectedSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
            this.snapshotTextEdit.Location = new System.Drawing.Point(101, 4);
            this.snapshotTextEdit.Name = "snapshotTextEdit";
            this.snapshotTextEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.snapshotTextEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.snapshotTextEdit.Size = new System.Drawing.Size(216, 20);
            this.snapshotTextEdit.TabIndex = 4;

            this.openFileDialog.DefaultExt = "exe";
            this.openFileDialog.Filter = ".NET Application|*.exe";
            this.openFileDialog.Title = "Profile Application";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.snapshotPanel);
            this.Name = "ProfilerForm";
            this.Size = new System.Drawing.Size(1148, 620);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.classes.ResumeLayout(false);
            this.rtPage.ResumeLayout(false);
            this.overviewPage.ResumeLayout(false);
            this.numbers.ResumeLayout(false);
            this.nativeMemories.ResumeLayout(false);
            this.callStacksPage.ResumeLayout(false);
            this.startPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.snapshotPanel)).EndInit();
            this.snapshotPanel.ResumeLayout(false);
            this.snapshotPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimePanel)).EndInit();
            this.runtimePanel.ResumeLayout(false);
            this.runtimePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.runtimeTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appDomainTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comparisonSnapshotTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotTextEdit.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shortens a path for display, with the platform separator between parts. Example:
        /// "C:\a\b\c\d.txt" splits into five parts; "C:" is copied and the loop breaks at start 0;
        /// index 3 exceeds 0, so "..." is added and then parts 3 and 4, giving "C:\...\c\d.txt".
        /// </summary>
        public static string NormalizePath(string path) {
            StringBuilder result = new StringBuilder();
            string[] parts = path.Split(new char[] { '\\', '/' });
            int start = 0;
            for (; start < parts.Length; start++) {
                if (start > 0) {
                    result.Append(Path.DirectorySeparatorChar);
                }

                result.Append(parts[start]);
                // A path with a leading separator has an empty first part, so this never breaks
                // and every part is copied. start then equals parts.Length and the tail loop below
                // adds nothing.
                if (parts[0].Length > 0) {
                    break;
                }
            }

            int index = parts.Length - 2;
            if (index > start) {
                result.Append(Path.DirectorySeparatorChar);
                result.Append("...");
            }
            else {
                // Short paths skip the ellipsis. Example: "C:\x" has two parts, index 0 is not
                // above start 0, and index becomes 1, giving "C:\x".
                index = start + 1;
            }

            for (; index < parts.Length; index++) {
                result.Append(Path.DirectorySeparatorChar);
                result.Append(parts[index]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Once the tabs are updated, a live session with no primary snapshot and no modification
        /// in progress makes q.rG run. It is queued through q.L.k, not called inline.
        /// </summary>
        private void OnPresenterUpdated(object sender, EventArgs e) {
            UpdateTabs();
            if (comparison.IsModifying == false &&
                comparison.PrimarySession != null &&
                comparison.PrimarySnapshot == SnapshotHeader.Empty) {
                q.L.k(
                    delegate(object state) {
                            q.rG();
                    },
                    null);
            }
        }

        /// <summary>
        /// The default settings decide the real-time and call-stack pages when there is no session,
        /// so the tabs are recomputed.
        /// </summary>
        private void OnDefaultSettingsChanged(object sender, EventArgs e) {
            UpdateTabs();
        }

        /// <summary>
        /// Shared by the runtime and AppDomain combo boxes: items whose F is false are greyed with
        /// ControlDark, and other items keep the default colour.
        /// </summary>
        private void OnRuntimeDrawItem(
            object sender, 
            ListBoxDrawItemEventArgs e) {
            ProfilerRuntimeItem i =
                e.Item as ProfilerRuntimeItem;
            if (i != null && !i.F) {
                e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDark;
            }
        }

        /// <summary>
        /// DrawRectangle includes the right and bottom edges, so width and height are reduced by
        /// one to keep the border inside the panel.
        /// </summary>
        private void OnRuntimePanelPaint(object sender, PaintEventArgs e) {
            System.Drawing.Size sz = runtimePanel.ClientSize;
            e.Graphics.DrawRectangle(
                SystemPens.Window, 
                new System.Drawing.Rectangle(
                    0, 
                    0, 
                    sz.Width - 1, 
                    sz.Height - 1));
        }

        public void ApplyContext(t.CommandContext id) {
            if (host != null) {
                host.Bind(id);
            }
        }

        public event GaltaVan.UI.ProcessUICommandEventHandler Status;

        public event GaltaVan.UI.UpdateUICommandEventHandler UpdateUICommand;

        public GaltaVan.UI.UICommandBindingCollection CommandBindings {
            get {
                if (host == null) {
                    return null;
                }
                return host.CommandBindings;
            }
        }

        /// <summary>
        /// These explicit interface members expose the start presenter, the summary presenter and
        /// the command handler created in the constructor.
        /// </summary>
        ProfilerCommand IProfilingView.Source {
            get {
                return startPresenter;
            }
        }

        CommandGroup IProfilingView.Actions {
            get {
                if (host == null) {
                    return null;
                }
                return host.CommandTarget;
            }
        }

        CommandStatus IProfilingView.Status {
            get {
                return summaryPresenter;
            }
        }

        ProfilerSession3 IProfilingView.Session {
            get {
                return commandHandler;
            }
        }

        /// <summary>
        /// Both accessors dereference host, so Host must be set before a handler is added or
        /// removed.
        /// </summary>
        event EventHandler IProfilingView.ViewChanged {
            add {
                host.StateChanged += value;
            }

            remove {
                host.StateChanged -= value;
            }
        }

        public void Confirm() {
            profilerControl.x.nB();
            classDetailsControl.s.Hs();
            overviewControl.bg();
        }


        /// <summary>
        /// Because this hides Control.Refresh with new, a call through a Control reference still
        /// runs the base method.
        /// </summary>
        public new void Refresh() {
            profilerControl.x.nk();
            classDetailsControl.s.HA();
            overviewControl.bb();
        }

        /// <summary>
        /// BeginInvoke needs a window handle, so the call is skipped until one exists, and
        /// UpdateTabs then runs later on the UI thread. Non-fatal failures, such as the handle
        /// being destroyed between the check and the call, are swallowed; ExceptionManager decides
        /// which exceptions are rethrown.
        /// </summary>
        internal void RefreshOnUiThread() {
            if (IsHandleCreated) {
                try {
                    BeginInvoke(new MethodInvoker(UpdateTabs));
                }
                catch (Exception ex) {
                    if (ExceptionManager.IsFatalException(ex)) {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the tabs once a handle exists, covering an Attach that happened before the
        /// handle was created.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            RefreshOnUiThread();
        }


        /// <summary>
        /// Returns true only when some Status subscriber marked the arguments handled; with no
        /// subscribers it returns false without building arguments.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.ProcessCommand(
            GaltaVan.UI.UICommand command, 
            GaltaVan.UI.CommandState state) {
            if (Status != null) {
                GaltaVan.UI.ProcessUICommandEventArgs args =
                    new GaltaVan.UI.ProcessUICommandEventArgs(command, state);
                Status(this, args);
                if (args.Handled) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors ProcessCommand for command updates: the result is true only if an
        /// UpdateUICommand subscriber set Handled.
        /// </summary>
        bool GaltaVan.UI.IUICommandListener.UpdateCommand(
            GaltaVan.UI.UICommand command, 
            GaltaVan.UI.CommandUpdater state) {
            if (UpdateUICommand != null) {
                GaltaVan.UI.UpdateUICommandEventArgs args =
                    new GaltaVan.UI.UpdateUICommandEventArgs(command, state);
                UpdateUICommand(this, args);
                if (args.Handled) {
                    return true;
                }
            }

            return false;
        }
    }
}
