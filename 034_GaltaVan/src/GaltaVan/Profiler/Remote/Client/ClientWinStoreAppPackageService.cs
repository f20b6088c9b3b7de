/*
 * Fetches the launchable Windows Store apps from a remote service in pages, sending one request id
 * with each call and merging the partial collections until the result is complete.
 */
using System;

using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;

namespace GaltaVan.Profiler.Remote.Client
{
    internal interface IClientWinStoreAppRetriever
    {
        /// <summary>
        /// Retrieves all the currently installed Windows Store applications.
        /// </summary>
        /// <returns>An asynchronous task object returning the properties of the currently installed Windows Store applicationas.</returns>
        Task<WinStoreAppCollection> GetLaunchableApps( CancellationToken cancellationToken );
    }

    class ClientWinStoreAppRetriever : IClientWinStoreAppRetriever
    {
IWinStoreAppPackageRetrieverServiceClient service;

        internal ClientWinStoreAppRetriever(IWinStoreAppPackageRetrieverServiceClient service)
        {
            Check.ArgumentNotNull(service, "service");
            this.service = service;
        }

        public async Task<WinStoreAppCollection> GetLaunchableApps( CancellationToken cancellationToken )
        {
            WinStoreAppCollection fullResult = null;

            // One id is created per call to GetLaunchableApps and reused for every page request in
            // the loop.
            var requestGuid = Guid.NewGuid();

            do
            {
                // The offset is the count of apps gathered so far: 0 first, then 50 after a first
                // page of 50 apps.
                WinStoreAppCollection partialResult =
                    await System.Threading.Tasks.Task.Factory.FromAsync(
                        (cb, state) => this.service.BeginGetLaunchableApps(requestGuid, fullResult == null ? 0 : fullResult.Apps.Length, cb, state),
                        (ar) => this.service.EndGetLaunchableApps(ar), null)
                                                     .ConfigureAwait(false);

                // Cancellation is checked only after a page arrives; a pending request runs to
                // completion.
                cancellationToken.ThrowIfCancellationRequested();

                // The first page becomes the accumulator and later pages merge into it; looping
                // stops once its IsPartial is false.
                if (fullResult != null)
                    fullResult.Merge(partialResult);
                else
                    fullResult = partialResult;
            }
            while (fullResult.IsPartial);

            return fullResult;
        }
    }
}
