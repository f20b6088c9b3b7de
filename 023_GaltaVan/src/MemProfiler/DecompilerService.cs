using System;
using System.Threading.Tasks;
using GaltaVan.Profiler.Services;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Threading;
using GaltaVan.NetMemoryProfiler;

namespace MemProfiler
{
    internal class DecompilerService : IDecompilerService
    {
        private readonly OutOfProcServiceProvider m_Application;
        /// <summary>
        /// Null until first queried, then fixed; a service that becomes available later does not
        /// change a cached false.
        /// </summary>
        private bool? m_CanDecompile;

        internal DecompilerService(OutOfProcServiceProvider app)
        {
            m_Application = app;
        }

        public bool CanDecompileAny()
        {
            if (!m_CanDecompile.HasValue)
            {
                IOutOfProcVsService outOfProcVsService = m_Application.OutOfProcVsService;
                m_CanDecompile = outOfProcVsService?.CanDecompile() ?? false;
            }

            return m_CanDecompile.Value;
        }


        public bool CanDecompile(string assemblyPath, int token)
        {
            if (!m_CanDecompile.HasValue)
            {
                IOutOfProcVsService outOfProcVsService = m_Application.OutOfProcVsService;
                m_CanDecompile = outOfProcVsService?.CanDecompile() ?? false;
            }

            return m_CanDecompile.Value;
        }

        /// <summary>
        /// With CancellationToken.None the task id stays Guid.Empty and no cancel callback is
        /// registered. Otherwise a fresh id lets the callback call CancelAsync for this request,
        /// ignoring any error. A cancelled fault becomes OperationCanceledException, and other
        /// failures return "".
        /// </summary>
        public async Task<string> DecompileAsync(string assemblyPath, int token, System.Threading.CancellationToken cancellationToken)
        {
            IOutOfProcVsService outOfProcVsService = m_Application.OutOfProcVsService;
            if (outOfProcVsService != null)
            {
                Guid taskId = Guid.Empty;
                if (cancellationToken != System.Threading.CancellationToken.None)
                {
                    taskId = Guid.NewGuid();
                }

                try
                {
                    var task = outOfProcVsService.GetDecompiledAsync(assemblyPath, token, taskId);
                    if (taskId != Guid.Empty)
                    {
                        cancellationToken.Register(() =>
                        {
                            try
                            {
                                outOfProcVsService.CancelAsync(taskId);
                            }
                            catch
                            {
                            }
                        });
                    }

                    var result = await task;
                    // Raises cancellation even if the result arrived after the token was
                    // cancelled.
                    cancellationToken.ThrowIfCancellationRequested();
                    return result;
                }
                catch (System.ServiceModel.FaultException<OperationCancelledFault>)
                {
                    throw new OperationCanceledException();
                }
                catch (Exception)
                {

                }
            }

            return "";
        }

        /// <summary>
        /// The token is not passed to the service, and any failure is ignored.
        /// </summary>
        public async Task ShowDecompiledAsync(string assemblyPath, int token, System.Threading.CancellationToken cancellationToken)
        {
            IOutOfProcVsService outOfProcVsService = m_Application.OutOfProcVsService;
            if (outOfProcVsService != null)
            {
                try
                {
                    await outOfProcVsService.ShowDecompiledAsync(assemblyPath, token);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
