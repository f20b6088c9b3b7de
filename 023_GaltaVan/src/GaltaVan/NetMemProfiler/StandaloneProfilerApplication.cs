/*
 * Hosts the standalone desktop memory profiler: a static entry point sets up folders, settings,
 * logging, culture and exception hooks, then builds either this application or an out-of-proc
 * server subclass, initializes it and runs a WPF message loop through DoRun. Init creates an
 * OutOfProcServiceLaunchSession that holds the launched session and its scheduler, and the first
 * CreateView call takes those over, creating the main window and wiring a ProfilerMainPresenter to
 * them. In the normal UI path DoRun creates the view and queues OnUiIdle, which checks the license
 * and then launches whatever the command line asks for. In out-of-proc startup or service mode
 * DoRun launches directly, with no idle step. The nested LaunchSessionCallbacks lets the launch
 * session reach the user through the console or dialogs, and ProfilerHelpViewer maps topic names
 * to help-file ids.
 */
using System.Reflection;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DX = DevExpress.Xpf;
using SciChart.Charting.Visuals;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Updates;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.Settings;
using GaltaVan.Services;
using GaltaVan.Threading;
using GaltaVan.Util;
using GaltaVan.WinInterop.Kernel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;
using EventInvoker = GaltaVan.Threading.EventInvoker;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Standalone host built on ProfilerApplicationImpl; Init must run after construction and
    /// before DoRun, because the launch session it creates is read by CreateView, ExitCode and
    /// DoRun.
    /// </summary>
    public class StandaloneProfilerApplication : ProfilerApplicationImpl
    {
        /// <summary>
        /// Also installed as ExceptionManager.ExceptionLogger in Start, and used by the help viewer
        /// to log help failures.
        /// </summary>
        static readonly ILogger logger = LoggerManager.GetLogger(typeof(StandaloneProfilerApplication).FullName);
        /// <summary>
        /// Receives the StopwatchEx timing report in the finally block of StartWithProfilerInit, on
        /// success and on failure alike.
        /// </summary>
        private static readonly ILogger PerfLogger = LoggerManager.GetLogger("$Performance");
        /// <summary>
        /// Handed to the launch session in Init and to each AsyncWaiterService that CreateView
        /// builds.
        /// </summary>
        private static readonly ILogger StdLogger = LoggerManager.GetLogger("$Standard");
        /// <summary>
        /// Combined with mainWindowVisible in IsConsole, so a console start stops counting as
        /// console once a main window has been created by CreateView.
        /// </summary>
        private readonly bool isConsole;
        /// <summary>
        /// Captured once from the OutOfProcServer flag; DoRun checks the same flag again on args.
        /// </summary>
        private readonly bool isOutOfProcServer;

        /// <summary>
        /// Parsed command line; DoRun checks its flags and LaunchOnStartup reads SessionFile from
        /// it.
        /// </summary>
        private Args args;
        /// <summary>
        /// Created in Init; owns the session launched from the command line, its scheduler and the
        /// exit code, and is shut down and disposed at the end of DoRun.
        /// </summary>
        private OutOfProcServiceLaunchSession serviceLaunchSession;

        /// <summary>
        /// Set by the first CreateView only, so only that first call adopts the launch session's
        /// ActiveSession and Scheduler.
        /// </summary>
        private bool mainWindowVisible;
        /// <summary>
        /// Assigned only inside the first CreateView, so it stays null in service or out-of-proc
        /// runs that never create a view; it is the window passed to Run and the owner of the async
        /// waiters.
        /// </summary>
        private ProfilerMainWindow activeMainWindow;
        /// <summary>
        /// Created by CreateMainWindow at most once; StartWithProfilerInit may create it early, and
        /// CreateView then reuses the same instance.
        /// </summary>
        private ProfilerMainWindow mainWindow;
        /// <summary>
        /// Non-null once DoRun has started, which is what makes a second DoRun call throw.
        /// </summary>
        private System.Windows.Application wpfApplication;

        /// <summary>
        /// Backing delegates for the two custom event accessors below;
        /// ApplicationHost_PropertyChanged and OnThemeChanged invoke them.
        /// </summary>
        private EventHandler currentViewChanged;
        private EventHandler themeChanged;
        /// <summary>
        /// Only stores state and the help provider; the launch session is not built until Init.
        /// </summary>
        internal StandaloneProfilerApplication(Args args, bool isConsole)
        {
            this.args = args;
            this.isConsole = isConsole;
            this.isOutOfProcServer = args.HasFlag(ArgFlags.OutOfProcServer);
            this.HelpProvider = new ProfilerHelpViewer();
        }

        /// <summary>
        /// Custom accessors that update the delegate field with a lock-free compare-and-swap loop,
        /// so handlers added or removed from several threads at once are not lost.
        /// </summary>
        public override event EventHandler CurrentViewChanged
        {
            add
            {
                EventHandler start = this.currentViewChanged;
                EventHandler comparand;
                EventHandler modified;
                do
                {
                    comparand = start;
                    // Combining with a null delegate yields the new handler itself, so the first
                    // subscription needs no special case.
                    modified = (EventHandler)Delegate.Combine(comparand, value);
                    // CompareExchange returns whatever the field held; if another thread changed
                    // it since it was read, the result differs from comparand and the loop retries
                    // with that fresher value.
                    start = Interlocked.CompareExchange(ref this.currentViewChanged, modified, comparand);
                } while (start != comparand);
            }
            remove
            {
                EventHandler start = this.currentViewChanged;
                EventHandler comparand;
                EventHandler modified;
                do
                {
                    comparand = start;
                    // Removing a handler that was never added leaves the delegate unchanged, and
                    // the swap still succeeds.
                    modified = (EventHandler)Delegate.Remove(comparand, value);
                    start = Interlocked.CompareExchange(ref this.currentViewChanged, modified, comparand);
                } while (start != comparand);
            }
        }

        /// <summary>
        /// Same lock-free pattern as CurrentViewChanged; raised through OnThemeChanged when the
        /// Theme preference changes, and handled by the static OnThemeChanged wired in
        /// StartWithProfilerInit.
        /// </summary>
        public event EventHandler ThemeChanged
        {
            add
            {
                EventHandler start = this.themeChanged;
                EventHandler comparand;
                EventHandler modified;
                do
                {
                    comparand = start;
                    modified = (EventHandler)Delegate.Combine(comparand, value);
                    start = Interlocked.CompareExchange(ref this.themeChanged, modified, comparand);
                } while (start != comparand);
            }
            remove
            {
                EventHandler start = this.themeChanged;
                EventHandler comparand;
                EventHandler modified;
                do
                {
                    comparand = start;
                    modified = (EventHandler)Delegate.Remove(comparand, value);
                    start = Interlocked.CompareExchange(ref this.themeChanged, modified, comparand);
                } while (start != comparand);
            }
        }

        /// <summary>
        /// Gets whether it is possible to create a new view.
        /// </summary>
        public override bool CanCreateView
        {
            get
            {
                // The unrestricted edition may open any number of views; any other edition only
                // while PrimaryView is null, i.e. while there is not exactly one session document.
                return GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Unrestricted || this.PrimaryView == null;
            }
        }

        public override bool CanShowSource => false;

        public int ExitCode
        {
            // Reads the launch session created in Init, so it is only meaningful after Init;
            // StartWithProfilerInit returns it after DoRun ends.
            get { return this.serviceLaunchSession.ExitCode; }
        }

        /// <summary>
        /// Once a main window has been created, the app stops reporting console mode, so the launch
        /// callbacks switch from console output to dialogs.
        /// </summary>
        public override bool IsConsole => this.isConsole && !this.mainWindowVisible;

        public override bool IsVisualStudio => false;

        public override IProfilerMainPresenter PrimaryView
        {
            get
            {
                // Returns a presenter only when there is exactly one document and it is a session
                // document; zero documents, two or more, or a single document of another kind give
                // null.
                if (this.ViewModel.Documents.Count == 1 && this.ViewModel.Documents[0] is SessionDocumentViewModel sessionDocumentVM)
                    return sessionDocumentVM.SessionPresenter;

                return null;
            }
        }

        /// <summary>
        /// Read at startup to set the DevExpress application theme, and again each time
        /// ThemeChanged fires.
        /// </summary>
        public virtual string Theme => this.Preferences.Theme;
        /// <summary>
        /// Process entry: folder and settings setup, the exception hooks and the settings upgrade
        /// all run before StartWithProfilerInit builds the application, and its exit code is
        /// returned unchanged.
        /// </summary>
        public static int Start(string[] args, bool isConsole)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            var argInfo = new Args(args);

            ProfilerFolders.Init(args, typeof(StandaloneProfilerApplication).Assembly);
            ProfilerSettings.Init(args);
            // Routes thread exceptions reported by ExceptionManager to the shared
            // HandleUnexpectedException path.
            ExceptionManager.UnhandledException += OnUnhandledException;
            ExceptionManager.ExceptionLogger = logger;

            SettingsUpgrade.Upgrade();

            return StartWithProfilerInit(args, isConsole);
        }

        public override Task<IProfilerMainPresenter> CreateSessionPresenterAsync(CancellationToken cancellationToken)
        {
            // Completes synchronously; the view is built on the calling thread.
            return Task.FromResult(this.CreateView());
        }

        /// <summary>
        /// Builds a profiler view. The first call creates the main window and adopts the launch
        /// session's session and scheduler; later calls get a fresh comparison, event invoker and
        /// scheduler. CreateView itself does not check CanCreateView.
        /// </summary>
        public override IProfilerMainPresenter CreateView()
        {
            ActiveSession session = null;
            ProfilerTaskScheduler scheduler = null;
            if (!this.mainWindowVisible)
            {
                this.mainWindowVisible = true;
                this.CreateMainWindow();
                this.activeMainWindow = this.mainWindow;
                session = this.serviceLaunchSession.ActiveSession;
                scheduler = this.serviceLaunchSession.Scheduler;
            }

            // First call with a launched session uses that session's comparison; first call
            // without one builds a comparison on the launch scheduler's invoker; later calls build
            // one on a new EventInvoker.
            var comparison = session != null ? session.Comparison :
                this.CreateComparison(scheduler != null ? scheduler.EventInvoker : new EventInvoker());
            if (scheduler == null)
                scheduler = new ProfilerTaskScheduler(comparison.EventInvoker, (IAsyncOpWaiter)null, false);

            var presenter = new ProfilerMainPresenter(this, comparison, scheduler, this.DialogServices);
            // Links the view's model to the application view model when it supports a parent.
            if (presenter.ViewModel is ISupportParentViewModel supportParentViewModel)
                supportParentViewModel.ParentViewModel = this.ViewModel;

            // The waiter is owned by activeMainWindow, so views created after the first one still
            // report progress over the first main window.
            var waiterService = new AsyncWaiterService(this.activeMainWindow);
            waiterService.ProgressViewModel = presenter.ViewModel.MainProgress;
            waiterService.DialogServices = this.DialogServices;
            waiterService.Logger = StdLogger;
            scheduler.AsyncWaiter = waiterService;
            // Marks the UI as started in the launch session before the presenter's filters are
            // applied.
            this.serviceLaunchSession.IsUIStarted = true;
            presenter.UpdateActiveFilters();
            return presenter;
        }

        public override void ResetLayout()
        {
            base.ResetLayout();
            // Base layout is reset first, then the dock layout; the null check covers runs that
            // never created a main window.
            this.activeMainWindow?.ResetDockLayout();
        }

        public override void ShowSourceDocument(string documentName, int sourceLine)
        {
        }

        public override void ShowSource(string sourceCode, SyntaxLanguage language)
        {
        }

        /// <summary>
        /// Called through LaunchSessionCallbacks.StartUI; it does nothing when the edition allows
        /// no further view, and it shows the window only when one exists.
        /// </summary>
        public override void StartProfilerUI()
        {
            if (this.CanCreateView)
            {
                var presenter = this.CreateView();
                if (this.activeMainWindow != null)
                    this.activeMainWindow.Show();

                presenter.TypesAndResourcesPresenter.Activate();
            }
        }

        public override void UpdateUI()
        {
            // Makes WPF re-query CanExecute on every command, so buttons pick up state changes.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Shows the preferences and the default settings in the settings dialog; OK applies them.
        /// </summary>
        public override void ShowOptions()
        {
            // The editor is disposed once the modal dialog closes. Unlike the session variant
            // below, this one also edits Preferences and works on the default settings, rules and
            // real-time layouts.
            using (var editor = new SettingsEditorPresenter(this.SessionFileManager, this.RemoteProfilingManager, this.RealTimeSeriesFactoryManager))
            {
                editor.PagesSet = PropertyPagesSet.Default;
                editor.SettingsName = "Default Settings";
                editor.HelpProvider = this.HelpProvider;
                editor.Preferences = this.Preferences;
                editor.Settings = this.DefaultSettings;
                editor.DataCollectionRules = this.DefaultInstanceDataCollectionRules;
                editor.RealTimeLayoutsProvider = this.LayoutStorageProviderFactory.CreateStorageProvider(this.DefaultRealTimeLayouts, true);
                this.DialogServices.ShowDialog(editor.ViewModel.Caption, editor.ViewModel);
            }
        }

        /// <summary>
        /// Edits the given session's settings, rules and layouts with the session page set;
        /// Preferences are not shown here.
        /// </summary>
        public override void ShowPropertyPages(SessionSettings settings, DataCollectionRuleCollection collectionRules, RealTimeLayoutsStorage realTimeLayouts)
        {
            using (var editor = new SettingsEditorPresenter(this.SessionFileManager, this.RemoteProfilingManager, this.RealTimeSeriesFactoryManager))
            {
                editor.PagesSet = PropertyPagesSet.SessionSettings;
                editor.SettingsName = "Session Settings";
                editor.HelpProvider = this.HelpProvider;
                editor.Settings = settings;
                editor.DataCollectionRules = collectionRules;
                editor.RealTimeLayoutsProvider = this.LayoutStorageProviderFactory.CreateStorageProvider(realTimeLayouts, true);
                this.DialogServices.ShowDialog(editor.ViewModel.Caption, editor.ViewModel);
            }
        }

        /// <summary>
        /// Runs after base.Init, then builds the launch session from the session file manager, args
        /// and console mode, and watches the view model for active-document changes.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            // Registers the runtime key with SciChart before any chart view is created.
            SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_RUNTIME_LICENSE_KEY");
            var launchCallbacks = new LaunchSessionCallbacks(this);
            this.serviceLaunchSession = new OutOfProcServiceLaunchSession(this.SessionFileManager, launchCallbacks, this.args, StdLogger, this.isConsole);
            ((ObservableBase)this.ViewModel).PropertyChanged += this.ApplicationHost_PropertyChanged;
        }

        /// <summary>
        /// Raises ThemeChanged; the static handler in StartWithProfilerInit then reapplies the
        /// theme from Preferences.
        /// </summary>
        protected virtual void OnThemeChanged(EventArgs e)
        {
            this.themeChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Does nothing before DoRun has created the WPF application.
        /// </summary>
        protected virtual void Shutdown()
        {
            if (this.wpfApplication != null)
                this.wpfApplication.Shutdown();
        }

        /// <summary>
        /// DoRun calls this only when the OutOfProcServer flag is set; here it throws, and
        /// StartWithProfilerInit builds VsOutOfProcProfilerApplication for that flag instead of
        /// this class.
        /// </summary>
        protected virtual void StartOutOfProcService()
        {
            throw new InvalidOperationException();
        }

        static void OnUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            // The result of HandleUnexpectedException is ignored here, unlike the dispatcher
            // handler, which uses it to mark the exception handled.
            HandleUnexpectedException(e.Exception, true);
        }

        /// <summary>
        /// Splits the wait in two and pumps pending WinForms messages in between; with time 200
        /// that is 100 ms, DoEvents, 100 ms, and an odd value such as 5 gives 2 + 2 ms through
        /// integer division.
        /// </summary>
        private static void WaitForIdle(int time)
        {
            System.Threading.Thread.Sleep(time / 2);
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(time / 2);
        }

        /// <summary>
        /// Looks up a non-public static method on ProfilerApplicationCore by name and invokes it
        /// without arguments when it exists; any exception from lookup or call is swallowed, so
        /// startup continues either way.
        /// </summary>
        private static void InitLicense()
        {
            try
            {
                MethodInfo initMethod = typeof(ProfilerApplicationCore).GetMethod(
                    "WfLoY6JZ65iVx0tPFdOg", BindingFlags.Static | BindingFlags.NonPublic);

                if (initMethod != null)
                    initMethod.Invoke(null, null);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Initializes the profiler application, based on command line options.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="isConsole"></param>
        /// <returns></returns>
        private static int StartWithProfilerInit(string[] args, bool isConsole)
        {
            // Culture, logging and the debug privilege are set up before the application object
            // exists; any exception after that is reported and the method returns 3 instead of the
            // launch session's exit code.
            Args argInfo = new Args(args);

            string logPath = ProfilerFolders.LogPath;
            // Logging goes to the log folder that ProfilerFolders.Init resolved in Start.
            ProfilerApplicationImpl.InitLogging(isConsole, false, logPath);
            // Requests the Windows debug privilege for this process.
            ProcessInfo.EnablePrivilege("SeDebugPrivilege", true);

            ProfilerCultureInfo.Init();
            // Number conversion uses the profiler's culture from here on.
            NumberConvert.DefaultCulture = ProfilerCultureInfo.CurrentCulture;

            ProfilerSettings.Init(args);
            StandaloneProfilerApplication app = null;
            try
            {
                InitLicense();

                // Installs a dispatcher synchronization context so continuations posted through it
                // run on this UI thread.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

                bool isOutOfProcProfilerServer = argInfo.HasFlag(ArgFlags.OutOfProcServer);
                if (isOutOfProcProfilerServer)
                {
                    // Out of proc profiler server
                    app = new global::A.VsOutOfProcProfilerApplication(argInfo);
                }
                else
                {
                    app = new StandaloneProfilerApplication(argInfo, isConsole);
                }

                // Init must come first: it creates the launch session that DoRun and ExitCode
                // need, before the theme is read and applied.
                app.Init();
                app.ThemeChanged += new EventHandler(OnThemeChanged);
                ApplicationThemeHelper.ApplicationThemeName = app.Theme;
                // View models are resolved to views by searching these two assemblies.
                ViewLocator.Default = new ViewFromViewModelLocator(
                        new Assembly[] {
                            typeof(ProfilerMainWindow).Assembly,
                            typeof(ProfilerMainViewControl).Assembly
                        });

                if (argInfo.HasFlag(ArgFlags.ServiceProcess))
                {
                    // Don't create any view as this instance is used as launch point for client-facing service.
                    new DependencyConfig(app.DialogServices).EnsureLicenseValid(true, true, () => { });
                }
                else if (!isOutOfProcProfilerServer)
                {
                    if (!isConsole)
                    {
                        // The splash closes 200 ms after the dispatcher first reaches
                        // ApplicationIdle, which only happens once DoRun's message loop is
                        // running.
                        DXSplashScreen.Show<SplashScreenView>(WindowStartupLocation.CenterScreen);
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            DispatcherTimer timer = new DispatcherTimer();
                            timer.Interval = TimeSpan.FromMilliseconds(200);
                            timer.Tick += delegate (object sender, EventArgs e)
                            {
                                timer.Stop();
                                DXSplashScreen.Close();
                            };
                            timer.Start();
                        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }

                    // Creates the window early without showing it; CreateMainWindow's null check
                    // lets the first CreateView reuse it.
                    app.CreateMainWindow();
                }

                // Blocks until the WPF application shuts down; the exit code then comes from the
                // launch session.
                app.DoRun();
                return app.ExitCode;

            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
            finally
            {
                // Runs on success and on failure: the theme handler is detached, ApplicationEnded
                // is called and performance timings are logged.
                if (app != null)
                {
                    app.ThemeChanged -= new EventHandler(OnThemeChanged);
                    app.ApplicationEnded();
                }

                StopwatchEx.ReportAll(PerfLogger);
            }
            // Reached only when an exception was caught above.
            return 3;
        }

        private static void OnThemeChanged(object sender, EventArgs e)
        {
            // Assumes the sender is the application that raised ThemeChanged.
            ApplicationThemeHelper.ApplicationThemeName = ((StandaloneProfilerApplication)sender).Theme;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only a true result marks the exception handled; otherwise WPF's default
            // unhandled-exception behavior applies.
            if(HandleUnexpectedException(e.Exception, true))
                e.Handled = true;             
        }

        /// <summary>
        /// Launches the session requested on the command line through StartLocalSession. It returns
        /// true after starting to open a session file, false when args is null or the launch was
        /// aborted, and true for other launch results.
        /// </summary>
        private bool LaunchOnStartup()
        {
            // The current view is read before launching, so a view created during the launch is
            // not the one used to open the file.
            var session = this.CurrentView;
            if (args != null)
            {
                var launchResult = this.serviceLaunchSession.LaunchSession(
                    this.StartLocalSession, 
                    DefaultSettings.Clone(), 
                    DefaultInstanceDataCollectionRules, true);
                // Example: a Success result with SessionFile set to a .prfsession path and an
                // existing view opens the file asynchronously and returns true without waiting for
                // it.
                if (launchResult == SessionLaunchResult.Success && args.SessionFile.Length > 0 && session != null)
                {
                    // The open is not awaited; failures are passed to HandleException.
                    this.OpenSessionAsync(session, args.SessionFile).Forget(this.HandleException);
                    return true;
                }
                else if (args.HasFlag(ArgFlags.ApiSamples))
                {
                    // The ApiSamples flag runs the scripted walk-through, which ends by
                    // terminating the process.
                    WalkAround();
                }

                return launchResult != SessionLaunchResult.Aborted;
            }

            return false;
        }

        /// <summary>
        /// Factory that LaunchOnStartup hands to the launch session; it reuses the current view's
        /// comparison or builds one on the launch scheduler's invoker, or a new invoker when there
        /// is none.
        /// </summary>
        private ActiveSession StartLocalSession(
            ProfilerProject project,
            ProfileProcessStartInfo startInfo,
            SessionSettings settings,
            DataCollectionRuleCollection dataCollectionRules,
            IPropertiesProvider configProperties)
        {
            var sessionView = this.CurrentView;
            var eventInvoker = this.serviceLaunchSession != null && this.serviceLaunchSession.Scheduler != null ? 
                this.serviceLaunchSession.Scheduler.EventInvoker : null;

            if (eventInvoker == null)
                eventInvoker = new EventInvoker();
            
            var comparison = sessionView != null? sessionView.Comparison:
                this.CreateComparison(eventInvoker);

            // Symbols are loaded up front only when the settings say Always.
            return this.CreateLocalSession(
                project,
                new[] { startInfo },
                settings, null,
                dataCollectionRules,
                comparison, 
                settings.LoadSymbols == SymbolLoad.Always, 
                configProperties);
        }

        /// <summary>
        /// Scripted walk-through: it takes a snapshot, opens a fixed session file, visits type and
        /// instance details and several tabs, takes a second snapshot, runs an external tool and
        /// waits for it, then ends the process.
        /// </summary>
        private void WalkAround()
        {
            MemProfiler.FullSnapshot("First");
            var presenter = this.CurrentView as ProfilerMainPresenter;
            if (presenter != null)
            {
                string filename = @"C:\Sci\NetMemProfiler\Common\TestData\Prf3_5_rt_hu_res_ml_ad.prfsession";
                // Blocks on the open so the comparison below works on the loaded session.
                this.OpenSessionAsync(presenter, filename).Wait();

                presenter.PerformInitialComparison();
                var comparison = presenter.Comparison;
                var session = comparison.PrimarySession;
                var comparedTypes = comparison.GetComparedTypes();
                for (int i = 0; i < Math.Min(2, comparedTypes.Length); i++)
                {
                    // Picks types at one third and two thirds of the list; with 9 types, i = 0
                    // gives index 3 and i = 1 gives index 6, and with a single type only i = 0
                    // runs and gives index 0.
                    var type = comparedTypes[(i + 1) * comparedTypes.Length / 3].TypeInfo;
                    presenter.ShowTypeDetails(type, true, true);
                    WaitForIdle(200);
                    // Up to 1000 instances are fetched, of which the first four at most are shown.
                    var typeInstances = comparison.GetTypeInstances(type, true, 1000, TypeInstanceId.Empty, out var _);

                    for (int j = 0; j < Math.Min(typeInstances.Length, 4); j++)
                    {
                        var typeInstance = typeInstances[j];
                        presenter.ShowTypeInstanceDetails(typeInstance, true, true);
                        WaitForIdle(50);
                    }
                }

                presenter.CallStacksAndMethodsPresenter.Activate();
                WaitForIdle(50);
                presenter.NativeMemoryPresenter.Activate();
                WaitForIdle(50);
                presenter.RealTimePresenter.Activate();
                WaitForIdle(50);
                WaitForIdle(100);
                MemProfiler.FullSnapshot("Second");
                string pgosweep = @"Whidbey\Libraries\pgosweep.exe";
                IntPtr hModule = UnsafeNativeMethods.GetModuleHandle("ProfilerCallback.dll");
                IntPtr hModule2 = UnsafeNativeMethods.GetModuleHandle("ProfilerCallback");

                StringBuilder callbackPath = new StringBuilder(260);
                UnsafeNativeMethods.GetModuleFileName(
                    hModule,
                    callbackPath,
                    callbackPath.Capacity);

                var process = Process.Start(pgosweep);
                process.WaitForExit();
            }

            // Ends the current process with exit code 0, so the shutdown steps in DoRun and the
            // finally block in StartWithProfilerInit do not run on this path.
            UnsafeNativeMethods.TerminateProcess(UnsafeNativeMethods.GetCurrentProcess(), 0);
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Runs once the UI is idle: a failed license check shuts the application down; otherwise
        /// it reports the start and launches the command-line session, ignoring LaunchOnStartup's
        /// result.
        /// </summary>
        private void OnUiIdle()
        {
            var startupCheck = new DependencyConfig(this.DialogServices);
            bool succeeded = startupCheck.EnsureLicenseValid(false, false, new UpdateCheckFinishedCallback(this.OnCheckForUpdates));
            if (!succeeded)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            this.ApplicationStarted(true);
            this.LaunchOnStartup();
        }

        /// <summary>
        /// Property changed event for Theme.
        /// </summary>
        private void OnPreferencesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Theme change triggers ThemeChanged; other preference changes are ignored
            // here.
            if (e.IsPropertyChanged("Theme"))
            {
                this.OnThemeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closing the main window ends the app: the handler detaches itself, saves user state and
        /// calls Shutdown explicitly, which the OnExplicitShutdown mode set in DoRun requires.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            this.mainWindow.Closed -= new EventHandler(this.MainWindow_Closed);
            this.SaveUserState();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// One-shot handler: it detaches itself so user state is restored only on the first load.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.mainWindow.Loaded -= new RoutedEventHandler(this.MainWindow_Loaded);
            this.RestoreUserState();
        }

        /// <summary>
        /// Idempotent; it also makes the main window the fallback owner for dialogs and binds it to
        /// the application view model.
        /// </summary>
        private void CreateMainWindow()
        {
            if (this.mainWindow == null)
            {
                mainWindow = new ProfilerMainWindow();
                ((GaltaVan.Services.DialogServices)this.DialogServices).FallbackOwner = this.mainWindow;
                this.mainWindow.DataContext = this.ViewModel;
                this.mainWindow.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
                this.mainWindow.Closed += new EventHandler(this.MainWindow_Closed);
            }
        }

        /// <summary>
        /// Runs the message loop once. The Preferences subscription lives only while the loop runs,
        /// and after the loop the launch service is shut down and disposed.
        /// </summary>
        private void DoRun()
        {
            if (this.wpfApplication != null)
                throw new InvalidOperationException("Can only call run once.");

            this.Preferences.PropertyChanged += this.OnPreferencesPropertyChanged;
            try
            {
                this.wpfApplication = new WpfApplication();
                this.wpfApplication.DispatcherUnhandledException += this.OnDispatcherUnhandledException;

                if (args.HasFlag(ArgFlags.OutOfProcServer))
                {
                    // Throws in this class; see StartOutOfProcService.
                    this.StartOutOfProcService();
                }

                if (this.serviceLaunchSession.IsOutOfProcStartup || args.HasFlag(ArgFlags.ServiceProcess))
                {
                    // Out-of-proc startup prints the version banner to the console first.
                    if (this.serviceLaunchSession.IsOutOfProcStartup)
                        this.WriteVersionInfo();

                    this.ApplicationStarted(false);

                    // A false result returns at once, so neither Run nor the ShutdownService and
                    // Dispose calls after the try block execute.
                    if (!this.LaunchOnStartup())
                        return;
                }
                else if (!args.HasFlag(ArgFlags.OutOfProcServer))
                {
                    // Normal UI path: the view and window are created now, and the license check
                    // and session launch wait until the dispatcher is idle.
                    this.OnCreateUsedView();
                    this.wpfApplication.Dispatcher.BeginInvoke(new Action(this.OnUiIdle), DispatcherPriority.ApplicationIdle);
                }

                // Windows closing on their own never end the loop; only explicit Shutdown calls
                // do, from MainWindow_Closed, OnUiIdle, LaunchSessionCallbacks.Shutdown or
                // Shutdown.
                this.wpfApplication.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Blocks until shutdown; activeMainWindow is still null on the service and
                // out-of-proc paths, since no view was created there.
                this.wpfApplication.Run(this.activeMainWindow);
            }
            finally
            {
                this.Preferences.PropertyChanged -= this.OnPreferencesPropertyChanged;
            }

            // Reached only after the message loop has ended normally.
            this.serviceLaunchSession.ShutdownService();
            this.serviceLaunchSession.Dispose();
        }

        private void OnCreateUsedView()
        {
            // Creates the first view and discards the presenter.
            CreateView();
        }

        private void ApplicationHost_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An empty or null property name means all properties changed, so listeners hear about
            // the active view in that case too.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ActiveDocument")
            {
                if (this.currentViewChanged != null)
                    this.currentViewChanged(this, EventArgs.Empty);
            }
        }

        private void WriteVersionInfo()
        {
            // The version shown is that of the executing assembly.
            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            Console.WriteLine(".NET Memory Profiler - Version {0}", version);
            Console.WriteLine("Copyright (C) GaltaVan Software AB. All rights reserved");
        }

        private void OnCheckForUpdates()
        {
            UpdateChecker.CheckForUpdates(this.DialogServices);
        }

        /// <summary>
        /// Bridges the launch session to this application: questions, errors, file and snapshot
        /// choices go through the console or dialogs, and starting a session or the UI goes back to
        /// the application.
        /// </summary>
        private class LaunchSessionCallbacks : ILaunchSessionCallbacks
        {
            private StandaloneProfilerApplication application;
            private readonly IAsyncOpWaiter asyncOpWaiter;

            internal LaunchSessionCallbacks(StandaloneProfilerApplication application)
            {
                this.application = application;
                // This waiter is built without an owner window, unlike the ones CreateView builds.
                this.asyncOpWaiter = new AsyncWaiterService();
            }

            public IAsyncOpWaiter AsyncOpWaiter => this.asyncOpWaiter;

            public void Shutdown()
            {
                System.Windows.Application.Current.Shutdown();
            }

            public string BrowseSessionFile()
            {
                var settings = new FileDialogSettings
                {
                    Filter = "Profiler session files (*.prfsession)|*.prfsession",
                    DefaultExt = ".prfsession"
                };
                return this.application.DialogServices.ShowFileSaveDialog("", true, settings);
            }

            public bool AskSaveSession(string message)
            {
                // Yes saves the session; any other answer gives false.
                string text = message + "\nDo you want to save profiler session?";
                var result = this.application.MessageBoxService.ShowMessage(text, ".NET Memory Profiler", MessageButton.YesNo, MessageIcon.Warning);
                return result == MessageResult.Yes;
            }

            public SnapShotSaveSelection[] SelectSnapshotsToSave(ActiveSession session, SnapshotHeader[] snapshots)
            {
                var viewModel = SaveSessionViewModel.Create(snapshots);
                // Only a confirmed dialog returns selections; cancel or close gives null.
                bool? dialogResult = this.application.DialogServices.ShowDialog(viewModel);
                if (dialogResult == true)
                    return viewModel.GetSnapShotSaveSelections();

                return null;
            }

            public void ShowArgumentError(string message)
            {
                // The console gets the message and the plain usage text; otherwise one message box
                // shows both, with the usage text from GetUsageText(true).
                if (this.application.IsConsole)
                {
                    Console.WriteLine(message);
                    Console.WriteLine(Args.GetUsageText(false));
                    return;
                }

                System.Windows.Forms.MessageBox.Show(
                    null,
                    message + Environment.NewLine + Args.GetUsageText(true),
                    ".NET Memory Profiler",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }

            public LaunchMessageResult AskQuestion(string message, string consoleMessage, LaunchMessageButtons buttons, LaunchMessageResult defaultResult)
            {
                // In console mode the console text is printed, but the message box is still shown.
                if (this.application.IsConsole)
                    Console.WriteLine(consoleMessage);

                MessageButton button = MessageButton.OK;
                if (buttons == LaunchMessageButtons.YesNo)
                    button = MessageButton.YesNo;

                // OK and Yes map to Accepted, No to Answered and Cancel to Cancelled; any other
                // result, such as a closed dialog, gives defaultResult.
                switch (this.application.MessageBoxService.ShowMessage(message, ".NET Memory Profiler", button, MessageIcon.Error))
                {
                    case MessageResult.OK:
                        return LaunchMessageResult.Accepted;
                    case MessageResult.Yes:
                        return LaunchMessageResult.Accepted;
                    case MessageResult.No:
                        return LaunchMessageResult.Answered;
                    case MessageResult.Cancel:
                        return LaunchMessageResult.Cancelled;
                    default:
                        return defaultResult;
                }
            }

            public void ShowError(string message)
            {
                this.application.MessageBoxService.ShowMessage(message, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Error);
            }

            public void ShowInformation(string message)
            {
                this.application.MessageBoxService.ShowMessage(message, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Information);
            }

            public bool StartSession()
            {
                // With a view open, the profiler is started asynchronously and true is returned at
                // once without waiting for it.
                var view = this.application.CurrentView;
                if (view != null)
                {
                    view.StartProfilerAsync().Forget();
                    return true;
                }

                ActiveSession session = this.application.serviceLaunchSession.ActiveSession;
                ProfilerTaskScheduler scheduler = this.application.serviceLaunchSession.Scheduler;
                AsyncOp startOp;
                // Without a view, the launched session is started modally with no timeout; errors
                // are reported, and success is judged by whether the operation produced a result.
                using (ProfilerAsyncTask task = scheduler.BeginTask())
                {
                    startOp = session.StartAsync(Timeout.InfiniteTimeSpan);
                    task.WaitForFinished(startOp, WaitBehavior.Modal, ErrorAction.Report);
                }

                return startOp.HasResult;
            }

            public void StartUI()
            {
                this.application.StartProfilerUI();
            }

            /// <summary>
            /// Returns the chosen options only when the dialog is confirmed, otherwise null.
            /// </summary>
            LeakAssertionOptions ILaunchSessionCallbacks.ShowLeakAssertions(ProfiledProcess process, MemoryLeak[] leaks)
            {
                var viewModel = NewLeakAssertionsWindowViewModel.Create();
                viewModel.ShowStartUI = true;
                viewModel.Init(process, leaks);
                bool? dialogResult = this.application.DialogServices.ShowDialog(viewModel);
                if (dialogResult == true)
                {
                    return new LeakAssertionOptions
                    {
                        CollectFullSnapshot = viewModel.CollectFullSnapshot,
                        StopSession = viewModel.StopSession,
                        StartUI = viewModel.StartUI
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// The standalone program's help: the topics of the help file beside the program.
        /// </summary>
        private sealed class ProfilerHelpViewer : IHelpProvider
        {
            /// <summary>
            /// The help file sits in the profiler's base folder.
            /// </summary>
            private static string HelpFilePath => System.IO.Path.Combine(ProfilerFolders.GetProfilerBasePath(), "MemProfiler.chm");

            public void ShowHelpContents()
            {
                System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, HelpNavigator.TableOfContents);
            }

            public void ShowHelpTopic(string topicId)
            {
                try
                {
                    // The numeric topic id is passed as an invariant-culture string.
                    System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, HelpNavigator.TopicId,
                        GetHelpTopicIdFromName(topicId).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception exc)
                {
                    // Fatal exceptions propagate; any other failure, including an unknown topic
                    // name, is logged as a warning and no help is shown.
                    if (ExceptionManager.IsFatalException(exc))
                        throw;

                    logger.Warn(string.Format("Failed to show Profiler help topic '{0}'", topicId), exc);
                }
            }

            /// <summary>
            /// Fixed table from topic names to help-file topic ids; an unmapped name throws
            /// ArgumentException, which ShowHelpTopic catches and logs.
            /// </summary>
            private static int GetHelpTopicIdFromName(string topicId)
            {
                switch (topicId)
                {
                    case "GaltaVan.NetMemProfiler.ApiAttach":
                        return 2488;
                    case "GaltaVan.NetMemProfiler.DisposeTracker":
                        return 1594;
                    case "GaltaVan.NetMemProfiler.HeapUtilizationTracker":
                        return 1597;
                    case "GaltaVan.NetMemProfiler.InstanceDateCollectionForm":
                        return 1551;
                    case "GaltaVan.NetMemProfiler.RealTimePage":
                        return 1583;
                    case "GaltaVan.NetMemProfiler.UnmanagedResourcesTracker":
                        return 1599;
                    case "GaltaVan.NetMemProfiler.InstanceFilters":
                        return 2461;
                    case "GaltaVan.NetMemProfiler.DisposableTypesClassification":
                        return 1679;
                    case "GaltaVan.NetMemProfiler.ProfilingLevelsSettings":
                        return 2463;
                    case "GaltaVan.NetMemProfiler.AppDomainsTracker":
                        return 2502;
                    case "GaltaVan.NetMemProfiler.InstanceTrackingSettings":
                        return 2464;
                    case "GaltaVan.NetMemProfiler.NmpCore":
                        return 2485;
                    default:
                        throw new ArgumentException("Unknown topic id", "topicId");
                }
            }
        }
    }
}
