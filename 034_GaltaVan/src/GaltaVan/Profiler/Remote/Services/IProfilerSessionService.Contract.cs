/*
 * Defines the WCF contract a client uses to drive a profiler session in another process. Through
 * it the client creates or connects to a session by id, starts and stops it, collects snapshots,
 * and manages real-time entries and performance counters. The contract requires a session-capable
 * binding and lets the service call the client back through IProfilerSessionCallbackClient. The
 * long-running operations return a RemoteAsyncOp wrapping SessionSyncData, and the rest return
 * SessionSyncData, counter data or nothing. Every operation declares ProfilerFault.
 */
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core.Serialization;
using GaltaVan.Profiler.RealTime.PerfCounters;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// Service contract implemented by the remote profiler process
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IProfilerSessionCallbackClient))]
    public interface IProfilerSessionService : IRemoteAsyncService
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData ConnectSession(SessionId sessionId);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        void DisconnectSession(SessionId sessionId);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData CreateSession(RemoteSessionCreateParams createParams);

        /// <summary>
        /// Start is the only operation that declares a second fault type, ProfilerAttachFault,
        /// beside ProfilerFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        [FaultContract(typeof(ProfilerAttachFault))]
        RemoteAsyncOp<SessionSyncData> Start(SessionId sessionId, TimeSpan connectTimeout, int knownChangeCount);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        RemoteAsyncOp<SessionSyncData> Stop(SessionId sessionId, int knownChangeCount);

        /// <summary>
        /// The caller picks which session processes to snapshot and passes a SnapshotCollection
        /// setting along with the snapshot name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        RemoteAsyncOp<SessionSyncData> CollectSnapshot(SessionId sessionId, string name, SessionProcessId[] snapshotProcesses, SnapshotCollection snapshotGC, int knownChangeCount);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        RemoteAsyncOp<SessionSyncData> CollectPendingPeakSnapshot(SessionId sessionId, int knownChangeCount);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData ResetPeakSnapshot(SessionId sessionId, int knownChangeCount);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        SessionSyncData GetSessionSyncData(SessionId sessionId, int knownChangeCount);

        /// <summary>
        /// This per-process variant takes numeric ids and is marked obsolete, while
        /// SetSessionCollectedRealTimeEntries takes names for the whole session.
        /// </summary>
        [Obsolete]
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        void SetCollectedRealTimeEntries(SessionId sessionId, SessionProcessId processId,
                                         uint[] collectedTypeIds, uint[] collectedResourceIds);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        void SetSessionCollectedRealTimeEntries(SessionId sessionId, string[] collectedTypes,
                                         string[] collectedResources);

        /// <summary>
        /// The counter is identified by its path string, and RemovePerfCounter takes the same path.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        CollectedPerformanceCounterData AddPerfCounter(SessionId sessionId, string perfCounterPath);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        void RemovePerfCounter(SessionId sessionId, string perfCounterPath);
    }
}
