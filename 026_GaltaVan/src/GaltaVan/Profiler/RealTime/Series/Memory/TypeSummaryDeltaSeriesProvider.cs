/*
 * Creates and reuses series for type summary entries, using each entry's DeltaBuffer and choosing
 * the series class by plot type.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeSummaryDeltaSeriesProvider :
        RealTimeDeltaSeriesProvider<RuntimeRealTimeData, RealTimeDeltaBufferItem, RealTimeTypeSummaryEntry>
    {
        internal TypeSummaryDeltaSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeSummaryEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        {}

        public override RealTimeSeries CreateDataSeries(RealTimePlotType plotType,
            ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeDeltaBufferItem> expandedBuffers)
        {
            // Totals become TypeSummaryDeltaSeries and per-second types become
            // TypeSummaryAveragingSeries. Each cache lookup is typed by class, so a series is
            // reused only when its class, plot type and buffers collection all match. Any other
            // type throws ArgumentException.
            switch (plotType)
            {
                case RealTimePlotType.TotalInstances:
                case RealTimePlotType.TotalBytes:
                    return this.Cache.LookupBuffer<TypeSummaryDeltaSeries>(
                        series => series.Type == plotType && series.DeltaBuffers == expandedBuffers,
                        () => new TypeSummaryDeltaSeries(plotType, expandedBuffers));
                case RealTimePlotType.AllocsPerSec:
                case RealTimePlotType.BytesPerSec:
                    // Per-second samples come from RealTimePerSecSeries, which sums across buffers
                    // and carries the accumulated report time with each value.
                    return this.Cache.LookupBuffer<TypeSummaryAveragingSeries<RealTimeTypeSummaryEntry>>(
                        series => series.Type == plotType && series.DeltaBuffers == expandedBuffers,
                        () => new TypeSummaryAveragingSeries<RealTimeTypeSummaryEntry>(plotType, expandedBuffers));
            }

            throw new ArgumentException();
        }

        protected override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeTypeSummaryEntry entry)
        {
            return entry.DeltaBuffer;
        }
    }
}
