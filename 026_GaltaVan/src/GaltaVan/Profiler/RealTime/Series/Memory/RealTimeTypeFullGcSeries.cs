/*
 * Maps per-type full-GC buffer items to plotted values. The constructor passes the base the
 * expanded buffers and the connect flag. It also passes the full-GC report indices read from the
 * buffers' own real-time data, which come from the same object as the buffers. GetValueFromItem
 * returns the live instance count, live byte count or disposed instance count, depending on the
 * plot type.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class RealTimeTypeFullGcSeries : RealTimeGcSeries<RealTimeTypeEntry, RealTimeTypeFullGcBufferItem>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        /// <summary>
        /// Takes FullGcReportIndices, where RealTimeTypeGcSeries takes GcReportIndices, so the two
        /// series index different report lists.
        /// </summary>
        internal RealTimeTypeFullGcSeries(RealTimeTypeSource realTimeTypeSource, RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeTypeFullGcBufferItem> gcBuffers, bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.FullGcReportIndices, connect)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        protected override double GetValueFromItem(ref RealTimeTypeFullGcBufferItem item)
        {
            switch (this.Type)
            {
                case RealTimePlotType.LiveInstances:
                    return item.LiveInstancesCount;
                case RealTimePlotType.LiveBytes:
                    return item.LiveBytesCount;
                case RealTimePlotType.DisposedInstances:
                    return item.DisposedInstancesCount;

                // Any plot type other than the three above throws; TypeFullGcSeriesProvider
                // creates this series only for those three.
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
