/*
 * Hosts the tabbed view of a snapshot comparison and keeps its set of tab pages in step with the
 * session and the default settings. LoadSession must run before the control loads: it stores the
 * presenter and comparison, and OnLoad uses them to subscribe to change events and select the
 * initial snapshots. Every comparison, real-time or settings change funnels into UpdateTabPages,
 * which rebuilds the page list only when it differs. Commands from child views go through a shared
 * router and binder, and RunCommand passes requests on to the Host when one is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

using App.Core;

namespace App.MemoryComparison
{
	/// <summary>
	/// Tabbed view that presents a snapshot comparison.
	/// </summary>
	public class ProfilerForm : ComparisonControlBase, GaltaVan.UI.IUICommandListener, IComparisonView, ICommandRunner
	{
		private ProfilerComparison m_Comparison;
		private ProfilerHost m_Host;
		private XtraTabControl m_TabControl;
		internal OverviewControl OverviewView;
		private XtraTabPage m_RealTimePage;
		private XtraTabPage m_NativeMemoryPage;
		private XtraTabPage m_ProfilerPage;
		private XtraTabPage m_ClassDetailsPage;
		private PanelControl m_TopPanel;
		private Label m_ComparisonSnapshotLabel;
		private Label m_ShowSnapshotLabel;
		private OpenFileDialog m_OpenFileDialog;
		private XtraTabPage m_CallStackPage;
		private XtraTabPage m_OverviewPage;
		internal ClassDetailsControl ClassDetailsView;
		internal CallStackControl CallStackView;
		internal RealTimeControl RealTimeView;
		internal ProfilerControl ProfilerView;
		internal MemoryUsageView NativeMemoryView;
		private IContainer components;
		private ComboBoxEdit m_SnapshotCombo;
		private ComboBoxEdit m_ComparisonSnapshotCombo;
		private ComboBoxEdit m_RuntimeCombo;
		private LabelControl m_RuntimeLabel;
		private ComboBoxEdit m_AppDomainCombo;
		private LabelControl m_AppDomainLabel;
		private BindingSource m_SelectionBindingSource;
		private ProfilerPresenter m_ProfilerPresenter;
		private PanelControl m_RuntimePanel;
		internal DevExpress.Utils.ToolTipController ToolTipController;
		private SimpleButton m_RuntimesButton;
		private XtraTabPage m_StartPage;
		private StartControl m_StartControl;
		private StartControl.PageBinder m_StartPageBinder;
		private XtraTabPage m_SummaryPage;
		private SummaryControl.PageBinder m_SummaryPageBinder;
		private CommandRouter m_CommandRouter;
		private CommandSourceBinder m_CommandSourceBinder;
		private ProfileContext m_Profile;

		/// <summary>
		/// Starts non-null and the StartInfo setter rejects null, so the pass-through properties
		/// below can dereference it without checks.
		/// </summary>
		private ProfileProcessStartInfo m_StartInfo = new ProfileProcessStartInfo();

		/// <summary>
		/// Child views get their command wiring only after InitializeComponent has created them and
		/// the tooltip controller they share.
		/// </summary>
		public ProfilerForm()
		{
			this.InitializeComponent();
			this.m_CommandRouter = new CommandRouter(this.ToolTipController);
			this.m_CommandSourceBinder = new CommandSourceBinder(this.ToolTipController);
			this.OverviewView.InitializeCommands(this.m_CommandRouter, this.ToolTipController);
			this.ClassDetailsView.InitializeCommands(this.m_CommandRouter, this.m_CommandSourceBinder, this.ToolTipController);
			this.ProfilerView.InitializeCommands(this.m_CommandSourceBinder, this.ToolTipController);
			this.m_StartPageBinder = new StartControl.PageBinder(this, this.m_StartControl);
			// The start control now belongs to the page binder, so the field is cleared. The
			// summary binder is built with no control.
			this.m_StartControl = null;
			this.m_SummaryPageBinder = new SummaryControl.PageBinder(this, null);
		}

		/// <summary>
		/// Gives each child view a binder for its own tab page. The profile is also kept so that
		/// Start and Summary pages created later by UpdateTabPages can be bound the same way.
		/// </summary>
		internal void BindProfile(ProfileContext profile)
		{
			this.m_Profile = profile;
			TabPageBinder profilerBinder = new TabPageBinder(this.m_TabControl, this.m_ProfilerPage, profile);
			this.ProfilerView.BindTabPage(profilerBinder);
			TabPageBinder classDetailsBinder = new TabPageBinder(this.m_TabControl, this.m_ClassDetailsPage, profile);
			this.ClassDetailsView.BindTabPage(classDetailsBinder);
			this.RealTimeView.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_RealTimePage, profile));
			this.NativeMemoryView.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_NativeMemoryPage, profile));
			this.OverviewView.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_OverviewPage, profile));
			this.CallStackView.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_CallStackPage, profile));
			// The Start page can be null here once UpdateTabPages has dropped it.
			if (this.m_StartPage != null)
			{
				this.m_StartPageBinder.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_StartPage, profile));
			}
		}

		/// <summary>
		/// Must run before OnLoad, which reads Presenter and m_Comparison. The selection model
		/// binds the snapshot, runtime and AppDomain selectors to the presenter.
		/// </summary>
		internal void LoadSession(ProfilerPresenter2 presenter)
		{
			this.Presenter = presenter;
			this.m_Comparison = presenter.Comparison;
			this.m_ProfilerPresenter = new ProfilerPresenter(this.Presenter, new SelectionModel(
				this.m_SnapshotCombo, this.m_ComparisonSnapshotCombo, this.m_RuntimesButton, this.m_RuntimePanel,
				this.m_RuntimeCombo, this.m_AppDomainCombo, this.m_AppDomainLabel, this.m_SelectionBindingSource));
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// Scaling can happen before LoadSession has created the presenter.
			if (this.m_ProfilerPresenter != null)
			{
				this.m_ProfilerPresenter.ScaleControls(factor, specified);
			}
		}

		private void OnCollectRealTimeChanged(object sender, EventArgs e)
		{
			this.UpdateTabPages();
		}

		public ProfilerHost Host
		{
			get { return this.m_Host; }
			set { this.m_Host = value; }
		}

		/// <summary>
		/// Subscribes to settings, comparison and real-time changes before building the pages, then
		/// asks the presenter to select the snapshots the comparison already holds.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings.SettingsChanged += new EventHandler(this.OnDefaultSettingsChanged);
			this.Presenter.ComparisonChanged += new EventHandler(this.OnComparisonChanged);
			this.Presenter.CollectRealTimeChanged += new EventHandler(this.OnCollectRealTimeChanged);
			this.UpdateTabPages();
			this.m_TabControl.Visible = true;
			this.Presenter.SelectSnapshots(this.m_Comparison.PrimarySnapshot, this.m_Comparison.ComparisonSnapshot,
				this.m_Comparison.ComparisonRuntime, this.m_Comparison.ComparisonAppDomain);
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
		}

		/// <summary>
		/// Only pages still inside the tab control are disposed with it. The call-stack and
		/// real-time pages can be left out by UpdateTabPages, so they are disposed here when they
		/// have no parent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				if (this.m_ProfilerPresenter != null)
				{
					this.m_ProfilerPresenter.Dispose();
				}
				// Removes the subscription that OnLoad made to the default settings, so the
				// settings object no longer calls back into a disposed control.
				if (this.Presenter != null)
				{
					((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings.SettingsChanged -= new EventHandler(this.OnDefaultSettingsChanged);
				}
				if (this.m_CommandRouter != null)
				{
					this.m_CommandRouter.Dispose();
				}
				if (this.m_CommandSourceBinder != null)
				{
					this.m_CommandSourceBinder.Dispose();
				}
				if (this.m_CallStackPage.Parent == null)
				{
					this.m_CallStackPage.Dispose();
				}
				if (this.m_RealTimePage.Parent == null)
				{
					this.m_RealTimePage.Dispose();
				}
				if (this.Presenter != null)
				{
					this.Presenter.Dispose();
				}
				this.Presenter = null;
			}
			base.Dispose(disposing);
		}

		public ProfilingType ProfilingType
		{
			get { return this.m_StartInfo.ProfilingType; }
		}

		public string ProfilingName
		{
			get { return this.m_StartInfo.ProfilingName; }
		}

		public ProfileProcessStartInfo StartInfo
		{
			get { return this.m_StartInfo; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Cannot set a null ProfileProcessStartInfo.");
				}
				this.m_StartInfo = value;
			}
		}

		public string ProgramArguments
		{
			get { return this.m_StartInfo.ProgramArguments; }
			set { this.m_StartInfo.ProgramArguments = value; }
		}

		public string WorkingDirectory
		{
			get { return this.m_StartInfo.WorkingDirectory; }
			set { this.m_StartInfo.WorkingDirectory = value; }
		}

		public string RequestUrl
		{
			get { return this.m_StartInfo.RequestUrl; }
			set { this.m_StartInfo.RequestUrl = value; }
		}

		/// <summary>
		/// Builds the page list in a fixed order: Start and Summary when their binders are visible,
		/// then Overview, Class details and Profiler, then Call stacks when allowed, then Native
		/// memory, then Real-time when enabled. Overview is always added, so pages[0] always
		/// exists.
		/// </summary>
		private void UpdateTabPages()
		{
			bool collectRealTime;
			// A loaded session decides real-time collection; with no session the default settings
			// decide it.
			if (this.m_Comparison.PrimarySession != null)
			{
				collectRealTime = this.m_Comparison.PrimarySession.CollectRealTime;
			}
			else
			{
				collectRealTime = ((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings.CollectRealTime;
			}

			List<Control> removedPages = new List<Control>();
			List<XtraTabPage> pages = new List<XtraTabPage>();

			if (this.m_StartPageBinder.IsVisible)
			{
				if (this.m_StartPage == null)
				{
					this.m_StartPage = new XtraTabPage();
					this.m_StartPage.Text = "Start";
					this.m_StartPage.Controls.Add(this.m_StartPageBinder.Control);
					this.m_StartPageBinder.Control.Dock = DockStyle.Fill;
					this.m_StartPageBinder.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_StartPage, this.m_Profile));
				}
			}
			else
			{
				// Dropped pages first give their control back to the binder, so disposing the page
				// later does not dispose that control.
				if (this.m_StartPage != null)
				{
					this.m_StartPage.Controls.Remove(this.m_StartPageBinder.Control);
					removedPages.Add(this.m_StartPage);
				}
				this.m_StartPage = null;
			}

			if (this.m_SummaryPageBinder.IsVisible)
			{
				if (this.m_SummaryPage == null)
				{
					this.m_SummaryPage = new XtraTabPage();
					this.m_SummaryPage.Text = "Summary";
					this.m_SummaryPage.Controls.Add(this.m_SummaryPageBinder.Control);
					this.m_SummaryPageBinder.Control.Dock = DockStyle.Fill;
					this.m_SummaryPageBinder.BindTabPage(new TabPageBinder(this.m_TabControl, this.m_SummaryPage, this.m_Profile));
				}
			}
			else
			{
				if (this.m_SummaryPage != null)
				{
					this.m_SummaryPage.Controls.Remove(this.m_SummaryPageBinder.Control);
					removedPages.Add(this.m_SummaryPage);
				}
				this.m_SummaryPage = null;
			}

			if (this.m_StartPage != null)
			{
				pages.Add(this.m_StartPage);
			}
			if (this.m_SummaryPage != null)
			{
				pages.Add(this.m_SummaryPage);
			}
			pages.Add(this.m_OverviewPage);
			pages.Add(this.m_ClassDetailsPage);
			pages.Add(this.m_ProfilerPage);

			bool showCallStacks;
			// With no session, call stacks are shown only when allocation call stacks are on and
			// native profiling is off.
			if (this.m_Comparison.PrimarySession != null)
			{
				showCallStacks = this.m_Comparison.HasComparisonCallStacks;
			}
			else
			{
				SessionSettings settings = ((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings;
				showCallStacks = settings.EnableAllocationCallStacks && !settings.EnableNativeProfiling;
			}
			if (showCallStacks)
			{
				pages.Add(this.m_CallStackPage);
			}
			pages.Add(this.m_NativeMemoryPage);
			if (collectRealTime)
			{
				pages.Add(this.m_RealTimePage);
			}

			// Tabs are rebuilt only when the count or order differs. For example, switching
			// real-time collection off drops the last entry, so the counts differ and the tabs are
			// rebuilt.
			XtraTabPage selectedPage = this.m_TabControl.SelectedTabPage;
			bool pagesChanged = true;
			if (pages.Count == this.m_TabControl.TabPages.Count)
			{
				pagesChanged = false;
				for (int index = 0; index < pages.Count; index++)
				{
					if (pages[index] != this.m_TabControl.TabPages[index])
					{
						pagesChanged = true;
						break;
					}
				}
			}

			if (pagesChanged || removedPages.Count > 0)
			{
				// Hiding the tab control and suspending layout while clearing and refilling it
				// keeps it from redrawing in between.
				this.m_TabControl.Visible = false;
				this.m_TabControl.SuspendLayout();
				this.m_TabControl.TabPages.Clear();
				this.m_TabControl.TabPages.AddRange(pages.ToArray());
				this.m_TabControl.ResumeLayout();
				this.m_TabControl.Visible = true;
				// Removed pages are disposed only after they have left the tab control.
				foreach (Control removedPage in removedPages)
				{
					removedPage.Dispose();
				}
			}

			// Keeps the user's tab when it survives the rebuild, otherwise falls back to the first
			// page.
			if (pages.Contains(selectedPage))
			{
				this.m_TabControl.SelectedTabPage = selectedPage;
			}
			else
			{
				this.m_TabControl.SelectedTabPage = pages[0];
			}
		}

		/// <summary>
		/// Designer layout. Every page, Start included, is added here in one order; UpdateTabPages
		/// later sets the real set and order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.m_TabControl = new XtraTabControl();
			this.m_ClassDetailsPage = new XtraTabPage();
			this.ClassDetailsView = new ClassDetailsControl();
			this.m_RealTimePage = new XtraTabPage();
			this.RealTimeView = new RealTimeControl();
			this.m_OverviewPage = new XtraTabPage();
			this.OverviewView = new OverviewControl();
			this.m_ProfilerPage = new XtraTabPage();
			this.ProfilerView = new ProfilerControl();
			this.m_NativeMemoryPage = new XtraTabPage();
			this.NativeMemoryView = new MemoryUsageView();
			this.m_CallStackPage = new XtraTabPage();
			this.CallStackView = new CallStackControl();
			this.m_StartPage = new XtraTabPage();
			this.m_StartControl = new StartControl();
			this.m_TopPanel = new PanelControl();
			this.m_RuntimesButton = new SimpleButton();
			this.m_RuntimePanel = new PanelControl();
			this.m_RuntimeCombo = new ComboBoxEdit();
			this.m_SelectionBindingSource = new BindingSource(this.components);
			this.m_AppDomainLabel = new LabelControl();
			this.m_AppDomainCombo = new ComboBoxEdit();
			this.m_RuntimeLabel = new LabelControl();
			this.m_ComparisonSnapshotCombo = new ComboBoxEdit();
			this.m_ComparisonSnapshotLabel = new Label();
			this.m_ShowSnapshotLabel = new Label();
			this.m_SnapshotCombo = new ComboBoxEdit();
			this.m_OpenFileDialog = new OpenFileDialog();
			this.ToolTipController = new DevExpress.Utils.ToolTipController(this.components);
			((ISupportInitialize)this.m_TabControl).BeginInit();
			this.m_TabControl.SuspendLayout();
			this.m_ClassDetailsPage.SuspendLayout();
			this.m_RealTimePage.SuspendLayout();
			this.m_OverviewPage.SuspendLayout();
			this.m_ProfilerPage.SuspendLayout();
			this.m_NativeMemoryPage.SuspendLayout();
			this.m_CallStackPage.SuspendLayout();
			this.m_StartPage.SuspendLayout();
			((ISupportInitialize)this.m_TopPanel).BeginInit();
			this.m_TopPanel.SuspendLayout();
			((ISupportInitialize)this.m_RuntimePanel).BeginInit();
			this.m_RuntimePanel.SuspendLayout();
			((ISupportInitialize)this.m_RuntimeCombo.Properties).BeginInit();
			((ISupportInitialize)this.m_SelectionBindingSource).BeginInit();
			((ISupportInitialize)this.m_AppDomainCombo.Properties).BeginInit();
			((ISupportInitialize)this.m_ComparisonSnapshotCombo.Properties).BeginInit();
			((ISupportInitialize)this.m_SnapshotCombo.Properties).BeginInit();
			this.SuspendLayout();
			// 
			// m_TabControl
			// 
			this.m_TabControl.Dock = DockStyle.Fill;
			this.m_TabControl.Location = new Point(0, 55);
			this.m_TabControl.Name = "m_TabControl";
			this.m_TabControl.SelectedTabPage = null;
			this.m_TabControl.Size = new Size(1148, 565);
			this.m_TabControl.TabIndex = 1;
			this.m_TabControl.TabPages.AddRange(new XtraTabPage[] {
				this.m_RealTimePage,
				this.m_OverviewPage,
				this.m_ClassDetailsPage,
				this.m_ProfilerPage,
				this.m_NativeMemoryPage,
				this.m_CallStackPage,
				this.m_StartPage});
			// 
			// m_ClassDetailsPage
			// 
			this.m_ClassDetailsPage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_ClassDetailsPage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_ClassDetailsPage.Controls.Add(this.ClassDetailsView);
			this.m_ClassDetailsPage.Name = "m_ClassDetailsPage";
			this.m_ClassDetailsPage.Padding = new System.Windows.Forms.Padding(7);
			this.m_ClassDetailsPage.Size = new Size(1142, 539);
			this.m_ClassDetailsPage.Text = "Class details";
			// 
			// ClassDetailsView
			// 
			this.ClassDetailsView.Dock = DockStyle.Fill;
			this.ClassDetailsView.Location = new Point(7, 7);
			this.ClassDetailsView.Name = "ClassDetailsView";
			this.ClassDetailsView.Title = "Class Details";
			this.ClassDetailsView.Size = new Size(1128, 525);
			this.ClassDetailsView.TabIndex = 0;
			// 
			// m_RealTimePage
			// 
			this.m_RealTimePage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_RealTimePage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_RealTimePage.Controls.Add(this.RealTimeView);
			this.m_RealTimePage.Name = "m_RealTimePage";
			this.m_RealTimePage.Padding = new System.Windows.Forms.Padding(7);
			this.m_RealTimePage.Size = new Size(1142, 539);
			this.m_RealTimePage.Text = "Real-time";
			// 
			// RealTimeView
			// 
			this.RealTimeView.Dock = DockStyle.Fill;
			this.RealTimeView.Location = new Point(7, 7);
			this.RealTimeView.Name = "RealTimeView";
			this.RealTimeView.Size = new Size(1126, 522);
			this.RealTimeView.TabIndex = 0;
			// 
			// m_OverviewPage
			// 
			this.m_OverviewPage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_OverviewPage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_OverviewPage.Controls.Add(this.OverviewView);
			this.m_OverviewPage.Name = "m_OverviewPage";
			this.m_OverviewPage.Padding = new System.Windows.Forms.Padding(7);
			this.m_OverviewPage.Size = new Size(1142, 539);
			this.m_OverviewPage.Text = "Overview";
			// 
			// OverviewView
			// 
			this.OverviewView.Dock = DockStyle.Fill;
			this.OverviewView.Location = new Point(7, 7);
			this.OverviewView.Name = "OverviewView";
			this.OverviewView.Size = new Size(1128, 525);
			this.OverviewView.TabIndex = 0;
			// 
			// m_ProfilerPage
			// 
			this.m_ProfilerPage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_ProfilerPage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_ProfilerPage.Controls.Add(this.ProfilerView);
			this.m_ProfilerPage.Name = "m_ProfilerPage";
			this.m_ProfilerPage.Padding = new System.Windows.Forms.Padding(7);
			this.m_ProfilerPage.Size = new Size(1142, 539);
			this.m_ProfilerPage.Text = "ProfilerPage";
			// 
			// ProfilerView
			// 
			this.ProfilerView.Dock = DockStyle.Fill;
			this.ProfilerView.Location = new Point(7, 7);
			this.ProfilerView.Name = "ProfilerView";
			this.ProfilerView.Size = new Size(1126, 522);
			this.ProfilerView.TabIndex = 0;
			// 
			// m_NativeMemoryPage
			// 
			this.m_NativeMemoryPage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_NativeMemoryPage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_NativeMemoryPage.Controls.Add(this.NativeMemoryView);
			this.m_NativeMemoryPage.Name = "m_NativeMemoryPage";
			this.m_NativeMemoryPage.Padding = new System.Windows.Forms.Padding(7);
			this.m_NativeMemoryPage.Size = new Size(1142, 539);
			this.m_NativeMemoryPage.Text = "Native memory";
			// 
			// NativeMemoryView
			// 
			this.NativeMemoryView.Dock = DockStyle.Fill;
			this.NativeMemoryView.Location = new Point(7, 7);
			this.NativeMemoryView.Name = "NativeMemoryView";
			this.NativeMemoryView.Size = new Size(1126, 522);
			this.NativeMemoryView.TabIndex = 8;
			// 
			// m_CallStackPage
			// 
			this.m_CallStackPage.Appearance.PageClient.BackColor = SystemColors.Control;
			this.m_CallStackPage.Appearance.PageClient.Options.UseBackColor = true;
			this.m_CallStackPage.Controls.Add(this.CallStackView);
			this.m_CallStackPage.Name = "m_CallStackPage";
			this.m_CallStackPage.Padding = new System.Windows.Forms.Padding(7);
			this.m_CallStackPage.Size = new Size(1142, 539);
			this.m_CallStackPage.Text = "Call stacks/Methods";
			// 
			// CallStackView
			// 
			this.CallStackView.ViewMode = CallStackViewMode.Default;
			this.CallStackView.Filter = null;
			this.CallStackView.Dock = DockStyle.Fill;
			this.CallStackView.Location = new Point(7, 7);
			this.CallStackView.Name = "CallStackView";
			this.CallStackView.Title = "Call stacks/Methods";
			this.CallStackView.Size = new Size(1126, 522);
			this.CallStackView.TabIndex = 0;
			// 
			// m_StartPage
			// 
			this.m_StartPage.Controls.Add(this.m_StartControl);
			this.m_StartPage.Name = "m_StartPage";
			this.m_StartPage.Size = new Size(1142, 539);
			this.m_StartPage.Text = "Start";
			// 
			// m_StartControl
			// 
			this.m_StartControl.Appearance.BackColor = SystemColors.Window;
			this.m_StartControl.Appearance.Options.UseBackColor = true;
			this.m_StartControl.AutoScroll = true;
			this.m_StartControl.Dock = DockStyle.Fill;
			this.m_StartControl.Location = new Point(0, 0);
			this.m_StartControl.Name = "m_StartControl";
			this.m_StartControl.Size = new Size(1140, 536);
			this.m_StartControl.TabIndex = 1;
			// 
			// m_TopPanel
			// 
			this.m_TopPanel.Controls.Add(this.m_RuntimesButton);
			this.m_TopPanel.Controls.Add(this.m_RuntimePanel);
			this.m_TopPanel.Controls.Add(this.m_ComparisonSnapshotCombo);
			this.m_TopPanel.Controls.Add(this.m_ComparisonSnapshotLabel);
			this.m_TopPanel.Controls.Add(this.m_ShowSnapshotLabel);
			this.m_TopPanel.Controls.Add(this.m_SnapshotCombo);
			this.m_TopPanel.Dock = DockStyle.Top;
			this.m_TopPanel.Location = new Point(0, 0);
			this.m_TopPanel.Name = "m_TopPanel";
			this.m_TopPanel.Size = new Size(1148, 55);
			this.m_TopPanel.TabIndex = 0;
			// 
			// m_RuntimesButton
			// 
			this.m_RuntimesButton.Image = (Image)UiStrings.RuntimesImage;
			this.m_RuntimesButton.ImageLocation = ImageLocation.MiddleRight;
			this.m_RuntimesButton.Location = new Point(659, 3);
			this.m_RuntimesButton.Name = "m_RuntimesButton";
			this.m_RuntimesButton.Size = new Size(141, 23);
			this.m_RuntimesButton.TabIndex = 13;
			this.m_RuntimesButton.Text = "Runtimes/AppDomains";
			// 
			// m_RuntimePanel
			// 
			this.m_RuntimePanel.Appearance.BackColor = SystemColors.ControlLight;
			this.m_RuntimePanel.Appearance.Options.UseBackColor = true;
			this.m_RuntimePanel.BorderStyle = BorderStyles.NoBorder;
			this.m_RuntimePanel.Controls.Add(this.m_RuntimeCombo);
			this.m_RuntimePanel.Controls.Add(this.m_AppDomainLabel);
			this.m_RuntimePanel.Controls.Add(this.m_AppDomainCombo);
			this.m_RuntimePanel.Controls.Add(this.m_RuntimeLabel);
			this.m_RuntimePanel.Location = new Point(4, 25);
			this.m_RuntimePanel.Name = "m_RuntimePanel";
			this.m_RuntimePanel.Size = new Size(796, 25);
			this.m_RuntimePanel.TabIndex = 11;
			this.m_RuntimePanel.Paint += new PaintEventHandler(this.OnRuntimePanelPaint);
			// 
			// m_RuntimeCombo
			// 
			this.m_RuntimeCombo.DataBindings.Add(new Binding("EditValue", this.m_SelectionBindingSource, "SelectedRuntime", true, DataSourceUpdateMode.OnPropertyChanged));
			this.m_RuntimeCombo.EditValue = "(all)";
			this.m_RuntimeCombo.Location = new Point(97, 3);
			this.m_RuntimeCombo.Name = "m_RuntimeCombo";
			this.m_RuntimeCombo.Properties.Buttons.AddRange(new EditorButton[] {
				new EditorButton(ButtonPredefines.Combo)});
			this.m_RuntimeCombo.Properties.NullText = "(all)";
			this.m_RuntimeCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.m_RuntimeCombo.Size = new Size(216, 20);
			this.m_RuntimeCombo.TabIndex = 9;
			this.m_RuntimeCombo.DrawItem += new ListBoxDrawItemEventHandler(this.OnComboDrawItem);
			// 
			// m_SelectionBindingSource
			// 
			this.m_SelectionBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.SnapshotSelection);
			// 
			// m_AppDomainLabel
			// 
			this.m_AppDomainLabel.Location = new Point(373, 6);
			this.m_AppDomainLabel.Name = "m_AppDomainLabel";
			this.m_AppDomainLabel.Size = new Size(58, 13);
			this.m_AppDomainLabel.TabIndex = 6;
			this.m_AppDomainLabel.Text = "AppDomain:";
			// 
			// m_AppDomainCombo
			// 
			this.m_AppDomainCombo.DataBindings.Add(new Binding("EditValue", this.m_SelectionBindingSource, "SelectedAppDomain", true, DataSourceUpdateMode.OnPropertyChanged));
			this.m_AppDomainCombo.EditValue = "(all)";
			this.m_AppDomainCombo.Location = new Point(437, 3);
			this.m_AppDomainCombo.Name = "m_AppDomainCombo";
			this.m_AppDomainCombo.Properties.Buttons.AddRange(new EditorButton[] {
				new EditorButton(ButtonPredefines.Combo)});
			this.m_AppDomainCombo.Properties.NullText = "(all)";
			this.m_AppDomainCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.m_AppDomainCombo.Size = new Size(216, 20);
			this.m_AppDomainCombo.TabIndex = 7;
			this.m_AppDomainCombo.DrawItem += new ListBoxDrawItemEventHandler(this.OnComboDrawItem);
			// 
			// m_RuntimeLabel
			// 
			this.m_RuntimeLabel.Location = new Point(14, 6);
			this.m_RuntimeLabel.Name = "m_RuntimeLabel";
			this.m_RuntimeLabel.Size = new Size(66, 13);
			this.m_RuntimeLabel.TabIndex = 8;
			this.m_RuntimeLabel.Text = ".NET runtime:";
			// 
			// m_ComparisonSnapshotCombo
			// 
			this.m_ComparisonSnapshotCombo.DataBindings.Add(new Binding("EditValue", this.m_SelectionBindingSource, "ComparisonSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
			this.m_ComparisonSnapshotCombo.Location = new Point(441, 4);
			this.m_ComparisonSnapshotCombo.Name = "m_ComparisonSnapshotCombo";
			this.m_ComparisonSnapshotCombo.Properties.Buttons.AddRange(new EditorButton[] {
				new EditorButton(ButtonPredefines.Combo)});
			this.m_ComparisonSnapshotCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.m_ComparisonSnapshotCombo.Size = new Size(216, 20);
			this.m_ComparisonSnapshotCombo.TabIndex = 5;
			// 
			// m_ComparisonSnapshotLabel
			// 
			this.m_ComparisonSnapshotLabel.AutoSize = true;
			this.m_ComparisonSnapshotLabel.FlatStyle = FlatStyle.System;
			this.m_ComparisonSnapshotLabel.Location = new Point(325, 7);
			this.m_ComparisonSnapshotLabel.Name = "m_ComparisonSnapshotLabel";
			this.m_ComparisonSnapshotLabel.Size = new Size(114, 13);
			this.m_ComparisonSnapshotLabel.TabIndex = 2;
			this.m_ComparisonSnapshotLabel.Text = "Comparison snapshot:";
			// 
			// m_ShowSnapshotLabel
			// 
			this.m_ShowSnapshotLabel.AutoSize = true;
			this.m_ShowSnapshotLabel.FlatStyle = FlatStyle.System;
			this.m_ShowSnapshotLabel.Location = new Point(8, 7);
			this.m_ShowSnapshotLabel.Name = "m_ShowSnapshotLabel";
			this.m_ShowSnapshotLabel.Size = new Size(84, 13);
			this.m_ShowSnapshotLabel.TabIndex = 0;
			this.m_ShowSnapshotLabel.Text = "Show snapshot:";
			// 
			// m_SnapshotCombo
			// 
			this.m_SnapshotCombo.DataBindings.Add(new Binding("EditValue", this.m_SelectionBindingSource, "SelectedSnapshot", true, DataSourceUpdateMode.OnPropertyChanged));
			this.m_SnapshotCombo.Location = new Point(101, 4);
			this.m_SnapshotCombo.Name = "m_SnapshotCombo";
			this.m_SnapshotCombo.Properties.Buttons.AddRange(new EditorButton[] {
				new EditorButton(ButtonPredefines.Combo)});
			this.m_SnapshotCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.m_SnapshotCombo.Size = new Size(216, 20);
			this.m_SnapshotCombo.TabIndex = 4;
			// 
			// m_OpenFileDialog
			// 
			this.m_OpenFileDialog.DefaultExt = "exe";
			this.m_OpenFileDialog.Filter = ".NET Application|*.exe";
			this.m_OpenFileDialog.Title = "Profile Application";
			// 
			// ProfilerForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.m_TabControl);
			this.Controls.Add(this.m_TopPanel);
			this.Name = "ProfilerForm";
			this.Size = new Size(1148, 620);
			((ISupportInitialize)this.m_TabControl).EndInit();
			this.m_TabControl.ResumeLayout(false);
			this.m_ClassDetailsPage.ResumeLayout(false);
			this.m_RealTimePage.ResumeLayout(false);
			this.m_OverviewPage.ResumeLayout(false);
			this.m_ProfilerPage.ResumeLayout(false);
			this.m_NativeMemoryPage.ResumeLayout(false);
			this.m_CallStackPage.ResumeLayout(false);
			this.m_StartPage.ResumeLayout(false);
			((ISupportInitialize)this.m_TopPanel).EndInit();
			this.m_TopPanel.ResumeLayout(false);
			this.m_TopPanel.PerformLayout();
			((ISupportInitialize)this.m_RuntimePanel).EndInit();
			this.m_RuntimePanel.ResumeLayout(false);
			this.m_RuntimePanel.PerformLayout();
			((ISupportInitialize)this.m_RuntimeCombo.Properties).EndInit();
			((ISupportInitialize)this.m_SelectionBindingSource).EndInit();
			((ISupportInitialize)this.m_AppDomainCombo.Properties).EndInit();
			((ISupportInitialize)this.m_ComparisonSnapshotCombo.Properties).EndInit();
			((ISupportInitialize)this.m_SnapshotCombo.Properties).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shortens a path by keeping its root and its last two parts.
		/// </summary>
		public static string ShortenPath(string path)
		{
			// A null path throws at Split. The path is split on both slash kinds, and the result
			// uses the platform separator.
			StringBuilder builder = new StringBuilder();
			char[] separators = new char[] { '\\', '/' };
			string[] parts = path.Split(separators);
			int rootIndex = 0;
			for (; rootIndex < parts.Length; rootIndex++)
			{
				if (rootIndex > 0)
				{
					builder.Append(Path.DirectorySeparatorChar);
				}
				builder.Append(parts[rootIndex]);
				// This tests parts[0], not the current part. A path with a drive or name first
				// stops after one part. A path that starts with a separator has an empty first
				// part, so the loop copies every part and rootIndex ends at parts.Length.
				if (parts[0].Length > 0)
				{
					break;
				}
			}

			// Trace for "C:\a\b\c\d.txt": the parts are C:, a, b, c, d.txt; rootIndex is 0,
			// startIndex 1 and index 3, so "..." stands in for a and b, and the result is
			// C:\...\c\d.txt.
			int startIndex = rootIndex + 1;
			int index = parts.Length - 2;
			if (index > startIndex)
			{
				builder.Append(Path.DirectorySeparatorChar);
				builder.Append("...");
			}
			else
			{
				// Short paths keep every part after the root. For "C:\a\b", index is 1, which is
				// not above startIndex 1, so the result stays C:\a\b.
				index = startIndex;
			}

			for (; index < parts.Length; index++)
			{
				builder.Append(Path.DirectorySeparatorChar);
				builder.Append(parts[index]);
			}
			return builder.ToString();
		}

		private void OnComparisonChanged(object sender, EventArgs e)
		{
			this.UpdateTabPages();
			// After a session loads with no primary snapshot, an initial selection is queued on
			// the presenter's work queue. No selection is queued while the comparison is still
			// being modified.
			if (!this.m_Comparison.IsModifying
				&& this.m_Comparison.PrimarySession != null
				&& this.m_Comparison.PrimarySnapshot == SnapshotHeader.Empty)
			{
				this.Presenter.WorkQueue.Enqueue(new WaitCallback(this.SelectInitialSnapshot), null);
			}
		}

		private void SelectInitialSnapshot(object state)
		{
			this.Presenter.SelectInitialSnapshot();
		}

		private void OnDefaultSettingsChanged(object sender, EventArgs e)
		{
			this.UpdateTabPages();
		}

		private void OnComboDrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
			// Shared by the runtime and AppDomain combos; runtime items that are not available are
			// drawn greyed.
			RuntimeListItem item = e.Item as RuntimeListItem;
			if (item != null && !item.IsAvailable)
			{
				e.Appearance.ForeColor = SystemColors.ControlDark;
			}
		}

		private void OnRuntimePanelPaint(object sender, PaintEventArgs e)
		{
			Size clientSize = this.m_RuntimePanel.ClientSize;
			// Width and height are reduced by one because DrawRectangle includes its right and
			// bottom edges, which would otherwise fall outside the client area.
			e.Graphics.DrawRectangle(SystemPens.Window, new Rectangle(0, 0, clientSize.Width - 1, clientSize.Height - 1));
		}

		/// <summary>
		/// Requests are dropped while no Host is set.
		/// </summary>
		public void RunCommand(CommandRequest request)
		{
			if (this.m_Host != null)
			{
				this.m_Host.RunCommand(request);
			}
		}

		public event GaltaVan.UI.ProcessUICommandEventHandler ProcessUICommand;

		public event GaltaVan.UI.UpdateUICommandEventHandler UpdateUICommand;

		public GaltaVan.UI.UICommandBindingCollection CommandBindings
		{
			get
			{
				if (this.m_Host == null)
				{
					return null;
				}
				return this.m_Host.CommandBindings;
			}
		}

		IStartPage IComparisonView.StartPage
		{
			get { return this.m_StartPageBinder; }
		}

		IHostServices IComparisonView.HostServices
		{
			get
			{
				if (this.m_Host == null)
				{
					return null;
				}
				return this.m_Host.HostServices;
			}
		}

		ISummaryPage IComparisonView.SummaryPage
		{
			get { return this.m_SummaryPageBinder; }
		}

		ICommandSource IComparisonView.CommandSource
		{
			get { return this.m_CommandSourceBinder; }
		}

		/// <summary>
		/// Both accessors dereference m_Host, so Host must be set before anyone subscribes or
		/// unsubscribes.
		/// </summary>
		event EventHandler IComparisonView.HostActivated
		{
			add { this.m_Host.Activated += value; }
			remove { this.m_Host.Activated -= value; }
		}

		/// <summary>
		/// Reports a command as processed only when a subscriber sets Handled; with no subscribers
		/// it returns false.
		/// </summary>
		bool GaltaVan.UI.IUICommandListener.ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
		{
			if (this.ProcessUICommand != null)
			{
				GaltaVan.UI.ProcessUICommandEventArgs args = new GaltaVan.UI.ProcessUICommandEventArgs(command, state);
				this.ProcessUICommand(this, args);
				if (args.Handled)
				{
					return true;
				}
			}
			return false;
		}

		bool GaltaVan.UI.IUICommandListener.UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater cmdUpdater)
		{
			if (this.UpdateUICommand != null)
			{
				GaltaVan.UI.UpdateUICommandEventArgs args = new GaltaVan.UI.UpdateUICommandEventArgs(command, cmdUpdater);
				this.UpdateUICommand(this, args);
				if (args.Handled)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts the periodic updaters of the profiler, class-details and overview views;
		/// StopProfiling stops the same three.
		/// </summary>
		public void StartProfiling()
		{
			this.ProfilerView.Updater.Start();
			this.ClassDetailsView.Updater.Start();
			this.OverviewView.StartUpdates();
		}

		public void StopProfiling()
		{
			this.ProfilerView.Updater.Stop();
			this.ClassDetailsView.Updater.Stop();
			this.OverviewView.StopUpdates();
		}

		/// <summary>
		/// Posts UpdateTabPages to the UI thread, so callers on other threads can use it. Without a
		/// handle there is nothing to post to; OnHandleCreated calls this again once the handle
		/// exists.
		/// </summary>
		internal void RefreshOnUiThread()
		{
			if (this.IsHandleCreated)
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(this.UpdateTabPages));
				}
				catch (Exception ex)
				{
					// A non-fatal failure to post, such as the handle being destroyed after the
					// check, is ignored; fatal exceptions are rethrown.
					if (ExceptionManager.IsFatalException(ex))
					{
						throw;
					}
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			this.RefreshOnUiThread();
		}
	}
}
