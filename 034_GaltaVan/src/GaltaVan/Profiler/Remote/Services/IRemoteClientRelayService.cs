/*
 * WCF contract that lets a client list remote agents and fetch the relay connection settings for
 * one agent by its id.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract()]
    [ServiceKnownType(typeof(AzureRelayServerConnectionSettings))]
    public interface IRemoteClientRelayService
    {
    
        [OperationContract()]
        RemoteAgentInfo[] GetRemoteAgents();
    
        [OperationContract()]
        RelayServerConnectionSettings GetAgentConnectionSettings(System.Guid agentId);
    }
}
