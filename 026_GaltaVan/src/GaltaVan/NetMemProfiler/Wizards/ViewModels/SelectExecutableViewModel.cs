/*
 * A wizard page view model that collects the executable path, program arguments, working directory
 * and allowed-process setting for a memory profiling session, then turns them into a
 * ProfileProcessStartInfo. On construction it fills these fields from the profiler histories.
 * After that, each change to the executable path or working directory starts an asynchronous
 * existence check: through the agent's file browser service when an agent connection is present,
 * otherwise on the local disk. Results land in nullable flags that ValidateCore reads. Pending
 * checks are handed to the base class through AppendAsyncOps, and a connection change reruns both
 * checks and refreshes the browse commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Threading;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    [POCOViewModel]
    public class SelectExecutableViewModel : ProcessSelectionWizardPageViewModel
    {
        /// <summary>
        /// Set once WorkingDirectory changes; while false, a new executable path empties the
        /// working directory. cmdLineModified plays the same role for ProgramArguments.
        /// </summary>
        bool workingDirModified;
        bool cmdLineModified;

        /// <summary>
        /// Pending executable existence check; it is set back to null when its result is applied.
        /// </summary>
        AsyncOp<bool?> fileExistsOp;
        /// <summary>
        /// Null means not yet known, so ValidateCore reports a missing executable only after a
        /// check has finished with false.
        /// </summary>
        bool? fileExists;

        AsyncOp<bool> directoryExistsOp;
        bool? directoryExists;

        public SelectExecutableViewModel() 
            : base(SyncContextEx.Current)
        {
            PageTitle = "Specify executable to profile";

            this.ProgressViewModel = new BlockingProgressViewModel();

            AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedExecutableProcesses;
            this.SelectProcessesVisible = true;

            // Outside the ProfessionalSupport edition, an OnlySpecific preference falls back to
            // AllManaged.
            if( ProfilerSettings.Edition != ProfilerEdition.ProfessionalSupport && AllowedProcesses == AllowedProcess.OnlySpecific)
                AllowedProcesses = AllowedProcess.AllManaged;

            // Runs last, after AllowedProcesses and ProgressViewModel are set; its assignments
            // fire the change handlers below.
            Init();
        }

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            // With no executable there is nothing to launch, and the caller gets null instead of a
            // start info.
            if (string.IsNullOrEmpty(this.ExecutablePath))
                return null;

            var info = new ProfileProcessStartInfo(ProfilingType.Memory, this.ExecutablePath)
            {
                ProgramArguments = this.ProgramArguments ?? "",
                WorkingDirectory = this.WorkingDirectory ?? "",
                AllowedProcesses = this.AllowedProcesses,
            };

            return info;
        }

        public BlockingProgressViewModel ProgressViewModel { get; private set; }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);

            if (this.fileExistsOp != null)
                asyncOps.Add(this.fileExistsOp);

            if (this.directoryExistsOp != null)
                asyncOps.Add(this.directoryExistsOp);
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            
            // An empty path is an error only once IsValidated is true. A non-empty path is an
            // error only when fileExists is false, not while it is still null.
            if (this.IsValidated && string.IsNullOrEmpty(this.ExecutablePath))
            {
                validator.AddError(nameof(this.ExecutablePath), "You must specify an executable to profile.");
            }
            else if(!string.IsNullOrEmpty(this.ExecutablePath) )
            {
                if( this.fileExists == false)
                    validator.AddError(nameof(this.ExecutablePath), "The specified executable does not exist.");
            }
            
            if (!string.IsNullOrEmpty(this.WorkingDirectory))
            {
                if (this.directoryExists == false)
                    validator.AddError(nameof(this.WorkingDirectory), "The specified working directory does not exist.");
            }
        }

        /// <summary>
        /// Empty paths resolve at once to false. With an agent connection, the remote file browser
        /// service is queried with the cancellation token from OpInfo, so the check can be
        /// cancelled; with no service the result is false. Without a connection, Directory.Exists
        /// answers synchronously.
        /// </summary>
        AsyncOp<bool> DirectoryExists(string path)
        {
            if( string.IsNullOrEmpty(path))
                return AsyncOp<bool>.FromResult(false);

            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                if (fileBrowserService != null)
                {
                    OpInfo opInfo = new OpInfo();
                    return new AsyncOp<bool>(fileBrowserService.DirectoryExistsAsync(path, opInfo.CancellationToken), opInfo);
                    
                }

                return AsyncOp<bool>.FromResult(false);
            }
            else
            {
                return AsyncOp<bool>.FromResult(Directory.Exists(path));
            }
        }

        /// <summary>
        /// Null in this class, so CanBrowseWorkingDir is false with no agent connection unless a
        /// derived type returns a service.
        /// </summary>
        protected virtual IFolderBrowserDialogService FolderBrowserDialogService => null;

        public void BrowseExecutable()
        {
            var path = BrowseFile("Select Executable", this.ExecutablePath, "Executable application (*.exe)|*.exe");

            if (!string.IsNullOrEmpty(path))
                this.ExecutablePath = path;
        }

        /// <summary>
        /// Availability depends on the connection: remote browsing needs a connector with a file
        /// browser service, and local browsing needs OpenFileDialogService.
        /// </summary>
        public bool CanBrowseExecutable()
        {
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            }

            return this.OpenFileDialogService != null;
        }

        public virtual string ExecutablePath { get; set; }

        /// <summary>
        /// Working directory and arguments are cleared only if the user has not edited them, so
        /// values tied to the previous executable do not carry over.
        /// </summary>
        protected virtual void OnExecutablePathChanged()
        {
            if( !this.workingDirModified)
                WorkingDirectory = "";

            if( !this.cmdLineModified)
                ProgramArguments = "";

            // Reset before the try, so a path that Path.GetDirectoryName rejects leaves it empty;
            // for example, C:\Tools\app.exe yields C:\Tools.
            this.ExecutableDirectory = "";

            if (!string.IsNullOrEmpty(this.ExecutablePath))
            {
                try
                {
                    this.ExecutableDirectory = Path.GetDirectoryName(ExecutablePath);
                }
                catch (Exception)
                {
                }
            }

            // Passes false, so an edited path that does not exist stays in place and shows a
            // validation error instead of being erased.
            this.UpdateFileExists(false);
        }

        public void BrowseWorkingDir()
        {
            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                var dialogService = this.DialogService;

                if (fileBrowserService != null && dialogService != null)
                {
                    // The remote dialog opens at the current working directory, and the selection
                    // is taken only when ShowDialog returns true.
                    var folderBrowserVm = RemoteFolderBrowserViewModel.Create(fileBrowserService);
                    folderBrowserVm.SelectedFolderPath = this.WorkingDirectory;
                    var dlgResult = dialogService.ShowDialog(folderBrowserVm);
                    if (dlgResult == true)
                    {
                        this.WorkingDirectory = folderBrowserVm.SelectedFolderPath;
                    }
                }
            }
            else
            {
                var dlgService = this.FolderBrowserDialogService;
                if (dlgService != null)
                {
                    dlgService.StartPath = this.WorkingDirectory ?? "";
                    if (dlgService.ShowDialog())
                    {
                        // An empty result from the local dialog leaves the working directory
                        // unchanged.
                        if (!string.IsNullOrEmpty(dlgService.ResultPath))
                            WorkingDirectory = dlgService.ResultPath;
                    }
                }
            }
        }

        public bool CanBrowseWorkingDir()
        {
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            }

            return this.FolderBrowserDialogService != null;
        }

        public virtual string ExecutableDirectory { get; protected set; }

        public string[] ExecutablePathHistory { get; private set; }

        public virtual string WorkingDirectory { get; set; }

        protected virtual void OnWorkingDirectoryChanged()
        {
            // Marking it modified keeps a later executable change from clearing it.
            this.workingDirModified = true;
            this.UpdateDirectoryExists(false);
        }

        public string[] WorkingDirHistory { get; private set; }
         
        public virtual string ProgramArguments { get; set; }

        protected void OnProgramArgumentsChanged()
        {
            this.cmdLineModified = true;
        }

        public string[] ProgramArgumentsHistory { get; private set; }


        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // Passing true empties a path or directory that does not exist for the newly connected
            // target.
            this.UpdateFileExists(true);
            this.UpdateDirectoryExists(true);

            this.UpdateBrowseCommands();
        }

        private void UpdateBrowseCommands()
        {
            // Both browse commands depend on the connection state, so their can-execute state is
            // re-queried.
            this.RaiseCanExecuteChanged(vm => vm.BrowseExecutable());
            this.RaiseCanExecuteChanged(vm => vm.BrowseWorkingDir());
        }

        void Init()
        {
            var exeHist = ProfilerHistories.ApplicationsHistory;
            this.ExecutablePathHistory = exeHist.GetStrings(false);
            // History values are loaded only outside project mode and only when the most recent
            // entry is non-empty; the first array element is used as that entry.
            if (!IsProject && !exeHist.MostRecentIsEmpty)
                ExecutablePath = this.ExecutablePathHistory[0];

            var argHist = ProfilerHistories.ApplicationArgsHistory;
            this.ProgramArgumentsHistory = argHist.GetStrings(false);

            if( !this.IsProject && !argHist.MostRecentIsEmpty)
                this.ProgramArguments = this.ProgramArgumentsHistory[0];

            var workDirHist = ProfilerHistories.WorkingDirsHistory;
            this.WorkingDirHistory = workDirHist.GetStrings(false);

            if (!this.IsProject && !workDirHist.MostRecentIsEmpty)
                this.WorkingDirectory = this.WorkingDirHistory[0];

            // Reset after the assignments above, because those assignments run the change handlers
            // that set both flags.
            this.workingDirModified = false;
            this.cmdLineModified = false;
        }

        /// <summary>
        /// Cancels the previous check and sets the flag back to unknown before starting a new one.
        /// </summary>
        private void UpdateFileExists(bool clearIfNotExists)
        {
            this.fileExistsOp?.Cancel();
            this.fileExists = null;

            var op = this.fileExistsOp = FileExists(this.ExecutablePath);

            this.fileExistsOp.GetResult(res =>
            {
                // The captured op is compared with the current field, so a result from a check
                // replaced by a later path change is ignored.
                if (op == this.fileExistsOp)
                {
                    this.fileExistsOp = null;
                    if (res.HasResult)
                    {
                        this.fileExists = res.Result;

                        if (clearIfNotExists && res.Result == false)
                        {
                            // Emptying the path re-enters OnExecutablePathChanged, which starts
                            // another check for the empty path.
                            this.ExecutablePath = string.Empty;
                        }
                        else
                        {
                            // Raising the property change makes bound validation rerun with the
                            // new fileExists value.
                            this.RaisePropertyChanged(nameof(this.ExecutablePath));
                        }

                    }
                }
            });
        }

        /// <summary>
        /// Follows the same cancel, reset and restart sequence as UpdateFileExists, this time for
        /// the working directory.
        /// </summary>
        private void UpdateDirectoryExists(bool clearIfNotExists)
        {
            directoryExistsOp?.Cancel();
            directoryExists = null;

            directoryExistsOp = DirectoryExists(this.WorkingDirectory);
            directoryExistsOp.GetResult(res =>
            {
                if (res.HasResult)
                {
                    this.directoryExistsOp = null;
                    // Clearing the directory re-enters OnWorkingDirectoryChanged, which also marks
                    // it modified and starts a fresh check.
                    this.directoryExists = res.Result;
                    if (clearIfNotExists && !res.Result)
                        this.WorkingDirectory = string.Empty;
                    else
                        this.RaisePropertyChanged(nameof(this.WorkingDirectory));
                }
            });
        }

    }
}
