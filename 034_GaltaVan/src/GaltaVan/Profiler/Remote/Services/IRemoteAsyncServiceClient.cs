/*
 * Client-side view of IRemoteAsyncService, named to match it on the wire. It adds Begin/End pairs
 * so ConnectToAgent and CancelRequested can be called without blocking, and callbacks arrive
 * through IRemoteAsyncCallback.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(Name="IRemoteAsyncService", CallbackContract=typeof(IRemoteAsyncCallback))]
    [ServiceKnownType(typeof(ProfilerException))]
    [ServiceKnownType(typeof(RemoteAsyncOp<SessionSyncData>))]
    public interface IRemoteAsyncServiceClient
    {
    
        [OperationContract()]
        void ConnectToAgent(System.Guid agentId);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginConnectToAgent(System.Guid agentId, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Call this with the IAsyncResult from BeginConnectToAgent to finish the call; any error
        /// from the service surfaces here.
        /// </summary>
        void EndConnectToAgent(System.IAsyncResult asyncResult);

        [OperationContract(IsOneWay=true)]
        void CancelRequested(RemoteAsyncOp asyncOp);

        [OperationContract(AsyncPattern=true, IsOneWay=true)]
        System.IAsyncResult BeginCancelRequested(RemoteAsyncOp asyncOp, System.AsyncCallback callback, object asyncState);

        void EndCancelRequested(System.IAsyncResult asyncResult);
    }
}
