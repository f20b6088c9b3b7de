/*
 * Exposes profiler session operations to an out-of-process caller as a WCF service. It starts
 * processes under a profiling session, loads, saves and stops sessions, and reads or changes
 * per-window presenter state. A process start is spread over several calls tied together by an
 * integer start-context id. BeginStartProcessAsync registers a pending start and returns its id
 * and profiler environment; the launch, inject and notify calls look that id up;
 * EndStartProcessAsync or AbortStartProcessAsync removes it. The pending-start list is guarded by
 * a lock, while work on presenters and sessions is marshalled onto the reentrant synchronization
 * context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.VsIntegration;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// ConcurrencyMode.Multiple lets WCF run several calls on this instance at once, and
    /// UseSynchronizationContext = false keeps them off any captured context. That is why shared
    /// start state goes through _processLock and presenter work goes through _syncContext
    /// explicitly.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OutOfProcSessionService : IOutOfProcSessionService
    {
        private static readonly ILogger s_logger = LoggerManager.GetLogger(typeof(OutOfProcSessionService).FullName);

        /// <summary>
        /// Guards both _pendingProcesses and _startId; it is held only for the short add, find and
        /// remove steps.
        /// </summary>
        private readonly object _processLock = new object();

        private readonly ProfilerApplication _profilerApplication;
        private readonly IReentrantSyncContext _syncContext;
        private readonly ISessionFileManager _sessionFileManager;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Holds starts registered by BeginStartProcessAsync until EndStartProcessAsync or
        /// AbortStartProcessAsync removes them; the other start calls only read from it.
        /// </summary>
        private List<PendingStart> _pendingProcesses = new List<PendingStart>();
        /// <summary>
        /// Last id handed out; it is pre-incremented under the lock, so the first id is 1 and
        /// concurrent callers never get the same id.
        /// </summary>
        private int _startId;
        /// <summary>
        /// Used to show an activity indicator when a non-blocking read cannot run on the
        /// synchronization context.
        /// </summary>
        private GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider _vsPackage;

        /// <summary>
        /// Fills every dependency from ProfilerApplication.Current and the singleton provider
        /// instance, so the service can be created without arguments.
        /// </summary>
        public OutOfProcSessionService()
            : this(ProfilerApplication.Current,
            GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance.WindowManager,
            GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance.DispatcherSynchronizationContext,
            GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance)
        {
        }

        /// <summary>
        /// Takes its dependencies explicitly; the session file manager is not passed in but read
        /// from the application object.
        /// </summary>
        internal OutOfProcSessionService(
            ProfilerApplication profilerApplication,
            IWindowManager windowManager,
            IReentrantSyncContext syncContext,
            GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider vsPackage)
        {
            _profilerApplication = profilerApplication;
            _windowManager = windowManager;
            _syncContext = syncContext;
            // The cast requires the application to be a ProfilerApplicationImpl; any other
            // implementation throws InvalidCastException here.
            _sessionFileManager = ((ProfilerApplicationImpl)profilerApplication).SessionFileManager;
            _vsPackage = vsPackage;
        }

        /// <summary>
        /// The entry is removed before the abort, so no later call with this id can find it. An
        /// unknown id finds nothing, aborts nothing and still completes successfully.
        /// </summary>
        public Task AbortStartProcessAsync(int startContextId)
        {
            PendingStart? pendingStart = FindPendingStart(startContextId);

            RemovePendingStart(pendingStart);

            if (pendingStart != null && pendingStart._processStart != null)
            {
                pendingStart._processStart.Abort();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// First step of a start. It throws ArgumentException for an unknown session and
        /// InvalidOperationException when the session has no active starter. It returns the new
        /// start id together with the profiler environment from the start context.
        /// </summary>
        public Task<OutOfProcStartProcessContext> BeginStartProcessAsync(
            string sessionId, bool expectProcInfo,
            DbgLaunchAction dbgLaunchAction)
        {
            ActiveSession activeSession = _sessionFileManager.GetActiveSession(new GaltaVan.Profiler.SessionId(sessionId));
            if (activeSession == null)
                throw new ArgumentException("Unknown session: " + sessionId);

            var processStarter = activeSession.ActiveProcessStarter;

            if (processStarter == null)
                throw new InvalidOperationException("Session has no active process starter: " + sessionId);

            ProcessStarter.StartProcessContext processInfo;

            // Only the Visual Studio starter takes the debugger launch action; every other starter
            // gets just expectProcInfo, and dbgLaunchAction is not used.
            if (processStarter is global::NetMemProfiler.VsIntegration.Dialogs.VsProfileProcessStarter vsProcessStarter)
            {
                processInfo = vsProcessStarter.BeginStartProcess(expectProcInfo, dbgLaunchAction);
            }
            else
            {
                processInfo = processStarter.BeginStartProcess(expectProcInfo);
            }

            // The entry is registered only after BeginStartProcess returns, so a throwing begin
            // leaves nothing pending.
            int startContextId = AddPendingStart(processInfo, activeSession);
            return Task.FromResult(new OutOfProcStartProcessContext(startContextId,
                processInfo.GetProfilerEnvironment()));
        }

        /// <summary>
        /// Normal completion of a start: the entry is removed and its context disposed. Unknown ids
        /// are a no-op.
        /// </summary>
        public Task EndStartProcessAsync(int startContextId)
        {
            PendingStart? pendingStart = FindPendingStart(startContextId);

            RemovePendingStart(pendingStart);

            if (pendingStart != null && pendingStart._processStart != null)
                pendingStart._processStart.Dispose();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Asks the session's starter to inject the profiler into an already running process,
        /// identified by its OS id, using the pending start's environment. It returns false for an
        /// unknown id, or when the lookup or injection throws (the error is logged). A session
        /// without a starter throws instead. The pending entry stays registered.
        /// </summary>
        public Task<bool> InjectCallbackAsync(int startContextId, int processId)
        {
            PendingStart? pending = FindPendingStart(startContextId);

            if (pending != null)
            {
                ActiveSession session = pending._session;
                ProcessStarter? starter = session.ActiveProcessStarter;
                if (starter == null)
                    throw new InvalidOperationException("Session has no active process starter: " + session.DisplayName);

                try
                {
                    using ProcessInfo? proc = ProcessInfo.FromProcessId(processId);
                    return Task.FromResult(pending._session.ActiveProcessStarter.InjectCallback(proc,
                        pending._processStart.GetProfilerEnvironment()));
                }
                catch (Exception ex)
                {
                    s_logger.Error("Failed to InjectCallback", ex);
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns true if the session is available in the NetMemProfiler and is ready to accept a new profiling session.
        /// </summary>
        public bool IsSessionAvailable(string sessionId)
        {
            var session = _sessionFileManager.GetActiveSession(new GaltaVan.Profiler.SessionId(sessionId.ToString()));
            var startProcesses = session?.StartProcesses;
            // An unknown session yields null from the lookup and so false. A null sessionId throws
            // at ToString before any lookup.
            if (startProcesses != null && session.State == ActiveSessionState.Running)
            {
                return startProcesses.Any(s => s.ProfilingType == ProfilingType.TestRunner);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Launches the browser on the URL through the pending start context, passing the session's
        /// resource-tracker flag. An unknown id completes without launching anything.
        /// </summary>
        public Task LaunchIEAsync(int startContextId, string url)
        {
            PendingStart? pending = FindPendingStart(startContextId);

            if (pending != null)
            {
                ActiveSession session = pending._session;
                ProcessStarter? starter = session.ActiveProcessStarter;
                if (starter == null)
                    throw new InvalidOperationException("Session has no active process starter: " + session.DisplayName);

                try
                {
                    ProcessStarter.LaunchIE(url, session.ResourceTrackerEnabled, pending._processStart);
                }
                catch (Exception ex)
                {
                    // For a ProfilerException this call throws its own fault, so the following
                    // throw only re-raises other exceptions unchanged.
                    HandleProfilerException(ex);
                    throw;
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Runs directly on the calling thread rather than through _syncContext. It yields false
        /// when the window has no main presenter or no session.
        /// </summary>
        public bool IsSessionModified(OutOfProcWindowId windowId)
        {
            var presenter = _windowManager.GetPresenter(windowId) as ProfilerMainPresenter;
            return presenter?.Session?.IsModified ?? false;
        }

        /// <summary>
        /// Opens the session file into the window's presenter on the synchronization context. An
        /// unknown window or any exception from opening gives false.
        /// </summary>
        public async Task<bool> LoadSessionAsync(OutOfProcWindowId windowId, string sessionPath)
        {
            Task<bool> result = _syncContext.InvokeAsync(async () =>
            {
                if (_windowManager.GetPresenter(windowId) is ProfilerMainPresenter presenter)
                {
                    try
                    {
                        await _profilerApplication.OpenSessionAsync(presenter, sessionPath);
                        return true;
                    }
                    catch (Exception)
                    {
                        //  Ignore
                    }
                }

                return false;
            });

            return await result;
        }

        /// <summary>
        /// Invoke blocks the caller until the save has run on the synchronization context. An
        /// unknown window or a throwing save gives false.
        /// </summary>
        public bool SaveSession(OutOfProcWindowId windowId, string sessionPath)
        {
            return _syncContext.Invoke(() =>
            {
                if (_windowManager.GetPresenter(windowId) is ProfilerMainPresenter presenter)
                {
                    try
                    {
                        return presenter.SaveSessionAs(sessionPath, false);
                    }
                    catch (Exception)
                    {
                        //  Ignore
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Converts the Visual Studio process info into a profiler ProcessInfo, or passes null when
        /// none was given, and reports the start to the context. Failures are only logged as
        /// warnings, and the caller always sees success; unknown ids are ignored.
        /// </summary>
        public Task NotifyProcessStartedAsync(int startContextId, StartedProcessInfo? startedProcessInfo)
        {
            PendingStart? pending = FindPendingStart(startContextId);

            if (pending != null)
            {
                try
                {
                    ProcessInfo? proc = startedProcessInfo != null ? global::A.VsProcessInfoConverter.FromVsProcessInfo(startedProcessInfo.ProcessInfo) : null;

                    pending._processStart?.NotifyStarted(proc);
                }
                catch (Exception ex)
                {
                    s_logger.Warn(nameof(this.NotifyProcessStartedAsync) + " failed", ex);
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Runs directly on the calling thread; the application drops its debug snapshots.
        /// </summary>
        public void OnDebugContinue()
        {
            _profilerApplication.InvalidateDebugSnapshots();
        }

        /// <summary>
        /// On the synchronization context, it picks the first main presenter showing the process
        /// and requires its session to be an ActiveSession that knows the OS pid. A missing
        /// presenter, session or process ends the call silently.
        /// </summary>
        public Task ShowInstanceInfoAsync(int processId, uint instanceNo)
        {
            return _syncContext.InvokeAsync(async () =>
            {
                var presenters = _profilerApplication.FindPresentersForProcess(processId);
                ProfilerMainPresenter? mainPresenter = (ProfilerMainPresenter?)presenters.Where(p => p is ProfilerMainPresenter).FirstOrDefault();
                if (mainPresenter != null)
                {
                    ProfilerComparison comparison = mainPresenter.Comparison;
                    var session = mainPresenter.Session as ActiveSession;
                    if (session != null)
                    {
                        var id = new TypeInstanceId(instanceNo);
                        var process = session.GetProcessFromOsPid(processId);
                        if (process != null)
                        {
                            var latestSnapshot = _profilerApplication.GetDebugSnapshot(session, processId);
                            // A new debug snapshot is collected when none exists or the existing
                            // one is not the comparison's primary snapshot. The snapshot is then
                            // read again, because collection may still leave it null.
                            if (latestSnapshot == null || comparison.PrimarySnapshot != latestSnapshot)
                            {
                                await _profilerApplication.CollectSnapshotAsync(mainPresenter, null,
                                    new[] { process }, SnapshotCollection.SessionDebugSnapshot, true);

                                latestSnapshot = _profilerApplication.GetDebugSnapshot(session, processId);
                            }

                            if (latestSnapshot != null)
                            {
                                // The instance is looked up through the comparison, not the
                                // snapshot. A missing instance shows an information message
                                // instead of details.
                                if (comparison.GetTypeInstance(id) != null)
                                {
                                    mainPresenter.ShowTypeInstanceDetails(id, true, true);
                                    _profilerApplication.CurrentView = mainPresenter;
                                }
                                else
                                {
                                    _profilerApplication.MessageBoxService.ShowMessage(
                                        "The instance to visualize cannot be found, probably because it is a temporary instance.",
                                        ".NET Memory Profiler", MessageButton.OK, MessageIcon.Information);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Launches the Store app through the pending context and then reports the start with null
        /// process information. Profiler exceptions become faults, and unknown ids complete without
        /// launching.
        /// </summary>
        public Task StartWinStoreAppAsync(int startContextId, string appId, string userModelId, IDictionary<string, string?>? environment)
        {
            PendingStart? pending = FindPendingStart(startContextId);

            if (pending != null)
            {
                try
                {
                    ProcessStarter.LaunchWinStoreApp(appId, userModelId, environment, pending._processStart);
                    pending._processStart.NotifyStarted(null);
                }
                catch (Exception ex)
                {
                    HandleProfilerException(ex);
                    throw;
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Builds a ProcessStartInfo for the executable and starts it through the pending context
        /// as a managed process. A session without a starter throws InvalidOperationException, and
        /// an unknown id completes without starting anything.
        /// </summary>
        public Task StartProcessAsync(int startContextId, string executablePath, string workingDir, string arguments, IDictionary<string, string?>? environment)
        {
            PendingStart? pending = FindPendingStart(startContextId);

            if (pending != null)
            {
                ActiveSession session = pending._session;
                ProcessStarter? starter = session.ActiveProcessStarter;
                if (starter == null)
                    throw new InvalidOperationException("Session has no active process starter: " + session.DisplayName);

                try
                {
                    var startInfo = new ProcessStartInfo(executablePath);
                    startInfo.WorkingDirectory = workingDir;
                    startInfo.Arguments = arguments;

                    // The default is shell execute only when there is no environment. For example,
                    // null or an empty dictionary gives true, while one entry gives false.
                    bool useShellExecute = environment == null || environment.Count == 0;

                    try
                    {
                        // A rooted path to an existing file with an .exe extension (any case)
                        // forces a direct start even without an environment. A relative "app.exe"
                        // keeps the default. An exception from any of these checks leaves the
                        // earlier choice.
                        if (!string.IsNullOrEmpty(executablePath) &&
                          Path.IsPathRooted(executablePath) &&
                          File.Exists(executablePath) && 
                          string.Equals(Path.GetExtension(executablePath), ".exe", StringComparison.InvariantCultureIgnoreCase))
                            useShellExecute = false;
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }

                    startInfo.UseShellExecute = useShellExecute;

                    // ProcessStartInfo environment variables only take effect without shell
                    // execute, so they are copied only then. Each entry overwrites an inherited
                    // variable of the same name.
                    if (!useShellExecute && environment != null)
                    {
                        foreach (string key in environment.Keys)
                            startInfo.EnvironmentVariables[key] = environment[key];
                    }

                    ProcessStarter.StartProcessFromStartInfo(startInfo, ProcessType.Managed,
                        pending._processStart, null, null);
                }
                catch (Exception ex)
                {
                    HandleProfilerException(ex);
                    throw;
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Creates and starts a local TestRunner session on the window's presenter, with the given
        /// title or "Test session". It returns the session id and a copy of the profiler
        /// environment, or null when the window is unknown or any step throws (logged).
        /// </summary>
        public Task<OutOfProcSessionInformation> StartTestRunnerSessionAsync(OutOfProcWindowId windowId, string title)
        {
            return _syncContext.InvokeAsync(async () =>
            {
                using (var scope = Logger.LogScope(s_logger, "CreateSession"))
                {
                    if (_windowManager.GetPresenter(windowId) is ProfilerMainPresenter presenter)
                    {
                        ProfileProcessStartInfo profileInfo = new ProfileProcessStartInfo(ProfilingType.TestRunner,
                            title ?? "Test session");

                        ActiveSession? session = null;

                        try
                        {
                            // The scheduler task is held only for the creation and start of the
                            // session; the environment is read after it ends.
                            using (ProfilerAsyncTask task = presenter.TaskScheduler.BeginTask())
                            {
                                var project = _profilerApplication.ActiveProject;
                                session = _profilerApplication.CreateLocalSession(project, profileInfo,
                                    null, null, null, presenter.Comparison, true);

                                session.SessionCallbacks = presenter.CreateSessionCallbacks();
                                // AutoStop is switched off, so the session stays running until it
                                // is stopped, for example through StopSessionAsync.
                                session.AutoStop = false;

                                var op = new OpInfo();
                                // The timeout is TimeSpan.MaxValue, and the token comes from a
                                // fresh OpInfo that nothing here cancels.
                                await session.StartAsync(TimeSpan.MaxValue, op.Token);
                            }

                            // Wait for event to complete (so we can get the environment variables)
                            await presenter.TaskScheduler.EventInvoker.AwaitPendingActionsAsync();

                            var procEnv = session.GetProfilerEnvironment(session.StartInfo);

                            // The environment is copied into a new dictionary, so the returned
                            // read-only view wraps data this method owns.
                            var procEnv2 = new Dictionary<string, string?>();
                            if (procEnv != null)
                            {
                                foreach (string key in procEnv.Keys)
                                {
                                    procEnv2.Add(key, procEnv[key]);
                                }
                            }

                            return new OutOfProcSessionInformation()
                            {
                                SessionId = session.Id.ToString(),
                                EnvironmentVariables = new ReadOnlyDictionary<string, string?>(procEnv2)
                            };
                        }
                        catch (Exception ex)
                        {
                            s_logger.Error("Failed to start test runner session.", ex);
                        }
                        finally
                        {
                            // Release runs on success and on failure, after the return value has
                            // been built.
                            session?.Release();
                        }
                    }
                    else
                    {
                        s_logger.Error("Session to start not found.");
                    }
                }

                return null;
            });
        }

        /// <summary>
        /// Applies the test runner's session-sending choices to the session of the window; returns
        /// null when the window has no session.
        /// </summary>
        public Task<OutOfProcSessionInformation> SetTestRunnerConfig(OutOfProcWindowId windowId, NmpDataCollectorConfiguration config)
        {
            // A null config, or null properties within it, leave the settings unchanged; the
            // environment is still read and returned. A window without an ActiveSession gives
            // null.
            return _syncContext.InvokeAsync(() =>
            {
                var session = (_windowManager.GetPresenter(windowId) as ProfilerMainPresenter)?.Session as ActiveSession;
                if (session == null)
                    return null;

                if (config?.SendSessionForTestSession != null)
                    session.Settings.SendSessionForTestSession = config.SendSessionForTestSession.Value;
                if (config?.SendSessionForTestCase != null)
                    session.Settings.SendSessionForTestCase = config.SendSessionForTestCase.Value;

                var procEnv = session.GetProfilerEnvironment(session.StartInfo);
                var procEnv2 = new Dictionary<string, string?>();
                if (procEnv != null)
                {
                    foreach (string key in procEnv.Keys)
                        procEnv2.Add(key, procEnv[key]);
                }

                return new OutOfProcSessionInformation()
                {
                    SessionId = session.Id.ToString(),
                    EnvironmentVariables = new ReadOnlyDictionary<string, string?>(procEnv2)
                };
            });
        }

        /// <summary>
        /// Stops the session, through its presenter when one shows it, then optionally closes the
        /// document. It returns true once stopping finished, even if nothing was closed. An unknown
        /// session or any exception (logged) gives false.
        /// </summary>
        public Task<bool> StopSessionAsync(string sessionId, SessionCloseAction documentCloseAction)
        {
            return _syncContext.InvokeAsync(async () =>
            {
                var session = _sessionFileManager.GetActiveSession(new GaltaVan.Profiler.SessionId(sessionId.ToString()));
                if (session != null)
                {
                    try
                    {
                        // The predicate casts each presenter it visits to ProfilerMainPresenter; a
                        // presenter of another type throws and ends in the catch with false.
                        var presenter = _profilerApplication.GetAllPresenters()
                            .FirstOrDefault(p => ((ProfilerMainPresenter)p).Session == session) as ProfilerMainPresenter;
                        if (presenter != null)
                        {
                            // With a presenter, the stop is queued through its task scheduler;
                            // without one, the session is stopped directly and awaited.
                            await presenter.TaskScheduler.QueueSessionActionIfNecessaryAsync(async () =>
                            {
                                await presenter.StopProfilerAsync(ProfilerStop.Default);
                            });
                        }
                        else
                        {
                            await session.StopAsync().Task;
                        }

                        bool closeSession = false;
                        if (documentCloseAction != SessionCloseAction.Never)
                        {
                            // Always closes; WhenEmpty closes only when the session file has no
                            // snapshot header.
                            closeSession = documentCloseAction == SessionCloseAction.Always ||
                                session.SessionFile.GetSnapshotHeaders().Length == 0;
                        }

                        // Closing happens only through a presenter, so a session stopped without
                        // one is never closed here.
                        if (closeSession && presenter != null)
                            presenter.PrepareClose(true);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        s_logger.Error("Failed to stop session.", ex);
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Reads the window's field sets without blocking. When the context is busy, it shows the
        /// activity indicator and returns null, the same result as a window without field sets.
        /// Each set is converted by an explicit cast.
        /// </summary>
        public FieldSet[]? GetAvailableFieldSets(OutOfProcWindowId windowId)
        {
            FieldSet[]? result = null;
            bool success = _syncContext.TryInvokeNonBlocking(() =>
            {
                var presenter = _windowManager.GetPresenter(windowId) as ProfilerMainPresenter;
                GaltaVan.NetMemProfiler.FieldSet[]? sets = presenter?.GetAvailableFieldSets();
                if (sets != null)
                    result = Array.ConvertAll(sets, s => (FieldSet)s);
            });
            if (!success)
                _vsPackage.CommandService?.ShowActivityIndicator();

            return result;
        }

        /// <summary>
        /// Same non-blocking pattern as GetAvailableFieldSets; a busy context or a missing
        /// presenter or settings gives null.
        /// </summary>
        public FieldSet? GetFieldSet(OutOfProcWindowId windowId)
        {
            FieldSet? result = null;
            bool success = _syncContext.TryInvokeNonBlocking(() =>
            {
                var presenter = _windowManager.GetPresenter(windowId) as ProfilerMainPresenter;
                result = (FieldSet?)presenter?.PresenterSettings?.FieldSet;
            });
            if (!success)
                _vsPackage.CommandService?.ShowActivityIndicator();

            return result;
        }

        /// <summary>
        /// Queued without waiting for it to run, so the caller gets no result, and an unknown
        /// window is silently ignored.
        /// </summary>
        public void SetFieldSet(OutOfProcWindowId windowId, FieldSet fieldSet, bool isSingleFieldSet)
        {
            _syncContext.BeginInvokeAlways(() =>
            {
                var presenter = _windowManager.GetPresenter(windowId) as ProfilerMainPresenter;
                presenter?.PresenterSettings?.SetFieldSet((GaltaVan.NetMemProfiler.FieldSet)fieldSet, isSingleFieldSet);
            });
        }

        /// <summary>
        /// Returns null for an unknown or closing window.
        /// </summary>
        public Task<SessionStatus?> GetSessionStatusAsync(OutOfProcWindowId windowId)
        {
            return _syncContext.InvokeAsync(() =>
            {
                var presenter = _windowManager.GetPresenter(windowId) as ProfilerMainPresenter;
                if (presenter != null && !presenter.IsClosing)
                {
                    string message = presenter.ActiveStatusMessage;
                    bool wantAnimation = false;
                    // An active status message is shown with animation. Without one, the formatted
                    // memory counters are shown without animation. Cancel permission comes from
                    // the presenter either way.
                    if (string.IsNullOrEmpty(message))
                    {
                        message = FormatStatus(presenter.CreateProfilerStatus());
                    }
                    else
                    {
                        wantAnimation = true;
                    }

                    return new SessionStatus()
                    {
                        Message = message,
                        WantAnimation = wantAnimation,
                        AllowCancel = presenter.ActiveStatusAllowCancel,
                    };
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Turns counters into one status line, or gives null for a null status. In a culture with
        /// comma grouping, TotalInstances 12345 and DeltaInstances -20 give "Number of live
        /// instances: 12,345 (-20)". A zero delta uses the first section and gives "(+0)".
        /// PeakBytesCount is always passed but only printed by the longer format.
        /// </summary>
        private string? FormatStatus(ProfilerStatus? status)
        {
            if (status != null)
            {
                string format;
                if (status.PeakBytesCount.HasValue)
                {
                    format = "Number of live instances: {0:N0} ({1:+#,0;-#,0}); Number of live bytes: {2:N0} ({3:+#,0;-#,0}); Instance data bytes collected: {4:N0}; Peak bytes: {5:N0}";
                }
                else
                {
                    format = "Number of live instances: {0:N0} ({1:+#,0;-#,0}); Number of live bytes: {2:N0} ({3:+#,0;-#,0}); Instance data bytes collected: {4:N0}";
                }
                return string.Format(ProfilerCultureInfo.CurrentCulture, format,
                   status.TotalInstances, status.DeltaInstances, status.TotalBytes,
                   status.DeltaBytes, status.InstanceDataBytesCollected,
                   status.PeakBytesCount);
            }

            return null;
        }

        /// <summary>
        /// Increments the counter and adds the entry under one lock hold, so an id is never visible
        /// before its entry exists.
        /// </summary>
        private int AddPendingStart(ProcessStarter.StartProcessContext info, ActiveSession session)
        {
            int id;
            lock (_processLock)
            {
                int startId = ++_startId;
                id = startId;

                _pendingProcesses.Add(new PendingStart(startId, info, session));
            }

            return id;
        }

        /// <summary>
        /// A linear search under the lock; it returns null for ids never issued or already removed.
        /// </summary>
        private PendingStart? FindPendingStart(int id)
        {
            lock (_processLock)
            {
                return _pendingProcesses.FirstOrDefault(p => p._startId == id);
            }
        }

        /// <summary>
        /// Only ProfilerException is converted, into a fault carrying just its message. Other
        /// exceptions return normally so the caller can rethrow them.
        /// </summary>
        private void HandleProfilerException(Exception ex)
        {
            if (ex is ProfilerException profilerException)
                throw new FaultException<OutOfProcFault>(new OutOfProcFault(profilerException.Message));
        }

        /// <summary>
        /// Returns false when the entry is absent, including for a null argument when the list
        /// holds no null.
        /// </summary>
        private bool RemovePendingStart(PendingStart? pendingStart)
        {
            lock (_processLock)
            {
                return _pendingProcesses.Remove(pendingStart);
            }
        }

        /// <summary>
        /// Links a start id to its start context and session; all three fields are fixed at
        /// construction.
        /// </summary>
        private class PendingStart
        {
            internal readonly ProcessStarter.StartProcessContext _processStart;
            internal readonly int _startId;
            internal readonly ActiveSession _session;

            internal PendingStart(int startId,
                ProcessStarter.StartProcessContext processStart, ActiveSession session)
            {
                _startId = startId;
                _processStart = processStart;
                _session = session;
            }
        }
    }
}
