/*
 * Backs the wizard page where the user picks unit-test assemblies, a test framework, a runner tool
 * path, arguments and a working directory, and turns them into a ProfileProcessStartInfo for
 * profiling. Field values are first filled from the saved histories. When the tool path or working
 * directory changes, an async existence check starts and any earlier check for that field is
 * cancelled. The result goes into a nullable flag that ValidateCore reads. A change of connection
 * state checks the working directory again and refreshes the browse command, because browsing goes
 * through a remote agent when one is connected and through a local dialog otherwise.
 */
#nullable enable

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Mvvm;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    [POCOViewModel]
    public class DefineUnitTestProfilingViewModel : ProcessSelectionWizardPageViewModel
    {
        /// <summary>
        /// The current tool-path check, kept so that a newer check can cancel it and so that it can
        /// be appended to the page's async operations.
        /// </summary>
        private AsyncOp? fileExistsOp;
        /// <summary>
        /// A tri-state result: null while a check is running or after one failed, and true or false
        /// once the latest check has finished.
        /// </summary>
        private bool? fileExists;
        private AsyncOp? directoryExistsOp;
        private bool? directoryExists;

        public DefineUnitTestProfilingViewModel() : this(null)
        { }

        /// <summary>
        /// The base receives the current synchronization context, which is captured when the view
        /// model is built.
        /// </summary>
        protected DefineUnitTestProfilingViewModel(RemoteProfilingManager? remoteProfilingManager) : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Specify unit tests to profile";
            this.ProgressViewModel = new BlockingProgressViewModel();
            // The allowed processes and the test framework come from preferences, and the edition
            // rule below may then narrow them.
            this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedExecutableProcesses;
            this.SelectedTestFramework = ProfilerApplication.Current.Preferences.DefaultUnitTestFramework;
            this.SelectProcessesVisible = true;
            // All is kept only in the Professional edition. Other editions fall
            // back to FirstManaged.
            if (ProfilerSettings.Edition != ProfilerEdition.Professional && this.AllowedProcesses == AllowedProcess.All)
            {
                this.AllowedProcesses = AllowedProcess.FirstManaged;
            }
            this.Init();
        }

        public static DefineUnitTestProfilingViewModel Create(RemoteProfilingManager? remoteProfilingManager)
        {
            // Goes through ViewModelSource so that the DevExpress POCO proxy is generated, which
            // raises notifications for the virtual properties and calls the On...Changed methods;
            // a plain new would give neither.
            return ViewModelSource.Create(() => new DefineUnitTestProfilingViewModel(remoteProfilingManager));
        }

        public override ProfileProcessStartInfo? CreateStartInfo()
        {
			// Without test assemblies there is nothing to run, so callers get null instead of a
			// start info.
			if (String.IsNullOrEmpty(this.TestAssemblies)) {
                return null;
            }
            // TestAssemblies is known to be non-empty here. The null optional strings below become
            // "" so that the start info never holds null text.
            ProfileProcessStartInfo info = new ProfileProcessStartInfo(ProfilingType.TestRunner, this.TestAssemblies!)
            {
                TestFramework = this.SelectedTestFramework,
                ToolPath = this.ToolPath ?? "",
                RunAs64Bit = this.RunAs64Bit,
                RunInIsolation = this.RunInIsolation,
                ProgramArguments = this.ProgramArguments ?? "",
                WorkingDirectory = this.WorkingDirectory ?? "",
                AllowedProcesses = this.AllowedProcesses
            };
            
            return info;
        }

        public BlockingProgressViewModel ProgressViewModel { get; private set; }

        /// <summary>
        /// Adds the pending file and directory checks to the base class's list, so these lookups
        /// are included with the page's own async operations.
        /// </summary>
        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);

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

			if (string.IsNullOrEmpty(this.TestAssemblies)) {
                // The error is keyed to "ExecutablePath" even though the value comes from
                // TestAssemblies.
                validator.AddError("ExecutablePath", "You must specify at least one test assembly.", false, this.IsProject);
            }

            if (!string.IsNullOrEmpty(this.ToolPath))
            {
                // fileExists is only consulted when a tool path is set, so an empty tool path
                // produces no error. A null value, whether the check is pending or failed, gets
                // its own message.
                if (this.fileExists == false)
                {
                    validator.AddError("ToolPath", "The specified tool path executable does not exist.", false, this.IsProject);
                }
                else if (this.fileExists == null)
                {
                    validator.AddError("ToolPath", "Failed to validate that the tool path executable exists.", false, this.IsProject);
                }
            }

            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                if (this.directoryExists == false)
                {
                    // Unlike the tool-path errors, these pass false in place of IsProject for the
                    // last argument.
                    validator.AddError("WorkingDirectory", "The specified working directory does not exist.", false, false);
                }
                else if (this.directoryExists == null)
                {
                    validator.AddError("WorkingDirectory", "Failed to validate that the working directory exists.", false, false);
                }
            }
        }

        protected virtual IFolderBrowserDialogService? FolderBrowserDialogService
        {
            get
            {
                // Always null in this class, so local folder browsing stays unavailable and
                // CanBrowseWorkingDir returns false without an agent connection.
                return null;
            }
        }

        public virtual UnitTestFramework SelectedTestFramework { get; set; }

        public virtual ValueTextItem<UnitTestFramework>[] AvailableTestFrameworks { get; protected set; } = null!;


        public virtual string? TestAssemblies { get; set; }

        public virtual string? ToolPath { get; set; }

        public virtual bool? RunAs64Bit { get; set; }

        public virtual bool RunInIsolation { get; set; }

        /// <summary>
        /// The POCO proxy calls this when ToolPath changes. A user edit never clears the field,
        /// even when the file is missing.
        /// </summary>
        protected virtual void OnToolPathChanged()
        {
            this.BeginUpdateFileExists(false);
        }

        protected virtual void OnWorkingDirectoryChanged()
        {
            this.BeginUpdateDirectoryExists(false);
        }

        private void BeginUpdateFileExists(bool clearIfNotExists)
        {
            // Cancels the previous check before starting a new one, so that a slow earlier lookup
            // cannot overwrite the result for the newer path.
            this.fileExistsOp?.Cancel();
            var opInfo = new OpInfo();
            this.fileExistsOp = new AsyncOp(this.UpdateFileExistsAsync(clearIfNotExists, opInfo.CancellationToken), opInfo);
        }

        private async Task UpdateFileExistsAsync(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            // Clearing the flag first means validation reports "failed to validate" until this
            // lookup completes. If FileExists throws, the flag stays null.
            this.fileExists = null;
            // Resumes on the captured context, so the field writes and property notifications
            // below run on the original thread.
            var toolPathExists = await this.FileExists(this.ToolPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: true);
            // A check that was superseded stops here and does not store its result.
            cancellationToken.ThrowIfCancellationRequested();
            this.fileExists = toolPathExists;

            if (clearIfNotExists && this.fileExists == false)
            {
                // Setting ToolPath fires OnToolPathChanged again, which starts a fresh check with
                // clearIfNotExists false. That check confirms the empty value and raises the
                // notification.
                this.ToolPath = string.Empty;
            }
            else
            {
                // Raises ToolPath without changing its value, so listeners re-read the property
                // now that fileExists has changed.
                this.RaisePropertyChanged("ToolPath");
            }
        }

        private void BeginUpdateDirectoryExists(bool clearIfNotExists)
        {
            this.directoryExistsOp?.Cancel();
            var opInfo = new OpInfo();
            // Follows the same cancel-then-restart pattern as the tool-path check. OpInfo supplies
            // the token that lets a later call cancel this one.
            this.directoryExistsOp = new AsyncOp(this.UpdateDirectoryExists(clearIfNotExists, opInfo.CancellationToken), opInfo);
        }

        private async Task UpdateDirectoryExists(bool clearIfNotExists, CancellationToken cancellationToken)
        {
            this.directoryExists = null;
            var workingDirExists = await this.DirectoryExists(this.WorkingDirectory, cancellationToken).ConfigureAwait(continueOnCapturedContext: true);
            cancellationToken.ThrowIfCancellationRequested();
            this.directoryExists = workingDirExists;

            // For example, if the agent connection changes and the stored directory is missing on
            // the new target, WorkingDirectory becomes "". The follow-up check then sees an empty
            // value, and validation skips it.
            if (clearIfNotExists && this.directoryExists == false)
            {
                this.WorkingDirectory = string.Empty;
            }
            else
            {
                this.RaisePropertyChanged("WorkingDirectory");
            }
        }

        public virtual string? WorkingDirectory { get; set; }

        public virtual string? ProgramArguments { get; set; }

        protected void OnProgramArgumentsChanged()
        {
        }

        public void BrowseExecutable()
        {
            // Opens a file dialog starting at the current ToolPath. A cancelled or empty result
            // leaves ToolPath unchanged.
            string? execPath = this.BrowseFile("Select Unit Test Runner", this.ToolPath, "Executable application (*.exe)|*.exe");
            if (!String.IsNullOrEmpty(execPath))
            {
                this.ToolPath = execPath;
            }
        }

        public void BrowseWorkingDir()
        {
            // With an agent connection, folders are browsed on the agent side through its file
            // browser service. Both that service and a dialog service are needed, otherwise
            // nothing happens.
            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                var dialogService = this.DialogService;
                if (fileBrowserService != null && dialogService != null)
                {
                    var folderBrowserVm = RemoteFolderBrowserViewModel.Create(fileBrowserService);
                    folderBrowserVm.SelectedFolderPath = this.WorkingDirectory;
                    bool? result = dialogService.ShowDialog(folderBrowserVm);
                    if (result == true)
                    {
                        // WorkingDirectory is replaced only when the dialog returns true, so
                        // closing it any other way keeps the old value.
                        this.WorkingDirectory = folderBrowserVm.SelectedFolderPath;
                    }
                }
            }
            else
            {
                var folderDialog = this.FolderBrowserDialogService;
                if (folderDialog != null)
                {
                    folderDialog.StartPath = this.WorkingDirectory ?? "";
                    // The local dialog must both succeed and return a non-empty path before
                    // WorkingDirectory is overwritten.
                    if (folderDialog.ShowDialog() && !String.IsNullOrEmpty(folderDialog.ResultPath))
                        this.WorkingDirectory = folderDialog.ResultPath;
                }
            }
        }


        /// <summary>
        /// Uses the same branches as BrowseWorkingDir, so the command is enabled only when the
        /// service that branch needs is present.
        /// </summary>
        public bool CanBrowseWorkingDir()
        {
            if (this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            }
            else
            {
                return this.FolderBrowserDialogService != null;
            }
        }


        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // Checks the working directory again after the connection state changes and clears it
            // if the directory does not exist. The browse command's availability depends on the
            // connection, so it is refreshed as well.
            this.BeginUpdateDirectoryExists(true);
            this.UpdateBrowseCommands();
        }

        public string[] WorkingDirHistory { get; private set; } = null!;
        public string[] ProgramArgumentsHistory { get; private set; } = null!;
        public string[] TestAssembliesHistory { get; private set; } = null!;
        public string[] ToolPathHistory { get; private set; } = null!;

        private void UpdateBrowseCommands()
        {
            // Raises CanExecuteChanged for the command bound to BrowseWorkingDir, so the UI calls
            // CanBrowseWorkingDir again.
            this.RaiseCanExecuteChanged(vm => vm.BrowseWorkingDir());
        }


        private void Init()
        {
            // The choices offered for SelectedTestFramework, each pairing display text with its
            // enum value.
            this.AvailableTestFrameworks = new ValueTextItem<UnitTestFramework>[]
                {
                    new ValueTextItem<UnitTestFramework>("VS Test", UnitTestFramework.VsTest),
					new ValueTextItem<UnitTestFramework>(".NET Test", UnitTestFramework.DotNetCore),
                    new ValueTextItem<UnitTestFramework>("NUnit", UnitTestFramework.NUnit),
                    new ValueTextItem<UnitTestFramework>("XUnit", UnitTestFramework.XUnit)
                };

			// Each history supplies its strings for the dropdown, with the most recent entry at
			// index 0. That entry pre-fills the field only outside project mode and only when it
			// is not empty.
			StringHistory assembliesHist = ProfilerHistories.UnitTestAssembliesHistory;
            this.TestAssembliesHistory = assembliesHist.GetStrings();
            if (!this.IsProject && !assembliesHist.MostRecentIsEmpty)
            {
                this.TestAssemblies = this.TestAssembliesHistory[0];
            }

			StringHistory argsHist = ProfilerHistories.UnitTestArgumentsHistory;
            this.ProgramArgumentsHistory = argsHist.GetStrings();
            if (!this.IsProject && !argsHist.MostRecentIsEmpty)
            {
                this.ProgramArguments = this.ProgramArgumentsHistory[0];
            }

			StringHistory pathHist = ProfilerHistories.UnitTestToolPathHistory;
            this.ToolPathHistory = pathHist.GetStrings();
            if (!this.IsProject && !pathHist.MostRecentIsEmpty)
            {
                this.ToolPath = this.ToolPathHistory[0];
            }

			StringHistory dirHist = ProfilerHistories.UnitTestWorkingDirsHistory;
            this.WorkingDirHistory = dirHist.GetStrings();
            if (!this.IsProject && !dirHist.MostRecentIsEmpty)
            {
                this.WorkingDirectory = this.WorkingDirHistory[0];
            }
				
        }

    }
}
