/*
 * Duplex WCF contract for connecting to an agent and requesting cancellation of a remote
 * operation. Progress and results come back through the IRemoteAsyncCallbackClient callback on the
 * required session.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode=SessionMode.Required, CallbackContract=typeof(IRemoteAsyncCallbackClient))]
    [ServiceKnownType(typeof(ProfilerException))]
    [ServiceKnownType(typeof(RemoteAsyncOp<SessionSyncData>))]
    public interface IRemoteAsyncService
    {
    
        [OperationContract()]
        void ConnectToAgent(System.Guid agentId);

        [OperationContract(IsOneWay=true)]
        void CancelRequested(RemoteAsyncOp asyncOp);
    }
}
