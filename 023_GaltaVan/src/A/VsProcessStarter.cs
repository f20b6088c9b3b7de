/*
 * Starts, launches or attaches processes for the profiler through the application's VsService, so
 * that the development environment's debugger is attached to them. StartProcess either starts the
 * process itself, runs the initializer, attaches and then resumes the primary thread, or hands the
 * whole launch to VsService and blocks for the result. AttachProcess runs its attach through the
 * event invoker's sync context and rethrows failures on the caller. The snapshot hooks do nothing.
 */
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace A
{
    internal class VsProcessStarter : ICustomProcessStarter
    {
        private readonly VsOutOfProcProfilerApplication application;
        private readonly EventInvoker eventInvoker;
        private IExceptionHandler exceptionHandler;

        internal VsProcessStarter(VsOutOfProcProfilerApplication application, IExceptionHandler exceptionHandler, EventInvoker eventInvoker)
        {
            this.application = application;
            this.eventInvoker = eventInvoker;
            this.exceptionHandler = exceptionHandler;
        }

        private static readonly ILogger Log = LoggerManager.GetLogger("A.VsProcessStarter");

        public bool AllowDeclarativeAssertions => false;

        /// <summary>
        /// Returns null when the start or attach fails. The failure is reported to the exception
        /// handler instead of thrown.
        /// </summary>
        public ProcessInfo StartProcess(System.Diagnostics.ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
        {
            StartedProcessInfo startedProcess = null;
            try
            {
                if (processInitializer != null)
                {
                    // The order matters: the initializer and the debugger attach both happen
                    // before ResumePrimaryThread lets the process continue.
                    ProcessInfo processInfo = ProcessInfo.StartProcess(startInfo, true);
                    processInitializer(processInfo);
                    // The enum cast converts by underlying value, so both ProcessType enums must
                    // keep the same numbers.
                    startedProcess = this.application.VsService.AttachDebugger(VsProcessInfoConverter.ToVsProcessInfo(processInfo), (GaltaVan.Profiler.VsIntegration.Serialization.ProcessType)processType);
                    processInfo.ResumePrimaryThread();
                }
                else
                {
                    Task<StartedProcessInfo> launchTask = this.application.VsService.LaunchDebuggerAsync(startInfo, (GaltaVan.Profiler.VsIntegration.Serialization.ProcessType)processType, null, this.application.Preferences.AnyCPUAs32bit);
                    // Blocks the calling thread until the launch task finishes.
                    startedProcess = GaltaVan.Threading.TaskExtensions.AwaiterResult(launchTask);
                }
            }
            catch (Exception ex)
            {
                // If ResumePrimaryThread throws after a successful attach, startedProcess is
                // already set, so the method still returns the converted info.
                this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
            }

            if (startedProcess == null)
            {
                return null;
            }

            return VsProcessInfoConverter.FromVsProcessInfo(startedProcess.ProcessInfo);
        }

        /// <summary>
        /// Takes a single app, wrapped in a one-item collection. A non-null processInitializer is
        /// rejected. The task is waited on with Result, so launch failures surface as an
        /// AggregateException instead of being reported.
        /// </summary>
        public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }

            if (processInitializer != null)
            {
                throw new NotImplementedException("processInitializer not implemented in LaunchAppPackage");
            }

            StartedProcessInfo startedProcess = null;
            var apps = new WinStoreAppCollection(new WinStoreApp[] { app });
            Task<StartedProcessInfo> launchTask = this.application.VsService.LaunchAppPackageAsync(apps, environment, this.application.Preferences.AnyCPUAs32bit);
            startedProcess = launchTask.Result;
            if (startedProcess != null)
            {
                if (startedProcess.ProcessInfo == null)
                {
                    return null;
                }

                return VsProcessInfoConverter.FromVsProcessInfo(startedProcess.ProcessInfo);
            }

            return null;
        }

        /// <summary>
        /// The attach runs on the sync context's thread through Invoke. Non-fatal exceptions are
        /// captured inside the delegate and rethrown here once Invoke has returned. Fatal ones are
        /// rethrown inside the delegate.
        /// </summary>
        public ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType)
        {
            StartedProcessInfo startedProcess = null;
            Exception attachException = null;

            this.eventInvoker.SyncContext.Invoke(() =>
            {
                try
                {
                    startedProcess = this.application.VsService.AttachDebugger(VsProcessInfoConverter.ToVsProcessInfo(procInfo), (GaltaVan.Profiler.VsIntegration.Serialization.ProcessType)processType);
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }

                    attachException = ex;
                }
            });

            if (attachException != null)
            {
                throw attachException;
            }

            // A null result from AttachDebugger means nothing was attached and is returned as
            // null.
            if (startedProcess == null)
            {
                return null;
            }

            return VsProcessInfoConverter.FromVsProcessInfo(startedProcess.ProcessInfo);
        }

        /// <summary>
        /// The debugger of the development environment is told of a snapshot through the session's
        /// snapshot callback (VsSnapshotCallback), so nothing is done here.
        /// </summary>
        public void BeginCollectSnapshot(int processId)
        {
        }

        public void EndCollectSnapshot()
        {
        }
    }
}
