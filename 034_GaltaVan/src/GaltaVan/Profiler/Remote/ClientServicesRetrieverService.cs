/*
 * Wraps the remote services-retriever client's Begin/End pair in a Task-returning method using
 * Task.Factory.FromAsync. The constructor passes the client to Check.ArgumentNotNull before
 * storing it.
 */
namespace GaltaVan.Profiler.Remote
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Remote.Client;
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;

    internal class ClientServicesRetrieverService : IClientServicesRetrieverService
    {
        readonly Services.IServicesRetrieverServiceClient remoteService;

        internal ClientServicesRetrieverService(Services.IServicesRetrieverServiceClient remoteService)
        {
            Check.ArgumentNotNull(remoteService, nameof(remoteService));

            this.remoteService = remoteService;
        }

        public async Task<WindowsServiceInfo[]> GetServicesAsync()
        {
            // ConfigureAwait(false) lets the continuation run on any thread instead of returning
            // to the caller's context.
            return await Task.Factory.FromAsync(
                this.remoteService.BeginGetServices,
                this.remoteService.EndGetServices,
                null).ConfigureAwait(false);
        }
    }
}
