/*
 * Three providers build GC series from combined entries. Each one picks a single buffer from the
 * entry and maps plot types to a series class. A cached series is reused only when it has the same
 * plot type, the same buffers collection and the same connect flag, so the same buffers plotted
 * connected and unconnected give two separate series. Each provider accepts only the plot types
 * its series class can read, so a series is never built for a type its GetValueFromItem would
 * reject.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    internal class TypeSummaryGcSeriesProvider :
        RealTimeGcSeriesProvider<RealTimeTypeGcBufferItem, RealTimeTypeSummaryEntry>
    {
        internal TypeSummaryGcSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeSummaryEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        { }
        
        /// <summary>
        /// Per-GC items of a type summary entry, paired with the undisposed and finalized plots.
        /// </summary>
        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetBuffer(RealTimeTypeSummaryEntry entry)
        {
            return entry.GcBuffer;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeTypeGcBufferItem> expandedBuffers,
            bool connect)
        {
            // Only the two per-GC counts are accepted. Any other type throws
            // InvalidOperationException.
            switch (plotType)
            {
                case RealTimePlotType.UndisposedInstances:
                case RealTimePlotType.FinalizedInstances:
                    return this.Cache.LookupBuffer<RealTimeSummaryGcSeries>(
                        series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect,
                        () => new RealTimeSummaryGcSeries(plotType, expandedBuffers, connect));
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    internal class TypeSummaryFullGcSeriesProvider :
        RealTimeGcSeriesProvider<RealTimeTypeFullGcBufferItem, RealTimeTypeSummaryEntry>
    {
        internal TypeSummaryFullGcSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeSummaryEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        {}

        /// <summary>
        /// Full-GC items of a type summary entry, paired with the live and disposed plots.
        /// </summary>
        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetBuffer(RealTimeTypeSummaryEntry entry)
        {
            return entry.FullGcBuffer;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeTypeFullGcBufferItem> expandedBuffers,
            bool connect)
        {
            // The three full-GC plot types share one series class and are told apart in the cache
            // by Type. Any other type throws InvalidOperationException.
            switch (plotType)
            {
                case RealTimePlotType.LiveInstances:
                case RealTimePlotType.LiveBytes:
                case RealTimePlotType.DisposedInstances:
                    return this.Cache.LookupBuffer<RealTimeSummaryFullGcSeries>(
                        series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect,
                        () => new RealTimeSummaryFullGcSeries(plotType, expandedBuffers, connect));
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    internal class RuntimeGcSeriesProvider :
        RealTimeGcSeriesProvider<RealTimeRuntimeGcBufferItem, RealTimeRuntimeEntry>
    {
        internal RuntimeGcSeriesProvider(CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeRuntimeEntry> combinedEntry, RealTimeSeriesCache cache)
            : base(combinedEntry, cache)
        {}

        /// <summary>
        /// The runtime entry's per-GC reports feed both RuntimeGcSeries and GcEventSeries.
        /// </summary>
        protected override CompressedBuffer<RealTimeRuntimeGcBufferItem> GetBuffer(RealTimeRuntimeEntry entry)
        {
            return entry.GcReports;
        }

        protected override RealTimeSeries CreateDataSeries(RealTimePlotType plotType, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeRuntimeEntry, RealTimeRuntimeGcBufferItem> expandedBuffers,
            bool connect)
        {
            // Six counters share RuntimeGcSeries and are told apart in the cache by plot type.
            // Generation goes to GcEventSeries instead, which can hide a leading item with a
            // negative generation. Other types throw ArgumentException, not the
            // InvalidOperationException used by the two type summary providers.
            switch (plotType)
            {
                case RealTimePlotType.Gen0Gcs:
                case RealTimePlotType.Gen1Gcs:
                case RealTimePlotType.Gen2Gcs:
                case RealTimePlotType.RootReferences:
                case RealTimePlotType.NonNullRootReferences:
                case RealTimePlotType.BytesMoved:
                    return this.Cache.LookupBuffer<RuntimeGcSeries>(
                        series => series.Type == plotType && series.GcBuffers == expandedBuffers && series.Connect == connect,
                        () => new RuntimeGcSeries(plotType, expandedBuffers, connect));
                case RealTimePlotType.Generation:
                    // GcEventSeries always has the Generation type, so the match checks only the
                    // buffers collection and the connect flag.
                    return this.Cache.LookupBuffer<GcEventSeries>(
                        series => series.GcBuffers == expandedBuffers && series.Connect == connect,
                        () => new GcEventSeries(expandedBuffers, connect));
                default:
                    throw new ArgumentException();
            }
        }
    }
}
