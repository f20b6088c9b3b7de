/*
 * Contract for querying IIS and IIS Express: whether Express is installed and its installed
 * details, default sites or sites from a config path, virtual directories, app pools and overall
 * state. The client contract reuses the service name through nameof and inherits every synchronous
 * operation. It adds a Begin/End pair for each, so every query can be made without blocking.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract]
    public interface IIisProviderService
    {
        /// <summary>
        /// Returns only a yes-or-no answer; GetInstalledIisExpress returns the fuller
        /// InstalledIisExpress object.
        /// </summary>
        [OperationContract]
        bool GetIsIisExpressInstalled();

        [OperationContract]
        IISExpressSite[] GetDefaultIisExpressSites();

        [OperationContract]
        IISExpressSite[] GetIisExpressSites(string configPath);

        [OperationContract]
        string[] GetIisVirtualDirectories();

        [OperationContract]
        string[] GetIisAppPools();

        [OperationContract]
        IisState GetIisState();

        [OperationContract]
        InstalledIisExpress GetInstalledIisExpress();
    }

    [ServiceContract(Name = nameof(IIisProviderService))]
    public interface IIisProviderServiceClient : IIisProviderService
    {
        /// <summary>
        /// Begin takes only the callback and state because the synchronous call has no arguments,
        /// and End returns its bool.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIsIisExpressInstalled(AsyncCallback callback, object asyncState);

        bool EndGetIsIisExpressInstalled(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetDefaultIisExpressSites(AsyncCallback callback, object asyncState);

        IISExpressSite[] EndGetDefaultIisExpressSites(IAsyncResult res);

        /// <summary>
        /// configPath comes before the callback and state, in the same order as in the synchronous
        /// call.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIisExpressSites(string configPath, AsyncCallback callback, object asyncState);

        IISExpressSite[] EndGetIisExpressSites(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIisVirtualDirectories(AsyncCallback callback, object asyncState);

        string[] EndGetIisVirtualDirectories(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIisAppPools(AsyncCallback callback, object asyncState);

        string[] EndGetIisAppPools(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIisState(AsyncCallback callback, object asyncState);

        IisState EndGetIisState(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetInstalledIisExpress(AsyncCallback callback, object asyncState);

        InstalledIisExpress EndGetInstalledIisExpress(IAsyncResult res);
    }
}
