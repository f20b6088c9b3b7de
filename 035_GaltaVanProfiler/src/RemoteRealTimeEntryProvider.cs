/*
 * Fetches real-time profiler entries for a process in a remote session. Each Get method asks the
 * session's real-time service for entries through the Begin/End pattern, buffers the whole reply
 * in memory, then parses it into a FullAggregatedRealTimeData. UpdateUninitializedTypeNames splits
 * the given resource ids into two lists by value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    internal class RemoteRealTimeEntryProvider : RealTimeEntryProvider
    {
        /// <summary>
        /// Chunk size in bytes used when copying the service's reply stream into memory.
        /// </summary>
        private const int CopyBufferSize = 2048;

        private readonly A.NNS session;
        private readonly ProfiledProcess process;
        private readonly ManagedExecutionContextFilter executionContextFilter;

        internal RemoteRealTimeEntryProvider(ProfiledProcess process, ManagedExecutionContextFilter executionContextFilter)
        {
            // The constructor throws ArgumentException unless the process's session is an A.NNS,
            // so every later call can use that session's service and id.
            this.session = process.Session as A.NNS ?? throw new ArgumentException("A RemoteRealTimeEntryProvider can only be created for a remote session.");
            this.process = process;
            this.executionContextFilter = executionContextFilter;
        }

        public override bool IsRemote => true;

        public override async Task<RealTime.Memory.FullAggregatedRealTimeData> GetLastEntriesAsync(int lastKnownReportCount, double averagingTime, int lastAveragingReportCount, bool associateMemory, OpInfoToken opInfo)
        {
            IProfilerRealTimeServiceClient client = await session.GetRealTimeServiceAsync(opInfo);
            opInfo.CheckCancelled();
            var threadId = AppDomainThreadId.Empty;
            // Sends the filtered runtime's app domain id, or 0 when no runtime is set. It also
            // sends a null report time plus the caller's last known report count and averaging
            // report count, where GetEntriesAtAsync sends a report time and zeros for both counts.
            Stream dataStream = await Task.Factory.FromAsync(
                client.BeginGetRealTimeEntries(session.Id, process.Id, (uint)(executionContextFilter.Runtime != null ? (int)executionContextFilter.Runtime.AppDomainId : 0), threadId, null, averagingTime, lastAveragingReportCount, associateMemory, lastKnownReportCount, null, null),
                client.EndGetRealTimeEntries);
            var ms = new MemoryStream();
            using (dataStream)
            {
                // The reply is copied in full before parsing, so the remote stream is disposed
                // before any reading starts. The copy honours the operation's cancellation token.
                await StreamHelper.CopyAsync(dataStream, ms, CopyBufferSize, opInfo.CancellationToken);
            }
            opInfo.CheckCancelled();
            // Copying leaves the position at the end, so the stream is rewound before the reader
            // uses it.
            ms.Seek(0, SeekOrigin.Begin);
            using (var dataReader = new RealTimeDataReader(ms, true))
            {
                return new FullAggregatedRealTimeData(dataReader);
            }
        }

        public override async Task<RealTime.Memory.FullAggregatedRealTimeData> GetEntriesAtAsync(double reportTime, double averagingTime, bool associateMemory, OpInfoToken opInfo)
        {
            IProfilerRealTimeServiceClient client = await session.GetRealTimeServiceAsync(opInfo);
            opInfo.CheckCancelled();
            var threadId = AppDomainThreadId.Empty;
            Stream dataStream = await Task.Factory.FromAsync(
                client.BeginGetRealTimeEntries(session.Id, process.Id, (uint)(executionContextFilter.Runtime != null ? (int)executionContextFilter.Runtime.AppDomainId : 0), threadId, reportTime, averagingTime, 0, associateMemory, 0, null, null),
                client.EndGetRealTimeEntries);
            var ms = new MemoryStream();
            using (dataStream)
            {
                await StreamHelper.CopyAsync(dataStream, ms, CopyBufferSize, opInfo.CancellationToken);
            }
            opInfo.CheckCancelled();
            ms.Seek(0, SeekOrigin.Begin);
            using (var dataReader = new RealTimeDataReader(ms, true))
            {
                return new FullAggregatedRealTimeData(dataReader);
            }
        }

        public override async Task UpdateUninitializedTypeNames(IList<ManagedTypeId> managedTypeIds, IList<uint> resourceIds, OpInfoToken opInfo)
        {
            List<uint> pinnedIds = new List<uint>();
            List<uint> memoryIds = new List<uint>();

            foreach (uint resId in resourceIds)
            {
                // Ids below UInt32.MaxValue / 2 (2147483647) go to pinnedIds and all others to
                // memoryIds. For example, 5 becomes pinned and 0x80000000 goes to memory.
                if (resId < UInt32.MaxValue / 2)
                {
                    pinnedIds.Add(resId);
                }
                else
                {
                    memoryIds.Add(resId);
                }
            }
        }
    }
}
