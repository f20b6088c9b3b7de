/*
 * Provides per-type GC series for undisposed and finalized instance counts. The base is bound to
 * the combined type entry and expands each entry's GcBuffer. CreateDataSeries looks up or creates
 * a RealTimeTypeGcSeries in the shared cache.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeGcSeriesProvider : RealTimeGcSeriesProvider<RealTimeTypeGcBufferItem, RealTimeTypeEntry>
    {
        private readonly RealTimeTypeSource realTimeTypeSource;

        internal TypeGcSeriesProvider(RealTimeTypeSource realTimeTypeSource, RealTimeSeriesCache cache)
            : base(realTimeTypeSource.CombinedTypeEntry, cache)
        {
            this.realTimeTypeSource = realTimeTypeSource;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeEntry, RealTimeTypeGcBufferItem> expandedBuffers, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.UndisposedInstances:
                case RealTimePlotType.FinalizedInstances:
                    // A series is reused only when plot type, buffers and connect flag all match;
                    // otherwise a new RealTimeTypeGcSeries is built.
                    return this.Cache.LookupBuffer(series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect, () => new RealTimeTypeGcSeries(this.realTimeTypeSource, plotType, expandedBuffers, connect));

                default:
                    // Other plot types throw ArgumentException.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Each type entry's GcBuffer is the buffer the base expands.
        /// </summary>
        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetBuffer(RealTimeTypeEntry entry)
        {
            return entry.GcBuffer;
        }
    }
}
