/*
 * Task-based queries about IIS and IIS Express: installed Express info, default sites or sites
 * from a given config path, virtual directories, app pools and overall state.
 */
using GaltaVan.NetMemProfiler.Core.Serialization;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IIisProviderWrapper
    {
        Task<InstalledIisExpress> GetInstalledIisExpress();

        Task<IISExpressSite[]> GetDefaultIisExpressSites();

        Task<IISExpressSite[]> GetIisExpressSites(string configPath);

        Task<string[]> GetIisVirtualDirectories();
        
        Task<string[]> GetIisAppPools();

        Task<IisState> GetIisState();
    }
}
