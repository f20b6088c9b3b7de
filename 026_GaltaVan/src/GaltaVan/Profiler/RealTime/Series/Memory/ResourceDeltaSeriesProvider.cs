/*
 * Creates and reuses resource delta series for a combined resource entry, and takes each entry's
 * DeltaBuffer as the source buffer.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class ResourceDeltaSeriesProvider :
        RealTimeDeltaSeriesProvider<ResourceRealTimeData, RealTimeResourceDeltaBufferItem, RealTimeResourceEntry>
    {
        private readonly RealTimeResourceSource realTimeResourceSource;

        internal ResourceDeltaSeriesProvider(RealTimeResourceSource realTimeResourceSource, CombinedRealTimeEntry<ResourceRealTimeData, RealTimeResourceEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        {
            this.realTimeResourceSource = realTimeResourceSource;
        }

        public override RealTimeSeries CreateDataSeries(RealTimePlotType plotType,
            ExpandedBuffersCollection<ResourceRealTimeData, RealTimeResourceEntry, RealTimeResourceDeltaBufferItem> expandedBuffers)
        {
            // All four supported plot types map to RealTimeResourceDeltaSeries. The cache is
            // searched for a series with the same type whose DeltaBuffers compares equal to this
            // collection, and the factory builds a new one with the resource source when none
            // matches. Any other type throws ArgumentException.
            switch (plotType)
            {
                case RealTimePlotType.TotalInstances:
                case RealTimePlotType.TotalBytes:
                case RealTimePlotType.AllocsPerSec:
                case RealTimePlotType.BytesPerSec:
                    return this.Cache.LookupBuffer<RealTimeResourceDeltaSeries>(
                        series => series.Type == plotType && series.DeltaBuffers == expandedBuffers,
                        () => new RealTimeResourceDeltaSeries(this.realTimeResourceSource, plotType, expandedBuffers));
            }

            throw new ArgumentException();
        }

        protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(RealTimeResourceEntry entry)
        {
            return entry.DeltaBuffer;
        }
    }
}
