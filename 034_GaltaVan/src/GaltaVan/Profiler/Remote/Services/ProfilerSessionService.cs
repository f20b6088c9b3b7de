/*
 * Duplex callback contracts for a profiler session, which require a sessionful channel. The
 * callback contract names IProfilerSessionServiceClient as its own callback contract, and the
 * client-side mirror names IProfilerSessionService, so each side can call the other over one
 * connection. PrepareForBackgroundWork is request-reply, so the caller waits for it to return. The
 * sync-data and stream-upload notifications are one-way and return at once.
 */
using GaltaVan.Diagnostics;
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IProfilerSessionServiceClient))]
    public interface IProfilerSessionCallback : IRemoteAsyncCallback
    {
        [OperationContract]
        void PrepareForBackgroundWork(SessionId sessionId, RemoteAsyncOp asyncOp);

        [OperationContract(IsOneWay = true)]
        void SessionSyncDataGenerated(SessionId sessionId, int syncDataChangeCount, int streamsChangeCount);

        [OperationContract(IsOneWay = true)]
        void StreamUploaded(SessionId sessionId, Guid streamId);
    }

    [ServiceContract(Name = "IProfilerSessionCallback", SessionMode = SessionMode.Required, CallbackContract = typeof(IProfilerSessionService))]
    public interface IProfilerSessionCallbackClient : IRemoteAsyncCallbackClient
    {
        [OperationContract]
        void PrepareForBackgroundWork(SessionId sessionId, RemoteAsyncOp asyncOp);

        [OperationContract(IsOneWay = true)]
        void SessionSyncDataGenerated(SessionId sessionId, int syncDataChangeCount, int streamsChangeCount);

        /// <summary>
        /// One-way and asynchronous together: End completes once the message is sent, because no
        /// reply ever comes back.
        /// </summary>
        [OperationContract(AsyncPattern = true, IsOneWay = true)]
        IAsyncResult BeginSessionSyncDataGenerated(SessionId sessionId, int syncDataChangeCount, int streamsChangeCount, AsyncCallback callback, object asyncState);
        void EndSessionSyncDataGenerated(IAsyncResult res);

        [OperationContract(IsOneWay = true)]
        void StreamUploaded(SessionId sessionId, Guid streamId);

        [OperationContract(AsyncPattern = true, IsOneWay = true)]
        IAsyncResult BeginStreamUploaded(SessionId sessionId, Guid streamId, AsyncCallback callback, object asyncState);
        void EndStreamUploaded(IAsyncResult res);
    }
}
