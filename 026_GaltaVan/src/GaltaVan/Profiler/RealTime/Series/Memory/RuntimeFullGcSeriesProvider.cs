/*
 * Supplies the runtime's full-GC series to the GC series provider base. GetBuffer tells the base
 * which compressed buffer of each runtime entry holds the reports. CreateDataSeries turns expanded
 * buffers into a plot series through the shared cache.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    /// <summary>
    /// Provides the full GC memory series of a runtime.
    /// </summary>
    internal class RuntimeFullGcSeriesProvider : RealTimeGcSeriesProvider<RealTimeRuntimeFullGcBufferItem, RealTimeRuntimeEntry>
    {
        internal RuntimeFullGcSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeRuntimeEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        {
        }

        /// <summary>
        /// The base expands each runtime entry's FullGcReports buffer.
        /// </summary>
        protected override CompressedBuffer<RealTimeRuntimeFullGcBufferItem> GetBuffer(RealTimeRuntimeEntry entry)
        {
            return entry.FullGcReports;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeRuntimeEntry, RealTimeRuntimeFullGcBufferItem> expandedBuffers, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.ObjectReferences:
                    // The predicate matches a cached series with the same plot type, the same
                    // buffers by == and the same connect flag. The factory builds a
                    // RuntimeFullGcSeries when none matches, so repeated requests can share one
                    // series.
                    return this.Cache.LookupBuffer(series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect, () => new RuntimeFullGcSeries(plotType, expandedBuffers, connect));

                // Only ObjectReferences is supported here. Unlike the type providers, which throw
                // ArgumentException, this one throws InvalidOperationException.
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
