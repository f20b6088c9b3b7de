/*
 * Type variant of the delta aggregator, reading each type entry's delta buffer and mapping buffer
 * items to allocation and total sizes.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public class RealTimeTypeDeltaAggregator
        : RealTimeDeltaAggregator<RealTimeDeltaBufferItem>
    {
        internal RealTimeTypeDeltaAggregator(RuntimeRealTimeData realTimeData,
            double wantedAveraging, int lastAveragingReportCount,
            int reportIndex, int lastKnownReportCount)
            : base(realTimeData,
                  wantedAveraging, lastAveragingReportCount,
                  reportIndex, lastKnownReportCount)
        {
        }

        /// <summary>
        /// Entries passed in must be RealTimeTypeEntry, or the cast throws.
        /// </summary>
        internal override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeTypeEntry)entry).DeltaBuffer;
        }

        /// <summary>
        /// AllocsCount and BytesCount are the per-report allocations that the base class averages
        /// over time.
        /// </summary>
        internal override ExtendedSize GetAllocedSize(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.AllocsCount, item.BytesCount);
        }

        internal override ExtendedSize GetTotalSize(ref RealTimeDeltaBufferItem item)
        {
            return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
        }
    }
}
