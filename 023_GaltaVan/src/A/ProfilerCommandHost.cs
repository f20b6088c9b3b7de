using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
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

        public ProfilerCommandHost(VsOutOfProcProfilerApplication application, IOutOfProcWindowHostService windowHostService)
            : base(OutOfProcGuids.guidProjectToolWindowPackage, null, null, OutOfProcWindowId.Empty, windowHostService, new Func<bool>(application.DoInitialize))
        {
            this.application = application;
            // RegisterCommands dereferences application.ViewModel, so it must be non-null when
            // this host is constructed.
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            VsProfilerApplicationViewModel viewModel = this.application.ViewModel;

            this.RegisterCommand(8198u, ProfilerCommands.CollectSnapshot);
            this.RegisterCommand(8199u, ProfilerCommands.CollectGen0Snapshot);
            this.RegisterCommand(8321u, ProfilerCommands.CollectPeakSnapshot);
            this.RegisterCommand(8324u, viewModel.NewSessionCommand);
            this.RegisterCommand(8705u, viewModel.ClearSessionCommand);
            // Command data entries go straight to base.AddCommand. Plain commands go through
            // RegisterCommand, which casts the id to int.
            base.AddCommand(8192, viewModel.StartVsProjectCommandData);
            base.AddCommand(8326, viewModel.DebugVsProjectCommandData);
            base.AddCommand(8448, viewModel.StartSelectedVsProjectCommandData);
            base.AddCommand(8327, viewModel.DebugSelectedVsProjectCommandData);
            base.AddCommand(8449, viewModel.StartSelectedVsWebProjectCommandData);
            base.AddCommand(8328, viewModel.DebugSelectedVsWebProjectCommandData);
            base.AddCommand(8305, viewModel.StartProjectActiveCommandData);
            this.RegisterCommand(8272u, ProfilerCommands.CopyAll);
            this.RegisterCommand(8311u, ProfilerCommands.ColumnChooser);
            this.RegisterCommand(8309u, viewModel.ResetLayoutCommand);
            this.RegisterCommand(8314u, viewModel.ShowIgnoredIssuesCommand);
            this.RegisterCommand(8345u, viewModel.OptionsCommand);
            this.RegisterCommand(8194u, viewModel.StartExeCommand);
            this.RegisterCommand(8450u, viewModel.StartUnitTestCommand);
            this.RegisterCommand(8195u, viewModel.StartAspNetCommand);
            this.RegisterCommand(8196u, viewModel.StartServiceCommand);
            this.RegisterCommand(8310u, viewModel.StartWpfAppCommand);
            // The cast picks the base.AddCommand overload that takes NewCommandData.
            base.AddCommand(8704, (NewCommandData)viewModel.ProfileTestsCommandData);
            this.RegisterCommand(8320u, viewModel.StartSilverlightCommand);
            this.RegisterCommand(8337u, viewModel.StartWinStoreCommand);
            base.AddCommand(8297, viewModel.AttachCommandData);
            base.AddCommand(8308, viewModel.ImportDumpCommandData);
            this.RegisterCommand(8294u, viewModel.OpenProjectCommand);
            this.RegisterCommand(8293u, viewModel.NewProjectCommand);
            this.RegisterCommand(8295u, viewModel.SaveProjectCommand);
            this.RegisterCommand(8296u, viewModel.SaveProjectAsCommand);
            this.RegisterCommand(8292u, viewModel.ShowProjectsExplorer);
        }

        /// <summary>
        /// Every id passed here is far below int.MaxValue, so the cast keeps its value.
        /// </summary>
        private void RegisterCommand(uint commandId, ICommand command)
        {
            base.AddCommand((int)commandId, command);
        }
    }
}
