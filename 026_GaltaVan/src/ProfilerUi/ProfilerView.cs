/*
 * Provides the profiler's main tabbed view: a top panel of snapshot, comparison, runtime and
 * AppDomain selectors sits above a tab control whose pages show overview, class details, instance
 * comparison, call stacks, native memory, real-time and optional start and summary content.
 * Callers construct the view, call Attach with a ProfilerPresenter (which supplies the comparison
 * and call-stack data and wires a SnapshotSelectionPresenter to the top-panel editors), and call
 * BindPages to give each page a TabPageContext, all before the control loads. On load it
 * subscribes to presenter and settings events, and each of these, like every queued refresh, runs
 * UpdateInterface. UpdateInterface works out which pages should be shown and in what order, and
 * rebuilds the tab strip only when that list changes. UI commands are relayed between the command
 * host and subscribers of ProcessUICommand and UpdateUICommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTab;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace ProfilerUi {
	public class ProfilerView : ComparisonPresenterBase, IUICommandListener, IProfilerView, global::IProfilerView
    {
		#region Private fields
        /// <summary>
        /// Win32 interop declarations; because NativePoint is a class with sequential layout, the
        /// first overload passes it to the native side as a pointer to its two ints.
        /// </summary>
        [DllImport("User32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int message, IntPtr wParam, NativePoint point);
        [DllImport("User32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam);
        [DllImport("User32", EntryPoint = "GetScrollPos")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);
        [StructLayout(LayoutKind.Sequential)]
        private sealed class NativePoint
        {
            internal int X;
            internal int Y;

            public NativePoint()
            {
            }
        }

        /// <summary>
        /// Values match the Win32 SB_HORZ, SB_VERT and SB_CTL codes taken by GetScrollPos's nBar
        /// argument.
        /// </summary>
        private enum ScrollBarType
        {
            Horizontal = 0,
            Vertical = 1,
            Control = 2,
        }

        /// <summary>
        /// Never null: it is initialized here and the StartInfo setter rejects null, so the
        /// pass-through properties below dereference it without checks.
        /// </summary>
        ProfileProcessStartInfo profileStartInfo = new ProfileProcessStartInfo();

        private ProfilerComparison comparison;
		private j.CallStackRecord callStackRecord;
        private ICommandHost host;

		ArrayList profilerPages = new ArrayList();

        private XtraTabControl tabControl;
        internal OverviewControl overviewControl;
        private XtraTabPage realTimeTabPage;
        private XtraTabPage nativeMemoryTabPage;
        private XtraTabPage profilerTabPage;
        private XtraTabPage classDetailsTabPage;
		PanelControl topPanel;
		private    Label label1;
		private    Label label2;
		private System.Windows.Forms.OpenFileDialog openApplicationDialog;
		private XtraTabPage callStackMethodsPage;
		private XtraTabPage overviewTabPage;
		internal ClassDetailsView classDetailsControl;
		internal CallStacksControl callStacksControl;
		internal RealTimeForm realTimeControl;
		internal InstanceComparisonView profilerControl;
		internal MemoryForm nativeMemoryControl;
		private IContainer components;
		private ComboBoxEdit snapshotComboBox;
		private ComboBoxEdit toolFilterComboBox;
		private ComboBoxEdit runtimeComboBox;
		private           LabelControl labelControl1;
		private ComboBoxEdit appDomainComboBox;
		private LabelControl labelControl2;
		private BindingSource bindingSource;
        private SnapshotSelectionPresenter snapshotListEditor;
		private PanelControl filterControlDisplayControl;
        internal DevExpress.Utils.ToolTipController tooltipController;
		private SimpleButton appDomainsButton;
        /// <summary>
        /// Created by InitializeComponent, then set to null by UpdateInterface whenever the start
        /// presenter is hidden, which is why BindPages checks it.
        /// </summary>
        private XtraTabPage startTabPage;
        private StartControl startControl;
        private StartControl.StartPresenter startPresenter;
        /// <summary>
        /// Not created by InitializeComponent; UpdateInterface builds this page on demand while the
        /// summary presenter is visible.
        /// </summary>
        private XtraTabPage summaryTabPage;
        private vf.SummaryPresenter summaryPresenter;
        private TooltipBinder tooltipBinder;
        private InstanceTipSource instanceTipSource;
        /// <summary>
        /// Saved by BindPages so that pages UpdateInterface creates later are bound with the same
        /// context; it stays null until BindPages runs.
        /// </summary>
        private j.ContextArgs contextArgs;
        #endregion

        /// <summary>
        /// InitializeComponent must run first because the tooltip helpers below wrap
        /// tooltipController, which it creates.
        /// </summary>
        public ProfilerView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.tooltipBinder = new TooltipBinder(tooltipController);
            this.instanceTipSource = new InstanceTipSource(tooltipController);
            this.overviewControl.InitializeTooltips(this.tooltipBinder, tooltipController);
            this.classDetailsControl.ShowTooltipForType(this.tooltipBinder, this.instanceTipSource, tooltipController);
            this.profilerControl.ShowInstanceToolTip(this.instanceTipSource, tooltipController);
            this.startPresenter = new StartControl.StartPresenter(this, this.startControl);
            // The start control now belongs to startPresenter and is reached afterwards only
            // through startPresenter.View.
            this.startControl = null;
            this.summaryPresenter = new vf.SummaryPresenter(this, null);
        }

        /// <summary>
        /// Gives every designer-created page's control a TabPageContext tying it to its own page
        /// and to the shared context; the start page is skipped if UpdateInterface has already
        /// dropped it.
        /// </summary>
        internal void BindPages(j.ContextArgs context)
        {
            this.contextArgs = context;
            TabPageContext profilerContext = new TabPageContext(this.tabControl, this.profilerTabPage, context);
            this.profilerControl.SetBindingContext(profilerContext);
            TabPageContext classDetailsContext = new TabPageContext(this.tabControl, this.classDetailsTabPage, context);
            this.classDetailsControl.SetBindingContext(classDetailsContext);
            this.realTimeControl.SetBindingContext(new TabPageContext(this.tabControl, this.realTimeTabPage, context));
            this.nativeMemoryControl.SetBindingContext(new TabPageContext(this.tabControl, this.nativeMemoryTabPage, context));
            this.overviewControl.SetBindingContext(new TabPageContext(this.tabControl, this.overviewTabPage, context));
            this.callStacksControl.SetBindingContext(new TabPageContext(this.tabControl, this.callStackMethodsPage, context));
            if (this.startTabPage != null)
            {
                this.startPresenter.BindTabPage(new TabPageContext(this.tabControl, this.startTabPage, context));
            }
        }

        /// <summary>
        /// Must precede OnLoad and the refresh queued by OnHandleCreated, since UpdateInterface
        /// reads comparison and Presenter without null checks.
        /// </summary>
        internal void Attach(ProfilerPresenter presenter) {
            this.Presenter = presenter;
            this.comparison = presenter.Comparison;
            this.callStackRecord = presenter.CallStacks;

            this.snapshotListEditor = new SnapshotSelectionPresenter(this.Presenter, new SnapshotSelectionView(this.snapshotComboBox, this.toolFilterComboBox, this.appDomainsButton, this.filterControlDisplayControl, this.runtimeComboBox, this.appDomainComboBox, this.labelControl2, this.bindingSource));
        }

        /// <summary>
        /// snapshotListEditor exists only after Attach, and scaling can happen earlier, hence the
        /// null check.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (this.snapshotListEditor != null)
            {
                this.snapshotListEditor.ScaleControl(factor, specified);
            }
        }

        private void Application_UpdatedProfilerState(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        public ICommandHost Host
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

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Presenter.Application.DefaultSettings.SettingsChanged += new EventHandler(DefaultSettings_SettingsChanged);
            Presenter.UpdatedNavigatedSnapshotGroup += new EventHandler(Application_UpdatedNavigatedSnapshotGroup);
            Presenter.UpdatedApplicationState += new EventHandler(Application_UpdatedProfilerState);
            // Runs before the tab control is shown so the first visible page set already reflects
            // the session and settings.
            UpdateInterface();

            this.tabControl.Visible = true;
            Presenter.SetNavigatedSnapshotGroup(
                comparison.PrimarySnapshot,
                comparison.ComparisonSnapshot,
                comparison.ComparisonRuntime,
                comparison.ComparisonAppDomain);
        }

        /// <summary>
        /// Prefers the command host's owner window and falls back to the top-level control when no
        /// host is set.
        /// </summary>
        private System.Windows.Forms.IWin32Window PresenterView
        {
            get
            {
                if (host != null)
                {
                    return host.OwnerWindow;
                }

                return TopLevelControl;
            }
        }

        protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
		}

		/// <summary>
		/// Only the settings subscription is removed here; the presenter itself is disposed
		/// afterwards and the field cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}

                if (this.snapshotListEditor != null)
                {
                    this.snapshotListEditor.Dispose();
                }

                if (this.Presenter != null) {
                    this.Presenter.Application.DefaultSettings.SettingsChanged -= new EventHandler(DefaultSettings_SettingsChanged);
                }

                if (this.tooltipBinder != null)
                {
                    this.tooltipBinder.Dispose();
                }

                if (this.instanceTipSource != null)
                {
                    this.instanceTipSource.Dispose();
                }

                // Pages still hosted by the tab control are disposed along with it by
                // base.Dispose; these two can be out of it when UpdateInterface left them off, so
                // they are disposed here.
                if (this.callStackMethodsPage.Parent == null)
                {
                    this.callStackMethodsPage.Dispose();
                }

                if (this.realTimeTabPage.Parent == null)
                {
                    this.realTimeTabPage.Dispose();
                }

                if (this.Presenter != null)
                {
                    this.Presenter.Dispose();
                }

                this.Presenter = null;
            }
			base.Dispose( disposing );
		}

        public ProfilingType ProfilingKind
        {
            get
            {
                return this.profileStartInfo.ProfilingType;
            }
        }

        public string ProfilingName
        {
            get
            {
                return this.profileStartInfo.ProfilingName;
            }
        }

        public ProfileProcessStartInfo StartInfo
        {
            get
            {
                return this.profileStartInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Cannot set a null ProfileProcessStartInfo.");
                }
                this.profileStartInfo = value;
            }
        }

        public string ProgramArguments
        {
            get
            {
                return this.profileStartInfo.ProgramArguments;
            }
            set
            {
                this.profileStartInfo.ProgramArguments = value;
            }
        }

        public string Status
        {
            get
            {
                return this.profileStartInfo.WorkingDirectory;
            }
            set
            {
                this.profileStartInfo.WorkingDirectory = value;
            }
        }

        public string RequestUrl
        {
            get
            {
                return this.profileStartInfo.RequestUrl;
            }
            set
            {
                this.profileStartInfo.RequestUrl = value;
            }
        }

        /// <summary>
        /// Recomputes the tab list in a fixed order (Start, Summary, Overview, Class details,
        /// profiler page, Call stacks, Native memory, Real-time), where Start, Summary, Call stacks
        /// and Real-time appear only when their condition holds.
        /// </summary>
        private void UpdateInterface()
        {
            bool collectRealTime;

            // A live session's own setting wins; without a session the application defaults
            // decide.
            if (this.comparison.PrimarySession != null)
            {
                collectRealTime = this.comparison.PrimarySession.CollectRealTime;
            }
            else
            {
                collectRealTime = this.Presenter.Application.DefaultSettings.CollectRealTime;
            }

            List<Control> controlsToRemove = new List<Control>();

            List<XtraTabPage> allPages = new List<XtraTabPage>();
            if (this.startPresenter.IsVisible)
            {
                if (this.startTabPage == null)
                {
                    this.startTabPage = new XtraTabPage();
                    this.startTabPage.Text = "Start";
                    this.startTabPage.Controls.Add(this.startPresenter.View);
                    this.startPresenter.View.Dock = DockStyle.Fill;
                    this.startPresenter.BindTabPage(new TabPageContext(this.tabControl, this.startTabPage, this.contextArgs));
                }
            }
            else {
                if (this.startTabPage != null)
                {
                    // Detaching the presenter's view first keeps it alive, because disposing a
                    // page would also dispose the controls it contains.
                    this.startTabPage.Controls.Remove(this.startPresenter.View);
                    controlsToRemove.Add(this.startTabPage);
                }
                this.startTabPage = null;
            }

            if (this.summaryPresenter.IsVisible) {
                if (this.summaryTabPage == null)
                {
                    this.summaryTabPage = new XtraTabPage();
                    this.summaryTabPage.Text = "Summary";
                    this.summaryTabPage.Controls.Add(this.summaryPresenter.View);
                    this.summaryPresenter.View.Dock = DockStyle.Fill;
                    this.summaryPresenter.BindTabPage(new TabPageContext(this.tabControl, this.summaryTabPage, this.contextArgs));
                }
            }
            else {
                if (this.summaryTabPage != null)
                {
                    this.summaryTabPage.Controls.Remove(this.summaryPresenter.View);
                    controlsToRemove.Add(this.summaryTabPage);
                }
                this.summaryTabPage = null;
            }

            if (this.startTabPage != null)
            {
                allPages.Add(this.startTabPage);
            }

            if (this.summaryTabPage != null)
            {
                allPages.Add(this.summaryTabPage);
            }

            allPages.Add(this.overviewTabPage);
            allPages.Add(this.classDetailsTabPage);
            allPages.Add(this.profilerTabPage);

            bool showCallStacks;
            // Without a session, call stacks are shown only when allocation call stacks are
            // enabled and native profiling is off.
            if (this.comparison.PrimarySession != null)
            {
                showCallStacks = this.comparison.HasComparisonCallStacks;
            }
            else
            {
                SessionSettings settings = this.Presenter.Application.DefaultSettings;
                showCallStacks = settings.EnableAllocationCallStacks && !settings.EnableNativeProfiling;
            }
            if (showCallStacks)
            {
                allPages.Add(this.callStackMethodsPage);
            }

            allPages.Add(this.nativeMemoryTabPage);

            if (collectRealTime)
            {
                allPages.Add(this.realTimeTabPage);
            }

            // Saved before any rebuild so the user's page can be reselected if it survives.
            XtraTabPage currentTabPage = this.tabControl.SelectedTabPage;
            bool updatePages = true;
            // Pages are compared by reference and position, so a reorder alone also forces a
            // rebuild; for example, the designer order with Real-time first always differs on the
            // first run.
            if (allPages.Count == tabControl.TabPages.Count)
            {
                updatePages = false;
                for (int i = 0; i < allPages.Count; i++) {
                    if (allPages[i] != this.tabControl.TabPages[i]) {
                        updatePages = true;
                        break;
                    }
                }
            }

            // The control is hidden and layout suspended while the pages are swapped to avoid
            // visible churn; a rebuild also happens whenever a page is waiting for disposal.
            if (updatePages || controlsToRemove.Count > 0)
            {
                this.tabControl.Visible = false;
                this.tabControl.SuspendLayout();
                this.tabControl.TabPages.Clear();
                this.tabControl.TabPages.AddRange(allPages.ToArray());
                this.tabControl.ResumeLayout();
                this.tabControl.Visible = true;
                
                // Disposal waits until the pages have left the tab control.
                foreach (Control ctrl in controlsToRemove) {
                    ctrl.Dispose();
                }
            }

            // allPages always holds at least the Overview page, so allPages[0] is valid as the
            // fallback.
            if (allPages.Contains(currentTabPage))
            {
                this.tabControl.SelectedTabPage = currentTabPage;
            }
            else
            {
                this.tabControl.SelectedTabPage = allPages[0];
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.classDetailsTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.classDetailsControl = new ClassDetailsView();
            this.realTimeTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.realTimeControl = new RealTimeForm();
            this.overviewTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.overviewControl = new OverviewControl();
            this.profilerTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.profilerControl = new InstanceComparisonView();
            this.nativeMemoryTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.nativeMemoryControl = new MemoryForm();
            this.callStackMethodsPage = new DevExpress.XtraTab.XtraTabPage();
            this.callStacksControl = new CallStacksControl();
            this.startTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.startControl = new StartControl();
            this.topPanel = new DevExpress.XtraEditors.PanelControl();
            this.appDomainsButton = new DevExpress.XtraEditors.SimpleButton();
            this.filterControlDisplayControl = new DevExpress.XtraEditors.PanelControl();
            this.runtimeComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.appDomainComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.toolFilterComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.snapshotComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.openApplicationDialog = new System.Windows.Forms.OpenFileDialog();
            this.tooltipController = new DevExpress.Utils.ToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.classDetailsTabPage.SuspendLayout();
            this.realTimeTabPage.SuspendLayout();
            this.overviewTabPage.SuspendLayout();
            this.profilerTabPage.SuspendLayout();
            this.nativeMemoryTabPage.SuspendLayout();
            this.callStackMethodsPage.SuspendLayout();
            this.startTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).BeginInit();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterControlDisplayControl)).BeginInit();
            this.filterControlDisplayControl.SuspendLayout();
            this.runtimeComboBox.Properties.BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            this.appDomainComboBox.Properties.BeginInit();
            this.toolFilterComboBox.Properties.BeginInit();
            this.snapshotComboBox.Properties.BeginInit();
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
            this.realTimeTabPage,
            this.overviewTabPage,
            this.classDetailsTabPage,
            this.profilerTabPage,
            this.nativeMemoryTabPage,
            this.callStackMethodsPage,
            this.startTabPage});
            // 
            // classDetailsTabPage
            // 
            this.classDetailsTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.classDetailsTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.classDetailsTabPage.Controls.Add(this.classDetailsControl);
            this.classDetailsTabPage.Name = "classDetailsTabPage";
            this.classDetailsTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.classDetailsTabPage.Size = new System.Drawing.Size(1142, 539);
            this.classDetailsTabPage.Text = "Class details";
            // 
            // classDetailsControl
            // 
            this.classDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classDetailsControl.Location = new System.Drawing.Point(7, 7);
            this.classDetailsControl.Name = "classDetailsControl";
            this.classDetailsControl.PageTitle = "Class Details";
            this.classDetailsControl.Size = new System.Drawing.Size(1128, 525);
            this.classDetailsControl.TabIndex = 0;
            // 
            // realTimeTabPage
            // 
            this.realTimeTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.realTimeTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.realTimeTabPage.Controls.Add(this.realTimeControl);
            this.realTimeTabPage.Name = "realTimeTabPage";
            this.realTimeTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.realTimeTabPage.Size = new System.Drawing.Size(1142, 539);
            this.realTimeTabPage.Text = "Real-time";
            // 
            // realTimeControl
            // 
            this.realTimeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.realTimeControl.Location = new System.Drawing.Point(7, 7);
            this.realTimeControl.Name = "realTimeControl";
            this.realTimeControl.Size = new System.Drawing.Size(1126, 522);
            this.realTimeControl.TabIndex = 0;
            // 
            // overviewTabPage
            // 
            this.overviewTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.overviewTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.overviewTabPage.Controls.Add(this.overviewControl);
            this.overviewTabPage.Name = "overviewTabPage";
            this.overviewTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.overviewTabPage.Size = new System.Drawing.Size(1142, 539);
            this.overviewTabPage.Text = "Overview";
            // 
            // overviewControl
            // 
            this.overviewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.overviewControl.Location = new System.Drawing.Point(7, 7);
            this.overviewControl.Name = "overviewControl";
            this.overviewControl.Size = new System.Drawing.Size(1128, 525);
            this.overviewControl.TabIndex = 0;
            // 
            // profilerTabPage
            // 
            this.profilerTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.profilerTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.profilerTabPage.Controls.Add(this.profilerControl);
            this.profilerTabPage.Name = "profilerTabPage";
            this.profilerTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.profilerTabPage.Size = new System.Drawing.Size(1142, 539);
            this.profilerTabPage.Text = "ProfilerPage";
            //
            // profilerControl
            //
            this.profilerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.profilerControl.Location = new System.Drawing.Point(7, 7);
            this.profilerControl.Name = "profilerControl";
            this.profilerControl.Size = new System.Drawing.Size(1126, 522);
            this.profilerControl.TabIndex = 0;
            // 
            // nativeMemoryTabPage
            // 
            this.nativeMemoryTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.nativeMemoryTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.nativeMemoryTabPage.Controls.Add(this.nativeMemoryControl);
            this.nativeMemoryTabPage.Name = "nativeMemoryTabPage";
            this.nativeMemoryTabPage.Padding = new System.Windows.Forms.Padding(7);
            this.nativeMemoryTabPage.Size = new System.Drawing.Size(1142, 539);
            this.nativeMemoryTabPage.Text = "Native memory";
            // 
            // nativeMemoryControl
            // 
            this.nativeMemoryControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nativeMemoryControl.Location = new System.Drawing.Point(7, 7);
            this.nativeMemoryControl.Name = "nativeMemoryControl";
            this.nativeMemoryControl.Size = new System.Drawing.Size(1126, 522);
            this.nativeMemoryControl.TabIndex = 8;
            // 
            // callStackMethodsPage
            // 
            this.callStackMethodsPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.callStackMethodsPage.Appearance.PageClient.Options.UseBackColor = true;
            this.callStackMethodsPage.Controls.Add(this.callStacksControl);
            this.callStackMethodsPage.Name = "callStackMethodsPage";
            this.callStackMethodsPage.Padding = new System.Windows.Forms.Padding(7);
            this.callStackMethodsPage.Size = new System.Drawing.Size(1142, 539);
            this.callStackMethodsPage.Text = "Call stacks/Methods";
            // 
            // callStacksControl
            // 
            this.callStacksControl.Mode = j.CallStackMode.Default;
            this.callStacksControl.Source = null;
            this.callStacksControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStacksControl.Location = new System.Drawing.Point(7, 7);
            this.callStacksControl.Name = "callStacksControl";
            this.callStacksControl.PageTitle = "Call stacks/Methods";
            this.callStacksControl.Size = new System.Drawing.Size(1126, 522);
            this.callStacksControl.TabIndex = 0;
            //
            // startTabPage
            // 
            this.startTabPage.Controls.Add(this.startControl);
            this.startTabPage.Name = "startTabPage";
            this.startTabPage.Size = new System.Drawing.Size(1142, 539);
            this.startTabPage.Text = "Start";
            // 
            // startControl
            // 
            this.startControl.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.startControl.Appearance.Options.UseBackColor = true;
            this.startControl.AutoScroll = true;
            this.startControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.startControl.Location = new System.Drawing.Point(0, 0);
            this.startControl.Name = "startControl";
            this.startControl.Size = new System.Drawing.Size(1140, 536);
            this.startControl.TabIndex = 1;
			//
			// topPanel
			//
            this.topPanel.Controls.Add(this.appDomainsButton);
            this.topPanel.Controls.Add(this.filterControlDisplayControl);
			this.topPanel.Controls.Add(this.toolFilterComboBox);
			this.topPanel.Controls.Add(this.label1);
			this.topPanel.Controls.Add(this.label2);
			this.topPanel.Controls.Add(this.snapshotComboBox);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(1148, 55);
			this.topPanel.TabIndex = 0;
            // 
            // appDomainsButton
            // 
            this.appDomainsButton.Image = ButtonImages.RowIcon16;
            this.appDomainsButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.appDomainsButton.Location = new System.Drawing.Point(659, 3);
            this.appDomainsButton.Name = "appDomainsButton";
            this.appDomainsButton.Size = new System.Drawing.Size(141, 23);
            this.appDomainsButton.TabIndex = 13;
            this.appDomainsButton.Text = "Runtimes/AppDomains";
            // 
            // filterControlDisplayControl
            //
            this.filterControlDisplayControl.Appearance.BackColor = System.Drawing.SystemColors.ControlLight;
            this.filterControlDisplayControl.Appearance.Options.UseBackColor = true;
            this.filterControlDisplayControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.filterControlDisplayControl.Controls.Add(this.runtimeComboBox);
            this.filterControlDisplayControl.Controls.Add(this.labelControl2);
            this.filterControlDisplayControl.Controls.Add(this.appDomainComboBox);
            this.filterControlDisplayControl.Controls.Add(this.labelControl1);
            this.filterControlDisplayControl.Location = new System.Drawing.Point(4, 25);
            this.filterControlDisplayControl.Name = "filterControlDisplayControl";
            this.filterControlDisplayControl.Size = new System.Drawing.Size(796, 25);
            this.filterControlDisplayControl.TabIndex = 11;
            this.filterControlDisplayControl.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // runtimeComboBox
            //
            this.runtimeComboBox.DataBindings.Add(new Binding("EditValue", this.bindingSource, "SelectedRuntime", true, DataSourceUpdateMode.OnPropertyChanged));
            this.runtimeComboBox.EditValue = "(all)";
            this.runtimeComboBox.Location = new System.Drawing.Point(97, 3);
            this.runtimeComboBox.Name = "runtimeComboBox";
            this.runtimeComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.runtimeComboBox.Properties.NullText = "(all)";
            this.runtimeComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.runtimeComboBox.Size = new System.Drawing.Size(216, 20);
            this.runtimeComboBox.TabIndex = 9;
            this.runtimeComboBox.DrawItem += new ListBoxDrawItemEventHandler(runtimeTypeComboBox_DrawItem);
            //
            // bindingSource
            //
            this.bindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);
            //
            // labelControl2
            //
            this.labelControl2.Location = new System.Drawing.Point(373, 6);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(58, 13);
            this.labelControl2.TabIndex = 6;
            this.labelControl2.Text = "AppDomain:";
            // 
            // appDomainComboBox
            //
            this.appDomainComboBox.DataBindings.Add(new Binding("EditValue", this.bindingSource, "SelectedAppDomain", true, DataSourceUpdateMode.OnPropertyChanged));
            this.appDomainComboBox.EditValue = "(all)";
            this.appDomainComboBox.Location = new System.Drawing.Point(437, 3);
            this.appDomainComboBox.Name = "appDomainComboBox";
            this.appDomainComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.appDomainComboBox.Properties.NullText = "(all)";
            this.appDomainComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.appDomainComboBox.Size = new System.Drawing.Size(216, 20);
            this.appDomainComboBox.TabIndex = 7;
            this.appDomainComboBox.DrawItem += new ListBoxDrawItemEventHandler(runtimeTypeComboBox_DrawItem);
            //
            // labelControl1
            //
            this.labelControl1.Location = new System.Drawing.Point(14, 6);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(66, 13);
            this.labelControl1.TabIndex = 8;
            this.labelControl1.Text = ".NET runtime:";
            // 
            // toolFilterComboBox
            //
            this.toolFilterComboBox.DataBindings.Add(new Binding("EditValue", this.bindingSource, "ComparisonSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
            this.toolFilterComboBox.Location = new System.Drawing.Point(441, 4);
            this.toolFilterComboBox.Name = "toolFilterComboBox";
            this.toolFilterComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.toolFilterComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.toolFilterComboBox.Size = new System.Drawing.Size(216, 20);
            this.toolFilterComboBox.TabIndex = 5;
			// 
			// label1
			//
			this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(325, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(114, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Comparison snapshot:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(8, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(84, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "Show snapshot:";
			// 
			// snapshotComboBox
			//
            this.snapshotComboBox.DataBindings.Add(new Binding("EditValue", this.bindingSource, "SelectedSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
            this.snapshotComboBox.Location = new System.Drawing.Point(101, 4);
            this.snapshotComboBox.Name = "snapshotComboBox";
            this.snapshotComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.snapshotComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.snapshotComboBox.Size = new System.Drawing.Size(216, 20);
            this.snapshotComboBox.TabIndex = 4;
			// 
			// openApplicationDialog
			// 
			this.openApplicationDialog.DefaultExt = "exe";
			this.openApplicationDialog.Filter = ".NET Application|*.exe";
			this.openApplicationDialog.Title = "Profile Application";
			// 
			// ProfilerView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.topPanel);
            this.Name = "ProfilerView";
            this.Size = new System.Drawing.Size(1148, 620);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.classDetailsTabPage.ResumeLayout(false);
            this.realTimeTabPage.ResumeLayout(false);
            this.overviewTabPage.ResumeLayout(false);
            this.profilerTabPage.ResumeLayout(false);
            this.nativeMemoryTabPage.ResumeLayout(false);
            this.callStackMethodsPage.ResumeLayout(false);
            this.startTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterControlDisplayControl)).EndInit();
            this.filterControlDisplayControl.ResumeLayout(false);
            this.filterControlDisplayControl.PerformLayout();
            this.runtimeComboBox.Properties.EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            this.appDomainComboBox.Properties.EndInit();
            this.toolFilterComboBox.Properties.EndInit();
            this.snapshotComboBox.Properties.EndInit();
			this.ResumeLayout(false);
		}

        /// <summary>
        /// Splits on both backslash and slash and rejoins with Path.DirectorySeparatorChar, keeping
        /// the first part and the last two parts with "..." between them when anything would be
        /// dropped; a null argument fails at Split.
        /// </summary>
        public static string ShortenPath(string actualName) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            char[] sep = new char[] { '\\', '/' };
            string[] pathParts = actualName.Split(sep);

            int i = 0;
            for( ; i < pathParts.Length; i++)
            {
                if (i > 0)
                    sb.Append(System.IO.Path.DirectorySeparatorChar);

                sb.Append(pathParts[i]);
                // The check reads pathParts[0], not the current part: when the path starts with a
                // separator the first part is empty, the loop never breaks, and every part is
                // copied unshortened with i ending at Length.
                if (pathParts[0].Length > 0)
                {
                    i++;
                    break;
                }
            }
            // Example with a backslash separator: "C:\a\b\c\d.txt" gives 5 parts and i is 1; 3 >
            // 1, so the result is "C:\...\c\d.txt". With "C:\a\b" (3 parts) 1 > 1 fails and the
            // else branch gives "C:\a\b".
            if (pathParts.Length - 2 > i)
            {
                sb.Append(System.IO.Path.DirectorySeparatorChar);
                sb.Append("...");
                
                for (int j = pathParts.Length - 2; j < pathParts.Length; j++)
                {
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append(pathParts[j]);
                }
            }
            else
            {
                // Copies the remaining parts unchanged; for an empty input nothing is left and ""
                // is returned.
                while (i < pathParts.Length)
                {
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append(pathParts[i]);
                    ++i;
                }
            }

            return sb.ToString();
        }

        private void Application_UpdatedNavigatedSnapshotGroup(object sender, EventArgs e) {
            UpdateInterface();
            // When a session exists but no primary snapshot is selected and no modification is in
            // progress, the page-visited notification is sent through the presenter's work queue
            // instead of inline.
            if (!this.comparison.IsModifying && this.comparison.PrimarySession != null && this.comparison.PrimarySnapshot == SnapshotHeader.Empty)
            {
                this.Presenter.WorkQueue.Enqueue(new WaitCallback(AsyncSendPageVisitedNotification), null);
            }
        }

        private void AsyncSendPageVisitedNotification(object state)
        {
            this.Presenter.SendPageVisitedNotification();
        }

        private void DefaultSettings_SettingsChanged(object sender, EventArgs e)
        {
            UpdateInterface();
        }

        /// <summary>
        /// Shared by the runtime and AppDomain editors: only SnapshotItem entries that are not live
        /// are greyed; other items keep their default colour.
        /// </summary>
        private void runtimeTypeComboBox_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            SnapshotItem item = e.Item as SnapshotItem;

            if (item != null && !item.IsLiveSnapshot)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;
            }
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            Size s = this.filterControlDisplayControl.ClientSize;
            // One is subtracted from each size because a one-pixel rectangle outline covers width
            // + 1 pixels, which would clip the right and bottom edges.
            e.Graphics.DrawRectangle(SystemPens.Window, new Rectangle(0, 0, s.Width - 1, s.Height - 1));
        }

        /// <summary>
        /// Does nothing while no command host is set.
        /// </summary>
        public void ShowCommand(j.ProfilingCommand command)
        {
            if (this.host != null)
            {
                this.host.ExecuteCommand(command);
            }
        }

        public event ProcessUICommandEventHandler ProcessUICommand;

        public event UpdateUICommandEventHandler UpdateUICommand;

        /// <summary>
        /// Null until a host is assigned.
        /// </summary>
        public UICommandBindingCollection Commands
        {
            get
            {
                if (this.host == null)
                    return null;
                else
                    return this.host.Commands;
            }
        }

        StartPagePresenterBase IProfilerView.Navigator
        {
            get
            {
                return this.startPresenter;
            }
        }

        ProfilingCommands IProfilerView.ProfilingCommands
        {
            get
            {
                if (this.host == null)
                    return null;
                else
                    return this.host.ToolTip;
            }
        }

        SummaryPresenterBase IProfilerView.Toolbar
        {
            get { return this.summaryPresenter; }
        }

        StatusBinderBase IProfilerView.Status
        {
            get {
                return this.instanceTipSource;
            }
        }

        /// <summary>
        /// Forwards subscriptions to the host, so Host must be set before anyone subscribes or
        /// unsubscribes.
        /// </summary>
        event EventHandler IProfilerView.CommandsChanged
        {
            add
            {
                this.host.CommandsChanged += value;
            }
            remove
            {
                this.host.CommandsChanged -= value;
            }
        }

        /// <summary>
        /// Returns true only when some subscriber marked the arguments Handled; with no subscribers
        /// the command is reported unhandled.
        /// </summary>
        bool IUICommandListener.ProcessCommand(UICommand command, CommandState state)
        {
            if (this.ProcessUICommand != null)
            {
                ProcessUICommandEventArgs args = new ProcessUICommandEventArgs(command, state);
                this.ProcessUICommand(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return false;
        }

        bool IUICommandListener.UpdateCommand(UICommand command, CommandUpdater updater)
        {
            if (this.UpdateUICommand != null)
            {
                UpdateUICommandEventArgs args = new UpdateUICommandEventArgs(command, updater);
                this.UpdateUICommand(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards to the two type views and the overview control; HideView mirrors this.
        /// </summary>
        public void ShowView()
        {
            this.profilerControl.typeView.ShowView();
            this.classDetailsControl.typeView.ShowView();
            this.overviewControl.ShowView();
        }

        public void HideView()
        {
            this.profilerControl.typeView.HideView();
            this.classDetailsControl.typeView.HideView();
            this.overviewControl.HideView();
        }

		/// <summary>
		/// BeginInvoke needs a window handle, so nothing is queued before one exists;
		/// OnHandleCreated covers that case, and exceptions other than fatal ones are ignored.
		/// </summary>
		internal void QueueRefresh()
		{
			if (this.IsHandleCreated)
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(UpdateInterface));
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
						throw;
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			// Queues the first refresh through the message loop once the handle exists.
			QueueRefresh();
		}
	}
}
