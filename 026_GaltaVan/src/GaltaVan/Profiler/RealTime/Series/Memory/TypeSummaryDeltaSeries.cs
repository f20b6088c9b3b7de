/*
 * Gives values for type summary delta buffers in two ways. TypeSummaryDeltaSeries reads one field
 * of each item for total and per-second plots. TypeSummaryAveragingSeries feeds the allocation
 * counts into RealTimePerSecSeries, which sums them across buffers and pairs each sum with the
 * accumulated report time.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeSummaryDeltaSeries :
        RealTimeDeltaSeries<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeDeltaBufferItem>
    {
        internal TypeSummaryDeltaSeries(RealTimePlotType type,
            ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeDeltaBufferItem> deltaBuffers) :
            base(type, deltaBuffers)
        {}

        protected override double GetValueFromItem(ref RealTimeDeltaBufferItem item)
        {
            // The four plot types read totals or allocation counts. Any other throws
            // InvalidOperationException.
            switch (this.Type)
            {
                case RealTimePlotType.TotalInstances:
                    return item.TotalInstancesCount;
                case RealTimePlotType.TotalBytes:
                    return item.TotalBytesCount;
                case RealTimePlotType.AllocsPerSec:
                    return item.AllocsCount;
                case RealTimePlotType.BytesPerSec:
                    return item.BytesCount;
                default:
                    throw new InvalidOperationException("Invalid Type");
            }
        }
    }

    /// <summary>
    /// Generic over the entry type, while the item type is fixed to RealTimeDeltaBufferItem.
    /// </summary>
    internal class TypeSummaryAveragingSeries<TEntry> :
        RealTimePerSecSeries<RuntimeRealTimeData, TEntry, RealTimeDeltaBufferItem>
        where TEntry : RealTimeDataEntry
    {
        internal TypeSummaryAveragingSeries(RealTimePlotType type,
            ExpandedBuffersCollection<RuntimeRealTimeData, TEntry, RealTimeDeltaBufferItem> deltaBuffers) :
            base(type, deltaBuffers)
        {
        }

        protected override double GetValueFromItem(ref RealTimeDeltaBufferItem item)
        {
            // Only the two per-second types are valid here. Totals and all other types throw
            // InvalidOperationException.
            switch (Type)
            {
                case RealTimePlotType.AllocsPerSec:
                    return item.AllocsCount;
                case RealTimePlotType.BytesPerSec:
                    return item.BytesCount;
                default:
                    throw new InvalidOperationException("Invalid Type");
            }
        }
    }
}
