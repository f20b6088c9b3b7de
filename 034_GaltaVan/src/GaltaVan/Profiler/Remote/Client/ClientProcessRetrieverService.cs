using System;

using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Defines the interface for the service used by the profiler client to retrieve information about process on the local machine.
    /// </summary>
    internal interface IClientProcessRetrieverService
    {
        /// <summary>
        /// Returns the requested processes.
        /// </summary>
        /// <param name="processType">The type of processes to return.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>An asynchronous task returning the requested processes.</returns>
        Task<ExtendedProcessInfo[]> GetProcesses( ProcessType processType, CancellationToken cancellationToken );
    }

    /// <summary>
    /// Wraps the remote process retriever client; this class holds the client but does not close or
    /// dispose it.
    /// </summary>
    class ClientProcessRetrieverService : IClientProcessRetrieverService
    {
readonly IProcessRetrieverServiceClient service;
        internal ClientProcessRetrieverService(IProcessRetrieverServiceClient remoteService)
        {
            Check.ArgumentNotNull(remoteService, "remoteService");
            this.service = remoteService;
        }


        public async Task<ExtendedProcessInfo[]> GetProcesses( ProcessType processType, CancellationToken cancellationToken)
        {
            // Casts the client-side enum to the serialization enum by numeric value, so both enums
            // must keep matching underlying values.
            var iProcessType = (GaltaVan.NetMemProfiler.Core.Serialization.ProcessType)processType;
            ExtendedProcessInfo[] processes =
                await System.Threading.Tasks.Task.Factory.FromAsync(
                    (cb, state) => this.service.BeginGetProcesses(iProcessType, cb, state),
                    (ar) => this.service.EndGetProcesses(ar), null)
                                                .ConfigureAwait(false);

            // The token only takes effect once the whole process list has been received; the
            // remote call itself is never interrupted.
            cancellationToken.ThrowIfCancellationRequested();

            return processes;
        }


    }
}
