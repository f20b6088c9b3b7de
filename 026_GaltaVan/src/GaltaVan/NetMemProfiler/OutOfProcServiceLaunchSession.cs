using System;
using System.IO;
using System.Linq;
using System.Threading;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.WinInterop.Kernel;
using KernelNativeMethods = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Launches what the profiler's command line asks for: it checks the arguments, builds the
    /// start info and session settings of the process to profile, creates the session and has
    /// the host start it. Without a user interface (console or /noui) it also answers for the
    /// session until it stops, and sets the profiler's exit code: 2 for argument errors.
    /// </summary>
    public sealed class OutOfProcServiceLaunchSession : IDisposable
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.OutOfProcServiceLaunchSession");

        private readonly SessionFileManager sessionFileManager;
        private readonly ILaunchSessionCallbacks callbacks;
        private readonly Args args;
        private readonly ILogger stdLogger;
        private readonly bool isConsole;
        private readonly ProfilerTaskScheduler scheduler;
        private ActiveSession activeSession;
        private ProfilerProject autoSaveProject;
        private bool isUIStarted;
        private int exitCode;
        private HandlerRoutine handlerRoutine;

        internal OutOfProcServiceLaunchSession(SessionFileManager sessionFileManager, ILaunchSessionCallbacks callbacks, Args args, ILogger stdLogger, bool isConsole)
        {
            this.sessionFileManager = sessionFileManager;
            this.callbacks = callbacks;
            this.args = args;
            this.stdLogger = stdLogger;
            this.isConsole = isConsole;
            this.scheduler = new ProfilerTaskScheduler(new EventInvoker(), callbacks.AsyncOpWaiter, isConsole);

            // The delegate is kept in a field for as long as it is registered, so that the console
            // never calls a collected delegate. The console handler is Windows's: elsewhere (Mono on
            // Unix) the runtime's own Ctrl+C handling stays.
            if (isConsole && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                this.handlerRoutine = new HandlerRoutine(this.ConsoleCtrlCheck);
                KernelNativeMethods.SetConsoleCtrlHandler(this.handlerRoutine, true);
            }
        }

        /// <summary>
        /// The session started from the command line, until it has stopped. Without a view its
        /// leak reports and requests for the window are answered here.
        /// </summary>
        public ActiveSession ActiveSession
        {
            get { return this.activeSession; }
            internal set
            {
                this.activeSession = value;
                value.StateChanged += this.ActiveSession_StateChanged;
                value.SessionCallbacks = new NonUISessionCallbacks(this);
            }
        }

        public ProfilerTaskScheduler Scheduler
        {
            get { return this.scheduler; }
        }

        public int ExitCode
        {
            get { return this.exitCode; }
        }

        /// <summary>
        /// True when the profiler starts without its window: from the console or with /noui.
        /// </summary>
        public bool IsOutOfProcStartup
        {
            get { return this.isConsole || this.args.IsSet(ProfilerArgument.NoUI); }
        }

        /// <summary>
        /// Set once a view shows the session; the view then answers for it and for its project.
        /// </summary>
        public bool IsUIStarted
        {
            get { return this.isUIStarted; }
            set
            {
                this.isUIStarted = value;
                if (value)
                    this.autoSaveProject = null;
            }
        }

        /// <summary>
        /// Launches the command line. Errors are shown through the callbacks; without a user
        /// interface they abort the launch.
        /// </summary>
        internal SessionLaunchResult LaunchSession(SessionCreator sessionCreator, SessionSettings settings, DataCollectionRuleCollection collectionRules, bool isStartup)
        {
            SessionLaunchResult failed = this.IsOutOfProcStartup ? SessionLaunchResult.Aborted : SessionLaunchResult.Failed;
            if (this.args.HasError)
            {
                this.ShowArgumentError(this.args.ErrorMessage);
                return failed;
            }

            if (this.args.IsSet(ProfilerArgument.Help))
            {
                this.callbacks.ShowArgumentError(string.Empty);
                return SessionLaunchResult.Aborted;
            }

            if (this.args.SessionFile.Length > 0)
            {
                if (!this.IsOutOfProcStartup)
                    return SessionLaunchResult.Success;

                this.callbacks.ShowError("Cannot open session file when running non-interactive.");
                this.exitCode = 2;
                return SessionLaunchResult.Aborted;
            }

            ProfilerProject project = null;
            ProfileProcessStartInfo startInfo = this.GetStartInfo();
            if (startInfo == null && this.exitCode != 0)
                return failed;
            if (this.args.ProjectFile.Length > 0)
            {
                try
                {
                    project = new ProfilerProject(this.args.ProjectFile);
                    settings = project.Settings.Clone();
                    collectionRules = project.InstanceDataCollectionRules;
                    if (startInfo == null)
                        startInfo = project.StartInfo;
                    // Without a view, /sprj saves the project when the profiler exits.
                    if (!this.isUIStarted && this.GetBool(ProfilerArgument.SaveProject) == true)
                        this.autoSaveProject = project;
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

                    dbgLogger.Warn("Failed to load project.", ex);
                    this.ShowArgumentError(string.Format("Failed to load project '{0}': {1}", this.args.ProjectFile, ex.Message));
                    return failed;
                }
            }

            if (startInfo == null)
            {
                if (!this.IsOutOfProcStartup)
                    return SessionLaunchResult.None;

                this.ShowArgumentError("No process to profile has been specified.");
                return SessionLaunchResult.Aborted;
            }

            if (!this.RetrieveSessionArguments(settings))
                return failed;

            // Without the window no startup check has run (the window checks the licence before it
            // launches), so a start without the window checks it here, before a session starts.
            if (this.IsOutOfProcStartup)
            {
                LicenseInfo licence = LicenseService.GetCachedLicense();
                if (licence.ClientRegistered ? licence.RegistrationExpired || licence.RegistrationRevoked : !licence.EvalTimeLeft)
                {
                    this.callbacks.ShowError("The profiler has no valid licence, so no session can be started.");
                    this.exitCode = 1;
                    return SessionLaunchResult.Aborted;
                }
            }

            ActiveSession session = sessionCreator(project, startInfo, settings, collectionRules, null);
            if (this.IsOutOfProcStartup)
                this.ActiveSession = session;

            if (!this.callbacks.StartSession())
            {
                this.exitCode = 1;
                return failed;
            }

            this.stdLogger.Info(string.Format("Profiling session started: {0}", startInfo.ProgramPath));
            return SessionLaunchResult.Success;
        }

        /// <summary>
        /// Stops the session started from the command line, if it still runs, and saves the
        /// project given with /sprj if it has been modified.
        /// </summary>
        public void ShutdownService()
        {
            ActiveSession session = this.activeSession;
            if (session != null && session.State != ActiveSessionState.Stopped)
                this.StopSession(session);

            ProfilerProject project = this.autoSaveProject;
            if (project != null && project.IsModified && project.FilePath.Length > 0)
                this.SaveProject(project);
        }

        /// <summary>
        /// Save failures are shown and logged, not thrown.
        /// </summary>
        private void SaveProject(ProfilerProject project)
        {
            try
            {
                project.Save(project.FilePath);
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                dbgLogger.Warn(string.Format("Failed to save project '{0}'", project.FilePath), ex);
                this.callbacks.ShowError(string.Format("Failed to save project: {0}", ex.Message));
            }
        }

        private void StopSession(ActiveSession session)
        {
            using (ProfilerAsyncTask task = this.scheduler.BeginTask())
            {
                task.WaitForFinished(session.StopAsync(), ErrorAction.Report);
            }
        }

        public void Dispose()
        {
            if (this.handlerRoutine != null)
            {
                KernelNativeMethods.SetConsoleCtrlHandler(this.handlerRoutine, false);
                this.handlerRoutine = null;
            }

            if (this.activeSession != null)
            {
                this.activeSession.StateChanged -= this.ActiveSession_StateChanged;
                this.activeSession.Release();
                this.activeSession = null;
            }
        }

        private ProfileProcessStartInfo GetStartInfo()
        {
            ProfileProcessStartInfo startInfo = null;
            if (this.args.ProgramPath.Length > 0)
            {
                startInfo = new ProfileProcessStartInfo(ProfilingType.Application, this.args.ProgramPath);
                startInfo.ProgramArguments = this.args.ProcessArguments;
                string workingDir = this.args.GetValue(ProfilerArgument.WorkingDir) as string;
                if (string.IsNullOrEmpty(workingDir))
                {
                    // A working directory inside the profiler's own folder is not passed on.
                    string currentDir = Directory.GetCurrentDirectory();
                    if (!currentDir.StartsWith(ProfilerFolders.GetProfilerBasePath(), StringComparison.OrdinalIgnoreCase))
                        workingDir = currentDir;
                }
                if (!string.IsNullOrEmpty(workingDir))
                    startInfo.WorkingDirectory = workingDir;
            }
            else if (this.args.ServiceName.Length > 0)
            {
                startInfo = new ProfileProcessStartInfo(ProfilingType.Service, this.args.ServiceName);
                startInfo.ProgramArguments = this.args.ProcessArguments;
            }
            else if (this.args.IsSet(ProfilerArgument.ASP))
            {
                startInfo = new ProfileProcessStartInfo(ProfilingType.IIS, "ASP.NET");
            }
            else if (this.args.IsSet(ProfilerArgument.Attach) || this.args.IsSet(ProfilerArgument.DbgAttach))
            {
                startInfo = this.GetAttachStartInfo();
            }
            else if (this.args.GetValue(ProfilerArgument.Import) is string dumpFile && dumpFile.Length > 0)
            {
                startInfo = new ProfileProcessStartInfo(ProfilingType.MemoryDumpImport, dumpFile);
            }

            if (startInfo != null && this.args.IsSet(ProfilerArgument.ProcessSelection))
                startInfo.AllowedProcesses = (AllowedProcess)this.args.GetValue(ProfilerArgument.ProcessSelection);

            return startInfo;
        }

        /// <summary>
        /// The running process that /attach (through the profiling API) or /dbgattach (through the
        /// debugging tools) names by id or by name; null, with an argument error, when none runs.
        /// </summary>
        private ProfileProcessStartInfo GetAttachStartInfo()
        {
            bool dbgAttach = !this.args.IsSet(ProfilerArgument.Attach);
            object target = this.args.GetValue(dbgAttach ? ProfilerArgument.DbgAttach : ProfilerArgument.Attach);
            System.Diagnostics.Process process = null;
            try
            {
                process = target is int processId
                    ? System.Diagnostics.Process.GetProcessById(processId)
                    : System.Diagnostics.Process.GetProcessesByName(target as string).FirstOrDefault();
            }
            catch (ArgumentException)
            {
            }

            if (process == null)
            {
                this.ShowArgumentError(string.Format("Cannot find process '{0}'.", target));
                return null;
            }

            using (process)
            {
                return new ProfileProcessStartInfo(ProfilingType.Attach, process.ProcessName)
                {
                    ProcessId = process.Id,
                    ProcessName = process.ProcessName,
                    AttachType = dbgAttach ? AttachType.NoAPI : AttachType.UsingAPI
                };
            }
        }

        /// <summary>
        /// Lays the session options of the command line over the settings. Instance tracking
        /// below Full turns off the trackers that need it, unless they are asked for.
        /// </summary>
        private bool RetrieveSessionArguments(SessionSettings settings)
        {
            if (this.args.IsSet(ProfilerArgument.ProfilingLevel))
                settings.ProfilingLevel = (ProfilingLevel)this.args.GetValue(ProfilerArgument.ProfilingLevel);

            InstanceTracking? instanceTracking = this.args.GetValue(ProfilerArgument.InstanceTracking) as InstanceTracking?;
            if (instanceTracking != null)
            {
                settings.InstanceTracking = instanceTracking.Value;
                if (instanceTracking.Value != InstanceTracking.Full)
                {
                    settings.EnableDisposeTracker = false;
                    settings.TrackPeakMemory = false;
                    settings.TrackHeapUtilization = false;
                }
            }

            bool? value;
            if ((value = this.GetBool(ProfilerArgument.DisposeTracker)) != null)
                settings.EnableDisposeTracker = value.Value;
            if ((value = this.GetBool(ProfilerArgument.HeapUtil)) != null)
                settings.TrackHeapUtilization = value.Value;
            if ((value = this.GetBool(ProfilerArgument.CollectRealtime)) != null)
                settings.CollectRealTime = value.Value;
            if ((value = this.GetBool(ProfilerArgument.ResourceTracker)) != null)
                settings.EnableResourceTracker = value.Value;
            if ((value = this.GetBool(ProfilerArgument.NativeProfiling)) != null)
                settings.EnableNativeProfiling = value.Value;
            if ((value = this.GetBool(ProfilerArgument.PeakSnapshot)) != null)
                settings.TrackPeakMemory = value.Value;
            if ((value = this.GetBool(ProfilerArgument.RootIdentification)) != null)
                settings.EnableRootIdentification = value.Value;
            if ((value = this.GetBool(ProfilerArgument.DisableInlining)) != null)
                settings.DisableInlining = value.Value;
            if ((value = this.GetBool(ProfilerArgument.CollectCallStacks)) != null)
                settings.EnableAllocationCallStacks = value.Value;
            if ((value = this.GetBool(ProfilerArgument.MemLeakPrompt)) != null)
                settings.MemLeakAction = value.Value ? MemoryLeakAction.AskUser : MemoryLeakAction.PerformActions;
            if ((value = this.GetBool(ProfilerArgument.MemLeakCollect)) != null)
                settings.MemLeakCollectFullSnapshot = value.Value;
            if ((value = this.GetBool(ProfilerArgument.MemLeakStartUI)) != null)
                settings.MemLeakStartUI = value.Value;
            if ((value = this.GetBool(ProfilerArgument.MemLeakStopSession)) != null)
                settings.MemLeakStopSession = value.Value;
            if ((value = this.GetBool(ProfilerArgument.MemLeakSuspend)) != null)
                settings.MemLeakHaltThread = value.Value;
            if ((value = this.GetBool(ProfilerArgument.AutoSaveSnapshots)) != null)
                settings.AutomaticallySaveSnapShots = value.Value;
            if ((value = this.GetBool(ProfilerArgument.AllowSessionSelect)) != null)
                settings.SelectSaveSnapShots = value.Value;
            if ((value = this.GetBool(ProfilerArgument.IncludeInstanceData)) != null)
                settings.IncludeInstanceData = value.Value;
            if (this.args.IsSet(ProfilerArgument.MaxSoftwareSnapshots))
                settings.MaxTriggeredSnapShots = (int)this.args.GetValue(ProfilerArgument.MaxSoftwareSnapshots);
            if (this.args.IsSet(ProfilerArgument.PeakSnapshotTreshold))
                settings.PeakMemoryTreshold = (int)this.args.GetValue(ProfilerArgument.PeakSnapshotTreshold);

            // An autosave folder or file name saves the session when it ends; a session prompt
            // given after them asks instead.
            if (this.args.IsSet(ProfilerArgument.SessionFolder))
            {
                settings.AutosaveFolder = (string)this.args.GetValue(ProfilerArgument.SessionFolder);
                settings.SessionEndAction = SessionEndAction.SaveSession;
            }
            if (this.args.IsSet(ProfilerArgument.SessionFile))
            {
                settings.AutosaveFilePattern = (string)this.args.GetValue(ProfilerArgument.SessionFile);
                settings.SessionEndAction = SessionEndAction.SaveSession;
            }
            if ((value = this.GetBool(ProfilerArgument.SessionPrompt)) != null)
            {
                if (value.Value)
                    settings.SessionEndAction = SessionEndAction.AskUser;
                else if (settings.SessionEndAction == SessionEndAction.AskUser)
                    settings.SessionEndAction = SessionEndAction.DiscardSession;
            }
            if (this.args.IsSet(ProfilerArgument.SessionEnd))
                settings.SessionEndAction = (SessionEndAction)this.args.GetValue(ProfilerArgument.SessionEnd);

            // An interval of 0 turns the collection off; collect-and-stop turns it on.
            if (this.args.IsSet(ProfilerArgument.AutoCollect))
            {
                int interval = (int)this.args.GetValue(ProfilerArgument.AutoCollect);
                settings.AutoCollectSnapshots = interval > 0;
                if (interval > 0)
                    settings.AutoCollectInterval = interval;
            }
            if (this.args.IsSet(ProfilerArgument.CollectAndExit))
            {
                settings.AutoCollectSnapshots = true;
                settings.AutoStopSession = true;
                settings.AutoCollectStopCount = (int)this.args.GetValue(ProfilerArgument.CollectAndExit);
            }

            // The thread tracker needs the AppDomain tracker; without the AppDomain tracker the
            // thread tracker alone turns both on or off.
            bool? appDomains = this.GetBool(ProfilerArgument.AppDomainTracker);
            bool? threads = this.GetBool(ProfilerArgument.ThreadTracker);
            if (appDomains == false)
                settings.AppDomainThreadTracking = AppDomainThreadTracking.None;
            else if (threads == true)
                settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomainsAndThreads;
            else if (appDomains == true && (threads == false || settings.AppDomainThreadTracking == AppDomainThreadTracking.None))
                settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomainsOnly;
            else if (threads == false && settings.AppDomainThreadTracking == AppDomainThreadTracking.AppDomainsAndThreads)
                settings.AppDomainThreadTracking = AppDomainThreadTracking.AppDomainsOnly;

            bool needsFull = (settings.EnableDisposeTracker || settings.TrackPeakMemory || settings.TrackHeapUtilization);
            if (needsFull && instanceTracking != null && instanceTracking.Value != InstanceTracking.Full)
            {
                this.ShowArgumentError("The dispose tracker, heap utilization tracker and peak memory tracker require full instance tracking.");
                return false;
            }

            return true;
        }

        private bool? GetBool(ProfilerArgument argument)
        {
            return this.args.GetValue(argument) as bool?;
        }

        private void ShowArgumentError(string message)
        {
            this.callbacks.ShowArgumentError(message);
            this.exitCode = 2;
        }

        /// <summary>
        /// Without a view, a stopped session offers to be saved and then ends the profiler.
        /// </summary>
        private void ActiveSession_StateChanged(object sender, SessionStateEventArgs e)
        {
            if (e.State != ActiveSessionState.Stopped || this.isUIStarted)
                return;

            this.scheduler.QueueSessionAction(() =>
            {
                ActiveSession session = (ActiveSession)sender;
                string message = string.IsNullOrEmpty(session.StopMessage) ? "The profiling session has been stopped." : session.StopMessage;
                if (session.SavedSessionFile == null && session.Settings.SessionEndAction == SessionEndAction.AskUser
                    && (session.SessionFile.GetSnapshotHeaders().Length > 0 || session.HasRealTimeData) && this.callbacks.AskSaveSession(message))
                    this.SaveSession(session);

                this.callbacks.Shutdown();
            });
        }

        /// <summary>
        /// With SelectSaveSnapShots the snapshots to save are asked for; a cancelled selection saves
        /// nothing, and neither does a selection of none in a session without real-time data.
        /// </summary>
        private void SaveSession(ActiveSession session)
        {
            SnapshotHeader[] snapshots = session.SessionFile.GetSnapshotHeaders();
            SnapShotSaveSelection[] selections = null;
            bool saveSomething = snapshots.Length > 0;
            if (session.Settings.SelectSaveSnapShots && snapshots.Length > 0)
            {
                selections = this.callbacks.SelectSnapshotsToSave(session, snapshots);
                if (selections == null)
                    return;

                saveSomething = selections.Length > 0;
            }

            if (!saveSomething && !session.CollectRealTime)
            {
                this.callbacks.ShowInformation("There are no snapshots to save.");
                return;
            }

            string fileName = this.callbacks.BrowseSessionFile();
            if (!string.IsNullOrEmpty(fileName))
            {
                using (ProfilerAsyncTask task = this.scheduler.BeginTask())
                {
                    task.WaitForFinished(session.SaveAsync(fileName, selections, true), ErrorAction.Report);
                    if (task.Error != null)
                        this.callbacks.ShowError(string.Format("Failed to save session file: {0}", task.Error.Message));
                }
            }
        }

        /// <summary>
        /// Leaks of a session that asks the user go to the leak assertions dialog; the snapshot it
        /// asks for is collected before a possible stop. Leak reports resume unless the session
        /// was stopped.
        /// </summary>
        private void HandleMemoryLeaks(ProfiledProcess process, MemoryLeak[] memoryLeaks)
        {
            ActiveSession session = process.Session as ActiveSession;
            if (session == null)
                return;

            bool reportMemLeaks = true;
            if (session.Settings.MemLeakAction == MemoryLeakAction.AskUser)
            {
                LeakAssertionOptions actions = this.callbacks.ShowLeakAssertions(process, memoryLeaks);
                if (actions != null)
                {
                    if (actions.CollectFullSnapshot)
                    {
                        using (ProfilerAsyncTask task = this.scheduler.BeginTask())
                        {
                            task.WaitForFinished(session.CollectSnapshotAsync(SnapshotCollection.FullGC), ErrorAction.Report);
                        }
                    }

                    if (actions.StopSession)
                    {
                        this.StopSession(session);
                        reportMemLeaks = false;
                    }
                    if (actions.StartUI)
                        this.callbacks.StartUI();
                }
            }
            if (reportMemLeaks)
                session.ResumeMemoryLeaksReports(process);
        }

        /// <summary>
        /// Ctrl+C and Ctrl+Break stop the sessions; closing the console, logoff and shutdown
        /// quick-stop them.
        /// </summary>
        private bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            return this.StopAllSessions(ctrlType != CtrlTypes.CTRL_BREAK_EVENT && ctrlType != CtrlTypes.CTRL_C_EVENT);
        }

        /// <summary>
        /// A normal stop returns true at once, so the console event counts as handled and the
        /// profiler ends once the sessions have stopped. A quick stop returns false once every
        /// session has quick-stopped, so the next console handler ends the process.
        /// </summary>
        internal bool StopAllSessions(bool quickStop)
        {
            ActiveSession[] sessions = this.sessionFileManager.GetActiveSessions();
            CountdownEvent stopped = new CountdownEvent(sessions.Length);
            foreach (ActiveSession session in sessions)
            {
                // Async invoke used instead of queue session action to prevent dead lock.
                session.EventInvoker.BeginInvokeAlways(() =>
                {
                    try
                    {
                        if (quickStop)
                            session.QuickStop();
                        else
                            this.StopSession(session);
                    }
                    catch (Exception ex)
                    {
                        dbgLogger.Error("Error when stopping session in StopAllSessions", ex);
                    }
                    stopped.Signal();
                });
            }

            if (quickStop)
                stopped.Wait();
            return !quickStop;
        }

        /// <summary>
        /// Forwards the session's callbacks: leak reports and requests for the window are queued
        /// as session actions, background work goes to the scheduler.
        /// </summary>
        private sealed class NonUISessionCallbacks : ISessionCallbacks
        {
            private readonly OutOfProcServiceLaunchSession owner;

            internal NonUISessionCallbacks(OutOfProcServiceLaunchSession owner)
            {
                this.owner = owner;
            }

            public void MemoryLeaksDetected(ProfiledProcess process, MemoryLeak[] memoryLeaks)
            {
                this.owner.scheduler.QueueSessionAction(() => this.owner.HandleMemoryLeaks(process, memoryLeaks));
            }

            public void BackgroundWorkBegin(AsyncOp asyncOperation, ManualResetEvent continueEvent)
            {
                this.owner.scheduler.BackgroundWorkBegin(asyncOperation, continueEvent);
            }

            public void StartUIRequested()
            {
                this.owner.scheduler.QueueSessionAction(this.owner.callbacks.StartUI);
            }
        }
    }
}
