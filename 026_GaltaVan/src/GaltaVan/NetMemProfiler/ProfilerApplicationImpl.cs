using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.Mvvm;
using GaltaVan.Collections;
using NLog.Config;
using NLog.Targets;

using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Services;
using GaltaVan.Threading;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The application core shared by the standalone profiler and the Visual Studio package: its
    /// services, its session views and its start and end.
    /// </summary>
    public abstract class ProfilerApplicationImpl : ProfilerApplicationCore
    {
        private static readonly ILogger logger = LoggerManager.GetLogger(typeof(ProfilerApplicationImpl).FullName);

        private readonly List<ProfilerMainPresenter> presenters = new List<ProfilerMainPresenter>();
        private GaltaVan.Services.DialogServices dialogServices;
        private ProfilerApplicationViewModel viewModel;
        private SessionFileManager sessionFileManager;
        private TemporarySessionFilesManager temporarySessionFilesManager;
        private GaltaVan.Profiler.Remote.Client.RemoteProfilingManager remoteProfilingManager;
        private UserPreferences preferences;
        private ProjectsPresenter projectsPresenter;
        private GaltaVan.Profiler.Storage.StdRealTimeLayoutStorageProviderFactory layoutStorageProviderFactory;

        /// <summary>
        /// Made on first use: the dialog services keep the view locator of the moment they are made,
        /// and the start sets the program's locator (ViewLocator.Default, which also finds the views
        /// marked ViewFor) after Init.
        /// </summary>
        public override IDialogServices DialogServices => this.dialogServices ?? (this.dialogServices = new GaltaVan.Services.DialogServices());

        public override IMessageBoxService MessageBoxService => ((GaltaVan.Services.DialogServices)this.DialogServices).MessageBoxService;

        public override ProfilerApplicationViewModel ViewModel => this.viewModel;

        public override UserPreferences Preferences => this.preferences;

        public SessionFileManager SessionFileManager => this.sessionFileManager;

        public override GaltaVan.Profiler.Remote.Client.RemoteProfilingManager RemoteProfilingManager => this.remoteProfilingManager;

        /// <summary>
        /// The presenter of the loaded projects, shared by every window that shows them; made on
        /// first use.
        /// </summary>
        public ProjectsPresenter ProjectsPresenter
        {
            get
            {
                if (this.projectsPresenter == null)
                    this.projectsPresenter = new ProjectsPresenter(this, ProjectsViewModel.Create());
                return this.projectsPresenter;
            }
        }

        /// <summary>
        /// The real-time series kinds that the session views can show.
        /// </summary>
        public RealTimeSeriesFactoryManager RealTimeSeriesFactoryManager { get; } = new RealTimeSeriesFactoryManager();

        /// <summary>
        /// Makes the real-time layout providers of the settings editors.
        /// </summary>
        public GaltaVan.Profiler.Storage.StdRealTimeLayoutStorageProviderFactory LayoutStorageProviderFactory =>
            this.layoutStorageProviderFactory ?? (this.layoutStorageProviderFactory = new GaltaVan.Profiler.Storage.StdRealTimeLayoutStorageProviderFactory(this));

        /// <summary>
        /// The status messages of the running operations, shown in the status bar of the session
        /// views.
        /// </summary>
        public StatusMessageTracker StatusMessageTracker { get; } = new StatusMessageTracker();

        /// <summary>
        /// The session view of the active document, or null when the active document is no
        /// session.
        /// </summary>
        public override IProfilerMainPresenter CurrentView
        {
            get { return (this.viewModel?.ActiveDocument as SessionDocumentViewModel)?.SessionPresenter; }
            // Activates the presenter's document; a presenter of another application is ignored.
            set
            {
                var presenter = value as ProfilerMainPresenter;
                if (presenter != null && this.presenters.Contains(presenter))
                    this.viewModel.ActiveDocument = presenter.DocumentModel;
            }
        }

        /// <summary>
        /// The standalone profiler has no decompiler of its own; hosts that have one override this.
        /// </summary>
        public override IDecompilerService DecompilerService => null;

        /// <summary>
        /// Replaces the whole NLog configuration. Only loggers whose names start with "GaltaVan"
        /// reach the file; the console and performance targets are added only when requested.
        /// </summary>
        public static void InitLogging(bool logToConsole, bool logPerformance, string logFolder)
        {
            LoggerManager.Init();
            var config = new LoggingConfiguration();
            var fileTarget = new FileTarget();
            config.AddTarget("appDataFile", fileTarget);
            fileTarget.FileName = string.IsNullOrEmpty(logFolder)
                ? "${specialfolder:folder=LocalApplicationData}\\ExampleVendor\\MemProfiler4\\Logs\\ProfilerClientLog.txt"
                : Path.Combine(logFolder, "ProfilerClientLog.txt");
            // Each run keeps only its own log.
            fileTarget.DeleteOldFileOnStartup = true;
            fileTarget.Layout = "${longdate}|${threadid}|${level:uppercase=true}|${logger}|${message}${fullexception}";

            if (logToConsole)
            {
                var consoleTarget = new ColoredConsoleTarget { Layout = "${message}" };
                config.AddTarget("stdColoredConsole", consoleTarget);
                config.LoggingRules.Add(new LoggingRule("$Standard", NLog.LogLevel.Info, consoleTarget));
            }

            if (logPerformance)
            {
                var performanceTarget = new ConsoleTarget { Layout = "${logger}|${message}" };
                config.AddTarget("dbgStringTarget", performanceTarget);
                config.LoggingRules.Add(new LoggingRule("$Performance*", NLog.LogLevel.Info, performanceTarget));
            }

            config.LoggingRules.Add(new LoggingRule("GaltaVan*", NLog.LogLevel.Info, fileTarget));
            NLog.LogManager.Configuration = config;
        }

        /// <summary>
        /// Logs an exception that nothing else handled and, when asked, tells the user about it.
        /// Returns whether the application can go on; a fatal exception gives false.
        /// </summary>
        protected static bool HandleUnexpectedException(Exception exception, bool showMessage)
        {
            logger.Error("Unexpected exception", exception);
            if (ExceptionManager.IsFatalException(exception))
                return false;

            if (showMessage)
            {
                MessageBox.Show(
                    "An unexpected error has occurred:" + Environment.NewLine + exception.Message,
                    global::GaltaVan.NetMemProfiler.Application.DependencyConfig.MainWindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return true;
        }

        /// <summary>
        /// Builds the application's services and view model. Called once, before any view exists.
        /// </summary>
        protected virtual void Init()
        {
            // Sessions raise their events through the global invoker: on the host's UI thread, as the
            // older VS application set it up (the standalone start installs the dispatcher's context first).
            EventInvoker.Init(SynchronizationContext.Current);
            this.preferences = new UserPreferences();
            this.LoadUserPreferences(this.preferences);
            this.temporarySessionFilesManager = new TemporarySessionFilesManager();
            this.sessionFileManager = new SessionFileManager(this.temporarySessionFilesManager);
            // The connection kinds are the exported ones; the servers come from each connection's settings.
            this.remoteProfilingManager = new GaltaVan.Profiler.Remote.Client.RemoteProfilingManager(this.sessionFileManager,
                GaltaVan.ComponentModel.InstanceFactory.Current.GetList<GaltaVan.Profiler.Remote.Client.DirectRemoteProfilingConnectionType>());
            this.viewModel = this.CreateViewModel();
            this.InitCommands();
            var standardLayout = CreateStandardLayout(this.RealTimeSeriesFactoryManager.GetFactory(KnownRealTimeSeriesFactories.ManagedSeries));
            this.FactoryRealTimeLayouts.Collection.Add(standardLayout);
            this.FactoryRealTimeLayouts.SelectedLayout = standardLayout;
        }

        /// <summary>
        /// The application's commands that the host's menus are bound to.
        /// </summary>
        private void InitCommands()
        {
            this.viewModel.NewSessionCommand = new DelegateCommand(
                () => this.StartProfilingWizardAsync(null, ProfilingType.None).Forget(this.HandleException),
                () => this.CanCreateSession(null));
            this.viewModel.ClearSessionCommand = new DelegateCommand(
                () => this.FindActivePresenter(null).NewSession(),
                () => this.FindActivePresenter(null)?.Session != null);
            this.viewModel.ResetLayoutCommand = new DelegateCommand(this.ResetLayout);
            this.viewModel.ShowIgnoredIssuesCommand = new DelegateCommand(this.ShowIgnoredIssues);
            this.viewModel.OptionsCommand = new DelegateCommand(this.ShowOptions);
            this.viewModel.OpenProjectCommand = new DelegateCommand(this.BrowseAndOpenProject);
            this.viewModel.NewProjectCommand = new DelegateCommand(this.RunProjectWizard);
            this.viewModel.SaveProjectCommand = new DelegateCommand(
                () => this.ActiveProject.Save(this.ActiveProject.FilePath),
                () => this.ActiveProject != null);
            this.viewModel.SaveProjectAsCommand = new DelegateCommand(
                () => this.SaveProjectAs(this.ActiveProject),
                () => this.ActiveProject != null);
            this.viewModel.ShowProjectsExplorer = new DelegateCommand(this.ShowProjectsWindow);
            this.BindDirectCommands();
        }

        /// <summary>
        /// The application's direct commands (ProfilerCommands), run on what the application holds
        /// for their work. ShowManual stays unbound: the program holds no manual to open.
        /// </summary>
        private void BindDirectCommands()
        {
            DirectCommandBindingCollection bindings = DirectCommandManager.CommandBindings;
            bindings.Add(new DirectCommandBinding(ProfilerCommands.HelpContents,
                (sender, e) => this.HelpProvider.ShowHelpContents(),
                (sender, e) => e.CanExecute = this.HelpProvider != null));
            bindings.Add(new DirectCommandBinding(ProfilerCommands.About, (sender, e) =>
            {
                using (var about = new S.AboutForm())
                    about.ShowDialog();
            }));
            bindings.Add(new DirectCommandBinding(ProfilerCommands.LicenseInformation,
                (sender, e) => new global::GaltaVan.NetMemProfiler.Application.DependencyConfig(this.DialogServices).OpenRenewWindow(this.DialogServices)));
            // Closing the standalone profiler's main window ends it; a host's window is not the
            // profiler's to close.
            bindings.Add(new DirectCommandBinding(ProfilerCommands.Exit,
                (sender, e) => System.Windows.Application.Current.MainWindow.Close(),
                (sender, e) => e.CanExecute = !this.IsVisualStudio && System.Windows.Application.Current?.MainWindow != null));
            bindings.Add(new DirectCommandBinding(ProfilerCommands.ShowPropertiesWindow,
                (sender, e) => this.ShowPropertyPages(this.ActiveProject.Settings, this.ActiveProject.InstanceDataCollectionRules, this.ActiveProject.RealTimeLayouts),
                (sender, e) => e.CanExecute = this.ActiveProject != null));
            bindings.Add(new DirectCommandBinding(ProfilerCommands.StartProfiling,
                (sender, e) => this.viewModel.NewSessionCommand.Execute(null),
                (sender, e) => e.CanExecute = this.viewModel.NewSessionCommand.CanExecute(null)));
            bindings.Add(new DirectCommandBinding(ProfilerCommands.StartGuidedProfiling,
                (sender, e) => this.StartGuidedProfilingAsync(null, (GaltaVan.NetMemProfiler.Guides.IProfilerGuide)e.Parameter).Forget(this.HandleException),
                (sender, e) => e.CanExecute = e.Parameter is GaltaVan.NetMemProfiler.Guides.IProfilerGuide && this.CanCreateSession(null)));
        }

        private static FileDialogSettings ProjectFileDialogSettings => new FileDialogSettings
        {
            Filter = "Profiler project files (*.prfproj)|*.prfproj",
            DefaultExt = ".prfproj"
        };

        internal void BrowseAndOpenProject()
        {
            string fileName = this.DialogServices.ShowFileOpenDialog(ProjectFileDialogSettings);
            if (!string.IsNullOrEmpty(fileName))
                this.ActiveProject = this.LoadProject(fileName);
        }

        internal void SaveProjectAs(ProfilerProject project)
        {
            string fileName = this.DialogServices.ShowFileSaveDialog(project.FilePath, true, ProjectFileDialogSettings);
            if (!string.IsNullOrEmpty(fileName))
                project.Save(fileName);
        }

        /// <summary>
        /// The ignored issues of the defaults, the projects and the current view's session.
        /// </summary>
        private void ShowIgnoredIssues()
        {
            using (var presenter = new IgnoredIssuesPresenter(this.FindActivePresenter(null)?.Session))
            {
                this.DialogServices.ShowDialog("Ignored Issues", presenter.ViewModel);
            }
        }

        public override void RunProjectWizard()
        {
            ProfileProcessStartInfo startInfo;
            SessionSettings settings;
            DataCollectionRuleCollection dataCollectionRules;
            using (var wizard = new GaltaVan.NetMemProfiler.Wizards.Presenters.ProfilerWizardPresenter(this, ProfilingType.None))
            {
                wizard.Caption = "New Profiler Project";
                wizard.IsProject = true;
                wizard.Start();
                if (this.DialogServices.ShowDialog(wizard.ViewModel) != true)
                    return;

                startInfo = wizard.CreateStartInfo();
                settings = wizard.Settings;
                dataCollectionRules = wizard.DataCollectionRules;
            }

            string fileName = this.DialogServices.ShowFileSaveDialog("", true, ProjectFileDialogSettings);
            if (string.IsNullOrEmpty(fileName))
                return;

            new ProfilerProject(startInfo, settings, dataCollectionRules).Save(fileName);
            this.ActiveProject = this.LoadProject(fileName);
            this.ShowProjectsWindow();
        }

        protected virtual ProfilerApplicationViewModel CreateViewModel()
        {
            return ProfilerApplicationViewModel.Create();
        }

        protected virtual void HandleException(Exception e)
        {
            // Rethrown, with its own stack, when it is fatal or nothing handles it.
            if (ExceptionManager.UnexpectedException(e))
                ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>
        /// Called once the start checks have passed; uiStarted tells whether a view is shown.
        /// </summary>
        protected virtual void ApplicationStarted(bool uiStarted)
        {
            logger.Info(uiStarted ? "Application started" : "Application started without UI");

            // Session files left by a run that ended abnormally are offered to be saved or
            // deleted; the dialog rejects an empty list.
            string[] abandonedFiles = uiStarted ? this.temporarySessionFilesManager.GetAbandonedSessionFiles() : new string[0];
            if (abandonedFiles.Length > 0)
            {
                this.DialogServices.ShowDialog("Abandoned Session Files",
                    AbandonedSessionFilesViewModel.Create(this, abandonedFiles, this.temporarySessionFilesManager));
            }
        }

        /// <summary>
        /// Called when the application ends: closes the session views that are left.
        /// </summary>
        protected virtual void ApplicationEnded()
        {
            foreach (var presenter in this.presenters.ToArray())
                presenter.Dispose();

            logger.Info("Application ended");
        }

        /// <summary>
        /// Keeps the user's defaults that outlive the run.
        /// </summary>
        protected internal void SaveUserState()
        {
            this.SaveDefaultFilters();
            this.SaveDefaultIgnoredIssues();
            this.SaveDefaultCollectionRules();
            this.SaveDefaultRealTimeLayouts();
            this.SaveDefaultSettings();
            this.SaveUserPreferences();
        }

        /// <summary>
        /// Reads the user's defaults, so the first view finds them loaded.
        /// </summary>
        protected void RestoreUserState()
        {
            _ = this.DefaultFilters;
            _ = this.DefaultIgnoredIssues;
            _ = this.DefaultRealTimeLayouts;
            _ = this.DefaultSettings;
        }

        /// <summary>
        /// Registers a new session view and makes its document the active one.
        /// </summary>
        internal void AddPresenter(ProfilerMainPresenter presenter)
        {
            this.presenters.Add(presenter);
            this.viewModel.Documents.Add(presenter.DocumentModel);
            this.viewModel.ActiveDocument = presenter.DocumentModel;
        }

        internal void RemoveView(ProfilerMainPresenter presenter)
        {
            if (!this.presenters.Remove(presenter))
                return;

            this.viewModel.Documents.Remove(presenter.DocumentModel);
            if (this.viewModel.ActiveDocument == presenter.DocumentModel)
                this.viewModel.ActiveDocument = this.viewModel.Documents.LastOrDefault();
        }

        /// <summary>
        /// Called before the first use of the profiler; the standalone profiler is ready from its
        /// start, hosts that start it later override this.
        /// </summary>
        public virtual bool DoInitialize()
        {
            return true;
        }

        /// <summary>
        /// Only a development environment can start its projects and solutions.
        /// </summary>
        public override bool CanStartProfiling(IProfilerMainPresenter presenter, ProfilingType profilingType)
        {
            return profilingType != ProfilingType.VisualStudioProject && profilingType != ProfilingType.VisualStudioSolution;
        }

        /// <summary>
        /// Collects the pending peak snapshot of the presenter's running session, if there is one.
        /// </summary>
        public override void CollectPeakSnapshot(IProfilerMainPresenter presenter)
        {
            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(presenter);
            if (sessionPresenter?.Comparison.PrimarySession is ActiveSession session && session.HasPendingPeakSnapshot)
            {
                using (ProfilerAsyncTask task = sessionPresenter.TaskScheduler.BeginTask())
                    task.WaitForFinished(session.CollectPendingPeakSnapshotAsync(), ErrorAction.Report);
            }
        }

        /// <summary>
        /// Before the host closes: each view whose session has not stopped stops it, and with
        /// checkModified offers to save it; false when a view refuses.
        /// </summary>
        public bool PromptEndActiveSessions(bool checkModified = true)
        {
            foreach (ProfilerMainPresenter presenter in this.presenters.ToArray())
            {
                if (presenter.Session is ActiveSession session
                    && session.State != ActiveSessionState.Stopped && session.State != ActiveSessionState.Idle
                    && !presenter.PrepareClose(checkModified))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the filters dialog for the session's filter storages; its Apply stores the edits.
        /// </summary>
        public override void ManageFilters(ProfilerSession session)
        {
            using (var presenter = new ManageFiltersPresenter(session))
            {
                this.DialogServices.ShowDialog("Manage Filters", presenter.ViewModel);
            }
        }

        /// <summary>
        /// Forgets the snapshots collected while a debugger stopped the process; only hosts with a
        /// debugger keep any.
        /// </summary>
        public override void InvalidateDebugSnapshots()
        {
        }

        /// <summary>
        /// The starters of the processes that a session profiles.
        /// </summary>
        protected virtual IProcessStarterFactory CreateProcessStarterFactory()
        {
            return new StandardProcessStarterFactory();
        }

        /// <summary>
        /// Told about each snapshot collected; null when the host needs no notice.
        /// </summary>
        protected virtual ISnapshotCallback SnapshotCallback => null;

        /// <summary>
        /// The presenter that a command for suggestedPresenter acts on: the suggested one, else the
        /// current view.
        /// </summary>
        protected virtual ProfilerMainPresenter FindActivePresenter(IProfilerMainPresenter suggestedPresenter)
        {
            return (suggestedPresenter ?? this.CurrentView) as ProfilerMainPresenter;
        }

        /// <summary>
        /// Whether fileName may be opened in presenter; the standalone profiler asks nobody.
        /// </summary>
        protected virtual Task<bool> AllowOpenSessionAsync(ProfilerMainPresenter presenter, string fileName)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Bracket an operation that waits on the UI thread; a host whose calls come in on that
        /// thread holds them meanwhile.
        /// </summary>
        protected virtual void BeginBlockingOperation()
        {
        }

        protected virtual void EndBlockingOperation()
        {
        }

        /// <summary>
        /// Deletes the saved layout files; one file that cannot be deleted does not stop the
        /// others, and a missing layout folder means there is nothing to reset.
        /// </summary>
        public override void ResetLayout()
        {
            string layoutFolder = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout");
            if (!Directory.Exists(layoutFolder))
                return;

            foreach (string layoutFile in Directory.GetFiles(layoutFolder, "*.xml").Concat(Directory.GetFiles(layoutFolder, "*.docklayout")))
            {
                try
                {
                    File.Delete(layoutFile);
                }
                catch (Exception e) when (!ExceptionManager.IsFatalException(e))
                {
                    logger.Warn(string.Format("Failed to delete layout file '{0}'", layoutFile), e);
                }
            }
        }

        /// <summary>
        /// Whether any session view is profiling a running session.
        /// </summary>
        public bool IsProfiling()
        {
            return this.presenters.Any(presenter => presenter.IsProfiling);
        }

        public virtual bool CanProfileSilverlight => false;

        public virtual bool CanProfileWinStore => false;

        /// <summary>
        /// The standalone profiler shows its projects in the start page; hosts with a projects
        /// window override this.
        /// </summary>
        public virtual void ShowProjectsWindow()
        {
        }

        /// <summary>
        /// A local session (ManagedProfilingSession) starts the processes through the starters of
        /// this application's starter factory, and the agents loaded into them connect to it; without
        /// settings it takes the defaults. It is returned with a reference for the caller and one for
        /// the comparison that shows it.
        /// </summary>
        public override ActiveSession CreateLocalSession(ProfilerProject project, IList<ProfileProcessStartInfo> startInfos,
            SessionSettings settings, RealTimeLayoutsStorage realTimeLayouts, DataCollectionRuleCollection dataCollectionRules,
            ProfilerComparison comparison, bool loadSymbols, IPropertiesProvider configProperties = null)
        {
            if (startInfos == null || startInfos.Count == 0)
                throw new ArgumentException("No process to profile.", nameof(startInfos));

            var session = new ProfilerSessions.ManagedProfilingSession(comparison, project, startInfos, settings ?? this.DefaultSettings,
                dataCollectionRules, loadSymbols, this.sessionFileManager, configProperties, this.CreateProcessStarterFactory());
            session.RealTimeLayouts = realTimeLayouts;
            session.SnapshotCallback = this.SnapshotCallback;
            session.StatusTracker = this.StatusMessageTracker;
            session.AddRef();
            session.AddRef();
            comparison.PrimarySession = session;
            return session;
        }

        /// <summary>
        /// A remote session is run by the profiling agent on the other machine: the agent creates
        /// it from the settings and start infos, and the session that follows it here (NNS) is
        /// shown in comparison. It is returned with a reference for the caller and one for the
        /// comparison that shows it.
        /// </summary>
        public override async Task<ActiveSession> CreateRemoteSessionAsync(RemoteAgentConnectionInfo connectionInfo,
            IRemoteProfilingCredentialsProvider credentialsProvider, ProfilerProject project, IList<ProfileProcessStartInfo> startInfos,
            SessionSettings settings, RealTimeLayoutsStorage realTimeLayouts, DataCollectionRuleCollection dataCollectionRules,
            ProfilerComparison comparison, IPropertiesProvider configProperties, OpInfoToken opInfo)
        {
            GaltaVan.Profiler.Remote.Client.RemoteAgentConnector connector = this.GetRemoteAgentConnector(connectionInfo, credentialsProvider);
            // The connection is held while the session is created; the session holds its own.
            connector.Connect();
            try
            {
                GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient service = await connector.GetSessionServiceAsync(opInfo.CancellationToken);
                if (service == null)
                    throw new ProfilerException("Remote agent is not available.");

                var createParams = new RemoteSessionCreateParams
                {
                    Settings = settings.ToSerialized(new GaltaVan.NetMemProfiler.Core.Serialization.SessionSettings()),
                    StartInfos = startInfos.Select(ProfilerProject.ToData).ToArray()
                };
                SessionSyncData created;
                try
                {
                    created = await Task.Factory.FromAsync(service.BeginCreateSession(createParams, null, null), service.EndCreateSession);
                }
                catch (Exception ex)
                {
                    // Remote faults and communication errors come out as a ProfilerException.
                    A.NNS.HandleRemoteException(ex);
                    throw;
                }

                var session = new A.NNS(created.SessionId, connector, comparison, false, this.sessionFileManager, configProperties);
                session.Project = project;
                session.RealTimeLayouts = realTimeLayouts;
                session.InstanceDataCollectionRules = dataCollectionRules;
                session.ApplySyncData(created);
                session.AddRef();
                session.AddRef();
                comparison.PrimarySession = session;
                return session;
            }
            finally
            {
                connector.Disconnect();
            }
        }

        /// <summary>
        /// The connector of the agent that connectionInfo names, over a direct connection to its server.
        /// </summary>
        private GaltaVan.Profiler.Remote.Client.RemoteAgentConnector GetRemoteAgentConnector(RemoteAgentConnectionInfo connectionInfo,
            IRemoteProfilingCredentialsProvider credentialsProvider)
        {
            var connectionType = this.remoteProfilingManager.ConnectionTypes.FirstOrDefault(t => t.Name == connectionInfo.ConnectionType);
            var serverSettings = connectionInfo.Settings as GaltaVan.NetMemProfiler.Core.Serialization.DirectRemoteProfilingConnectionSettings;
            Guid agentId;
            if (connectionType == null || serverSettings == null || !Guid.TryParse(connectionInfo.AgentId, out agentId))
                throw new ProfilerException("The remote agent '" + connectionInfo.AgentName + "' cannot be reached.");

            var clientSettings = new GaltaVan.Profiler.Remote.Client.DirectRemoteProfilingConnectionSettings(serverSettings.ServerName, serverSettings.ServerPort);
            return this.remoteProfilingManager.CreateConnection(connectionType, clientSettings, credentialsProvider).GetRemoteAgentConnector(agentId);
        }

        public override Task OpenSessionAsync(IProfilerMainPresenter presenter, string fileName)
        {
            return this.OpenSessionAsync(presenter, this.SessionFileManager.LookupSessionFile(Path.GetFullPath(fileName)));
        }

        /// <summary>
        /// Opens the session file in presenter, or in a new view when presenter is null or busy
        /// with another session.
        /// </summary>
        public override async Task OpenSessionAsync(IProfilerMainPresenter presenter, SessionFileHeader sessionFile)
        {
            ProfilerMainPresenter sessionPresenter = await this.GetSessionPresenterAsync(presenter);
            if (sessionPresenter == null || !await this.AllowOpenSessionAsync(sessionPresenter, sessionFile.FilePath))
                return;

            var opInfo = new OpInfo();
            Task<ProfilerSession> loadTask = this.SessionFileManager.LoadSessionAsync(sessionFile, opInfo.Token);
            using (ProfilerAsyncTask task = sessionPresenter.TaskScheduler.BeginTask())
            {
                await task.WaitForFinishedAsync(new AsyncOp(loadTask, opInfo), WaitBehavior.AlwaysEnableCancel, ErrorAction.ShowMessage);
                if (task.Error == null && loadTask.Status == TaskStatus.RanToCompletion)
                {
                    sessionPresenter.Comparison.PrimarySession = loadTask.Result;
                    // An opened file joins the recent sessions that the start page lists.
                    ProfilerHistories.SessionsHistory.AddString(sessionFile.FilePath);
                }
            }
        }

        public override async Task BrowseAndOpenSessionAsync(IProfilerMainPresenter presenter)
        {
            var settings = new FileDialogSettings
            {
                Filter = "Profiler session files (*.prfsession)|*.prfsession",
                DefaultExt = ".prfsession"
            };
            string fileName = this.DialogServices.ShowFileOpenDialog(settings);
            if (!string.IsNullOrEmpty(fileName))
                await this.OpenSessionAsync(presenter, fileName);
        }

        /// <summary>
        /// A session needs a view: the active one when it can be reused, else a new one.
        /// </summary>
        public override bool CanCreateSession(IProfilerMainPresenter presenter)
        {
            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(presenter);
            return (sessionPresenter != null && this.CanReuseActivePresenter(sessionPresenter)) || this.CanCreateView;
        }

        public override void LaunchFromProject(ProfilerProject project, IProfilerMainPresenter presenter)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var startSettings = new SessionStartSettings
            {
                Project = project,
                LoadSymbols = project.Settings.LoadSymbols == SymbolLoad.Always
            };
            this.StartProfilerAsync(presenter, new[] { project.StartInfo }, project.ConnectionInfo, null, startSettings).Forget(this.HandleException);
        }

        /// <summary>
        /// Creates a session for processStartInfos in a view that can take it, and starts it. The
        /// settings and collection rules come from the project, else from the defaults.
        /// </summary>
        public virtual async Task StartProfilerAsync(IProfilerMainPresenter presenter, IEnumerable<ProfileProcessStartInfo> processStartInfos,
            RemoteAgentConnectionInfo agentConnectionInfo, RemoteProfilingCredentials credentials, SessionStartSettings startInfo)
        {
            ProfilerMainPresenter sessionPresenter = await this.GetSessionPresenterAsync(presenter);
            if (sessionPresenter == null)
                return;

            ProfilerProject project = startInfo?.Project;
            SessionSettings settings = startInfo?.Settings ?? (project != null ? project.Settings.Clone() : this.DefaultSettings.Clone());
            DataCollectionRuleCollection rules = startInfo?.DataCollectionRules ?? this.DefaultInstanceDataCollectionRules;
            RealTimeLayoutsStorage realTimeLayouts = startInfo?.RealTimeLayouts
                ?? (project != null ? project.RealTimeLayouts.Clone() : this.DefaultRealTimeLayouts.Clone());
            ProfileProcessStartInfo[] startInfos = processStartInfos.ToArray();
            foreach (ProfileProcessStartInfo processStartInfo in startInfos)
            {
                if (!this.CheckCanProfileProcess(processStartInfo))
                    return;
            }

            ActiveSession session;
            using (ProfilerAsyncTask task = sessionPresenter.TaskScheduler.BeginTask())
            {
                if (agentConnectionInfo != null)
                {
                    var opInfo = new OpInfo();
                    Task<ActiveSession> remoteSessionTask = this.CreateRemoteSessionAsync(agentConnectionInfo,
                        new CredentialsProviderWithPrompt(credentials, this.DialogServices), project, startInfos, settings, realTimeLayouts, rules, sessionPresenter.Comparison, null, opInfo.Token);
                    task.WaitForFinished(new AsyncOp(remoteSessionTask, opInfo), ErrorAction.ShowMessage);
                    if (task.Error != null)
                        return;

                    session = remoteSessionTask.Result;
                }
                else
                {
                    session = this.CreateLocalSession(project, startInfos, settings, realTimeLayouts, rules, sessionPresenter.Comparison,
                        startInfo != null && startInfo.LoadSymbols, null);
                    session.CustomProcessStarter = startInfo?.ProcessStarter ?? session.CustomProcessStarter;
                }
            }

            try
            {
                await sessionPresenter.StartProfilerAsync();
            }
            finally
            {
                session.Release();
            }
        }

        /// <summary>
        /// Shows the profiling wizard; when it is finished, profiles the process it defines with
        /// the settings, collection rules and real-time layouts chosen in it.
        /// </summary>
        public override async Task StartProfilingWizardAsync(IProfilerMainPresenter presenter, ProfilingType profilingType, string title = null)
        {
            ProfileProcessStartInfo processStartInfo;
            RemoteAgentConnectionInfo connectionInfo;
            RemoteProfilingCredentials credentials;
            SessionStartSettings startSettings;
            using (var wizard = new GaltaVan.NetMemProfiler.Wizards.Presenters.ProfilerWizardPresenter(this, profilingType))
            {
                if (title != null)
                    wizard.Caption = title;
                wizard.Start();
                if (this.DialogServices.ShowDialog(wizard.ViewModel) != true)
                    return;

                processStartInfo = wizard.CreateStartInfo();
                connectionInfo = wizard.ConnectionInfo;
                credentials = wizard.Credentials;
                SessionSettings settings = wizard.Settings;
                startSettings = new SessionStartSettings
                {
                    Project = wizard.IsProject ? wizard.AssociatedProject : null,
                    LoadSymbols = settings.LoadSymbols == SymbolLoad.Always,
                    Settings = settings,
                    DataCollectionRules = wizard.DataCollectionRules,
                    RealTimeLayouts = wizard.RealTimeLayouts
                };
            }

            if (processStartInfo != null)
                await this.StartProfilerAsync(presenter, new[] { processStartInfo }, connectionInfo, credentials, startSettings);
        }

        /// <summary>
        /// Guided start: the wizard only asks for the process (attach only when the guide allows
        /// it); the session gets a copy of the defaults adjusted by the guide, so the defaults
        /// themselves are not modified, and the guide then runs in the session's view.
        /// </summary>
        public override async Task StartGuidedProfilingAsync(IProfilerMainPresenter presenter, GaltaVan.NetMemProfiler.Guides.IProfilerGuide guide)
        {
            SessionSettings settings = this.DefaultSettings.Clone();
            guide.InitSettings(settings);

            ProfileProcessStartInfo processStartInfo;
            RemoteAgentConnectionInfo connectionInfo;
            RemoteProfilingCredentials credentials;
            using (var wizard = new GaltaVan.NetMemProfiler.Wizards.Presenters.ProfilerWizardPresenter(this, ProfilingType.None))
            {
                wizard.Caption = "Start Profiling";
                wizard.OnlyStartInfo = true;
                if (!guide.AllowAttach)
                    wizard.AllowedProfilingTypes &= ~(AllowedProfilingType.ApiAttach | AllowedProfilingType.DbgAttach);
                wizard.Start();
                if (this.DialogServices.ShowDialog(wizard.ViewModel) != true)
                    return;

                processStartInfo = wizard.CreateStartInfo();
                connectionInfo = wizard.ConnectionInfo;
                credentials = wizard.Credentials;
            }

            if (processStartInfo == null)
                return;

            var startSettings = new SessionStartSettings
            {
                LoadSymbols = settings.LoadSymbols == SymbolLoad.Always,
                Settings = settings,
                DataCollectionRules = this.DefaultInstanceDataCollectionRules
            };
            await this.StartProfilerAsync(presenter, new[] { processStartInfo }, connectionInfo, credentials, startSettings);

            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(presenter);
            if (sessionPresenter != null)
                sessionPresenter.TasksPresenter.ActiveGuide = guide;
        }

        /// <summary>
        /// Collects a snapshot in the presenter's running session; nothing happens while the
        /// session is not running or its comparison is being modified.
        /// </summary>
        public override async Task CollectSnapshotAsync(IProfilerMainPresenter presenter, string name,
            ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotCollection, bool isDebugSnapshot)
        {
            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(presenter);
            if (sessionPresenter?.Comparison.PrimarySession is ActiveSession session && session.State == ActiveSessionState.Running)
            {
                var opInfo = new OpInfo();
                Task<int> collectTask = session.CollectSnapshotAsync(name, snapshotProcesses, snapshotCollection, opInfo.Token);
                using (ProfilerAsyncTask task = sessionPresenter.TaskScheduler.BeginTask())
                    await task.WaitForFinishedAsync(new AsyncOp(collectTask, opInfo), ErrorAction.ShowMessage);
            }
        }

        public override IProfilerMainPresenter[] FindPresentersForProcess(int processId)
        {
            return this.presenters
                .Where(presenter => presenter.Comparison.PrimarySession is ActiveSession session && session.GetProcessFromOsPid(processId) != null)
                .Cast<IProfilerMainPresenter>()
                .ToArray();
        }

        /// <summary>
        /// Only a host with a debugger keeps debug snapshots; here there are none.
        /// </summary>
        public override ProcessSnapshotHeader GetDebugSnapshot(ActiveSession session, int processId)
        {
            return null;
        }

        public override bool CanCollectPeakSnapshot(IProfilerMainPresenter presenter)
        {
            return this.FindActivePresenter(presenter)?.Comparison.PrimarySession is ActiveSession session && session.HasPendingPeakSnapshot;
        }

        /// <summary>
        /// Only ASP.NET under the local IIS and Windows services need administrator rights.
        /// </summary>
        public override bool CheckCanProfileProcess(ProfileProcessStartInfo startInfo)
        {
            string target;
            switch (startInfo.ProfilingType)
            {
                case ProfilingType.IIS:
                    target = "ASP.NET using the local IIS Web server";
                    break;
                case ProfilingType.Service:
                    target = "a Windows service";
                    break;
                default:
                    return true;
            }

            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                return true;

            this.MessageBoxService.ShowMessage(
                "To profile " + target + ", you must run the profiler in the context of an administrator account.",
                global::GaltaVan.NetMemProfiler.Application.DependencyConfig.MainWindowTitle, MessageButton.OK, MessageIcon.Warning);
            return false;
        }

        /// <summary>
        /// A view with no session and no running task takes a new session.
        /// </summary>
        protected virtual bool CanReuseActivePresenter(ProfilerMainPresenter sessionPresenter)
        {
            return sessionPresenter.Session == null && !sessionPresenter.TaskScheduler.HasActiveTask;
        }

        /// <summary>
        /// The view that a new session goes to: the suggested or current one when it can be
        /// reused, else a new view; null when no view can be had.
        /// </summary>
        protected async Task<ProfilerMainPresenter> GetSessionPresenterAsync(IProfilerMainPresenter suggestedPresenter)
        {
            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(suggestedPresenter);
            if (sessionPresenter != null && this.CanReuseActivePresenter(sessionPresenter))
                return sessionPresenter;

            if (!this.CanCreateView)
                return null;

            return (ProfilerMainPresenter)await this.CreateSessionPresenterAsync(CancellationToken.None);
        }

        public override IProfilerMainPresenter[] GetAllPresenters()
        {
            return this.presenters.Cast<IProfilerMainPresenter>().ToArray();
        }
    }
}
