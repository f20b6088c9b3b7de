/*
 * WCF contract through which an agent registers with a relay, unregisters by id and fetches its
 * relay connection settings. Each call passes an area access key, and failures can come back as
 * typed ProfilerFault faults.
 */
using System;
using System.ServiceModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract()]
    [ServiceKnownType(typeof(AzureRelayServerConnectionSettings))]
    public interface IRemoteAgentRelayService
    {
    
        [OperationContract()]
        [FaultContract(typeof(ProfilerFault))]
        void AddAgent(RemoteAgentInfo agentInfo, string areaAccessKey);
    
        [OperationContract()]
        [FaultContract(typeof(ProfilerFault))]
        void RemoveAgent(System.Guid agentId, string areaAccessKey);
    
        [OperationContract()]
        [FaultContract(typeof(ProfilerFault))]
        RelayServerConnectionSettings GetAgentConnectionSettings(System.Guid agentId, string areaAccessKey);
    }
}
