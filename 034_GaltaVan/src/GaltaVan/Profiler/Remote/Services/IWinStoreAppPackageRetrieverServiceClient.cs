/*
 * Client view of IWinStoreAppPackageRetrieverService, named to match it. The Begin/End pair lets
 * GetLaunchableApps be called asynchronously.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(Name="IWinStoreAppPackageRetrieverService")]
    public interface IWinStoreAppPackageRetrieverServiceClient
    {
    
        [OperationContract()]
        [FaultContract(typeof(ProfilerFault))]
        WinStoreAppCollection GetLaunchableApps(System.Guid collectionId, int firstAppIndex);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginGetLaunchableApps(System.Guid collectionId, int firstAppIndex, System.AsyncCallback callback, object state);

        WinStoreAppCollection EndGetLaunchableApps(System.IAsyncResult res);
    }
}
