/*
 * Client view of ISessionSyncProducerService, named to match it on the wire. Each operation has a
 * synchronous method plus a Begin/End pair, and WCF treats that pair as the same operation.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(Name="ISessionSyncProducerService")]
    public interface ISessionSyncProducerServiceClient
    {
    
        [OperationContract()]
        void SessionSyncDataGenerated(string accessKey, System.Guid agentId, SessionSyncData syncData);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginSessionSyncDataGenerated(string accessKey, System.Guid agentId, SessionSyncData syncData, System.AsyncCallback callback, object asyncState);

        /// <summary>
        /// Call this with the IAsyncResult from BeginSessionSyncDataGenerated to finish the call;
        /// errors from the service surface here.
        /// </summary>
        void EndSessionSyncDataGenerated(System.IAsyncResult res);

        [OperationContract()]
        void StreamUploaded(string accessKey, System.Guid agentId, SessionId sessionId, System.Guid streamId);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginStreamUploaded(string accessKey, System.Guid agentId, SessionId sessionId, System.Guid streamId, System.AsyncCallback callback, object asyncState);

        void EndStreamUploaded(System.IAsyncResult res);

        [OperationContract()]
        void SessionRemoved(string accessKey, System.Guid agentId, SessionId sessionId);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginSessionRemoved(string accessKey, System.Guid agentId, SessionId sessionId, System.AsyncCallback callback, object asyncState);

        void EndSessionRemoved(System.IAsyncResult res);
    }
}
