/*
 * Asynchronously fetches the launchable Windows Store apps and supports cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IClientWinStoreAppRetriever
    {
        Task<WinStoreAppCollection> GetLaunchableApps(CancellationToken cancellationToken);
    }
}
