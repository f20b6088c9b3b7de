/*
 * Implements the profiler's desktop application layer: project open and save prompts, the dialogs
 * that start each kind of profiling session, memory-dump import, snapshot commands, layout reset,
 * help, startup and logging setup. Most session-starting methods follow the same path. They check
 * CanStartSession, show a ProfileApplicationForm, resolve a MainPresenter through
 * GetPresenterForSession, and create the session inside the presenter coordinator's SuspendUpdates
 * scope. They then call ActivateSession and release the session in a finally block. Snapshot
 * requests go through FindActivePresenter and CollectSnapshotOnPresenter, and the two top-level UI
 * commands registered in the constructor lead into that path. The list of open views and the
 * static startup mutex are the state shared across calls.
 */
namespace App.Profiling.Ui
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;
    using AppServices;
    using NLog.Config;
    using NLog.Targets;
    using GaltaVan.Diagnostics;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;

    public abstract partial class ProfilerApplication : ApplicationBase
    {
        /// <summary>
        /// Static logger used by the outer class and by the nested help service. Its name matches
        /// the prefix pattern of the file rule in ConfigureLogging, so its Info and higher messages
        /// reach the log file.
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ProfilerApplicationImpl");

        /// <summary>
        /// Settings provider stored by RunStartProfilingDialog at the moment it subscribes
        /// OnStartProfilingEvent, so that handler can reach it. It is overwritten on each confirmed
        /// run of that dialog and is not cleared here.
        /// </summary>
        private ISettingsProvider m_startMonitor;
        /// <summary>
        /// Named mutex that RunStartupSequence creates or opens and then keeps open until
        /// ReleaseStartupMutex closes it. While any process holds the name open, later processes
        /// see createdNew as false and skip one-time initialization.
        /// </summary>
        private static Mutex s_StartupMutex;
        /// <summary>
        /// Views registered through AddView and removed through RemoveView; GetViews copies it to
        /// an array. The list accepts duplicates, and Remove drops only the first matching entry.
        /// </summary>
        private ArrayList m_views = new ArrayList();

        /// <summary>
        /// The command bindings are registered during construction, so the collect-snapshot
        /// commands are wired before any view exists.
        /// </summary>
        protected ProfilerApplication()
        {
            this.InitUI();
        }

        private void InitUI()
        {
            // Each binding pairs a handler that runs the command with one that updates its enabled
            // state. Both handlers pass a null view, which leaves the choice of target presenter
            // to FindActivePresenter.
            UICommandBindingCollection bindings = UICommandManager.TopLevelCommandBindings;
            bindings.Add(new UICommandBinding(UiCommands.CollectFullSnapshot, new ProcessUICommandEventHandler(this.OnCollectFullSnapshot), new UpdateUICommandEventHandler(this.OnUpdateCollectFullSnapshot)));
            bindings.Add(new UICommandBinding(UiCommands.CollectBasicSnapshot, new ProcessUICommandEventHandler(this.OnCollectBasicSnapshot), new UpdateUICommandEventHandler(this.OnUpdateCollectBasicSnapshot)));
        }

        public override void BrowseProject()
        {
            Log.Info("Browsing project file");
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Profiler project files (*.prfproj)|*.prfproj";
                // The dialog is owned by the top-level window. Cancelling it leaves the loaded
                // projects unchanged and shows nothing else.
                if (dialog.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    string fileName = dialog.FileName;
                    try
                    {
                        // The projects window is shown only after LoadProject returns, so a load
                        // failure jumps to the catch block without showing it.
                        this.LoadProject(fileName);
                        this.ShowProjectsWindow();
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions are reported to ExceptionManager.UnexpectedException
                        // and rethrown. Any other failure is logged with the file name, shown in a
                        // message box, and the method returns normally.
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            ExceptionManager.UnexpectedException(ex);
                            throw;
                        }
                        Log.Warn(string.Format("Failed to load project file '{0}'", fileName), ex);
                        MessageBox.Show(this.TopLevelWindow, string.Format("Failed to open project file: {0}", ex.Message), ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        public override void SaveProjectAs(ProfilerProject project)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                dialog.Filter = "Profiler project files (*.prfproj)|*.prfproj";
                // A previously saved project is offered under its existing path. A never-saved
                // project, which has an empty FilePath, is offered under its name without
                // extension, and AddExtension appends .prfproj when the user types no extension.
                if (project.FilePath.Length > 0)
                {
                    dialog.FileName = project.FilePath;
                }
                else
                {
                    dialog.FileName = project.NameWithoutExtension;
                }
                if (dialog.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    string fileName = dialog.FileName;
                    try
                    {
                        project.Save(fileName);
                    }
                    catch (Exception ex)
                    {
                        // Unlike BrowseProject, fatal exceptions are rethrown here without calling
                        // ExceptionManager.UnexpectedException. Non-fatal save failures are logged
                        // with the chosen file name and shown to the user.
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                        Log.Warn(string.Format("Failed to save project '{0}'", fileName), ex);
                        MessageBox.Show(this.TopLevelWindow, string.Format("Failed to save project: {0}", ex.Message), ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        public override void SaveProject(ProfilerProject project)
        {
            string filePath = project.FilePath;
            // An empty path means the project has never been saved, so the Save As dialog chooses
            // the file. If the user cancels that dialog, nothing is saved and no error is shown.
            if (filePath.Length == 0)
            {
                this.SaveProjectAs(project);
                return;
            }
            try
            {
                project.Save(filePath);
            }
            catch (Exception ex)
            {
                // Same failure handling as SaveProjectAs: fatal exceptions are rethrown, and any
                // other failure is logged and reported in a message box instead of being passed to
                // the caller.
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                Log.Warn(string.Format("Failed to save project '{0}'", filePath), ex);
                MessageBox.Show(this.TopLevelWindow, string.Format("Failed to save project: {0}", ex.Message), ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Returns false only when the user chooses Cancel. Choosing No returns true without
        /// saving. Choosing Yes also returns true even if the save fails, because SaveProject
        /// reports non-fatal errors itself instead of throwing them.
        /// </summary>
        public override bool ConfirmProjectSave(ProfilerProject project)
        {
            // A project counts as unsaved when it has no file path yet or carries unsaved
            // modifications; a saved, unmodified project returns true without a prompt.
            if (project.FilePath.Length == 0 || project.IsModified)
            {
                DialogResult result = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "The .NET Memory Profiler project '{0}' has not been saved. Do you want to save it?", project.Name), ".NET Memory Profiler", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                if (result == DialogResult.Yes)
                {
                    this.SaveProject(project);
                }
            }
            return true;
        }

        /// <summary>
        /// Prompts once per unsaved project, in the order GetProjects yields them. The first Cancel
        /// returns false at once, so projects already answered with Yes stay saved and later
        /// projects are never asked about. When nothing is unsaved, it returns true without any
        /// prompt.
        /// </summary>
        public override bool ConfirmSaveAllProjects()
        {
            foreach (ProfilerProject project in this.GetProjects())
            {
                if (project.FilePath.Length == 0 || project.IsModified)
                {
                    DialogResult result = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "The .NET Memory Profiler project '{0}' has not been saved. Do you want to save it?", project.Name), ".NET Memory Profiler", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                    if (result == DialogResult.Yes)
                    {
                        this.SaveProject(project);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Asks each registered view whether its session may be closed and stops at the first
        /// refusal. With no registered views it returns true.
        /// </summary>
        public override bool AllViewsReady()
        {
            foreach (IView view in this.GetViews())
            {
                if (!view.CanCloseSession())
                {
                    return false;
                }
            }
            return true;
        }

        public override void StartNewSession(IView view)
        {
            using (Logger.LogScope(Log, "NewSession"))
            {
                // CanStartSession is checked first because GetPresenterForSession throws
                // InvalidOperationException when the session host cannot change its primary
                // session.
                if (!this.CanStartSession(view))
                {
                    Log.Error("Cannot start a new session.");
                    return;
                }
                // A null view is replaced here by a newly created view or by the primary view,
                // depending on CanCreateView.
                view = this.GetPresenterForSession(view);
                // If the resolved view refuses to close its current session, the method returns
                // quietly without starting anything or logging.
                if (!view.CanCloseSession())
                {
                    return;
                }
                view.NewSession();
            }
        }

        public override void ProfileExecutable(IView view)
        {
            using (Logger.LogScope(Log, "BrowseApplication"))
            {
                if (!this.CanStartSession(view))
                {
                    Log.Error("Cannot start a new session.");
                    return;
                }
                // The form is disposed when this block ends, so the start info, settings, rules
                // and project are all read from it inside the block.
                using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.StandAlone))
                {
                    form.Text = "Profile Application";
                    form.IsRunning = false;
                    form.Application = this;
                    form.ProfilerHost = this.HelpProvider;
                    if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                    {
                        // The presenter is resolved only after the user confirms, so cancelling
                        // the dialog never creates a view.
                        MainPresenter presenter = this.GetPresenterForSession(view);
                        SessionSettings settings = form.CurrentSettings;
                        ActiveSession session;
                        // The session is created inside SuspendUpdates so the presenter's
                        // coordinator does not refresh while the session host receives the new
                        // session. The scope ends before ActivateSession is called.
                        using (presenter.Coordinator.SuspendUpdates())
                        {
                            session = this.CreateSession(form.CurrentProject, form.StartInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, this.ShouldLoadSymbols(settings));
                        }
                        try
                        {
                            // Remembering the executable's folder is best effort. If
                            // GetDirectoryName throws, for example on invalid path characters, the
                            // exception is ignored and the session is still activated.
                            try
                            {
                                DefaultPaths.ExecutableFolder = Path.GetDirectoryName(session.StartInfo.ProgramPath);
                            }
                            catch
                            {
                            }
                            presenter.ActivateSession();
                        }
                        finally
                        {
                            // Release runs in finally, so it is called for the created session
                            // even when activation throws.
                            session.Release();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Symbol loading follows the SymbolLoad setting. Always gives true. WhenSourceViewed gives
        /// true only when CanShowSource is true. Any other value gives false. For example,
        /// WhenSourceViewed with CanShowSource false yields false, so symbols are not loaded up
        /// front.
        /// </summary>
        private bool ShouldLoadSymbols(SessionSettings settings)
        {
            bool loadSymbols = settings.LoadSymbols == SymbolLoad.Always;
            if (this.CanShowSource && settings.LoadSymbols == SymbolLoad.WhenSourceViewed)
            {
                loadSymbols = true;
            }
            return loadSymbols;
        }

        /// <summary>
        /// Generic wizard for profiling types that start through StartProfiler rather than creating
        /// the session directly. The caller supplies the profiling type and the dialog title, and a
        /// refused CanStartSession is logged as an error.
        /// </summary>
        public override void RunProfilingWizard(IView view, ProfilingType profilingType, string title)
        {
            using (Logger.LogScope(Log, "StartProfilingWizard"))
            {
                if (!this.CanStartSession(view))
                {
                    Log.Error("Cannot start a new session.");
                    return;
                }
                using (ProfileApplicationForm form = new ProfileApplicationForm(profilingType))
                {
                    form.Text = title;
                    form.IsRunning = false;
                    form.Application = this;
                    form.ProfilerHost = this.HelpProvider;
                    if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                    {
                        SessionSettings settings = form.CurrentSettings;
                        view = this.GetPresenterForSession(view);
                        // The options carry the form's project, settings and rules, so
                        // StartProfiler uses these instead of falling back to project or default
                        // values. ProcessStarter is left unset.
                        this.StartProfiler(view, form.StartInfo, new StartProfilerOptions
                        {
                            Project = form.CurrentProject,
                            Settings = settings,
                            LoadSymbols = this.ShouldLoadSymbols(settings),
                            DataCollectionRules = form.DataCollectionRules
                        });
                    }
                }
            }
        }

        public override void ProfileWindowsStoreApp(IView view)
        {
            // Windows Store apps go through the generic wizard, so they start via StartProfiler
            // with no folder bookkeeping.
            this.RunProfilingWizard(view, ProfilingType.WindowsStoreApp, "Profile Windows Store App");
        }

        public override void ProfileSilverlightApp(IView view)
        {
            // Unlike ProfileExecutable, a refused CanStartSession returns silently here, without a
            // logging scope or an error entry.
            if (!this.CanStartSession(view))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.Silverlight))
            {
                form.Text = "Profile Silverlight Application";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    MainPresenter presenter = this.GetPresenterForSession(view);
                    SessionSettings settings = form.CurrentSettings;
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        session = this.CreateSession(form.CurrentProject, form.StartInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, this.ShouldLoadSymbols(settings));
                    }
                    try
                    {
                        // No default folder is recorded for this profiling type; the session is
                        // activated directly and then released in finally.
                        presenter.ActivateSession();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        public override void ProfileWpfBrowserApp(IView view)
        {
            // Same dialog and session flow as the other profiling types; returns without a message
            // when no session can be started.
            if (!this.CanStartSession(view))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.WpfBrowserApp))
            {
                form.Text = "Profile WPF Browser Application";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    MainPresenter presenter = this.GetPresenterForSession(view);
                    SessionSettings settings = form.CurrentSettings;
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        session = this.CreateSession(form.CurrentProject, form.StartInfo, settings, form.DataCollectionRules, presenter.SessionHost, this.ShouldLoadSymbols(settings));
                    }
                    try
                    {
                        try
                        {
                            // The browser application's folder becomes the default for its next
                            // browse. As with the executable folder, a failure to derive it is
                            // ignored.
                            DefaultPaths.WpfBrowserAppFolder = Path.GetDirectoryName(session.StartInfo.ProgramPath);
                        }
                        catch
                        {
                        }
                        presenter.ActivateSession();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        public override void ProfileAspNet(IView view)
        {
            // Administrator rights for ASP.NET are checked separately by CheckCanProfileProcess;
            // this method only runs the dialog and creates the session.
            if (!this.CanStartSession(view))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.AspNet))
            {
                form.Text = "Profile ASP.NET";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    MainPresenter presenter = this.GetPresenterForSession(view);
                    SessionSettings settings = form.CurrentSettings;
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        session = this.CreateSession(form.CurrentProject, form.StartInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, this.ShouldLoadSymbols(settings));
                    }
                    try
                    {
                        presenter.ActivateSession();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        public override void RunStartProfilingDialog(IView view, ISettingsProvider settingsProvider)
        {
            if (!this.CanStartSession(view))
            {
                return;
            }
            SessionSettings defaultSettings = this.DefaultSettings.Clone();
            settingsProvider.ApplyTo(defaultSettings);
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.None))
            {
                // Executable, ASP.NET and Windows-service profiling are always offered. Windows
                // Store, WPF browser and Silverlight profiling are added only when the matching
                // capability property is true.
                ProfilerFlags flags = ProfilerFlags.Executable | ProfilerFlags.AspNet | ProfilerFlags.WindowsService;
                if (this.CanProfileWinStore)
                {
                    flags |= ProfilerFlags.WindowsStoreApp;
                }
                if (this.CanProfileWpfBrowserApp)
                {
                    flags |= ProfilerFlags.WpfBrowserApp;
                }
                if (this.CanProfileSilverlight)
                {
                    flags |= ProfilerFlags.Silverlight;
                }
                // Dump import is offered only when the provider can import dumps and the edition
                // is Professional; either condition alone leaves MemoryDump out of the flags.
                if (settingsProvider.CanImportDumps() && ProfilerSettings.Edition == ProfilerEdition.Professional)
                {
                    flags |= ProfilerFlags.MemoryDump;
                }
                if (this.IsVisualStudio)
                {
                    flags |= ProfilerFlags.VisualStudioProject;
                }
                form.Text = "Start Profiling";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                // Navigation is locked and RootFlags limits the process types the form offers to
                // the flags built above. RootText is the prompt shown for that choice.
                form.NavigationLocked = true;
                form.RootFlags = flags;
                form.RootText = "Select the type of process you want to start before running the guide.";
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    view = this.GetPresenterForSession(view);
                    SessionSettings settings = form.CurrentSettings;
                    StartProfilerOptions options = new StartProfilerOptions
                    {
                        Project = form.CurrentProject,
                        Settings = settings,
                        DataCollectionRules = form.DataCollectionRules,
                        LoadSymbols = this.ShouldLoadSymbols(settings)
                    };
                    // The provider is stored and the started handler is subscribed before
                    // StartProfiler runs, so both are in place before the session can start.
                    this.m_startMonitor = settingsProvider;
                    view.AddSessionStartedHandler(new EventHandler(this.OnStartProfilingEvent));
                    this.StartProfiler(view, form.StartInfo, options);
                }
            }
        }

        /// <summary>
        /// Settings and rules are resolved in priority order: values in options first, then the
        /// project's, then the application defaults. Project settings are cloned, but the project's
        /// rules and the default settings and rules are passed on as the same objects. Null options
        /// are replaced by a fresh object with no project, with symbol loading decided by the
        /// default settings.
        /// </summary>
        public override void StartProfiler(IView view, ProfileProcessStartInfo startInfo, StartProfilerOptions options)
        {
            if (options == null)
            {
                options = new StartProfilerOptions { LoadSymbols = this.ShouldLoadSymbols(this.DefaultSettings) };
            }
            SessionSettings settings = options.Settings;
            DataCollectionRuleCollection rules = options.DataCollectionRules;
            ProfilerProject project = options.Project;
            if (project != null)
            {
                if (settings == null)
                {
                    settings = project.Settings.Clone();
                }
                if (rules == null)
                {
                    rules = project.InstanceDataCollectionRules;
                }
            }
            else
            {
                if (settings == null)
                {
                    settings = this.DefaultSettings;
                }
                if (rules == null)
                {
                    rules = this.DefaultInstanceDataCollectionRules;
                }
            }
            // The view must be a MainPresenter. Callers in this class pass the result of
            // GetPresenterForSession, which returns one.
            MainPresenter presenter = (MainPresenter)view;
            ActiveSession session;
            using (presenter.Coordinator.SuspendUpdates())
            {
                session = this.CreateSession(options.Project, startInfo, settings, rules, view.GetSessionHost(), options.LoadSymbols);
            }
            // ProcessStarter is set after CreateSession returns and before ActivateSession, so it
            // is in place when activation starts.
            session.ProcessStarter = options.ProcessStarter;
            try
            {
                view.ActivateSession();
            }
            finally
            {
                session.Release();
            }
        }

        /// <summary>
        /// Returns true when the current Windows identity is in the built-in Administrators role.
        /// Otherwise it shows one message and returns false. That message is the elevation hint
        /// when UAC is enabled, and the plain administrator message when UAC is off.
        /// </summary>
        private bool CheckAdministrator(string elevationMessage, string adminMessage)
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                string message;
                if (ElevationHelper.IsUacEnabled())
                {
                    message = elevationMessage;
                }
                else
                {
                    message = adminMessage;
                }
                MessageBox.Show(this.TopLevelWindow, message, ".NET Memory Profiler");
                return false;
            }
            return true;
        }

        public override bool CheckCanProfileProcess(ProfileProcessStartInfo startInfo)
        {
            // Only ASP.NET and Windows-service profiling require administrator rights; every other
            // profiling type returns true without a check.
            switch (startInfo.ProfilingType)
            {
                case ProfilingType.AspNet:
                    if (!this.CheckAdministrator(
                        "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.",
                        "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account."))
                    {
                        return false;
                    }
                    break;
                case ProfilingType.WindowsService:
                    if (!this.CheckAdministrator(
                        "To profile a Windows service, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.",
                        "To profile a Windows service, you must run .NET Memory Profiler in the context of an administrator account."))
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        public override void ProfileWindowsService(IView view)
        {
            // Same flow as the other dialog-driven starts; administrator rights for services are
            // checked separately by CheckCanProfileProcess.
            if (!this.CanStartSession(view))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.WindowsService))
            {
                form.Text = "Profile Windows Service";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    MainPresenter presenter = this.GetPresenterForSession(view);
                    SessionSettings settings = form.CurrentSettings;
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        session = this.CreateSession(form.CurrentProject, form.StartInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, this.ShouldLoadSymbols(settings));
                    }
                    try
                    {
                        presenter.ActivateSession();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a session straight from a saved project without showing a dialog. It throws
        /// ArgumentNullException for a null project and returns silently when no session can be
        /// started.
        /// </summary>
        public override void LaunchFromProject(ProfilerProject project, IView view)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (!this.CanStartSession(view))
            {
                return;
            }
            MainPresenter presenter = this.GetPresenterForSession(view);
            ProfileProcessStartInfo startInfo = project.StartInfo;
            // Visual Studio project types are refused with a message, because launching from the
            // project alone cannot resolve which Visual Studio project to start.
            if (startInfo.ProfilingType == ProfilingType.VisualStudioStartupProject || startInfo.ProfilingType == ProfilingType.VisualStudioProject)
            {
                MessageBox.Show(this.TopLevelWindow, "Cannot start profiling since the Visual Studio project to launch cannot be resolved.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            ActiveSession session;
            using (presenter.Coordinator.SuspendUpdates())
            {
                // Null settings and rules are passed to CreateSession, while symbol loading is
                // decided from the project's own settings.
                session = this.CreateSession(project, startInfo, null, null, presenter.SessionHost, this.ShouldLoadSymbols(project.Settings));
            }
            try
            {
                presenter.ActivateSession();
            }
            finally
            {
                session.Release();
            }
        }

        /// <summary>
        /// Like LaunchFromProject but without a project: the caller supplies the start info, and
        /// symbol loading follows the default settings.
        /// </summary>
        public void StartProfilingFromStartInfo(ProfileProcessStartInfo startInfo, IView view)
        {
            if (startInfo == null)
            {
                throw new ArgumentNullException("startInfo");
            }
            if (!this.CanStartSession(view))
            {
                return;
            }
            MainPresenter presenter = this.GetPresenterForSession(view);
            ActiveSession session;
            using (presenter.Coordinator.SuspendUpdates())
            {
                session = this.CreateSession(null, startInfo, null, null, presenter.SessionHost, this.ShouldLoadSymbols(this.DefaultSettings));
            }
            try
            {
                presenter.ActivateSession();
            }
            finally
            {
                session.Release();
            }
        }

        public override void AttachToProcess(IView view)
        {
            if (!this.CanStartSession(view))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.Attach))
            {
                form.Text = "Attach to Process";
                form.IsRunning = false;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    ProfileProcessStartInfo startInfo = form.StartInfo;
                    // The target process's bitness is passed both as the process flag and as the
                    // dump flag. The two are equal, so ValidateAttachTo never asks the
                    // 64-bit-dump-of-32-bit-process question for an attach.
                    bool is64Bit = ProcessInfo.Is64BitProcess(startInfo.ProcessId);
                    // Only a non-intrusive attach validates the debugging engine; other attach
                    // types skip the check, and a failed validation abandons the attach.
                    if (startInfo.AttachType == AttachType.NonIntrusive && !this.ValidateAttachTo(is64Bit, is64Bit))
                    {
                        return;
                    }
                    MainPresenter presenter = this.GetPresenterForSession(view);
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        // Symbols are not loaded up front for attached processes: false is passed
                        // whatever the form's settings say.
                        session = this.CreateSession(form.CurrentProject, startInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, false);
                    }
                    try
                    {
                        presenter.ActivateSession();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Either starts a new dump-import session or adds a dump as a new snapshot to an import
        /// session that is already running. The candidate for adding is the given view, or the
        /// current view when none is given, but only if its primary session is a running ImportDump
        /// session. With allowNewSession false, the call may only add to such a session; the
        /// collect-snapshot command uses that mode.
        /// </summary>
        public override void ImportMemoryDump(IView view, bool allowNewSession)
        {
            IView importView = null;
            if (view != null)
            {
                ActiveSession viewSession = view.GetSessionHost().PrimarySession as ActiveSession;
                if (viewSession != null && viewSession.StartInfo.ProfilingType == ProfilingType.ImportDump && viewSession.State == ActiveSessionState.Running)
                {
                    importView = view;
                }
            }
            else if (this.CurrentView != null)
            {
                ActiveSession currentSession = this.CurrentView.GetSessionHost().PrimarySession as ActiveSession;
                if (currentSession != null && currentSession.StartInfo.ProfilingType == ProfilingType.ImportDump && currentSession.State == ActiveSessionState.Running)
                {
                    importView = this.CurrentView;
                }
            }
            // With no running import session to add to, starting a new session must be possible,
            // or the import is abandoned with a warning.
            if (importView == null && !this.CanStartSession(view))
            {
                Log.Warn("Import fail, cannot add or start new.");
                return;
            }
            if (!allowNewSession && importView == null)
            {
                Log.Warn("No session available for import.");
                return;
            }
            // On Windows 2000 the 32-bit debugging engine is validated before the dialog even
            // opens.
            if (ProfilerSettings.IsWin2000 && !this.ValidateAttachTo(false, false))
            {
                return;
            }
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.ImportDump))
            {
                form.Text = "Import Memory Dump";
                form.IsRunning = false;
                form.Application = this;
                // When a running import session exists, the form is told to use a dump file only.
                // Dump details are shown only when a new session is allowed.
                form.UseDumpFileOnly = importView != null;
                form.ShowDumpDetails = allowNewSession;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) != DialogResult.OK)
                {
                    return;
                }
                string dumpFile = form.StartInfo.ProgramPath;
                // The dump is checked before any view is chosen. A null info or a non-.NET dump
                // ends the import with a message. ValidateAttachTo then checks OS bitness and the
                // debugging engine against the dump's process and dump bitness.
                MemoryDumpInfo dumpInfo = DebuggingTools.GetMemoryDumpInfo(dumpFile);
                if (dumpInfo == null || !dumpInfo.IsDotNet)
                {
                    MessageBox.Show(this.TopLevelWindow, "Failed to validate memory dump file. Make sure that it is a valid memory dump of a .NET process.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                if (!this.ValidateAttachTo(dumpInfo.Is64BitProcess, dumpInfo.Is64BitDump))
                {
                    return;
                }
                MainPresenter presenter;
                // When the form reports HasDumpFile, a new session is wanted. The current view is
                // reused when views cannot be created; otherwise GetPresenterForSession supplies
                // one and may throw. Without HasDumpFile, the running import view is the target.
                if (form.HasDumpFile)
                {
                    if (!this.CanCreateView)
                    {
                        presenter = (MainPresenter)this.CurrentView;
                    }
                    else
                    {
                        presenter = this.GetPresenterForSession(view);
                    }
                }
                else
                {
                    presenter = (MainPresenter)importView;
                }
                // Fallback when no presenter was found for a new dump: the running import view is
                // taken, after the user confirms replacing its primary session if it has one.
                if (presenter == null && importView != null && form.HasDumpFile)
                {
                    ActiveSession importSession = importView.GetSessionHost().PrimarySession as ActiveSession;
                    if (importSession != null)
                    {
                        if (importView.ConfirmReplaceSession(ViewCheckFlags.None))
                        {
                            presenter = (MainPresenter)importView;
                        }
                    }
                    else
                    {
                        presenter = (MainPresenter)importView;
                    }
                }
                // No usable view at this point ends the import with a warning, before any session
                // or dump path is changed.
                if (presenter == null)
                {
                    Log.Warn("Failed to locate a view for import.");
                    return;
                }
                if (form.HasDumpFile)
                {
                    // Replacing an existing primary session needs the user's confirmation;
                    // declining ends the import without changes.
                    ActiveSession existingSession = presenter.SessionHost.PrimarySession as ActiveSession;
                    if (existingSession != null && !presenter.ConfirmReplaceSession(ViewCheckFlags.None))
                    {
                        return;
                    }
                    ActiveSession session;
                    using (presenter.Coordinator.SuspendUpdates())
                    {
                        session = this.CreateSession(form.CurrentProject, form.StartInfo, form.CurrentSettings, form.DataCollectionRules, presenter.SessionHost, false);
                    }
                    try
                    {
                        // The dump path and the data access library locations are set on the new
                        // session before ActivateSession is called.
                        session.MemoryDumpFile = form.StartInfo.ProgramPath;
                        DataAccessLibrarySettings librarySettings = new DataAccessLibrarySettings();
                        librarySettings.Location = ProfilerFolders.DataAccessLibraryLocation;
                        librarySettings.SymbolStoreCacheFolder = ProfilerFolders.SymbolStoreCacheFolder;
                        librarySettings.SpecifiedFile = ProfilerFolders.SpecifiedDataAccessFile;
                        librarySettings.SosFile = ProfilerFolders.SosFile;
                        session.DataAccessLibrarySettings = librarySettings;
                        presenter.ActivateSession();
                        // The form's instance-address choice is saved to user settings only after
                        // ActivateSession returns without throwing.
                        this.GetUserSettings().IncludeDumpInstanceAddress = form.CurrentSettings.IncludeInstanceAddress;
                    }
                    finally
                    {
                        session.Release();
                    }
                }
                else
                {
                    // Adding to a running session: the session's dump file is switched to the new
                    // path, and a full snapshot with user origin is collected from it.
                    ActiveSession runningSession = presenter.SessionHost.PrimarySession as ActiveSession;
                    if (runningSession != null)
                    {
                        runningSession.MemoryDumpFile = dumpFile;
                        this.CollectSnapshotOnPresenter(presenter, null, SnapshotCollection.Full, SnapshotOrigin.User);
                    }
                }
                // Both branches record the dump in the recent-files list and make its folder the
                // default. A failure to derive the folder is ignored.
                DefaultPaths.RecentDumpFiles.AddString(dumpFile);
                try
                {
                    DefaultPaths.DumpFolder = Path.GetDirectoryName(dumpFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Collects a named snapshot on the presenter that FindActivePresenter picks for the view.
        /// It does nothing without a presenter or when the primary session is not a running
        /// ActiveSession.
        /// </summary>
        public override void CollectSnapshot(IView view, string name, SnapshotCollection collection)
        {
            MainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return;
            }
            ActiveSession session = presenter.SessionHost.PrimarySession as ActiveSession;
            if (session == null || session.State != ActiveSessionState.Running)
            {
                return;
            }
            this.CollectSnapshotOnPresenter(presenter, name, collection, SnapshotOrigin.User);
        }

        /// <summary>
        /// Command path for snapshots. For a dump-import session, a new snapshot means importing
        /// another dump into the same session, so ImportMemoryDump is called with allowNewSession
        /// false. Other sessions go to CollectSnapshotCore.
        /// </summary>
        private void CollectSnapshotForCommand(IView view, SnapshotCollection collection)
        {
            MainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return;
            }
            ActiveSession session = presenter.SessionHost.PrimarySession as ActiveSession;
            if (session == null || session.State != ActiveSessionState.Running)
            {
                return;
            }
            if (session.StartInfo.ProfilingType == ProfilingType.ImportDump)
            {
                this.ImportMemoryDump(view, false);
                return;
            }
            this.CollectSnapshotCore((IView)presenter, collection);
        }

        /// <summary>
        /// Commands are enabled only when the session supports the requested collection kind and is
        /// not busy. Unlike CollectSnapshot, this check does not require the Running state.
        /// </summary>
        public override bool CanCollectSnapshot(IView view, SnapshotCollection collection)
        {
            MainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return false;
            }
            ActiveSession session = presenter.SessionHost.PrimarySession as ActiveSession;
            return session != null && session.CanCollectSnapshot(collection) && !session.IsBusy;
        }

        protected void CollectSnapshotOnPresenter(MainPresenter activePresenter, string name, SnapshotCollection collection, SnapshotOrigin origin)
        {
            // A null presenter is rejected by the guard, and a primary session that is not an
            // ActiveSession raises InvalidOperationException.
            ArgumentGuard.NotNull(activePresenter, "activePresenter");
            ActiveSession session = activePresenter.PrimarySession as ActiveSession;
            if (session == null)
            {
                throw new InvalidOperationException("Can only collect a snapshot for an active session");
            }
            // The snapshot is started inside a scope opened with the given origin. The
            // asynchronous operation is passed to the scope through Track before the scope is
            // disposed, so this method does not wait for the operation itself.
            using (SnapshotScope scope = activePresenter.Coordinator.BeginSnapshot(origin))
            {
                GaltaVan.Threading.AsyncOp operation = session.CollectSnapshotAsync(name, collection);
                scope.Track(operation, CompletionMode.Default);
            }
        }

        /// <summary>
        /// Checks run in this order. A 64-bit process cannot be handled on a 32-bit OS. A 64-bit
        /// dump of a 32-bit process needs an explicit Yes. Finally, a debugging engine folder
        /// matching the process bitness must validate. It returns true as soon as the stored folder
        /// for that bitness validates.
        /// </summary>
        public override bool ValidateAttachTo(bool is64BitProcess, bool is64BitDump)
        {
            if (is64BitProcess && !ProcessInfo.Is64BitOS)
            {
                MessageBox.Show(this.TopLevelWindow, "Cannot open a 64-bit memory dump file on a 32-bit OS.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if (is64BitDump && !is64BitProcess)
            {
                DialogResult result = MessageBox.Show(this.TopLevelWindow, "The selected memory dump file is a 64-bit memory dump of a 32-bit process. To successfully import the file, Debugging Tools for Windows v6.10.3.233 or later must be installed and the process in the memory dump must not be marked as LARGEADDRESSAWARE.\r\n\r\nIt is recommended that 32-bit dump files are used to import memory dumps of 32-bit processes. Do you want to continue importing this memory dump file?", ".NET Memory Profiler", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (result != DialogResult.Yes)
                {
                    return false;
                }
            }
            string folder = is64BitProcess ? ProfilerFolders.DbgEng64Folder : ProfilerFolders.DbgEngFolder;
            if (folder != null && DebuggingTools.ValidateDbgEngFolder(folder, is64BitProcess))
            {
                return true;
            }
            // When the stored folder is missing or invalid, automatic discovery is tried first and
            // then the locator dialog. A folder that validates is written back to the setting for
            // that bitness. Example: a 64-bit process with no stored 64-bit folder, where
            // discovery finds a valid folder, sets DbgEng64Folder and returns true.
            folder = DebuggingTools.LocateDebuggingTools(is64BitProcess);
            if (folder == null)
            {
                using (DebuggingToolsLocator locator = new DebuggingToolsLocator(is64BitProcess))
                {
                    if (locator.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                    {
                        folder = ProfilerFolders.DbgEngFolder;
                    }
                }
            }
            if (folder != null && DebuggingTools.ValidateDbgEngFolder(folder, is64BitProcess))
            {
                if (is64BitProcess)
                {
                    ProfilerFolders.DbgEng64Folder = folder;
                }
                else
                {
                    ProfilerFolders.DbgEngFolder = folder;
                }
                return true;
            }
            // Reached when no folder was found or the found folder failed validation; the stored
            // folder settings are left unchanged.
            return false;
        }

        /// <summary>
        /// Runs the form in project mode (IsRunning true). On OK it creates the project and shows
        /// the projects window. The return value is null on every path.
        /// </summary>
        public override ProfilerProject NewProject()
        {
            using (ProfileApplicationForm form = new ProfileApplicationForm(ProfilingType.None))
            {
                form.Text = "New Profiler Project";
                form.IsRunning = true;
                form.Application = this;
                form.ProfilerHost = this.HelpProvider;
                if (form.ShowDialog(this.TopLevelWindow) == DialogResult.OK)
                {
                    this.CreateProject(form.StartInfo, form.CurrentSettings, form.DataCollectionRules);
                    this.ShowProjectsWindow();
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the session pages of the settings form on the given settings and rules; the dialog
        /// result is not checked.
        /// </summary>
        public override void ShowSessionSettings(SessionSettings settings, DataCollectionRuleCollection rules)
        {
            using (ProjectSettingsForm settingsForm = new ProjectSettingsForm())
            {
                settingsForm.Title = "Session Settings";
                settingsForm.PageSet = PageSet.Session;
                settingsForm.Settings = settings;
                settingsForm.CollectionRules = rules;
                settingsForm.Context = this.HelpProvider;
                settingsForm.ShowDialog(this.TopLevelWindow);
            }
        }

        /// <summary>
        /// A null view is replaced by a new view when views can be created, or by the primary view
        /// otherwise. InvalidOperationException is thrown when no view results or its host cannot
        /// change the primary session. The final cast assumes the view is a MainPresenter.
        /// </summary>
        private MainPresenter GetPresenterForSession(IView view)
        {
            if (view == null)
            {
                if (this.CanCreateView)
                {
                    view = this.CreateView();
                }
                else
                {
                    view = this.PrimaryView;
                }
            }
            if (view == null || !view.GetSessionHost().CanChangePrimarySession)
            {
                throw new InvalidOperationException("Cannot currently open a session.");
            }
            return (MainPresenter)view;
        }

        /// <summary>
        /// Mirrors GetPresenterForSession without side effects. With a null view and view creation
        /// allowed, it returns true at once, before any view exists to check. It also returns false
        /// when the view has no session host.
        /// </summary>
        public override bool CanStartSession(IView view)
        {
            if (view == null)
            {
                if (this.CanCreateView)
                {
                    return true;
                }
                view = this.PrimaryView;
            }
            return view != null && view.GetSessionHost() != null && view.GetSessionHost().CanChangePrimarySession;
        }

        /// <summary>
        /// A null header is ignored. The instance data size is passed to the dialog but kept
        /// hidden. The name changes and the UI refreshes only when the user confirms.
        /// </summary>
        public override void RenameSnapshot(SnapshotHeader header)
        {
            if (header != null)
            {
                using (SnapshotNameDialog dialog = new SnapshotNameDialog())
                {
                    dialog.SnapshotName = header.Name;
                    dialog.InstanceDataSize = header.InstanceDataSize;
                    dialog.InstanceDataVisible = false;
                    if (this.ShowModalDialog(dialog) == DialogResult.OK)
                    {
                        header.Name = dialog.SnapshotName;
                        this.UpdateUI();
                    }
                }
            }
        }

        public override void ShowObjectInspector(object value)
        {
            // The inspector runs modally and is disposed when it closes.
            using (ObjectInspectorForm form = new ObjectInspectorForm(value))
            {
                this.ShowModalDialog(form);
            }
        }

        public override void ShowValueInspector(object value)
        {
            // Same modal pattern as the object inspector, using the value inspector form.
            using (ValueInspectorForm form = new ValueInspectorForm(value))
            {
                this.ShowModalDialog(form);
            }
        }

        /// <summary>
        /// Deletes saved layout files (*.xml and *.docklayout) in the Layout folder under local
        /// application data, then resets the in-memory layout and dock state. Each failed deletion
        /// is logged and skipped. A missing folder is ignored, while other errors from listing the
        /// folder propagate and skip the in-memory reset.
        /// </summary>
        public override void ResetLayout()
        {
            string layoutFolder = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout");
            try
            {
                foreach (string layoutFile in Directory.GetFiles(layoutFolder, "*.xml"))
                {
                    try
                    {
                        File.Delete(layoutFile);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                        Log.Warn(string.Format("Failed to delete layout file '{0}'", layoutFile), ex);
                    }
                }
                foreach (string dockLayoutFile in Directory.GetFiles(layoutFolder, "*.docklayout"))
                {
                    try
                    {
                        File.Delete(dockLayoutFile);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                        Log.Warn(string.Format("Failed to delete dock layout file '{0}'", dockLayoutFile), ex);
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
            LayoutState.Reset();
            DockState.Reset();
            FillDockManager.ResetAllLayouts();
        }

        /// <summary>
        /// Combined auto-hide value for the layout and dock stores. The getter returns the shared
        /// value only when both are non-null and equal, and null otherwise. For example, true and
        /// true give true, true and false give null, and true and null give null. The setter writes
        /// one value to both stores, so the getter returns it afterward.
        /// </summary>
        public bool? AutoHideLayout
        {
            get
            {
                bool? layoutValue = LayoutState.AutoHide;
                bool? dockValue = DockState.AutoHide;
                if (((layoutValue.GetValueOrDefault() == dockValue.GetValueOrDefault()) && (layoutValue != null)) ? dockValue.HasValue : false)
                {
                    return layoutValue;
                }
                return null;
            }
            set
            {
                DockState.AutoHide = value;
                LayoutState.AutoHide = value;
            }
        }

        /// <summary>
        /// A new help service bound to this application is created on every get.
        /// </summary>
        public override HelpSystem HelpService
        {
            get
            {
                return new ProfilerHelpService(this);
            }
        }

        /// <summary>
        /// Opens the PDF manual in the profiler's base folder through the shell's default handler.
        /// A Win32Exception, such as a missing file or no associated program, is ignored; other
        /// exceptions propagate.
        /// </summary>
        public void OpenManual()
        {
            string manualPath = ProfilerFolders.GetProfilerBasePath();
            manualPath = Path.Combine(manualPath, "NET Memory Profiler.pdf");
            ProcessStartInfo startInfo = new ProcessStartInfo(manualPath, "");
            startInfo.UseShellExecute = true;
            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// Empty hook that RunStartupSequence calls at its end whenever command-line parsing was
        /// requested.
        /// </summary>
        public void OnStartupFinished()
        {
        }

        public override IView[] GetViews()
        {
            // Returns a new array on each call, so callers can iterate it while views are added or
            // removed.
            return (IView[])this.m_views.ToArray(typeof(IView));
        }

        internal void AddView(IView view)
        {
            this.m_views.Add(view);
        }

        internal void RemoveView(IView view)
        {
            this.m_views.Remove(view);
        }

        private void ShowStartupMessages(IWin32Window owner, string[] messages)
        {
            // Null or empty message arrays show nothing; otherwise the messages appear in one
            // modal form owned by the given window.
            if (messages != null && messages.Length > 0)
            {
                using (StartupMessageForm form = new StartupMessageForm(this, messages))
                {
                    form.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Runs one-time startup under a named mutex shared between processes. Only the process
        /// that creates the mutex runs StartupServices, ComponentInitializer and, if requested,
        /// command-line parsing. A process that finds the mutex already existing pauses 10 ms,
        /// waits for it and then releases it without initializing. Any non-fatal exception is
        /// logged and startup returns normally.
        /// </summary>
        public void RunStartupSequence(bool parseCommandLine)
        {
            try
            {
                bool createdNew;
                string[] messages = null;
                s_StartupMutex = new Mutex(false, "NETMemProfilerStartupMutex", out createdNew);
                if (!createdNew)
                {
                    Thread.Sleep(10);
                }
                try
                {
                    // A SystemException from WaitOne is ignored, for example the
                    // AbandonedMutexException raised when an earlier holder ended without
                    // releasing; execution continues into the initialization block.
                    s_StartupMutex.WaitOne();
                }
                catch (SystemException)
                {
                }
                try
                {
                    if (createdNew)
                    {
                        StartupServices.Initialize();
                        ComponentInitializer.Initialize();
                        if (parseCommandLine)
                        {
                            messages = CommandLineParser.Parse(this);
                        }
                    }
                }
                finally
                {
                    // The mutex is released in finally so a failed initialization does not keep
                    // other processes waiting. It stays open rather than closed, so later
                    // processes still find the existing name.
                    s_StartupMutex.ReleaseMutex();
                }
                // Messages are shown after the mutex is released, so a modal message form does not
                // hold up other starting processes.
                if (messages != null && messages.Length > 0)
                {
                    this.ShowStartupMessages(this.TopLevelWindow, messages);
                }
                // OnStartupFinished runs whenever parsing was requested, even when this process
                // skipped parsing because it did not create the mutex.
                if (parseCommandLine)
                {
                    this.OnStartupFinished();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionManager.IsFatalException(exc))
                {
                    throw;
                }
                Log.Warn("Failed to complete profiler startup", exc);
            }
        }

        /// <summary>
        /// Closes the startup mutex and clears the field, so repeated calls do nothing. Once no
        /// process holds the name open, the next startup creates it again and runs initialization.
        /// </summary>
        public static void ReleaseStartupMutex()
        {
            if (s_StartupMutex != null)
            {
                s_StartupMutex.Close();
                s_StartupMutex = null;
            }
        }

        /// <summary>
        /// Replaces the whole NLog configuration. Only loggers whose names start with "GaltaVan"
        /// reach the file; the console and performance targets are added only when requested.
        /// </summary>
        public static void ConfigureLogging(bool logToConsole, bool logPerformance, string logFolder)
        {
            LoggerManager.Init();
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget();
            config.AddTarget("appDataFile", fileTarget);
            ColoredConsoleTarget consoleTarget = null;
            if (logToConsole)
            {
                consoleTarget = new ColoredConsoleTarget();
                config.AddTarget("stdColoredConsole", consoleTarget);
            }
            // Performance output goes to a console target when requested. Otherwise a NullTarget
            // is created that is never added to the configuration and gets no rule.
            TargetWithLayout performanceTarget;
            if (logPerformance)
            {
                performanceTarget = new ConsoleTarget();
                config.AddTarget("dbgStringTarget", performanceTarget);
            }
            else
            {
                performanceTarget = new NullTarget();
            }
            // A null or empty folder uses an NLog special-folder path under the local application
            // data folder; otherwise the log is ProfilerClientLog.txt inside the given folder.
            if (logFolder == null || logFolder.Length == 0)
            {
                fileTarget.FileName = "${specialfolder:folder=LocalApplicationData}\\ExampleVendor\\MemProfiler4\\Logs\\ProfilerClientLog.txt";
            }
            else
            {
                fileTarget.FileName = Path.Combine(logFolder, "ProfilerClientLog.txt");
            }
            // The previous log file is deleted when logging starts, so the file holds only the
            // current run.
            fileTarget.DeleteOldFileOnStartup = true;
            fileTarget.Layout = "${longdate}|${threadid}|${level:uppercase=true}|${logger}|${message}${fullexception}";
            if (logToConsole)
            {
                consoleTarget.Layout = "${message}";
            }
            if (logPerformance)
            {
                performanceTarget.Layout = "${logger}|${message}";
            }
            if (logToConsole)
            {
                // "$Standard" has no wildcard, so the console rule matches only a logger with
                // exactly that name, while the performance rule matches any logger name starting
                // with "$Performance". Every rule passes Info and above.
                config.LoggingRules.Add(new LoggingRule("$Standard", NLog.LogLevel.Info, consoleTarget));
            }
            if (logPerformance)
            {
                config.LoggingRules.Add(new LoggingRule("$Performance*", NLog.LogLevel.Info, performanceTarget));
            }
            config.LoggingRules.Add(new LoggingRule("GaltaVan*", NLog.LogLevel.Info, fileTarget));
            // Assigning Configuration replaces NLog's active configuration, so only the targets
            // and rules built here apply afterward.
            NLog.LogManager.Configuration = config;
        }

        private void OnCollectFullSnapshot(object sender, ProcessUICommandEventArgs e)
        {
            // A null view lets FindActivePresenter choose the presenter. Handled is set even when
            // no snapshot is taken because no session is running.
            this.CollectSnapshotForCommand(null, SnapshotCollection.Full);
            e.Handled = true;
        }

        private void OnUpdateCollectFullSnapshot(object sender, UpdateUICommandEventArgs e)
        {
            // The enabled state is recomputed from CanCollectSnapshot, so the command is disabled
            // while there is no session, the kind is unsupported, or the session is busy.
            e.CommandUpdater.Enabled = this.CanCollectSnapshot(null, SnapshotCollection.Full);
            e.Handled = true;
        }

        private void OnCollectBasicSnapshot(object sender, ProcessUICommandEventArgs e)
        {
            // Same as the full-snapshot handler, but requests a basic collection.
            this.CollectSnapshotForCommand(null, SnapshotCollection.Basic);
            e.Handled = true;
        }

        private void OnUpdateCollectBasicSnapshot(object sender, UpdateUICommandEventArgs e)
        {
            // Same as the full-snapshot update handler, but for basic collections.
            e.CommandUpdater.Enabled = this.CanCollectSnapshot(null, SnapshotCollection.Basic);
            e.Handled = true;
        }

        /// <summary>
        /// Help service that opens the CHM help file in the profiler's base folder. The top-level
        /// window becomes the help owner only when it is a Control; otherwise the as cast yields
        /// null.
        /// </summary>
        private sealed class ProfilerHelpService : HelpSystem
        {
            private ProfilerApplication m_application;

            internal ProfilerHelpService(ProfilerApplication application)
            {
                this.m_application = application;
            }

            /// <summary>
            /// Unlike ShowHelpTopic, this method catches nothing, so a failure opening the help
            /// file reaches the caller.
            /// </summary>
            public void ShowHelpContents()
            {
                string helpFile = ProfilerFolders.GetProfilerBasePath();
                helpFile = Path.Combine(helpFile, "MemProfiler.chm");
                Help.ShowHelp(this.m_application.TopLevelWindow as Control, helpFile, HelpNavigator.TableOfContents);
            }

            /// <summary>
            /// The topic name is mapped to a numeric help id first. Any failure, including an
            /// unknown name reported by GetTopicId, is logged rather than shown to the user, and
            /// fatal exceptions are rethrown.
            /// </summary>
            public void ShowHelpTopic(string topicId)
            {
                try
                {
                    string helpFile = ProfilerFolders.GetProfilerBasePath();
                    helpFile = Path.Combine(helpFile, "MemProfiler.chm");
                    Help.ShowHelp(this.m_application.TopLevelWindow as Control, helpFile, HelpNavigator.TopicId, GetTopicId(topicId).ToString(CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    Log.Warn(string.Format("Failed to show Profiler help topic '{0}'", topicId), ex);
                }
            }

            /// <summary>
            /// Fixed lookup from known topic names to numeric help context ids. Any other name,
            /// including null, falls to the default case and throws ArgumentException.
            /// </summary>
            private static int GetTopicId(string topicId)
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
