/*
 * Adapts a remote IIS provider client, whose operations come as Begin/End pairs, to Task-returning
 * methods by passing each pair to Task.Factory.FromAsync with no state object. Every call goes
 * through the one client given to the constructor, and nothing is cached, so each method makes a
 * fresh remote request. Only GetInstalledIisExpress adds logic: it falls back to an older remote
 * operation when the server rejects the newer one.
 */
using System;
using System.ServiceModel;
using GaltaVan.Profiler.Remote.Services;
using System.Threading.Tasks;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.Profiler
{
    internal class IisProviderWrapper : IIisProviderWrapper
    {
        private Remote.Services.IIisProviderServiceClient remoteProvider;

        internal IisProviderWrapper(Remote.Services.IIisProviderServiceClient remoteProvider)
        {
            this.remoteProvider = remoteProvider;
        }

        public async Task<InstalledIisExpress> GetInstalledIisExpress()
        {
            try
            {
                // If the server lacks this operation, the ActionNotSupportedException comes out of
                // the awaited task, and the catch below retries with the older boolean query.
                InstalledIisExpress info = await Task.Factory.FromAsync(
                    this.remoteProvider.BeginGetInstalledIisExpress,
                    this.remoteProvider.EndGetInstalledIisExpress,
                    null);

                return info;
            }
            catch (ActionNotSupportedException )
            {
                // Server doesn't have the GetInstalledIisExpress method, try IsIisExpressInstalled
                bool isInstalled = await Task.Factory.FromAsync(
                   this.remoteProvider.BeginGetIsIisExpressInstalled,
                   this.remoteProvider.EndGetIsIisExpressInstalled,
                   null);

                // A true answer becomes enum value 1 and false becomes 0, so this fallback only
                // agrees with the newer call while the enum keeps those numeric values.
                return (InstalledIisExpress)(isInstalled ? 1 : 0);
            }
        }

        public Task<IisExpressSite[]> GetDefaultIisExpressSites()
        {
            return Task.Factory.FromAsync(
                this.remoteProvider.BeginGetDefaultIisExpressSites,
                this.remoteProvider.EndGetDefaultIisExpressSites,
                null);
        }

        public Task<IisExpressSite[]> GetIisExpressSites(string configPath)
        {
            // The Begin method takes an extra parameter, so it does not fit FromAsync's plain
            // begin shape; the lambda captures configPath and passes on callback and state.
            return Task.Factory.FromAsync(
                (callback, state) => this.remoteProvider.BeginGetIisExpressSites(configPath, callback, state),
                this.remoteProvider.EndGetIisExpressSites,
                null);
        }

        public Task<string[]> GetIisVirtualDirectories()
        {
            return Task.Factory.FromAsync(
                this.remoteProvider.BeginGetIisVirtualDirectories,
                this.remoteProvider.EndGetIisVirtualDirectories,
                null);
        }

        public Task<string[]> GetIisAppPools()
        {
            return Task.Factory.FromAsync(
                this.remoteProvider.BeginGetIisAppPools,
                this.remoteProvider.EndGetIisAppPools,
                null);
        }

        public Task<IisState> GetIisState()
        {
            return Task.Factory.FromAsync(
                this.remoteProvider.BeginGetIisState,
                this.remoteProvider.EndGetIisState,
                null);
        }
    }
}
