/*
 * Implements the application-level commands of the profiler UI: opening session and project files,
 * saving projects with prompts, starting profiling sessions of several kinds, and collecting
 * snapshots for the active view. Several session starters share one sequence: the CanStartSession
 * guard, a ProfileApplicationDialog for the profiling type, GetResultView to pick or create the
 * target, CreateSession under that presenter's lock, NewSessionCreated, and Release of the local
 * session reference in finally. StartProfiler runs the locked create, notify and release steps for
 * options supplied by callers, filling missing settings and rules from a project or the defaults.
 * Snapshot commands resolve a presenter through FindActivePresenter and act only on a running
 * ActiveSession.
 */
namespace ProfilerUi
{
    public abstract partial class ProfilerApplication : j.ProfileConfig
    {
        /// <summary>
        /// Set by StartProfiling to the editor that configured the guide, at the same moment
        /// GuideApplicationTypeView_SessionChanged is attached to the target view.
        /// </summary>
        private j.SettingsEditor currentGuideAppType;

        protected ProfilerApplication()
        {
            // Each constructed instance adds its own bindings to the shared top-level command
            // collection.
            this.InitUICommands();
        }

        private void InitUICommands()
        {
            GaltaVan.UI.UICommandBindingCollection commandBindings = GaltaVan.UI.UICommandManager.TopLevelCommandBindings;
            // Each binding pairs an execute handler with an update handler that enables the
            // command only while CanCollectSnapshot allows it; the Gen0 binding differs only in
            // the collection option.
            commandBindings.Add(new GaltaVan.UI.UICommandBinding(ProfilerCommands.CollectSnapshotCommand, this.TopLevel_CollectSnapshotCommand, this.TopLevel_UpdateCollectSnapshotCommand));
            commandBindings.Add(new GaltaVan.UI.UICommandBinding(ProfilerCommands.CollectGen0SnapshotCommand, this.TopLevel_CollectGen0SnapshotCommand, this.TopLevel_UpdateCollectGen0SnapshotCommand));
        }

