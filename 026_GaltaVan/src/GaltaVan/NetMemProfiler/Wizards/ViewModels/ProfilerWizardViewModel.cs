/*
 * View models for a profiler wizard: a dialog shell holding pages and navigation commands, a page
 * for picking the profiling level, and a page for picking a WPF browser application. ProjectItem
 * wraps a project for display in lists. The page models are virtual-property DevExpress POCO
 * classes, where each protected On…Changed method runs after the property it is named for changes.
 * The browser-app page takes its first path from history, checks its fields, and builds start info
 * from the path. It runs an async file-existence check from OnExecutablePathChanged and
 * OnConnectionStateChanged, and each new check cancels the one still running.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class ProjectItem
    {
        internal ProjectItem(ProfilerProject project)
        {
            Project = project;
        }

        public ProfilerProject Project { get; private set; }

        public override string ToString()
        {
            // A null project is shown as "(none)", so a list entry can stand for having no
            // project.
            if (Project == null)
                return "(none)";
            else
                return Project.ToString();
        }
    }

    /// <summary>
    /// As a dialog it never blocks closing, because CanClose always returns true, and nothing runs
    /// on open or close.
    /// </summary>
    public class ProfilerWizardViewModel : ViewModelBase, IDialogViewModel
    {
        public ProfilerWizardViewModel()
            : base()
        {
            Caption = "Profiler wizard";
        }

        public virtual bool? DialogResult { get; protected internal set; }

        public virtual bool NextEnabled { get; protected internal set; }

        public virtual bool PreviousEnabled { get; protected internal set; }

        public virtual bool FinishEnabled { get; protected internal set; }

        public virtual string FinishText { get; protected internal set; }

        public virtual string Caption { get; protected internal set; }

        public virtual int SelectedPageIndex { get; protected internal set; }

        public virtual ObservableCollection<WizardPageViewModel> Pages { get; protected internal set; }

        public ICommand NextCommand { get; internal set; }

        public ICommand PreviousCommand { get; internal set; }

        public ICommand FinishCommand { get; internal set; }

        public virtual ICurrentWindowService CurrentWindowService { get { return null; } }

        public bool CanClose()
        {
            return true;
        }

        public void OnOpen()
        {
        }

        public void OnClosed()
        {
        }
    }

    public class ProfilingLevelViewModel : WizardPageViewModel
    {
        public ProfilingLevelViewModel()
            : base()
        {
            PageTitle = "Decide on profiling level";
            HelpTopic = "GaltaVan.NetMemProfiler.ProfilingLevelsSettings";

            // Sets Custom as the starting level, which also fills in its name and message through
            // OnProfilingLevelChanged.
            ProfilingLevel = GaltaVan.Profiler.ProfilingLevel.Custom;
        }

        public virtual ProfilingLevel ProfilingLevel { get; set; }

        public virtual string ProfilingLevelName { get; protected set; }

        public virtual string ProfilingLevelMessage { get; protected set; }

        /// <summary>
        /// The name is worked out again on every change. Custom gets a fixed prompt about Next and
        /// Finish, while every other level takes its text from PresentersCommon.
        /// </summary>
        protected void OnProfilingLevelChanged()
        {
            this.ProfilingLevelName = PresentersCommon.GetProfilingLevelName(ProfilingLevel);

            if (this.ProfilingLevel == ProfilingLevel.Custom)
            {
                this.ProfilingLevelMessage = "Use Next to define settings, or click Finish to accept default settings.";
            }
            else
            {
                this.ProfilingLevelMessage = PresentersCommon.GetProfilingLevelText(ProfilingLevel);
            }
        }
    }

    public class SelectBrowserAppViewModel : ProcessSelectionWizardPageViewModel
    {
        #region Instance Fields

        /// <summary>
        /// Holds the latest existence check so that it can be cancelled or reported through
        /// AppendAsyncOps.
        /// </summary>
        private AsyncOp fileExistsOp;

        /// <summary>
        /// Null means unknown or still being checked, true or false is the last finished result.
        /// </summary>
        private bool? fileExists;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// The constructor is protected, so instances come from Create. Passing null as the base's
        /// second argument is part of how this page is set up.
        /// </summary>
        protected SelectBrowserAppViewModel(RemoteProfilingManager remoteProfilingManager)
            : base(remoteProfilingManager, null)
        {
            StringHistory wpfBrowserAppsHistory = ProfilerHistories.WpfBrowserAppsHistory;
            this.BrowserAppPathItems = wpfBrowserAppsHistory.GetStrings(false);
            
            // A path is picked up from history only outside a project and only when the newest
            // history entry is not empty. Index 0 is taken as that newest entry.
            if (!this.IsProject && !wpfBrowserAppsHistory.MostRecentIsEmpty)
            {
                this.BrowserAppPath = this.BrowserAppPathItems[0];
            }

            PageTitle = "Specify the WPF browser application to profile";
        }

        #endregion

        #region Public Properties

        public static SelectBrowserAppViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            // ViewModelSource.Factory builds the POCO proxy, which raises change notifications for
            // the virtual properties and calls the On…Changed hooks.
            var f = global::DevExpress.Mvvm.POCO.ViewModelSource.Factory<RemoteProfilingManager, SelectBrowserAppViewModel>((rmp) => new SelectBrowserAppViewModel(rmp));
            return f(remoteProfilingManager);
        }
            


        public virtual string BrowserAppPath { get; set; }

        public virtual string[] BrowserAppPathItems { get; protected set; }

        #endregion

        #region Public Methods

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            // Returning null with no path tells the caller there is nothing to start.
            if (string.IsNullOrEmpty(BrowserAppPath))
                return null;

            return new ProfileProcessStartInfo(ProfilingType.WpfBrowserApplication, BrowserAppPath);
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            if (string.IsNullOrEmpty(BrowserAppPath))
                validator.AddError("BrowserAppPath", "Path to XAML browser app must be specified.", false, false);
        }

        public void BrowseBrowserApp()
        {
            string path = BrowseFile("Select WPF Browser App", BrowserAppPath, "WPF browser app (*.xbap)|*.xbap");

            // A null or empty result, such as from a cancelled dialog, keeps the current path.
            if (!string.IsNullOrEmpty(path))
                this.BrowserAppPath = path;
        }

        public bool CanBrowseExecutable()
        {
            // With an agent connection, browsing needs the remote file browser service. Without
            // one, it needs the local open-file dialog service.
            return (AgentConnection != null) ?
                (AgentConnector != null && AgentConnector.FileBrowserService != null) :
                (OpenFileDialogService != null);
        }

        #endregion

        #region Non-Public Members

        protected void OnExecutablePathChanged()
        {
            BeginUpdateFileExists(false);
        }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            // Nothing is added until the first check has been started.
            if (this.fileExistsOp != null)
                asyncOps.Add(this.fileExistsOp);
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // Passing true here means a path found not to exist is cleared after a connection
            // change.
            BeginUpdateFileExists(true);
        }


        private void BeginUpdateFileExists(bool clearIfNotExists)
        {
            // Cancelling first means only the newest check can write its result.
            if (fileExistsOp != null)
                fileExistsOp.Cancel();

            OpInfo newOp = new OpInfo();
            fileExistsOp = new AsyncOp(UpdateFileExistsAsync(clearIfNotExists, newOp.CancellationToken), newOp);
        }

        private async Task UpdateFileExistsAsync(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            // The state reads as unknown while the check is running.
            this.fileExists = null;
            
            bool? exists = await FileExists(BrowserAppPath, cancellationToken);

            // A check replaced while awaiting throws at this point, so it never overwrites the
            // newer state.
            cancellationToken.ThrowIfCancellationRequested();

            this.fileExists = exists;
            // Only a definite false clears the path, so an unknown (null) result keeps it.
            // Otherwise BrowserAppPath change is raised, so bindings and validation read the new
            // fileExists.
            if (clearIfNotExists && exists == false)
                this.BrowserAppPath = string.Empty;
            else
                RaisePropertyChanged(() => this.BrowserAppPath);
        }
        #endregion
    }
}
