/*
 * Supplies the values of a resource delta series: the plot type chosen at construction picks which
 * count of a RealTimeResourceDeltaBufferItem each sample reads, and the base series handles
 * buffers and timing.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class RealTimeResourceDeltaSeries :
        RealTimeDeltaSeries<ResourceRealTimeData, RealTimeResourceEntry, RealTimeResourceDeltaBufferItem>
    {
        private readonly RealTimeResourceSource realTimeResourceSource;

        internal RealTimeResourceDeltaSeries(RealTimeResourceSource realTimeResourceSource, RealTimePlotType type,
            ExpandedBuffersCollection<ResourceRealTimeData, RealTimeResourceEntry, RealTimeResourceDeltaBufferItem> deltaBuffers) :
            base(type, deltaBuffers)
        {
            this.realTimeResourceSource = realTimeResourceSource;
        }

        protected override double GetValueFromItem(ref RealTimeResourceDeltaBufferItem item)
        {
            // The two totals and the two allocation counts are read straight from the item. Any
            // other plot type throws InvalidOperationException, so Type must be one of the four
            // that the provider creates.
            switch (this.Type)
            {
                case RealTimePlotType.TotalInstances:
                    return item.TotalInstancesCount;
                case RealTimePlotType.TotalBytes:
                    return item.TotalBytesCount;
                case RealTimePlotType.AllocsPerSec:
                    return item.AllocedInstancesCount;
                case RealTimePlotType.BytesPerSec:
                    return item.AllocedBytesCount;
                default:
                    throw new InvalidOperationException("Invalid Type");
            }
        }
    }
}
