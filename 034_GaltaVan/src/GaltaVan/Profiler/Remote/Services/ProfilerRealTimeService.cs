/*
 * Sessionless contract for pulling real-time profiling data as streams: incremental runtime data,
 * entries for one runtime and thread, names for type and resource ids, and incremental performance
 * counter data. Each call is self-contained: it names the session, and the process where needed,
 * in its arguments, and declares ProfilerFault. The client contract inherits these operations
 * under the same name and adds a Begin/End pair for each. Each Begin method takes the synchronous
 * arguments followed by the callback and state.
 */
using GaltaVan.Profiler.Runtime;
using System;
using System.IO;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IProfilerRealTimeService
    {
        /// <summary>
        /// Returns a Stream instead of a typed object, so the payload format is set by the code
        /// that writes and reads it, not by a data contract. Type ids and their report counts, and
        /// resource ids and theirs, travel as separate arrays.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream GetIncrementalRealTimeData(
            SessionId sessionId,
            SessionProcessId processId,
            int deltaBaseIndex,
            int commentBaseIndex,
            uint[] includedTypeIds,
            int[] typeReportCounts,
            uint[] includedResourceIds,
            int[] resourceReportCounts);

        /// <summary>
        /// reportTime is the only nullable argument, so it can be left out while the averaging and
        /// report-count arguments are always sent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream GetRealTimeEntries(SessionId sessionId, SessionProcessId processId,
                    uint runtimeId, AppDomainThreadId appDomainThreadId,
                    double? reportTime, double averagingTime,
                    int lastAveragingReportCount, bool associateMemory,
                    int lastKnownReportCount);

        /// <summary>
        /// Fetches a names stream for the given managed type ids and resource ids in a single call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream GetTypeNamesStream(
                    SessionId sessionId, SessionProcessId processId,
                        uint[] manageTypeIds, uint[] resourceIds);

        /// <summary>
        /// Unlike the other calls it takes no process id; buffer ids and their report counts are
        /// sent as two int arrays.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream GetIncrementalPerfCountersData(
            SessionId sessionId,
            int reportBaseIndex,
            int[] bufferIds,
            int[] bufferReportCounts);

    }

    [ServiceContract(Name = "IProfilerRealTimeService", SessionMode = SessionMode.NotAllowed)]
    public interface IProfilerRealTimeServiceClient : IProfilerRealTimeService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIncrementalRealTimeData(
            SessionId sessionId,
            SessionProcessId processId,
            int deltaBaseIndex,
            int commentBaseIndex,
            uint[] includedTypeIds,
            int[] typeReportCounts,
            uint[] includedResourceIds,
            int[] resourceReportCounts,
            AsyncCallback callback,
            object asyncState);
        Stream EndGetIncrementalRealTimeData(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetRealTimeEntries(
              SessionId sessionId,
              SessionProcessId processId,
              uint runtimeId,
              AppDomainThreadId appDomainThreadId,
              double? reportTime,
              double averagingTime,
              int lastAveragingReportCount,
              bool associateMemory,
              int lastKnownReportCount,
              AsyncCallback callback,
              object asyncState);
        Stream EndGetRealTimeEntries(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetTypeNamesStream(
            SessionId sessionId,
            SessionProcessId processId,
            uint[] manageTypeIds,
            uint[] resourceIds,
            AsyncCallback callback,
            object asyncState);
        Stream EndGetTypeNamesStream(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetIncrementalPerfCountersData(
            SessionId sessionId,
            int reportBaseIndex,
            int[] bufferIds,
            int[] bufferReportCounts,
            AsyncCallback callback,
            object asyncState);
        Stream EndGetIncrementalPerfCountersData(IAsyncResult result);
    }
}
