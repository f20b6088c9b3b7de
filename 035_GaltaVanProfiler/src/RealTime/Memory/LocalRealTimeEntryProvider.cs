/*
 * Builds a FullAggregatedRealTimeData snapshot from in-process real-time data. Both query methods
 * run AggregateEntries on a thread-pool task. That method holds a read lock on
 * ProcessRealTimeData, chooses a report index, creates delta and GC aggregators for each included
 * runtime, and then works in two passes per kind of data. The first pass selects the types or
 * resources that have news, and the second adds values into only those. The execution-context
 * filter applies to runtimes, type entries and resource entries, and the OpInfoToken is checked
 * for cancellation inside every entry loop that can run long.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public class LocalRealTimeEntryProvider : RealTimeEntryProvider
    {
        private readonly ProcessRealTimeData processRealTimeData;
        /// <summary>
        /// Decides which runtimes and entries take part; anything it excludes adds nothing to any
        /// aggregate.
        /// </summary>
        private readonly ManagedExecutionContextFilter executionContextFilter;

        public LocalRealTimeEntryProvider(
            ProcessRealTimeData realTimeData,
            ManagedExecutionContextFilter executionContextFilter)
        {
            this.processRealTimeData = realTimeData;
            this.executionContextFilter = executionContextFilter;
        }

        /// <summary>
        /// Gets the new entries since the last known report count.
        /// </summary>
        /// <param name="lastKnownReportCount">The number of the last known report.</param>
        public override Task<FullAggregatedRealTimeData> GetLastEntriesAsync(
            int lastKnownReportCount,
            double averagingTime,
            int lastAveragingReportCount,
            bool associateMemory,
            OpInfoToken opInfo)
        {
            // The token given to Task.Run only prevents a start after cancellation; once running,
            // the CheckCancelled calls inside AggregateEntries end the work.
            return System.Threading.Tasks.Task.Run(
                () => AggregateEntries(
                        null,
                        lastKnownReportCount, averagingTime, lastAveragingReportCount,
                        associateMemory,
                        opInfo),
                opInfo.CancellationToken);
        }

        /// <summary>
        /// Passes zero for lastKnownReportCount because AggregateEntries throws when a report time
        /// is combined with a nonzero count. Zero is also passed for the averaging report count.
        /// </summary>
        public override Task<FullAggregatedRealTimeData> GetEntriesAtAsync(
            double reportTime,
            double averagingTime,
            bool associateMemory,
            OpInfoToken opInfo)
        {
            return Task.Run(
                () => AggregateEntries(
                        reportTime,
                        0, averagingTime, 0,
                        associateMemory,
                        opInfo),
                opInfo.CancellationToken);
        }

        /// <summary>
        /// Returns an already completed task and does no work, since in-process entries need no
        /// name lookup.
        /// </summary>
        public override Task UpdateUninitializedTypeNames(IList<ManagedTypeId> managedTypeIds, IList<uint> resourceIds, OpInfoToken opInfo)
        {
            // Already initialized
            return Task.FromResult<object>(null);
        }

        public override bool IsRemote => false;

        /// <summary>
        /// Returns the selected type and resource aggregates together with the current report count
        /// and the largest averaging window that was used. The value is computed entirely under the
        /// read lock.
        /// </summary>
        private FullAggregatedRealTimeData AggregateEntries(
            double? reportTime,
            int lastKnownReportCount,
            double averagingTime,
            int lastAveragingReportCount,
            bool associateMemory,
            OpInfoToken opInfo)
        {
            var typeDict = new Dictionary<ManagedTypeId, AggregatedRealTimeTypeData>();
            var summaryData = new AggregatedRealTimeManagedSummaryData();
            var resourceDict = new Dictionary<uint, AggregatedRealTimeResourceData>();
            var resourceSummary = new AggregatedRealTimeEntryData();

            opInfo.CheckCancelled();

            // The lock is released when the using block ends, including when the method throws or
            // is cancelled, so the data cannot change between choosing the index and reading the
            // buffers.
            using (processRealTimeData.EnterRead())
            {
                int averageReportIndex;
                if (reportTime != null)
                {
                    if (lastKnownReportCount != 0)
                    {
                        throw new InvalidOperationException("lastKnownReportCount must be zero if a report time has been specified.");
                    }

                    // With a time given, the index comes from the report times. Without one, the
                    // newest report is used: ten reports give index 9.
                    averageReportIndex = processRealTimeData.ReportTimes.FindLastLowerOrEqual(reportTime.Value);
                }
                else
                {
                    averageReportIndex = processRealTimeData.ReportTimes.TotalCount - 1;
                }

                // lastKnownReportCount becomes each runtime's maxCount, which is the change
                // threshold for both of its aggregators.
                var runtimes = ListRuntimes(
                    averageReportIndex,
                    averagingTime,
                    lastAveragingReportCount,
                    lastKnownReportCount);

                opInfo.CheckCancelled();

                // Types must be selected before AggregateSummaries runs, because that method only
                // updates types already in typeDict.
                AggregateTypes(
                    runtimes,
                    lastKnownReportCount,
                    typeDict,
                    opInfo);

                AggregateSummaries(
                    runtimes,
                    lastKnownReportCount,
                    summaryData,
                    typeDict,
                    opInfo);

                // Stays null when the process has no resource data; processedCount then considers
                // only the runtime aggregators.
                RealTimeResourceDeltaAggregator resourceAggregator = null;
                var resourceData = processRealTimeData.ResourceRealTimeData;
                if (resourceData != null)
                {
                    resourceAggregator = new RealTimeResourceDeltaAggregator(
                        resourceData,
                        averagingTime,
                        lastAveragingReportCount,
                        averageReportIndex,
                        associateMemory,
                        lastKnownReportCount);

                    AggregateResources(
                        resourceAggregator,
                        averageReportIndex,
                        resourceSummary,
                        resourceDict,
                        opInfo);
                }

                // The result reports the longest averaging window (in reports) of any aggregator,
                // so a caller can pass it back as the next lastAveragingReportCount.
                int processedCount = 0;
                foreach (var data in runtimes)
                {
                    // Example: runtimes with windows of 5 and 8 and a resource window of 6 give 8.
                    processedCount = Math.Max(processedCount, data.DeltaAggregator.AveragingIndexCount);
                }

                if (resourceAggregator != null)
                {
                    processedCount = Math.Max(processedCount, resourceAggregator.AveragingIndexCount);
                }

                return new FullAggregatedRealTimeData(
                    processRealTimeData.ReportTimes.TotalCount,
                    processedCount,
                    typeDict.Values,
                    resourceDict.Values);
            }
        }

        /// <summary>
        /// For every included entry whose type was selected, the delta aggregator and the GC
        /// aggregator add into the same object. Entries for one type from several runtimes or
        /// contexts therefore sum into a single result.
        /// </summary>
        private void AggregateSummaries(
            IList<RuntimeAggregationInfo> runtimes,
            int lastKnownReportCount,
            AggregatedRealTimeManagedSummaryData summaryData,
            Dictionary<ManagedTypeId, AggregatedRealTimeTypeData> typeDict,
            OpInfoToken opInfo)
        {
            foreach (var runtimeEntry in runtimes)
            {
                var runtimeData = runtimeEntry.RuntimeData;
                var aggregator = runtimeEntry.DeltaAggregator;
                var averageAggregator = runtimeEntry.GcAggregator;
                foreach (var entry in runtimeData.TypeEntries)
                {
                    opInfo.CheckCancelled();

                    if (executionContextFilter.IsIncluded(entry.ExecutionContext))
                    {
                        var typeId = entry.Type.Id;
                        // Types not chosen by AggregateTypes are skipped here, so their values
                        // never reach the result.
                        if (typeDict.TryGetValue(typeId, out var data))
                        {
                            aggregator.UpdateAggregatedList(data, entry);
                            averageAggregator.AggregateAverageGc(data, entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an empty aggregate for every type that has an included entry with new delta or GC
        /// data. Keying by type id keeps one aggregate per type even when several runtimes report
        /// it.
        /// </summary>
        private void AggregateTypes(
            IList<RuntimeAggregationInfo> runtimes,
            int lastKnownReportCount,
            Dictionary<ManagedTypeId, AggregatedRealTimeTypeData> typeDict,
            OpInfoToken opInfo)
        {
            foreach (var runtimeData in runtimes)
            {
                var data = runtimeData.RuntimeData;

                foreach (var entry in data.TypeEntries)
                {
                    opInfo.CheckCancelled();
                    if (!executionContextFilter.IsIncluded(entry.ExecutionContext))
                    {
                        continue;
                    }

                    if (runtimeData.HasNewEntries(entry))
                    {
                        var typeId = entry.Type.Id;
                        if (!typeDict.TryGetValue(typeId, out _))
                        {
                            typeDict.Add(typeId, new AggregatedRealTimeTypeData(typeId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works in three passes: first select resources whose reduce level changed, then add every
        /// included entry of a selected resource, then add the summary entries into
        /// resourceSummary.
        /// </summary>
        private void AggregateResources(
            RealTimeResourceDeltaAggregator resourceAggregator,
            int averageReportIndex,
            AggregatedRealTimeEntryData resourceSummary,
            Dictionary<uint, AggregatedRealTimeResourceData> resourceDict,
            OpInfoToken opInfo)
        {
            var data = resourceAggregator.RealTimeData;

            foreach (var entry in data.ResourceEntries)
            {
                opInfo.CheckCancelled();

                if (executionContextFilter.IsIncluded(entry.ExecutionContext) &&
                    resourceAggregator.IsTotalReduceLevelChanged(entry))
                {
                    var resourceId = entry.Resource.ResourceId;
                    if (!resourceDict.ContainsKey(resourceId))
                    {
                        resourceDict.Add(resourceId, new AggregatedRealTimeResourceData(resourceId));
                    }
                }
            }

            // A separate pass is needed because a resource can have several entries and only one
            // of them may have triggered its selection; all of them must still be added.
            foreach (var entry in data.ResourceEntries)
            {
                opInfo.CheckCancelled();

                if (!executionContextFilter.IsIncluded(entry.ExecutionContext))
                {
                    continue;
                }

                var resourceId = entry.Resource.ResourceId;
                if (resourceDict.TryGetValue(resourceId, out var resourceData))
                {
                    resourceAggregator.UpdateAggregatedList(resourceData, entry);
                }
            }

            foreach (var entry in data.SummaryEntries)
            {
                if (executionContextFilter.IsIncluded(entry.ExecutionContext))
                {
                    resourceAggregator.UpdateAggregatedList(resourceSummary, entry);
                }
            }
        }

        /// <summary>
        /// Holds one runtime's data together with the delta and GC aggregators created for the same
        /// base report index and threshold.
        /// </summary>
        private class RuntimeAggregationInfo
        {
            internal readonly RuntimeRealTimeData RuntimeData;
            internal readonly RealTimeTypeDeltaAggregator DeltaAggregator;
            internal readonly RealTimeManagedTypeGcAggregator GcAggregator;

            internal RuntimeAggregationInfo(
                RuntimeRealTimeData runtimeData,
                double averageTime,
                int averageReportCount,
                int baseReportIndex,
                int maxCount)
            {
                RuntimeData = runtimeData;
                DeltaAggregator = new RealTimeTypeDeltaAggregator(runtimeData, averageTime, averageReportCount, baseReportIndex, maxCount);

                int reportCount = runtimeData.Owner.ReportTimes.TotalCount;
                // GC values come from the buffers' last items only when the base index is the
                // newest report. For example, ten reports with base index 9 give true, and base
                // index 7 makes the GC aggregator read the buffers at index 7.
                bool associateMemory = baseReportIndex == reportCount - 1;
                GcAggregator = new RealTimeManagedTypeGcAggregator(baseReportIndex, associateMemory, maxCount);
            }

            /// <summary>
            /// An entry counts as new if its delta reduce level changed or either GC buffer changed
            /// after the threshold.
            /// </summary>
            internal bool HasNewEntries(RealTimeTypeEntry entry)
            {
                return DeltaAggregator.IsTotalReduceLevelChanged(entry) || GcAggregator.HasNewEntries(entry);
            }
        }

        /// <summary>
        /// Creates aggregators only for runtimes the filter includes, so excluded runtimes are
        /// never looked at by the later passes.
        /// </summary>
        private IList<RuntimeAggregationInfo> ListRuntimes(
            int averageReportIndex,
            double averageTime,
            int averageReportCount,
            int maxCount)
        {
            var runtimes = new List<RuntimeAggregationInfo>();
            foreach (var runtimeData in processRealTimeData.GetRuntimes())
            {
                if (executionContextFilter.IsIncluded(runtimeData.Runtime))
                {
                    runtimes.Add(new RuntimeAggregationInfo(
                                    runtimeData,
                                    averageTime,
                                    averageReportCount,
                                    averageReportIndex,
                                    maxCount));
                }
            }

            return runtimes;
        }
    }
}
