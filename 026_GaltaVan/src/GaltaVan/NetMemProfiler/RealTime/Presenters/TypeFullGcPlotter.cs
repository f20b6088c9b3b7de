/*
 * GC plotter over the full-GC buffers of individual type entries, building class full-GC series
 * for the collected, promoted and surviving plot types.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeFullGcPlotter : RealTimeGcPlotter<RealTimeTypeFullGcBufferItem>
    {
        #region Constructors and Destructor

        internal TypeFullGcPlotter(CombinedRealTimeTypeEntry combinedEntry)
            : base(combinedEntry)
        {
        }

        #endregion

        protected override GaltaVan.Profiler.RealTime.CompressedBuffer<RealTimeTypeFullGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeEntry; the per-collection GC buffer of the same entry
            // feeds TypeGcPlotter instead.
            return ((RealTimeTypeEntry)entry).FullGcBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.Collected:
                case RealTimePlotType.Promoted:
                case RealTimePlotType.Surviving:
                    // The series receives the plotter itself and the connect flag; every other
                    // plot type throws ArgumentException.
                    return new RealTimeClassFullGcDataSeries(this, plotType, reportGroup, connect);

                default:
                    throw new ArgumentException();
            }
        }
    }
}
