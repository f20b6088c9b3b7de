using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.Mvvm;
using NLog.Config;
using NLog.Targets;

using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.Services;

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
        private UserPreferences preferences;

        public override IDialogServices DialogServices => this.dialogServices;

        public override IMessageBoxService MessageBoxService => this.dialogServices.MessageBoxService;

        public override ProfilerApplicationViewModel ViewModel => this.viewModel;

        public override UserPreferences Preferences => this.preferences;

        public SessionFileManager SessionFileManager => this.sessionFileManager;

        /// <summary>
        /// The real-time series kinds that the session views can show.
        /// </summary>
        public RealTimeSeriesFactoryManager RealTimeSeriesFactoryManager { get; } = new RealTimeSeriesFactoryManager();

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
                    ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return true;
        }

        /// <summary>
        /// Builds the application's services and view model. Called once, before any view exists.
        /// </summary>
        protected virtual void Init()
        {
            this.dialogServices = new GaltaVan.Services.DialogServices();
            this.preferences = new UserPreferences();
            this.sessionFileManager = new SessionFileManager();
            this.viewModel = this.CreateViewModel();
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
        protected void SaveUserState()
        {
            this.SaveDefaultFilters();
            this.SaveDefaultIgnoredIssues();
        }

        /// <summary>
        /// Reads the user's defaults, so the first view finds them loaded.
        /// </summary>
        protected void RestoreUserState()
        {
            _ = this.DefaultFilters;
            _ = this.DefaultIgnoredIssues;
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
        public virtual bool CanStartProfiling(IProfilerMainPresenter presenter, ProfilingType profilingType)
        {
            return profilingType != ProfilingType.VisualStudioProject && profilingType != ProfilingType.VisualStudioSolution;
        }

        /// <summary>
        /// Collects the pending peak snapshot of the presenter's running session, if there is one.
        /// </summary>
        public virtual void CollectPeakSnapshot(IProfilerMainPresenter presenter)
        {
            ProfilerMainPresenter sessionPresenter = this.FindActivePresenter(presenter);
            if (sessionPresenter?.Comparison.PrimarySession is ActiveSession session && session.HasPendingPeakSnapshot)
            {
                using (ProfilerAsyncTask task = sessionPresenter.TaskScheduler.BeginTask())
                    task.WaitForFinished(session.CollectPendingPeakSnapshotAsync(), ErrorAction.Report);
            }
        }

        /// <summary>
        /// Forgets the snapshots collected while a debugger stopped the process; only hosts with a
        /// debugger keep any.
        /// </summary>
        public virtual void InvalidateDebugSnapshots()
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

        public override IProfilerMainPresenter[] GetAllPresenters()
        {
            return this.presenters.Cast<IProfilerMainPresenter>().ToArray();
        }
    }
}
