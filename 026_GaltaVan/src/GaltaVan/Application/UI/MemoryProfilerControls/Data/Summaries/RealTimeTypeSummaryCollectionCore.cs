/*
 * Summary collection core for managed types that exposes each type summary entry's delta buffer
 * and creates the statistics object for a target and data kind.
 */
using System;

using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Memory;
using GaltaVan.Application.UI.MemoryProfilerControls.Data;

namespace GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries
{
    internal sealed class RealTimeTypeSummaryCollectionCore : RealTimeSummaryCollectionCore<RealTimeDeltaBufferItem>
    {
        internal RealTimeTypeSummaryCollectionCore(RealTimeGroupAllocationCollectionCore list) : base(list) { }

        protected override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry) {
            return ((RealTimeTypeSummaryEntry)entry).DeltaBuffer;
        }

        /// <summary>
        /// Delta kinds get per-interval statistics and accumulated kinds get accumulated
        /// statistics, both over the target's holder; any other kind throws ArgumentException.
        /// </summary>
        public override RealTimeStatistics CreateStatistics(RealTimeTargetEntrySet target, InstanceDataKind kind) {
            RealTimeTargetStatisticsArrayHolder<RealTimeDeltaBufferItem> activeHolder = GetHolder(target);

            switch (kind) {
                case InstanceDataKind.DeltaAllocations:
                case InstanceDataKind.DeltaDeallocations:
                    return new RealTimeAllocationIODeltaStatistics(kind, target, activeHolder);
                case InstanceDataKind.AccumulatedAllocations:
                case InstanceDataKind.AccumulatedDeallocations:
                    return new RealTimeAllocationIOAccDeltaStatistics(kind, target, activeHolder);

                default:
                    throw new ArgumentException();
            }
        }
    }
}
