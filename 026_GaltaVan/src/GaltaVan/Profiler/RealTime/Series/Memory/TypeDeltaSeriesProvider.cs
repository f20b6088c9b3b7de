/*
 * Builds per-type delta series from each type entry's DeltaBuffer for the base delta provider.
 * CreateDataSeries splits the plot types into two groups. Totals become RealTimeTypeDeltaSeries,
 * and per-second rates become TypeSummaryAveragingSeries. Both groups go through the shared cache,
 * which is keyed by plot type and buffers.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeDeltaSeriesProvider : RealTimeDeltaSeriesProvider<RuntimeRealTimeData, RealTimeDeltaBufferItem, RealTimeTypeEntry>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        /// <summary>
        /// The base is bound to realTimeTypeSource.CombinedTypeEntry, so the source must already
        /// expose that entry when this provider is constructed.
        /// </summary>
        internal TypeDeltaSeriesProvider(RealTimeTypeSource realTimeTypeSource, RealTimeSeriesCache cache)
            : base(realTimeTypeSource.CombinedTypeEntry, cache)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        public override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeDeltaBufferItem> expandedBuffers)
        {
            switch (plotType)
            {
                case RealTimePlotType.TotalInstances:
                case RealTimePlotType.TotalBytes:
                    // Delta series take no connect flag, so the cache match checks only the plot
                    // type and the buffers.
                    return this.Cache.LookupBuffer(series => series.Type == plotType && series.DeltaBuffers == expandedBuffers, () => new RealTimeTypeDeltaSeries(this.realTimeTypeSource, plotType, expandedBuffers));

                case RealTimePlotType.AllocsPerSec:
                case RealTimePlotType.BytesPerSec:
                    // Per-second plots are built as TypeSummaryAveragingSeries rather than
                    // RealTimeTypeDeltaSeries.
                    return this.Cache.LookupBuffer(series => series.Type == plotType && series.DeltaBuffers == expandedBuffers, () => new TypeSummaryAveragingSeries<RealTimeTypeEntry>(plotType, expandedBuffers));

                default:
                    // Plot types outside the four above throw ArgumentException.
                    throw new ArgumentException();
            }
        }

        protected override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeTypeEntry entry)
        {
            return entry.DeltaBuffer;
        }
    }
}
