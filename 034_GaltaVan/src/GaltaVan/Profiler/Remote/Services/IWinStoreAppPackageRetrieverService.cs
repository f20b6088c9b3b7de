/*
 * WCF contract that returns a WinStoreAppCollection for a collection id and a first app index.
 * Failures can come back as ProfilerFault faults.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract()]
    public interface IWinStoreAppPackageRetrieverService
    {
    
        [OperationContract()]
        [FaultContract(typeof(ProfilerFault))]
        WinStoreAppCollection GetLaunchableApps(System.Guid collectionId, int firstAppIndex);
    }
}
