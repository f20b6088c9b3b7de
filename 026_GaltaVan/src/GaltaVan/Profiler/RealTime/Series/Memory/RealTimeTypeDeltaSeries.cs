/*
 * Maps each per-type delta buffer item to one plotted value. The constructor hands the plot type
 * and the expanded delta buffers to the base delta series. GetValueFromItem then picks one counter
 * of the item according to that plot type.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class RealTimeTypeDeltaSeries : RealTimeDeltaSeries<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeDeltaBufferItem>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        internal RealTimeTypeDeltaSeries(RealTimeTypeSource realTimeTypeSource, RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeDeltaBufferItem> deltaBuffers)
            : base(type, deltaBuffers)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        protected override double GetValueFromItem(ref RealTimeDeltaBufferItem item)
        {
            switch (this.Type)
            {
                case RealTimePlotType.TotalInstances:
                    return item.TotalInstancesCount;

                case RealTimePlotType.TotalBytes:
                    return item.TotalBytesCount;

                // The per-second plot types return the item's raw counts as they are; no division
                // by time is done here.
                case RealTimePlotType.AllocsPerSec:
                    return item.AllocsCount;

                case RealTimePlotType.BytesPerSec:
                    return item.BytesCount;

                // Plot types other than these four throw. TypeDeltaSeriesProvider builds this
                // class only for TotalInstances and TotalBytes.
                default:
                    throw new InvalidOperationException("Invalid Type");
            }
        }
    }
}
