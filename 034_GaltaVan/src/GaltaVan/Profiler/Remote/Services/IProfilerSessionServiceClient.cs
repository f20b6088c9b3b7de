namespace GaltaVan.Profiler.Remote.Services
{
    using GaltaVan.NetMemProfiler.Core.Serialization;
    using GaltaVan.Profiler.RealTime.PerfCounters;
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Defines the interface used for consuming the IProfilerSessionService service.
    /// </summary>
    [ServiceContract(Name = "IProfilerSessionService", SessionMode = SessionMode.Required, CallbackContract = typeof(IProfilerSessionCallback))]
    public interface IProfilerSessionServiceClient : IRemoteAsyncServiceClient
    {
        #region Start/Stop

        /// <summary>
        /// Connects the session using the specified <paramref name="sessionId" />. After the session
        /// is connected the client must call <see cref="M:GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient.Start(GaltaVan.Profiler.Remote.Services.SessionId,System.TimeSpan,System.Int32)" /> to start
        /// profiling & data collection.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>
        /// A structure with session information for the connected session.
        /// </returns>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        SessionSyncData ConnectSession(SessionId sessionId);

        /// <summary>
        /// Begins the connect operation.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">Optional async state.</param>
        /// <returns>
        /// The result.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginConnectSession(SessionId sessionId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the connect operation.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <returns>
        /// A structure with session information for the connected session.
        /// </returns>
        SessionSyncData EndConnectSession(IAsyncResult res);

        /// <summary>
        /// Disconnects the specified session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="SessionNotFoundFault">Thrown if any fault occurs.</exception>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        void DisconnectSession(SessionId sessionId);

        /// <summary>
        /// Begins an asynchronous operation to disconnect the session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDisconnectSession(SessionId sessionId, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous disconnect operation.
        /// </summary>
        /// <param name="res">The async result that should represent the end async operation.</param>
        void EndDisconnectSession(IAsyncResult res);

        /// <summary>
        /// Creates a new session using the specified parameters.
        /// </summary>
        /// <param name="createParams">A structure that specifies the the basic parameters for the new session.</param>
        /// <returns>
        /// A structure containing the current session information.
        /// </returns>
        /// <exception cref="SessionCreationFault">Thrown if any fault occurs.</exception>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData CreateSession(RemoteSessionCreateParams createParams);

        /// <summary>
        /// Begins the create session.
        /// </summary>
        /// <param name="createParams">The create parameters.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the asynchronous.</param>
        /// <returns>The result.</returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCreateSession(RemoteSessionCreateParams createParams, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends the create session.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>
        /// A structure containing the new and complete session information.
        /// </returns>
        SessionSyncData EndCreateSession(IAsyncResult result);

        /// <summary>
        /// Starts profiling and data collection. If the session has been started previously but
        /// stopped with a call to <see cref="M:GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient.Stop(GaltaVan.Profiler.Remote.Services.SessionId,System.Int32)" /> this will resume profiling
        /// and continue data collection. Call <see cref="M:GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient.Stop(GaltaVan.Profiler.Remote.Services.SessionId,System.Int32)" /> to stop both profiling and data
        /// collection.
        /// </summary>
        /// <param name="sessionId">The id of the session to start.</param>
        /// <param name="connectTimeout">
        /// The time to wait for the profiling agent to connect before returning.
        /// </param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <returns>
        /// A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the session op and optionally contains session information
        /// for the connected agent.
        /// </returns>
        /// <exception cref="SessionNotFoundFault">Thrown if any fault occurs.</exception>
        [FaultContract(typeof(ProfilerFault))]
        [FaultContract(typeof(ProfilerAttachFault))]
        [OperationContract]
        RemoteAsyncOp<SessionSyncData> Start(SessionId sessionId, TimeSpan connectTimeout, int knownChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to start profiling.
        /// </summary>
        /// <param name="sessionId">The id of the session to start.</param>
        /// <param name="connectTimeout">
        /// The time to wait for the profiling agent to connect before returning.
        /// </param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginStart(SessionId sessionId, TimeSpan connectTimeout, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous start operation.
        /// </summary>
        /// <param name="result">
        /// The async result that should represent the end async operation.
        /// </param>
        /// <returns>A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the end async operation.</returns>
        RemoteAsyncOp<SessionSyncData> EndStart(IAsyncResult result);

        /// <summary>
        /// Stops both profiling and data collection. To continue profiling and data collection call
        /// <see cref="M:GaltaVan.Profiler.Remote.Services.IProfilerSessionServiceClient.Start(GaltaVan.Profiler.Remote.Services.SessionId,System.TimeSpan,System.Int32)" />.
        /// </summary>
        /// <param name="sessionId">The id of the session to stop.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <returns>
        /// A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the session operation.
        /// </returns>
        /// <exception cref="SessionNotFoundFault">Thrown if any fault occurs.</exception>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        RemoteAsyncOp<SessionSyncData> Stop(SessionId sessionId, int knownChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to stop profiling.
        /// </summary>
        /// <param name="sessionId">The id of the session to cease profiling.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginStop(SessionId sessionId, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous stop operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the end async operation.</returns>
        RemoteAsyncOp<SessionSyncData> EndStop(IAsyncResult result);
        /// <summary>
        /// Collects a session snapshot on the specified session. Use this method to collect multiple snapshots.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="name">The name of the snapshot to be collected.</param>
        /// <param name="snapshotProcesses">A list of processes to be included in the snapshot. Set to null to include all processes.</param>
        /// <param name="snapshotGC">The snapshot GC method to be used.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <returns>A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the session operation.</returns>
        /// <exception cref="SessionNotFoundFault">Thrown if any fault occurs.</exception>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        RemoteAsyncOp<SessionSyncData> CollectSnapshot(SessionId sessionId, string name, SessionProcessId[] snapshotProcesses, SnapshotCollection snapshotGC, int knownChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to collect a snapshot.
        /// </summary>
        /// <param name="sessionId">The id of the session to collect a snapshot for.</param>
        /// <param name="name">The name of the snapshot to be collected.</param>
        /// <param name="snapshotProcesses">A list of processes to be included in the snapshot. Set to null to include all processes.</param>
        /// <param name="snapshotGC">The snapshot GC method to be used.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCollectSnapshot(SessionId sessionId, string name, SessionProcessId[] snapshotProcesses, SnapshotCollection snapshotGC, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous collect snapshot operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the end async operation.</returns>
        RemoteAsyncOp<SessionSyncData> EndCollectSnapshot(IAsyncResult result);

        /// <summary>
        /// Collects a snapshot on previously collected peak data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <returns>
        /// A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the session operation.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        RemoteAsyncOp<SessionSyncData> CollectPendingPeakSnapshot(SessionId sessionId, int knownChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to collect a pending peak snapshot.
        /// </summary>
        /// <param name="sessionId">The id of the session to collect the peak snapshot for.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCollectPendingPeakSnapshot(SessionId sessionId, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous collect pending peak snapshot operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>A <see cref="T:GaltaVan.Profiler.Remote.Services.RemoteAsyncOp`1" /> that represents the end async operation.</returns>
        RemoteAsyncOp<SessionSyncData> EndCollectPendingPeakSnapshot(IAsyncResult result);

        /// <summary>
        /// Resets peak memory load info.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <returns>
        /// A structure containing the current session information.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData ResetPeakSnapshot(SessionId sessionId, int knownChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to reset peak memory load info.
        /// </summary>
        /// <param name="sessionId">The id of the session to reset peak info for.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginResetPeakSnapshot(SessionId sessionId, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous reset peak snapshot operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>A structure containing the current session information.</returns>
        SessionSyncData EndResetPeakSnapshot(IAsyncResult result);

        #endregion Start/Stop

        /// <summary>
        /// Gets the current session info.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="baseChangeCount">The base change count.</param>
        /// <returns>A structure containing the current session information.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData GetSessionSyncData(SessionId sessionId, int baseChangeCount);

        /// <summary>
        /// Begins an asynchronous operation to get session info.
        /// </summary>
        /// <param name="sessionId">The id of the session to get info for.</param>
        /// <param name="knownChangeCount">The last known change count.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetSessionSyncData(SessionId sessionId, int knownChangeCount, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous get session info operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>A structure containing the current session information.</returns>
        SessionSyncData EndGetSessionSyncData(IAsyncResult result);

        /// <summary>
        /// Sets the collected real time entries.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="processId">The session process id.</param>
        /// <param name="collectedTypeIds">The collected type ids.</param>
        /// <param name="collectedResourceIds">The collected resource ids.</param>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        void SetCollectedRealTimeEntries(SessionId sessionId, SessionProcessId processId, uint[] collectedTypeIds, uint[] collectedResourceIds);

        /// <summary>
        /// Begins an asynchronous operation to set the collected real time entries.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="processId">The session process id.</param>
        /// <param name="collectedTypeIds">The collected type ids.</param>
        /// <param name="collectedResourceIds">The collected resource ids.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSetCollectedRealTimeEntries(SessionId sessionId, SessionProcessId processId, uint[] collectedTypeIds, uint[] collectedResourceIds, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous "SetCollectedRealTimeEntries" operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        void EndSetCollectedRealTimeEntries(IAsyncResult result);

        /// <summary>
        /// Adds a performance counter for inclusion in the sessions data collection.
        /// </summary>
        /// <param name="sessionId">The id of the session to include the performance counter in.</param>
        /// <param name="perfCounterPath">The path to the performance counter.</param>
        /// <returns>The performance counter data.</returns>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        CollectedPerformanceCounterData AddPerfCounter(SessionId sessionId, string perfCounterPath);

        /// <summary>
        /// Begins an asynchronous operation to add a performance counter to the session.
        /// </summary>
        /// <param name="sessionId">The id of the session to include the performance counter in.</param>
        /// <param name="perfCounterPath">The path to the performance counter.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginAddPerfCounter(SessionId sessionId, string perfCounterPath, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous "AddPerfCounter" operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        /// <returns>The performance counter data.</returns>
        CollectedPerformanceCounterData EndAddPerfCounter(IAsyncResult result);

        /// <summary>
        /// Removes a performance counter from the sessions data collection.
        /// </summary>
        /// <param name="sessionId">The id of the session to remove the performance counter from.</param>
        /// <param name="perfCounterPath">The path to the performance counter.</param>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        void RemovePerfCounter(SessionId sessionId, string perfCounterPath);

        /// <summary>
        /// Begins an asynchronous operation to remove a performance counter from the session.
        /// </summary>
        /// <param name="sessionId">The id of the session to remove the performance counter from.</param>
        /// <param name="perfCounterPath">The path to the performance counter.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRemovePerfCounter(SessionId sessionId, string perfCounterPath, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous "RemovePerfCounter" operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        void EndRemovePerfCounter(IAsyncResult result);

        #region Session real time entries
        /// <summary>
        /// Sets the collected real time entries.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="collectedTypes">The collected types.</param>
        /// <param name="collectedResources">The collected resources.</param>
        [FaultContract(typeof(ProfilerFault))]
        [OperationContract]
        void SetSessionCollectedRealTimeEntries(SessionId sessionId, string[] collectedTypes, string[] collectedResources);

        /// <summary>
        /// Begins an asynchronous operation to set the collected real time entries.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="collectedTypes">The collected types.</param>
        /// <param name="collectedResource">The collected resources.</param>
        /// <param name="callback">The callback that will be called on completion.</param>
        /// <param name="asyncState">Optional state object that will be passed to the <paramref name="callback" />.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous operation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSetSessionCollectedRealTimeEntries(SessionId sessionId, string[] collectedTypes, string[] collectedResource, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Ends an asynchronous "SetSessionCollectedRealTimeEntries" operation.
        /// </summary>
        /// <param name="result">The async result that should represent the end async operation.</param>
        void EndSetSessionCollectedRealTimeEntries(IAsyncResult result);
        #endregion
    }
}
