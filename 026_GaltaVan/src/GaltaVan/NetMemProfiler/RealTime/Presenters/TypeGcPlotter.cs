/*
 * GC plotter over the per-collection GC buffers of individual type entries, building class GC
 * series for the GC count and promotion plot types.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeGcPlotter : RealTimeGcPlotter<RealTimeTypeGcBufferItem>
    {
        #region Constructors and Destructor

        internal TypeGcPlotter(CombinedRealTimeTypeEntry combinedEntry)
            : base(combinedEntry)
        {
        }

        #endregion

        protected override CompressedBuffer<RealTimeTypeGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeEntry, otherwise the cast throws.
            return ((RealTimeTypeEntry)entry).GcBuffer;
        }


        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.Gcs:
                case RealTimePlotType.Promotion:
                    // The series gets the plotter itself and the connect flag; other plot types
                    // throw ArgumentException.
                    return new RealTimeClassGcDataSeries(this, plotType, reportGroup, connect);

                default:
                    throw new ArgumentException();
            }
        }
    }
}
