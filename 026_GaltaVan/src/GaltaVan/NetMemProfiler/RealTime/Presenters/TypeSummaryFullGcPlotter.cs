/*
 * GC plotter over the full-GC buffers of type summary entries, building summary full-GC series for
 * the collected, promoted and surviving plot types.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeSummaryFullGcPlotter : RealTimeGcPlotter<RealTimeTypeFullGcBufferItem>
    {
        #region Constructors and Destructor

        internal TypeSummaryFullGcPlotter(RealTimeManagedStatistics managedStatistics)
            : base(managedStatistics)
        {
        }

        #endregion

        protected override CompressedBuffer<RealTimeTypeFullGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeSummaryEntry; the per-collection GC buffer of the entry
            // is read by TypeSummaryGcPlotter instead.
            return ((RealTimeTypeSummaryEntry)entry).FullGcBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.Collected:
                case RealTimePlotType.Promoted:
                case RealTimePlotType.Surviving:
                    // This differs from TypeFullGcPlotter only in the series class and entry type;
                    // other plot types throw ArgumentException.
                    return new RealTimeSummaryFullGcDataSeries(this, plotType, reportGroup, connect);

                default:
                    throw new ArgumentException();
            }
        }
    }
}
