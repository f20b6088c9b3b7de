/*
 * Forwards profiler session and snapshot events to the application's VsService. Connect and
 * disconnect skip the call when VsService is null and swallow any failure, with connect logging
 * its start, error and end. BeginCollectSnapshot waits for the asynchronous collection and reports
 * failures. EndCollectSnapshot passes straight through.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using System;
using System.Threading.Tasks;

namespace A
{
    internal class VsSnapshotCallback : ISnapshotCallback
    {
        private readonly VsOutOfProcProfilerApplication application;
        private readonly IExceptionHandler exceptionHandler;

        internal VsSnapshotCallback(VsOutOfProcProfilerApplication application, IExceptionHandler exceptionHandler)
        {
            this.application = application;
            this.exceptionHandler = exceptionHandler;
        }

        private static readonly ILogger Log = LoggerManager.GetLogger("A.VsSnapshotCallback");

        public void SessionConnected(ProcessInfo profiledProcess, long debuggerExchangeEntryPoint)
        {
            Log.Info(string.Format("Begin SessionConnected: {0}", profiledProcess.Id));
            try
            {
                this.application.VsService?.AddProfiledProcess(profiledProcess.Id, debuggerExchangeEntryPoint);
            }
            catch (Exception)
            {
                // Only the process id is logged, not the exception itself.
                Log.Info(string.Format("Error when calling AddProfiledProcess: {0}", profiledProcess.Id));
            }
            finally
            {
                Log.Info(string.Format("End SessionConnected: {0}", profiledProcess.Id));
            }
        }

        public void SessionDisconnected(ProcessInfo profiledProcess)
        {
            try
            {
                // Failures are ignored without logging.
                this.application.VsService?.RemoveProfiledProcess(profiledProcess.Id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A processId of 0 skips the call. The result is true either way, even when collection
        /// failed, and VsService is not null-checked here.
        /// </summary>
        public bool BeginCollectSnapshot(int processId, bool inspectionSnapshot)
        {
            if (processId != 0)
            {
                try
                {
                    Task collectTask = this.application.VsService.BeginCollectSnapshotAsync(processId, inspectionSnapshot);
                    GaltaVan.Threading.TaskExtensions.AwaiterResult(collectTask);
                }
                catch (Exception ex)
                {
                    this.exceptionHandler.HandleException(ex, UnexpectedExceptionAction.Report);
                }
            }

            return true;
        }

        public void EndCollectSnapshot()
        {
            // No try and no null check, so any exception propagates to the caller.
            this.application.VsService.EndCollectSnapshot();
        }
    }
}
