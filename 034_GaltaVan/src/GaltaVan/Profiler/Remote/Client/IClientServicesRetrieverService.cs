/*
 * Asynchronously lists Windows services and takes no cancellation token.
 */
using GaltaVan.Diagnostics;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IClientServicesRetrieverService
    {
        Task<WindowsServiceInfo[]> GetServicesAsync();
    }
}
