/*
 * Backs the wizard page where the user names an executable, its arguments and its working
 * directory, and turns these into a ProfileProcessStartInfo through CreateStartInfo. Setting
 * ExecutablePath or WorkingDirectory starts a background existence check. Each new check cancels
 * the previous one and is stored in a field, so AppendAsyncOps can hand it to the base class.
 * ValidateCore reads the tri-state results those checks leave in fileExists and directoryExists. A
 * change of the agent connection reruns both checks with clearing enabled and refreshes the browse
 * commands, which use a remote browser or a local dialog depending on AgentConnection.
 */
#pragma warning disable IDE0018, IDE0062

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// ViewModel for the add executable wizard page.
    /// </summary>
    [POCOViewModel]
    public class SelectExecutablePageViewModel : ProcessSelectionWizardPageViewModel
    {
        /// <summary>
        /// Result of the latest executable check: reset to null when a check starts, then set to
        /// what FileExists returned, which may itself be null. ValidateCore reports false and null
        /// as different errors.
        /// </summary>
        private Nullable<bool> fileExists;
        /// <summary>
        /// Most recent executable check; each BeginUpdateFileExists call cancels it and replaces
        /// it.
        /// </summary>
        private AsyncOp fileExistsOp;
        /// <summary>
        /// Set once the arguments are edited; while it is false, a new executable path clears
        /// ProgramArguments.
        /// </summary>
        private bool cmdLineModified;
        /// <summary>
        /// Same tri-state rule as fileExists, for WorkingDirectory.
        /// </summary>
        private Nullable<bool> directoryExists;
        private AsyncOp directoryExistsOp;
        /// <summary>
        /// Set by OnWorkingDirectoryChanged; while it is false, a new executable path clears
        /// WorkingDirectory.
        /// </summary>
        private bool workingDirModified;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectExecutablePageViewModel"/> class.
        /// </summary>
        public SelectExecutablePageViewModel()
            : base(null, SyncContextEx.Current)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectExecutablePageViewModel"/> class.
        /// </summary>
        /// <param name="remoteProfilingManager">The remote profiling manager.</param>
        protected SelectExecutablePageViewModel(RemoteProfilingManager remoteProfilingManager)
            : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Specify executable to profile";

            this.ProgressViewModel = new BlockingProgressViewModel();

            // Starts from the user preference and may be narrowed just below.
            this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedExecutableProcesses;

            this.SelectProcessesVisible = true;
            // All is kept as the default only in the Professional edition; every other
            // edition falls back to FirstManaged.
            if (ProfilerSettings.Edition != ProfilerEdition.Professional && this.AllowedProcesses == AllowedProcess.All)
            {
                this.AllowedProcesses = AllowedProcess.FirstManaged;
            }

            // Init loads the history values and then clears the modified flags that those
            // assignments set through the change handlers.
            this.Init();
        }

        public static SelectExecutablePageViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            // The instance is built through ViewModelSource, so the generated POCO subclass
            // supplies change notification and calls the On...Changed handlers.
            var generator = ViewModelSource.Factory(
                (RemoteProfilingManager rmp) => new SelectExecutablePageViewModel(rmp));

            return generator(remoteProfilingManager);
        }

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            // With no path there is nothing to start, so callers get null instead of a start info.
            if (string.IsNullOrEmpty(this.ExecutablePath))
            {
                return null;
            }

            // Null arguments or a null working directory become empty strings in the start info.
            return new ProfileProcessStartInfo(ProfilingType.Application, this.ExecutablePath)
            {
                ProgramArguments = this.ProgramArguments ?? "",
                WorkingDirectory = this.WorkingDirectory ?? "",
                AllowedProcesses = this.AllowedProcesses,
                IsDotNetCore = this.ProfileAsNetCore
            };
        }

        public BlockingProgressViewModel ProgressViewModel { get; private set; }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);

            // Adds only checks that have been started; before the first property change, these
            // fields are null.
            if (this.fileExistsOp != null)
            {
                asyncOps.Add(this.fileExistsOp);
            }

            if (this.directoryExistsOp != null)
            {
                asyncOps.Add(this.directoryExistsOp);
            }
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);

            if (string.IsNullOrWhiteSpace(this.ExecutablePath))
            {
                // A whitespace-only path counts as missing here, although CreateStartInfo rejects
                // only null or empty.
                validator.AddError("ExecutablePath", "You must specify an executable to profile.", false, this.IsProject);
            }
            else if (this.fileExists == false)
            {
                // Only a path with a separator or a drive colon is reported missing. For example,
                // 'C:\app\x.exe' gives an error while a bare 'x.exe' does not.
                if (this.ExecutablePath.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0)
                {
                    validator.AddError("ExecutablePath", "The specified executable does not exist.", false, this.IsProject);
                }
                else
                {
                    // Don't validate names without extension or path - it might be on the path of the client machine (or on the server).
                }
            }
            else if (!this.fileExists.HasValue)
            {
                // fileExists is null while a check is still running or when FileExists could not
                // decide, so this error also shows until a pending check finishes.
                validator.AddError("ExecutablePath", "Failed to validate that the executable exists.", false, this.IsProject);
            }

            // An empty working directory is accepted without a check. Unlike the executable, a
            // missing directory is an error whatever its form.
            if (!string.IsNullOrEmpty(this.WorkingDirectory))
            {
                if (this.directoryExists == false)
                {
                    validator.AddError("WorkingDirectory", "The specified working directory does not exist.", false, false);
                }
                else if (!this.directoryExists.HasValue)
                {
                    validator.AddError("WorkingDirectory", "Failed to validate that the working directory exists.", false, false);
                }
            }
        }

        protected virtual IFolderBrowserDialogService FolderBrowserDialogService => null;

        #region Executable Path

        /// <summary>
        /// Gets or sets the path of executable to profile.
        /// </summary>
        public virtual string ExecutablePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether profile as .NET Core.
        /// </summary>
        public virtual bool ProfileAsNetCore { get; set; }

        /// <summary>
        /// Resets the values tied to the previous executable unless the user edited them,
        /// recomputes ExecutableDirectory, and starts a new check without clearing.
        /// </summary>
        protected virtual void OnExecutablePathChanged()
        {
            if (!this.workingDirModified)
            {
                this.WorkingDirectory = "";
            }

            if (!this.cmdLineModified)
            {
                this.ProgramArguments = "";
            }

            this.ExecutableDirectory = "";
            if (!string.IsNullOrEmpty(this.ExecutablePath))
            {
                try
                {
                    // GetDirectoryName throws on malformed paths; the exception is swallowed and
                    // ExecutableDirectory stays empty.
                    this.ExecutableDirectory = System.IO.Path.GetDirectoryName(this.ExecutablePath);
                }
                catch (Exception)
                {
                }
            }

            this.BeginUpdateFileExists(false);
        }

        protected virtual void OnWorkingDirectoryChanged()
        {
            // Every change marks the directory as edited, which stops OnExecutablePathChanged from
            // clearing it.
            this.workingDirModified = true;
            this.BeginUpdateDirectoryExists(false);
        }

        private void BeginUpdateFileExists(bool clearIfNotExists)
        {
            AsyncOp fileExistsOpPrev = this.fileExistsOp;
            if (fileExistsOpPrev != null)
            {
                // Cancels the older check so its late result cannot overwrite a newer one; the
                // cancelled task stops at ThrowIfCancellationRequested after its await.
                fileExistsOpPrev.Cancel();
            }

            var opInfo = new OpInfo();
            // The task is created with the token of the same OpInfo that is handed to the AsyncOp.
            var op = new AsyncOp(this.UpdateFileExistsAsync(clearIfNotExists, opInfo.CancellationToken), opInfo);
            this.fileExistsOp = op;
        }

        private async Task UpdateFileExistsAsync(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            this.fileExists = null;

            // ConfigureAwait(true) resumes on the captured context, so the field and property
            // updates below run there.
            Nullable<bool> fileExists = await this.FileExists(this.ExecutablePath, cancellationToken).ConfigureAwait(true);
            // A check superseded while awaiting leaves here without touching fileExists.
            cancellationToken.ThrowIfCancellationRequested();

            this.fileExists = fileExists;

            // Clearing is requested only after a connection change, so a path that does not exist
            // on the new target is erased. That assignment triggers OnExecutablePathChanged, which
            // starts another check.
            if (clearIfNotExists && fileExists == false)
            {
                this.ExecutablePath = string.Empty;
            }
            else
            {
                // Infers .NET Core from the file name. A path ending in dotnet.exe (any case) sets
                // ProfileAsNetCore and any other non-empty path clears it. A path ending in
                // iisexpress.exe (case-sensitive match) or an empty path leaves it unchanged.
                if (!string.IsNullOrEmpty(this.ExecutablePath) && !this.ExecutablePath.EndsWith("iisexpress.exe"))
                {
                    if (this.ExecutablePath.EndsWith("dotnet.exe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.ProfileAsNetCore = true;
                    }
                    else
                    {
                        this.ProfileAsNetCore = false;
                    }
                }
                
                // Raised even though the path itself is unchanged, so listeners of ExecutablePath
                // see the outcome of the check.
                this.RaisePropertyChanged("ExecutablePath");
            }
        }

        private void BeginUpdateDirectoryExists(bool clearIfNotExists)
        {
            // Same cancel-and-replace pattern as BeginUpdateFileExists, applied to
            // WorkingDirectory.
            AsyncOp directoryExistsOpPrev = this.directoryExistsOp;
            if (directoryExistsOpPrev != null)
            {
                directoryExistsOpPrev.Cancel();
            }

            var opInfo = new OpInfo();
            var op = new AsyncOp(this.UpdateDirectoryExists(clearIfNotExists, opInfo.CancellationToken), opInfo);
            this.directoryExistsOp = op;
        }

        private async Task UpdateDirectoryExists(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            this.directoryExists = null;

            Nullable<bool> directoryExists = await this.DirectoryExists(this.WorkingDirectory, cancellationToken).ConfigureAwait(true);
            cancellationToken.ThrowIfCancellationRequested();

            this.directoryExists = directoryExists;

            // A missing directory is erased only when clearing was requested. Otherwise a change
            // is raised for WorkingDirectory so listeners see the new result.
            if (clearIfNotExists && directoryExists == false)
            {
                this.WorkingDirectory = string.Empty;
            }
            else
            {
                this.RaisePropertyChanged("WorkingDirectory");
            }
        }

        #endregion

        #region Working directory

        /// <summary>
        /// Gets the directory of the executable, i.e. the actual directory of <see cref="ExecutablePath"/>.
        /// </summary>
        public virtual string ExecutableDirectory { get; protected set; }

        /// <summary>
        /// Gets the executable path history.
        /// </summary>
        public string[] ExecutablePathHistory { get; private set; }

        /// <summary>
        /// Gets or sets the process' working directory.
        /// </summary>
        public virtual string WorkingDirectory { get; set; }

        /// <summary>
        /// Gets the working directory history.
        /// </summary>
        public string[] WorkingDirHistory { get; private set; }

        #endregion Working directory

        #region Program arguments

        /// <summary>
        /// Gets or sets the program's command-line arguments.
        /// </summary>
        public virtual string ProgramArguments { get; set; }

        protected void OnProgramArgumentsChanged()
        {
            // Once set, a later executable change keeps the arguments; Init clears this flag after
            // loading history.
            this.cmdLineModified = true;
        }

        /// <summary>
        /// Gets the program arguments history.
        /// </summary>
        public string[] ProgramArgumentsHistory { get; private set; }

        #endregion Program arguments

        #region Command methods

        public void BrowseExecutable()
        {
            string selectedFile = this.BrowseFile("Select Executable", this.ExecutablePath, "Executable application (*.exe)|*.exe");
            // A cancelled or empty selection leaves the current path as it is.
            if (!string.IsNullOrEmpty(selectedFile))
            {
                this.ExecutablePath = selectedFile;
            }
        }

        public bool CanBrowseExecutable()
        {
            // With an agent connection, browsing needs the agent's FileBrowserService; otherwise
            // it needs a local open-file dialog service.
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null
                    && this.AgentConnector.FileBrowserService != null;
            }

            return this.OpenFileDialogService != null;
        }

        public void BrowseWorkingDir()
        {
            // Remote browsing opens a RemoteFolderBrowserViewModel seeded with the current
            // directory and takes its selection only when the dialog returns true.
            if (this.AgentConnection != null)
            {
                if (this.AgentConnector != null)
                {
                    var fileBrowserService = this.AgentConnector.FileBrowserService;
                    var dialogService = this.DialogService;

                    if (fileBrowserService != null && dialogService != null)
                    {
                        var vm = RemoteFolderBrowserViewModel.Create(fileBrowserService);
                        vm.SelectedFolderPath = this.WorkingDirectory;
                        bool? result = dialogService.ShowDialog(vm);
                        if (result == true)
                        {
                            this.WorkingDirectory = vm.SelectedFolderPath;
                        }
                    }
                }
            }
            else
            {
                IFolderBrowserDialogService svc = this.FolderBrowserDialogService;
                if (svc != null)
                {
                    // The local dialog starts at the current directory and ignores an empty result
                    // path.
                    svc.StartPath = this.WorkingDirectory ?? "";
                    if (svc.ShowDialog())
                    {
                        if (!string.IsNullOrEmpty(svc.ResultPath))
                        {
                            this.WorkingDirectory = svc.ResultPath;
                        }
                    }
                }
            }
        }

        public bool CanBrowseWorkingDir()
        {
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null
                    && this.AgentConnector.FileBrowserService != null;
            }

            // FolderBrowserDialogService as declared here yields null, so without an override
            // local folder browsing cannot run.
            return this.FolderBrowserDialogService != null;
        }

        #endregion Browse methods.

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // Both checks rerun with clearing, so values that do not exist on the newly connected
            // target are erased.
            this.BeginUpdateFileExists(clearIfNotExists: true);
            this.BeginUpdateDirectoryExists(clearIfNotExists: true);
            this.UpdateBrowseCommands();
        }

        private void UpdateBrowseCommands()
        {
            // Makes command bindings re-query CanBrowseExecutable and CanBrowseWorkingDir, whose
            // results depend on the connection.
            this.RaiseCanExecuteChanged(vm => vm.BrowseExecutable());
            this.RaiseCanExecuteChanged(vm => vm.BrowseWorkingDir());
        }

        private void Init()
        {
            StringHistory appHistory = ProfilerHistories.ApplicationsHistory;
            this.ExecutablePathHistory = appHistory.GetStrings(false);
            // For non-project pages, each field is prefilled from the first entry of its history
            // unless the most recent entry is empty.
            if (!this.IsProject && !appHistory.MostRecentIsEmpty)
            {
                this.ExecutablePath = this.ExecutablePathHistory[0];
            }

            StringHistory appArgsHistory = ProfilerHistories.ApplicationArgsHistory;
            this.ProgramArgumentsHistory = appArgsHistory.GetStrings(false);
            if (!this.IsProject && !appArgsHistory.MostRecentIsEmpty)
            {
                this.ProgramArguments = this.ProgramArgumentsHistory[0];
            }

            StringHistory workDirHistory = ProfilerHistories.WorkingDirsHistory;
            this.WorkingDirHistory = workDirHistory.GetStrings(false);
            if (!this.IsProject && !workDirHistory.MostRecentIsEmpty)
            {
                this.WorkingDirectory = this.WorkingDirHistory[0];
            }

            // This value comes from the last session, but the path check started by the
            // ExecutablePath assignment above may later override it from the file name.
            this.ProfileAsNetCore = ProfilerHistories.LastProfileAsNetCore;

            // Resetting last makes the loaded history values count as unedited, so the next
            // executable change can still clear them.
            this.workingDirModified = false;
            this.cmdLineModified = false;
        }
    }
}
