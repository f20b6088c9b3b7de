/*
 * Backs the form for launching an executable under the profiler, either on this machine or through
 * a remote agent. Path, arguments and working directory are prefilled from history and can be
 * restored from a ProfileProcessStartInfo or turned into one. Each path change starts a
 * cancellable async existence check whose tri-state result feeds validation. A connection change
 * re-runs both checks and clears a path that no longer exists on the new target, then refreshes
 * the browse commands, whose availability depends on the connection. The two modified flags let a
 * new executable clear the arguments and working directory unless those were set separately.
 */
using Microsoft.Win32;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Mvvm;
using System;
using System.Collections.Generic;
using GaltaVan.Threading;
using System.IO;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class SelectExecutableViewModel : ProcessSelectionViewModel
    {
        /// <summary>
        /// Set by the change callbacks of WorkingDirectory and ProgramArguments; while false, a new
        /// ExecutablePath clears that field.
        /// </summary>
        private bool workingDirModified;
        private bool cmdLineModified;

        /// <summary>
        /// In-flight existence check for ExecutablePath; null when none is pending, so a stale
        /// callback can tell that it has been replaced.
        /// </summary>
        private AsyncOp<bool?>? fileExistsOp;
        /// <summary>
        /// null means unknown or still checking, which validation treats as no error; only false
        /// reports a missing executable.
        /// </summary>
        private bool? fileExists;
        private AsyncOp<bool>? directoryExistsOp;
        private bool? directoryExists;

        /// <summary>
        /// Protected because instances come from Create, which builds the ViewModelSource subclass
        /// that calls the On...Changed callbacks.
        /// </summary>
        protected SelectExecutableViewModel( RemoteAgentSelectionViewModel remoteAgentSelector) : base(remoteAgentSelector)
        {
            this.ProgressViewModel = new BlockingProgressViewModel();

            // Non-Professional editions may not keep All, so the preference is downgraded below.
            this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedExecutableProcesses;
            this.SelectProcessesVisible = true;
            // Only the Professional edition may profile all processes; other editions fall back
            // from All to FirstManaged.
            if (ProfilerSettings.Edition != ProfilerEdition.Professional
                && this.AllowedProcesses == AllowedProcess.All)
            {
                this.AllowedProcesses = AllowedProcess.FirstManaged;
            }


            // Runs last, so the history values are applied after AllowedProcesses and the progress
            // view model are set.
            this.Init();
        }

        internal static SelectExecutableViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            // The lambda names the constructor that the DevExpress factory invokes on its
            // generated POCO subclass.
            Expression<Func<RemoteAgentSelectionViewModel, SelectExecutableViewModel>> expr = rmp => new SelectExecutableViewModel(rmp);
            return ViewModelSource.Factory(expr).Invoke(remoteAgentSelector);
        }

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            // With no executable there is nothing to launch, so callers get null instead of a
            // start info.
            if( string.IsNullOrEmpty(this.ExecutablePath))
            {
                return null;
            }
            else
            {
                // Null arguments and working directory become empty strings, so the start info
                // never carries null for them.
                return new ProfileProcessStartInfo(
                    ProfilingType.Application,
                    this.ExecutablePath)
                {
                    ProgramArguments = this.ProgramArguments ?? "",
                    WorkingDirectory = this.WorkingDirectory ?? "",
                    AllowedProcesses = this.AllowedProcesses,
                    IsDotNetCore = this.ProfileAsNetCore
                };
            }
        }

        public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
        {
            // Start infos of other profiling types are ignored and leave the form unchanged.
            if (startInfo.ProfilingType == ProfilingType.Application)
            {
                // ExecutablePath is assigned first because its change callback may blank the
                // working directory and arguments, which the next two lines then overwrite.
                this.ExecutablePath = startInfo.ProgramPath;
                this.WorkingDirectory = startInfo.WorkingDirectory;
                this.ProgramArguments = startInfo.ProgramArguments;
                this.AllowedProcesses = startInfo.AllowedProcesses;
                this.ProfileAsNetCore = startInfo.IsDotNetCore;
            }
        }

        public BlockingProgressViewModel ProgressViewModel { get; private set; }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            // Pending existence checks are added to the base class's list, and a finished check
            // has already set its field to null.
            base.AppendAsyncOps(asyncOps);
            if (this.fileExistsOp != null) asyncOps.Add(this.fileExistsOp);
            if (this.directoryExistsOp != null) asyncOps.Add(this.directoryExistsOp);
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // An empty path gets only this error; the next rule passes for an empty path, so the
            // two messages never appear together.
            validator.UpdateError(nameof(this.ExecutablePath), 
                !string.IsNullOrEmpty(this.ExecutablePath),
                "You must specify an executable to profile.");

            // Example: path set and check still running gives fileExists null, so no error; once
            // the check returns false the error shows.
            validator.UpdateError(nameof(this.ExecutablePath),
                string.IsNullOrEmpty(this.ExecutablePath) || this.fileExists != false,
                "The specified executable does not exist.");

            // An empty working directory is allowed, and only a confirmed missing directory is an
            // error.
            validator.UpdateError(nameof(this.WorkingDirectory),
                string.IsNullOrEmpty(this.WorkingDirectory) || this.directoryExists != false,
                "The specified working directory does not exist.");
        }

        /// <summary>
        /// Returns null here, which disables local folder browsing through CanBrowseWorkingDir
        /// unless a derived type overrides it.
        /// </summary>
        protected virtual IFolderBrowserDialogService? FolderBrowserDialogService => null;

        public virtual string? ExecutablePath { get; set; }
        /// <summary>
        /// Runs after ExecutablePath changes: it resets dependent fields, derives the directory and
        /// starts a new existence check.
        /// </summary>
        protected virtual void OnExecutablePathChanged()
        {
            if (!workingDirModified)
            {
                this.WorkingDirectory = "";
            }
            if (!cmdLineModified)
            {
                this.ProgramArguments = "";
            }
            // Cleared first so that an empty or unparsable path leaves no directory from the
            // previous executable.
            this.ExecutableDirectory = "";
            if (!string.IsNullOrEmpty(this.ExecutablePath))
            {
                try
                {
                    // GetDirectoryName can throw on a malformed path; the exception is swallowed
                    // and the directory stays empty.
                    this.ExecutableDirectory = Path.GetDirectoryName(this.ExecutablePath);
                }
                catch (Exception)
                {
                }
            }

            // false keeps a path the user just typed even if it does not exist; only a connection
            // change passes true.
            this.UpdateFileExists(false);
        }

        protected virtual void OnWorkingDirectoryChanged()
        {
            // A working directory set through the property or a browse dialog now survives later
            // executable changes.
            workingDirModified = true;
            this.UpdateDirectoryExists(false);
        }


        /// <summary>
        /// Replaces any running check with a new one for the current path and applies the result
        /// only if no newer check has started.
        /// </summary>
        private void UpdateFileExists(bool clearIfNotExists)
        {
            if (this.fileExistsOp != null)
            {
                // Cancelling the old op and resetting the result keeps a slower earlier check from
                // reporting on a path that has since changed.
                fileExistsOp.Cancel();
            }
            fileExists = null;

            // The op is captured in a local so the callback can compare it with the field and drop
            // results from checks that were superseded.
            AsyncOp<bool?> op = this.fileExistsOp = FileExists(this.ExecutablePath);

            this.fileExistsOp.GetResult(res =>
            {
                if (op == this.fileExistsOp)
                {
                    this.fileExistsOp = null;
                    if (res.HasResult)
                    {
                        this.fileExists = res.Result;
                        // Example: after switching to a remote agent where the path is missing,
                        // clearIfNotExists is true, so the path is emptied, and that change starts
                        // a fresh check.
                        if (clearIfNotExists && res.Result == false)
                        {
                            this.ExecutablePath = String.Empty;
                        }
                        else
                        {
                            // Re-raises a change for ExecutablePath without changing its value, so
                            // the new fileExists result is seen by code watching that property.
                            this.RaisePropertyChanged(PropertyType.Internal, "ExecutablePath");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern as UpdateFileExists, but applied to WorkingDirectory and directoryExists.
        /// </summary>
        private void UpdateDirectoryExists(bool clearIfNotExists)
        {
            if (this.directoryExistsOp != null)
            {
                directoryExistsOp.Cancel();
            }
            this.directoryExists = null;

            // The callback does not compare this op with the field; the field is reset only when a
            // result arrives.
            this.directoryExistsOp = this.DirectoryExists(this.WorkingDirectory);

            this.directoryExistsOp.GetResult(res =>
            {
                if (res.HasResult)
                {
                    this.directoryExistsOp = null;
                    this.directoryExists = res.Result;
                    if (clearIfNotExists && res.Result == false)
                    {
                        // Clearing the directory triggers OnWorkingDirectoryChanged, which starts
                        // another check, this time for the empty string.
                        this.WorkingDirectory = String.Empty;
                    }
                    else
                    {
                        this.RaisePropertyChanged(PropertyType.Internal, "WorkingDirectory");
                    }
                }
            });
        }

        public virtual string? ExecutableDirectory { get; protected set; }

        public string[] ExecutablePathHistory { get; private set; }

        public virtual string? WorkingDirectory { get; set; }

        public string[] WorkingDirHistory { get; private set; }

        public virtual string? ProgramArguments { get; set; }

        protected void OnProgramArgumentsChanged()
        {
            cmdLineModified = true;
        }

        public string[] ProgramArgumentsHistory { get; private set; }

        public virtual bool ProfileAsNetCore { get; set; }

        public void BrowseExecutable()
        {
            string filePath = this.BrowseFile(
                  "Select Executable",
                  this.ExecutablePath,
                  "Executable application (*.exe)|*.exe");

            // An empty or null result from BrowseFile leaves the current path as it is.
            if (!string.IsNullOrEmpty(filePath))
            {
                this.ExecutablePath = filePath;
            }
        }

        public bool CanBrowseExecutable()
        {
            // With an agent connection, browsing needs the agent's file browser service; otherwise
            // it needs the local open-file dialog service.
            if( this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            } else
            {
                return this.OpenFileDialogService != null;
            }
        }

        public void BrowseWorkingDir()
        {
            if( this.AgentConnection != null)
            {
                if( this.AgentConnector != null)
                {
                    var fileBrowser = this.AgentConnector.FileBrowserService;
                    var dialogService = DialogService;
                    // Browsing does nothing if either the agent file browser or the dialog service
                    // is missing.
                    if (fileBrowser != null && dialogService != null)
                    {
                        var folderBrowserViewModel = RemoteFolderBrowserViewModel.Create(fileBrowser);
                        // Opens the remote browser at the current working directory.
                        folderBrowserViewModel.SelectedFolderPath = this.WorkingDirectory;
                        var res = dialogService.ShowDialog(folderBrowserViewModel);
                        // ShowDialog returns bool?, so only an explicit true applies the
                        // selection, and a null or false result is ignored.
                        if (res == true)
                        {
                            this.WorkingDirectory = folderBrowserViewModel.SelectedFolderPath;
                        }

                    }
                }
            } else
            {
                var dialogService = this.FolderBrowserDialogService;

                if (dialogService != null)
                {
                    // A null working directory becomes "" as the dialog's start path.
                    dialogService.StartPath = this.WorkingDirectory ?? "";
                    // A confirmed dialog that returns an empty path is treated like a cancel.
                    if (dialogService.ShowDialog() && !string.IsNullOrEmpty(dialogService.ResultPath))
                    {
                        this.WorkingDirectory = dialogService.ResultPath;
                    }
                }
            }
        }

        public bool CanBrowseWorkingDir()
        {
            if( this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            } else
            {
                return this.FolderBrowserDialogService != null;
            }
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();

            // true clears paths that do not exist on the newly connected target.
            this.UpdateFileExists(true);
            this.UpdateDirectoryExists(true);

            // Browse availability depends on AgentConnection and its services, so both commands
            // must recheck CanExecute.
            this.UpdateBrowseCommands();
        }

        private void UpdateBrowseCommands()
        {
            this.RaiseCanExecuteChanged(vm => vm.BrowseExecutable());
            this.RaiseCanExecuteChanged(vm => vm.BrowseWorkingDir());
        }

        private void Init()
        {
            StringHistory executableHistory = ProfilerHistories.ApplicationsHistory;
            this.ExecutablePathHistory = executableHistory.GetStrings(false);
            // Project mode keeps the loaded values; otherwise each field takes the first history
            // entry unless the most recent entry is empty.
            if (!this.IsProject && !executableHistory.MostRecentIsEmpty)
            {
                this.ExecutablePath = this.ExecutablePathHistory[0];
            }

            StringHistory argumentsHistory = ProfilerHistories.ApplicationArgsHistory;
            this.ProgramArgumentsHistory = argumentsHistory.GetStrings(false);
            if (!this.IsProject && !argumentsHistory.MostRecentIsEmpty)
            {
                this.ProgramArguments = this.ProgramArgumentsHistory[0];
            }

            StringHistory workingDirHistory = ProfilerHistories.WorkingDirsHistory;
            this.WorkingDirHistory = workingDirHistory.GetStrings(false);
            if (!this.IsProject && !workingDirHistory.MostRecentIsEmpty)
            {
                this.WorkingDirectory = this.WorkingDirHistory[0];
            }

            // Assigning from history runs the change callbacks, which set these flags, so they are
            // reset here and the prefilled values count as unmodified.
            this.workingDirModified = false;
            this.cmdLineModified = false;
        }
    }
}
