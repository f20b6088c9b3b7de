/*
 * WCF contract that returns remote agent info, plus a client contract under the same contract name
 * that adds a Begin/End asynchronous pair. Under the WCF async pattern, that pair and the
 * synchronous method map to the same operation.
 */
using System;
using System.ServiceModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract]
    public interface IDirectRemoteClientService
    {
        [OperationContract]
        RemoteAgentInfo GetRemoteAgent();
    }
   
    [ServiceContract(Name = nameof(IDirectRemoteClientService))]
    public interface IDirectRemoteClientServiceClient
    {
        [OperationContract]
        RemoteAgentInfo GetRemoteAgent();

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetRemoteAgent(AsyncCallback callback, object asyncState);
        RemoteAgentInfo EndGetRemoteAgent(IAsyncResult result);
    }
}
