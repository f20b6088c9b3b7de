/*
 * GC plotter over the per-collection GC buffers of type summary entries, building summary GC
 * series for the GC count and promotion plot types.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeSummaryGcPlotter : RealTimeGcPlotter<RealTimeTypeGcBufferItem>
    {
        #region Constructors and Destructor

        internal TypeSummaryGcPlotter(RealTimeManagedStatistics managedStatistics)
            : base(managedStatistics)
        {
        }

        #endregion

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeSummaryEntry, otherwise the cast throws.
            return ((RealTimeTypeSummaryEntry)entry).GcBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connected)
        {
            switch (plotType)
            {
                case RealTimePlotType.Gcs:
                case RealTimePlotType.Promotion:
                    // The series receives the plotter itself and the connected flag; any other
                    // plot type throws ArgumentException.
                    return new RealTimeSummaryGcDataSeries(this, plotType, reportGroup, connected);

                default:
                    throw new ArgumentException();
            }
        }
    }
}