        public override void OpenSessionFile(j.ComparisonOptions usedView, string fileName)
        {
            if (!this.CanStartSession(usedView))
            {
                return;
            }

            try
            {
                // The loaded session is released in the finally below whether or not GetResultView
                // or the assignment succeeds; if GetResultView throws, the outer catch reports the
                // failure.
                GaltaVan.Profiler.ProfilerSession session = this.LoadSession(fileName);
                try
                {
                    IMainPresenter resultView = this.GetResultView(usedView);
                    // The primary session is swapped while the presenter lock is held.
                    using (resultView.Operations.PresenterLock())
                        resultView.Presenter.PrimarySession = session;
                }
                finally
                {
                    session.Release();
                }

                // History and the last sessions folder are updated only after the session has been
                // handed to the view; a failure to derive the folder is logged without failing the
                // open.
                AppPaths.SessionsHistory.AddString(fileName);
                try
                {
                    AppPaths.SessionsDirectory = System.IO.Path.GetDirectoryName(fileName);
                }
                catch (System.Exception exc)
                {
                    // Fatal exceptions are first passed to UnexpectedException and then rethrown.
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                    {
                        GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(exc);
                        throw;
                    }
                    Log.Warn(string.Format("Failed to GetDirectoryName( {0} )", fileName), exc);

                }
            }
            catch (System.Exception exc)
            {
                if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                {
                    GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(exc);
                    throw;
                }
                // Any other failure, from loading through the history update, is logged and shown
                // in an error box that includes the exception message.
                Log.Warn(string.Format("Failed to load session file '{0}'.", fileName), exc);

                System.Windows.Forms.MessageBox.Show(
                        this.TopLevelWindow,
                        string.Format("Failed to open session file '{0}'.\n{1}", fileName, exc.Message),
                        ".NET Memory Profiler",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public override void BrowseProject()
        {
            Log.Info("Browsing project file");
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Filter = "Profiler project files (*.prfproj)|*.prfproj";
                if (dialog.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = dialog.FileName;
                    try
                    {
                        // The projects window is shown only when loading succeeds; a load failure
                        // goes to the error box below instead.
                        this.LoadProject(fileName);
                        this.ShowProjectsWindow();
                    }
                    catch (System.Exception exc)
                    {
                        if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                        {
                            GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(exc);
                            throw;
                        }
                        Log.Warn(string.Format("Failed to load project file '{0}", fileName), exc);

                        System.Windows.Forms.MessageBox.Show(this.TopLevelWindow,
                            string.Format("Failed to open project file: {0}", exc.Message),
                            ".NET Memory Profiler",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }

        public override void SaveProjectAs(GaltaVan.Profiler.ProfilerProject project)
        {
            using (System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveDialog.AddExtension = true;
                saveDialog.OverwritePrompt = true;
                saveDialog.Filter = "Profiler project files (*.prfproj)|*.prfproj";
                // An existing path prefills the dialog; a project without a path offers its name
                // without extension.
                if (project.FilePath.Length > 0)
                    saveDialog.FileName = project.FilePath;
                else
                    saveDialog.FileName = project.NameWithoutExtension;

                if (saveDialog.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = saveDialog.FileName;
                    try
                    {
                        project.Save(fileName);
                    }
                    catch (System.Exception exc)
                    {
                        // Only fatal exceptions escape; other save errors are logged and shown in
                        // a message box instead of being thrown.
                        if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                            throw;

                        Log.Warn(string.Format("Failed to save project '{0}'", fileName), exc);

                        System.Windows.Forms.MessageBox.Show(this.TopLevelWindow,
                            string.Format("Failed to save project: {0}", exc.Message),
                            ".NET Memory Profiler",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }

        public override void SaveProject(GaltaVan.Profiler.ProfilerProject project)
        {
            string fileName = project.FilePath;
            // A project without a file path is routed through the Save As dialog, and nothing
            // further happens here.
            if (fileName.Length == 0)
            {
                this.SaveProjectAs(project);
                return;
            }

            try
            {
                project.Save(fileName);
            }
            catch (System.Exception exc)
            {
                if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                    throw;

                Log.Warn(string.Format("Failed to save project '{0}'", fileName), exc);

                System.Windows.Forms.MessageBox.Show(this.TopLevelWindow,
                    string.Format("Failed to save project: {0}", exc.Message),
                    ".NET Memory Profiler",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public override bool ConfirmProjectSave(GaltaVan.Profiler.ProfilerProject project)
        {
            // Prompts when the project was never saved or has changes. Yes saves, No returns true
            // without saving, and Cancel returns false so the caller can abort.
            if ((project.FilePath.Length == 0) ||
                project.IsModified)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        "The .NET Memory Profiler project '{0}' has not been saved. Do you want to save it?", project.Name),
                    ".NET Memory Profiler",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    return false;
                if (result == System.Windows.Forms.DialogResult.Yes)
                    this.SaveProject(project);
            }

            return true;
        }

        public override bool ConfirmSaveAllProjects()
        {
            GaltaVan.Profiler.ProfilerProject[] projects = this.GetProjects();
            // Projects are prompted in the order GetProjects returns them. Cancel on any one stops
            // at once, leaving earlier Yes answers already saved and later projects unasked.
            foreach (GaltaVan.Profiler.ProfilerProject project in projects)
            {
                if ((project.FilePath.Length == 0) ||
                    project.IsModified)
                {
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                        string.Format(System.Globalization.CultureInfo.CurrentCulture,
                            "The .NET Memory Profiler project '{0}' has not been saved. Do you want to save it?", project.Name),
                        ".NET Memory Profiler",
                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    if (result == System.Windows.Forms.DialogResult.Cancel)
                        return false;
                    if (result == System.Windows.Forms.DialogResult.Yes)
                        this.SaveProject(project);
                }
            }

            return true;
        }

        public override bool CanCloseAllViews()
        {
            j.ComparisonOptions[] views = this.GetViews();
            // The first view that refuses to close ends the check with false; an empty view list
            // gives true.
            foreach (j.ComparisonOptions view in views)
            {
                if (!view.CanClose())
                    return false;
            }

            return true;
        }

        public override void StartNewSession(j.ComparisonOptions usedView)
        {
            using (GaltaVan.Diagnostics.Logger.ActiveLogScope scope = GaltaVan.Diagnostics.Logger.LogScope(Log, "NewSession"))
            {
                if (!this.CanStartSession(usedView))
                {
                    Log.Error("Cannot start a new session.");
                    return; // Already an active session we cannot change
                }

                // usedView is reassigned so the checks below act on the resolved view;
                // GetResultView may create a new view, and it throws InvalidOperationException if
                // the target cannot take a new primary session.
                usedView = this.GetResultView(usedView);

                // If the view declines to close its current content, no new session is created.
                if (!usedView.CanClose())
                    return;
                usedView.CreateNewSession();
            }
        }

        public override void ProfileApplication(j.ComparisonOptions usedView)
        {
            using (GaltaVan.Diagnostics.Logger.ActiveLogScope scope = GaltaVan.Diagnostics.Logger.LogScope(Log, "BrowseApplication"))
            {
                if (!this.CanStartSession(usedView))
                {
                    Log.Error("Cannot start a new session.");
                    return; // Already an active session we cannot change
                }

                using (ProfileApplicationDialog settings = new ProfileApplicationDialog(GaltaVan.Profiler.ProfilingType.Standard))
                {
                    settings.Text = "Profile Application";
                    settings.Running = false;
                    settings.Application = this;
                    settings.Context = this.HelpProvider;
                    if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                    {
                        IMainPresenter resultView = this.GetResultView(usedView);
                        GaltaVan.Profiler.SessionSettings sessionSettings = settings.Settings;
                        GaltaVan.Profiler.ActiveSession session;
                        // CreateSession runs under the presenter lock; the folder update and
                        // notification below run after it is released.
                        using (resultView.Operations.PresenterLock())
                        {
                            session = this.CreateSession(
                                settings.Project,
                                settings.StartInfo,
                                settings.Settings,
                                settings.DataCollectionRules,
                                resultView.Presenter,
                                this.GetLoadSymbols(sessionSettings));
                        }
                        try
                        {
                            // Remembering the program folder is best-effort: any exception from
                            // GetDirectoryName or the setter is ignored.
                            try
                            {
                                AppPaths.ApplicationDirectory = System.IO.Path.GetDirectoryName(session.StartInfo.ProgramPath);
                            }
                            catch
                            {
                            }
                            resultView.NewSessionCreated();
                        }
                        finally
                        {
                            // The local session reference is released whether or not
                            // NewSessionCreated throws.
                            session.Release();
                        }
                    }
                }
            }
        }

        private bool GetLoadSymbols(GaltaVan.Profiler.SessionSettings settings)
        {
            // Always yields true, and VisualStudioProject yields true only when CanShowSource is
            // set; every other choice yields false. Example: VisualStudioProject with
            // CanShowSource false gives false.
            bool loadSymbols = settings.LoadSymbols == GaltaVan.Profiler.SymbolLoad.Always;
            if (this.CanShowSource && settings.LoadSymbols == GaltaVan.Profiler.SymbolLoad.VisualStudioProject)
                loadSymbols = true;

            return loadSymbols;
        }

        public override void RunProfilingWizard(j.ComparisonOptions usedView, GaltaVan.Profiler.ProfilingType type, string formText)
        {
            // The log scope is disposed in an explicit finally, which also covers the early return
            // when no session can be started.
            GaltaVan.Diagnostics.Logger.ActiveLogScope scope = GaltaVan.Diagnostics.Logger.LogScope(
                    Log, "StartProfilingWizard");
            try
            {
                if (!this.CanStartSession(usedView))
                {
                    Log.Error("Cannot start a new session.");
                    return; // Already an active session we cannot change
                }

                using (ProfileApplicationDialog settings = new ProfileApplicationDialog(type))
                {
                    settings.Text = formText;
                    settings.Running = false;
                    settings.Application = this;
                    settings.Context = this.HelpProvider;
                    if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                    {
                        // Instead of calling CreateSession directly, this path builds an options
                        // object from the dialog and hands creation to StartProfiler.
                        GaltaVan.Profiler.SessionSettings sessionSettings = settings.Settings;
                        usedView = this.GetResultView(usedView);
                        this.StartProfiler(usedView,
                            settings.StartInfo, new j.StartProfilerOptions
                            {
                                Project = settings.Project,
                                Settings = sessionSettings,
                                Groups = settings.DataCollectionRules,
                                LoadSymbols = this.GetLoadSymbols(sessionSettings)
                            });
                    }
                }
            }
            finally
            {
                scope.Dispose();
            }
        }

        public override void ProfileWindowsStoreApp(j.ComparisonOptions usedView)
        {
            // Runs the shared wizard with the Windows Store profiling type and its window title.
            this.RunProfilingWizard(usedView, GaltaVan.Profiler.ProfilingType.WindowsStore, "Profile Windows Store App");
        }

        public override void ProfileAspNet(j.ComparisonOptions usedView)
        {
            if (!this.CanStartSession(usedView))
                return; // Already an active session we cannot change

            using (ProfileApplicationDialog settings = new ProfileApplicationDialog(GaltaVan.Profiler.ProfilingType.AspNet))
            {
                settings.Text = "Profile ASP.NET";
                settings.Running = false;
                settings.Application = this;
                settings.Context = this.HelpProvider;
                if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    // Same locked create, notify and release sequence as ProfileApplication, but
                    // without recording the program folder.
                    IMainPresenter resultView = this.GetResultView(usedView);
                    GaltaVan.Profiler.SessionSettings sessionSettings = settings.Settings;
                    GaltaVan.Profiler.ActiveSession session;
                    using (resultView.Operations.PresenterLock())
                    {
                        session = this.CreateSession(
                            settings.Project,
                            settings.StartInfo,
                            settings.Settings,
                            settings.DataCollectionRules,
                            resultView.Presenter,
                            this.GetLoadSymbols(sessionSettings));
                    }
                    try
                    {
                        resultView.NewSessionCreated();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        public override void StartProfiling(j.ComparisonOptions usedView, j.SettingsEditor settingsEditor)
        {
            if (!this.CanStartSession(usedView))
                return; // Already an active session we cannot change

            GaltaVan.Profiler.SessionSettings guideSettings = this.DefaultSettings.Clone();
            settingsEditor.ApplyToSettings(guideSettings);

            using (ProfileApplicationDialog settings = new ProfileApplicationDialog(GaltaVan.Profiler.ProfilingType.None))
            {
                // Process runner, attach and ASP.NET types are always offered; the others are
                // added only when the application or edition allows them. Example: with only
                // CanProfileSilverlight true and no service support, the flags are the three base
                // types plus Silverlight.
                j.ProfilerFlags enabledAppTypes = j.ProfilerFlags.ProcessRunner |
                        j.ProfilerFlags.AttachToProcess |
                        j.ProfilerFlags.AspNetWeb;

                if (this.CanProfileWinStore)
                    enabledAppTypes |= j.ProfilerFlags.WinStoreApp;
                if (this.CanProfileWpfBrowserApp)
                    enabledAppTypes |= j.ProfilerFlags.WpfBrowserApp;
                if (this.CanProfileSilverlight)
                    enabledAppTypes |= j.ProfilerFlags.Silverlight;
                // ServiceInProcess needs both the editor's support and the Enterprise edition.
                if (settingsEditor.SupportsServiceInProcess() && GaltaVan.Profiler.ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Enterprise)
                    enabledAppTypes |= j.ProfilerFlags.ServiceInProcess;
                if (this.IsVisualStudio)
                    enabledAppTypes |= j.ProfilerFlags.VisualStudioProject;
                settings.Text = "Start Profiling";
                settings.Running = false;
                settings.Application = this;
                settings.Context = this.HelpProvider;
                // The dialog is locked to the allowed types, and its session name field carries an
                // instruction to pick the process type before the guide runs.
                settings.IsLocked = true;
                settings.Flags = enabledAppTypes;
                settings.SessionName = "Select the type of process you want to start before running the guide.";
                if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    usedView = this.GetResultView(usedView);
                    GaltaVan.Profiler.SessionSettings sessionSettings = settings.Settings;
                    j.StartProfilerOptions options = new j.StartProfilerOptions() { Project = settings.Project, Settings = sessionSettings, Groups = settings.DataCollectionRules, LoadSymbols = this.GetLoadSymbols(sessionSettings) };
                    // The editor and the session-changed handler are installed before
                    // StartProfiler, so they are in place when the new session reaches the view.
                    this.currentGuideAppType = settingsEditor;
                    usedView.AddSessionChangedHandler(new System.EventHandler(this.GuideApplicationTypeView_SessionChanged));
                    this.StartProfiler(usedView, settings.StartInfo, options);
                }
            }
        }

        public override void StartProfiler(j.ComparisonOptions usedView, GaltaVan.Profiler.ProfileProcessStartInfo startInfo, j.StartProfilerOptions options)
        {
            // Null options mean default symbol loading and no project, settings, rules or starter.
            if (options == null)
                options = new j.StartProfilerOptions() { LoadSymbols = this.GetLoadSymbols(this.DefaultSettings) };

            GaltaVan.Profiler.SessionSettings settings = options.Settings;
            GaltaVan.Profiler.Memory.DataCollectionRuleCollection groups = options.Groups;

            GaltaVan.Profiler.ProfilerProject project = options.Project;
            // With a project, missing settings come from a clone of the project settings and
            // missing rules from the project. Without one, DefaultSettings and the default rules
            // are used as they are, without cloning.
            if (project != null)
            {
                if (settings == null)
                    settings = project.Settings.Clone();
                if (groups == null)
                    groups = project.InstanceDataCollectionRules;
            }
            else
            {
                if (settings == null)
                    settings = this.DefaultSettings;
                if (groups == null)
                    groups = this.DefaultInstanceDataCollectionRules;
            }

            // Precondition: usedView is non-null and implements IMainPresenter. Callers in this
            // class resolve it with GetResultView first.
            IMainPresenter view = (IMainPresenter)usedView;

            GaltaVan.Profiler.ActiveSession session;
            using (view.Operations.PresenterLock())
            {
                session = this.CreateSession(project, startInfo,
                    settings, groups,
                    usedView.GetPresenter(), options.LoadSymbols);
            }

            // The starter is assigned after creation and outside the presenter lock; it is null
            // when the options did not set one.
            session.ProcessStarter = options.Starter;

            try
            {
                usedView.NewSessionCreated();
            }
            finally
            {
                session.Release();
            }
        }

        private bool CheckAdminAccess(string aspNetMessage, string message)
        {
            // Checks the Administrator role of the current Windows identity; under UAC a
            // non-elevated process is not in that role.
            System.Security.Principal.WindowsPrincipal principal =
                new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
            if (!principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
            {
                string displayMessage;
                // Where UAC is supported, the first message is shown, which includes the Run as
                // administrator hint.
                if (ElevationInfo.IsUacSupported())
                    displayMessage = aspNetMessage;
                else
                    displayMessage = message;

                System.Windows.Forms.MessageBox.Show(
                    this.TopLevelWindow,
                    displayMessage,
                    ".NET Memory Profiler");
                return false;
            }

            return true;
        }

        public override bool CheckCanProfileProcess(GaltaVan.Profiler.ProfileProcessStartInfo startInfo)
        {
            // Only ASP.NET and Windows service profiling require administrator rights; every other
            // profiling type passes.
            switch (startInfo.ProfilingType)
            {
                case GaltaVan.Profiler.ProfilingType.AspNet:
                    {
                        string elevatedMessage = @"To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.";
                        string message = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account.";
                        if (!this.CheckAdminAccess(elevatedMessage, message))
                            return false;
                    }
                    break;
                case GaltaVan.Profiler.ProfilingType.WindowsService:
                    {
                        string elevatedMessage = @"To profile a Windows service, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.";
                        string message = @"To profile a Windows service, you must run .NET Memory Profiler in the context of an administrator account.";
                        if (!this.CheckAdminAccess(elevatedMessage, message))
                            return false;
                    }
                    break;
            }

            return true;
        }

        public override void ProfileWindowsService(j.ComparisonOptions usedView)
        {
            if (!this.CanStartSession(usedView))
                return; // Already an active session we cannot change

            using (ProfileApplicationDialog settings = new ProfileApplicationDialog(GaltaVan.Profiler.ProfilingType.WindowsService))
            {
                settings.Text = "Profile Windows Service";
                settings.Running = false;
                settings.Application = this;
                settings.Context = this.HelpProvider;
                if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    // Same locked create, notify and release sequence as ProfileAspNet, using the
                    // Windows service profiling type.
                    IMainPresenter resultView = this.GetResultView(usedView);
                    GaltaVan.Profiler.SessionSettings sessionSettings = settings.Settings;
                    GaltaVan.Profiler.ActiveSession session;
                    using (resultView.Operations.PresenterLock())
                    {
                        session = this.CreateSession(
                            settings.Project,
                            settings.StartInfo,
                            settings.Settings,
                            settings.DataCollectionRules,
                            resultView.Presenter,
                            this.GetLoadSymbols(sessionSettings));
                    }
                    try
                    {
                        resultView.NewSessionCreated();
                    }
                    finally
                    {
                        session.Release();
                    }
                }
            }
        }

        public override void LaunchFromProject(GaltaVan.Profiler.ProfilerProject project, j.ComparisonOptions usedView)
        {
            if (project == null)
                throw new System.ArgumentNullException("project");

            if (!this.CanStartSession(usedView))
                return; // Already an active session we cannot change

            IMainPresenter result = this.GetResultView(usedView);
            GaltaVan.Profiler.ProfileProcessStartInfo startInfo = project.StartInfo;

            // Visual Studio project types cannot be launched from a project here, so the user is
            // warned and no session starts.
            if (startInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.VisualStudioAspNetProject ||
                startInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.VisualStudioProject)
            {
                System.Windows.Forms.MessageBox.Show(
                    this.TopLevelWindow,
                    "Cannot start profiling since the Visual Studio project to launch cannot be resolved.",
                    ".NET Memory Profiler",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            GaltaVan.Profiler.ActiveSession session;
            using (result.Operations.PresenterLock())
            {
                // Null settings and rules are passed on to CreateSession, while symbol loading
                // follows the project's own settings.
                session = this.CreateSession(project, startInfo, (GaltaVan.Profiler.SessionSettings)null, (GaltaVan.Profiler.Memory.DataCollectionRuleCollection)null,
                    result.Presenter, this.GetLoadSymbols(project.Settings));
            }
            try
            {
                result.NewSessionCreated();
            }
            finally
            {
                session.Release();
            }
        }

        public void StartProfilingProcess(GaltaVan.Profiler.ProfileProcessStartInfo startInfo, j.ComparisonOptions usedView)
        {
            if (startInfo == null)
                throw new System.ArgumentNullException("startInfo");

            if (!this.CanStartSession(usedView))
                return; // Already an active session we cannot change

            IMainPresenter result = this.GetResultView(usedView);
            GaltaVan.Profiler.ActiveSession session;
            using (result.Operations.PresenterLock())
            {
                // No project, settings or rules are given, and symbol loading follows
                // DefaultSettings.
                session = this.CreateSession((GaltaVan.Profiler.ProfilerProject)null, startInfo, (GaltaVan.Profiler.SessionSettings)null, (GaltaVan.Profiler.Memory.DataCollectionRuleCollection)null,
                    result.Presenter, this.GetLoadSymbols(this.DefaultSettings));
            }
            try
            {
                result.NewSessionCreated();
            }
            finally
            {
                session.Release();
            }
        }

        public override void CollectSnapshot(j.ComparisonOptions view, string description, GaltaVan.Profiler.SnapshotCollection snapshotOptions)
        {
            // A view with no active presenter, or whose primary session is not a running
            // ActiveSession, is ignored.
            IMainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return;
            }

            GaltaVan.Profiler.ActiveSession session = presenter.Presenter.PrimarySession as GaltaVan.Profiler.ActiveSession;
            if (session == null || session.State != GaltaVan.Profiler.ActiveSessionState.Running)
                return;

            // Description and options go to CollectSnapshotFor with SnapshotKind.Peak as the
            // progress kind; CollectSnapshotFor throws if the presenter's Session is not an
            // ActiveSession.
            this.CollectSnapshotFor(presenter, description, snapshotOptions, SnapshotKind.Peak);
        }

        /// <summary>
        /// Used by the top-level Full and Gen0 commands, which always pass a null view.
        /// </summary>
        private void CollectSnapshot(j.ComparisonOptions view, GaltaVan.Profiler.SnapshotCollection snapshotOptions)
        {
            IMainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return;
            }

            GaltaVan.Profiler.ActiveSession session = presenter.Presenter.PrimarySession as GaltaVan.Profiler.ActiveSession;
            if (session == null || session.State != GaltaVan.Profiler.ActiveSessionState.Running)
                return;

            // For Live profiling the command stops collection instead of taking a snapshot; other
            // types ask the base class through RequestSnapshot.
            if (session.StartInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.Live)
            {
                this.StopCollection(view, false);
                return;
            }
            else
            {
                base.RequestSnapshot((j.ComparisonOptions)presenter, snapshotOptions);
            }
        }

        public override bool CanCollectSnapshot(j.ComparisonOptions view, GaltaVan.Profiler.SnapshotCollection snapshotOptions)
        {
            IMainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return false;
            }

            // True only when the primary session is active, accepts these options and is not busy.
            if (presenter.Presenter.PrimarySession is GaltaVan.Profiler.ActiveSession session &&
                session.CanCollectSnapshot(snapshotOptions) &&
                !session.IsBusy)
                return true;

            return false;
        }

        public override bool HasPeakSnapshot(j.ComparisonOptions view)
        {
            IMainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return false;
            }

            // All five conditions must hold: an active session, peak tracking turned on, a peak
            // snapshot present, that snapshot not yet collected, and the session running.
            if (presenter.Presenter.PrimarySession is GaltaVan.Profiler.ActiveSession session &&
                session.Settings.TrackPeakMemory &&
                session.PeakSnapshot != null &&
                !session.IsPeakSnapshotCollected &&
                session.State == GaltaVan.Profiler.ActiveSessionState.Running)
                return true;

            return false;
        }

        public override void CollectPeakSnapshot(j.ComparisonOptions view)
        {
            IMainPresenter presenter = this.FindActivePresenter(view);
            if (presenter == null)
            {
                return;
            }

            GaltaVan.Profiler.ActiveSession session = presenter.Presenter.PrimarySession as GaltaVan.Profiler.ActiveSession;
            if (session == null || session.State != GaltaVan.Profiler.ActiveSessionState.Running)
                return;

            // CollectPeakSnapshotFor repeats the running check against the presenter's Session
            // before starting the collection.
            this.CollectPeakSnapshotFor(presenter, SnapshotKind.Peak);
        }

        public override bool ValidateAttachTo(bool openDump64Bit, bool attachTo64Bit)
        {
            // A 64-bit dump on a 32-bit OS is refused before any prompt.
            if (openDump64Bit && !GaltaVan.Diagnostics.ProcessInfo.Is64BitOS)
            {
                System.Windows.Forms.MessageBox.Show(
                    this.TopLevelWindow,
                    "Cannot open a 64-bit memory dump file on a 32-bit OS.",
                    ".NET Memory Profiler",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            // When attachTo64Bit is true but openDump64Bit is false, the user must confirm; any
            // answer other than Yes returns false.
            if (attachTo64Bit && !openDump64Bit)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                    this.TopLevelWindow,
                    "The selected memory dump file is a 64-bit memory dump of a 32-bit process. To successfully import the file, Debugging Tools for Windows v6.10.3.233 or later must be installed and the process in the memory dump must not be marked as LARGEADDRESSAWARE.\r\n\r\n" +
                    "It is recommended that 32-bit dump files are used to import memory dumps of 32-bit processes. Do you want to continue importing this memory dump file?",
                    ".NET Memory Profiler",
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                if (result != System.Windows.Forms.DialogResult.Yes)
                    return false;
            }

            string path;
            // The configured folder for the requested bitness is tried first, and if it validates
            // it is accepted without being stored again.
            if (openDump64Bit)
                path = GaltaVan.Profiler.ProfilerFolders.DbgEng64Folder;
            else
                path = GaltaVan.Profiler.ProfilerFolders.DbgEngFolder;

            if (path != null && GaltaVan.Diagnostics.DebuggingTools.ValidateDbgEngFolder(path, openDump64Bit))
                return true;

            // Otherwise the tools are searched for. If none are found, DebuggingToolsDialog asks
            // the user, and on OK the path is read back from DbgEngFolder.
            path = GaltaVan.Diagnostics.DebuggingTools.LocateDebuggingTools(openDump64Bit);
            if (path == null)
            {
                using (DebuggingToolsDialog dlg = new DebuggingToolsDialog(openDump64Bit))
                {
                    if (dlg.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                        path = GaltaVan.Profiler.ProfilerFolders.DbgEngFolder;
                }
            }

            // A path that validates is saved to the folder property matching openDump64Bit.
            // Example: openDump64Bit true, no configured 64-bit folder, and a search that finds a
            // valid folder stores it in DbgEng64Folder and returns true.
            if (path != null && GaltaVan.Diagnostics.DebuggingTools.ValidateDbgEngFolder(path, openDump64Bit))
            {
                if (openDump64Bit)
                    GaltaVan.Profiler.ProfilerFolders.DbgEng64Folder = path;
                else
                    GaltaVan.Profiler.ProfilerFolders.DbgEngFolder = path;
                return true;
            }

            return false;
        }

        public override GaltaVan.Profiler.ProfilerProject NewProject()
        {
            using (ProfileApplicationDialog settings = new ProfileApplicationDialog(GaltaVan.Profiler.ProfilingType.None))
            {
                settings.Text = "New Profiler Project";
                // Running is true here, while the session starters set it false.
                settings.Running = true;
                settings.Application = this;
                settings.Context = this.HelpProvider;
                if (settings.ShowDialog(this.TopLevelWindow) == System.Windows.Forms.DialogResult.OK)
                {
                    // The new project is shown in the projects window; the method returns null on
                    // every path.
                    this.CreateProject(settings.StartInfo, settings.Settings, settings.DataCollectionRules);
                    this.ShowProjectsWindow();
                }
            }
            return null;
        }

        public override void ShowSessionSettings(GaltaVan.Profiler.SessionSettings settings, GaltaVan.Profiler.Memory.DataCollectionRuleCollection groups)
        {
            using (ProjectSettingsDialog ctrl = new ProjectSettingsDialog())
            {
                ctrl.Title = "Session Settings";
                ctrl.PageSet = DisplayMode.Descending;
                // The dialog receives the caller's settings and rules objects directly, and its
                // result is not checked.
                ctrl.Settings = settings;
                ctrl.InstanceDataCollectionRules = groups;
                ctrl.Context = this.HelpProvider;
                ctrl.ShowDialog(this.TopLevelWindow);
            }
        }

        private IMainPresenter GetResultView(j.ComparisonOptions usedView)
        {
            // A null view means a new view when one can be created, otherwise the primary view.
            // Example: CanCreateView false and PrimaryView null lead to the exception below.
            if (usedView == null)
            {
                if (this.CanCreateView)
                    usedView = this.CreateView();
                else
                    usedView = this.PrimaryView;
            }

            if (usedView == null || !usedView.GetPresenter().CanChangePrimarySession)
                throw new System.InvalidOperationException("Cannot currently open a session.");

            return (IMainPresenter)usedView;
        }

        public override bool CanStartSession(j.ComparisonOptions usedView)
        {
            // Mirrors GetResultView without creating anything. A null view with CanCreateView set
            // is enough; otherwise the given or primary view must have a presenter that can change
            // its primary session.
            if (usedView == null)
            {
                if (this.CanCreateView)
                    return true;
                usedView = this.PrimaryView;
            }

            return usedView != null && usedView.GetPresenter() != null && usedView.GetPresenter().CanChangePrimarySession;
        }

        public override void RenameSnapshot(GaltaVan.Profiler.SnapshotHeader header)
        {
            if (header != null)
            {
                using (SnapshotRenameDialog dialog = new SnapshotRenameDialog())
                {
                    dialog.Description = header.Name;
                    dialog.InstanceDataSize = header.InstanceDataSize;
                    // A null header is ignored, and only OK renames the header and refreshes the
                    // UI.
                    dialog.UpdateDefault = false;
                    if (this.ShowModalDialog(dialog) == System.Windows.Forms.DialogResult.OK)
                    {
                        header.Name = dialog.Description;
                        this.UpdateUI();
                    }
                }
            }
        }

        public override void ShowObjectDialog(object session)
        {
            using (ObjectDialog form = new ObjectDialog(session))
            {
                _ = this.ShowModalDialog(form);
            }
        }

        public override void ShowDetailsDialog(object session)
        {
            using (DetailsDialog form = new DetailsDialog(session))
            {
                _ = this.ShowModalDialog(form);
            }
        }

        public void OpenManual()
        {
            string manualPath = GaltaVan.Profiler.ProfilerFolders.GetProfilerBasePath();
            manualPath = System.IO.Path.Combine(manualPath, "NET Memory Profiler.pdf");
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(manualPath, "");
            // Shell execution lets Windows open the PDF with its registered viewer. A
            // Win32Exception, as when the file or an associated application is missing, is
            // ignored.
            startInfo.UseShellExecute = true;
            try
            {
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }

        /// <summary>
        /// RunStartup calls this whenever configuration errors were requested; its body is empty.
        /// </summary>
        public void FinishStartup()
        {
        }

        /// <summary>
        /// File logging is always on and takes GaltaVan* loggers at Info and above. Console and
        /// debug targets are added only when requested.
        /// </summary>
        public static void ConfigureLogging(bool useConsole, bool useDebugOutput, string logFolder)
        {
            // LoggerManager is initialized before the NLog configuration is built and applied.
            GaltaVan.Diagnostics.LoggerManager.Init();
            NLog.Config.LoggingConfiguration config = new NLog.Config.LoggingConfiguration();
            NLog.Targets.FileTarget fileTarget = new NLog.Targets.FileTarget();
            config.AddTarget("appDataFile", fileTarget);

            NLog.Targets.ColoredConsoleTarget consoleTarget = null;
            if (useConsole)
            {
                consoleTarget = new NLog.Targets.ColoredConsoleTarget();
                config.AddTarget("stdColoredConsole", consoleTarget);
            }

            NLog.Targets.TargetWithLayout debugTarget = null;
            if (useDebugOutput)
            {
                debugTarget = new NLog.Targets.ConsoleTarget();
                config.AddTarget("dbgStringTarget", debugTarget);
            }
            else
            {
                // Without debug output a NullTarget fills the variable, but it is not added to the
                // configuration and gets no rule.
                debugTarget = new NLog.Targets.NullTarget();
            }

            // A null or empty logFolder selects the default path under local application data,
            // which NLog expands at run time.
            if (logFolder == null || logFolder.Length == 0)
                fileTarget.FileName = "${specialfolder:folder=LocalApplicationData}\\ProfilerVendor\\MemProfiler4\\Logs\\ProfilerClientLog.txt";
            else
                fileTarget.FileName = System.IO.Path.Combine(logFolder, "ProfilerClientLog.txt");

            // Each start deletes the previous log, and the file stays open between writes.
            fileTarget.DeleteOldFileOnStartup = true;
            fileTarget.KeepFileOpen = true;
            fileTarget.Layout = "${longdate}|${threadid}|${level:uppercase=true}|${logger}|${message}${fullexception}";
            if (useConsole)
                consoleTarget.Layout = "${message}";
            if (useDebugOutput)
                debugTarget.Layout = "${logger}|${message}";

            if (useConsole)
            {
                // The console receives only the logger named $Standard at Info or above.
                NLog.Config.LoggingRule standardRule = new NLog.Config.LoggingRule("$Standard", NLog.LogLevel.Info, consoleTarget);
                config.LoggingRules.Add(standardRule);
            }

            if (useDebugOutput)
            {
                // The debug target receives loggers whose names start with $Performance, at Info
                // or above.
                NLog.Config.LoggingRule performanceRule = new NLog.Config.LoggingRule("$Performance*", NLog.LogLevel.Info, debugTarget);
                config.LoggingRules.Add(performanceRule);
            }

            NLog.Config.LoggingRule fileRule = new NLog.Config.LoggingRule("GaltaVan*", NLog.LogLevel.Info, fileTarget);
            config.LoggingRules.Add(fileRule);
            // Assigning Configuration last activates all targets and rules together.
            NLog.LogManager.Configuration = config;
        }

        private void TopLevel_CollectSnapshotCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            // Passes a null view, leaving the choice of presenter to FindActivePresenter, and
            // marks the command as handled.
            this.CollectSnapshot((j.ComparisonOptions)null, GaltaVan.Profiler.SnapshotCollection.Full);
            e.Handled = true;
        }

        private void TopLevel_UpdateCollectSnapshotCommand(object sender, GaltaVan.UI.UpdateUICommandEventArgs e)
        {
            // The command stays disabled while no active presenter's session can take a full
            // snapshot.
            e.CommandUpdater.Enabled = this.CanCollectSnapshot((j.ComparisonOptions)null, GaltaVan.Profiler.SnapshotCollection.Full);
            e.Handled = true;
        }

        private void TopLevel_CollectGen0SnapshotCommand(object sender, GaltaVan.UI.ProcessUICommandEventArgs e)
        {
            // Same as the full snapshot command, but with Gen0 collection.
            this.CollectSnapshot((j.ComparisonOptions)null, GaltaVan.Profiler.SnapshotCollection.Gen0);
            e.Handled = true;
        }

        private void TopLevel_UpdateCollectGen0SnapshotCommand(object sender, GaltaVan.UI.UpdateUICommandEventArgs e)
        {
            // Enables the Gen0 command only when the session accepts Gen0 collection and is not
            // busy.
            e.CommandUpdater.Enabled = this.CanCollectSnapshot((j.ComparisonOptions)null, GaltaVan.Profiler.SnapshotCollection.Gen0);
            e.Handled = true;
        }
    }
}
