/*
 * Supplies the local machine's launchable Windows Store apps as an already completed task,
 * querying WinStoreHelper synchronously and ignoring the cancellation token.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    internal sealed class LocalWinStoreAppRetrieverService : IClientWinStoreAppRetriever
    {
        public Task<WinStoreAppCollection> GetLaunchableApps(System.Threading.CancellationToken cancellationToken)
        {
            return Task.FromResult(new WinStoreAppCollection(WinStoreHelper.GetLaunchableApps(false)));
        }
    }
}
