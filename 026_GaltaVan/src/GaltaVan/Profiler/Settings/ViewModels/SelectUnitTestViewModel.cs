/*
 * Edits the settings for profiling a unit-test run (runner tool, test assemblies, working
 * directory, arguments, framework, bitness, isolation) and converts them to and from a
 * ProfileProcessStartInfo. Each change to ToolPath or WorkingDirectory starts an asynchronous
 * existence check. The check's result is kept in a nullable field and read by ValidateCore once a
 * property-change notification forces revalidation. Browsing uses the connected agent's remote
 * file browser when an AgentConnection exists and local dialog services otherwise. A connection
 * change reruns both checks, emptying paths found missing, and refreshes the browse commands.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class SelectUnitTestViewModel : ProcessSelectionViewModel
    {
        /// <summary>
        /// The pending ToolPath check; it is set to null again once its result is taken or a newer
        /// check replaces it.
        /// </summary>
        private AsyncOp<bool?>? fileExistsOp;
        /// <summary>
        /// Null means unknown (not yet checked, check pending or no result), which ValidateCore
        /// treats as no error.
        /// </summary>
        private bool? fileExists;

        private AsyncOp<bool>? directoryExistsOp;
        private bool? directoryExists;

        /// <summary>
        /// Creates a ViewModel that creates a new ProcessStartInfo object using the services provided by
        /// the specified <see cref="Remote.Client.RemoteAgentSelectionViewModel" />.
        /// </summary>
        protected SelectUnitTestViewModel(RemoteAgentSelectionViewModel remoteAgentSelector) : base(remoteAgentSelector)
        {
            this.ProgressViewModel = new BlockingProgressViewModel();

            this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedExecutableProcesses;
            this.SelectedTestFramework = ProfilerApplication.Current.Preferences.DefaultUnitTestFramework;

            this.SelectProcessesVisible = true;

            // Outside the Enterprise edition an All default falls back to FirstManaged.
            if(ProfilerSettings.Edition != ProfilerEdition.Enterprise && this.AllowedProcesses == AllowedProcess.All)
            {
                this.AllowedProcesses = AllowedProcess.FirstManaged;
            }

            this.Init();
        }

        /// <summary>
        /// Building through ViewModelSource.Factory yields a DevExpress POCO subclass, which gives
        /// the virtual properties change notifications and calls the On...Changed methods below.
        /// </summary>
        internal static SelectUnitTestViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Factory(
                (RemoteAgentSelectionViewModel rmp) => new SelectUnitTestViewModel(rmp))(remoteAgentSelector);
        }

        public GaltaVan.NetMemProfiler.ViewModels.BlockingProgressViewModel ProgressViewModel { get; private set; }

        /// <summary>
        /// Hands the base class the existence checks still running, after its own operations.
        /// </summary>
        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);

            if(this.fileExistsOp != null) asyncOps.Add(this.fileExistsOp);
            if(this.directoryExistsOp != null) asyncOps.Add(this.directoryExistsOp);
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // The condition is false only when HasAnyProperty is false, the path is non-empty and
            // the last check returned false. For example, "C:\run.exe" with fileExists false gives
            // false, while a pending check (null) gives true.
            validator.UpdateError(nameof(this.ToolPath), this.HasAnyProperty(this.ToolPath) || string.IsNullOrEmpty(this.ToolPath) || this.fileExists != false,
                "The specified tool path does not exist.");
            validator.UpdateError(nameof(this.WorkingDirectory), this.HasAnyProperty(this.WorkingDirectory) || string.IsNullOrEmpty(this.WorkingDirectory) || this.directoryExists != false,
                "The specified working directory does not exist.");
        }

        /// <summary>
        /// This getter returns null. A non-null service can come only from an override, such as the
        /// one the DevExpress POCO generator supplies for service properties of this form.
        /// </summary>
        protected virtual DevExpress.Mvvm.IFolderBrowserDialogService FolderBrowserDialogService
        {
            get { return null; }
        }

        public virtual UnitTestFramework SelectedTestFramework { get; set; }

        public virtual GaltaVan.Mvvm.ValueTextItem<UnitTestFramework>[] AvailableTestFrameworks { get; protected set; }

        public virtual string TestAssemblies { get; set; }

        public virtual string ToolPath { get; set; }

        public virtual bool? RunAs64Bit { get; set; }

        public virtual bool RunInIsolation { get; set; }

        /// <summary>
        /// Fires on every ToolPath edit; the typed path is kept even if it turns out not to exist.
        /// </summary>
        protected virtual void OnToolPathChanged()
        {
            this.UpdateFileExists(false);
        }

        protected virtual void OnWorkingDirectoryChanged()
        {
            this.UpdateDirectoryExists(false);
        }

        /// <summary>
        /// Cancels any earlier check and marks the result unknown before starting a new one. When
        /// HasAnyProperty is true, no check runs and validation passes.
        /// </summary>
        private void UpdateFileExists(bool clearIfNotExists)
        {
            this.fileExistsOp?.Cancel();
            this.fileExists = null;

            if(!this.HasAnyProperty(this.ToolPath))
            {
                // The local copy lets the callback recognize whether it still belongs to the
                // latest check.
                var op = this.fileExistsOp = this.FileExists(this.ToolPath);
                this.fileExistsOp.GetResult(res =>
                {
                    // A result from a check that a later call has superseded is dropped.
                    if(ReferenceEquals(op, this.fileExistsOp))
                    {
                        this.fileExistsOp = null;

                        // Without a result, fileExists stays null, so no error is shown.
                        if(res.HasResult)
                        {
                            this.fileExists = res.Result;
                            if(clearIfNotExists && res.Result == false)
                            {
                                // Assigning ToolPath goes through the POCO setter and so reruns
                                // OnToolPathChanged with clearIfNotExists false.
                                this.ToolPath = string.Empty;
                            }
                            else
                            {
                                // Just to force re-validations, since ToolPath might still equal "".                        
                                this.RaisePropertyChanged(PropertyType.Internal, nameof(this.ToolPath));
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same sequence as UpdateFileExists, for WorkingDirectory, except that the
        /// callback takes any result that arrives without comparing the operation.
        /// </summary>
        private void UpdateDirectoryExists(bool clearIfNotExists)
        {
            this.directoryExistsOp?.Cancel();
            this.directoryExists = null;

            if(!this.HasAnyProperty(this.WorkingDirectory))
            {
                this.directoryExistsOp = this.DirectoryExists(this.WorkingDirectory);
                this.directoryExistsOp.GetResult(res =>
                {
                    if(res.HasResult)
                    {
                        this.directoryExistsOp = null;
                        this.directoryExists = res.Result;
                        if(clearIfNotExists && res.Result == false)
                        {
                            this.WorkingDirectory = string.Empty;
                        }
                        else
                        {
                            // Raised so ValidateCore sees the new directoryExists even when
                            // WorkingDirectory itself did not change.
                            this.RaisePropertyChanged(PropertyType.Internal, nameof(this.WorkingDirectory));
                        }
                    }
                });
            }
        }

        public virtual string WorkingDirectory { get; set; }

        public virtual string ProgramArguments { get; set; }

        protected void OnProgramArgumentsChanged()
        { }

        /// <summary>
        /// BrowseFile gets the title, current path and an .exe filter. An empty or null result
        /// leaves ToolPath unchanged.
        /// </summary>
        public void BrowseToolPath()
        {
            string? path = this.BrowseFile("Select Unit Test Runner", this.ToolPath, "Executable application (*.exe)|*.exe");
            if(!string.IsNullOrEmpty(path))
            {
                this.ToolPath = path;
            }
        }

        /// <summary>
        /// The DevExpress POCO command for BrowseToolPath uses this as its CanExecute. A remote
        /// connection needs the connector's FileBrowserService; the local case needs
        /// OpenFileDialogService.
        /// </summary>
        public bool CanBrowseToolPath()
        {
            if(this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            }
            else
            {
                return this.OpenFileDialogService != null;
            }
        }

        /// <summary>
        /// In the remote case the folder browser starts at the current WorkingDirectory. The value
        /// changes only when the dialog returns true.
        /// </summary>
        public void BrowseWorkingDir()
        {
            if(this.AgentConnection != null)
            {
                if(this.AgentConnector != null)
                {
                    IClientFileBrowserService? fileBrowser = this.AgentConnector.FileBrowserService;
                    var dialogService = this.DialogService;

                    if(fileBrowser != null && dialogService != null)
                    {
                        var vm = RemoteFolderBrowserViewModel.Create(fileBrowser);
                        vm.SelectedFolderPath = this.WorkingDirectory;
                        if(dialogService.ShowDialog(vm) == true)
                        {
                            this.WorkingDirectory = vm.SelectedFolderPath!;
                        }

                        return;
                    }
                }
            }
            else
            {
                var folderBrowserDialog = this.FolderBrowserDialogService;
                if(folderBrowserDialog != null)
                {
                    // A null WorkingDirectory is passed to the dialog as an empty start path.
                    folderBrowserDialog.StartPath = this.WorkingDirectory ?? "";
                    if(folderBrowserDialog.ShowDialog())
                    {
                        // A confirmed dialog with an empty ResultPath keeps the previous
                        // directory.
                        if(!string.IsNullOrEmpty(folderBrowserDialog.ResultPath))
                        {
                            this.WorkingDirectory = folderBrowserDialog.ResultPath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the CanExecute for BrowseWorkingDir, with the same remote rule as
        /// CanBrowseToolPath. Locally it needs the FolderBrowserDialogService, which is null unless
        /// overridden.
        /// </summary>
        public bool CanBrowseWorkingDir()
        {
            if(this.AgentConnection != null)
            {
                return this.AgentConnector != null && this.AgentConnector.FileBrowserService != null;
            }
            else
            {
                return this.FolderBrowserDialogService != null;
            }
        }

        /// <summary>
        /// Existence results can differ under the new connection, so both checks rerun with
        /// clearIfNotExists true, emptying a path reported missing. Browse availability also
        /// depends on the connection, so the CanExecute states are refreshed.
        /// </summary>
        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            this.UpdateFileExists(true);
            this.UpdateDirectoryExists(true);
            this.UpdateBrowseCommands();
        }

        void UpdateBrowseCommands()
        {
            this.RaiseCanExecuteChanged(vm => vm.BrowseToolPath());
            this.RaiseCanExecuteChanged(vm => vm.BrowseWorkingDir());
        }

        /// <summary>
        /// TestAssemblies travels as the start info's program path, which InitFromStartInfo reads
        /// back into TestAssemblies. Null ProgramArguments and WorkingDirectory become "", while
        /// ToolPath is passed as is.
        /// </summary>
        public override ProfileProcessStartInfo CreateStartInfo()
        {
            return new ProfileProcessStartInfo(ProfilingType.UnitTest, this.TestAssemblies)
            {
                ToolPath = this.ToolPath,
                ProgramArguments = this.ProgramArguments ?? "",
                WorkingDirectory = this.WorkingDirectory ?? "",
                TestFramework = this.SelectedTestFramework,
                RunInIsolation = this.RunInIsolation,
                RunAs64Bit = this.RunAs64Bit,
                AllowedProcesses = this.AllowedProcesses
            };
        }

        /// <summary>
        /// Start info of any other profiling type is ignored and the current values stay. Setting
        /// ToolPath and WorkingDirectory here starts their existence checks through the change
        /// handlers.
        /// </summary>
        public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
        {
            if(startInfo.ProfilingType == ProfilingType.UnitTest)
            {
                this.ToolPath = startInfo.ToolPath;
                this.WorkingDirectory = startInfo.WorkingDirectory;
                this.ProgramArguments = startInfo.ProgramArguments;
                this.AllowedProcesses = startInfo.AllowedProcesses;
                this.RunAs64Bit = startInfo.RunAs64Bit;
                this.RunInIsolation = startInfo.RunInIsolation;

                this.TestAssemblies = startInfo.ProgramPath;
                this.SelectedTestFramework = startInfo.TestFramework;
            }
        }

        /// <summary>
        /// Builds the display text/value pairs offered for choosing SelectedTestFramework.
        /// </summary>
        private void Init()
        {
            this.AvailableTestFrameworks = new Mvvm.ValueTextItem<UnitTestFramework>[]
            {
                new Mvvm.ValueTextItem<UnitTestFramework>("VS Test", UnitTestFramework.VsTest),
                new Mvvm.ValueTextItem<UnitTestFramework>("NUnit", UnitTestFramework.NUnit),
                new Mvvm.ValueTextItem<UnitTestFramework>("XUnit", UnitTestFramework.XUnit),
                new Mvvm.ValueTextItem<UnitTestFramework>(".NET Core Test", UnitTestFramework.DotNetCore),
            };
        }
    }
}
