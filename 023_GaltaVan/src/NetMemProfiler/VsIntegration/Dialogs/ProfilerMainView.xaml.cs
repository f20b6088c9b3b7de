/*
 * Connects a profiler tool window and process launching to an out-of-process host service. The
 * window class binds host-side command ids to view-model commands or shared routed commands, so
 * the host's menus and toolbar act on the same state as the window content. The factory picks a
 * project-aware process starter when the start info is a VsProfileProcessStartInfo and otherwise
 * defers to the standard factory. That starter asks the host service to launch the project under
 * the current session's id. It also marks known web-app helper processes by name and attaches a
 * debug launch action to each started-process record.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;

using VsOutOfProc = GaltaVan.Profiler.VsIntegration.OutOfProc;
using VsService = GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider;
using VsProfileProcessStartInfo = A.VsProjectProfileProcessStartInfo;
using VsDebugCustomStarter = A.VsProcessStarter;

namespace NetMemProfiler.VsIntegration.Dialogs
{
    internal class ProfilerMainOutOfProcView : global::A.OutOfProcWindowBase
    {
        /// <summary>
        /// Runs the base window setup with the package guid, content, focus element and host, and
        /// then registers commands, so every binding is made against a fully built window.
        /// </summary>
        public ProfilerMainOutOfProcView(FrameworkElement content, IInputElement focusElement,
            ProfilerMainViewModel viewModel,
            OutOfProcWindowId outOfProcWindowId, IOutOfProcWindowHostService outOfProcWindowHost)
            : base(global::A.OutOfProcGuids.guidProjectToolWindowPackage, content, focusElement, outOfProcWindowId, outOfProcWindowHost, null)
        {
            this.InitializeCommands(viewModel);
        }

        /// <summary>
        /// Each AddCommand pairs a host command id with something that executes it: a command
        /// object exposed by the view model, or a shared command (NavigationCommands,
        /// ProfilerCommands) that is routed through the element tree rather than held by the view
        /// model.
        /// </summary>
        private void InitializeCommands(ProfilerMainViewModel viewModel)
        {
            this.AddCommand(OutOfProcWindowCommands.OnlyDetectTrivialDuplicates, viewModel.OnlyDetectTrivialDuplicatesCommandData);
            this.AddCommand(OutOfProcWindowCommands.AutoDetectAllDuplicates, viewModel.AutoDetectAllDuplicatesCommandData);
            this.AddCommand(OutOfProcWindowCommands.NoAutoDetectTrivialDuplicates, viewModel.NoAutoDetectTrivialDuplicatesCommandData);
            this.AddCommand(OutOfProcWindowCommands.DetectDuplicates, viewModel.DetectDuplicatesCommand);

            this.AddCommand(OutOfProcWindowCommands.StartProfiling, viewModel.StartProfilerCommandData);

            this.AddCommand(OutOfProcWindowCommands.StopProfiling, viewModel.StopProfilerCommandData);

            this.AddCommand(OutOfProcWindowCommands.ManageSnapshots, viewModel.ManageSnapshotsCommand);

            this.AddCommand(OutOfProcWindowCommands.ShowMemoryLeaks, viewModel.ShowMemLeakCommandData);

            // Back and forward reuse the standard WPF navigation commands, so the host's buttons
            // behave like browser-style history in the content.
            this.AddCommand(OutOfProcWindowCommands.BrowseBack, NavigationCommands.BrowseBack);
            this.AddCommand(OutOfProcWindowCommands.BrowseForward, NavigationCommands.BrowseForward);

            this.AddCommand(OutOfProcWindowCommands.CollectPeakSnapshot, ProfilerCommands.CollectPeakSnapshot);

            this.AddCommand(OutOfProcWindowCommands.ResetPeakSnapshot, ProfilerCommands.ResetPeakSnapshot);

            this.AddCommand(OutOfProcWindowCommands.TrackPeakSnapshot, viewModel.TrackPeakSnapshotCommandData);

            this.AddCommand(OutOfProcWindowCommands.IgnoreFrameworkIssues, viewModel.IgnoreFrameworkIssuesCommandData);

            this.AddCommand(OutOfProcWindowCommands.OnlyNewIssues, viewModel.OnlyNewIssuesCommandData);

            this.AddCommand(OutOfProcWindowCommands.ManageFilters, ProfilerCommands.ManageFilters);

            this.AddCommand(OutOfProcWindowCommands.CancelAnalysis, viewModel.CancelAnalysisCommandData);
            this.AddCommand(OutOfProcWindowCommands.ShowPercent, viewModel.ShowPercentCommandData);
            this.AddCommand(OutOfProcWindowCommands.ShowPerSec, viewModel.ShowPerSecCommandData);

            this.AddCommand(OutOfProcWindowCommands.ShowConditionalFormatting, viewModel.ShowConditionalFormattingCommandData);
            this.AddCommand(OutOfProcWindowCommands.UseTotalsConditionalFormatting, viewModel.UseTotalsConditionalFormattingCommandData);
        }
    }

    internal class VsProfileProcessStarterFactory : StandardProcessStarterFactory
    {
        /// <summary>
        /// Both dependencies are handed unchanged to every VsProfileProcessStarter this factory
        /// creates.
        /// </summary>
        private readonly VsService vsService;
        private readonly IExceptionHandler exceptionHandler;

        internal VsProfileProcessStarterFactory(VsService vsService, IExceptionHandler exceptionHandler)
        {
            this.vsService = vsService;
            this.exceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// Only start info of the project-specific type takes the host-service launch path. For
        /// example, a plain ProfileProcessStartInfo goes to base.Create and gets the standard
        /// starter.
        /// </summary>
        public override ProcessStarter Create(GaltaVan.Profiler.ActiveSession session, GaltaVan.Profiler.ProfileProcessStartInfo startInfo)
        {
            if (startInfo is VsProfileProcessStartInfo vsStartInfo)
            {
                return new VsProfileProcessStarter(session, this.vsService, this.exceptionHandler, vsStartInfo);
            }

            return base.Create(session, startInfo);
        }
    }

    internal class VsProfileProcessStarter : ProcessStarter
    {
        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.VsIntegration.VsProfileProcessStarter");
        private readonly GaltaVan.Profiler.ActiveSession session;
        private readonly VsService vsService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly VsProfileProcessStartInfo vsStartInfo;

        private static readonly string[] netCoreWebAppHosts = { "iisexpresstray.exe", "VSLaunchBrowser.exe" };
        private static readonly string[] netFullWebAppHosts = { "iisexpresstray.exe", "VSLaunchBrowser.exe" };

        public VsProfileProcessStarter(GaltaVan.Profiler.ActiveSession session, VsService vsService,
            IExceptionHandler exceptionHandler, VsProfileProcessStartInfo startInfo)
            : base(startInfo)
        {
            this.session = session;
            this.vsService = vsService;
            this.vsStartInfo = startInfo;
            this.exceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// The base classification is always computed first. A match on a known web-app host name
        /// overrides it with WebAppHost, and any other process keeps the base result.
        /// </summary>
        protected override GaltaVan.Profiler.ProcessClassification GetProcessClassification(ProcessInfo processInfo, ProcessInfo startedProcessInfo)
        {
            GaltaVan.Profiler.ProcessClassification baseClassification = base.GetProcessClassification(processInfo, startedProcessInfo);

            string processName = processInfo.ProcessName;

            // The list is chosen by whether the project targets .NET Core, so each runtime can
            // keep its own set of host names.
            var webAppHosts = this.vsStartInfo.IsDotNetCore ? netCoreWebAppHosts : netFullWebAppHosts;
            foreach (string dbgLaunchAppName in webAppHosts)
            {
                // The match ignores case, so a process reported as "IISExpressTray.exe" still
                // matches "iisexpresstray.exe".
                if (string.Equals(dbgLaunchAppName, processName, StringComparison.OrdinalIgnoreCase))
                {
                    return GaltaVan.Profiler.ProcessClassification.WebAppHost;
                }
            }

            return baseClassification;
        }

        /// <summary>
        /// The project is launched by the host service, not started directly. The session id
        /// travels as a string so the launched process can be tied back to this profiling session.
        /// </summary>
        protected override async System.Threading.Tasks.Task StartProcessAsync(bool resourceTrackerEnabled,
            GaltaVan.Threading.OpInfoToken opInfo)
        {
            VsOutOfProc.IOutOfProcVsService serviceToken = this.vsService.OutOfProcVsService;

            // The service reference is read once into a local, so the null check and the call
            // below use the same instance. The exception thrown here is raised before the try
            // block, so it reaches the caller and does not go through the exception handler.
            if (serviceToken == null)
            {
                throw new InvalidOperationException("VsService not available (not connected or disconnected).");
            }

            try
            {
                // The third argument is true only when the configured custom starter is a
                // VsDebugCustomStarter, which selects a debug launch. The fourth argument passes
                // through the resource tracking choice.
                await serviceToken.StartProjectAsync(this.session.Id.ToString(), this.vsStartInfo.Project,
                        this.CustomStarter is VsDebugCustomStarter,
                        resourceTrackerEnabled)
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                // A failed launch is handed to the exception handler with the ThrowIfTesting
                // action rather than being rethrown here.
                this.exceptionHandler.HandleException(x, GaltaVan.Diagnostics.UnexpectedExceptionAction.ThrowIfTesting);
            }
        }

        protected override void NotifyProcessConnected(GaltaVan.Profiler.ProcessStarter.StartedProcess startedProcess, ProcessInfo process)
        {
            base.NotifyProcessConnected(startedProcess, process);
        }

        /// <summary>
        /// Wraps the base start step to record how the debugger launch should be performed on the
        /// started-process record.
        /// </summary>
        public GaltaVan.Profiler.ProcessStarter.StartProcessContext BeginStartProcess(bool resourceTrackerEnabled, DbgLaunchAction launchAction)
        {
            var context = base.BeginStartProcess(resourceTrackerEnabled);

            ((VsStartedProcess)context.StartedProcess).DbgLaunchAction = launchAction;
            return context;
        }

        /// <summary>
        /// Overridden so that every started process this starter creates can carry a
        /// DbgLaunchAction.
        /// </summary>
        protected override GaltaVan.Profiler.ProcessStarter.StartedProcess CreateStartedProcess(bool expectProcessInfo)
        {
            return new VsStartedProcess(this, expectProcessInfo);
        }

        protected class VsStartedProcess : GaltaVan.Profiler.ProcessStarter.StartedProcess
        {
            protected internal VsStartedProcess(GaltaVan.Profiler.ProcessStarter processStarter, bool expectProcessInfo)
                : base(processStarter, expectProcessInfo)
            {
            }

            /// <summary>
            /// Written by BeginStartProcess right after the base start step. It keeps its default
            /// value if a process is started another way.
            /// </summary>
            internal DbgLaunchAction DbgLaunchAction { get; set; }
        }
    }
}
