/*
 * Exposes connect, initialize and shutdown to the host as one shared service instance, forwarding
 * each to the provider on the sync context. Connect and ShutDown wait through Invoke, while
 * initialization returns InvokeAsync's task, which completes with the provider's result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [ServiceBehavior(UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single)]
    class OutOfProcServiceBase : GaltaVan.Profiler.VsIntegration.OutOfProc.IOutOfProcService
    {
        private readonly IOutOfProcServiceProvider serverImpl;
        private readonly IReentrantSyncContext syncContext;

        internal OutOfProcServiceBase(IOutOfProcServiceProvider serverImpl, IReentrantSyncContext syncContext)
        {
            this.serverImpl = serverImpl;
            this.syncContext = syncContext;
        }

        /// <summary>
        /// The host's process id is stored on the context before the call returns.
        /// </summary>
        public void Connect(int hostProcId)
        {
            syncContext.Invoke(()=>this.serverImpl.SetInitProcessId(hostProcId));
        }


        public Task<bool> InitializeProfilerServiceAsync()
        {
            return syncContext.InvokeAsync(this.InitializeProfilerService);
        }

        public void ShutDown()
        {
            // Waits until the provider has taken the shutdown request on the context.
            syncContext.Invoke(this.serverImpl.RequestShutdown);
        }

        private bool InitializeProfilerService()
        {
            return serverImpl.InitializeProfilerService();
        }
    }
}
