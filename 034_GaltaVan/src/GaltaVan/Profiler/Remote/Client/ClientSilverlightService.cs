using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Unlike the other client services, these calls take no cancellation token and return the
    /// remote call's task directly.
    /// </summary>
    interface IClientSilverlightService
    {
        Task<bool> GetIsSilverlightInstalled();


        /// <summary>
        /// Asynchronously retrieves the properties of the specified application package.
        /// </summary>
        /// <param name="packagePath">The path of the package that should be retrieved.</param>
        /// <returns>A task object representing the asynchronous operation.</returns>
        Task<SilverlightPackageInfo> GetSilverlightPackageInfo(string packagePath);
    }

    class ClientSilverlightService : IClientSilverlightService
    {
        ISilverlightProviderServiceClient silverlightService;

        /// <summary>
        /// The argument is not checked for null, so a null client only fails when one of the
        /// methods is called.
        /// </summary>
        internal ClientSilverlightService(ISilverlightProviderServiceClient silverlightService)
        {
            this.silverlightService = silverlightService;
        }

        /// <summary>
        /// No async or ConfigureAwait here; the FromAsync task is handed back unchanged, and remote
        /// faults surface when the caller awaits it.
        /// </summary>
        public Task<bool> GetIsSilverlightInstalled()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(
                (cb, state) => this.silverlightService.BeginGetIsSilverlightInstalled(cb, state),
                (ar) => this.silverlightService.EndGetIsSilverlightInstalled(ar), null);
        }

        /// <summary>
        /// Asynchronously retrieves the properties of the specified application package.
        /// </summary>
        /// <param name="packagePath">The path of the package that should be retrieved.</param>
        /// <returns>A task object representing the asynchronous operation.</returns>
        public Task<SilverlightPackageInfo> GetSilverlightPackageInfo(string packagePath)
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(
                (cb, state) => this.silverlightService.BeginGetSilverlightPackageInfo(packagePath, cb, state),
                (ar) => this.silverlightService.EndGetSilverlightPackageInfo(ar), null);
        }
    }
}
