/*
 * Wraps the remote services-retriever client's Begin/End call pair in an awaitable task that
 * yields the array of Windows service descriptions.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.Threading.Tasks;

namespace A
{
    internal class ClientServicesRetrieverService : IClientServicesRetrieverService
    {
        private readonly IServicesRetrieverServiceClient remoteService;

        internal ClientServicesRetrieverService(IServicesRetrieverServiceClient remoteService)
        {
            Check.ArgumentNotNull(remoteService, "remoteService");

            this.remoteService = remoteService;
        }

        public async Task<WindowsServiceInfo[]> GetServicesAsync()
        {
            // BeginGetServices runs before FromAsync is entered, and the task completes through
            // EndGetServices; ConfigureAwait(false) lets the continuation run off the caller's
            // context.
            return await Task.Factory.FromAsync<WindowsServiceInfo[]>(
                    this.remoteService.BeginGetServices(null, null), 
                    this.remoteService.EndGetServices).ConfigureAwait(false);
        }
    }
}
