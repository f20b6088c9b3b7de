using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using GaltaVan.Metadata;
using GaltaVan.Collections;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.Remote;
using GaltaVan.Threading;
using GaltaVan.Profiler.Services;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The profiler application as the presenters see it: the host (standalone window, console or
    /// Visual Studio), its views and its services. There is one application per process; it is
    /// reached through <see cref="Current"/>.
    /// </summary>
    public abstract class ProfilerApplication
    {
        private static ProfilerApplication current;

        private readonly List<ProfilerProject> loadedProjects = new List<ProfilerProject>();
        private ProfilerProject activeProject;

        protected ProfilerApplication()
        {
            // The last application created is the current one.
            current = this;
        }

        /// <summary>
        /// The application of this process, or null before one is created.
        /// </summary>
        public static ProfilerApplication Current => current;

        public abstract event EventHandler CurrentViewChanged;

        public event EventHandler<ProfilerProjectEventArgs> ProjectLoaded;

        public event EventHandler<ProfilerProjectEventArgs> ProjectUnloaded;

        public event EventHandler ActiveProjectChanged;

        /// <summary>
        /// The loaded project that new sessions use, or null.
        /// </summary>
        public ProfilerProject ActiveProject
        {
            get { return this.activeProject; }
            set
            {
                if (this.activeProject != value)
                {
                    this.activeProject = value;
                    this.ActiveProjectChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The help of the host, or null when it has none.
        /// </summary>
        public IHelpProvider HelpProvider { get; protected set; }

        public abstract bool CanCreateView { get; }

        public abstract bool CanShowSource { get; }

        public abstract bool IsConsole { get; }

        public abstract bool IsVisualStudio { get; }

        /// <summary>
        /// The view that is the target of commands, or null when there is none.
        /// </summary>
        public abstract IProfilerMainPresenter CurrentView { get; set; }

        public abstract IProfilerMainPresenter PrimaryView { get; }

        public abstract IDecompilerService DecompilerService { get; }

        public abstract IDialogServices DialogServices { get; }

        public abstract IMessageBoxService MessageBoxService { get; }

        public abstract UserPreferences Preferences { get; }

        /// <summary>
        /// The settings of one part of the program (e.g. "Graph"), kept for the current user in
        /// the registry under the profiler's key.
        /// </summary>
        public ProfilerSettingsProvider GetSettingsProvider(string name)
        {
            return new ProfilerRegistrySettingsProvider(false, name);
        }

        /// <summary>
        /// The kinds of remote connection and the connections made through them.
        /// </summary>
        public abstract GaltaVan.Profiler.Remote.Client.RemoteProfilingManager RemoteProfilingManager { get; }

        /// <summary>
        /// The settings that a session started without a project gets.
        /// </summary>
        public abstract SessionSettings DefaultSettings { get; }

        /// <summary>
        /// The filters that apply to all sessions.
        /// </summary>
        public abstract FilterDefinitionCollection DefaultFilters { get; }

        /// <summary>
        /// Tells the session views that the stored filters have changed.
        /// </summary>
        public abstract void NotifyFiltersChanged();

        /// <summary>
        /// Lets the user edit the stored filters: the default ones, the session's and its projects'.
        /// </summary>
        public abstract void ManageFilters(ProfilerSession session);

        public abstract ProfilerApplicationViewModel ViewModel { get; }

        public abstract IProfilerMainPresenter CreateView();

        public ProfilerProject[] GetLoadedProjects()
        {
            return this.loadedProjects.ToArray();
        }

        /// <summary>
        /// Reads the project file, unless a project of that file is loaded already; then that
        /// project is returned.
        /// </summary>
        public ProfilerProject LoadProject(string filePath)
        {
            string fullPath = Path.GetFullPath(filePath);
            ProfilerProject project = this.loadedProjects.FirstOrDefault(p => string.Equals(p.FilePath, fullPath, StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                project = new ProfilerProject(fullPath);
                this.loadedProjects.Add(project);
                this.OnProjectLoaded(new ProfilerProjectEventArgs(project));
            }

            return project;
        }

        /// <summary>
        /// An unloaded project stops being the active one.
        /// </summary>
        public void UnloadProject(ProfilerProject project)
        {
            if (!this.loadedProjects.Remove(project))
                return;

            if (this.ActiveProject == project)
                this.ActiveProject = null;

            this.OnProjectUnloaded(new ProfilerProjectEventArgs(project));
        }

        /// <summary>
        /// Asks whether the changes of a modified project are saved. False when the user
        /// cancels; then the caller goes no further.
        /// </summary>
        public bool PromptSaveProject(ProfilerProject project)
        {
            if (!project.IsModified)
                return true;

            MessageResult result = this.MessageBoxService.ShowMessage(
                string.Format("Do you want to save the changes to the project '{0}'?", project.Name),
                global::GaltaVan.NetMemProfiler.Application.DependencyConfig.MainWindowTitle, MessageButton.YesNoCancel, MessageIcon.Question);
            if (result == MessageResult.Cancel)
                return false;

            if (result == MessageResult.Yes)
                project.Save(project.FilePath);

            return true;
        }

        /// <summary>
        /// PromptSaveProject for every loaded project, until the user cancels.
        /// </summary>
        public bool PromptSaveProjects()
        {
            return this.loadedProjects.ToArray().All(this.PromptSaveProject);
        }

        protected virtual void OnProjectLoaded(ProfilerProjectEventArgs e)
        {
            this.ProjectLoaded?.Invoke(this, e);
        }

        protected virtual void OnProjectUnloaded(ProfilerProjectEventArgs e)
        {
            this.ProjectUnloaded?.Invoke(this, e);
        }

        /// <summary>
        /// The open session views, in the order they were created.
        /// </summary>
        public abstract IProfilerMainPresenter[] GetAllPresenters();

        public abstract Task<IProfilerMainPresenter> CreateSessionPresenterAsync(CancellationToken cancellationToken);

        public abstract void ResetLayout();

        public abstract void ShowSourceDocument(string documentName, int sourceLine);

        public abstract void ShowSource(string sourceCode, SyntaxLanguage language);

        public abstract void StartProfilerUI();

        /// <summary>
        /// Shows the profiler's options.
        /// </summary>
        public abstract void ShowOptions();

        /// <summary>
        /// Asks for the process and settings of a new project in the wizard, saves it and loads it.
        /// </summary>
        public abstract void RunProjectWizard();

        /// <summary>
        /// Shows the settings editor for settings that are not yet part of a project or session (the
        /// profiling wizard's); the edits are made in the given objects.
        /// </summary>
        public abstract void ShowPropertyPages(SessionSettings settings, GaltaVan.Profiler.Memory.DataCollectionRuleCollection collectionRules,
            GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage realTimeLayouts);

        public abstract void UpdateUI();

        /// <summary>
        /// Creates a session that profiles the processes started from startInfos on this machine;
        /// the session joins comparison.
        /// </summary>
        public abstract ActiveSession CreateLocalSession(ProfilerProject project, IList<ProfileProcessStartInfo> startInfos,
            SessionSettings settings, RealTimeLayoutsStorage realTimeLayouts, DataCollectionRuleCollection dataCollectionRules,
            ProfilerComparison comparison, bool loadSymbols, IPropertiesProvider configProperties = null);

        /// <summary>
        /// Creates a session run by the profiling agent that connectionInfo names.
        /// </summary>
        public ActiveSession CreateLocalSession(ProfilerProject project, ProfileProcessStartInfo startInfo,
            SessionSettings settings, RealTimeLayoutsStorage realTimeLayouts, DataCollectionRuleCollection dataCollectionRules,
            ProfilerComparison comparison, bool loadSymbols, IPropertiesProvider configProperties = null)
        {
            return this.CreateLocalSession(project, new[] { startInfo }, settings, realTimeLayouts, dataCollectionRules,
                comparison, loadSymbols, configProperties);
        }

        public abstract Task<ActiveSession> CreateRemoteSessionAsync(RemoteAgentConnectionInfo connectionInfo,
            IRemoteProfilingCredentialsProvider credentialsProvider, ProfilerProject project, IList<ProfileProcessStartInfo> startInfos,
            SessionSettings settings, RealTimeLayoutsStorage realTimeLayouts, DataCollectionRuleCollection dataCollectionRules,
            ProfilerComparison comparison, IPropertiesProvider configProperties, OpInfoToken opInfo);

        public abstract Task OpenSessionAsync(IProfilerMainPresenter presenter, string fileName);

        public abstract Task OpenSessionAsync(IProfilerMainPresenter presenter, SessionFileHeader sessionFile);

        public abstract Task BrowseAndOpenSessionAsync(IProfilerMainPresenter presenter);

        public abstract bool CanCreateSession(IProfilerMainPresenter presenter);

        public abstract void LaunchFromProject(ProfilerProject project, IProfilerMainPresenter presenter);

        public abstract bool CheckCanProfileProcess(ProfileProcessStartInfo startInfo);

        public abstract bool CanStartProfiling(IProfilerMainPresenter presenter, ProfilingType profilingType);

        /// <summary>
        /// Shows the profiling wizard, opened at <paramref name="profilingType"/> (None lets the
        /// user choose it), and starts profiling what it defines in a view that can take it.
        /// </summary>
        public abstract Task StartProfilingWizardAsync(IProfilerMainPresenter presenter, ProfilingType profilingType, string title = null);

        /// <summary>
        /// Starts profiling a process chosen in the wizard with the settings the guide needs, and
        /// runs the guide in the session's view.
        /// </summary>
        public abstract Task StartGuidedProfilingAsync(IProfilerMainPresenter presenter, GaltaVan.NetMemProfiler.Guides.IProfilerGuide guide);

        public abstract bool CanCollectPeakSnapshot(IProfilerMainPresenter presenter);

        public abstract void CollectPeakSnapshot(IProfilerMainPresenter presenter);

        /// <summary>
        /// The session views whose session profiles the process with the OS process id.
        /// </summary>
        public abstract IProfilerMainPresenter[] FindPresentersForProcess(int processId);

        /// <summary>
        /// The snapshot collected while a debugger stopped the process, or null.
        /// </summary>
        public abstract ProcessSnapshotHeader GetDebugSnapshot(ActiveSession session, int processId);

        public abstract void InvalidateDebugSnapshots();

        /// <summary>
        /// Collects a snapshot of snapshotProcesses (all processes when null) in the presenter's
        /// session.
        /// </summary>
        public abstract Task CollectSnapshotAsync(IProfilerMainPresenter presenter, string name,
            ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotCollection, bool isDebugSnapshot);

        public Task CollectSnapshotAsync(IProfilerMainPresenter presenter, SnapshotCollection snapshotCollection)
        {
            return this.CollectSnapshotAsync(presenter, null, snapshotCollection);
        }

        public Task CollectSnapshotAsync(IProfilerMainPresenter presenter, string name, SnapshotCollection snapshotCollection)
        {
            return this.CollectSnapshotAsync(presenter, name, null, snapshotCollection, false);
        }
    }
}
