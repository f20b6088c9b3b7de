using GaltaVan.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Profiler.Native;
using GaltaVan.Metadata.Managed;
using A;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Provider of real time memory profiling entries.
    /// </summary>
    public abstract class RealTimeEntryProvider
    {
        /// <summary>
        /// Gets the last reported data.
        /// </summary>
        /// <param name="lastKnownReportCount">The report index of the last known report. This is used to skip transfer report, 
        /// if the reportIndex of the RealTimeData of the provider matches <paramref name="lastKnownReportCount"/>.</param>
        /// <param name="averagingTime"></param>
        /// <param name="lastAveragingReportCount"></param>
        /// <param name="associateMemory">If <c>false</c> resource objects use only the memory actually allocated in the resources, 
        /// If <c>true</c> owners are debited the memory allocated directly in their resources.</param>
        /// <param name="opInfo">The operation info.</param>
        /// <returns>A <see cref="FullAggregatedRealTimeData"/> with the data, or <c>null</c> if no data has been captured since the provided <paramref name="lastKnownReportCount"/>.</returns>
        public abstract Task<FullAggregatedRealTimeData> GetLastEntriesAsync(
            int lastKnownReportCount,
            double averagingTime,
            int lastAveragingReportCount,
            bool associateMemory,
            OpInfoToken opInfo);

        /// <summary>
        /// Gets aggregated entries at a given report time, averaged over averagingTime.
        /// </summary>
        public abstract Task<FullAggregatedRealTimeData> GetEntriesAtAsync(
            double reportTime,
            double averagingTime,
            bool associateMemory,
            OpInfoToken opInfo);

        /// <summary>
        /// Gets a value indicating whether this <see cref="RealTimeEntryProvider"/> can be used to profile a remote process
        /// or only the local process.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can be used to profile a remote process; <c>false</c> otherwise.
        /// </value>
        public abstract bool IsRemote { get; }

        /// <summary>
        /// Protected constructor for initializing a RealTimeEntryProvider.
        /// </summary>
        protected RealTimeEntryProvider()
        {
        }

        /// <summary>
        /// Create a real time entry provider for a provided profiled process.
        /// </summary>
        /// <param name="process">The remote process</param>
        /// <param name="executionContextFilter">Optional filter for managed execution contexts that should be included or excluded in the count.</param>
        /// <returns>A <see cref="RealTimeEntryProvider"/></returns>
        public static RealTimeEntryProvider Create(ProfiledProcess process, ManagedExecutionContextFilter executionContextFilter)
        {
            // Rejects a null process before the session is read.
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(process, nameof(process));

            NNS session = process.Session as NNS;
            // A remote session without end sync gets the remote provider. Any other session,
            // including one that is not a remote session, reads process.RealTimeData locally.
            if (session != null && !session.HasEndSync)
            {
                return new RemoteRealTimeEntryProvider(process: process, executionContextFilter: executionContextFilter);
            }
            else
            {
                return new LocalRealTimeEntryProvider(process.RealTimeData, executionContextFilter);
            }
        }

        /// <summary>
        /// Update any entries that might not have been updated with type names previously.
        /// </summary>
        /// <param name="managedTypeIds">The list of managed type ids to be update (e.g. <see cref="RealTimeData.GetTypeIdsToUpdate"/>.</param>
        /// <param name="resourceIds">The list of resource ids to be update (e.g. <see cref="RealTimeData.GetResourceIdsToUpdate"/>.</param>
        /// <param name="opInfo">Controls the operation including cancellation.</param>
        public abstract System.Threading.Tasks.Task UpdateUninitializedTypeNames(IList<ManagedTypeId> managedTypeIds, IList<uint> resourceIds, OpInfoToken opInfo);
    }
}
