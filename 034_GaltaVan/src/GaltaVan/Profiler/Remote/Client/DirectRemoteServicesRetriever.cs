/*
 * Adapts the Begin/End asynchronous pair of the remote services-retriever client to a
 * task-returning client interface.
 */
using System;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
	using Diagnostics;
	using Remote.Services;

	internal class DirectRemoteServicesRetriever : IClientServicesRetrieverService
	{
		private readonly IServicesRetrieverServiceClient remoteService;

		internal DirectRemoteServicesRetriever(IServicesRetrieverServiceClient remoteService)
		{
			Arguments.CheckNotNull(remoteService, "remoteService");

			this.remoteService = remoteService;
		}

		public async Task<WindowsServiceInfo[]> GetServicesAsync()
		{
			// ConfigureAwait(false) lets the result continue on any thread rather than the
			// caller's context.
			return await Task.Factory.FromAsync(this.remoteService.BeginGetServices, this.remoteService.EndGetServices, null).ConfigureAwait(false);
		}
	}
}
