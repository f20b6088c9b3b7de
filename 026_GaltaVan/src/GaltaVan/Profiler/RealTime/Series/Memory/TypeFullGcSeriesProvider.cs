/*
 * Provides per-type full-GC series built from each type entry's FullGcBuffer. The base is bound to
 * the source's combined type entry. CreateDataSeries takes the expanded buffers and the connect
 * flag and returns a cached or new RealTimeTypeFullGcSeries for the live and disposed plot types.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeFullGcSeriesProvider : RealTimeGcSeriesProvider<RealTimeTypeFullGcBufferItem, RealTimeTypeEntry>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        internal TypeFullGcSeriesProvider(RealTimeTypeSource realTimeTypeSource, RealTimeSeriesCache cache)
            : base(realTimeTypeSource.CombinedTypeEntry, cache)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeTypeFullGcBufferItem> expandedBuffers, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.LiveInstances:
                case RealTimePlotType.LiveBytes:
                case RealTimePlotType.DisposedInstances:
                    // The cache match includes the connect flag, so the same buffers and plot type
                    // with different connect values yield separate series.
                    return this.Cache.LookupBuffer(series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect, () => new RealTimeTypeFullGcSeries(this.realTimeTypeSource, plotType, expandedBuffers, connect));

                default:
                    // Any plot type outside LiveInstances, LiveBytes and DisposedInstances throws
                    // ArgumentException.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Selects FullGcBuffer, the buffer the base expands for each type entry.
        /// </summary>
        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetBuffer(RealTimeTypeEntry entry)
        {
            return entry.FullGcBuffer;
        }
    }
}
