/*
 * Maps per-type GC buffer items to plotted values. The base is given the buffers, the GC report
 * indices from the buffers' real-time data and the connect flag. GetValueFromItem returns the
 * undisposed or finalized instance count, depending on the plot type.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class RealTimeTypeGcSeries : RealTimeGcSeries<RealTimeTypeEntry, RealTimeTypeGcBufferItem>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        /// <summary>
        /// The report indices are GcReportIndices, not the FullGcReportIndices used by the full-GC
        /// type series.
        /// </summary>
        internal RealTimeTypeGcSeries(RealTimeTypeSource realTimeTypeSource, RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeTypeGcBufferItem> gcBuffers, bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.GcReportIndices, connect)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        protected override double GetValueFromItem(ref RealTimeTypeGcBufferItem item)
        {
            switch (this.Type)
            {
                case RealTimePlotType.UndisposedInstances:
                    return item.UndisposedInstancesCount;

                case RealTimePlotType.FinalizedInstances:
                    return item.FinalizedInstancesCount;

                // Only the two plot types above are handled; TypeGcSeriesProvider creates this
                // series for just those.
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
