/*
 * Runs the profiler's user interface inside Visual Studio from a separate process, reaching the
 * IDE only through services taken from an OutOfProcServiceProvider whose name comes from the
 * OutOfProc argument. StartOutOfProcService creates the dispatcher, window manager, IDE service
 * and window host service, and the window manager's events keep the active presenter current
 * through AssignCurrentView. Commands wired in InitCommands pass edition and DoInitialize checks,
 * then go to BeginProfileProjects or StartProfilingWizard; project starts extract start infos,
 * build, and finish in FinishProfileProjectAsync and StartProfilerAsync. A separate test-runner
 * session is created when test profiling is switched on and is torn down when that session stops.
 * Many members dereference VsService, WindowManager or outOfProcDispatcher, so
 * StartOutOfProcService must run before them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemoryProfiler;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Updates;
using GaltaVan.NetMemProfiler.ViewModels;
using ProjectStartType = GaltaVan.NetMemProfiler.VsIntegration.ProjectStartType;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Services;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Threading;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace A
{
    /// <summary>
    /// Overrides the standalone application so that session windows, snapshot collection and
    /// project starts go through the IDE services. It also keeps the state for one optional
    /// test-runner session, separate from the session windows the user opens.
    /// </summary>
    internal class VsOutOfProcProfilerApplication : StandaloneProfilerApplication
    {
        /// <summary>
        /// One static logger serves every instance; both exception handlers made in the constructor
        /// write to it.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger("A.MP");

        /// <summary>
        /// Set together with initializeStarted when DoInitialize begins, and reset together with it
        /// when the license check fails, so a failed initialization is tried again on the next
        /// call. A successful one is never repeated.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// The presenter of the currently activated session window, or null when no profiler window
        /// is active. Only AssignCurrentView changes it.
        /// </summary>
        private ProfilerMainPresenter activePresenter;
        /// <summary>
        /// Filled on the first read of DevEnvVersion and reused afterwards.
        /// </summary>
        private Version devEnvVersion;
        /// <summary>
        /// Guards DoInitialize against running twice. CanToggleProfileTests and CanStartProjects
        /// also read it to skip edition checks before initialization.
        /// </summary>
        private bool initializeStarted;
        private OutOfProcServiceProvider outOfProcHost;
        /// <summary>
        /// Logging handler used for local failures; HandleException prefers it over the base
        /// handling once the constructor has set it.
        /// </summary>
        private IExceptionHandler exceptionHandler;
        /// <summary>
        /// Handler given to every object that calls into the out-of-process services, so that WCF
        /// faults raised there become ProfilerException.
        /// </summary>
        private IExceptionHandler outOfProcExceptionHandler;
        /// <summary>
        /// Null when the OutOfProc argument is missing or is not a string, because the constructor
        /// reads it with an as cast.
        /// </summary>
        private string outOfProcServiceName;
        private global::MemProfiler.DecompilerService decompilerService;
        /// <summary>
        /// Backing delegate for CurrentViewChanged; AssignCurrentView raises it after each change
        /// of active presenter.
        /// </summary>
        private EventHandler currentViewChanged;
        /// <summary>
        /// Theme name set through VsTheme; Theme returns it only while the MatchVsTheme preference
        /// is on.
        /// </summary>
        private string vsTheme;
        /// <summary>
        /// Snapshot recorded by CollectSnapshotAsync when it collects while the debugger is
        /// running; GetDebugSnapshot returns it and InvalidateDebugSnapshots clears it.
        /// </summary>
        private ProcessSnapshotHeader debugSnapshot;
        /// <summary>
        /// Null until StartOutOfProcService runs, which is why the blocking-operation overrides use
        /// the null-conditional operator.
        /// </summary>
        private DispatcherReentrantSyncContext outOfProcDispatcher;
        /// <summary>
        /// Created once in the constructor and returned by the SnapshotCallback override, so every
        /// session started here shares the same callback.
        /// </summary>
        private readonly ISnapshotCallback snapshotCallback;
        /// <summary>
        /// Presenter of the test-runner session window; cleared when that session stops.
        /// </summary>
        private ProfilerMainPresenter testSessionPresenter;
        /// <summary>
        /// Set only after the test-runner session has started successfully, and set to null again
        /// when its state becomes Stopped.
        /// </summary>
        private ActiveSession testSession;
        /// <summary>
        /// Temporary folder and file paths of the current test-runner session; null when no session
        /// file was requested or the folder could not be created.
        /// </summary>
        private VsOutOfProcProfilerApplication.TestSessionFiles testSessionFiles;
        private string testConnectorPipeName;
        /// <summary>
        /// Current on/off state of test profiling, exposed as RunTestsUnderProfiler and changed
        /// only by SetRunTestsUnderProfilerAsync.
        /// </summary>
        private bool profileTests;

        /// <summary>
        /// The constructor body runs after the base constructor, so any virtual call made during
        /// base construction still sees the handler fields as null.
        /// </summary>
        public VsOutOfProcProfilerApplication(Args arguments)
            : base(arguments, false)
        {
            this.exceptionHandler = new LoggingExceptionHandler(VsOutOfProcProfilerApplication.log);
            // Unlike the plain logging handler, this one turns WCF faults into ProfilerException
            // before logging anything.
            this.outOfProcExceptionHandler = new OutOfProcExceptionHandler(VsOutOfProcProfilerApplication.log);
            this.outOfProcServiceName = arguments.GetValue(ProfilerArgument.OutOfProc) as string;
            // The snapshot callback gets the fault-translating handler because it works against
            // the out-of-process services.
            this.snapshotCallback = new VsSnapshotCallback(this, this.outOfProcExceptionHandler);
        }

        /// <summary>
        /// Add and remove update the backing delegate without a lock. Each builds a new combined
        /// delegate and swaps it in with CompareExchange, retrying when another thread changed the
        /// field in between, so concurrent subscriptions are not lost.
        /// </summary>
        public override event System.EventHandler CurrentViewChanged
        {
            add
            {
                System.EventHandler eventHandler = this.currentViewChanged;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    // CompareExchange returns the value it found. If that is not the snapshot the
                    // new delegate was built from, the loop rebuilds from the newer value.
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.currentViewChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                System.EventHandler eventHandler = this.currentViewChanged;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Remove returns the list unchanged when the handler is not
                    // subscribed, so removing an unknown handler still ends after one successful
                    // swap.
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.currentViewChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        public override IProfilerMainPresenter CurrentView
        {
            get
            {
                return this.activePresenter;
            }
            // activePresenter is assigned only in AssignCurrentView, so the getter reflects a new value only
            // after AssignCurrentView has run.
            set
            {
                // Assigning the presenter that is already active does nothing. Any other value is
                // passed to the window manager, which activates the window whose data is that
                // presenter.
                if (this.activePresenter != value)
                {
                    this.WindowManager.ActivateWindowForData(value);
                }
            }
        }

        /// <summary>
        /// The null check covers calls made while the base constructor is still running, before the
        /// derived constructor has assigned exceptionHandler. After that, every exception goes to
        /// the logging handler with ThrowIfUnhandled.
        /// </summary>
        protected override void HandleException(Exception e)
        {
            if (this.exceptionHandler != null)
            {
                this.exceptionHandler.HandleException(e, UnexpectedExceptionAction.ThrowIfUnhandled);
            }
            else
            {
                base.HandleException(e);
            }
        }

        /// <summary>
        /// Set from outside with the IDE's theme name. An equal value is ignored, and a change
        /// raises the theme event only while MatchVsTheme is on; otherwise the new name is just
        /// stored until the preference is turned on.
        /// </summary>
        internal string VsTheme
        {
            get
            {
                return this.vsTheme;
            }
            set
            {
                if (this.vsTheme != value)
                {
                    this.vsTheme = value;
                    if (Preferences.MatchVsTheme)
                    {
                        OnThemeChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Example: MatchVsTheme on with vsTheme "Dark" returns "Dark". MatchVsTheme on with
        /// vsTheme null or empty, or MatchVsTheme off, returns the base theme.
        /// </summary>
        public override string Theme
        {
            get
            {
                if (Preferences.MatchVsTheme && !string.IsNullOrEmpty(this.vsTheme))
                {
                    return this.vsTheme;
                }

                return base.Theme;
            }

        }

        /// <summary>
        /// This host has no primary view; sessions live only in the editor windows made by
        /// CreateSessionPresenterAsync and CreateView.
        /// </summary>
        public override IProfilerMainPresenter PrimaryView => null;

        /// <summary>
        /// This is async void, so the exception is caught here; letting it escape would send it to
        /// the synchronization context instead of to a caller. Fatal exceptions go to
        /// ExceptionManager.UnexpectedException first, and the rest are only logged.
        /// </summary>
        public async override void ShowSourceDocument(string documentName, int sourceLine)
        {
            try
            {
                await this.VsService.ShowSourceDocumentAsync(documentName, sourceLine);
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                }

                log.Error("Failed to show source", ex);
            }
        }

        public async override void ShowSource(string sourceCode, SyntaxLanguage language)
        {
            try
            {
                // The language goes to the IDE as its enum member name, for example the ToString
                // of the value passed in.
                await this.VsService.ShowSourceAsync(sourceCode, language.ToString());
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                }

                log.Error("Failed to show source", ex);
            }
        }

        public override IDecompilerService DecompilerService
        {
            get { return this.decompilerService; }
        }

        /// <summary>
        /// These three capabilities are fixed for this host and do not depend on the IDE's state.
        /// </summary>
        public override bool CanCreateView
        {
            get
            {
                return true;
            }
        }

        public override bool CanShowSource
        {
            get
            {
                return true;
            }
        }

        public override bool IsVisualStudio
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The first read asks the IDE for its version and caches it, so VsService must already be
        /// set. ToggleProfileTests uses the major number to reject older IDEs.
        /// </summary>
        public Version DevEnvVersion
        {
            get
            {
                if (this.devEnvVersion == null)
                {
                    this.devEnvVersion = VsService.GetDevEnvVersion();
                }
                return this.devEnvVersion;
            }
        }

        /// <summary>
        /// A presenter is reused only when it holds no session and its task scheduler has no task
        /// running; a busy or occupied window leads to a new one.
        /// </summary>
        protected override bool CanReuseActivePresenter(ProfilerMainPresenter sessionPresenter)
        {
            return sessionPresenter.Session == null && !sessionPresenter.TaskScheduler.HasActiveTask;
        }

        /// <summary>
        /// The cast holds because CreateViewModel returns a VsProfilerApplicationViewModel; any
        /// other view model type would throw InvalidCastException here.
        /// </summary>
        internal new VsProfilerApplicationViewModel ViewModel => (VsProfilerApplicationViewModel)base.ViewModel;

        /// <summary>
        /// VsService, WindowHostService and WindowManager are set only in StartOutOfProcService and
        /// read by most commands afterwards.
        /// </summary>
        internal IOutOfProcVsService VsService { get; private set; }

        internal IOutOfProcWindowHostService WindowHostService { get; private set; }

        internal OutOfProcWindowManager WindowManager { get; private set; }

        /// <summary>
        /// For IDE project or solution targets, the answer comes from running
        /// CanStartFromVisualStudio through the dispatcher's InvokeInBackgroundValue. Every other
        /// profiling type is decided by the base class.
        /// </summary>
        public override bool CanStartProfiling(IProfilerMainPresenter presenter, ProfilingType profilingType)
        {
            if (profilingType == ProfilingType.VisualStudioProject || profilingType == ProfilingType.VisualStudioSolution)
            {
                log.Info("Begin  CanStartProfiling");
                try
                {
                    bool? canStart = this.outOfProcDispatcher.InvokeInBackgroundValue<IOutOfProcVsService, bool>(this.VsService, VsOutOfProcProfilerApplication.CanStartFromVisualStudio);
                    // A null result from the dispatcher call counts as false.
                    return canStart.GetValueOrDefault();
                }
                finally
                {
                    log.Info("End CanStartProfiling");
                }
            }
            return base.CanStartProfiling(presenter, profilingType);
        }

        /// <summary>
        /// Static so that it depends only on the service passed through the dispatcher. It returns
        /// true only when no build is running and at least one startup project exists. Example:
        /// while the IDE is building, the result is false and the startup projects are never
        /// queried.
        /// </summary>
        private static bool CanStartFromVisualStudio(IOutOfProcVsService vsService)
        {
            log.Info("Begin reentrant CanStartProfiling");
            try
            {
                bool isBuilding = vsService.GetIsBuilding();
                log.Info(string.Format("IsBuilding;: {0}", isBuilding));
                if (!isBuilding)
                {
                    VsProject[] projects = vsService.GetStartupProjects();
                    log.Info(string.Format("Projects count: {0}", projects?.Length));
                    // A null project array and an empty one both refuse the start.
                    return projects != null && projects.Length != 0;
                }
                return false;
            }
            finally
            {
                log.Info("End reentrant CanStartProfiling");
            }
        }

        /// <summary>
        /// Returns null when neither test-case nor test-session sending is enabled, or when the
        /// temporary folder cannot be created. Otherwise a fresh folder with a random name under
        /// the temp path holds the requested files. A path that was not requested stays an empty
        /// string, and a new GUID string serves as the test session file event.
        /// </summary>
        private VsOutOfProcProfilerApplication.TestSessionFiles CreateTestSessionFiles(SessionSettings settings)
        {
            if (settings.SendSessionForTestCase != SendProfilerSession.Never || settings.SendSessionForTestSession != SendProfilerSession.Never)
            {
                string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {
                    // A failed folder creation is swallowed, and the null folder makes the method
                    // return null, so the session runs without session files instead of failing.
                    Directory.CreateDirectory(tempFolder);
                }
                catch
                {
                    tempFolder = null;
                }
                if (tempFolder != null)
                {
                    string testCaseFile = "";
                    string testSessionFile = "";
                    if (settings.SendSessionForTestCase != SendProfilerSession.Never)
                    {
                        // Example: with only test-case sending enabled, the result holds
                        // <temp>\<random>\TestCase.prfsession and an empty test session path.
                        testCaseFile = Path.Combine(tempFolder, "TestCase.prfsession");
                    }
                    if (settings.SendSessionForTestSession != SendProfilerSession.Never)
                    {
                        // The test session file name is built by SessionPathUtilities from a name
                        // template, inside the same temporary folder.
                        testSessionFile = SessionPathUtilities.CreateSessionPath("NmpDataCollector (%DATE% %TIME%)", null, tempFolder, null);
                    }
                    return new VsOutOfProcProfilerApplication.TestSessionFiles(tempFolder, testCaseFile, testSessionFile, Guid.NewGuid().ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a null environment so that the test runner stops using the profiler. A failure is
        /// only logged, which keeps the call usable from the session state handler.
        /// </summary>
        internal void ClearTestEnvironment()
        {
            try
            {
                this.VsService.UpdateTestRunnerEnvironment(null);
            }
            catch (Exception ex)
            {
                VsOutOfProcProfilerApplication.log.Error("ClearTestEnvironment failed.", ex);
            }
        }

        internal bool RunTestsUnderProfiler
        {
            get
            {
                return this.profileTests;
            }
        }

        /// <summary>
        /// Does nothing when the test runner client cannot be initialized. A session environment is
        /// published only when this call switches profiling from off to on; in every other case the
        /// runner environment is cleared. Any exception is logged and reported in an error message
        /// box instead of reaching the caller.
        /// </summary>
        internal async Task SetRunTestsUnderProfilerAsync(bool enable)
        {
            try
            {
                if (this.VsService.InitTestRunnerClient(true))
                {
                    ActiveSession activeSession = null;
                    // The flag changes before the session is created, so if InitTestSessionAsync
                    // throws, profiling stays marked as on and the catch below reports the
                    // failure.
                    if (this.profileTests != enable)
                    {
                        this.profileTests = enable;
                        if (this.profileTests)
                        {
                            await this.InitTestSessionAsync();
                            // testSession may still be null here if no session was started, in
                            // which case the environment is cleared below.
                            activeSession = this.testSession;
                        }
                    }
                    if (activeSession != null)
                    {
                        ActiveSession activeSessionInfo = activeSession;
                        OutOfProcSessionInformation environment = VsOutOfProcProfilerApplication.CreateSessionInformation(activeSessionInfo);
                        this.VsService.UpdateTestRunnerEnvironment(environment);
                    }
                    else
                    {
                        this.VsService.UpdateTestRunnerEnvironment(null);
                    }
                }
            }
            catch (Exception ex)
            {
                VsOutOfProcProfilerApplication.log.Error("Failed to initialize test runner.", ex);
                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Failed to initialize profiler test runner. If this problem persists, please contact Northwind Labs at support@northwind.example.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Builds what the test runner needs to attach to the session: session id, session file
        /// paths, file event, callback CLSID, connector pipe name and environment variables.
        /// </summary>
        private static OutOfProcSessionInformation CreateSessionInformation(ActiveSession session)
        {
            IDictionary<string, string> profilerEnvironment = session.GetProfilerEnvironment(session.StartInfo);
            string connectorPipeName = session.GetConnectorPipeName(session.StartInfo);
            Guid profilerCallbackClsId = ProfilerSettings.ProfilerCallbackClsId;
            // The environment is copied into a new dictionary and wrapped read-only. A null
            // environment gives an empty dictionary, and the keys come from a dictionary, so the
            // Add calls cannot meet a duplicate.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (profilerEnvironment != null)
            {
                foreach (string key in profilerEnvironment.Keys)
                {
                    dictionary.Add(key, profilerEnvironment[key]);
                }
            }
            return new OutOfProcSessionInformation
            {
                SessionId = session.Id.ToString(),
                TestSessionFilePath = session.Settings.TestSessionFilePath,
                TestSessionFileEvent = session.Settings.TestSessionFileEvent,
                TestCaseSessionFilePath = session.Settings.TestCaseSessionFilePath,
                EnvironmentVariables = new ReadOnlyDictionary<string, string>(dictionary),
                CallbackClsId = profilerCallbackClsId,
                ConnectorPipeName = connectorPipeName
            };
        }

        /// <summary>
        /// Returns the existing test session unless there is none or it has stopped; only then are
        /// a new window, temporary files and a local TestRunner session created. testSession is
        /// assigned only after StartAsync completes, so a failed start leaves it null.
        /// </summary>
        private async Task<ActiveSession> InitTestSessionAsync()
        {
            using (Logger.LogScope(VsOutOfProcProfilerApplication.log, "InitTestSession"))
            {
                ActiveSession activeSession = this.testSession;
                if (activeSession == null || activeSession.State == ActiveSessionState.Stopped)
                {
                    this.testSessionPresenter = (ProfilerMainPresenter)await this.CreateSessionPresenterAsync(CancellationToken.None);
                    ProfileProcessStartInfo processStartInfo = new ProfileProcessStartInfo(ProfilingType.TestRunner, null);
                    ActiveSession localSession = null;
                    // Old references are dropped before the new start so that a failure cannot
                    // leave a stale session or file set behind.
                    this.testSession = null;
                    this.testSessionFiles = null;

                    try
                    {
                        // The start runs inside a task on the new presenter's scheduler, which
                        // CanReuseActivePresenter checks through HasActiveTask.
                        using (this.testSessionPresenter.TaskScheduler.BeginTask())
                        {
                            ProfilerProject activeProject = this.ActiveProject;
                            // The settings come from the active project, or from the defaults when
                            // there is none, and are cloned before the test paths are written to
                            // them.
                            SessionSettings settings = (activeProject?.Settings ?? DefaultSettings).Clone();

                            this.testSessionFiles = this.CreateTestSessionFiles(settings);
                            // With no session files, all three test settings become null.
                            settings.TestCaseSessionFilePath = this.testSessionFiles?.TestCaseSessionFilePath;
                            settings.TestSessionFilePath = this.testSessionFiles?.TestSessionFilePath;
                            settings.TestSessionFileEvent = this.testSessionFiles?.TestSessionFileEvent;
                            localSession = this.CreateLocalSession(activeProject, processStartInfo, settings, null, null, this.testSessionPresenter.Comparison, true, null);
                            // Session callbacks come from the test presenter, and snapshots go to
                            // the shared callback like any other session here.
                            localSession.SessionCallbacks = this.testSessionPresenter.CreateSessionCallbacks();
                            localSession.SnapshotCallback = this.SnapshotCallback;
                            // This subscription drives the cleanup in OnTestSessionStateChanged
                            // once the session stops.
                            localSession.StateChanged += this.OnTestSessionStateChanged;
                            localSession.AutoStop = false;
                            OpInfo op2 = new OpInfo();
                            // TimeSpan.MaxValue is passed as the start timeout, with the token of
                            // a fresh OpInfo.
                            await localSession.StartAsync(TimeSpan.MaxValue, op2.Token);
                            this.testConnectorPipeName = localSession.GetConnectorPipeName(localSession.StartInfo);
                            this.testSession = localSession;
                        }
                    }
                    finally
                    {
                        localSession?.Release();
                    }
                }
            }
            return this.testSession;
        }

        /// <summary>
        /// When the test session ends, the runner environment is cleared, references are dropped,
        /// and temporary files are deleted. SetRunTestsUnderProfilerAsync(false) then runs fire-and-forget to switch test
        /// profiling off.
        /// </summary>
        private void OnTestSessionStateChanged(object sender, SessionStateEventArgs e)
        {
            if (e.State == ActiveSessionState.Stopped)
            {
                this.ClearTestEnvironment();
                this.testSessionPresenter = null;
                this.testSession = null;
                this.DeleteTestSessionFiles();
                SetRunTestsUnderProfilerAsync(false).Forget();
            }
        }

        /// <summary>
        /// Each delete has its own empty catch, so one failure does not stop the others. Empty
        /// paths are skipped, which covers the files that CreateTestSessionFiles did not request.
        /// Directory.Delete without the recursive flag fails on a folder that still holds files,
        /// and that failure is ignored too.
        /// </summary>
        private void DeleteTestSessionFiles()
        {
            if (this.testSessionFiles != null)
            {
                if (!string.IsNullOrEmpty(this.testSessionFiles.TestSessionFilePath) && File.Exists(this.testSessionFiles.TestSessionFilePath))
                {
                    try
                    {
                        File.Delete(this.testSessionFiles.TestSessionFilePath);
                    }
                    catch
                    {
                    }
                }
                if (!string.IsNullOrEmpty(this.testSessionFiles.TestCaseSessionFilePath) && File.Exists(this.testSessionFiles.TestCaseSessionFilePath))
                {
                    try
                    {
                        File.Delete(this.testSessionFiles.TestCaseSessionFilePath);
                    }
                    catch
                    {
                    }
                }
                if (!string.IsNullOrEmpty(this.testSessionFiles.DirectoryPath))
                {
                    try
                    {
                        Directory.Delete(this.testSessionFiles.DirectoryPath);
                    }
                    catch
                    {
                    }
                }
                // The field is cleared even when some deletions failed, so nothing is retried
                // later.
                this.testSessionFiles = null;
            }
        }

        /// <summary>
        /// Resolves the presenter through FindActivePresenter: the one passed in, then the active
        /// window, then the window owning the debugged process. It acts only when that presenter's
        /// primary session is a running ActiveSession whose comparison is not being modified;
        /// otherwise it returns without any message.
        /// </summary>
        public override async Task CollectSnapshotAsync(IProfilerMainPresenter presenter, string name, ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotCollection, bool isDebugSnapshot)
        {
            ProfilerMainPresenter vsSessionPresenter = this.FindActivePresenter(presenter);
            if (vsSessionPresenter != null && vsSessionPresenter.Comparison.PrimarySession is ActiveSession activeSession && activeSession.State == ActiveSessionState.Running && !activeSession.Comparison.IsModifying)
            {
                DebuggingState debuggingState = this.GetDebuggingState(activeSession);
                // While stopped at a breakpoint with native debugging, no snapshot is taken and a
                // warning is shown instead.
                if (debuggingState == DebuggingState.NativeBreak)
                {
                    MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "A snapshot cannot be collected when stopped at a breakpoint while native debugging is enabled.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                }
                else
                {
                    // Example: the debugger is running and the call asks for CollectAndFetch. It
                    // is reduced to Collect, so the snapshot is collected but not fetched.
                    if (debuggingState == DebuggingState.Running && snapshotCollection == SnapshotCollection.CollectAndFetch)
                    {
                        snapshotCollection = SnapshotCollection.Collect;
                    }
                    await base.CollectSnapshotAsync(vsSessionPresenter, name, snapshotProcesses, snapshotCollection, isDebugSnapshot).WithContext();
                    // A snapshot taken while the debugger runs is remembered so that
                    // GetDebugSnapshot can return it for the same process.
                    if (debuggingState == DebuggingState.Running)
                    {
                        this.debugSnapshot = vsSessionPresenter.Comparison.PrimarySnapshot;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same presenter lookup and session checks as CollectSnapshotAsync and also
        /// refuses native breakpoints. The collection mode is not adjusted and no debug snapshot is
        /// recorded.
        /// </summary>
        public override void CollectPeakSnapshot(IProfilerMainPresenter presenter)
        {
            ProfilerMainPresenter profilerMainPresenter = this.FindActivePresenter(presenter);
            if (profilerMainPresenter != null && profilerMainPresenter.Comparison.PrimarySession is ActiveSession activeSession && activeSession.State == ActiveSessionState.Running && !activeSession.Comparison.IsModifying)
            {
                DebuggingState debuggingState = this.GetDebuggingState(activeSession);
                if (debuggingState == DebuggingState.NativeBreak)
                {
                    MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "A peak snapshot cannot be collected when stopped at a breakpoint while native debugging is enabled.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                }
                else
                {
                    base.CollectPeakSnapshot(profilerMainPresenter);
                }
            }
        }

        /// <summary>
        /// The remembered snapshot is returned only when the session's file still contains it and
        /// the OS process id maps to the profiled process it came from. A missing process makes the
        /// comparison fail through the null-conditional operator, and any mismatch falls back to
        /// the base lookup.
        /// </summary>
        public override ProcessSnapshotHeader GetDebugSnapshot(ActiveSession session, int processId)
        {
            if (this.debugSnapshot != null && session.SessionFile.ContainsSnapshot(this.debugSnapshot.Snapshot) && session.GetProcessFromOsPid(processId)?.Header.ProcessId == this.debugSnapshot.ProcessId)
            {
                return this.debugSnapshot;
            }
            return base.GetDebugSnapshot(session, processId);
        }

        /// <summary>
        /// The base debug snapshots are invalidated first, then the one kept here is dropped.
        /// </summary>
        public override void InvalidateDebugSnapshots()
        {
            base.InvalidateDebugSnapshots();
            this.debugSnapshot = null;
        }

        protected override ISnapshotCallback SnapshotCallback
        {
            get
            {
                return this.snapshotCallback;
            }
        }

        /// <summary>
        /// Must run after StartOutOfProcService, since the factory is given the out-of-process
        /// host.
        /// </summary>
        protected override IProcessStarterFactory CreateProcessStarterFactory()
        {
            return new global::NetMemProfiler.VsIntegration.Dialogs.VsProfileProcessStarterFactory(this.outOfProcHost, this.outOfProcExceptionHandler);
        }

        protected override ProfilerApplicationViewModel CreateViewModel()
        {
            return VsProfilerApplicationViewModel.Create();
        }

        /// <summary>
        /// Creates a window in the window manager, asks the IDE to host it as a ProfilerSession
        /// editor, and initializes the presenter for it. Non-blocking dispatcher calls are held
        /// back for the whole sequence, and the finally releases them again on failure or
        /// cancellation.
        /// </summary>
        public override async Task<IProfilerMainPresenter> CreateSessionPresenterAsync(CancellationToken cancellationToken)
        {
            using (Logger.LogScope(VsOutOfProcProfilerApplication.log, "CreateSessionPresenterAsync"))
            {
                BeginBlockingOperation();
                try
                {
                    OutOfProcWindow windowData = this.WindowManager.CreateWindow();
                    await this.WindowHostService.CreateEditorWindowHostAsync(windowData.WindowId, "ProfilerSession", true).WithContext();
                    // Cancellation is checked once, after the host window has been created and
                    // before the presenter is initialized.
                    cancellationToken.ThrowIfCancellationRequested();
                    return (ProfilerMainPresenter)this.WindowManager.InitWindow(windowData, "ProfilerSession");
                }
                finally
                {
                    EndBlockingOperation();
                }
            }
        }

        /// <summary>
        /// The parameterless override always asks for an activated view.
        /// </summary>
        public override IProfilerMainPresenter CreateView()
        {
            return this.CreateView(true);
        }

        /// <summary>
        /// Scans every presenter whose session is a running ActiveSession and compares each
        /// profiled process's ProcessInfo.Id with the given id; the first match wins. Example: with
        /// two running sessions, the second profiling process 4711, the id 4711 returns the second
        /// presenter. Stopped sessions are never checked, and no match returns null.
        /// </summary>
        public ProfilerMainPresenter FindPresenterForProcess(int processId)
        {
            IProfilerMainPresenter[] presenters = this.GetAllPresenters();
            foreach (ProfilerMainPresenter presenter in presenters)
            {
                if (presenter.Session is ActiveSession activeSession && activeSession.State == ActiveSessionState.Running)
                {
                    foreach (ProfiledProcess process in activeSession.GetProfiledProcesses())
                    {
                        ProcessInfo processInfo = activeSession.GetProcessInfo(process.Id);
                        if (processInfo != null && processInfo.Id == processId)
                        {
                            return presenter;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A solution-type project goes through BeginProfileProjects with the IDE's current startup
        /// projects and a full solution build. The presenter argument is not passed on, so a new
        /// session window is created later. Symbols load at start unless the project loads them
        /// only when viewable. All other projects use the base launch.
        /// </summary>
        public override void LaunchFromProject(ProfilerProject project, IProfilerMainPresenter presenter)
        {
            if (project != null && project.StartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
            {
                this.BeginProfileProjects(VsService.GetStartupProjects(), true, null, new SessionStartSettings
                {
                    Project = project,
                    LoadSymbols = project.Settings.LoadSymbols != SymbolLoad.WhenViewable
                }, ProjectStartType.Normal).Forget(this.HandleException);
                return;
            }
            base.LaunchFromProject(project, presenter);
        }

        public override void ResetLayout()
        {
            base.ResetLayout();
        }

        /// <summary>
        /// Errors from the window host are handed to the logging handler without rethrowing.
        /// </summary>
        public override void ShowProjectsWindow()
        {
            try
            {
                WindowHostService.ShowToolWindow("ProjectsToolWindow");
            }
            catch (Exception ex)
            {
                this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.None);
            }
        }

        /// <summary>
        /// Once a Visual Studio project or solution entry has been seen, any further entry throws.
        /// A Visual Studio target goes through BeginProfileProject rather than the base start path.
        /// </summary>
        public override async Task StartProfilerAsync(IProfilerMainPresenter presenter, IEnumerable<ProfileProcessStartInfo> processStartInfos, RemoteAgentConnectionInfo agentConnectionInfo, RemoteProfilingCredentials credentials, SessionStartSettings startInfo)
        {
            // Holds the profiling type of the IDE project or solution entry once one has been
            // seen; any entry after it throws. Entries before it are not checked, so only an IDE
            // target in the last position passes the loop.
            ProfilingType? vsProfilingType = null;
            foreach (ProfileProcessStartInfo processStartInfo in processStartInfos)
            {
                if (vsProfilingType.HasValue)
                {
                    throw new InvalidOperationException("Can only specify a single process when profiling Visual Studio target.");
                }
                if (processStartInfo.ProfilingType == ProfilingType.VisualStudioProject || processStartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
                {
                    vsProfilingType = processStartInfo.ProfilingType;
                }
            }

            if (vsProfilingType.HasValue)
            {
                await this.BeginProfileProject(presenter, vsProfilingType.Value, startInfo, ProjectStartType.Normal);
            }
            else
            {
                await base.StartProfilerAsync(presenter, processStartInfos, agentConnectionInfo, credentials, startInfo);
            }
        }

        /// <summary>
        /// The exception is rethrown only when the logging handler reports it as not handled.
        /// </summary>
        public override void UpdateUI()
        {
            try
            {
                VsService.UpdateUI();
            }
            catch (Exception ex)
            {
                if (!this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.None))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// A presenter without a window here is always allowed. Otherwise the window's caption is
        /// set to the file name; when the window refuses the caption, a warning is shown and
        /// opening is denied.
        /// </summary>
        protected override async Task<bool> AllowOpenSessionAsync(ProfilerMainPresenter presenter, string fileName)
        {
            OutOfProcWindow windowData = this.WindowManager.GetWindowForData(presenter);
            if (windowData != null)
            {
                if (!await windowData.TrySetCaptionAsync(fileName, true))
                {
                    MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Cannot open session file. File may be open in another document window.", "Open session file", MessageButton.OK, MessageIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the license check once. A failed check resets both flags so that the next call
        /// tries again; a successful one initializes the test runner client without extra setup and
        /// reports the application as started. Later calls return the stored result. Example: the
        /// first call fails the license check and returns false, and the second call runs the whole
        /// check again.
        /// </summary>
        public override bool DoInitialize()
        {
            if (!this.initializeStarted)
            {
                this.initializeStarted = true;
                this.initialized = true;
                DependencyConfig df = new DependencyConfig(DialogServices);
                // The update check runs through OnUpdateCheckFinished, which is passed as the
                // callback of the license check.
                if (!df.EnsureLicenseValid(false, false, new UpdateCheckFinishedCallback(OnUpdateCheckFinished)))
                {
                    this.initialized = false;
                    this.initializeStarted = false;
                }
                if (this.initialized)
                {
                    VsService.InitTestRunnerClient(false);
                    base.ApplicationStarted(true);
                }
            }
            return this.initialized;
        }

        /// <summary>
        /// An explicit suggestion wins even when it is not a ProfilerMainPresenter, in which case
        /// the as cast gives null. Next comes the active window's presenter, and last the presenter
        /// profiling the process the debugger is attached to.
        /// </summary>
        protected override ProfilerMainPresenter FindActivePresenter(IProfilerMainPresenter suggestedPresenter)
        {
            if (suggestedPresenter != null)
            {
                return suggestedPresenter as ProfilerMainPresenter;
            }
            else if (this.activePresenter != null)
            {
                return this.activePresenter;
            }
            else
            {
                int currentDbgProcessId = VsService.GetCurrentDbgProcessId();
                // A process id of 0 means no debugged process, so there is nothing to look up.
                if (currentDbgProcessId != 0)
                {
                    return this.FindPresenterForProcess(currentDbgProcessId);
                }
                else
                {
                    return null;
                }

            }
        }

        protected override void Init()
        {
            base.Init();
            // Commands are wired only after the base initialization has finished.
            InitCommands();
        }

        /// <summary>
        /// The null check covers a shutdown before StartOutOfProcService has run. All four window
        /// handlers are detached before the window manager is disposed.
        /// </summary>
        protected override void Shutdown()
        {
            if (this.WindowManager != null)
            {
                WindowManager.WindowActivated -= OnWindowActivated;
                WindowManager.WindowDeactivated -= OnWindowDeactivated;
                WindowManager.WindowClosed -= OnWindowClosed;
                WindowManager.WindowPrepareClose -= OnWindowClosing;
                this.WindowManager.Dispose();
            }
            base.Shutdown();
        }

        protected override void StartOutOfProcService()
        {
            // Order matters here: the dispatcher must exist before OutOfProcServiceProvider.CreateInstance gets it, and OutOfProcServiceProvider.Instance
            // is read only after OutOfProcServiceProvider.CreateInstance has run. The window manager and services are taken from the
            // host before any handler is attached.
            this.outOfProcDispatcher = new DispatcherReentrantSyncContext(System.Windows.Threading.Dispatcher.CurrentDispatcher, this.outOfProcExceptionHandler);
            // The lambda lets the service host trigger this object's Shutdown.
            OutOfProcServiceProvider.CreateInstance(this, this.outOfProcDispatcher, this.outOfProcServiceName, 0, () => { Shutdown(); });
            this.outOfProcHost = OutOfProcServiceProvider.Instance;
            this.outOfProcHost.StartServices();
            WindowManager = this.outOfProcHost.WindowManager;
            VsService = this.outOfProcHost.OutOfProcVsService;
            WindowHostService = this.outOfProcHost.OutOfProcWindowHostService;
            WindowManager.WindowActivated += this.OnWindowActivated;
            WindowManager.WindowDeactivated += this.OnWindowDeactivated;
            WindowManager.WindowClosed += this.OnWindowClosed;
            WindowManager.WindowPrepareClose += this.OnWindowClosing;

            this.decompilerService = new global::MemProfiler.DecompilerService(this.outOfProcHost);
            GaltaVan.Services.DialogServices.InitDialogOwnerService(new DialogOwnerService(this.outOfProcHost, this.outOfProcDispatcher));
        }

        /// <summary>
        /// The null-conditional operator makes these calls no-ops before StartOutOfProcService has
        /// created the dispatcher.
        /// </summary>
        protected override void BeginBlockingOperation()
        {
            this.outOfProcDispatcher?.BlockNonBlockingCalls();
        }

        protected override void EndBlockingOperation()
        {
            this.outOfProcDispatcher?.UnblockNonBlockingCalls();
        }

        /// <summary>
        /// Before initialization starts the command stays enabled, and running it goes through
        /// DoInitialize and the Enterprise check in PS. After that, only the Enterprise edition
        /// enables it, and the check mark mirrors RunTestsUnderProfiler.
        /// </summary>
        private bool CanToggleProfileTests(CheckCommandData commandData)
        {
            if (!this.initializeStarted)
            {
                return true;
            }

            if (ProfilerSettings.Edition == ProfilerEdition.Enterprise)
            {
                commandData.IsChecked = this.RunTestsUnderProfiler;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The single-project overload refuses a null project after setting visibility, and
        /// otherwise checks a one-element array.
        /// </summary>
        private bool CanStartProjects(VsProject project, ProjectStartType mode, NewCommandData commandData)
        {
            if (commandData != null)
            {
                commandData.Visible = VsService.GetIsSolutionLoaded();
            }
            if (project == null)
            {
                return false;
            }
            return CanStartProjects(new VsProject[] { project }, mode, commandData);
        }

        /// <summary>
        /// Before initialization has started, the edition check is skipped and the command stays
        /// enabled. StartProjects runs DoInitialize and LS for ProjectStartType.Debug later. Visibility follows
        /// whether a solution is loaded, even when starting is refused.
        /// </summary>
        private bool CanStartProjects(VsProject[] projects, ProjectStartType mode, NewCommandData commandData)
        {
            if (commandData != null)
            {
                commandData.Visible = VsService.GetIsSolutionLoaded();
            }

            if (this.initializeStarted)
            {
                // Editions are compared by enum order, so Professional and every value after it
                // count. Example: once initialization has started, an Individual edition disables
                // Debug starts but still allows Normal ones.
                bool flag = ProfilerSettings.Edition >= ProfilerEdition.Professional;
                if (mode == ProjectStartType.Debug && !flag)
                {
                    return false;
                }
            }

            // A missing or empty project list, or a running build, disables the command whatever
            // the edition.
            if (projects == null || projects.Length == 0 || VsService.GetIsBuilding())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each NewCommandData receives the command data in both execute and can-execute, so the
        /// can-execute side can set Visible or IsChecked. The DelegateCommand entries take no
        /// arguments.
        /// </summary>
        private void InitCommands()
        {
            this.ViewModel.StartVsProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(StartStartupProjects), new Func<NewCommandData, bool>(CanStartStartupProjects));
            this.ViewModel.DebugVsProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(DebugStartupProjects), new Func<NewCommandData, bool>(CanDebugStartupProjects));
            this.ViewModel.StartSelectedVsProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(StartSelectedProject), new Func<NewCommandData, bool>(CanStartSelectedProject));
            this.ViewModel.DebugSelectedVsProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(DebugSelectedProject), new Func<NewCommandData, bool>(CanDebugSelectedProject));
            this.ViewModel.StartSelectedVsWebProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(StartSelectedWebProject), new Func<NewCommandData, bool>(CanStartSelectedWebProject));
            this.ViewModel.DebugSelectedVsWebProjectCommandData = new NewCommandData(new System.Action<NewCommandData>(DebugSelectedWebProject), new Func<NewCommandData, bool>(CanDebugSelectedWebProject));
            this.ViewModel.StartProjectActiveCommandData = new NewCommandData(new System.Action<NewCommandData>(StartActiveProject), new Func<NewCommandData, bool>(CanStartActiveProject));
            this.ViewModel.StartExeCommand = new DelegateCommand(new System.Action(this.StartExe), new Func<bool>(this.CanStartExe));
            this.ViewModel.StartAspNetCommand = new DelegateCommand(new System.Action(this.StartAspNet), new Func<bool>(this.CanStartAspNet));
            this.ViewModel.StartServiceCommand = new DelegateCommand(new System.Action(this.StartService), new Func<bool>(this.CanStartService));
            this.ViewModel.StartWpfAppCommand = new DelegateCommand(new System.Action(this.StartWpfApp), new Func<bool>(this.CanStartWpfApp));
            this.ViewModel.StartUnitTestCommand = new DelegateCommand(new System.Action(this.StartUnitTest), new Func<bool>(this.CanStartUnitTest));
            this.ViewModel.StartSilverlightCommand = new DelegateCommand(new System.Action(this.StartSilverlight), new Func<bool>(this.CanStartSilverlight));
            this.ViewModel.StartWinStoreCommand = new DelegateCommand(new System.Action(this.StartWinStore), new Func<bool>(this.CanStartWinStore));
            this.ViewModel.ImportDumpCommandData = new NewCommandData(new System.Action<NewCommandData>(this.ImportDump), new Func<NewCommandData, bool>(this.CanImportDump));
            this.ViewModel.AttachCommandData = new NewCommandData(new System.Action<NewCommandData>(this.Attach), new Func<NewCommandData, bool>(this.CanAttach));
            this.ViewModel.ProfileTestsCommandData = new CheckCommandData(ToggleProfileTests, CanToggleProfileTests);

        }

        private DebuggingState GetDebuggingState(ActiveSession session)
        {
            return this.VsService.GetDebuggingState();
        }

        /// <summary>
        /// Needs a successful DoInitialize and a non-Individual edition. Then it follows the active
        /// project's profiling type: None and single IDE project do nothing, solution builds and
        /// profiles the current startup projects, and every other type goes through
        /// LaunchFromProject. Without an active project nothing happens.
        /// </summary>
        private void LaunchActiveProject(VsProject[] projects, ProjectStartType mode)
        {
            if (DoInitialize())
            {
                if (!LS())
                {
                    return;
                }
                ProfilerProject activeProject = this.ActiveProject;
                if (activeProject != null)
                {
                    SymbolLoad loadSymbols = activeProject.Settings.LoadSymbols;
                    switch (activeProject.StartInfo.ProfilingType)
                    {
                        case ProfilingType.None:
                        case ProfilingType.VisualStudioProject:
                            break;
                        case ProfilingType.VisualStudioSolution:
                            {
                                Task task = BeginProfileProjects(VsService.GetStartupProjects(), true, null, new SessionStartSettings
                                {
                                    Project = activeProject,
                                    LoadSymbols = loadSymbols != SymbolLoad.WhenViewable
                                }, ProjectStartType.Normal);
                                // Failures of the fire-and-forget task go to the logging handler's
                                // unhandled-exception path.
                                task.Forget(this.exceptionHandler.UnhandledException);
                                break;
                            }
                        default:
                            this.LaunchFromProject(activeProject, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null project returns false without initializing anything.
        /// </summary>
        private bool StartProject(VsProject project, bool buildSolution, ProjectStartType mode)
        {
            return project != null && this.StartProjects(new VsProject[] { project }, buildSolution, mode);
        }

        /// <summary>
        /// Reads symbol loading from the active project when there is one, otherwise from the
        /// defaults, and loads symbols at start unless set to WhenViewable. The build and start
        /// continue in the background, with failures sent to the unhandled-exception handler.
        /// </summary>
        private bool StartProjects(VsProject[] projects, bool buildSolution, ProjectStartType mode)
        {
            if (DoInitialize())
            {
                // Only ProjectStartType.Debug mode requires an edition above Individual here.
                if (mode == ProjectStartType.Debug && !this.LS())
                {
                    return false;
                }
                SymbolLoad loadSymbols = this.DefaultSettings.LoadSymbols;
                ProfilerProject activeProject = this.ActiveProject;
                if (activeProject != null)
                {
                    loadSymbols = activeProject.Settings.LoadSymbols;
                }
                SessionStartSettings settings = new SessionStartSettings
                {
                    LoadSymbols = loadSymbols != SymbolLoad.WhenViewable,
                    Project = activeProject
                };
                this.BeginProfileProjects(projects, buildSolution, null, settings, mode).Forget(this.exceptionHandler.UnhandledException);
            }
            return true;
        }

        /// <summary>
        /// Requires Professional or above and an active project. IDE project and solution types
        /// also need at least one startup project, while every other project type is allowed as is.
        /// </summary>
        private bool CanLaunchActiveProject(VsProject[] projects, NewCommandData commandData)
        {
            bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
            if (!isProfessional)
            {
                return false;
            }
            bool canLaunch = false;
            ProfilerProject activeProject = this.ActiveProject;
            if (activeProject != null)
            {
                if (activeProject.StartInfo.ProfilingType == ProfilingType.VisualStudioProject || activeProject.StartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
                {
                    canLaunch = projects != null && projects.Length != 0;
                }
                else
                {
                    canLaunch = true;
                }
            }
            return canLaunch;
        }

        /// <summary>
        /// Asks the IDE for a start info per project and keeps those that are not None, dropping
        /// Azure emulator projects in Debug mode. It then builds either the solution or each
        /// project in turn and starts profiling if the build succeeded. Any exception outside the
        /// per-project fault catch ends the whole operation in the outer catch.
        /// </summary>
        internal async Task BeginProfileProjects(VsProject[] projects, bool buildSolution, IProfilerMainPresenter presenter, SessionStartSettings settings, ProjectStartType mode)
        {
            try
            {
                IOutOfProcVsService vsService = this.VsService;
                if (projects != null)
                {
                    List<Tuple<VsProject, ProfileProcessStartInfo>> startInfos = new List<Tuple<VsProject, ProfileProcessStartInfo>>();
                    foreach (VsProject project in projects)
                    {
                        ProfileProcessStartInfo startInfo = null;
                        try
                        {
                            // A WCF fault for one project shows its message and skips only that
                            // project; the loop continues with the others.
                            GaltaVan.Profiler.VsIntegration.Serialization.ProfileProcessStartInfo serializedStartInfo = await vsService.ExtractProcessStartInfoAsync(project).WithContext();
                            startInfo = ProfileProcessStartInfoSerializer.ToProfileProcessStartInfo(serializedStartInfo);
                        }
                        catch (FaultException<OutOfProcFault> ex)
                        {
                            MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Start profiling failed.\r\n" + ex.Message, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                        }

                        if (startInfo != null && startInfo.ProfilingType != ProfilingType.None)
                        {
                            // Azure compute emulator projects are rejected only in ProjectStartType.Debug mode; in
                            // ProjectStartType.Normal mode they are kept.
                            if (startInfo.ProfilingType == ProfilingType.AzureComputeEmulator && mode == ProjectStartType.Debug)
                            {
                                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Debug profiling is not supported for Azure compute emulator projects.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Error);
                            }
                            else
                            {
                                startInfos.Add(Tuple.Create(project, startInfo));
                            }
                        }
                    }

                    if (startInfos.Count > 0)
                    {
                        // Outside the Enterprise edition, more than one start info only produces a
                        // warning; the list passed on is not trimmed here.
                        if (ProfilerSettings.Edition != ProfilerEdition.Enterprise && startInfos.Count > 1)
                        {
                            MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "The solution contains more than one startup project. Only the first started process will be profiled. To profile multiple processes in the same session, you need to use the Enterprise edition of .NET Memory Profiler.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                        }

                        BuildProjectResult buildResult = BuildProjectResult.Success;
                        bool startProfiling = false;
                        // Deployment is requested for the build when any kept start info can
                        // deploy.
                        bool deploy = startInfos.Any(RequiresDeploy);
                        if (buildSolution)
                        {
                            buildResult = await vsService.BuildSolutionAsync(deploy);
                        }
                        else
                        {
                            // Projects are built one after another and the loop stops at the first
                            // result that is not Success. Example: with two projects, the first
                            // builds and the second fails, so the failure result reaches the
                            // switch and profiling does not start.
                            foreach (Tuple<VsProject, ProfileProcessStartInfo> item in startInfos)
                            {
                                buildResult = await vsService.BuildProjectAsync(item.Item1, deploy);
                                if (buildResult != BuildProjectResult.Success)
                                {
                                    break;
                                }
                            }
                        }

                        switch (buildResult)
                        {
                            case BuildProjectResult.Success:
                                startProfiling = true;
                                break;
                            case BuildProjectResult.InitializeFailed:
                                // When the build could not even be started, the user may choose to
                                // profile the existing output anyway.
                                MessageResult result = MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Failed to initiate project build, possibly due to a conflict with another Visual Studio package. Do you want to start profiling without building the project?", ".NET Memory Profiler", MessageButton.YesNo, MessageIcon.Warning);
                                startProfiling = result == MessageResult.Yes;
                                break;
                            default:
                                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Failed to build, cannot start profiling.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                                startProfiling = false;
                                break;
                        }

                        if (startProfiling)
                        {
                            // Only the start infos are passed on; the presenter may be null, in
                            // which case FinishProfileProjectAsync creates a window.
                            await this.FinishProfileProjectAsync(startInfos.Select(t => t.Item2).ToArray(), settings, presenter, mode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unhandled exceptions are escalated explicitly because this method is usually run
                // fire-and-forget and nobody awaits it.
                if (!this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.None))
                {
                    this.exceptionHandler.UnhandledException(ex);
                }
            }
        }

        /// <summary>
        /// Solution and single-project targets are treated alike: both use the IDE's startup
        /// projects with a full solution build. Any other profiling type throws
        /// InvalidOperationException.
        /// </summary>
        internal Task BeginProfileProject(IProfilerMainPresenter presenter, ProfilingType profilingType, SessionStartSettings settings, ProjectStartType mode)
        {
            if (profilingType == ProfilingType.VisualStudioSolution)
            {
                return BeginProfileProjects(VsService.GetStartupProjects(), true, presenter, settings, mode);
            }
            if (profilingType == ProfilingType.VisualStudioProject)
            {
                return BeginProfileProjects(VsService.GetStartupProjects(), true, presenter, settings, mode);
            }
            throw new InvalidOperationException("Cannot only use BeginProfileProject for solution targets");
        }

        /// <summary>
        /// Returns false without starting anything when no start info survives resolution, or when
        /// any Windows Store folder cannot be resolved. In that case a warning is shown and the
        /// remaining start infos are dropped too. A session window is created only once there is
        /// something to start.
        /// </summary>
        private async Task<bool> FinishProfileProjectAsync(ProfileProcessStartInfo[] startInfos, SessionStartSettings settings, IProfilerMainPresenter presenter, ProjectStartType mode)
        {
            using (Logger.LogScope(VsOutOfProcProfilerApplication.log, "FinishProfileProject"))
            {
                List<ProfileProcessStartInfo> list = new List<ProfileProcessStartInfo>();
                foreach (ProfileProcessStartInfo processStarterInfo in startInfos)
                {
                    try
                    {
                        ProfileProcessStartInfo profileProcessStartInfo = ResolveWinStoreStartInfo(processStarterInfo);
                        if (profileProcessStartInfo != null && profileProcessStartInfo.ProfilingType != ProfilingType.None)
                        {
                            list.Add(profileProcessStartInfo);
                        }
                    }
                    catch (ProfilerException ex)
                    {
                        MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, ex.Message, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                        return false;
                    }
                }
                // Start infos that resolve to null or None are skipped, and an empty result stops
                // here before any window exists.
                if (list.Count <= 0)
                {
                    return false;
                }

                if (presenter == null)
                {
                    presenter = await this.CreateSessionPresenterAsync(CancellationToken.None);
                }

                if (mode == ProjectStartType.Debug)
                {
                    // In ProjectStartType.Debug mode the settings object is created if missing, and the passed-in
                    // object gets its ProcessStarter replaced, so the caller's instance is
                    // changed.
                    if (settings == null)
                    {
                        settings = new SessionStartSettings
                        {
                            LoadSymbols = (DefaultSettings.LoadSymbols != SymbolLoad.WhenViewable)
                        };
                    }
                    // The debug process starter is bound to this presenter's comparison event
                    // invoker, so the presenter must be known before this point.
                    settings.ProcessStarter = new VsProcessStarter(this, this.outOfProcExceptionHandler, presenter.Comparison.EventInvoker);
                }

                await this.StartProfilerAsync(presenter, list, null, null, settings);
            }
            return true;
        }

        /// <summary>
        /// Only VsProjectProfileProcessStartInfo carries a deploy capability; every other start
        /// info type, and null, gives false.
        /// </summary>
        private bool CanDeploy(ProfileProcessStartInfo startInfo)
        {
            VsProjectProfileProcessStartInfo dC = startInfo as VsProjectProfileProcessStartInfo;
            return dC != null && dC.CanDeploy;
        }

        /// <summary>
        /// Async void command handler, so every exception ends in
        /// ExceptionManager.UnexpectedException here. It needs a successful DoInitialize and the
        /// Enterprise edition, then flips RunTestsUnderProfiler. Example: an IDE with major version
        /// 14 gets a warning, while version 15 or later toggles the setting.
        /// </summary>
        private async void ToggleProfileTests(CheckCommandData commandData)
        {
            try
            {
                if (this.DoInitialize() && this.PS())
                {
                    Version devEnvVersion = this.DevEnvVersion;
                    if (devEnvVersion.Major < 15)
                    {
                        MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Tests cannot be run under the profiler in Visual Studio 2015.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                    }
                    else
                    {
                        await this.SetRunTestsUnderProfilerAsync(!this.RunTestsUnderProfiler);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        /// <summary>
        /// Window data that is not a ProfilerMainPresenter becomes null, so activating such a
        /// window clears the current view.
        /// </summary>
        private void OnWindowActivated(object sender, OutOfProcWindowEventArgs e)
        {
            this.AssignCurrentView(e.Window.WindowData as ProfilerMainPresenter);
        }

        /// <summary>
        /// ViewClosed only clears the current view when the closed window's presenter was the
        /// active one.
        /// </summary>
        private void OnWindowClosed(object sender, OutOfProcWindowEventArgs e)
        {
            this.ViewClosed(e.Window.WindowData as ProfilerMainPresenter);
        }

        private void OnWindowDeactivated(object sender, OutOfProcWindowEventArgs e)
        {
            this.AssignCurrentView(null);
        }

        /// <summary>
        /// Event args without a window trigger the application-wide prompts: ending active
        /// sessions, then saving projects, and either refusal cancels the close. A session window
        /// may veto through PrepareClose; when it agrees and its content is an editor control, the
        /// layout is saved before it closes.
        /// </summary>
        private void OnWindowClosing(object sender, CancelOutOfProcWindowEventArgs e)
        {
            if (e.Window == null)
            {
                if (!PromptEndActiveSessions(false))
                {
                    e.Cancel = true;
                    return;
                }
                if (!PromptSaveProjects())
                {
                    e.Cancel = true;
                    return;
                }
            }
            else if (e.Window.WindowData is ProfilerMainPresenter presenter)
            {
                if (!presenter.PrepareClose(false))
                {
                    e.Cancel = true;
                    return;
                }

                if (e.Window.Content is EditorWpfControl editor)
                {
                    editor.SaveLayout_Click();
                }
            }

        }

        /// <summary>
        /// The old document is marked inactive before the new presenter is stored, so at most one
        /// document handled here is active at a time. The view model's ActiveDocument follows the
        /// new presenter, or null, and CurrentViewChanged is raised only when the presenter
        /// actually changed.
        /// </summary>
        internal void AssignCurrentView(ProfilerMainPresenter presenter)
        {
            if (presenter != this.activePresenter)
            {
                if (this.activePresenter != null && this.activePresenter.DocumentModel != null)
                {
                    this.activePresenter.DocumentModel.Active = false;
                }

                this.activePresenter = presenter;
                SessionDocumentViewModel documentModel = this.activePresenter?.DocumentModel;
                base.ViewModel.ActiveDocument = documentModel;
                if (documentModel != null)
                {
                    this.activePresenter.DocumentModel.Active = true;
                }
                currentViewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void ViewClosed(ProfilerMainPresenter presenter)
        {
            if (presenter == this.activePresenter)
            {
                AssignCurrentView(null);
            }
        }

        /// <summary>
        /// Synchronous counterpart of CreateSessionPresenterAsync that blocks on the host window
        /// creation with Wait; the activate argument does not change what it does.
        /// </summary>
        internal IProfilerMainPresenter CreateView(bool activate)
        {
            using (Logger.LogScope(VsOutOfProcProfilerApplication.log, "CreateView"))
            {
                OutOfProcWindow editorWindowData = this.WindowManager.CreateWindow();
                this.WindowHostService.CreateEditorWindowHostAsync(editorWindowData.WindowId, "ProfilerSession", true).Wait();

                return (ProfilerMainPresenter)this.WindowManager.InitWindow(editorWindowData, "ProfilerSession");
            }
        }

        /// <summary>
        /// Passes only for the Enterprise edition and shows a warning for every other edition.
        /// </summary>
        internal bool PS()
        {
            if (ProfilerSettings.Edition != ProfilerEdition.Enterprise)
            {
                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "This feature is only available in the Enterprise edition of .NET Memory Profiler.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects only the Individual edition; every other edition passes. EC below rejects by
        /// enum order instead.
        /// </summary>
        internal bool LS()
        {
            if (ProfilerSettings.Edition == ProfilerEdition.Individual)
            {
                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "This feature is only available in the Professional and Enterprise edition of .NET Memory Profiler.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false silently when initialization fails. After that, editions ordered below
        /// Professional get a warning and false.
        /// </summary>
        public bool EC()
        {
            if (DoInitialize())
            {
                if (ProfilerSettings.Edition < ProfilerEdition.Professional)
                {
                    MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "This operation is only supported in the Professional and Enterprise editions of .NET Memory Profiler.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passed to EnsureLicenseValid in DoInitialize, so the update check starts after the
        /// license check finishes.
        /// </summary>
        private void OnUpdateCheckFinished()
        {
            UpdateChecker.CheckForUpdates(DialogServices);
        }

        /// <summary>
        /// Startup projects are built with the whole solution; the selected-project commands below
        /// build only that project. The boolean results of these calls are ignored.
        /// </summary>
        private void StartStartupProjects(NewCommandData commandData)
        {
            StartProjects(VsService.GetStartupProjects(), true, ProjectStartType.Normal);
        }

        private bool CanStartStartupProjects(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetStartupProjects(), ProjectStartType.Normal, commandData);
        }

        private void DebugStartupProjects(NewCommandData commandData)
        {
            StartProjects(VsService.GetStartupProjects(), true, ProjectStartType.Debug);
        }

        private bool CanDebugStartupProjects(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetStartupProjects(), ProjectStartType.Debug, commandData);
        }

        /// <summary>
        /// GetSelectedProject(false) and the web variants' GetSelectedProject(true) may return
        /// null, which StartProject and CanStartProjects both treat as not startable.
        /// </summary>
        private void StartSelectedProject(NewCommandData commandData)
        {
            StartProject(VsService.GetSelectedProject(false), false, ProjectStartType.Normal);
        }

        private bool CanStartSelectedProject(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetSelectedProject(false), ProjectStartType.Normal, commandData);
        }

        private void DebugSelectedProject(NewCommandData commandData)
        {
            StartProject(VsService.GetSelectedProject(false), false, ProjectStartType.Debug);
        }

        private bool CanDebugSelectedProject(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetSelectedProject(false), ProjectStartType.Debug, commandData);
        }

        private void StartSelectedWebProject(NewCommandData commandData)
        {

            StartProject(VsService.GetSelectedProject(true), false, ProjectStartType.Normal);
        }

        private bool CanStartSelectedWebProject(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetSelectedProject(true), ProjectStartType.Normal, commandData);
        }

        private void DebugSelectedWebProject(NewCommandData commandData)
        {

            StartProject(VsService.GetSelectedProject(true), false, ProjectStartType.Debug);
        }

        private bool CanDebugSelectedWebProject(NewCommandData commandData)
        {
            return CanStartProjects(VsService.GetSelectedProject(true), ProjectStartType.Debug, commandData);
        }

        /// <summary>
        /// The Normal mode passed here does not restrict the start; edition limits come from LS
        /// inside LaunchActiveProject.
        /// </summary>
        private void StartActiveProject(NewCommandData commandData)
        {
            LaunchActiveProject(VsService.GetStartupProjects(), ProjectStartType.Normal);
        }

        private bool CanStartActiveProject(NewCommandData commandData)
        {
            return CanLaunchActiveProject(VsService.GetStartupProjects(), commandData);
        }

        /// <summary>
        /// Each wizard command passes its profiling type and dialog title to StartProfilingWizard,
        /// which checks initialization and availability again when the command runs.
        /// </summary>
        private void StartExe()
        {
            StartProfilingWizard(ProfilingType.Application, "Profile Application");
        }

        private bool CanStartExe()
        {
            return !VsService.GetIsBuilding();
        }

        private void StartAspNet()
        {
            StartProfilingWizard(ProfilingType.IIS, "Profile ASP.NET");
        }

        private bool CanStartAspNet()
        {
            return !VsService.GetIsBuilding();
        }

        private void StartService()
        {
            StartProfilingWizard(ProfilingType.Service, "Profile Windows Service");
        }

        private bool CanStartService()
        {
            return !VsService.GetIsBuilding();
        }

        private void StartWpfApp()
        {
            StartProfilingWizard(ProfilingType.WpfBrowserApplication, "Profile WPF Browser Application");
        }

        private bool CanStartWpfApp()
        {
            // The WPF browser command also needs the presentation host, found through a non-empty
            // path from WpfBrowserHelper.
            return !VsService.GetIsBuilding() && !string.IsNullOrEmpty(WpfBrowserHelper.RetrieveWpfPresentationHost());
        }

        private void StartUnitTest()
        {
            StartProfilingWizard(ProfilingType.UnitTest, "Profile Unit Tests");
        }

        private bool CanStartUnitTest()
        {
            return !VsService.GetIsBuilding();
        }

        private void StartSilverlight()
        {
            StartProfilingWizard(ProfilingType.Silverlight, "Profile Silverlight Application");
        }

        private bool CanStartSilverlight()
        {
            return !VsService.GetIsBuilding() && base.CanProfileSilverlight;
        }

        private void StartWinStore()
        {
            StartProfilingWizard(ProfilingType.WinStoreApp, "Profile Windows App");
        }

        private bool CanStartWinStore()
        {
            return !VsService.GetIsBuilding() && base.CanProfileWinStore;
        }

        private void ImportDump(NewCommandData commandData)
        {
            StartProfilingWizard(ProfilingType.MemoryDumpImport, null);
        }

        /// <summary>
        /// Visibility follows the edition, but the enabled state only depends on whether a build is
        /// running; a hidden command can still report itself enabled.
        /// </summary>
        private bool CanImportDump(NewCommandData commandData)
        {

            commandData.Visible = ProfilerSettings.Edition >= ProfilerEdition.Professional;
            return !VsService.GetIsBuilding();
        }

        private void Attach(NewCommandData commandData)
        {
            StartProfilingWizard(ProfilingType.Attach, null);
        }

        private bool CanAttach(NewCommandData commandData)
        {
            commandData.Visible = ProfilerSettings.Edition >= ProfilerEdition.Professional;
            return !VsService.GetIsBuilding();
        }

        /// <summary>
        /// Only a WinStoreApp start info without an app is changed: the app is looked up from the
        /// ProgramPath folder and a new start info is built from it alone. A folder without an app
        /// throws ProfilerException, which FinishProfileProjectAsync shows to the user. Null and
        /// every other start info are returned unchanged.
        /// </summary>
        private ProfileProcessStartInfo ResolveWinStoreStartInfo(ProfileProcessStartInfo startInfo)
        {
            if (startInfo != null)
            {
                if (startInfo.ProfilingType == ProfilingType.WinStoreApp && startInfo.WinStoreApp == null)
                {
                    WinStoreApp appFromFolder = WinStoreHelper.Default.GetAppFromFolder(startInfo.ProgramPath);
                    if (appFromFolder != null)
                    {
                        return new ProfileProcessStartInfo(appFromFolder);
                    }
                    throw new ProfilerException(string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "Failed to launch Windows Store application from folder '{0}'", new object[1]
                    {
                        startInfo.ProgramPath
                    }));
                }
                return startInfo;
            }
            return startInfo;
        }

        /// <summary>
        /// Async void command handler, so exceptions are caught here and passed to HandleException.
        /// Availability is checked again at run time because a can-execute result may be stale: WPF
        /// browser and Silverlight quietly do nothing when unavailable, Windows Store shows a
        /// message, and Attach and dump import need a non-Individual edition.
        /// </summary>
        private async void StartProfilingWizard(ProfilingType profilingType, string title)
        {
            if (DoInitialize())
            {
                try
                {
                    switch (profilingType)
                    {
                        case ProfilingType.WpfBrowserApplication:
                            if (string.IsNullOrEmpty(WpfBrowserHelper.RetrieveWpfPresentationHost()))
                            {
                                return;
                            }
                            break;
                        case ProfilingType.Silverlight:
                            if (!CanProfileSilverlight)
                            {
                                return;
                            }
                            break;
                        case ProfilingType.WinStoreApp:
                            if (!CanProfileWinStore)
                            {
                                MessageBoxServiceExtensions.ShowMessage(this.MessageBoxService, "Windows Store app profiling is not available.", ".NET Memory Profiler", MessageButton.OK, MessageIcon.Information);
                                return;
                            }
                            break;
                        case ProfilingType.Attach:
                        case ProfilingType.MemoryDumpImport:
                            if (!LS())
                            {
                                return;
                            }
                            break;
                    }
                    // A null presenter lets the wizard choose or create the session window.
                    await StartProfilingWizardAsync(null, profilingType, title);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Only start infos of type VsProjectProfileProcessStartInfo can require deployment.
        /// </summary>
        private bool RequiresDeploy(Tuple<VsProject, ProfileProcessStartInfo> item)
        {
            return CanDeploy(item.Item2);
        }

        /// <summary>
        /// Immutable set of paths for one test-runner session. Paths that were not requested hold
        /// empty strings, which DeleteTestSessionFiles skips.
        /// </summary>
        private class TestSessionFiles
        {
            internal readonly string DirectoryPath;

            internal readonly string TestCaseSessionFilePath;

            internal readonly string TestSessionFilePath;

            internal readonly string TestSessionFileEvent;

            public TestSessionFiles(string directoryPath, string testCaseSessionFilePath, string testSessionFilePath, string testSessionFileEvent)
            {
                this.DirectoryPath = directoryPath;
                this.TestCaseSessionFilePath = testCaseSessionFilePath;
                this.TestSessionFilePath = testSessionFilePath;
                this.TestSessionFileEvent = testSessionFileEvent;
            }
        }

        /// <summary>
        /// WCF faults are rethrown as ProfilerException instead of being handled, so callers see
        /// one exception type with a readable message. The typed
        /// FaultException&lt;OutOfProcFault&gt; derives from FaultException, so it has to be tested
        /// first to keep its detail message.
        /// </summary>
        private class OutOfProcExceptionHandler : LoggingExceptionHandler
        {
            internal OutOfProcExceptionHandler(ILogger logger)
                : base(logger)
            {
            }

            public override bool HandleException(Exception e, UnexpectedExceptionAction unexpectedExceptionAction)
            {
                if (e is FaultException<OutOfProcFault> ex)
                {
                    // The message comes from the fault detail rather than from the FaultException
                    // itself.
                    throw new ProfilerException(ex.Detail.Message);
                }
                if (e is FaultException ex2)
                {
                    throw new ProfilerException(ex2.Message);
                }
                // Exceptions that are not faults get the plain logging behaviour of the base
                // handler.
                return base.HandleException(e, unexpectedExceptionAction);
            }
        }

    }
}
