/*
 * Reads values for type summary GC plots. RealTimeSummaryGcSeries works on per-GC items placed by
 * GcReportIndices, and RealTimeSummaryFullGcSeries works on full-GC items placed by
 * FullGcReportIndices. In both, the connect flag is passed unchanged to the base series.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    #region RealTimeSummaryGcSeries
    internal class RealTimeSummaryGcSeries :
        RealTimeGcSeries<RealTimeTypeSummaryEntry, RealTimeTypeGcBufferItem>
    {
        internal RealTimeSummaryGcSeries(RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeTypeGcBufferItem> gcBuffers,
            bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.GcReportIndices, connect)
        { }

        protected override double GetValueFromItem(ref RealTimeTypeGcBufferItem item)
        {
            // Undisposed and finalized counts come from per-GC items. Any other plot type throws
            // InvalidOperationException.
            switch (this.Type)
            {
                case RealTimePlotType.UndisposedInstances:
                    return item.UndisposedInstancesCount;
                case RealTimePlotType.FinalizedInstances:
                    return item.FinalizedInstancesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
    #endregion RealTimeSummaryGcSeries

    #region RealTimeSummaryFullGcSeries
    internal class RealTimeSummaryFullGcSeries :
        RealTimeGcSeries<RealTimeTypeSummaryEntry, RealTimeTypeFullGcBufferItem>
    {
        internal RealTimeSummaryFullGcSeries(RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeTypeFullGcBufferItem> gcBuffers,
            bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.FullGcReportIndices, connect)
        { }

        protected override double GetValueFromItem(ref RealTimeTypeFullGcBufferItem item)
        {
            // Live instances, live bytes and disposed instances are read only from full-GC items,
            // so these three types belong to this series and not to the per-GC one. Others throw
            // InvalidOperationException.
            switch (this.Type)
            {
                case RealTimePlotType.LiveInstances:
                    return item.LiveInstancesCount;
                case RealTimePlotType.LiveBytes:
                    return item.LiveBytesCount;
                case RealTimePlotType.DisposedInstances:
                    return item.DisposedInstancesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
    #endregion RealTimeSummaryFullGcSeries
}
