/*
 * Main window of the memory profiler: it wires the designer-built menus, toolbar, status bar and
 * dock panels to an IProfileApplicationForm, passed to InitApplication, and to the
 * ProfileApplicationForm that its Application property holds. The expected order is constructor,
 * then InitApplication, then OnLoad, which restores geometry and dock layout, binds shared UI
 * commands to bar items and sets layoutRestored so that UpdateUI starts doing work. UpdateUI is
 * the central refresh. It recomputes every item's visibility, enabled state and caption from the
 * edition, the primary session and which pane last had focus, then rebuilds the recent-file menus
 * and the status bar. Most click handlers delegate to the application form, and
 * barManager_ItemClick, popup queries, edition changes and focus moves all call UpdateUI again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Summary description for ProfilerMainForm.
	/// </summary>
	public partial class ProfilerMainForm : ComponentAppForm, IUICommandListener, IProfileMainFormPartners
	{
        /// <summary>
        /// File name for the saved dock layout; it is combined with the application data folders
        /// both when saving in OnClosing and when looking for a file in RestoreDockLayout.
        /// </summary>
        const string RestoreDockLayoutFileName = "DockWindowsLayout.xml";

        private static readonly ILogger log = LoggerManager.GetCurrentClassLogger();

		/// <summary>
		/// Unscaled bounds of the projects panel, captured in the constructor and rescaled by
		/// ScaleControl; HideProjects uses its size to collapse the panel into the auto-hide tab.
		/// </summary>
		Rectangle autoHideClientBounds = Rectangle.Empty;
        /// <summary>
        /// Visibility the projects panel had before a non-Professional edition hid it, so that
        /// UpdateUI can restore it when the edition changes back.
        /// </summary>
        DockVisibility lastDockVisibility = DockVisibility.AutoHide;
        /// <summary>
        /// Manages the task list dock panel; it saves and restores its auto-hidden state and loads
        /// the dock layout file.
        /// </summary>
        HoverPanelManager hoverPanelManager;

        /// <summary>
        /// The same application object is held twice: profAppForm as the interface and
        /// profileAppForm as the concrete form that InitApplication takes from
        /// profAppForm.Application.
        /// </summary>
        IProfileApplicationForm profAppForm;
        ProfileApplicationForm profileAppForm;
        Control mainView;

        /// <summary>
        /// True while the projects panel holds focus, false once the main view regains it (see
        /// Application_Idle). UpdateUI, property pages and the save-project handlers use it to
        /// choose between the selected project and the active session.
        /// </summary>
        bool showFormIdle;
        /// <summary>
        /// Stays false until OnLoad, and UpdateUI returns at once while it is false, so refreshes
        /// triggered during construction or InitApplication do nothing.
        /// </summary>
        bool layoutRestored;
        /// <summary>
        /// Set when a saved dock layout was loaded; ScaleControl then leaves the projects panel as
        /// the layout placed it.
        /// </summary>
        bool shouldRestoreDockLayout;

        /// <summary>
        /// Raised by the status bar's Cancel button; there are no subscribers by default.
        /// </summary>
        public event EventHandler StatusCancelClick;

		public ProfilerMainForm()
		{
			// Designer setup must run first because every line below reads controls it creates.
			InitializeComponent();

			// Bounds are taken before any later autoscaling; ScaleControl ignores the rectangle
			// while it is still empty.
			autoHideClientBounds = dockPanelProjects.Bounds;

            hoverPanelManager = new HoverPanelManager(this.dockManager1, this.dockPanelTaskList);
            // The task list control uses the manager to react to hover and auto-hide behaviour of
            // its panel.
            taskListControl.AttachHoverPanel(hoverPanelManager);

			// Designer Dispose removes this handler, since the settings event is static and would
			// otherwise keep the form alive.
			ProfilerSettings.EditionChanged += new EventHandler(ProfilerSettings_EditionChanged);

            dockPanelProjects.Enter += new EventHandler(dockPanelProjects_Enter);
            // Application.Idle is used to notice focus moving between the projects panel and the
            // main view, which raises no dedicated event here.
            System.Windows.Forms.Application.Idle += new EventHandler( Application_Idle );
		}

        /// <summary>
        /// The edition may change away from the UI thread, so the refresh is queued with
        /// BeginInvoke. BeginInvoke can throw when the window handle is absent or already
        /// destroyed, and such non-fatal failures are dropped while fatal ones are rethrown.
        /// </summary>
        void ProfilerSettings_EditionChanged(Object sender, EventArgs e)
        {
            try
            {
                this.BeginInvoke(new MethodInvoker(UpdateUI));
            }
            catch(Exception ex)
            {
                if(ExceptionManager.IsFatalException(ex)) throw;
			}
		}

        void dockPanelProjects_Enter(object sender, EventArgs e)
        {
        }

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

		protected override void OnMaximizedBoundsChanged(EventArgs e)
		{
			base.OnMaximizedBoundsChanged (e);
		}

		/// <summary>
		/// Rescales the stored auto-hide bounds with the same factor, rounding to nearest. For
		/// example, a width of 200 at factor 1.25 gives (int)(250 + 0.5) = 250, and a height of 591
		/// at 1.5 gives (int)(886.5 + 0.5) = 887.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl (factor, specified);

			float wFactor = factor.Width;
			float hFactor = factor.Height;
			if( !autoHideClientBounds.IsEmpty )
            {
                int oldWidth = dockPanelProjects.Width;
				autoHideClientBounds.Width = (int)((float)autoHideClientBounds.Width * wFactor + 0.5f);
				autoHideClientBounds.Height = (int)((float)autoHideClientBounds.Height * hFactor + 0.5f);

                // If scaling left the docked panel's width unchanged and no saved layout was
                // restored, HideProjects refits the panel to the scaled bounds and collapses it
                // again.
                if(dockPanelProjects.Width == oldWidth && !shouldRestoreDockLayout)
                    HideProjects();
            }
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			// While the projects panel is the active context, activation moves focus to textBox1,
			// the 1x1 text box the designer places on the form.
			if( showFormIdle )
				textBox1.Focus();
        }

        /// <summary>
        /// Fires on every idle pass but calls UpdateUI only on a transition. When the main view
        /// gains focus, showFormIdle is cleared; when the projects panel gains focus, it is set.
        /// The menus then switch between project and session commands.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
			if( showFormIdle )
			{
				if( mainView.ContainsFocus )
				{
					showFormIdle = false;
					UpdateUI();
				}
			}
			else if( dockPanelProjects.ContainsFocus )
			{
				showFormIdle = true;
				UpdateUI();
			}
		}

		/// <summary>
		/// Initializes the application once the configuration file has been read.
		/// </summary>
		internal void InitApplication( IProfileApplicationForm profAppForm, Control mainView )
		{
			// Set the start posiotion to WindowsDefaultLocation to override the settings
			// of any ComponentAppForm parent form.
			this.StartPosition = FormStartPosition.WindowsDefaultLocation;

			// Sets the shared bar and docking look-and-feel here too; the designer sets the same
			// values on its own controller instance.
			BarAndDockingController.Default.LookAndFeel.UseWindowsXPTheme = UserLookAndFeel.Default.UseWindowsXPTheme;

            BarAndDockingController.Default.LookAndFeel.Style = LookAndFeelStyle.Style3D;
            BarAndDockingController.Default.LookAndFeel.UseDefaultLookAndFeel = false;

			// In general buggy and unstable...
			BarAndDockingController.Default.PropertiesBar.AllowLinkLighting = false;
			BarAndDockingController.Default.PropertiesBar.ScaleIcons = false;

			this.profAppForm = profAppForm;
            // Direct cast: this throws InvalidCastException if Application is not a
            // ProfileApplicationForm. Both fields refer to the application afterwards.
            this.profileAppForm = (ProfileApplicationForm)profAppForm.Application;
			this.mainView = mainView;

			// Fill docking with BringToFront makes the main view dock last, so it takes only the
			// space left by the bars and dock panels.
			mainView.Dock = DockStyle.Fill;
			this.Controls.Add( mainView );
			mainView.BringToFront();
			// The status bar is refreshed on UI state changes, compared-snapshot changes and
			// back-stack changes; each of these handlers only calls RefreshStatusBar.
			profAppForm.ProfilerLogic.UIStateChanged += new EventHandler( profAppForm_UIStateChanged );
            profAppForm.RealTimeSession.ComparedSnapshotsChanged += new EventHandler(RealTimeSession_ComparedSnapshotsChanged);
			profAppForm.BackStackChanged += new EventHandler( profAppForm_BackStackChanged );
			
			// Swapping the bar and dock image collections to 24x24 versions works because both
			// collections use the same index for each icon.
			if( profileAppForm.Settings.UseLargeIcons )
			{
				barManager.Images = mainImagesLarge;
				dockManager1.Images = mainImagesLarge;
			}

			GaltaVan.UI.DisplayStateTracker.TrackForm( this );

			// When the available views change, the field-set combo is rebuilt through
			// AvailableClassesViewsChanged.
			profAppForm.AvailableViewsChanged += new EventHandler(profAppForm_BuiltInfoUpdated);
            
			profileProjectsControl.ProfilerApplication = profileAppForm;
            AvailableClassesViewsChanged();

            UpdateUI();
        }

        /// <summary>
        /// Rebuilds the Show combo from profAppForm.AvailableViews, wrapping each mode in ClassView
        /// so the combo shows readable text. The current mode is preselected; if it is not in the
        /// list, index 0 is used. For example, with views Standard, DisposeInfo and HeapUtilization
        /// and current mode HeapUtilization, index 2 is selected.
        /// </summary>
        public void AvailableClassesViewsChanged()
        {
            ClassViewMode[] views = profAppForm.AvailableViews;
            ClassView[] classViews = new ClassView[views.Length];
            int selectedIndex = 0;
            ClassViewMode curView = profAppForm.ProfilerLogic.CurrentClassViewMode;

            for(int i = 0; i < views.Length; i++)
            {
                classViews[i] = new ClassView(views[i]);
                if(views[i] == curView)
                    selectedIndex = i;
            }

            fieldSetsCombo.Items.Clear();
            fieldSetsCombo.Items.AddRange(classViews);
            // Assigning a new ClassView object can raise EditValueChanged, which passes the
            // selected mode on to ChangeClassView.
            fieldSetsItem.EditValue = classViews[selectedIndex];
		}
		
		/// <summary>
		/// Updates the UI.
		/// </summary>
		public void UpdateUI()
		{
            // Before OnLoad nothing is refreshed. A session that is being modified is also
            // skipped, so its state is not read half-changed.
            if(!layoutRestored)
                return;

            IProfileApplicationForm profAppForm = this.profAppForm;
            if(profAppForm == null || profAppForm.RealTimeSession == null || profAppForm.RealTimeSession.IsModifying) return;
            IProfilerLogic profLogic = profAppForm.ProfilerLogic;

            // prof is non-null only for a live ActiveSession. Other session kinds leave it null
            // but still count as psess below.
            ActiveSession prof = profAppForm.RealTimeSession.PrimarySession as ActiveSession;
            ProfilerEdition edition = ProfilerSettings.Edition;
            bool isProfessional = edition == ProfilerEdition.Professional;

            bool sessionActive = profAppForm.SessionActive;
            bool isMemoryDump = false;
            if( prof != null && prof.StartInfo.ProfilingType == ProfilingType.MemoryDump )
                isMemoryDump = true;

            bool isWin2000 = ProfilerSettings.IsWin2000;

            bool isHeapUtilizationCalculated;
            bool hasFailedMemoryAssertions = false;

            // Without a session, the heap-utilization toggle follows the default session settings
            // instead.
            SessionSettings defaultSettings;
            ProfilerSession psess = profAppForm.RealTimeSession.PrimarySession;
            if(psess != null)
            {
                isHeapUtilizationCalculated = psess.TrackHeapUtilization;

                hasFailedMemoryAssertions = psess.HasMemoryLeaks;
            }
            else
            { 
                defaultSettings = profileAppForm.DefaultSettings;
                isHeapUtilizationCalculated = defaultSettings.TrackHeapUtilization;
            }

			newProjectItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
			viewProjectsItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
            openProfilerProject.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;

            // A non-Professional edition hides the projects panel and records its previous state.
            // Switching back restores that state, and an AutoHide panel is collapsed at once
            // instead of being left open.
            if(!isProfessional)
            {
                if(dockPanelProjects.Visibility != DockVisibility.Hidden)
                {
                    lastDockVisibility = dockPanelProjects.Visibility;
                    dockPanelProjects.Visibility = DockVisibility.Hidden;
                }
            }
            else if(dockPanelProjects.Visibility == DockVisibility.Hidden)
            {
                dockPanelProjects.Visibility = lastDockVisibility;
                if(lastDockVisibility == DockVisibility.AutoHide)
                    dockPanelProjects.HideImmediately();
            }

			// Save-as needs a session that has at least one snapshot header or real-time data.
			saveAsSessionItem.Enabled = (psess != null) && 
				(psess.SessionFile.GetSnapshotHeaders().Length > 0 ||
                psess.HasRealTimeData); 

			openSessionItem.Enabled = !sessionActive;
			newSessionItem.Enabled = !sessionActive;

			profileApplicationItem.Enabled = !sessionActive;
            // WPF browser profiling is offered only when RetrieveWpfPresentationHost returns a
            // non-empty value.
            profilerBrowserAppButton.Enabled = !sessionActive && profileAppForm.RetrieveWpfPresentationHost().Length > 0;
            profileAspItem.Enabled = !sessionActive;
            profileServiceItem.Enabled = !sessionActive;
            profileWinStoreItem.Enabled = !sessionActive && profileAppForm.CanProfileWinStore;

            attachToItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
			attachToItem.Enabled = !sessionActive && isProfessional && !isWin2000;

            importDumpItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
		    // Precedence is (sessionActive && !isMemoryDump) ? false : isProfessional. A running
		    // live session disables the import; an idle state or an active dump session enables it
		    // for Professional only.
		    importDumpItem.Enabled = sessionActive && !isMemoryDump ? false : isProfessional;

			recentAppsItem.Enabled = !sessionActive && !StartProcessHistory.Instance.HistoryIsEmpty;

            // Both recent-items menus are rebuilt on every UpdateUI call.
            UpdateRecentSessions(sessionActive);
            UpdateRecentApps(sessionActive);

			showPerSecItem.Down = profLogic.ShowPerSec;
			// The percent toggle can show as pressed only when heap utilization is being tracked,
			// so it never shows as down while disabled.
			showHeapUtilItem.Down = isHeapUtilizationCalculated && profLogic.ShowHeapUtilAsPercent;
			showHeapUtilItem.Enabled = isHeapUtilizationCalculated;
            associateMemoryItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
            associateMemoryItem.Enabled = !isWin2000;
			associateMemoryItem.Down = profLogic.AssociateMemoryWithResource;

            backItem.Enabled = profAppForm.CanNavigateBack();
			forwardItem.Enabled = profAppForm.CanNavigateForward();
			memLeakItem.Visibility = hasFailedMemoryAssertions ? BarItemVisibility.Always : BarItemVisibility.Never;
            startProjectItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
            startProjectItem.Enabled = !sessionActive && profileAppForm.CurrentProject != null;

			// The Start/Stop button toggles: it offers Start for a live session that has not
			// started or has stopped, and in every other case it shows Stop. The image index
			// switches between 14 and 6 to match the caption.
			if( prof != null
                && ( prof.State == ActiveSessionState.NotStarted || prof.State == ActiveSessionState.Stopped )
                && prof.StartInfo.ProfilingType != ProfilingType.MemoryDump )
            {
                startStopItem.ImageIndex = 14;
                startStopItem.Caption = startStopItem.Hint = "Start";
                startStopItem.Enabled = true;
            }
            else
            {
			    startStopItem.ImageIndex = 6;
			    startStopItem.Caption = startStopItem.Hint = "Stop";
                // When sessionActive is false, the && stops before prof is read.
                startStopItem.Enabled = sessionActive && !prof.IsBusy;
			}

            renameSnapshotItem.Enabled = profAppForm.RealTimeSession.PrimarySnapshot != SnapshotHeader.Empty;

   			// Update fieldSetsCombo...
			ClassViewMode cvm = profLogic.CurrentClassViewMode;
			
			object oview = null;

			int viewIndex;
			// Finds the combo entry for the current class view mode. If none exists, the list is
			// rebuilt; otherwise that entry is reselected.
			for(viewIndex = 0; viewIndex < fieldSetsCombo.Items.Count; viewIndex++)
			{
				ClassView view = (ClassView)fieldSetsCombo.Items[viewIndex];
				if(view.ViewMode == cvm)
                {
                    oview = view;
					break;
                }
            }

            if(oview == null)
                AvailableClassesViewsChanged();
			else
				fieldSetsItem.EditValue = oview;

            // Update the Viw|Properties... item
            string propPagesCaption = "Property Pages"; 
            bool propPagesEnabled = false;
            ProfilerProject project = null;
            // The caption and enabled state of Property Pages, and the project save items, depend
            // on which pane last held focus. With the projects panel focused they act on the
            // selected project, and save is allowed only when that project is modified; otherwise
            // the two project save items are disabled.
            if(showFormIdle)
            {
                project = profileProjectsControl.GetSelectedProject(true);
                if(project != null)
                {
                    propPagesCaption = "Project Property Pages";
                    propPagesEnabled = true;
                    saveProjectAsItem.Enabled = true;
                    saveProjectItem.Enabled = project.IsModified;
                }
            }
            else
            {
                if(prof != null)
                {
                    propPagesCaption = "Session Property Pages";
                    propPagesEnabled = true;
                }
                saveProjectAsItem.Enabled = false;
                saveProjectItem.Enabled = false;
            }

            saveProjectAsItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
            saveProjectItem.Visibility = isProfessional ? BarItemVisibility.Always : BarItemVisibility.Never;
            viewPropertyPagesItem.Caption = propPagesCaption;
            viewPropertyPagesItem.Enabled = propPagesEnabled;

            // A null AutoResizeColumns value shows the item as unchecked.
            autoAdjustColItem.Checked = profileAppForm.AutoResizeColumns ?? false;

            this.Text = ComposeCaption();
            profileProjectsControl.UpdateUI();
            RefreshStatusBar();
        }

        /// <summary>
        /// Rebuilds the Recent sessions submenu from the saved history. Old links are disposed from
        /// last to first, together with their items, before new buttons are added with the file
        /// path in Tag. With an empty history the old links stay in place and the submenu is only
        /// disabled.
        /// </summary>
        private void UpdateRecentSessions( bool sessionActive )
        {
            string[] recentFiles = StartProcessHistory.RecentSessions.GetStrings(false);
            if( recentFiles.Length > 0 )
            {
                int linkIndex = recentSessionsItem.ItemLinks.Count;
                while( --linkIndex >= 0 )
                {
                    BarItemLink link = recentSessionsItem.ItemLinks[linkIndex];
                    link.Item.Dispose();
                    link.Dispose();
                }
                recentSessionsItem.ClearLinks();

                foreach( string file in recentFiles )
                {
                    BarButtonItem item = new BarButtonItem();
                    item.Caption = PathUtility.GetDisplayPath(file);
                    item.Tag = file;
                    item.ItemClick += new ItemClickEventHandler(recentSessionItem_ItemClick);
                    recentSessionsItem.AddItem(item);
                }

                recentSessionsItem.Enabled = !sessionActive;
            }
            else
            {
                recentSessionsItem.Enabled = false;
            }
        }

        /// <summary>
        /// Same rebuild as UpdateRecentSessions, but for previously profiled programs. Each caption
        /// is the display path, quoted if it contains a space, followed by the arguments, and the
        /// start info is kept in Tag for recentAppItem_ItemClick. For example, a path with a space
        /// and arguments "-x" shows as the quoted path, a space, then -x.
        /// </summary>
        private void UpdateRecentApps( bool sessionActive )
        {
            ProfileProcessStartInfo[] startInfos = StartProcessHistory.GetRecentStartInfos();
            if( startInfos.Length > 0 )
            {
                int linkIndex = recentAppsItem.ItemLinks.Count;
                while( --linkIndex >= 0 )
                {
                    BarItemLink link = recentAppsItem.ItemLinks[linkIndex];
                    link.Item.Dispose();
                    link.Dispose();
                }
                recentAppsItem.ClearLinks();

                foreach( ProfileProcessStartInfo startInfo in startInfos )
                {
                    BarButtonItem item = new BarButtonItem();
                    string programPath = startInfo.ProgramPath;
                    string displayPath = PathUtility.GetDisplayPath(programPath);
                    if( displayPath.IndexOf(' ') >= 0 )
                        displayPath = "\"" + displayPath + "\"";

                    if( startInfo.ProgramArguments.Length > 0 )
                        item.Caption = displayPath + " " + startInfo.ProgramArguments;
                    else
                        item.Caption = displayPath;

                    item.Tag = startInfo;
                    item.ItemClick += new ItemClickEventHandler(recentAppItem_ItemClick);
                    recentAppsItem.AddItem(item);
                }

                recentAppsItem.Enabled = !sessionActive;
            }
            else
            {
                recentAppsItem.Enabled = false;
            }
        }

        /// <summary>
        /// The counters and the status message share the bar, and only one of them is visible at a
        /// time. A non-empty StatusMessage shows the message and progress marquee and hides the
        /// counters. A null status resets the captions to zero text and hides peak and cancel.
        /// </summary>
        private void UpdateStatusBar( StatusInfo status )
        {
            bool hasMessage = status != null && !string.IsNullOrEmpty(status.StatusMessage);
            BarItemVisibility messageVisibility = hasMessage ? BarItemVisibility.Always : BarItemVisibility.Never;
            BarItemVisibility countersVisibility = hasMessage ? BarItemVisibility.Never : BarItemVisibility.Always;

            numInstancesItem.Visibility = countersVisibility;
            numBytesItem.Visibility = countersVisibility;
            numInstanceBytesItem.Visibility = countersVisibility;
            statusMessageItem.Visibility = messageVisibility;
            statusProgressItem.Visibility = messageVisibility;

            if( status != null )
            {
                // The delta format has a positive and a negative section, so the sign is always
                // shown: 1500 gives +1,500, -20 gives -20, and zero falls into the first section
                // and gives +0.
                numInstancesItem.Caption = string.Format( CultureHelper.GetFormatCulture(),
                    "Number of live instances: {0:N0} ({1:+#,0;-#,0})", status.InstanceCount, status.InstanceCountDelta );
                numBytesItem.Caption = string.Format( CultureHelper.GetFormatCulture(),
                    "Number of live bytes: {0:N0} ({1:+#,0;-#,0})", status.LiveBytes, status.LiveBytesDelta );
                numInstanceBytesItem.Caption = string.Format( CultureHelper.GetFormatCulture(),
                    "Instance data bytes collected: {0:N0}", status.InstanceDataBytes );

                // Peak bytes appear only when the status carries a value, and even then only while
                // the counters are visible.
                if( status.PeakBytes.HasValue )
                {
                    peakBytesItem.Caption = string.Format( CultureHelper.GetFormatCulture(), "Peak bytes: {0:N0}", status.PeakBytes );
                    peakBytesItem.Visibility = countersVisibility;
                }
                else
                {
                    peakBytesItem.Caption = "";
                    peakBytesItem.Visibility = BarItemVisibility.Never;
                }

                statusMessageItem.Caption = status.StatusMessage;
                cancelButtonItem3.Visibility = status.CanCancel ? BarItemVisibility.Always : BarItemVisibility.Never;
            }
            else
            {
                numInstancesItem.Caption = "Number of live instances: 0 (+0)";
                numBytesItem.Caption = "Number of live bytes: 0 (+0)";
                numInstanceBytesItem.Caption = "Instance data bytes collected: 0";
                peakBytesItem.Caption = "";
                peakBytesItem.Visibility = BarItemVisibility.Never;
                statusMessageItem.Caption = "";
                cancelButtonItem3.Visibility = BarItemVisibility.Never;
            }
        }

        private void RefreshStatusBar()
        {
            // Pulls the status from the application form; IProfileMainFormPartners.UpdateStatus
            // pushes a status in directly instead.
            UpdateStatusBar( profAppForm != null ? profAppForm.StatusInfo : null );
        }

        /// <summary>
        /// Uses the session title followed by a dash and the fixed application name, or only the
        /// application name when the title is empty.
        /// </summary>
        private string ComposeCaption()
        {
            string title = profAppForm.SessionTitle;
            if( title.Length > 0 )
                return string.Format( "{0} - {1}", title, ".NET Memory Profiler" );

            return ".NET Memory Profiler";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            profAppForm.NotifyMainFormShown();
        }

        /// <summary>
        /// base.OnClosing runs first so that subscribers can cancel the close. Only if it is still
        /// not cancelled is the application asked to confirm; a refusal cancels the close, and
        /// consent notifies the application that the main form is closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if( !e.Cancel )
            {
                if( !profAppForm.ConfirmClose() )
                    e.Cancel = true;
                else
                    profileAppForm.NotifyMainFormClosing();
            }

            // On an accepted close, the dock layout, task panel auto-hide flag, application
            // settings, main view layout and window geometry are saved in that order. A non-fatal
            // failure is logged and stops the remaining saves but not the close.
            if( !e.Cancel )
            {
                try
                {
                    dockManager1.SaveLayoutToXml(Path.Combine(ProfilerFolders.LocalApplicationDataFolder, RestoreDockLayoutFileName));
                    Properties.Settings.Default.TasksAutoHide = hoverPanelManager.IsAutoHidden;
                    profAppForm.SaveSettings();
                    ILayoutPersistable layout = mainView as ILayoutPersistable;
                    if( layout != null )
                        layout.SaveLayout();
                    Properties.Settings.Default.MainFormGeometry = FormGeometry.GetGeometry(this);
                    Properties.Settings.Default.Save();
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) ) throw;

                    log.Warn( "Failed to save dock layout." );
                }

                // Hides the window at once while the rest of closing continues.
                this.Visible = false;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Tries each application data folder in order and loads the first layout file that exists,
        /// then stops. A failure in one folder is logged and the next folder is tried. On success
        /// it marks the layout as restored and records the projects panel's visibility for later
        /// edition changes.
        /// </summary>
        private void RestoreDockLayout()
        {
            foreach( string folder in ProfilerFolders.LocalApplicationDataFolders )
            {
                try
                {
                    string layoutFile = Path.Combine(folder, RestoreDockLayoutFileName);
                    if( File.Exists(layoutFile) )
                    {
                        hoverPanelManager.RestoreLayout(layoutFile, Properties.Settings.Default.TasksAutoHide);
                        shouldRestoreDockLayout = true;
                        if( dockPanelProjects.Visibility != DockVisibility.Hidden )
                            lastDockVisibility = dockPanelProjects.Visibility;
                        break;
                    }
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) ) throw;

                    log.Error( "Failed to restore RestoreDockLayout", ex );
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Set first so that UpdateUI calls from here on do their work; the final UpdateUI
            // depends on it.
            layoutRestored = true;

            log.Info( "Restoring form geometry" );
            // If no saved geometry can be applied, AdjustInitialSize enlarges the window on wide
            // screens.
            if( !FormGeometry.RestoreGeometry(Properties.Settings.Default.MainFormGeometry, this) )
                AdjustInitialSize();

            // The dock manager is forced to initialize before the saved layout is applied to its
            // panels.
            dockManager1.ForceInitialize();
            RestoreDockLayout();

            ILayoutPersistable layout = mainView as ILayoutPersistable;
            log.Info( "Restoring main view layout" );
            if( layout != null )
                layout.RestoreLayout();

            // Registers the bar manager with the shared command UI provider and makes that
            // provider the default. Each AssociateCommand below binds a command to a bar item, so
            // the command system drives those items rather than click handlers here.
            DevExpressCommandUIProvider commandUIProvider = DevExpressCommandUIProvider.Current;
            DevExpressBarBuilder barBuilder = commandUIProvider.AddCommandBuilder(barManager);
            UICommandManager.DefaultCommandUIProvider = commandUIProvider;

            barBuilder.AssociateCommand(UICommand.COPY, copyItem);
            barBuilder.AssociateCommand(ProfilerCommands.CopyAll, copyAll);
            barBuilder.AssociateCommand(ProfilerCommands.CallStackFunctions, framesVisibilitySubItem);
            barBuilder.AssociateCommand(ProfilerCommands.ColumnChooser, columnChooserItem);
            barBuilder.AssociateCommand(ProfilerCommands.ManageIgnoredIssues, showIgnoredIssuesButton);
            barBuilder.AssociateCommand(ProfilerCommands.IgnoreRuntimeIssues, ignoreRuntimeIssuesItem);
            barBuilder.AssociateCommand(ProfilerCommands.OnlyNewIssues, onlyNewIssuesItem);
            barBuilder.AssociateCommand(UICommand.SAVE, saveSessionItem);
            barBuilder.AssociateCommand(ProfilerCommands.ProfileSilverlight, profileSilverlightItem);
            barBuilder.AssociateCommand(ProfilerCommands.ShowInstanceDetails, showInstanceDetailsItem);
            barBuilder.AssociateCommand(ProfilerCommands.CollectPeakSnapshot, collectPeakItem);
            barBuilder.AssociateCommand(ProfilerCommands.ResetPeak, resetPeakItem);
            barBuilder.AssociateCommand(ProfilerCommands.TrackPeaks, trackPeaksItem);
            barBuilder.AssociateCommand(ProfilerCommands.ManageFilters, manageFiltersItem);
            barBuilder.AssociateCommand(ProfilerCommands.CollectSnapshot, collectSnapshotItem);
            barBuilder.AssociateCommand(ProfilerCommands.CollectGen0Snapshot, collectGen0SnapshotItem);
            barBuilder.AssociateCommand(ProfilerCommands.AutoDetectNoDuplicates, noDuplicatesButton);
            barBuilder.AssociateCommand(ProfilerCommands.AutoDetectTrivialDuplicates, trivialDuplicatesButton);
            barBuilder.AssociateCommand(ProfilerCommands.AutoDetectAllDuplicates, allDuplicatesButton);
            barBuilder.AssociateCommand(ProfilerCommands.DetectDuplicates, detectDuplicatesButton);

            UpdateUI();
        }

        /// <summary>
        /// Only on screens wider than 1024 pixels, the window is widened to the working width minus
        /// 20 or to 1260 at most, and its height grows in the same ratio. For example, a 1200-wide
        /// working area and a 1000x650 form give width 1180 and height 1180/1000*650 = 767. The
        /// height is capped at working height minus 20 and never shrinks below the current height.
        /// </summary>
        private void AdjustInitialSize()
        {
            Screen screen = Screen.FromControl(this);
            if( screen != null )
            {
                if( screen.WorkingArea.Width > 1024 )
                {
                    int width;
                    if( screen.WorkingArea.Width < 1280 )
                        width = screen.WorkingArea.Width - 20;
                    else
                        width = 1260;

                    if( width > this.Width )
                    {
                        int height = Math.Min(screen.WorkingArea.Height - 20, (int)((double)width / (double)this.Width * this.Height));
                        height = Math.Max(height, this.Height);
                        this.Size = new Size(width, height);
                    }
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// ItemPress only logs the item name.
        /// </summary>
        private void barManager_ItemPress(object sender, ItemClickEventArgs e)
		{
            log.Info( "Perfoming command: " + e.Item.Name );
        }

        /// <summary>
        /// Every bar item click refreshes the whole UI, so state changes made by handlers show up
        /// in enabled states and captions.
        /// </summary>
        private void barManager_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            UpdateUI();
        }

        private void newSessionItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.EditNewSession(profAppForm);
        }

        private void profileApplicationItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ProfileApplication(profAppForm);
        }

        private void profilerBrowserAppButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ProfileBrowserApplication(profAppForm);
        }

        private void profileAspItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ProfileAsp(profAppForm);
        }

        private void fieldSetsCombo_EditValueChanged(object sender, EventArgs e)
        {
            // The second argument is true when the combo holds only one view.
            profAppForm.ProfilerLogic.ChangeClassView(((ClassView)fieldSetsItem.EditValue).ViewMode, fieldSetsCombo.Items.Count == 1);
        }

		private void openSessionItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profileAppForm.OpenSession(profAppForm);
		}

		private void newProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profileAppForm.NewProject();
		}

        /// <summary>
        /// Acts on the primary live session according to its state. Started stops it, and
        /// NotStarted starts it. Stopped first creates a new session with the old project, start
        /// info, settings, collection rules, comparison and symbol option under the main form's
        /// sync lock, then starts it. Other states and non-live sessions do nothing.
        /// </summary>
        private void startStopItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            ActiveSession session = profAppForm.RealTimeSession.PrimarySession as ActiveSession;
            if( session != null )
            {
                if( session.State == ActiveSessionState.Started )
                {
                    profAppForm.Stop( StopType.Regular );
                }
                else if( session.State == ActiveSessionState.NotStarted )
                {
                    profAppForm.StartPresentSession();
                }
                else if( session.State == ActiveSessionState.Stopped )
                {
                    ActiveSession newSession;
                    using( profAppForm.MainForm.SyncLock() )
                    {
                        newSession = profileAppForm.CreateSession( session.Project, session.StartInfo, session.Settings,
                            session.InstanceDataCollectionRules, session.Comparison, session.LoadSymbols );
                    }

                    try
                    {
                        profAppForm.StartPresentSession();
                    }
                    finally
                    {
                        // Release runs in finally, so it happens even when StartPresentSession
                        // throws.
                        newSession.Release();
                    }
                }
            }
        }

        [NoNewInstances( typeof(Component), IncludeSubclasses=true)]
        private void settingsItem_ItemClick( object sender, ItemClickEventArgs e )
        {
            profileAppForm.ShowOptions();
		}

		/// <summary>
		/// Chooses the target the same way UpdateUI does: the selected project while the projects
		/// panel is active, otherwise the primary live session. If the chosen target is missing, no
		/// dialog opens.
		/// </summary>
		private void viewPropertyPagesItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			GaltaVan.Profiler.ProfilerProject project = null;
			ActiveSession session = null;

            if(showFormIdle)
            {
                project = profileProjectsControl.GetSelectedProject(true);
                if(project == null)
				    return;
            }
            else
            {
                session = profAppForm.RealTimeSession.PrimarySession as ActiveSession;
                if(session == null)
                    return;
            }

            // The dialog is modal and is disposed by using when it returns.
            using(PropertiesForm dlg = new PropertiesForm())
            {
                if(project != null)
                    dlg.AssignProject(project);
                else
                    dlg.AssignSession(session);

				dlg.AssignHelpProvider(profileAppForm.HelpProvider);

    			dlg.ShowDialog(this);

            }
        }

		private void renameSnapshotItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profileAppForm.RenameSnapshot( profAppForm.RealTimeSession.PrimarySnapshot );
		}

        void saveAsSessionItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Save-as is requested only when a primary session exists; true is passed on to
            // SaveSession.
            if( profAppForm.RealTimeSession.PrimarySession != null )
                profAppForm.SaveSession( true );
        }

        private void showTypeResourceDetailsItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            UICommandManager.InvokeCommand(ProfilerCommands.ShowTypeResourceDetails, null, this, null);
        }

		private void ProfilerMainForm_Load(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Prompts for a project file path, confirming any overwrite. An existing path seeds the
        /// folder and file name; otherwise the project name without extension is suggested. A
        /// cancelled dialog saves nothing.
        /// </summary>
        private void SaveProjectAs(ProfilerProject project)
        {
            using( SaveFileDialog dlg = new SaveFileDialog() )
            {
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                dlg.Filter = "Profiler project files (*.prfproj)|*.prfproj";
                if( project.FilePath.Length > 0 )
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(project.FilePath);
                    dlg.FileName = Path.GetFileName(project.FilePath);
                }
                else
                {
                    dlg.FileName = project.NameWithoutExtension;
                }

                if( dlg.ShowDialog(this) == DialogResult.OK )
                {
                    string filePath = dlg.FileName;
                    try
                    {
                        project.Save(filePath);
                    }
                    catch( Exception ex )
                    {
                        // Fatal exceptions are rethrown; others are logged and shown to the user,
                        // and the project keeps its old path.
                        if( ExceptionManager.IsFatalException( ex ) ) throw;

                        log.Warn( string.Format( "Failed to save project '{0}'", filePath ), ex );
                        MessageBox.Show( this, string.Format( "Failed to save project: {0}", ex.Message ), ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error );
                    }
                }
            }
        }

        /// <summary>
        /// A project that has never been saved has an empty FilePath, so it goes through the Save
        /// As dialog; otherwise it is written back to its own file.
        /// </summary>
        private void SaveProject(ProfilerProject project)
        {
            string filePath = project.FilePath;
            if( filePath.Length == 0 )
            {
                SaveProjectAs(project);
                return;
            }

            try
            {
                project.Save(filePath);
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) ) throw;

                log.Warn( string.Format( "Failed to save project '{0}'", filePath ), ex );
                MessageBox.Show( this, string.Format( "Failed to save project: {0}", ex.Message ), ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

		private void saveProjectAsItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
		    // Both project save handlers act only while the projects panel is the active context,
		    // matching the items UpdateUI enables.
		    if(showFormIdle)
            {
                GaltaVan.Profiler.ProfilerProject project = profileProjectsControl.GetSelectedProject(true);
		        if(project != null)
		        {
		            SaveProjectAs(project);
		        }
		    }
		}

		private void saveProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
            if(showFormIdle)
            {
                GaltaVan.Profiler.ProfilerProject project = profileProjectsControl.GetSelectedProject(true);
                if( project != null ) 
                    SaveProject(project);
            }
        }

        private void openProfilerProject_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.OpenProject();
        }

		private void viewProjectsItem_ItemClick( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
		{
		    this.ToggleOrShowProject();
		}

        private void viewPropertiesItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
			dockPanelProperties.Show();
        }

		/// <summary>
		/// Only shows the projects panel; it never hides it.
		/// </summary>
		internal void ToggleOrShowProject()
		{
			dockPanelProjects.Show();
		}

		private void profAppForm_BuiltInfoUpdated(object sender, EventArgs e)
		{
            AvailableClassesViewsChanged();
		}

        void attachToItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // null is passed, so no target process is chosen in advance.
            profileAppForm.AttachToProcess(null);
        }

        private void importDumpItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ImportMemoryDump(null, true);
        }

        private void startProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if ( profileAppForm.CurrentProject != null )
			{
				profileAppForm.LaunchFromProject(profileAppForm.CurrentProject, profAppForm);
			}
		}

        /// <summary>
        /// The three toggles below flip a profiler logic flag; the following UpdateUI call sets the
        /// button's pressed state from that flag.
        /// </summary>
        private void showPerSecItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.profAppForm.ProfilerLogic.ShowPerSec = !this.profAppForm.ProfilerLogic.ShowPerSec;
        }

		private void showHeapUtilItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			this.profAppForm.ProfilerLogic.ShowHeapUtilAsPercent = !this.profAppForm.ProfilerLogic.ShowHeapUtilAsPercent;
		}

		private void profAppForm_UIStateChanged(object sender, EventArgs e)
		{
			RefreshStatusBar();
		}

        private void RealTimeSession_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            RefreshStatusBar();
        }

		void memLeakItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
            profAppForm.ViewMemLeaks();
		}

		private void profAppForm_BackStackChanged(object sender, EventArgs e)
		{
			RefreshStatusBar();
		}

		private void profileServiceItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
            profileAppForm.ProfileService(profAppForm);
        }

		private void profileWinStoreItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
            profileAppForm.ProfileWindowsStoreApplication(profAppForm);
		}

        /// <summary>
        /// Refreshing before a popup opens means menus show current enabled states.
        /// </summary>
        private void barManager_QueryShowPopupMenu(object sender, QueryShowPopupMenuEventArgs e)
        {
            UpdateUI();
        }

		private void backItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profAppForm.NavigateBack();
		}

		private void forwardItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profAppForm.NavigateForward();
		}

		private void aboutItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			using( AboutDialog dlg = new AboutDialog() )
			{
				dlg.ShowDialog(this);
			}
		}

        private void showInstanceDetailsItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            UICommandManager.InvokeCommand(ProfilerCommands.ShowInstanceDetails, null, this, null);
        }

        /// <summary>
        /// Enabled state and caption of the two details items are set when the View menu opens, by
        /// asking the command system; a null text falls back to a fixed caption. using disposes
        /// each updater.
        /// </summary>
        private void viewMenu_Popup(object sender, EventArgs e)
        {
            using( CommandUpdater updater = UICommandManager.UpdateCommand(ProfilerCommands.ShowInstanceDetails, this, null) )
            {
                showInstanceDetailsItem.Enabled = updater.Enabled;
                if( updater.Text != null )
                    showInstanceDetailsItem.Caption = updater.Text;
                else
                    showInstanceDetailsItem.Caption = "Show Instance Details";
            }

            using( CommandUpdater updater = UICommandManager.UpdateCommand(ProfilerCommands.ShowTypeResourceDetails, this, null) )
            {
                showTypeResourceDetailsItem.Enabled = updater.Enabled;
                if( updater.Text != null )
                    showTypeResourceDetailsItem.Caption = updater.Text;
                else
                    showTypeResourceDetailsItem.Caption = "Show Type/Resource Details";
            }
        }

        /// <summary>
        /// The Tag was set to the session file path in UpdateRecentSessions.
        /// </summary>
        private void recentSessionItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string sessionFile = (string)e.Item.Tag;
            profileAppForm.OpenRecentSession(profAppForm, sessionFile);
        }

        private void recentAppItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ProfileProcessStartInfo startInfo = (ProfileProcessStartInfo)e.Item.Tag;
            profileAppForm.ProfileFromHistory(startInfo, null);
        }

		private void contentsItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			profileAppForm.HelpProvider.ShowHelpContents();
		}

        void pdfManualItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ShowPdfManual();
        }

        void associateMemoryItem_ItemClick( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
        {
            this.profAppForm.ProfilerLogic.AssociateMemoryWithResource = !this.profAppForm.ProfilerLogic.AssociateMemoryWithResource;
		}

        private void exitItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.Close();
        }

        private void enterRegKeyButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            LicenseInfoDialog.ShowLicenseInfo(this);
        }

        private void resetLayoutItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            profileAppForm.ResetLayout();
        }

        /// <summary>
        /// The setting is a nullable bool: null becomes true, and a set value is inverted.
        /// </summary>
        private void autoAdjustColItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if(profileAppForm.AutoResizeColumns.HasValue)
                profileAppForm.AutoResizeColumns = !profileAppForm.AutoResizeColumns;
            else
                profileAppForm.AutoResizeColumns = true;
        }

		/// <summary>
		/// Deletes the saved layout in the main data folder; File.Delete does not throw for a
		/// missing file. The task panel is then reset to not auto-hidden and RestoreDockLayout
		/// runs, which still loads a layout file from any other data folder that has one.
		/// </summary>
		internal void resetLayoutToDefault()
		{
			string layoutFile = null;
			try
			{
				layoutFile = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, RestoreDockLayoutFileName);
				File.Delete(layoutFile);
			}
			catch( Exception ex )
			{
				if( ExceptionManager.IsFatalException( ex ) ) throw;

				log.Warn( String.Format( "Failed to delete dockwindows layout file '{0}'.", layoutFile ), ex );
			}

            Properties.Settings.Default.TasksAutoHide = false;

			RestoreDockLayout();
		}

		/// <summary>
		/// Resizes the dockPanelProjects so that it actually "hides" in the
		/// auto-hidden tab.
		/// </summary>
		private void HideProjects()
		{
			// The panel is docked and made visible so its size can be set, and the scaled stored
			// bounds are applied. It is then switched back to AutoHide and collapsed at once.
			dockPanelProjects.DockTo(DockingStyle.Left);
			dockPanelProjects.Visibility = DockVisibility.Visible;
			dockPanelProjects.FloatSize = this.autoHideClientBounds.Size;
			dockPanelProjects.Width = this.autoHideClientBounds.Width;
			dockPanelProjects.Visibility = DockVisibility.AutoHide;
            dockPanelProjects.HideImmediately();
        }
   		
		private void autoHideContainer1_Click(object sender, EventArgs e)
		{				
		}
        
        /// <summary>
        /// Both command listener methods forward to the main view when it implements
        /// IUICommandListener, and report false otherwise.
        /// </summary>
        bool IUICommandListener.ProcessCommand(UICommand command, CommandState state)
        {
            IUICommandListener listener = mainView as IUICommandListener;

            return listener != null && listener.ProcessCommand(command, state);
        }

        bool IUICommandListener.UpdateCommand(UICommand command, CommandUpdater updater)
        {
            IUICommandListener listener = mainView as IUICommandListener;
            
            return listener != null && listener.UpdateCommand(command, updater);
        }

        /// <summary>
        /// Lets the application push a status directly, bypassing the pull done by
        /// RefreshStatusBar.
        /// </summary>
        void IProfileMainFormPartners.UpdateStatus(StatusInfo status)
        {
            UpdateStatusBar(status);
        }

        public UICommandBindingCollection CommandBindings
        {
            get
            {
                // Bindings are looked up in UICommandManager for this form, not stored on the
                // form.
                return UICommandManager.GetCommandBindings(this);
            }
        }

        IPopupControl IProfileMainFormPartners.TaskListUI
        {
            get
            {
                return this.taskListControl;
            }
        }

        /// <summary>
        /// Raised only when there are subscribers, with an empty EventArgs.
        /// </summary>
        private void cancelButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if( StatusCancelClick != null )
                StatusCancelClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Wraps a ClassViewMode for the Show combo: the combo displays ToString, and UpdateUI and
        /// fieldSetsCombo_EditValueChanged read ViewMode back.
        /// </summary>
        private sealed class ClassView
        {
            internal ClassViewMode ViewMode;

            internal ClassView(ClassViewMode viewMode)
            {
                ViewMode = viewMode;
            }

            public override string ToString()
            {
                switch( ViewMode )
                {
                    case ClassViewMode.Standard:
                        return "Standard";
                    case ClassViewMode.DisposeInfo:
                        return "Dispose Info";
                    case ClassViewMode.MemoryLeaks:
                        return "Memory Leaks";
                    case ClassViewMode.HeapUtilization:
                        return "Heap Utilization";
                    default:
                        // Any mode other than the four listed makes ToString throw, so such a view
                        // cannot be shown in the combo.
                        throw new InvalidOperationException("Invalid view.");
                }
            }
        }
    }
}
