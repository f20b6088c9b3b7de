/*
 * Exposes a remote IIS and IIS Express query service as Task-returning methods by wrapping each
 * Begin/End pair of the service client with Task.Factory.FromAsync. Each public method starts the
 * remote call through the client, and a private End helper completes it once the operation
 * finishes. GetInstalledIisExpress first tries the richer operation and, if the service rejects
 * it, falls back to a yes/no operation.
 */
using System;
using System.Threading.Tasks;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Services;


namespace GaltaVan.Profiler.Remote.Client {
    internal class IisProviderWrapper : IIisProviderWrapper {
        /// <summary>
        /// Every call goes through this single client, set once by the constructor.
        /// </summary>
        private IIisProviderServiceClient client;

        internal IisProviderWrapper(IIisProviderServiceClient client) {
            this.client = client;
        }

        /// <summary>
        /// If the service throws ActionNotSupportedException for this operation, the exception is
        /// swallowed and the method falls through to the boolean fallback below; any other
        /// exception propagates to the awaiting caller.
        /// </summary>
        public async Task<InstalledIisExpress> GetInstalledIisExpress() {
            try {
                IAsyncResult nResult = this.client.BeginGetInstalledIisExpress(null, null);
                return
                    await
                    Task<InstalledIisExpress>.Factory.FromAsync(nResult, this.EndGetInstalledIisExpress);
            }
            catch (System.ServiceModel.ActionNotSupportedException) {
            }

            // The fallback's bool maps to the enum by numeric value: true becomes
            // (InstalledIisExpress)1 and false becomes (InstalledIisExpress)0.
            IAsyncResult fallbackResult = this.client.BeginGetIsIisExpressInstalled(null, null);
            return (InstalledIisExpress)(
                await
                Task<bool>.Factory.FromAsync(fallbackResult, this.EndGetIsIisExpressInstalled) ? 1 : 0);
        }

        /// <summary>
        /// The Begin call runs before the task exists, so an exception it throws reaches the caller
        /// directly rather than through the returned task; the same holds for the other non-async
        /// methods below.
        /// </summary>
        public Task<IISExpressSite[]> GetDefaultIisExpressSites() {
            IAsyncResult nResult = this.client.BeginGetDefaultIisExpressSites(null, null);
            return
                Task<IISExpressSite[]>.Factory.FromAsync(nResult, this.EndGetDefaultIisExpressSites);
        }

        public Task<IISExpressSite[]> GetIisExpressSites(string configPath) {
            IAsyncResult nResult = this.client.BeginGetIisExpressSites(configPath, null, null);
            return
                Task<IISExpressSite[]>.Factory.FromAsync(nResult, this.EndGetIisExpressSites);
        }

        public Task<string[]> GetIisVirtualDirectories() {
            IAsyncResult nResult = this.client.BeginGetIisVirtualDirectories(null, null);
            return
                Task<string[]>.Factory.FromAsync(nResult, this.EndGetIisVirtualDirectories);
        }

        public Task<string[]> GetIisAppPools() {
            IAsyncResult nResult = this.client.BeginGetIisAppPools(null, null);
            return
                Task<string[]>.Factory.FromAsync(nResult, this.EndGetIisAppPools);
        }

        public Task<IisState> GetIisState() {
            IAsyncResult nResult = this.client.BeginGetIisState(null, null);
            return
                Task<IisState>.Factory.FromAsync(nResult, this.EndGetIisState);
        }

        /// <summary>
        /// FromAsync calls these End helpers after the operation completes, so a fault raised by
        /// the client's End method surfaces as the task's exception.
        /// </summary>
        private InstalledIisExpress EndGetInstalledIisExpress(IAsyncResult result) {
            return this.client.EndGetInstalledIisExpress(result);
        }

        private bool EndGetIsIisExpressInstalled(IAsyncResult result) {
            return this.client.EndGetIsIisExpressInstalled(result);
        }

        private IISExpressSite[] EndGetDefaultIisExpressSites(IAsyncResult result) {
            return this.client.EndGetDefaultIisExpressSites(result);
        }

        private IISExpressSite[] EndGetIisExpressSites(IAsyncResult result) {
            return this.client.EndGetIisExpressSites(result);
        }

        private string[] EndGetIisVirtualDirectories(IAsyncResult result) {
            return this.client.EndGetIisVirtualDirectories(result);
        }

        private string[] EndGetIisAppPools(IAsyncResult result) {
            return this.client.EndGetIisAppPools(result);
        }

        private IisState EndGetIisState(IAsyncResult result) {
            return this.client.EndGetIisState(result);
        }
    }
}
