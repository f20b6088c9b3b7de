/*
 * GC plotter over the GC report buffers of runtime entries. Six plot types map to one runtime GC
 * series class, and anything else throws.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class RuntimeGcPlotter : RealTimeGcPlotter<RealTimeRuntimeGcBufferItem>
    {
        #region Constructors and Destructor

        internal RuntimeGcPlotter(RealTimeRuntimeStatistics managedStatistics)
            : base(managedStatistics)
        {
        }

        #endregion

        protected override CompressedBuffer<RealTimeRuntimeGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeRuntimeEntry; this reads GcReports rather than the full-GC
            // reports used by RuntimeFullGcPlotter.
            return ((RealTimeRuntimeEntry)entry).GcReports;
        }



        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.ProcCount:
                case RealTimePlotType.ProcPercentage:
                case RealTimePlotType.Expansion:
                case RealTimePlotType.FragmentationPercentage:
                case RealTimePlotType.CpuLoad:
                case RealTimePlotType.ObjectsDead:
                    // Passes the plotter itself, not buffers, to the series.
                    return new RealTimeRuntimeGcDataSeries(this, plotType, reportGroup, connect);

                // Suspension time is rejected here in the same way as the default case;
                // RuntimeFullGcPlotter is the class that builds that series.
                case RealTimePlotType.NonConcurrentSuspensionTime:
                    throw new ArgumentException();

                default:
                    throw new ArgumentException();
            }

        }
    }
}
