/*
 * Exposes the profiler's commands to an out-of-process host window. The constructor hands the
 * application's DoInitialize to the base class as its initialization callback, then stores the
 * application and registers the commands. RegisterCommands reads the view model once and pairs
 * each id with a shared ProfilerCommands command, a view-model ICommand or a view-model command
 * data object. Both kinds reach the same base.AddCommand, through different overloads.
 */
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using PkgCmdIDList = GaltaVan.NetMemProfiler.VsIntegration.PkgCmdIDList;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using System;
using System.Windows.Input;

namespace A
{
    /// <summary>
    /// Binds numeric command ids to profiler commands or command data through base.AddCommand.
    /// </summary>
    internal class ProfilerCommandHost : OutOfProcWindowBase
    {
        private readonly VsOutOfProcProfilerApplication application;

        /// <summary>
        /// application is assigned before RegisterCommands, which reads application.ViewModel and
        /// would otherwise find null. Both steps run only after the base constructor has finished.
        /// </summary>
        public ProfilerCommandHost(VsOutOfProcProfilerApplication application, IOutOfProcWindowHostService windowHostService)
            : base(OutOfProcGuids.guidProjectToolWindowPackage, null, null, OutOfProcWindowId.Empty, windowHostService, new Func<bool>(application.DoInitialize))
        {
            this.application = application;
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            // All view-model commands come from this one instance. A ViewModel replaced after
            // construction is not picked up.
            VsProfilerApplicationViewModel viewModel = this.application.ViewModel;

            // ProfilerCommands members are static and not tied to this view model.
            this.RegisterCommand(PkgCmdIDList.cmdidCollectSnapshot, ProfilerCommands.CollectSnapshot);
            this.RegisterCommand(PkgCmdIDList.cmdidCollectGen0Snapshot, ProfilerCommands.CollectGen0Snapshot);
            this.RegisterCommand(PkgCmdIDList.cmdidCollectPeakSnapshot, ProfilerCommands.CollectPeakSnapshot);
            this.RegisterCommand(PkgCmdIDList.cmdidStartNewSession, viewModel.NewSessionCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidClearSession, viewModel.ClearSessionCommand);
            // Command data entries go straight to base.AddCommand. Plain commands go through
            // RegisterCommand, which casts the id to int.
            base.AddCommand(8192, viewModel.StartVsProjectCommandData);
            base.AddCommand(8326, viewModel.DebugVsProjectCommandData);
            base.AddCommand(8448, viewModel.StartSelectedVsProjectCommandData);
            base.AddCommand(8327, viewModel.DebugSelectedVsProjectCommandData);
            base.AddCommand(8449, viewModel.StartSelectedVsWebProjectCommandData);
            base.AddCommand(8328, viewModel.DebugSelectedVsWebProjectCommandData);
            base.AddCommand(8305, viewModel.StartProjectActiveCommandData);
            this.RegisterCommand(PkgCmdIDList.cmdidCopyAll, ProfilerCommands.CopyAll);
            this.RegisterCommand(PkgCmdIDList.cmdidColumnChooser, ProfilerCommands.ColumnChooser);
            this.RegisterCommand(PkgCmdIDList.cmdidResetLayout, viewModel.ResetLayoutCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidShowIgnoredIssues, viewModel.ShowIgnoredIssuesCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidSettings, viewModel.OptionsCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidLauncher, viewModel.StartExeCommand);
            // A literal uint rather than a PkgCmdIDList constant, which still goes through
            // RegisterCommand's int cast.
            this.RegisterCommand(8450u, viewModel.StartUnitTestCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidAspLauncher, viewModel.StartAspNetCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidServiceLauncher, viewModel.StartServiceCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidWpfBrowserLauncher, viewModel.StartWpfAppCommand);
            // The cast picks the base.AddCommand overload that takes NewCommandData.
            base.AddCommand(8704, (NewCommandData)viewModel.ProfileTestsCommandData);
            this.RegisterCommand(PkgCmdIDList.cmdidSilverlight, viewModel.StartSilverlightCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidWinStore, viewModel.StartWinStoreCommand);
            base.AddCommand(8297, viewModel.AttachCommandData);
            base.AddCommand(8308, viewModel.ImportDumpCommandData);
            this.RegisterCommand(PkgCmdIDList.cmdidOpenProject, viewModel.OpenProjectCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidNewProject, viewModel.NewProjectCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidSaveProject, viewModel.SaveProjectCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidSaveProjectAs, viewModel.SaveProjectAsCommand);
            this.RegisterCommand(PkgCmdIDList.cmdidShowProjectsWindow, viewModel.ShowProjectsExplorer);
        }

        /// <summary>
        /// Narrows the uint id to int. In the default unchecked context, an id above int.MaxValue
        /// would come out negative.
        /// </summary>
        private void RegisterCommand(uint commandId, ICommand command)
        {
            base.AddCommand((int)commandId, command);
        }
    }
}
