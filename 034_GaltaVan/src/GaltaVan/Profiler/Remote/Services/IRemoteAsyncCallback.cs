/*
 * Duplex WCF contract used to report the progress and completion of remote async operations. Its
 * callback side is IRemoteAsyncServiceClient, so the other end can call back over the same
 * required session.
 */
using System;
using System.ServiceModel;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode=SessionMode.Required, CallbackContract=typeof(IRemoteAsyncServiceClient))]
    [ServiceKnownType(typeof(AsyncResult<SessionSyncData>))]
    [ServiceKnownType(typeof(ProfilerException))]
    [ServiceKnownType(typeof(RemoteAsyncOp<SessionSyncData>))]
    public interface IRemoteAsyncCallback
    {
    
        [OperationContract()]
        void InitAgent(System.Guid agentId, string accessKey);

        /// <summary>
        /// One-way, so the sender does not wait for a reply.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void ProgressChanged(RemoteAsyncOp op, OpProgress progressState);

        [OperationContract(IsOneWay=true)]
        void Completed(RemoteAsyncOp op, RemoteAsyncResult result);
    }
}
