/*
 * Asynchronously reports whether Silverlight is installed, and reads package info from a package
 * path.
 */
using GaltaVan.NetMemProfiler.Core.Serialization;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
    public interface IClientSilverlightService
    {
        Task<bool> GetIsSilverlightInstalled();

        Task<SilverlightPackageInfo> GetSilverlightPackageInfo(string packagePath);
    }
}
