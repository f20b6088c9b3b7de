/*
 * Hosts one profiling session as a user control: a selector strip for snapshots, runtimes and
 * AppDomains above a tab control of analysis views. The constructor wires tooltips and the start
 * and summary presenters, InitializeSession then supplies the MainPresenter whose comparison and
 * settings later steps read, and BindSession gives every view a TabPageBinding over the shared tab
 * control and profiler state. Once loaded, changes to the comparison, the session state or the
 * default settings all go through UpdateTabPages, which decides which pages are shown and in what
 * order. UI command requests are raised as events to subscribers, while profiler commands are
 * forwarded to the ProfilerHost, when one is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTab;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.UI;

namespace App.Profiling.Ui
{
	public partial class ProfileSessionView : ProfilerControlBase, IUICommandListener, IProfilerHost, IPageHost
	{
	
		#region Fields

        /// <summary>
        /// Copied from the presenter in InitializeSession; OnLoad, OnComparisonChanged and
        /// UpdateTabPages read it, so they need InitializeSession to have run first.
        /// </summary>
        GaltaVan.Profiler.Memory.ProfilerComparison comparison;
        
        AppServices.ProfilerSettings2 settings;
        
        /// <summary>
        /// May stay null; ForwardCommand, CommandBindings and ProfilerSession2 check for that, but
        /// SessionChanged does not.
        /// </summary>
        private ProfilerHost host;

        /// <summary>
        /// Built in InitializeSession around the selector controls; ScaleControl forwards scaling
        /// to it and Dispose releases it.
        /// </summary>
        private LayoutScaler mPresenter;
        /// <summary>
        /// Owns the start view; after construction the designer's mStartPage field is cleared and
        /// the page content comes only from this presenter's View.
        /// </summary>
        private StartView.StartPresenter mStartFormPresenter;
        /// <summary>
        /// Created only while the summary presenter reports its page as visible, and disposed when
        /// it is hidden again.
        /// </summary>
        private DevExpress.XtraTab.XtraTabPage pageSummary;
        private SummaryComponents.SummaryPresenter summaryPresenter;
        private RuntimeToolbar runtimeToolbar;
        private ProfilerCommands profilerCommands;
        private AppServices.ProfilerState profilerState;
        private GaltaVan.UI.ProcessUICommandEventHandler fProcessUICommand;
        private GaltaVan.UI.UpdateUICommandEventHandler fUpdateUICommand;
		#endregion	
        /// <summary>
        /// Starts as an empty instance so ProfileKind, ProfilingName and the pass-through
        /// properties never see null; the StartInfo setter keeps it that way.
        /// </summary>
        private ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo();

        #region Construction
        public ProfileSessionView()
        {
            // Must run first, because the lines below use ToolTips and the child views that
            // InitializeComponent creates.
            this.InitializeComponent();
            this.runtimeToolbar = new RuntimeToolbar(this.ToolTips);
            this.profilerCommands = new ProfilerCommands(this.ToolTips);
            this.Overview.ShowToolTip(this.runtimeToolbar, this.ToolTips);
            this.ClassDetails.ShowToolTip(this.runtimeToolbar, this.profilerCommands, this.ToolTips);
            this.Profiler.ShowToolTip(this.profilerCommands, this.ToolTips);
            this.mStartFormPresenter = new StartView.StartPresenter(this, this.mStartPage);
            // From here on the start view is reached through mStartFormPresenter.View, which
            // UpdateTabPages puts back on a new page when needed.
            this.mStartPage = null;
            this.summaryPresenter = new SummaryComponents.SummaryPresenter(this, null);
        }

        internal void BindSession(AppServices.ProfilerState state)
        {
            this.profilerState = state;
            // Each binding ties one view to its own page in the shared tab control and to the same
            // profiler state.
            TabPageBinding profilerBinding = new TabPageBinding(this.tabControl, this.pageProfiler, state);
            this.Profiler.BindSource(profilerBinding);
            TabPageBinding classBinding = new TabPageBinding(this.tabControl, this.pageClassDetails, state);
            this.ClassDetails.BindViewModel(classBinding);
            this.RealTime.BindSource(new TabPageBinding(this.tabControl, this.pageRealTime, state));
            this.NativeMemory.BindSource(new TabPageBinding(this.tabControl, this.pageNativeMemory, state));
            this.Overview.BindTabPage(new TabPageBinding(this.tabControl, this.pageOverview, state));
            this.CallStacks.BindSource(new TabPageBinding(this.tabControl, this.pageCallStacks, state));
            // UpdateTabPages may already have removed and nulled the start page, and then there is
            // nothing to bind.
            if (this.pageStart != null)
            {
                this.mStartFormPresenter.BindTabPage(new TabPageBinding(this.tabControl, this.pageStart, state));
            }
        }

        internal void InitializeSession(MainPresenter presenter)
        {
            this.Presenter = presenter;
            this.comparison = presenter.Comparison;
            this.settings = presenter.Settings;
            // The scaler gets the selector combos, the runtime panel and the binding source, so it
            // must be created after Presenter is set.
            this.mPresenter = new LayoutScaler(this.Presenter, new LayoutControls(
                this.cbSnapshot, this.cbComparison, this.btnRuntimes, this.runtimeSelectionPanel,
                this.cbRuntime, this.cbAppDomain, this.lbAppDomain, this.selectionBindingSource));
        }
		#endregion
        #region Resource strings

        /// <summary>
        /// Keeps the first segment and the last two, and puts "..." between them once there are
        /// three or more segments. For "C:\a\b\c\d\f.txt" the six segments give iLimit 4, so the
        /// result is "C:\...\d\f.txt"; for "C:\a" iLimit is 0, and the result stays "C:\a".
        /// </summary>
        public static string ShortenPath(string path)
        {
            StringBuilder sb = new StringBuilder();
            char[] arPathDelims = { '\\', '/' };
            string[] subDirs = path.Split(arPathDelims);

            int i;
            for (i = 0; i < subDirs.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(Path.DirectorySeparatorChar);
                }

                sb.Append(subDirs[i]);

                // The test looks only at the first segment, so a non-empty first part such as a
                // drive ends the loop after a single pass with i at 0.
                if (subDirs[0].Length > 0)
                {
                    break;
                }
            }

            // Index of the second-to-last segment, the first of the two kept at the end.
            int iLimit = subDirs.Length - 2;

            if (iLimit > i)
            {
                sb.Append(Path.DirectorySeparatorChar);
                sb.Append("...");
                i = iLimit;
            }
            else
            {
                // Without elision the copy resumes just after the last segment the first loop
                // took.
                i++;
            }

            for (; i < subDirs.Length; i++)
            {
                sb.Append(Path.DirectorySeparatorChar);
                sb.Append(subDirs[i]);
            }

            return sb.ToString();
        }
		#endregion

		#region Overrides
		
		/// <summary>
		/// Relies on InitializeSession having set Presenter and comparison, because both are
		/// dereferenced here.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings.SettingsChanged += new EventHandler(this.OnDefaultSettingsChanged);
            this.Presenter.ComparisonChanged += new EventHandler( OnComparisonChanged );
            this.Presenter.SessionStateChanged += new EventHandler(OnSessionStateChanged);
		
			// Builds the tab set before showing it and before asking the presenter to refresh the
			// selection.
			this.UpdateTabPages();
            this.tabControl.Visible = true;
            // Pushes the comparison's current snapshot, comparison snapshot, runtime and AppDomain
            // back through the presenter so the selectors and views start in step.
            this.Presenter.RefreshState(comparison.PrimarySnapshot, comparison.ComparisonSnapshot, comparison.ComparisonRuntime, comparison.ComparisonAppDomain);
		}

		#region OnEnter
		
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
		}
		
		#endregion
		#region Dispose
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

                // The scaler exists only if InitializeSession ran.
                if (mPresenter != null)
                {
                    mPresenter.Dispose();
                }

                // Detaches from the application's shared default settings so they no longer call
                // into this view after it is gone.
                if( this.Presenter != null )
                {
                    ((ProfilerApplicationCore)this.Presenter.Application).DefaultSettings.SettingsChanged -= new EventHandler(this.OnDefaultSettingsChanged);
                }

                if (this.runtimeToolbar != null)
                {
                    this.runtimeToolbar.Dispose();
                }

                if (this.profilerCommands != null)
                {
                    this.profilerCommands.Dispose();
                }

                // UpdateTabPages can take these two pages out of the tab control without disposing
                // them, since they are reused; once detached, disposing the tab control would not
                // reach them.
                if (this.pageCallStacks.Parent == null)
                    this.pageCallStacks.Dispose();
                if (this.pageRealTime.Parent == null)
                    this.pageRealTime.Dispose();

                // The view disposes its presenter and then clears the reference, so later calls
                // see null.
                if (this.Presenter != null)
                    this.Presenter.Dispose();
                this.Presenter = null;
			}			
			
			base.Dispose( disposing );
		}
        #endregion

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // BeginInvoke needs a window handle, so this is the first point where a queued tab
            // refresh can be posted.
            this.RefreshTabsAsync();
        }

		protected void OnSessionStateChanged(object sender, EventArgs e)
		{
            this.UpdateTabPages();
		}

        private void OnComparisonChanged(object sender, EventArgs e)
        {
            this.UpdateTabPages();

            // Only when the comparison is settled, a session is loaded and no primary snapshot is
            // chosen yet; the choice runs on the presenter's work queue instead of inside this
            // handler.
            if (!this.comparison.IsModifying
                && this.comparison.PrimarySession != null
                && this.comparison.PrimarySnapshot == SnapshotHeader.Empty)
            {
                this.Presenter.WorkQueue.QueueWorkItem(new WaitCallback(this.SelectDefaultSnapshot), null);
            }
        }

        private void SelectDefaultSnapshot(object state)
        {
            this.Presenter.SelectDefaultSnapshot();
        }

		private void OnDefaultSettingsChanged(object sender, EventArgs e)
		{
            this.UpdateTabPages();
		}

        private void cb_DrawItem(object sender, 
            DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            // Shared by the runtime and AppDomain combos; runtime entries with no real-time data
            // are drawn greyed, and any other item keeps its normal look.
            RuntimeItem entry = e.Item as RuntimeItem;
            if (entry != null && !entry.HasRealTimeInfo)
            {
                e.Appearance.ForeColor = SystemColors.ControlDark;
            }
        }

        private void OnRuntimeSelectorPaint(object sender, PaintEventArgs e)
        {
            Size size = this.runtimeSelectionPanel.ClientSize;
            // DrawRectangle covers width plus one pixels, so subtracting one keeps the frame
            // inside the client area.
            e.Graphics.DrawRectangle(SystemPens.Window, new Rectangle(0,0, size.Width-1, size.Height-1));
        }

        /// <summary>
        /// Commands are dropped silently when no host is attached.
        /// </summary>
        public void ForwardCommand(AppServices.CommandRequest request)
        {
            if (this.host != null)
            {
                this.host.ExecuteCommand(request);
            }
        }

        #endregion

        #region Tab pages

        private void UpdateTabPages()
        {
            ProfilerApplicationCore application = (ProfilerApplicationCore)this.Presenter.Application;

            // An open session decides whether real-time data is collected; without one the default
            // settings do.
            bool collectRealTime = this.comparison.PrimarySession != null
                ? this.comparison.PrimarySession.CollectRealTime
                : application.DefaultSettings.CollectRealTime;

            // Pages taken out of the tab control this pass, disposed only after the tab control no
            // longer holds them.
            List<Control> removedPages = new List<Control>();
            List<XtraTabPage> pages = new List<XtraTabPage>();

            // Start and summary pages are created on demand and rebound to the tab control each
            // time they reappear.
            if (this.mStartFormPresenter.IsPageVisible)
            {
                if (this.pageStart == null)
                {
                    this.pageStart = new XtraTabPage();
                    this.pageStart.Text = "Start";
                    this.pageStart.Controls.Add(this.mStartFormPresenter.View);
                    this.mStartFormPresenter.View.Dock = DockStyle.Fill;
                    this.mStartFormPresenter.BindTabPage(new TabPageBinding(this.tabControl, this.pageStart, this.profilerState));
                }
            }
            else
            {
                if (this.pageStart != null)
                {
                    removedPages.Add(this.pageStart);
                }
                this.pageStart = null;
            }

            if (this.summaryPresenter.IsPageVisible)
            {
                if (this.pageSummary == null)
                {
                    this.pageSummary = new XtraTabPage();
                    this.pageSummary.Text = "Summary";
                    this.pageSummary.Controls.Add(this.summaryPresenter.View);
                    this.summaryPresenter.View.Dock = DockStyle.Fill;
                    this.summaryPresenter.BindTabPage(new TabPageBinding(this.tabControl, this.pageSummary, this.profilerState));
                }
            }
            else
            {
                if (this.pageSummary != null)
                {
                    removedPages.Add(this.pageSummary);
                }
                this.pageSummary = null;
            }

            if (this.pageStart != null)
            {
                pages.Add(this.pageStart);
            }
            if (this.pageSummary != null)
            {
                pages.Add(this.pageSummary);
            }
            // Overview, class details and profiler pages are always present, so the list is never
            // empty and pages[0] below is safe.
            pages.Add(this.pageOverview);
            pages.Add(this.pageClassDetails);
            pages.Add(this.pageProfiler);

            bool showCallStacks;
            if (this.comparison.PrimarySession != null)
            {
                showCallStacks = this.comparison.HasComparisonCallStacks;
            }
            else
            {
                SessionSettings defaultSettings = application.DefaultSettings;
                // Without a session, call stacks are shown only when allocation call stacks are on
                // and native profiling is off.
                showCallStacks = defaultSettings.EnableAllocationCallStacks && !defaultSettings.EnableNativeProfiling;
            }

            if (showCallStacks)
            {
                pages.Add(this.pageCallStacks);
            }
            pages.Add(this.pageNativeMemory);
            if (collectRealTime)
            {
                pages.Add(this.pageRealTime);
            }

            XtraTabPage selectedPage = this.tabControl.SelectedTabPage;

            // The tab control is rebuilt only when the wanted list differs in count or order from
            // the current pages, or something was removed; an identical list leaves it untouched
            // and avoids flicker.
            bool pagesChanged = true;
            if (pages.Count == this.tabControl.TabPages.Count)
            {
                pagesChanged = false;
                for (int index = 0; index < pages.Count; index++)
                {
                    if (pages[index] != this.tabControl.TabPages[index])
                    {
                        pagesChanged = true;
                        break;
                    }
                }
            }

            if (pagesChanged || removedPages.Count > 0)
            {
                // Hiding and suspending layout while the pages are cleared and re-added stops
                // intermediate layouts from being painted.
                this.tabControl.Visible = false;
                this.tabControl.SuspendLayout();
                this.tabControl.TabPages.Clear();
                this.tabControl.TabPages.AddRange(pages.ToArray());
                this.tabControl.ResumeLayout();
                this.tabControl.Visible = true;

                foreach (Control page in removedPages)
                {
                    // Clearing the controls first keeps the presenter's view alive, since
                    // disposing a page disposes its children and the view is reused when the page
                    // returns.
                    page.Controls.Clear();
                    page.Dispose();
                }
            }

            // Keeps the user's tab if it is still shown; for example, when real-time collection
            // turns off while Real-time is selected, selection falls to the first page, which is
            // Start, Summary or Overview.
            this.tabControl.SelectedTabPage = pages.Contains(selectedPage) ? selectedPage : pages[0];
        }

        /// <summary>
        /// Posts UpdateTabPages to the UI thread; nothing happens before the handle exists, because
        /// OnHandleCreated calls this again.
        /// </summary>
        internal void RefreshTabsAsync()
        {
            if (this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke(new MethodInvoker(this.UpdateTabPages));
                }
                catch (Exception ex)
                {
                    // Non-fatal failures from BeginInvoke are swallowed, so a refresh that cannot
                    // be posted is simply skipped.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        #endregion

        #region IUICommandListener Members

        public event ProcessUICommandEventHandler ProcessCommandRequested
        {
            add
            {
                ProcessUICommandEventHandler oldHandler, prevHandler, newHandler;
                // Lock-free add: if another thread changes the delegate between the read and the
                // swap, CompareExchange returns a different value and the loop retries with the
                // new list.
                do
                {
                    oldHandler = this.fProcessUICommand;
                    newHandler = (ProcessUICommandEventHandler)Delegate.Combine(oldHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<ProcessUICommandEventHandler>(ref this.fProcessUICommand, newHandler, oldHandler);
                }
                while (prevHandler != oldHandler);
            }
            remove
            {
                ProcessUICommandEventHandler oldHandler, prevHandler, newHandler;
                do
                {
                    oldHandler = this.fProcessUICommand;
                    newHandler = (ProcessUICommandEventHandler)Delegate.Remove(oldHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<ProcessUICommandEventHandler>(ref this.fProcessUICommand, newHandler, oldHandler);
                }
                while (prevHandler != oldHandler);
            }
        }

        public event UpdateUICommandEventHandler UpdateCommandRequested
        {
            add
            {
                UpdateUICommandEventHandler oldHandler, prevHandler, newHandler;
                do
                {
                    oldHandler = this.fUpdateUICommand;
                    newHandler = (UpdateUICommandEventHandler)Delegate.Combine(oldHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<UpdateUICommandEventHandler>(ref this.fUpdateUICommand, newHandler, oldHandler);
                }
                while (prevHandler != oldHandler);
            }
            remove
            {
                UpdateUICommandEventHandler oldHandler, prevHandler, newHandler;
                do
                {
                    oldHandler = this.fUpdateUICommand;
                    newHandler = (UpdateUICommandEventHandler)Delegate.Remove(oldHandler, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<UpdateUICommandEventHandler>(ref this.fUpdateUICommand, newHandler, oldHandler);
                }
                while (prevHandler != oldHandler);
            }
        }

        public UICommandBindingCollection CommandBindings
        {
            get
            {
                // No host means no bindings; callers get null instead of an empty collection.
                if (this.host == null)
                    return null;
                
                return this.host.CommandBindings;
            }
        }

        IStartPresenter IProfilerHost.StartPresenter
        { get { return this.mStartFormPresenter; } }

        ProfilerSessionState IProfilerHost.ProfilerSession2
        { get { return this.host == null ? null : this.host.SessionState; } }

        ISummaryView IProfilerHost.SummaryView
        { get { return this.summaryPresenter; } }
       
        IProfilerCommands IProfilerHost.Commands
        { get { return this.profilerCommands; } }

        event EventHandler IProfilerHost.SessionChanged
        {
            // Subscriptions go straight to the host, so Host must be set before anyone subscribes
            // or unsubscribes.
            add { this.host.SessionChanged += value; }
            remove { this.host.SessionChanged -= value; }
        }

        bool IUICommandListener.ProcessCommand(UICommand command, CommandState state)
        {
            // Every subscribed handler runs with the same event args; the command counts as
            // processed only if a handler set Handled.
            if (this.fProcessUICommand != null)
            {
                ProcessUICommandEventArgs e = new ProcessUICommandEventArgs(command, state);
                this.fProcessUICommand(this, e);
                if (e.Handled)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern as ProcessCommand, but for refreshing command state through the given
        /// updater.
        /// </summary>
        bool IUICommandListener.UpdateCommand(UICommand command, CommandUpdater updater)
        {
            if (this.fUpdateUICommand != null)
            {
                UpdateUICommandEventArgs e = new UpdateUICommandEventArgs(command, updater);
                this.fUpdateUICommand(this, e);
                if (e.Handled)
                    return true;
            }

            return false;
        }

        #endregion

		#region Methods

		#region Public

		/// <summary>
		/// Freezes the instance grid, type details and overview; ResumeProfiling undoes the same
		/// three in the same order and should follow it.
		/// </summary>
		public void PauseProfiling()
		{
            this.Profiler.typeInstanceGrid.SuspendUpdates();
            this.ClassDetails.typeDetailsView.SuspendUpdates();
            this.Overview.SuspendUpdates();
		}

		public void ResumeProfiling()
		{
            this.Profiler.typeInstanceGrid.ResumeUpdates();
            this.ClassDetails.typeDetailsView.ResumeUpdates();
            this.Overview.ResumeUpdates();
		}

        #endregion // Public

        #endregion

        #region Properties	

        public ProfilerHost Host
        {
            get { return this.host; }
            set { this.host = value; }
        }

        public GaltaVan.Profiler.ProfilingType ProfileKind
        {
            get { return startInfo.ProfilingType; }
        }

        public String ProfilingName
        {
            get { return startInfo.ProfilingName; }
        }

        public GaltaVan.Profiler.ProfileProcessStartInfo StartInfo
        {
            get { return this.startInfo; }
            set
            {
                // Keeps startInfo non-null, since the properties below read through it without
                // checking.
                if (value == null)
                    throw new ArgumentNullException("Cannot set a null ProfileProcessStartInfo.");
                this.startInfo = value; 
            }
        }

        public string ProgramArguments
        {
            get { return this.startInfo.ProgramArguments; }
            // Writes go into the current start info object, so assigning a new StartInfo later
            // replaces these values.
            set { this.startInfo.ProgramArguments = value; }
        }

        public string WorkingDirectory
        {
            get { return this.startInfo.WorkingDirectory; }
            set { this.startInfo.WorkingDirectory = value; }
        }

        public String RequestUrl
        {
            get { return this.startInfo.RequestUrl; }
            set { this.startInfo.RequestUrl = value; }
        }

		#endregion     

        #region Protected methods

        /// <summary>
        /// Scale the user interface according to new font size.
        /// </summary>
        /// <param name="factor">The scale factor based on the old and new font sizes.</param>
        /// <param name="specified">A bit-wise combination of SizeableType enumeration values that represents what portions of the control are scaled.</param>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Null until InitializeSession runs, and scaling can happen before that.
            if (mPresenter != null)
            {
                mPresenter.Scale(factor, specified);
            }
        }

        #endregion
    }
}
