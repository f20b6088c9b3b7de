/*
 * Turns parsed command-line arguments into a profiling session run without the main UI, and owns
 * that session until it stops. CheckArguments picks a start target, may load a project, overlays
 * argument values on the settings through RetrieveSessionArguments, creates the session through a
 * SessionCreator and hands it to the UI provider. While not interactive, the held session's stop
 * event and callbacks run on the shared ProfilerTaskScheduler, where leak prompts, saving and the
 * final exit happen. A console control handler and StopAllSessions stop every active session and
 * raise SessionsStopped; exit codes for the profiler and the profiled process are kept for the
 * host.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using System.Threading;
using GaltaVan.Profiler.Memory;
using System.Globalization;
using GaltaVan.Threading;
using System.Security.Principal;
using System.Xml.Serialization;
using System.IO;
using GaltaVan;
using System.Diagnostics;
using GaltaVan.WinInterop.Kernel;
using Microsoft.Win32;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Supplied by the caller of CheckArguments to build the session. CheckArguments calls Release
    /// on the returned session once it has been handed over, so the creator must return a session
    /// carrying a reference the caller may drop.
    /// </summary>
    delegate ActiveSession SessionCreator(
        ProfilerProject project,
        ProfileProcessStartInfo startInfo,
        SessionSettings settings,
        DataCollectionRuleCollection collectionRules );

    /// <summary>
    /// Should not be an UI control, but a non UI class managing the UI.
    /// </summary>
    sealed class ProfilerApplicationHelper : IDisposable
    {
        /// <summary>
        /// Raised through the EventInvoker once StopAllSessions has seen every active session
        /// finish stopping.
        /// </summary>
        internal event EventHandler SessionsStopped;

        private static readonly ILogger dbgLogger =
            LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ProfilerApplicationCommon");

        /// <summary>
        /// Name of a system-wide mutex that all profiler instances open, so only one of them runs
        /// the first-instance initialization at a time.
        /// </summary>
        internal const string StartupMutexName = "NETMemProfilerStartupMutex";

        /// <summary>
        /// Source of every setting and start target read by CheckArguments and
        /// RetrieveSessionArguments; when it is null, CheckArguments returns None and no settings
        /// change.
        /// </summary>
        private ArgumentsParser m_argsParser;
        /// <summary>
        /// Receives every message, prompt and file-name request, so this class itself stays free of
        /// UI code apart from the memory-dump warning in ValidateStartSession.
        /// </summary>
        private INonUiInteractionProvider m_uiProvider;
        /// <summary>
        /// Cleared when IsInteractive becomes true; ValidateStartSession reads it to pick console
        /// output over a message box.
        /// </summary>
        private bool m_isConsole;
        
        private GaltaVan.Diagnostics.ILogger m_stdLogger;
        /// <summary>
        /// Shared by the session callbacks, saving, leak handling and stopping, so that session
        /// work is queued and awaited in one place.
        /// </summary>
        private ProfilerTaskScheduler nonUiTaskScheduler;
        private EventInvoker eventInvoker;

        /// <summary>
        /// Initial profiled-process exit code; it is replaced by the session's own exit code in
        /// HandleStopped, or by 1 once memory leaks are reported.
        /// </summary>
        private int m_processExitCode = 259;

        /// <summary>
        /// Set only when a project was loaded in a non-interactive run with the SaveProject
        /// argument true; NotifyExit saves it.
        /// </summary>
        private ProfilerProject m_autoSaveProject;

        /// <summary>
        /// Profiler exit code for the host; ShowArgumentError and a failed project load both set it
        /// to 2.
        /// </summary>
        private int m_exitCode;        
        /// <summary>
        /// Kept in a field so the delegate passed to the native console handler stays referenced
        /// and is not collected while the handler is registered; Dispose unregisters it.
        /// </summary>
        private HandlerRoutine handlerRoutine;

        internal ProfilerApplicationHelper( INonUiInteractionProvider uiProvider, ArgumentsParser argsParser, GaltaVan.Diagnostics.ILogger logger, bool isConsole )
        {
            m_argsParser = argsParser;
            m_isConsole = isConsole;
            m_uiProvider = uiProvider;

            this.m_stdLogger = logger;
            this.eventInvoker = new EventInvoker();
            // The scheduler shares this object's EventInvoker and the provider's AsyncOpWaiter, so
            // queued session actions and waits go through the same invoker that raises
            // SessionsStopped.
            this.nonUiTaskScheduler = new ProfilerTaskScheduler( this.eventInvoker, uiProvider.AsyncOpWaiter, m_isConsole );

            // The handler is installed only for console runs; ConsoleCtrlCheck then turns console
            // control events into StopAllSessions calls.
            if( isConsole )
            {
                this.handlerRoutine = new HandlerRoutine( ConsoleCtrlCheck );
                UnsafeNativeMethods.SetConsoleCtrlHandler(
                    this.handlerRoutine, true );
            }
            
        }       

        internal ProfilerTaskScheduler NonUiTaskScheduler
        {
            get { return this.nonUiTaskScheduler; }
        }
        

        /// <summary>
        /// Returns the named mutex without holding it; keeping the returned object referenced keeps
        /// the named mutex open for later instances to find.
        /// </summary>
        internal static Mutex CreateFirstInstanceMutex( Action firstInstanceInitialization )
        {
            bool first;
            // The out flag is true only for the process that created the named mutex, which makes
            // it the one that runs the initialization delegate.
            Mutex startupMutex = new Mutex( false, StartupMutexName, out first );

            // If this was not the first instance, then wait for the first instance to be initialized.
            if( !first )
            {
                // A later instance pauses briefly before waiting, so the first instance has a
                // chance to take ownership in its WaitOne first.
                Thread.Sleep( 10 );
            }

            // From the help of the Mutex class:
            // "You must call the ReleaseMutex method once for each time that you obtained the mutex from a call to the WaitOne method"
            // While it's possible that this might fail because this thread is holding the mutex after it has been abdanded by another thread,
            // we'll ignore it, since ultimately we want the mutex anyway.
            try
            {
                // An AbandonedMutexException still leaves this thread owning the mutex, so the
                // code carries on to the ReleaseMutex in the finally block either way.
                startupMutex.WaitOne();
            }
            catch( AbandonedMutexException )
            {
            }

            try
            {
                // Runs while the mutex is held, so a second instance blocks in WaitOne until this
                // initialization ends; later instances skip it.
                if( first && firstInstanceInitialization != null )
                    firstInstanceInitialization();
            }
            finally
            {
                // Ownership is released even when the initialization throws; the exception still
                // reaches the caller.
                startupMutex.ReleaseMutex();
            }

            return startupMutex;
        }

        /// <summary>
        /// Overlays every argument that was given onto settings, in a fixed order where later
        /// arguments can override earlier ones. Conflicts with a non-Full InstanceTracking are
        /// gathered, not thrown: all arguments are still applied, then the messages are shown as
        /// one argument error and false is returned, leaving settings already changed. A null
        /// parser changes nothing and returns true.
        /// </summary>
        internal bool RetrieveSessionArguments( SessionSettings settings )
        {
            ArgumentsParser argsParser = m_argsParser;
            List<string> illegalSettingErrors = new List<string>();

            if( argsParser != null )
            {
                if( argsParser.HasArgument( ProfilerArgument.ProfilingLevel ) )
                    settings.ProfilingLevel =(ProfilingLevel) argsParser.GetArgument( ProfilerArgument.ProfilingLevel );
                // Stays null unless InstanceTracking was given explicitly; the dispose, heap and
                // peak trackers below treat null as Full and then force Full onto settings.
                InstanceTracking? tmpInstanceTracking = null;
                if( argsParser.HasArgument( ProfilerArgument.InstanceTracking ) )
                {
                    tmpInstanceTracking = (InstanceTracking)argsParser.GetArgument( ProfilerArgument.InstanceTracking );
                    settings.InstanceTracking = tmpInstanceTracking.Value;
                    // Any tracking level below Full turns off the three trackers that need full
                    // tracking; an explicit tracker argument later in this method can turn one
                    // back on and records an error instead.
                    if( settings.InstanceTracking != InstanceTracking.Full )
                    {
                        settings.EnableDisposeTracker = false;
                        settings.TrackPeakMemory = false;
                        settings.TrackHeapUtilization = false;
                    }
                }
                if( argsParser.HasArgument( ProfilerArgument.RootIdentification ) )
                {
                    settings.EnableRootIdentification = (bool)argsParser.GetArgument( ProfilerArgument.RootIdentification );
                    // Root identification and native profiling are exclusive here; turning the
                    // first on always clears the second.
                    if( settings.EnableRootIdentification )
                    {
                        settings.EnableNativeProfiling = false;
                    }
                }
                if( argsParser.HasArgument( ProfilerArgument.CollectRealtime ) )
                    settings.CollectRealTime = (bool)argsParser.GetArgument( ProfilerArgument.CollectRealtime );

                if( argsParser.HasArgument( ProfilerArgument.MaxCollectedMemory ) )
                    settings.MaxCollectedMemory = (int)argsParser.GetArgument( ProfilerArgument.MaxCollectedMemory );
                if( argsParser.HasArgument( ProfilerArgument.MaxUncollectedMemory ) )
                    settings.MaxUncollectedMemory = (int)argsParser.GetArgument( ProfilerArgument.MaxUncollectedMemory );

                if( argsParser.HasArgument( ProfilerArgument.DisposeTracker ) )
                {
                    settings.EnableDisposeTracker = (bool)argsParser.GetArgument( ProfilerArgument.DisposeTracker );
                    if( settings.EnableDisposeTracker )
                    {
                        // Example: no InstanceTracking argument and DisposeTracker true gives null
                        // ?? Full, so InstanceTracking becomes Full; InstanceTracking set below
                        // Full with DisposeTracker true leaves the tracker on and adds the error,
                        // making the method return false.
                        if( ( tmpInstanceTracking ?? InstanceTracking.Full ) == InstanceTracking.Full )
                        {
                            settings.InstanceTracking = InstanceTracking.Full;
                        }
                        else
                            illegalSettingErrors.Add( "Dispose tracker requires full instance tracking" );
                    }
                }

                if( argsParser.HasArgument( ProfilerArgument.DisableInlining ) )
                {
                    settings.DisableInlining = (bool)argsParser.GetArgument( ProfilerArgument.DisableInlining );
                    // As with root identification, disabling inlining forces native profiling off.
                    if( settings.DisableInlining )
                    {
                        settings.EnableNativeProfiling = false; 
                    }
                }
                if( argsParser.HasArgument( ProfilerArgument.MemLeakPrompt ) )
                {
                    // True maps to Prompt and false to Ignore, so the argument always replaces the
                    // configured leak action.
                    if( (bool)argsParser.GetArgument( ProfilerArgument.MemLeakPrompt ) )
                        settings.MemLeakAction = MemoryLeakAction.Prompt;
                    else
                        settings.MemLeakAction = MemoryLeakAction.Ignore;
                }

                if( argsParser.HasArgument( ProfilerArgument.MemLeakCollect ) )
                    settings.MemLeakCollectFullSnapshot = (bool)argsParser.GetArgument( ProfilerArgument.MemLeakCollect );

                if( argsParser.HasArgument( ProfilerArgument.MemLeakStartUI ) )
                    settings.MemLeakStartUI = (bool)argsParser.GetArgument( ProfilerArgument.MemLeakStartUI );

                if( argsParser.HasArgument( ProfilerArgument.MemLeakStopSession ) )
                    settings.MemLeakStopSession = (bool)argsParser.GetArgument( ProfilerArgument.MemLeakStopSession );

                if( argsParser.HasArgument( ProfilerArgument.MemLeakSuspend ) )
                    settings.MemLeakHaltThread = (bool)argsParser.GetArgument( ProfilerArgument.MemLeakSuspend );

                if( argsParser.HasArgument( ProfilerArgument.AutoSaveSnapshots ) )
                    settings.AutomaticallySaveSnapShots = (bool)argsParser.GetArgument( ProfilerArgument.AutoSaveSnapshots );

                if( argsParser.HasArgument( ProfilerArgument.MaxSoftwareSnapshots ) )
                    settings.MaxTriggeredSnapShots = (int)argsParser.GetArgument( ProfilerArgument.MaxSoftwareSnapshots );

                if( argsParser.HasArgument( ProfilerArgument.AllowSessionSelect ) )
                    settings.SelectSaveSnapShots = (bool)argsParser.GetArgument( ProfilerArgument.AllowSessionSelect );

                if( argsParser.HasArgument( ProfilerArgument.IncludeInstanceData ) )
                    settings.IncludeInstanceData = (bool)argsParser.GetArgument( ProfilerArgument.IncludeInstanceData );

                if( argsParser.HasArgument( ProfilerArgument.HeapUtil ) )
                {
                    settings.TrackHeapUtilization = (bool)argsParser.GetArgument( ProfilerArgument.HeapUtil );
                    if( settings.TrackHeapUtilization )
                    {
                        // Same rule as the dispose tracker: an implicit Full level is forced on,
                        // an explicit lower level records an error.
                        if( ( tmpInstanceTracking ?? InstanceTracking.Full ) == InstanceTracking.Full )
                        {
                            settings.InstanceTracking = InstanceTracking.Full;
                        }
                        else
                            illegalSettingErrors.Add( "Heap utilization tracker requires full instance tracking" );
                    }
                }

                if( argsParser.HasArgument( ProfilerArgument.HeapUtil ) )
                    settings.TrackHeapUtilization = (bool)argsParser.GetArgument( ProfilerArgument.HeapUtil );

                if( argsParser.HasArgument( ProfilerArgument.CollectCallStacks ) )
                    settings.EnableAllocationCallStacks = (bool)argsParser.GetArgument( ProfilerArgument.CollectCallStacks );

                // Giving either the folder or the file pattern switches the end action to
                // Autosave; both can be given and each sets its own part.
                if( argsParser.HasArgument( ProfilerArgument.SessionFolder ) )
                {
                    settings.AutosaveFolder = (string)argsParser.GetArgument( ProfilerArgument.SessionFolder );
                    settings.SessionEndAction = SessionEndAction.Autosave;
                }
                if( argsParser.HasArgument( ProfilerArgument.SessionFile ) )
                {
                    settings.AutosaveFilePattern = (string)argsParser.GetArgument( ProfilerArgument.SessionFile );
                    settings.SessionEndAction = SessionEndAction.Autosave;
                }
                // Read after the autosave arguments, so a true prompt overrides Autosave; false
                // only downgrades Prompt to NoAction and leaves Autosave from a folder or file
                // argument in place.
                if( argsParser.HasArgument( ProfilerArgument.SessionPrompt ) )
                {
                    if( (bool)argsParser.GetArgument( ProfilerArgument.SessionPrompt ) )
                        settings.SessionEndAction = SessionEndAction.Prompt;
                    else if( settings.SessionEndAction == SessionEndAction.Prompt )
                        settings.SessionEndAction = SessionEndAction.NoAction;
                }

                if( argsParser.HasArgument( ProfilerArgument.AutoCollect ) )
                {
                    int autoCollectMs = (int)argsParser.GetArgument( ProfilerArgument.AutoCollect );
                    // Example: 5000 turns automatic snapshots on every 5000 units of the interval
                    // setting; 0 or any negative value turns automatic collection off and keeps
                    // the old interval.
                    if( autoCollectMs > 0 )
                    {
                        settings.AutoCollectSnapshots = true;
                        settings.AutoCollectInterval = autoCollectMs;
                    }
                    else
                        settings.AutoCollectSnapshots = false;
                }
                // Read after AutoCollect, so it forces collection on even when AutoCollect turned
                // it off; a value-less argument gives a stop count of 1.
                if( argsParser.HasArgument( ProfilerArgument.CollectAndExit ) )
                {
                    settings.AutoCollectSnapshots = true;
                    settings.AutoStopSession = true;
                    int? autoCollectStopCount = (int?)argsParser.GetArgument( ProfilerArgument.CollectAndExit );
                    settings.AutoCollectStopCount = autoCollectStopCount ?? 1;
                }
                if( argsParser.HasArgument( ProfilerArgument.ResourceTracker ) )
                    settings.EnableResourceTracker = (bool)argsParser.GetArgument( ProfilerArgument.ResourceTracker );
                // AppDomain true with ThreadTracker given uses that flag to choose
                // AppDomainAndThread or AppDomain; AppDomain true alone raises None to AppDomain
                // but keeps AppDomainAndThread; AppDomain false forces None and ignores
                // ThreadTracker.
                if( argsParser.HasArgument( ProfilerArgument.AppDomainTracker ) )
                {
                    if( (bool)argsParser.GetArgument( ProfilerArgument.AppDomainTracker ) )
                    {
                        if( argsParser.HasArgument( ProfilerArgument.ThreadTracker ) )
                        {
                            if( (bool)argsParser.GetArgument( ProfilerArgument.ThreadTracker ) )
                                settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomainAndThread;
                            else
                                settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomain;
                        }
                        else if( settings.AppDomainThreadTracking == AppDomainThreadTracking.None )
                        {
                            settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomain;
                        }
                    }
                    else
                    {
                        settings.AppDomainThreadTracking = AppDomainThreadTracking.None;
                    }
                }
                else if( argsParser.HasArgument( ProfilerArgument.ThreadTracker ) )
                {
                    if( (bool)argsParser.GetArgument( ProfilerArgument.ThreadTracker ) )
                        settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomainAndThread;
                    else if( settings.AppDomainThreadTracking == AppDomainThreadTracking.AppDomainAndThread )
                        settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomain;
                }

                if( argsParser.HasArgument( ProfilerArgument.PeakSnapshot ) )
                {
                    settings.TrackPeakMemory = (bool)argsParser.GetArgument( ProfilerArgument.PeakSnapshot );
                    if( settings.TrackPeakMemory )
                    {
                        // Same implicit-Full rule as the other trackers that need full instance
                        // tracking.
                        if( ( tmpInstanceTracking ?? InstanceTracking.Full ) == InstanceTracking.Full )
                        {
                            settings.InstanceTracking = InstanceTracking.Full;
                        }
                        else
                            illegalSettingErrors.Add( "Peak memory tracker tracker requires full instance tracking" );
                    }
                }
                if( argsParser.HasArgument( ProfilerArgument.PeakSnapshotTreshold ) )
                    settings.PeakMemoryTreshold = (int)argsParser.GetArgument( ProfilerArgument.PeakSnapshotTreshold );
            }

            // Messages are joined one per line with no trailing separator; ShowArgumentError also
            // sets the profiler exit code to 2.
            if( illegalSettingErrors.Count > 0 )
            {
                StringBuilder errorMsg = new StringBuilder();
                foreach( string errorMsgLine in illegalSettingErrors )
                {
                    if( errorMsg.Length > 0 )
                        errorMsg.Append( Environment.NewLine );
                    errorMsg.Append( errorMsgLine );
                }
                this.ShowArgumentError( errorMsg.ToString() );

                return false;
            }
            return true;
        }

        /// <summary>
        /// Profiler exit code: 2 after an argument error or failed project load, otherwise whatever
        /// InitProfilerExitCode last stored.
        /// </summary>
        internal int ExitCode
        {
            get { return m_exitCode; }
        }

        /// <summary>
        /// Exit code reported for the profiled process; see the field's initial value and
        /// HandleMemoryLeaks.
        /// </summary>
        internal int ProfiledProcessExitCode
        {
            get { return m_processExitCode; }
        }

        /// <summary>
        /// Intializes the exitcode for the profiler. Must be called from the UI thread.
        /// </summary>
        /// <param name="value"></param>
        internal void InitProfilerExitCode( int value )
        {
            m_exitCode = value;
        }

        /// <summary>
        /// Intializes the exitcode for the profiled process. Must be called from the UI thread. 
        /// </summary>
        /// <param name="value"></param>
        internal void InitProfiledProcessExitCode( int value )
        {
            m_processExitCode = value;
        }

        /// <summary>
        /// A session counts as savable when its session file has at least one snapshot header or it
        /// holds real-time data; null is never savable.
        /// </summary>
        internal static bool CanSaveNonUISession( ActiveSession session )
        {
            if( session != null )
            {
                if( session.SessionFile.GetSnapshotHeaders().Length > 0 || session.HasRealTimeData )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when there is nothing worth saving, when no file name is given, or after a
        /// save attempt, including a failed one that was reported; false only when the user cancels
        /// the snapshot selection or nothing can be saved.
        /// </summary>
        private bool SaveNonUISession( ActiveSession session, bool updateHistory )
        {
            if( !CanSaveNonUISession(session) )
                return true;

            // No UI session, create a dynamic filename for the session.
            SnapShotSaveSelection[] snapshotSelections = null;
            bool saveSomething = false;
            // With SelectSaveSnapShots the user picks snapshots; a null result means cancel, while
            // an empty array means save none, which still proceeds when the session collects
            // real-time data.
            if( session.Settings.SelectSaveSnapShots )
            {
                // Prompt for snapshots to save
                SnapshotHeader[] allHeaders = session.SessionFile.GetSnapshotHeaders();
                if( allHeaders.Length > 0 )
                {
                    snapshotSelections = this.m_uiProvider.SelectSnapshotHeaders( session, allHeaders );
                    if( snapshotSelections == null )
                        return false;

                    saveSomething = snapshotSelections.Length > 0;
                }
            }
            else
            {
                // Without selection, snapshotSelections stays null and is passed as null to
                // SaveAsync.
                saveSomething = session.SessionFile.GetSnapshotHeaders().Length > 0;
            }

            // Example: no snapshots chosen and CollectRealTime false leaves nothing to write, so
            // an info message is shown instead of asking for a file name.
            if( !saveSomething && !session.CollectRealTime )
            {
                this.m_uiProvider.ShowInfoMessage( "There are no snapshots to save." );
                return false;
            }

            string sessionFile = m_uiProvider.GetSessionFileName();
            if( !string.IsNullOrEmpty( sessionFile ) )
            {
                try
                {
                    // The save runs as an AsyncOp awaited through the scheduler task; disposing
                    // the task ends it whether the wait returns or throws.
                    using( ProfilerAsyncTask task = nonUiTaskScheduler.BeginTask() )
                    {
                        AsyncOp saveAsyncOp = session.SaveAsync( sessionFile, snapshotSelections, true );
                        task.WaitForFinished( saveAsyncOp );
                    }
                }
                catch( Exception ex )
                {
                    // A failed save is only reported; the method still returns true below.
                    m_uiProvider.ShowErrorMessage( string.Format( "Failed to save session file: {0}", ex.Message ) );
                }
            }

            return true;
        }

        private ActiveSession m_nonUISession;
        /// <summary>
        /// Holds the one session owned by a non-interactive run, with its own reference on it.
        /// Assigning a session swaps the state handler and reference from the old session to the
        /// new one; null releases the current one.
        /// </summary>
        internal ActiveSession NonUISession
        {
            get { return m_nonUISession; }
            private set
            {
                // A non-interactive session may not be attached once the app is interactive;
                // assigning null is always allowed, which IsInteractive relies on.
                if( value != null && m_isInteractive )
                    throw new InvalidOperationException( "Cannot assign a non-ui session to an interactive app" );

                if( m_nonUISession != value )
                {
                    if( m_nonUISession != null )
                    {
                        // The handler is removed before Release, so the released session no longer
                        // calls back into this object.
                        m_nonUISession.StateChanged -= new SessionStateEventHandler( nonUISession_StateChanged );
                        m_nonUISession.Release();
                    }

                    m_nonUISession = value;

                    if( m_nonUISession != null )
                    {
                        m_nonUISession.StateChanged += new SessionStateEventHandler( nonUISession_StateChanged );
                        // Routes the session's leak, background-work and start-UI callbacks to
                        // this helper's scheduler; automatic comparison is turned off for the held
                        // session.
                        m_nonUISession.SessionCallbacks = new NonUISessionCallbacks( this, nonUiTaskScheduler );
                        m_nonUISession.AutoCompare = false;
                        m_nonUISession.AddRef();
                    }

                }
            }
        }

        bool m_isInteractive = false;
        /// <summary>
        /// One-way switch: it can go from false to true only, and setting true again does nothing.
        /// </summary>
        internal bool IsInteractive
        {
            get
            {
                return m_isInteractive;
            }
            set
            {
                if( m_isInteractive != value )
                {
                    if( m_isInteractive )
                        throw new InvalidOperationException( "Cannot change IsInteractive from true to false." );

                    m_isInteractive = value;
                    if( m_isInteractive )
                    {
                        // Becoming interactive drops the non-UI session and its reference, turns
                        // off console behaviour and cancels any project auto-save, since the UI
                        // takes over from here.
                        NonUISession = null;
                        m_isConsole = false;
                        this.m_autoSaveProject = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to the Stopped state, and only while the run is not interactive.
        /// </summary>
        void nonUISession_StateChanged( object sender, SessionStateEventArgs e )
        {
            // Don't handle the stopped when running interactive
            if( !m_isInteractive )
            {
                if( e.State == ActiveSessionState.Stopped )
                {
                    ActiveSession session = (ActiveSession)sender;
                    // ASP.NET profiling is released once per stop, at the first start process with
                    // the ASP type.
                    foreach( var startProcess in session.StartProcesses )
                    {
                        // If the session was started as an ASP.NET session, stop
                        // the ASP.NET profiling.
                        if( startProcess.ProfilingType == ProfilingType.ASP )
                        {
                            GaltaVan.Profiler.IisExpressHelper.ReleaseAspProfiling();
                            break;
                        }
                    }

                    // Sessions stopped for install errors skip HandleStopped, so no save prompt,
                    // exit-code update or exit call comes from this handler for them.
                    if( session.StopReason != ProfilerStopReason.InstallErrors )
                        this.nonUiTaskScheduler.QueueSessionAction( () => HandleStopped( session ) );
                }
            }
        }


        /// <summary>
        /// Checks if there are any arguments that should start profiling sessions.
        /// </summary>
        internal ArgumentsAction CheckArguments( SessionCreator sessionCreator, SessionSettings settings, DataCollectionRuleCollection collectionRules )
        {            
            // Argument checks run in priority order: illegal arguments, then an open-file request,
            // then the start target. The first target found wins: program, service, ASP.NET,
            // attach, import, then XAP or URL. A project can fill in settings and a missing
            // target; the arguments are then laid over the settings, the session is created and
            // handed to the UI provider. Error results leave the exit code as set by the failing
            // step.
            if( m_argsParser != null )
            {
                if( m_argsParser.HasIllegalArguments )
                {
                    ShowArgumentError( m_argsParser.IllegalArgumentsMessage );
                    return ArgumentsAction.Error;
                }
                else if( m_argsParser.OpenName.Length > 0 )
                {
                    if( !m_isInteractive )
                    {
                        m_uiProvider.ShowErrorMessage( "Cannot open session file when running non-interactive." );
                        return ArgumentsAction.Error;
                    }
                    else
                        return ArgumentsAction.None;
                }

                ProfileProcessStartInfo startInfo = null;
                if( m_argsParser.ProgramName.Length > 0 )
                {
                    // A program target is always created with the Winforms type, with the rest of
                    // the command line passed on as its arguments.
                    startInfo = new ProfileProcessStartInfo( ProfilingType.Winforms, m_argsParser.ProgramName );
                    startInfo.ProgramArguments = m_argsParser.ArgumentsTail;

                    string workingDir = null;
                    if( m_argsParser.HasArgument( ProfilerArgument.WorkingDir ) )
                        workingDir = m_argsParser.GetArgument( ProfilerArgument.WorkingDir ) as string;

                    // If the application currently has its working directory in the Profiler path, use the default working directory. 
                    if( string.IsNullOrEmpty( workingDir ) )
                    {
                        try
                        {
                            string curDir = Directory.GetCurrentDirectory();
                            string profilerPath = GaltaVan.Profiler.ProfilerFolders.GetProfilerBasePath();

                            // The current directory is used only when it does not start,
                            // case-insensitively, with the profiler base path. Example: base
                            // C:\Tools\Prof and current C:\Tools\Prof\bin leaves workingDir null;
                            // current D:\Work gives D:\Work.
                            if( !curDir.ToLowerInvariant().StartsWith( profilerPath.ToLowerInvariant() ) )
                                workingDir = curDir;
                        }
                        catch( Exception ex )
                        {
                            // Fatal exceptions pass through; others are logged and the working
                            // directory stays unset.
                            if( ExceptionManager.IsFatalException( ex ) )
                                throw;

                            dbgLogger.Error( "Failed to initialize working dir.", ex );
                        }
                    }

                    if( !string.IsNullOrEmpty( workingDir ) )
                    {
                        startInfo.WorkingDirectory = workingDir;
                    }
                }
                else if( m_argsParser.ServiceName.Length > 0 )
                {
                    startInfo = new ProfileProcessStartInfo( ProfilingType.WindowsService, m_argsParser.ServiceName );
                    startInfo.ProgramArguments = m_argsParser.ArgumentsTail;
                }
                else if( m_argsParser.HasArgument( ProfilerArgument.ASP ) )
                {
                    startInfo = new ProfileProcessStartInfo( ProfilingType.ASP, "ASP.NET" );
                    // The app-pool list is passed on as given; a missing or empty value leaves the
                    // start info's allowed pool names as they were.
                    string appPoolsStr = m_argsParser.GetArgument( ProfilerArgument.AppPools ) as string;
                    if( !string.IsNullOrEmpty( appPoolsStr ) )
                    {
                        startInfo.AllowedAppPoolNames = appPoolsStr;
                    }
                }
                else if( m_argsParser.HasArgument( ProfilerArgument.Attach ) || m_argsParser.HasArgument( ProfilerArgument.DbgAttach ) )
                {
                    // The helper reports a missing process itself, so a null here only needs the
                    // Error result.
                    startInfo = this.HandleAttachArg();
                    if( startInfo == null )
                        return ArgumentsAction.Error;
                }
                else if( m_argsParser.HasArgument( ProfilerArgument.Import ) )
                {
                    startInfo = this.HandleImportArg();
                    if( startInfo == null )
                        return ArgumentsAction.Error;
                }
                else if( m_argsParser.HasArgument( ProfilerArgument.SilverlightXap ) || m_argsParser.HasArgument( ProfilerArgument.SilverlightUrl ) )
                {
                    startInfo = this.HandleSilverlightArg();
                    if( startInfo == null )
                        return ArgumentsAction.Error;
                }

                // Process selection is applied only when some target was found; without a target
                // the argument is ignored.
                if( startInfo != null && m_argsParser.HasArgument( ProfilerArgument.ProcessSelection ) )
                {
                    startInfo.AllowedProcesses = (AllowedProcess)m_argsParser.GetArgument( ProfilerArgument.ProcessSelection );
                }

                ProfilerProject project = null;
                // Projects are loaded only at the StandardActivated edition or above; otherwise
                // the project name is ignored and the passed settings are kept.
                if( ( m_argsParser.ProjectName.Length > 0 ) && ( ProfilerSettings.Edition >= ProfilerEdition.StandardActivated ) )
                {
                    try
                    {
                        project = new ProfilerProject( m_argsParser.ProjectName );
                        // The project's settings are cloned and replace the passed settings
                        // entirely; command-line values are laid over the clone later, so changes
                        // do not reach the project object.
                        settings = project.Settings.Clone();

                        if( startInfo == null )
                        {
                            startInfo = project.StartInfo;
                        }
                        else
                        {
                            // The project's working directory fills in only when the argument
                            // target has the same profiling type and no directory of its own.
                            if( startInfo.ProfilingType == project.StartInfo.ProfilingType
                                && startInfo.WorkingDirectory.Length == 0 )
                            {
                                startInfo.WorkingDirectory = project.StartInfo.WorkingDirectory;
                            }
                        }
                        // The project's collection rules replace the passed collection rules for
                        // the new session.
                        collectionRules = project.InstanceDataCollectionRules;

                        if( !m_isInteractive && m_argsParser.HasArgument( ProfilerArgument.SaveProject ) && (bool)m_argsParser.GetArgument( ProfilerArgument.SaveProject ) )
                        {
                            // We cannot save the project now if this is _interactive,
                            // because the settings can't be saved if the project open dialog is shown
                            // simply because the profiled application might be running.
                            // Can't check really check the "IsInteractive" property here because it hasn't 
                            // been initialized in non-UI profiler. Since non-interactive isn't "visible", we don't want to save anyway.
                            this.m_autoSaveProject = project;
                        }
                    }
                    catch( Exception ex )
                    {
                        // Any non-fatal load failure ends with exit code 2 and Error, with no
                        // message shown here.
                        if( ExceptionManager.IsFatalException( ex ) )
                            throw;

                        InitProfilerExitCode( 2 );
                        return ArgumentsAction.Error;
                    }
                }

                if( startInfo != null )
                {
                    // Argument errors are shown inside RetrieveSessionArguments, which also sets
                    // the exit code.
                    if( RetrieveSessionArguments( settings ) )
                    {
                        if( !ValidateStartSession( startInfo ) )
                            return ArgumentsAction.Error;

                        // Not interactive: the NonUISession setter takes its own reference before
                        // the creator's reference is released in the finally block, so the session
                        // stays alive.
                        ActiveSession session = sessionCreator( project, startInfo, settings, collectionRules );

                        bool startOk;
                        try
                        {
                            if( !m_isInteractive )
                            {
                                NonUISession = session;
                            }

                            // Runs in the try so the creator's reference is dropped even when
                            // starting throws.
                            startOk = m_uiProvider.StartInteractiveSession();
                        }
                        finally
                        {
                            session.Release();
                        }

                        if( !startOk )
                            return ArgumentsAction.Error;
                        else
                            return ArgumentsAction.SessionStarted;
                    }
                    else
                        return ArgumentsAction.Error;
                }
                else if( !m_isInteractive )
                {
                    ShowArgumentError( "No process to profile has been specified." );
                    return ArgumentsAction.Error;
                }
            }
            return ArgumentsAction.None;
        }

        /// <summary>
        /// Profiling types other than a DbgEng process attach and a dump import pass straight
        /// through as valid. Non-fatal exceptions thrown while validating those two types are
        /// logged and turned into false; fatal ones are rethrown.
        /// </summary>
        private bool ValidateStartSession( ProfileProcessStartInfo startInfo )
        {
            try
            {
                if( startInfo.ProfilingType == ProfilingType.Process && startInfo.AttachType == AttachType.DbgEng )
                {
                    ProcessInfo.Is64BitProcess( startInfo.ProcessId );
                    throw new NotSupportedException( "DbgEng profiling not implemented yet" );
                }
                else if( startInfo.ProfilingType == ProfilingType.ImportMemoryDumpFile )
                {
                    // For a dump import the program path holds the dump file; a null info or a
                    // dump that is not .NET fails validation.
                    string exePath = startInfo.ProgramPath;
                    MemoryDumpInfo info = DebuggingTools.GetMemoryDumpInfo( exePath );
                    if( info == null || !info.IsDotNet )
                    {
                        string errMessage = "Failed to validate memory dump file. Make sure that it is a valid memory dump of a .NET process.";

                        // Console runs get the message on standard output; other runs get a
                        // warning message box.
                        if( IsConsole )
                        {
                            Console.WriteLine( errMessage );
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show( errMessage, ".NET Memory Profiler",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning );
                        }
                        return false;
                    }
                    throw new NotSupportedException( "Importing memory dump files not implemented yet" );
                }
                else
                    return true;
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) )
                    throw;

                dbgLogger.Error( "Failed to validate start session", ex );
            }

            return false;
        }

        private ProfileProcessStartInfo HandleSilverlightArg()
        {
            // A URL argument takes precedence over a XAP path; URL start info has an empty program
            // path.
            string requestUrl = m_argsParser.GetArgument( ProfilerArgument.SilverlightUrl ) as string;
            if( requestUrl != null )
            {
                return new ProfileProcessStartInfo( ProfilingType.Silverlight, string.Empty ) { SilverlightStartType = SilverlightStartType.Url, RequestUrl = requestUrl };
            }
            else
            {
                string xapPath = m_argsParser.GetArgument( ProfilerArgument.SilverlightXap ) as string;
                if( !string.IsNullOrEmpty( xapPath ) )
                {
                    ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo( ProfilingType.Silverlight, xapPath );
                    object oob = m_argsParser.GetArgument( ProfilerArgument.SilverlighOob );
                    // The out-of-browser flag counts only when the argument is a boxed true; a
                    // missing or non-bool value gives an in-browser start.
                    if( oob is bool && (bool)oob )
                        startInfo.SilverlightStartType = SilverlightStartType.OutOfBrowser;
                    else
                        startInfo.SilverlightStartType = SilverlightStartType.InBrowser;

                    return startInfo;
                }
            }
            // Neither a URL nor a non-empty XAP path gives null, which CheckArguments turns into
            // Error without a message.
            return null;
        }

        private ProfileProcessStartInfo HandleImportArg()
        {
            // A missing or empty import value gives null, which CheckArguments turns into Error.
            string importFile = m_argsParser.GetArgument( ProfilerArgument.Import ) as string;

            if( string.IsNullOrEmpty( importFile ) )
                return null;
            else
                return new ProfileProcessStartInfo( ProfilingType.ImportMemoryDumpFile, importFile );
        }

        /// <summary>
        /// Attach takes precedence; only when its value is null is DbgAttach read, and then the
        /// start info is marked for DbgEng attach. An int value is looked up as a process id and a
        /// string as a process name; other value types give null with no message.
        /// </summary>
        private ProfileProcessStartInfo HandleAttachArg()
        {
            bool isDbgAttach = false;
            object attachedObj = m_argsParser.GetArgument( ProfilerArgument.Attach );
            if( attachedObj == null )
            {
                attachedObj = m_argsParser.GetArgument( ProfilerArgument.DbgAttach );
                isDbgAttach = true;
            }

            ProfileProcessStartInfo startInfo = null;
            if( attachedObj is Int32 )
            {
                int processId = (int)attachedObj;
                // The process object from the id lookup is disposed once its name has been read.
                using( var process = ProcessInfo.GetProcessById( processId, false ) )
                {
                    if( process == null )
                    {
                        m_uiProvider.ShowErrorMessage( string.Format( CultureInfo.CurrentCulture, "Cannot find process with PID '{0}'", processId ) );
                        return null;
                    }
                    else
                    {
                        // The start info keeps the id given on the command line and the looked-up
                        // process name.
                        startInfo = new ProfileProcessStartInfo( process.ProcessName, processId, true );
                    }
                }
            }
            else if( attachedObj is string )
            {
                string processName = (string)attachedObj;
                var process = ProcessInfo.GetProcessByName( processName );
                if( process == null )
                {
                    m_uiProvider.ShowErrorMessage( string.Format( CultureInfo.CurrentCulture, "Cannot find process with name '{0}'", processName ) );
                    return null;
                }
                else
                {
                    // Name lookup returns one process; its id and name go into the start info.
                    startInfo = new ProfileProcessStartInfo( process.ProcessName, process.Id, true );
                }
            }

            if( startInfo != null )
            {
                startInfo.AttachType = isDbgAttach ? AttachType.DbgEng : AttachType.Default;
            }

            return startInfo;
        }

        /// <summary>
        /// Every argument error also sets the profiler exit code to 2.
        /// </summary>
        private void ShowArgumentError( string text )
        {
            m_uiProvider.ShowArgumentError( text );
            m_exitCode = 2;
        }

        /// <summary>
        /// Any detected leak sets the profiled-process exit code to 1, even when the user then
        /// ignores it. Under the Prompt action the user may collect a full snapshot, stop the
        /// session and start the UI, in that order. Leak reporting resumes afterwards unless the
        /// session was stopped; processes whose session is not an ActiveSession are left alone.
        /// </summary>
        private void HandleMemoryLeaks( ProfiledProcess process, MemoryLeak[] memoryLeaks )
        {
            m_processExitCode = 1;
            if( process.Session is ActiveSession )
            {
                ActiveSession session = (ActiveSession)process.Session;
                bool reportMemLeaks = true;
                SessionSettings settings = session.Settings;
                if( settings.MemLeakAction == MemoryLeakAction.Prompt )
                {
                    MemLeakActions actions = m_uiProvider.PromptMemLeakActions( process, memoryLeaks );
                    // A null result from the prompt means no action, and reporting still resumes.
                    if( actions != null )
                    {
                        if( actions.CollectFullSnapshot )
                        {
                            using( ProfilerAsyncTask task = nonUiTaskScheduler.BeginTask() )
                            {
                                // The snapshot is collected as an AutoCollect snapshot and fully
                                // awaited before any stop, so the stop cannot cut the collection
                                // short.
                                var op = session.CollectSnapshotAsync( SnapshotCollection.AutoCollect );
                                task.WaitForFinished( op );
                            }
                        }

                        if( actions.StopSession )
                        {
                            StopSession( session );
                            reportMemLeaks = false;
                        }
                        if( actions.StartUI )
                        {
                            m_uiProvider.StartProfilerUI();
                        }
                    }
                }
                if( reportMemLeaks )
                    session.ResumeMemoryLeaksReports( process );
            }
        }

        /// <summary>
        /// Static so StopAllSessions can stop a session with a scheduler captured outside an
        /// instance call; the stop is awaited with UI-access exception handling.
        /// </summary>
        private static void StopSession( ActiveSession session, ProfilerTaskScheduler taskScheduler )
        {
            using( var task = taskScheduler.BeginTask() )
            {
                AsyncOp op = session.StopAsync();
                task.WaitForFinished( op, WaitBehavior.UIAccess_ExceptionHandling );
            }
        }

        void StopSession( ActiveSession session )
        {
            StopSession( session, this.nonUiTaskScheduler );
        }

        /// <summary>
        /// Runs as a queued session action after a non-interactive session stops. It stores the
        /// session's exit code, may prompt to save, drops the held session and then tells the UI
        /// provider to exit.
        /// </summary>
        private void HandleStopped( ActiveSession session )
        {
            if( m_isInteractive )
                dbgLogger.Warn( "Profiled process stopped while starting UI." );

            m_processExitCode = session.ProcessExitCode;
            try
            {
                try
                {
                    string message = null;
                    // Only these stop reasons use the session's own stop message; the others, or
                    // an empty message, fall back to the generic text.
                    switch( session.StopReason )
                    {
                        case ProfilerStopReason.AutoStop: // Just let normal machinery kick on here to show message
                        case ProfilerStopReason.MemoryLeaks:
                        case ProfilerStopReason.CommandError:
                        case ProfilerStopReason.EvaluateError:
                            message = session.StopMessage;
                            break;
                    }

                    if( string.IsNullOrEmpty( message ) )
                        message = "The profiling session has been stopped.";

                    // The save prompt appears only when the session was not saved already, its end
                    // action is Prompt, it has something to save and the user agrees; the result
                    // of the save is not checked.
                    if( session.SavedSessionFile == null
                        && session.Settings.SessionEndAction == SessionEndAction.Prompt
                        && CanSaveNonUISession( session )
                        && m_uiProvider.PromptSaveSession( message ) )
                    {
                        this.SaveNonUISession( session, false );
                    }

                    if( session.SavedSessionFile != null )
                    {
                        this.m_stdLogger.Info( string.Format( CultureInfo.CurrentCulture, "Session saved as: {0}", session.SavedSessionFile.FilePath ) );
                    }
                }
                catch( Exception ex )
                {
                    // Only exceptions the manager flags as unexpected escape; the rest are
                    // swallowed so the session is still released and the exit still runs.
                    if( ExceptionManager.UnexpectedException( ex ) )
                        throw;
                }
            }
            finally
            {
                // Clearing the property removes the state handler and releases the held reference,
                // after saving and even when saving failed.
                NonUISession = null;
            }
            // The comparison is read from the local session variable after the property was
            // cleared, then disposed before the UI provider exits.
            ProfilerComparison comparison = session.Comparison;
            comparison.Dispose();

            m_uiProvider.Exit();
        }


        internal bool IsConsole
        {
            get { return m_isConsole; }
        }

        /// <summary>
        /// Saves the auto-save project only when it is modified and has a file path; nothing
        /// happens for interactive runs, since IsInteractive clears the project.
        /// </summary>
        internal void NotifyExit()
        {
            // Save any project on exit if "-SaveProject" flag is set
            if( m_autoSaveProject != null && m_autoSaveProject.IsModified && m_autoSaveProject.FilePath.Length > 0 )
            {
                this.SaveProject( m_autoSaveProject );
            }
        }

        /// <summary>
        /// An empty file path is reported to the user; save failures other than fatal ones are
        /// logged and shown, not thrown.
        /// </summary>
        private void SaveProject( ProfilerProject project )
        {
            string projectFile = project.FilePath;
            if( projectFile.Length == 0 )
            {
                m_uiProvider.ShowErrorMessage( "Project file name is not available, cannot save project." );
                return;
            }

            try
            {
                project.Save( projectFile );
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) )
                    throw;

                dbgLogger.Warn( string.Format( "Failed to save project '{0}'", projectFile ), ex );
                this.m_uiProvider.ShowErrorMessage( string.Format( "Failed to save project: {0}", ex.Message ) );
            }
        }


        /// <summary>
        /// Ctrl+C and Ctrl+Break give a normal stop, which returns true so the console treats the
        /// event as handled and the process keeps running while sessions stop. Close, logoff and
        /// shutdown events give a quick stop, which blocks until done and returns false, so the
        /// next handler, by default process termination, still runs.
        /// </summary>
        private bool ConsoleCtrlCheck( CtrlTypes ctrlType )
        {
            bool quickStop = ( ctrlType != CtrlTypes.CTRL_BREAK_EVENT )
                && ( ctrlType != CtrlTypes.CTRL_C_EVENT );

            return this.StopAllSessions( quickStop );
        }

        // This can be called from the profilee (client) process if it is being closed
        // so we need to stop all profiling sessions first.
        internal bool StopAllSessions( bool quickStop )
        {
            SessionFileManager manager = SessionFileManager.Current;
            ProfilerTaskScheduler taskScheduler = this.nonUiTaskScheduler;
            int nActiveSessions = 0;
            object sessionMonitor = new object();
            try
            {
                ActiveSession[] activeSessions = manager.GetActiveSessions();
                // The count is set before any stop is dispatched, so each decrement from a
                // dispatched stop is counted against it.
                nActiveSessions = activeSessions.Length;
                foreach( ActiveSession session in activeSessions )
                {
                    // Async invoke used instead of queue session action to prevent dead lock.
                    EventInvoker sessionInvoker = session.EventInvoker;
                    // Each session's stop runs through that session's own EventInvoker, and a
                    // failed stop is only logged, so the decrement below always runs.
                    sessionInvoker.BeginInvokeAlways( () =>
                    {
                        try
                        {
                            if( quickStop )
                            {
                                session.QuickStop();
                            }
                            else
                            {
                                StopSession( session, taskScheduler );
                            }
                        }
                        catch( Exception ex )
                        {
                            dbgLogger.Error( "Error when stopping session in StopAllSessions", ex );
                        }

                        // Decrementing and pulsing under the same monitor as the waiting loops
                        // means a waiter cannot miss the final count change.
                        lock( sessionMonitor )
                        {
                            --nActiveSessions;
                            Monitor.PulseAll( sessionMonitor );
                        }
                    } );
                }
            }
            catch( Exception ex )
            {
                dbgLogger.Error( "Error when shutting down", ex );
                // If collecting the sessions throws, the count is forced to zero so the waits
                // below end immediately.
                nActiveSessions = 0;
            }

            if( !quickStop )
            {
                // The wait moves off the calling thread, so a console handler or UI thread calling
                // with a normal stop returns at once.
                ThreadPool.QueueUserWorkItem( delegate( Object s )
                {
                    lock( sessionMonitor )
                    {
                        while( nActiveSessions > 0 )
                            Monitor.Wait( sessionMonitor );
                    }

                    // Important that the SessionsStopped event is raised from the UI thread.
                    this.eventInvoker.RaiseEvent( this.SessionsStopped, this,
                        EventArgs.Empty );
                } );
                return true;
            }

            lock( sessionMonitor )
            {
                while( nActiveSessions > 0 )
                    Monitor.Wait( sessionMonitor );
            }

            // Important that the SessionsStopped event is raised from the UI thread.
            this.eventInvoker.RaiseEvent( this.SessionsStopped, this,
                EventArgs.Empty );
            return false;
        }

        /// <summary>
        /// Only unregisters the console control handler; sessions and the scheduler are left
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            if( this.handlerRoutine != null )
            {
                UnsafeNativeMethods.SetConsoleCtrlHandler( this.handlerRoutine, false );
                this.handlerRoutine = null;
            }
        }

        /// <summary>
        /// Attached to the non-UI session by the NonUISession setter; every callback is passed on
        /// to the owner's scheduler, not handled on the session's calling thread.
        /// </summary>
        sealed class NonUISessionCallbacks : ISessionCallbacks
        {
            private readonly ProfilerApplicationHelper m_owner;
            private readonly ProfilerTaskScheduler taskScheduler;

            internal NonUISessionCallbacks( ProfilerApplicationHelper owner, ProfilerTaskScheduler taskScheduler )
            {
                m_owner = owner;
                this.taskScheduler = taskScheduler;
            }

            #region ISessionCallbacks Members

            public void MemoryLeaksDetected( ProfiledProcess process, MemoryLeak[] memoryLeaks )
            {
                // Leak handling can prompt the user and wait on async work, so it is queued as a
                // session action, not run inside the session callback.
                taskScheduler.QueueSessionAction( () => m_owner.HandleMemoryLeaks( process, memoryLeaks ) );
            }

            public void BackgroundWorkBegin( GaltaVan.Threading.AsyncOp asyncOperation, System.Threading.ManualResetEvent continueEvent )
            {
                taskScheduler.BackgroundWorkBegin( asyncOperation, continueEvent );
            }

            public void StartUIRequested()
            {                
                // The UI provider's StartProfilerUI is queued through the scheduler like leak
                // handling.
                taskScheduler.QueueSessionAction( this.m_owner.m_uiProvider.StartProfilerUI );
            }

            #endregion
        }

    }
}
