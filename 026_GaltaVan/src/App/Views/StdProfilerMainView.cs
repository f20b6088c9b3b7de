/*
 * Keeps the main profiler view in step with one snapshot comparison. It listens to comparison,
 * settings, filter, status-message and ignored-issue events, works out what changed since the last
 * call, and passes those changes to the registered comparison presenters and to its own public
 * events. A new snapshot pair or a new comparison version cancels the running comparison analysis
 * and starts a fresh asynchronous one. When that finishes, a second background operation applies
 * the result before the presenters are closed and reactivated. Bound commands toggle peak
 * tracking, analysis depth and function visibility and handle saving, a back/forward list of
 * presenter view states drives navigation, and loaded projects are saved to and restored from an
 * XML user-state file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.Threading;
using System.IO;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;
using System.Globalization;
using X;

namespace App.Views
{
    public partial class StdProfilerMainView : IProfilerView, IMainView, IDisposable
    {
        /// <summary>
        /// Used only to log non-fatal failures while saving or restoring the user-state file and
        /// while reloading projects from it.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.StdProfilerMainView" );

        #region Private declarations
        private static readonly object mutex = new object();
        #endregion

        /// <summary>
        /// Every event except ViewChanged is raised through the application's SyncInvoker rather
        /// than invoked directly. ViewChanged is called on the current thread in OnViewChanged.
        /// </summary>
        public event EventHandler SessionChanged;
        public event EventHandler SnapshotChanged;
        public event EventHandler ComparisonChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler MessageChanged;
        public event EventHandler ViewChanged;

        /// <summary>
        /// Registers this view's command handlers with the command container. Four of the five
        /// bindings also supply an update handler that sets enabled or checked state.
        /// TRACK_PEAK_MEMORY is bound with a process handler only.
        /// </summary>
        private void initCommands()
        {
            var bindings = commandContainer.CommandBindings;

            bindings.Add( new UICommandBinding( ItemCommands.CLEAR_PEAK_SNAPSHOT, this.commandProcessClearPeakSnapshot, this.commandUpdateClearPeak ) );
            bindings.Add( new UICommandBinding( ItemCommands.RESET_PEAK_SNAPSHOT, this.commandProcessResetPeakSnapshot, this.commandUpdateResetPeak ) );
            bindings.Add( new UICommandBinding( ItemCommands.TRACK_PEAK_MEMORY_TOOLBAR, this.commandProcessTrackPeakMemoryToolbar, this.commandUpdateTrackPeakMemoryToolbar ) );
            bindings.Add( new UICommandBinding( ItemCommands.TRACK_PEAK_MEMORY, this.commandProcessTrackPeakMemory ) );
            bindings.Add( new UICommandBinding( ItemCommands.REFRESH_TASKS, commandProcessRefreshTasks, this.commandUpdateRefreshTasks ) );
        }


        #region Commands

        /// <summary>
        /// The command is marked handled even when resetPeakSnapshot returns without doing
        /// anything, so it is not passed on to other handlers.
        /// </summary>
        private void commandProcessResetPeakSnapshot( object sender, ProcessUICommandEventArgs args )
        {
            resetPeakSnapshot();
            args.Handled = true;
        }

        /// <summary>
        /// The peak is reset only when the primary session is an ActiveSession in the Running
        /// state. Any other session, a null one, or any other state returns without touching the
        /// peak snapshot.
        /// </summary>
        private void resetPeakSnapshot()
        {
            ActiveSession session = this.Comparison.PrimarySession as ActiveSession;
            if( session == null ||
                session.State != ActiveSessionState.Running )
            {
                return;
            }

            session.ResetPeakSnapshot();
        }

        private void commandProcessClearPeakSnapshot( object sender, ProcessUICommandEventArgs args )
        {
            clearPeakSnapshot();
            args.Handled = true;
        }

        /// <summary>
        /// The enabled state comes from CanResetPeakSnapshot. Checked is left unchanged.
        /// </summary>
        private void commandUpdateResetPeak( object sender, UpdateUICommandEventArgs args )
        {
            args.CommandUpdater.Enabled = this.CanResetPeakSnapshot;
            args.Handled = true;
        }

        /// <summary>
        /// Flips TrackPeakMemory on the active session's settings, or on the application default
        /// settings when there is no active session. With no session, the default therefore changes
        /// for the next session. Nothing here checks edition or instance tracking;
        /// commandUpdateTrackPeakMemoryToolbar disables the command in those cases.
        /// </summary>
        private void commandProcessTrackPeakMemoryToolbar( object sender, ProcessUICommandEventArgs args )
        {
            SessionSettings settings;
            if( this.activeSession != null )
            {
                settings = activeSession.Settings;
            }
            else
            {
                settings = application.DefaultSettings;
            }

            settings.TrackPeakMemory = !settings.TrackPeakMemory;

            args.Handled = true;
        }

        /// <summary>
        /// Outside the Studio edition the updater is left untouched and the command is only marked
        /// handled. In Studio, a live but attached active session yields no settings. So does a
        /// loaded primary session when there is no active session. With no settings the command is
        /// disabled and unchecked, as it is when instance tracking is anything other than
        /// FullProfiling.
        /// </summary>
        private void commandUpdateTrackPeakMemoryToolbar( object sender, UpdateUICommandEventArgs args )
        {
            if( ProfilerSettings.Edition == ProfilerEdition.Studio )
            {
                SessionSettings settings = null;
                if( this.activeSession != null )
                {
                    if( !activeSession.IsAttached )
                    {
                        settings = activeSession.Settings;
                    }
                }
                else if( this.primarySession == null )
                {
                    settings = application.DefaultSettings;
                }

                // Example: an active session that is not attached, with FullProfiling and
                // TrackPeakMemory false, gives Enabled true and Checked false. The same session
                // with any other instance-tracking mode gives Enabled false and Checked false.
                if( settings != null && settings.InstanceTracking == InstanceTracking.FullProfiling )
                {
                    args.CommandUpdater.Enabled = true;
                    args.CommandUpdater.Checked = settings.TrackPeakMemory;
                }
                else
                {
                    args.CommandUpdater.Enabled = false;
                    args.CommandUpdater.Checked = false;
                }
            }
            args.Handled = true;
        }

        private void commandProcessRefreshTasks( object sender, ProcessUICommandEventArgs args )
        {
            taskListPresenter.Refresh();
            args.Handled = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends presenter activation into the navigation history. The sender must be an
        /// IBrowserPresenter or the cast throws.
        /// </summary>
        private void presenter_Activated( object sender, EventArgs e )
        {
            this.activatePresenter( (IBrowserPresenter)sender );
        }

        /// <summary>
        /// Duplicates are skipped, so each presenter is called once per broadcast loop in this
        /// view.
        /// </summary>
        internal void AddListener( ComparisonPresenter listener )
        {
            if( !listeners.Contains( listener ) )
            {
                listeners.Add( listener );
            }
        }

        internal void RemoveListener( ComparisonPresenter listener )
        {
            listeners.Remove( listener );
        }

        /// <summary>
        /// The setter is private and is called only from initSessionInfo. Assigning the same
        /// session does nothing.
        /// </summary>
        public ProfilerSession PrimarySession
        {
            get
            {
                return primarySession;
            }
            private set
            {
                // The PeakSnapshotCollected handler moves from the old session to the new one.
                // Only the current primary session's peak collections then refresh the toolbar,
                // and the old session keeps no reference to this view through that event.
                if( primarySession != value )
                {
                    // Passivate
                    ActiveSession activeSession = primarySession as ActiveSession;
                    if( activeSession != null )
                    {
                        activeSession.PeakSnapshotCollected -= this.peakSnapshotCollected;
                    }

                    primarySession = value;

                    // Activate
                    activeSession = primarySession as ActiveSession;
                    if( activeSession != null )
                    {
                        activeSession.PeakSnapshotCollected += this.peakSnapshotCollected;
                    }

                    // Filters are recomputed against the new session before any session-changed
                    // notification is raised.
                    RefreshFilters();
                }
            }
        }

        /// <summary>
        /// Compares the comparison's current session, snapshots, version and dual-sessions flag
        /// with values cached from the previous call, and updates those caches. It then raises
        /// notifications in a fixed order: session, snapshot, controller task reset, presenter
        /// session/comparison/refresh calls, analysis restart, and finally view selection. The
        /// parameter forces snapshot handling even when the snapshot headers are unchanged.
        /// </summary>
        private void initSessionInfo( bool primarySnapshotChanged )
        {
            // Cancels any pending background operation that applies filters or analysis results,
            // so it cannot finish against state this call is about to replace.
            stopWatchDog();

            // With no comparison, or a disposed one, nothing is reconciled and the cached values
            // keep their previous contents.
            if( this.comparison == null || this.comparison.IsDisposed )
            {
                return;
            }

            ProfilerSession newPrimarySession = this.comparison.PrimarySession;
            SnapshotHeader newPrimarySnapshot = this.comparison.PrimarySnapshot;
            SnapshotHeader newComparisonSnapshot = this.comparison.ComparisonSnapshot;

            // The new version is cached at once, so a later call with the same version reports no
            // version change.
            bool versionChanged = this.comparison.Version != this.version;
            this.version = this.comparison.Version;

            bool primarySessionChanged = newPrimarySession != this.primarySession;

            bool dualSessionsChanged = this.comparison.DualSessions != lastDualSessions;
            lastDualSessions = comparison.DualSessions;

            bool comparerChanged = false;
            // A different primary or comparison header forces primarySnapshotChanged to true, even
            // when the caller passed false.
            if( newPrimarySnapshot != lastPrimarySnapshot ||
                newComparisonSnapshot != lastComparisonSnapshot )
            {
                primarySnapshotChanged = true;
            }

            // The analysis is restarted only on a version change. comparerChanged becomes true if
            // an analysis task was running or the snapshots changed. Example: the version changes
            // with no task running and the same snapshots, so comparerChanged stays false and the
            // existing analysisResult is kept.
            if( versionChanged )
            {
                if( this.rankingPeopleSetTask != null )
                {
                    this.rankingPeopleSetTask.Cancel();
                    // PendingChanged is detached and the field cleared. The Completed handler
                    // compares its sender with this field, so a result from the cancelled task is
                    // ignored.
                    this.rankingPeopleSetTask.PendingChanged -= this.rankingPeopleSetTask_PendingChanged;
                    this.rankingPeopleSetTask = null;

                    comparerChanged = true;
                }

                if( primarySnapshotChanged )
                {
                    comparerChanged = true;
                }

                if( comparerChanged )
                {
                    // The old result and its status message are dropped before a new analysis
                    // starts, so CurrentAnalysis never reports a result for other snapshots.
                    this.analysisResult = null;
                    if( this.analysisMessage != null )
                    {
                        this.analysisMessage.Dispose();
                    }
                    this.analysisMessage = null;
                }
            }

            if( primarySessionChanged )
            {
                // Goes through the property so the peak-snapshot subscription moves and filters
                // are refreshed before SessionChanged is raised below.
                this.PrimarySession = newPrimarySession;
            }

            lastPrimarySnapshot = newPrimarySnapshot;
            lastComparisonSnapshot = newComparisonSnapshot;

            // Everything raised through SyncInvoker in this block runs while the invoker is
            // suspended. The finally ensures Resume runs even when a presenter or event handler
            // throws.
            application.SyncInvoker.Suspend();
            try
            {
                if( primarySessionChanged )
                {
                    OnSessionChanged( EventArgs.Empty );
                }
                if( primarySnapshotChanged )
                {
                    application.SyncInvoker.RaiseEvent( this.SnapshotChanged, this, EventArgs.Empty );
                }
                if( primarySessionChanged || primarySnapshotChanged )
                {
                    // The comparison controller's task is reset whenever the session or the
                    // snapshot pair changed.
                    comparisonController.ResetTask();
                }
                if( primarySessionChanged )
                {
                    foreach( ComparisonPresenter presenter in this.listeners )
                    {
                        presenter.SessionChanged();
                    }
                }
                if( primarySnapshotChanged )
                {
                    foreach( ComparisonPresenter presenter in this.listeners )
                    {
                        presenter.OnComparisonChanged();
                    }
                }
                if( versionChanged )
                {
                    foreach( ComparisonPresenter presenter in this.listeners )
                    {
                        presenter.OnRefresh();
                    }
                }
                // Presenters are closed and ComparisonChanged is raised before a new analysis
                // starts, so views stop showing the discarded result first.
                if( comparerChanged )
                {
                    foreach( ComparisonPresenter presenter in this.listeners )
                    {
                        presenter.OnClosing();
                    }

                    OnComparisonChanged( EventArgs.Empty );

                    // When no primary snapshot is selected, no analysis is started and
                    // analysisResult stays null.
                    if( this.comparison.PrimarySnapshot != SnapshotHeader.Empty )
                    {
                        // The status message appears at once. updateAnalysisTask below replaces it
                        // with text chosen by the new task's pending state.
                        this.analysisMessage = this.application.StatusMessageTracker.AddMessage( "Analysing compared snapshots...", 10 );

                        // The primary session's suppressed issues go to the analysis together with
                        // the controller's analyse-fully flag.
                        IgnoredIssuesCollection[] ignored = AnalysisUtility.GetSuppressedAnalysisIssues( this.primarySession );
                        this.rankingPeopleSetTask = this.comparison.AnalyseComparisonAsync( this.comparisonController.GetAnalyseFully(),
                                                                                            ignored, null );

                        this.rankingPeopleSetTask.Completed += this.rankingPeopleSetTask_Completed;
                        this.rankingPeopleSetTask.PendingChanged += this.rankingPeopleSetTask_PendingChanged;

                        this.updateAnalysisTask();
                    }
                }
                if( primarySnapshotChanged )
                {
                    showStart();
                }
            }
            finally
            {
                application.SyncInvoker.Resume();
            }

            // The toolbar summary is rebuilt only after Resume. A dual-sessions change re-runs
            // showStart, which runs a second time when the snapshots also changed.
            if( primarySnapshotChanged )
            {
                updateToolbar();
            }
            if( dualSessionsChanged )
            {
                showStart();
            }
        }

        /// <summary>
        /// Cancels and forgets lastVersion2Task, so only the most recently started background
        /// operation can act on its completion.
        /// </summary>
        private void stopWatchDog()
        {
            if( lastVersion2Task != null )
            {
                lastVersion2Task.Cancel();
                lastVersion2Task = null;
            }
        }

        /// <summary>
        /// Results are ignored unless the sender is still the current analysis task; a cancelled or
        /// replaced task is no longer in the field. The field is cleared before updateAnalysisTask,
        /// which therefore removes the status message. With a result, SetActiveAnalysisResult runs
        /// through comparison.ExecuteAsync. Its completion delegate checks again that it is still
        /// lastVersion2Task before closing presenters, raising ComparisonChanged and reactivating
        /// them.
        /// </summary>
        private void rankingPeopleSetTask_Completed( object sender, OperationCompletedEventArgs<AnalysisResult> args )
        {
            if( sender == this.rankingPeopleSetTask )
            {
                this.rankingPeopleSetTask.PendingChanged -= this.rankingPeopleSetTask_PendingChanged;
                this.rankingPeopleSetTask = null;

                updateAnalysisTask();

                if( args.HasResult )
                {
                    this.analysisResult = args.Result;

                    // Any earlier background operation is cancelled so it cannot overwrite or
                    // follow the result being applied here.
                    stopWatchDog();

                    OperationInfo opInfo = null;
                    this.lastVersion2Task = comparison.ExecuteAsync(
                        opInfo,
                        delegate( AsyncWorkerBase worker )
                        {
                            this.comparison.SetActiveAnalysisResult( this.analysisResult, worker );
                        },
                        delegate( AsyncOp operation )
                        {
                            // A newer operation, such as one started by RefreshFilters, makes this
                            // completion a no-op.
                            if( operation == this.lastVersion2Task )
                            {
                                this.lastVersion2Task = null;

                                if( operation.HasResult )
                                {
                                    foreach( ComparisonPresenter presenter in this.listeners )
                                    {
                                        presenter.OnClosing();
                                    }

                                    OnComparisonChanged( EventArgs.Empty );

                                    foreach( ComparisonPresenter presenter in this.listeners )
                                    {
                                        presenter.OnActivated();
                                    }
                                }
                            }
                        } );
                }
            }
        }

        /// <summary>
        /// The pending state decides the status text, so each change rebuilds the message.
        /// </summary>
        private void rankingPeopleSetTask_PendingChanged( object sender, EventArgs e )
        {
            this.updateAnalysisTask();
        }


        /// <summary>
        /// Always disposes the current status message. A new one is created only while an analysis
        /// task exists, with text that says whether it is waiting on other background work. Called
        /// with no task, it just clears the message.
        /// </summary>
        private void updateAnalysisTask()
        {
            if( this.analysisMessage != null )
            {
                this.analysisMessage.Dispose();
            }
            this.analysisMessage = null;

            if( this.rankingPeopleSetTask != null )
            {
                string message;
                if( this.rankingPeopleSetTask.IsPending )
                {
                    message = "Analysing compared snapshots... (Waiting for other background calculations)";
                }
                else
                {
                    message = "Analysing compared snapshots...";
                }

                this.analysisMessage = this.application.StatusMessageTracker.AddMessage( message, 10 );
            }
        }


        /// <summary>
        /// Outside the Studio edition this returns an empty array. In Studio it lists, in loaded
        /// order, every loaded project that contains the session.
        /// </summary>
        private static IList<ProfilerProject> GetContainingProjects( ProfilerSession session )
        {
            if( ProfilerSettings.Edition == ProfilerEdition.Studio )
            {
                List<ProfilerProject> projects = new List<ProfilerProject>();

                ProfilerProject[] loadedProjects = IProfilerApplication.GetInstance().GetLoadedProjects();
                foreach( ProfilerProject project in loadedProjects )
                {
                    if( project.Contains( session ) )
                        projects.Add( project );
                }

                return projects;
            }
            return ArrayUtilities<ProfilerProject>.Empty;
        }

        /// <summary>
        /// Restarts the comparison analysis. When removeIgnoredIssues is true and a result exists,
        /// the current result is pruned first and presenters are closed and notified, so the pruned
        /// result shows before the rerun. The running task is cancelled, and a new one starts only
        /// when a primary snapshot is selected. Example: analyse-fully switched off passes false,
        /// so there is no pruning, only the restart.
        /// </summary>
        private void SetAnalysisResult( bool removeIgnoredIssues )
        {
            if( removeIgnoredIssues && this.analysisResult != null )
            {
                this.analysisResult.RemoveIgnoredIssues( this.comparisonController.GetAnalyseFully() );
                foreach( ComparisonPresenter presenter in this.listeners )
                {
                    presenter.OnClosing();
                }
                OnComparisonChanged( EventArgs.Empty );
            }

            // PendingChanged is detached before Cancel, and clearing the field makes the Completed
            // handler ignore this task.
            if( this.rankingPeopleSetTask != null )
            {
                this.rankingPeopleSetTask.PendingChanged -= this.rankingPeopleSetTask_PendingChanged;
                this.rankingPeopleSetTask.Cancel();
                this.rankingPeopleSetTask = null;
            }

            // The task is null at this point, so this call only removes the old status message.
            updateAnalysisTask();

            if( this.comparison.PrimarySnapshot != SnapshotHeader.Empty )
            {
                this.analysisMessage = this.application.StatusMessageTracker.AddMessage( "Analysing compared snapshots...", 10 );

                IgnoredIssuesCollection[] ignored = AnalysisUtility.GetSuppressedAnalysisIssues( this.primarySession );
                this.rankingPeopleSetTask = this.comparison.AnalyseComparisonAsync( this.comparisonController.GetAnalyseFully(),
                                                                                    ignored, null );

                this.rankingPeopleSetTask.PendingChanged += this.rankingPeopleSetTask_PendingChanged;
                this.rankingPeopleSetTask.Completed += this.rankingPeopleSetTask_Completed;

                this.updateAnalysisTask();
            }
        }

        /// <summary>
        /// A non-empty status message takes precedence and yields an all-zero summary with no peak
        /// value. Otherwise the counts come from the comparison, and each delta is the primary
        /// figure minus the comparison figure. Example: 1200 live instances against 1000 in the
        /// comparison snapshot gives a delta of 200.
        /// </summary>
        public SnapshotSummary CreateSnapshotSummary()
        {
            if( !string.IsNullOrEmpty( this.StatusMessage ) )
            {
                return new SnapshotSummary( false, 0, 0, 0L, 0L, 0L, null, this.StatusMessage );
            }

            // While the comparison is being modified it is treated as having no snapshot, so
            // counts are not read mid-update.
            bool hasSnapshot = this.Comparison != null &&
                               !this.Comparison.IsModifying &&
                               this.Comparison.PrimarySnapshot != SnapshotHeader.Empty;

            long? peakBytes = null;
            ActiveSession session = this.Comparison != null ? this.Comparison.PrimarySession as ActiveSession : null;
            if( session != null )
            {
                // Peak bytes are reported only for an ActiveSession that tracks peak memory and
                // has collected a peak snapshot. Otherwise the value stays null.
                PeakSnapshot peakSnapshot = session.Settings.TrackPeakMemory ? session.PeakSnapshot : null;
                if( peakSnapshot != null )
                {
                    peakBytes = peakSnapshot.TotalBytesCount;
                }
            }

            // The peak-comparison flag needs a non-zero peak comparison mode and an existing peak
            // snapshot.
            bool isPeakComparison = this.ComparisonController.GetPeakComparisonMode() != 0 && this.ComparisonController.HasPeakSnapshot();
            if( hasSnapshot )
            {
                return new SnapshotSummary( isPeakComparison,
                                            this.Comparison.LiveInstancesCount,
                                            this.Comparison.LiveInstancesCount - this.Comparison.ComparisonLiveInstancesCount,
                                            this.Comparison.LiveBytesCount,
                                            this.Comparison.LiveBytesCount - this.Comparison.ComparisonLiveBytesCount,
                                            this.Comparison.InstanceDataSize,
                                            peakBytes,
                                            this.StatusMessage );
            }

            // Without a snapshot, the peak flag and peak bytes are still reported with zero
            // counts.
            return new SnapshotSummary( isPeakComparison, 0, 0, 0L, 0L, 0L, peakBytes, this.StatusMessage );
        }

        /// <summary>
        /// Skipped while the comparison is being modified. Otherwise the summary is pushed to the
        /// command container and the UI is updated.
        /// </summary>
        private void updateToolbar()
        {
            if( this.Comparison != null && !this.Comparison.IsModifying )
            {
                commandContainer.SetSnapshotSummary( this.CreateSnapshotSummary() );
                Application.UpdateUI();
            }
        }

        /// <summary>
        /// Each peak collection on the primary session refreshes the toolbar so the peak byte
        /// figure stays current.
        /// </summary>
        private void peakSnapshotCollected( object sender, EventArgs e )
        {
            updateToolbar();
        }

        /// <summary>
        /// Without a session, GetAvailableViews reads the default settings, so a settings change
        /// can change the available tabs. showStart runs before presenters get OnLoaded.
        /// </summary>
        private void application_DefaultSettingsChanged( object sender, EventArgs e )
        {
            showStart();
            foreach( ComparisonPresenter presenter in this.listeners )
            {
                presenter.OnLoaded();
            }
        }

        private void preferences_PreferencesChanged( object sender, EventArgs e )
        {
            foreach( ComparisonPresenter presenter in this.listeners )
            {
                presenter.PreferencesChanged();
            }
        }

        /// <summary>
        /// Looks for the controller's active view among the available views. If it is gone, the
        /// first view is selected, with true passed when it is the only one. GetAvailableViews
        /// always returns at least TreeView, so views[0] exists. SelectionChanged is raised on
        /// every call.
        /// </summary>
        private void showStart()
        {
            TabPageInfo[] views = this.GetAvailableViews();
            int activeIndex = -1;
            for( int i = 0; i < views.Length; i++ )
            {
                if( views[i] == this.ComparisonController.GetActiveView() )
                {
                    activeIndex = i;
                    break;
                }
            }

            application.SyncInvoker.Suspend();
            try
            {
                this.OnSelectionChanged( EventArgs.Empty );
                if( activeIndex < 0 )
                {
                    // Example: an attached session gives only TreeView. If the active view was
                    // Analysis, TreeView is selected and true is passed.
                    this.ComparisonController.SetActiveView( views[0], views.Length == 1 );
                }
            }
            finally
            {
                application.SyncInvoker.Resume();
            }
        }

        private void comparison_SessionChanged( object sender, EventArgs e )
        {
            // The filter cache is cleared before reconciling, because cached filters belong to the
            // previous session.
            filterCache = null;
            this.initSessionInfo( false );
        }

        private void comparison_SnapshotsChanged( object sender, EventArgs e )
        {
            // Passing true forces snapshot notifications even when the header pair compares equal
            // to the cached one.
            this.initSessionInfo( true );
        }

        private void comparison_Changed( object sender, EventArgs e )
        {
            this.initSessionInfo( false );
        }

        private void application_StatusMessagesChanged( object sender, EventArgs e )
        {
            ActiveStatusMessage message = this.application.StatusMessageTracker.TopMessage;
            // With no top message the status becomes an empty string, which lets
            // CreateSnapshotSummary return to real counts.
            this.statusMessage = message != null ? message.Message : "";

            OnMessageChanged( EventArgs.Empty );
        }

        private void application_IgnoredIssuesChanged( object sender, EventArgs e )
        {
            // true prunes ignored issues from the current result before rerunning the analysis.
            this.SetAnalysisResult( true );
        }

        private void application_FiltersChanged( object sender, EventArgs e )
        {
            // A pending background operation is cancelled before filters are recomputed and a new
            // comparison of filters may start.
            if( lastVersion2Task != null )
            {
                lastVersion2Task.Cancel();
                lastVersion2Task = null;
            }
            RefreshFilters();
        }

        /// <summary>
        /// Clears the filter cache, gathers the current filters and records which have no compared
        /// result yet, then makes all of them active. If some are missing, they are compared in the
        /// background and presenters are reactivated only when that operation has a result.
        /// Otherwise presenters are reactivated at once. Example: three filters with one not yet
        /// compared starts a background comparison of that one.
        /// </summary>
        public void RefreshFilters()
        {
            filterCache = null;
            List<TypeInstancesFilterDefinition> missingFilters = new List<TypeInstancesFilterDefinition>();
            IList<TypeInstancesFilterDefinition> filters = getTypeInstancesFilters();
            foreach( TypeInstancesFilterDefinition filter in filters )
            {
                if( this.Comparison.GetComparedFilter( filter ) == null )
                {
                    missingFilters.Add( filter );
                }
            }

            this.Comparison.ActiveTypeInstancesFilters = filters;

            if( missingFilters.Count > 0 )
            {
                OperationInfo opInfo = null;
                this.lastVersion2Task = this.Comparison.ExecuteAsync(
                    opInfo,
                    delegate( AsyncWorkerBase worker )
                    {
                        this.Comparison.CompareFilters( missingFilters, worker );
                    },
                    delegate( AsyncOp operation )
                    {
                        if( operation.HasResult )
                        {
                            foreach( ComparisonPresenter presenter in this.listeners )
                            {
                                presenter.OnActivated();
                            }
                        }
                    } );
                // Returns so presenters are not activated twice; the completion delegate activates
                // them instead.
                return;
            }

            foreach( ComparisonPresenter presenter in this.listeners )
            {
                presenter.OnActivated();
            }
        }

        public IProfilerApplication Application
        {
            get
            {
                return application;
            }
        }

        /// <summary>
        /// Empty string when there is no primary session.
        /// </summary>
        public string SessionName
        {
            get
            {
                if( this.Comparison.PrimarySession != null )
                {
                    return this.Comparison.PrimarySession.DisplayName;
                }
                return "";
            }
        }

        public LeaksViewControl LeaksView
        {
            get
            {
                return leaksView;
            }
        }

        public IToolbarModel ToolbarModel
        {
            get
            {
                return toolbarModel;
            }
        }

        public ProfilerComparison Comparison
        {
            get
            {
                return comparison;
            }
        }

        public AnalysisResult CurrentAnalysis
        {
            get
            {
                return analysisResult;
            }
        }

        public IComparisonController ComparisonController
        {
            get
            {
                return comparisonController;
            }
        }

        /// <summary>
        /// Without a primary session, the application's default EnableDisposeTracker setting
        /// decides.
        /// </summary>
        public bool IsDisposeTrackingEnabled
        {
            get
            {
                if( this.Comparison.PrimarySession != null )
                {
                    return this.Comparison.PrimarySession.DisposeTrackerEnabled;
                }
                return application.DefaultSettings.EnableDisposeTracker;
            }
        }

        public bool HasLeaks
        {
            get
            {
                return this.Comparison.PrimarySession != null &&
                       this.Comparison.PrimarySession.HasMemoryLeaks;
            }
        }

        /// <summary>
        /// An attached session, or a dual-session comparison, offers only the tree view. Otherwise
        /// the tab count is worked out first and the array is filled in the fixed order TreeView,
        /// DisposeTrackerView, Analysis, MemoryLeaks. The same conditions drive both steps, so the
        /// array is filled exactly. Without a session, leaks are false and the tracking flags come
        /// from the default settings. Example: heap utilization and dispose tracking on, no leaks,
        /// gives three tabs: TreeView, DisposeTrackerView, Analysis.
        /// </summary>
        public TabPageInfo[] GetAvailableViews()
        {
            ProfilerSession session = comparison.PrimarySession;

            bool hasLeaks = false;
            bool trackHeapUtilization = false;
            bool trackDispose = false;
            // Unreachable instances come from the comparison, so they can enable Analysis even
            // when heap utilization tracking is off.
            bool trackUnreachable = comparison.HasUnreachableInstances;

            if( session != null && session.IsAttached )
            {
                return new TabPageInfo[] { TabPageInfo.TreeView };
            }
            else if( this.Comparison.DualSessions )
            {
                return new TabPageInfo[] { TabPageInfo.TreeView };
            }

            if( session != null )
            {
                hasLeaks = session.HasMemoryLeaks;
                trackHeapUtilization = session.TrackHeapUtilization;
                trackDispose = session.DisposeTrackerEnabled;
            }
            else
            {
                SessionSettings settings = application.DefaultSettings;
                trackHeapUtilization = settings.TrackHeapUtilization;
                trackDispose = settings.EnableDisposeTracker;
            }

            int tabCount = 1;
            if( hasLeaks )
                tabCount++;
            if( trackHeapUtilization || trackUnreachable )
                tabCount++;
            if( trackDispose )
                tabCount++;

            TabPageInfo[] tabs = new TabPageInfo[tabCount];
            int i = 0;
            tabs[i++] = TabPageInfo.TreeView;
            if( trackDispose )
                tabs[i++] = TabPageInfo.DisposeTrackerView;
            if( trackHeapUtilization || trackUnreachable )
                tabs[i++] = TabPageInfo.Analysis;
            if( hasLeaks )
                tabs[i++] = TabPageInfo.MemoryLeaks;

            return tabs;
        }

        /// <summary>
        /// Keeps only filters whose compared result exists and is not empty, in the order of
        /// getTypeInstancesFilters.
        /// </summary>
        public ComparedFilterInfo[] GetComparedFilters()
        {
            List<ComparedFilterInfo> comparedFilters = new List<ComparedFilterInfo>();

            foreach( TypeInstancesFilterDefinition filter in getTypeInstancesFilters() )
            {
                ComparedFilterInfo comparedFilter = this.Comparison.GetComparedFilter( filter );

                if( comparedFilter != null && !comparedFilter.IsEmpty )
                {
                    comparedFilters.Add( comparedFilter );
                }
            }

            return comparedFilters.ToArray();
        }

        /// <summary>
        /// Requires a primary session with leaks that is neither attached nor part of a
        /// dual-session comparison.
        /// </summary>
        public bool CanShowLeaks
        {
            get
            {
                ProfilerSession session = comparison.PrimarySession;

                if( session == null )
                    return false;

                return this.HasLeaks && session.IsAttached == false && this.Comparison.DualSessions == false;
            }
        }

        /// <summary>
        /// Unlike CanShowLeaks, this works with no session, falling back to the default
        /// dispose-tracker setting.
        /// </summary>
        public bool CanShowDisposeTracker
        {
            get
            {
                ProfilerSession session = comparison.PrimarySession;
                bool isAttached = session != null ? session.IsAttached : false;

                return this.IsDisposeTrackingEnabled && isAttached == false && this.Comparison.DualSessions == false;
            }
        }

        /// <summary>
        /// All three raisers pass EventArgs.Empty through SyncInvoker, whatever argument they
        /// receive.
        /// </summary>
        protected virtual void OnComparisonChanged( EventArgs e )
        {
            application.SyncInvoker.RaiseEvent( this.ComparisonChanged, this, EventArgs.Empty );
        }

        protected virtual void OnSelectionChanged( EventArgs e )
        {
            application.SyncInvoker.RaiseEvent( this.SelectionChanged, this, EventArgs.Empty );
        }

        protected virtual void OnMessageChanged( EventArgs e )
        {
            application.SyncInvoker.RaiseEvent( this.MessageChanged, this, EventArgs.Empty );
        }

        /// <summary>
        /// First asks presenters and the leaks view whether they can close, then offers to save a
        /// modified primary session. Yes saves through QuickSaveSession, and a failed save keeps
        /// the session open. No closes without saving. Cancel keeps it open. On success the
        /// comparison's primary session is set to null. An unexpected exception is reported and the
        /// session is then treated as closable.
        /// </summary>
        public bool CanCloseSession()
        {
            isClosing = true;
            bool canClose;
            try
            {
                canClose = this.closePresenters( true );
                if( canClose && !leaksView.CanClose() )
                {
                    canClose = false;
                }

                if( canClose )
                {
                    ProfilerSession session = this.Comparison.PrimarySession;

                    if( session != null && session.IsModified )
                    {
                        CultureInfo culture = FormatSettings.Culture;
                        string format = "The .NET Memory Profiler session '{0}' has been modified. Do you want to save it?";
                        DialogResult result = MessageBox.Show(
                            string.Format( culture, format, session.DisplayName ),
                            ".NET Memory Profiler",
                            MessageBoxButtons.YesNoCancel,
                            MessageBoxIcon.Exclamation );

                        if( result == DialogResult.Cancel )
                        {
                            canClose = false;
                        }
                        if( result == DialogResult.Yes && !QuickSaveSession() )
                        {
                            canClose = false;
                        }
                    }

                    if( canClose )
                    {
                        this.Comparison.PrimarySession = null;
                    }
                }
            }
            catch( Exception ex )
            {
                ExceptionManager.UnexpectedException( ex );
                canClose = true;
            }

            if( canClose )
            {
                isClosing = false;
            }

            return canClose;
        }

        public bool IsClosing
        {
            get
            {
                return isClosing;
            }
        }

        public bool CanShowSource
        {
            get
            {
                return application.CanShowSource;
            }
        }

        public void ShowSource( string file, int line )
        {
            application.ShowSource( file, line );
        }

        /// <summary>
        /// Cancels the analysis, then stops any ActiveSession and disposes the comparison. Failures
        /// there are reported rather than thrown, so the remaining cleanup still runs. After that
        /// it detaches application handlers, disposes the status message and the presenters, and
        /// removes the command handlers. Removing handlers with new delegate instances works
        /// because delegates compare by target and method.
        /// </summary>
        public virtual void Dispose()
        {
            if( rankingPeopleSetTask != null )
            {
                rankingPeopleSetTask.Cancel();
                rankingPeopleSetTask = null;
            }

            if( comparison != null )
            {
                try
                {
                    ActiveSession attachedSession = comparison.PrimarySession as ActiveSession;
                    if( attachedSession != null )
                    {
                        // The live session is stopped before the comparison that holds it is
                        // disposed.
                        attachedSession.Stop( true );
                    }
                    comparison.Dispose();
                }
                catch( Exception ex )
                {
                    ExceptionManager.UnexpectedException( ex );
                }
            }
            comparison = null;

            if( application != null )
            {
                application.GetPreferences().PreferencesChanged -=
                    new EventHandler( this.preferences_PreferencesChanged );
                application.DefaultSettings.SettingsChanged -=
                    new EventHandler( this.application_DefaultSettingsChanged );
                application.StatusMessageTracker.MessagesChanged -=
                    new EventHandler( this.application_StatusMessagesChanged );

                application.RemoveIgnoredIssuesChangedHandler( new EventHandler( this.application_IgnoredIssuesChanged ) );
                application.RemoveFiltersChangedHandler( new EventHandler( this.application_FiltersChanged ) );
                application.RemoveView( this );
            }

            if( analysisMessage != null )
            {
                analysisMessage.Dispose();
                analysisMessage = null;
            }

            productionProfilingPresenter.Dispose();
            trackerView.Dispose();
            typeFilterPresenter.Dispose();
            typeDetailsPresenter.Dispose();
            resourceView.Dispose();
            typeInstanceView.Dispose();
            resourceInstanceView.Dispose();
            contentView.Dispose();
            modelView.Dispose();
            overviewPresenter.Dispose();

            commandContainer.RemoveProcessHandler( new ProcessUICommandEventHandler( this.commandContainer_ProcessCommand ) );
            commandContainer.RemoveUpdateHandler( new UpdateUICommandEventHandler( this.commandContainer_UpdateCommand ) );
        }

        public MainViewControl MainControl
        {
            get
            {
                return mainControl;
            }
        }

        ITypeFilterPresenter IProfilerView.TypeFilterPresenter
        {
            get
            {
                return typeFilterPresenter;
            }
        }

        internal TypeFilterPresenter TypeFilterPresenter
        {
            get
            {
                return typeFilterPresenter;
            }
        }

        internal ProductionProfilingPresenter ProductionProfilingPresenter
        {
            get
            {
                return productionProfilingPresenter;
            }
        }

        IPresenterHost IProfilerView.TaskListPresenter
        {
            get
            {
                return taskListPresenter;
            }
        }

        internal TaskListPresenter TaskListPresenter
        {
            get
            {
                return taskListPresenter;
            }
        }

        internal SessionViewPresenter SessionViewPresenter
        {
            get
            {
                return sessionViewPresenter;
            }
        }

        ITypeDetailsPresenter IProfilerView.TypeDetailsPresenter
        {
            get
            {
                return typeDetailsPresenter;
            }
        }

        internal TypeDetailsPresenter2 TypeDetailsPresenter
        {
            get
            {
                return typeDetailsPresenter;
            }
        }

        public IResourceView ResourceView
        {
            get
            {
                return resourceView;
            }
        }

        public ITypeInstanceView TypeInstanceView
        {
            get
            {
                return typeInstanceView;
            }
        }

        public IResourceInstanceView ResourceInstanceView
        {
            get
            {
                return resourceInstanceView;
            }
        }

        public ITrackerView TrackerView
        {
            get
            {
                return trackerView;
            }
        }

        public IContentView ContentView
        {
            get
            {
                return contentView;
            }
        }

        public IModelView ModelView
        {
            get
            {
                return modelView;
            }
        }

        /// <summary>
        /// Any state other than NotStarted or Stopped counts as running. The result gates
        /// PROFILE_SILVERLIGHT.
        /// </summary>
        public bool IsSessionRunning
        {
            get
            {
                ActiveSession session = this.comparison.PrimarySession as ActiveSession;
                return session != null && session.State != ActiveSessionState.NotStarted && session.State != ActiveSessionState.Stopped;
            }
        }

        public string StatusMessage
        {
            get
            {
                return statusMessage;
            }
        }

        /// <summary>
        /// Only the Studio edition writes state. The file has a UserState root with a
        /// LoadedProjects list of LoadedProject paths and an optional ActiveProject path. Projects
        /// with an empty FilePath are never written. Fatal exceptions are rethrown, and others are
        /// logged so a failed save does not interrupt the caller.
        /// </summary>
        public void SaveUserState()
        {
            if( ProfilerSettings.Edition != ProfilerEdition.Studio )
            {
                return;
            }

            string filePath = Path.Combine( ProfilerFolders.ApplicationDataFolder, "UserState.xml" );
            try
            {
                ProfilerProject[] loadedProjects = Application.GetLoadedProjects();
                ProfilerProject activeProject = Application.GetActiveProject();

                // The writer creates or overwrites the file. The finally closes it even when
                // writing fails part way.
                System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter( filePath, System.Text.Encoding.UTF8 );

                try
                {
                    xw.WriteStartElement( "UserState" );

                    xw.WriteStartElement( "LoadedProjects" );
                    for( int i = 0; i < loadedProjects.Length; i++ )
                    {
                        if( loadedProjects[i].FilePath.Length > 0 )
                        {
                            xw.WriteElementString( "LoadedProject", loadedProjects[i].FilePath );
                        }
                    }
                    xw.WriteEndElement();

                    if( activeProject != null && activeProject.FilePath.Length > 0 )
                    {
                        xw.WriteElementString( "ActiveProject", activeProject.FilePath );
                    }
                    xw.WriteEndElement();
                }
                finally
                {
                    xw.Close();
                }
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) )
                {
                    throw;
                }

                log.Warn( String.Format( "Failed to save user state to '{0}'.", filePath ), ex );
            }
        }

        /// <summary>
        /// Reads the layout written by SaveUserState: the loaded projects are reloaded first, then
        /// the active project is picked among them. A missing file or another edition returns
        /// silently. Any format error is thrown as an exception, caught below and logged, and fatal
        /// exceptions are rethrown.
        /// </summary>
        public void RestoreUserState()
        {
            if( ProfilerSettings.Edition != ProfilerEdition.Studio )
            {
                return;
            }

            string filePath = Path.Combine( ProfilerFolders.ApplicationDataFolder, "UserState.xml" );

            if( !File.Exists( filePath ) )
            {
                return;
            }

            try
            {
                System.Xml.XmlTextReader xr = new System.Xml.XmlTextReader( filePath );
                // Prohibits DTD processing and removes the resolver, so the reader neither
                // processes a DTD nor resolves external resources.
                xr.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                xr.XmlResolver = null;

                try
                {
                    xr.ReadStartElement( "UserState" );

                    // The LoadedProjects element is required. Without it, an XmlException is
                    // thrown and then logged by the outer catch.
                    if( !xr.IsStartElement( "LoadedProjects" ) )
                    {
                        throw new System.Xml.XmlException( "Invalid file format." );
                    }

                    string projectFile;
                    // A self-closing LoadedProjects element has no end tag, so it is skipped with
                    // a single Read instead of ReadStartElement/ReadEndElement.
                    if( !xr.IsEmptyElement )
                    {
                        xr.ReadStartElement( "LoadedProjects" );

                        while( xr.IsStartElement( "LoadedProject" ) )
                        {
                            projectFile = xr.ReadElementString( "LoadedProject" );

                            // Paths that no longer exist are skipped without a log entry. A
                            // project that fails to load is logged and the next one is tried.
                            if( File.Exists( projectFile ) )
                            {
                                try
                                {
                                    Application.LoadProject( projectFile );
                                }
                                catch( Exception ex )
                                {
                                    if( ExceptionManager.IsFatalException( ex ) )
                                    {
                                        throw;
                                    }
                                    log.Warn(
                                        String.Format( "Failed to load project '{0}' from user state", projectFile ),
                                        ex );
                                }
                            }
                        }


                        xr.ReadEndElement();
                    }
                    else
                    {
                        xr.Read();
                    }

                    // The active project is matched by exact path among the projects now loaded,
                    // and the last match wins. With no match, ActivateProject receives null.
                    ProfilerProject activeProject = null;
                    if( xr.IsStartElement( "ActiveProject" ) )
                    {
                        string activeProjectFile = xr.ReadElementString( "ActiveProject" );
                        ProfilerProject[] loadedProjects = Application.GetLoadedProjects();
                        for( int i = 0; i < loadedProjects.Length; i++ )
                        {
                            if( loadedProjects[i].FilePath == activeProjectFile )
                            {
                                activeProject = loadedProjects[i];
                            }
                        }
                    }
                    Application.ActivateProject( activeProject );

                    // Consumes the closing UserState tag, so a malformed tail is reported as a
                    // failure.
                    xr.ReadEndElement();
                }
                finally
                {
                    xr.Close();
                }
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) )
                {
                    throw;
                }

                log.Warn( String.Format( "Failed to restore user state to '{0}'.", filePath ), ex );
            }
        }

        public void ClearPrimarySession()
        {
            this.Comparison.PrimarySession = null;
        }

        /// <summary>
        /// Raises SessionChanged, then moves the four session handlers from the previous active
        /// session to the comparison's current primary session when it is an ActiveSession. The
        /// activeSession field is updated only here. The type filter is refreshed when one of the
        /// four detail presenters is current. History restarts with a single entry, because entries
        /// refer to the old session's data.
        /// </summary>
        protected void OnSessionChanged( EventArgs e )
        {
            application.SyncInvoker.RaiseEvent( this.SessionChanged, this, EventArgs.Empty );

            if( activeSession != null )
            {
                activeSession.StateChanged -= this.activeSession_StateChanged;
                activeSession.SosHackFailed -= this.activeSession_SosHackFailed;
                activeSession.RuntimeVersionMismatch -= this.activeSession_RuntimeVersionMismatch;
                activeSession.SingleProcessRunning -= this.activeSession_SingleProcessRunning;
            }

            activeSession = this.Comparison.PrimarySession as ActiveSession;

            if( activeSession != null )
            {
                activeSession.StateChanged += this.activeSession_StateChanged;
                activeSession.SosHackFailed += this.activeSession_SosHackFailed;
                activeSession.RuntimeVersionMismatch += this.activeSession_RuntimeVersionMismatch;
                activeSession.SingleProcessRunning += this.activeSession_SingleProcessRunning;
            }

            if( currentPresenter == resourceView ||
                currentPresenter == typeDetailsPresenter ||
                currentPresenter == resourceInstanceView ||
                currentPresenter == typeInstanceView )
            {
                typeFilterPresenter.Refresh();
            }

            ResetViewHistory();
        }

        /// <summary>
        /// The user chooses whether snapshot collection continues. No sets Cancel on the event
        /// arguments.
        /// </summary>
        private void activeSession_SosHackFailed( object sender, CancelEventArgs e )
        {
            DialogResult result = MessageBox.Show( this.Application.TopLevelWindow,
                                                   "A workaround for a memory leak in the .NET runtime has failed. Without this workaround, collection of snapshots will cause much higher memory usage and run much slower. (The failure probably occured because your system is running a version of .NET Framework that we have not tested. To help us solve this issue, please inform us by sending an e-mail to support@profiler.example.)"
                                                   + Environment.NewLine + Environment.NewLine +
                                                   "Do you want to continue with the snapshot collection anyway?",
                                                   ".NET Memory Profiler",
                                                   MessageBoxButtons.YesNo,
                                                   MessageBoxIcon.Exclamation );
            if( result == DialogResult.No )
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The dialog is disposed after use. Only a Cancel result cancels; any other result lets
        /// profiling continue.
        /// </summary>
        private void activeSession_SingleProcessRunning(object sender, SingleProcessApplicationRunningEventArgs e)
        {
            using( var runningAppsForm = new RunningAppsForm(e.ProcessName) )
            {
                DialogResult dialogResult = runningAppsForm.ShowDialog();
                e.Cancel = dialogResult == DialogResult.Cancel;
            }
        }

        private void comparisonController_AnalyseFullyChanged( object sender, EventArgs e )
        {
            // The flag doubles as removeIgnoredIssues, so switching full analysis on prunes
            // ignored issues from the current result before the rerun.
            this.SetAnalysisResult( comparisonController.GetAnalyseFully() );
        }

        /// <summary>
        /// Each matched command is marked handled and the method returns. Other commands are left
        /// for other handlers. SAVE is enabled only for a modified primary session and is otherwise
        /// marked handled without setting Enabled. FUNCTION_VISIBILITY expects an
        /// ItemsCommandUpdater, or the cast throws.
        /// </summary>
        private void commandContainer_UpdateCommand( object sender, UpdateUICommandEventArgs args )
        {
            if( args.Command == ItemCommands.ANALYSE_FULLY )
            {
                args.CommandUpdater.Checked = this.comparisonController.GetAnalyseFully();
                args.CommandUpdater.Enabled = true;
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.SESSION_PROPERTIES )
            {
                args.CommandUpdater.enable();
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.FUNCTION_VISIBILITY )
            {
                ItemsCommandUpdater cmdUpdater = (ItemsCommandUpdater)( args.CommandUpdater );
                cmdUpdater.SelectedItem = new FunctionVisibilityItem( this.ComparisonController.GetFunctionVisibility() );
                // Function visibility is available only when there is a primary session and the
                // comparison has call stacks.
                cmdUpdater.Enabled = this.comparison.PrimarySession != null && this.comparison.HasComparisonCallStacks;
                args.Handled = true;
                return;
            }
            if( args.Command == UICommand.SAVE )
            {
                if( this.primarySession != null && this.primarySession.IsModified )
                {
                    args.CommandUpdater.Enabled = true;
                }
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.PROFILE_SILVERLIGHT )
            {
                args.CommandUpdater.Enabled = application.CanProfileSilverlight && !this.IsSessionRunning;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Handles the commands routed by commandContainer_UpdateCommand. Unmatched commands stay
        /// unhandled. A FUNCTION_VISIBILITY selection that is not a FunctionVisibilityItem changes
        /// nothing but is still marked handled.
        /// </summary>
        private void commandContainer_ProcessCommand( object sender, ProcessUICommandEventArgs args )
        {
            if( args.Command == ItemCommands.ANALYSE_FULLY )
            {
                comparisonController.SetAnalyseFully( !comparisonController.GetAnalyseFully() );
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.SESSION_PROPERTIES )
            {
                application.ShowSessionProperties( comparison.PrimarySession );
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.FUNCTION_VISIBILITY )
            {
                ItemsCommandState cmdState = (ItemsCommandState)( args.CommandState );
                FunctionVisibilityItem visibilityItem = cmdState.SelectedItem as FunctionVisibilityItem;
                if( visibilityItem != null )
                {
                    this.ComparisonController.SetFunctionVisibility( visibilityItem.VisibilityLevel );
                }
                args.Handled = true;
                return;
            }
            if( args.Command == ItemCommands.PROFILE_SILVERLIGHT )
            {
                application.StartSilverlightProfiling( this );
                args.Handled = true;
                return;
            }
            if( args.Command == UICommand.SAVE )
            {
                QuickSaveSession();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Acts only when a session exists and no primary snapshot is selected. Headers are scanned
        /// newest to oldest, skipping peak snapshots: the first hit becomes the primary and the
        /// second becomes the comparison. If every header is a peak snapshot, the newest becomes
        /// the primary with no comparison. Example: [A, B, Peak] gives primary B and comparison A.
        /// An empty array leaves both Empty.
        /// </summary>
        public void SelectLatestSnapshot()
        {
            if( comparison.PrimarySession != null && comparison.PrimarySnapshot == SnapshotHeader.Empty )
            {
                SnapshotHeader[] headers = comparison.PrimarySession.SessionFile.GetActiveSnapshotHeaders();
                SnapshotHeader primarySnapshot = SnapshotHeader.Empty;
                SnapshotHeader comparisonSnapshot = SnapshotHeader.Empty;
                for( int i = headers.Length - 1; i >= 0; i-- )
                {
                    if( headers[i].SnapshotGC != SnapshotCollection.Peak )
                    {
                        if( primarySnapshot == SnapshotHeader.Empty )
                        {
                            primarySnapshot = headers[i];
                        }
                        else
                        {
                            comparisonSnapshot = headers[i];
                            break;
                        }
                    }
                }

                if( primarySnapshot == SnapshotHeader.Empty && headers.Length > 0 )
                {
                    primarySnapshot = headers[headers.Length - 1];
                }

                selectSnapshots( primarySnapshot, comparisonSnapshot, null, null );
            }
        }

        /// <summary>
        /// The state argument must be an ActiveSession. Only a profiler error, process crash,
        /// failed attach or unsupported runtime produces a message. The user is asked to save only
        /// when nothing has been saved yet, the end action is None and there is savable data. Yes
        /// saves with the settings' snapshot selection, and No calls ClearModified. Otherwise a
        /// plain message is shown. Presenters always get OnSnapshotsChanged afterwards.
        /// </summary>
        private void handleSessionStopped( object state )
        {
            ActiveSession session = (ActiveSession)state;
            try
            {
                string message = null;
                switch( session.StopReason )
                {
                    case ProfilerStopReason.ProfilerError:
                    case ProfilerStopReason.ProcessCrashed:
                    case ProfilerStopReason.AttachFailed:
                    case ProfilerStopReason.RuntimeNotSupported:
                        message = session.StopMessage;
                        break;
                }

                if( message != null )
                {
                    if( session.SavedSessionFile == null && session.Settings.SessionEndAction == SessionEndAction.None && HasSavableData() )
                    {
                        message += "\nDo you want to save profiler session?";
                        DialogResult result = MessageBox.Show( mainControl.TopLevelControl, message, ".NET Memory Profiler", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation );
                        if( result == DialogResult.Yes )
                        {
                            this.SaveSession( session.Settings.SelectSaveSnapShots );
                        }
                        else
                        {
                            session.ClearModified();
                        }
                    }
                    else
                    {
                        MessageBox.Show( mainControl.TopLevelControl, message, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                    }
                }

                notifySnapshotsChanged();
                Application.UpdateUI();
            }
            catch( Exception ex )
            {
                // Rethrows when UnexpectedException returns true. Otherwise the UI is still
                // updated after the failure.
                if( ExceptionManager.UnexpectedException( ex ) )
                {
                    throw;
                }
                Application.UpdateUI();
            }
        }

        private void notifySnapshotsChanged()
        {
            foreach( ComparisonPresenter presenter in this.listeners )
            {
                presenter.OnSnapshotsChanged();
            }
        }

        /// <summary>
        /// Active snapshots or real-time data make a session worth saving. No session means false.
        /// </summary>
        public bool HasSavableData()
        {
            ProfilerSession session = this.Comparison.PrimarySession;
            if( session != null )
            {
                if( session.SessionFile.GetActiveSnapshotHeaders().Length > 0 || session.HasRealTimeData )
                {
                    return true;
                }
            }
            return false;
        }

        public bool SaveSession( bool selectSnapshots )
        {
            return this.saveSessionAs( null, selectSnapshots );
        }

        /// <summary>
        /// Without a session it returns false. When quick save is not possible, the save-as path
        /// comes from the ActiveSession's saved file, otherwise from a non-temporary session file,
        /// otherwise null. A failed quick save shows an error and returns false, while fatal
        /// exceptions are rethrown.
        /// </summary>
        public bool QuickSaveSession()
        {
            ProfilerSession session = this.Comparison.PrimarySession;
            if( session != null )
            {
                if( !session.CanQuickSave )
                {
                    string filePath = null;
                    ActiveSession runningSession = session as ActiveSession;
                    if( runningSession != null && runningSession.SavedSessionFile != null )
                    {
                        filePath = runningSession.SavedSessionFile.FilePath;
                    }
                    else if( !session.SessionFile.IsTemporaryFile )
                    {
                        filePath = session.SessionFile.FilePath;
                    }
                    return this.saveSessionAs( filePath, false );
                }

                try
                {
                    session.QuickSave();
                    return true;
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) )
                    {
                        throw;
                    }
                    MessageBox.Show( Application.TopLevelWindow,
                                     string.Format( "Failed to save session file.\r\n{0}", ex.Message ),
                                     ".NET Memory Profiler",
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Hand );
                }
            }
            return false;
        }

        private bool isSaveSupported()
        {
            return true;
        }

        /// <summary>
        /// The dialog opens only when leaks exist. In a dual-session comparison no comparison
        /// snapshot is passed.
        /// </summary>
        public void ShowMemoryLeaks()
        {
            ProfilerSession session = this.Comparison.PrimarySession;
            if( session != null )
            {
                MemoryLeak[] leaks = session.GetAllMemoryLeaks();
                if( leaks.Length > 0 )
                {
                    using( MemoryLeaksForm form = new MemoryLeaksForm() )
                    {
                        form.Initialize( session,
                                         this.Comparison.PrimarySnapshot,
                                         this.Comparison.DualSessions ? null : this.Comparison.ComparisonSnapshot,
                                         leaks,
                                         this.Comparison.GetMemoryLeaks() );
                        form.ShowDialog( mainControl.TopLevelControl );
                    }
                }
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The current view state is stored before moving, so navigating forward again restores it.
        /// innerNavigating is set during Refresh, so the resulting activation adds no history
        /// entry.
        /// </summary>
        public void NavigateBack()
        {
            storeViewState();
            HistoryEntry entry = moveBack();
            if( entry != null )
            {
                entry.Presenter.ApplyViewState( entry.State );
                innerNavigating = true;
                entry.Presenter.Refresh();
                innerNavigating = false;
            }
        }

        public void NavigateForward()
        {
            storeViewState();
            HistoryEntry entry = moveForward();
            if( entry != null )
            {
                entry.Presenter.ApplyViewState( entry.State );
                innerNavigating = true;
                entry.Presenter.Refresh();
                innerNavigating = false;
            }
        }

        /// <summary>
        /// Assumes historyPos indexes an existing entry. It overwrites that entry's state with the
        /// presenter's current state.
        /// </summary>
        private void storeViewState()
        {
            HistoryEntry entry = history[historyPos];
            entry.State = entry.Presenter.CreateViewState();
        }

        /// <summary>
        /// Drops every entry after the current position, then removes the last entry if its state
        /// is temporary, appends the new entry and points at it. Example: history [A, B, C] at
        /// position 0 becomes [A]. If A's state is temporary it is removed as well. Adding D then
        /// gives [A, D] at position 1, or [D] at position 0.
        /// </summary>
        private void addHistoryEntry( HistoryEntry entry )
        {
            if( historyPos + 1 < history.Count )
            {
                history.RemoveRange( historyPos + 1, history.Count - historyPos - 1 );
            }

            int count = history.Count;
            if( count > 0 )
            {
                ParentPresenter lastState = history[count - 1].State;
                if( lastState != null && lastState.IsTemporary() )
                {
                    history.RemoveAt( count - 1 );
                    historyPos--;
                }
            }

            history.Add( entry );
            historyPos = history.Count - 1;
            Application.UpdateUI();
        }

        /// <summary>
        /// Returns null at the first entry and leaves the position unchanged.
        /// </summary>
        private HistoryEntry moveBack()
        {
            if( historyPos > 0 )
            {
                historyPos--;
                return history[historyPos];
            }
            return null;
        }

        public bool CanGoBack
        {
            get
            {
                return historyPos > 0;
            }
        }

        /// <summary>
        /// Returns null when already at the newest entry.
        /// </summary>
        private HistoryEntry moveForward()
        {
            if( historyPos + 1 < history.Count )
            {
                return history[++historyPos];
            }
            return null;
        }

        public bool CanGoForward
        {
            get
            {
                return historyPos + 1 < history.Count;
            }
        }

        /// <summary>
        /// Restarts history with one entry for the current presenter.
        /// </summary>
        internal void ResetViewHistory()
        {
            history.Clear();
            history.Add( new HistoryEntry( currentPresenter ) );
            historyPos = 0;
        }

        public void ShowTypeInstance( TypeInstanceId instanceId, bool refresh, bool addToHistory )
        {
            this.ShowTypeInstanceView( instanceId, null, refresh, addToHistory );
        }

        /// <summary>
        /// Saves the current view state, points the instance view at the instance, optionally
        /// refreshes it without letting the activation add history, and optionally records a
        /// history entry explicitly. The other Show methods follow the same pattern.
        /// </summary>
        public void ShowTypeInstanceView( TypeInstanceId instanceId, InstanceSelection selection, bool refresh, bool addToHistory )
        {
            storeViewState();
            typeInstanceView.SetTypeInstance( this.Comparison.GetTypeInstance( instanceId ), selection );
            if( refresh )
            {
                innerNavigating = true;
                typeInstanceView.Refresh();
                innerNavigating = false;
            }
            if( addToHistory )
            {
                this.addHistoryEntry( new HistoryEntry( typeInstanceView ) );
            }
        }

        /// <summary>
        /// Invoked directly on the calling thread rather than through SyncInvoker.
        /// </summary>
        protected virtual void OnViewChanged( EventArgs e )
        {
            if( ViewChanged != null )
            {
                ViewChanged( this, e );
            }
        }

        public void ShowResourceInstance( ResourceInstanceId instanceId, bool refresh, bool addToHistory )
        {
            this.ShowResourceInstanceView( instanceId, null, refresh, addToHistory );
        }

        public void ShowResourceInstanceView( ResourceInstanceId instanceId, ResourceInstanceSelection selection, bool refresh, bool addToHistory )
        {
            storeViewState();
            resourceInstanceView.SetResourceInstance( this.Comparison.GetResourceInstance( instanceId ), selection );
            if( refresh )
            {
                innerNavigating = true;
                resourceInstanceView.Refresh();
                innerNavigating = false;
            }
            if( addToHistory )
            {
                this.addHistoryEntry( new HistoryEntry( resourceInstanceView ) );
            }
        }

        public void ShowManagedType( ManagedType managedType, ICollection<ManagedType> elements, bool refresh, bool addToHistory )
        {
            storeViewState();
            typeDetailsPresenter.SetSelectedType( managedType, elements );
            if( refresh )
            {
                innerNavigating = true;
                typeDetailsPresenter.Refresh();
                innerNavigating = false;
            }
            if( addToHistory )
            {
                this.addHistoryEntry( new HistoryEntry( typeDetailsPresenter ) );
            }
        }

        public void ShowManagedTypeDefault( ManagedType managedType, bool refresh, bool addToHistory )
        {
            this.ShowManagedType( managedType, null, refresh, addToHistory );
        }

        /// <summary>
        /// A null filter is rejected before any state is stored.
        /// </summary>
        public void ShowTypeFilter( TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition> elements, bool refresh, bool addToHistory )
        {
            ArgumentChecks.NotNull( filter, "filter" );
            storeViewState();
            typeDetailsPresenter.ApplyFilter( filter, elements );
            if( refresh )
            {
                innerNavigating = true;
                typeDetailsPresenter.Refresh();
                innerNavigating = false;
            }
            if( addToHistory )
            {
                this.addHistoryEntry( new HistoryEntry( typeDetailsPresenter ) );
            }
        }

        public void ShowTypeFilterDefault( TypeInstancesFilterDefinition filter, bool refresh, bool addToHistory )
        {
            this.ShowTypeFilter( filter, null, refresh, addToHistory );
        }

        public void ShowUnmanagedResource( UnmanagedResource resource, ResourceSelection selection, bool refresh, bool addToHistory )
        {
            storeViewState();
            resourceView.SetResource( this.Comparison.GetComparedResource( resource ), selection );
            if( refresh )
            {
                innerNavigating = true;
                resourceView.Refresh();
                innerNavigating = false;
            }
            if( addToHistory )
            {
                this.addHistoryEntry( new HistoryEntry( resourceView ) );
            }
        }

        public void ShowUnmanagedResourceDefault( UnmanagedResource resource, bool refresh, bool addToHistory )
        {
            ShowUnmanagedResource( resource, null, refresh, addToHistory );
        }

        /// <summary>
        /// OK saves the default ignored issues and raises the ignored-issues change for its
        /// handlers. The presenter is disposed before the form.
        /// </summary>
        public void ShowAnalysisIssue( FoundAnalysisIssue issue )
        {
            using( AnalysisIssueForm form = new AnalysisIssueForm() )
            {
                using( new AnalysisIssuePresenter( this, form, this.Comparison, issue, application.GetPreferences() ) )
                {
                    DialogResult result = application.ShowModalDialog( form );
                    if( result == DialogResult.OK )
                    {
                        application.SaveDefaultIgnoredIssues();
                        application.RaiseIgnoredIssuesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// OK raises the filters change, which reaches handlers such as application_FiltersChanged.
        /// </summary>
        public void EditTypeFilter( TypeInstancesFilterDefinition filter )
        {
            using( TypeFilterForm form = new TypeFilterForm() )
            {
                IProfilerApplication app = Application;
                new TypeFilterEditPresenter( this, form, this.Comparison, filter, app.GetPreferences() );
                if( form.ShowDialog() == DialogResult.OK )
                {
                    app.RaiseFiltersChanged();
                }
            }
        }

        /// <summary>
        /// No history entry is added during programmatic navigation, or when the same presenter is
        /// activated again. ViewChanged is raised before currentPresenter is updated, so handlers
        /// still see the previous presenter.
        /// </summary>
        private void activatePresenter( IBrowserPresenter presenter )
        {
            if( !innerNavigating && presenter != currentPresenter )
            {
                // Stores the state of the presenter being left, since history[historyPos] still
                // refers to it.
                storeViewState();
                if( presenter != null )
                {
                    this.addHistoryEntry( new HistoryEntry( presenter ) );
                }
            }

            this.OnViewChanged( EventArgs.Empty );

            currentPresenter = presenter;
        }

        #endregion

        private sealed class SessionCallbacks : ISessionCallbacks
        {
            private readonly StdProfilerMainView owner;

            internal SessionCallbacks( StdProfilerMainView owner )
            {
                this.owner = owner;
            }

            public void StartUIRequested()
            {
            }
        }

        /// <summary>
        /// Captures the presenter's view state when created. storeViewState refreshes it before
        /// each move.
        /// </summary>
        private sealed class HistoryEntry
        {
            internal readonly IBrowserPresenter Presenter;
            internal ParentPresenter State;

            internal HistoryEntry( IBrowserPresenter presenter )
            {
                this.Presenter = presenter;
                State = presenter.CreateViewState();
            }
        }
    }
}
