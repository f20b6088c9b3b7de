/*
 * Client-side view of IRemoteAsyncCallback. The Name makes it match that contract on the wire, and
 * it adds a Begin/End pair so Completed can also be sent without blocking.
 */
using System;
using System.ServiceModel;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// The callback contract is IRemoteAsyncService, so the other end can call ConnectToAgent and
    /// CancelRequested back over this session.
    /// </summary>
    [ServiceContract(Name="IRemoteAsyncCallback", SessionMode=SessionMode.Required, CallbackContract=typeof(IRemoteAsyncService))]
    [ServiceKnownType(typeof(AsyncResult<SessionSyncData>))]
    [ServiceKnownType(typeof(ProfilerException))]
    [ServiceKnownType(typeof(RemoteAsyncOp<SessionSyncData>))]
    public interface IRemoteAsyncCallbackClient
    {
    
        [OperationContract()]
        void InitAgent(System.Guid agentId, string accessKey);

        [OperationContract(IsOneWay=true)]
        void ProgressChanged(RemoteAsyncOp op, OpProgress progressState);

        [OperationContract(IsOneWay=true)]
        void Completed(RemoteAsyncOp op, RemoteAsyncResult result);

        [OperationContract(AsyncPattern=true, IsOneWay=true)]
        System.IAsyncResult BeginCompleted(RemoteAsyncOp op, RemoteAsyncResult result, System.AsyncCallback callback, object asyncState);

        void EndCompleted(System.IAsyncResult asyncResult);
    }
}
