/*
 * GC plotter over the full-GC report buffers of runtime entries; it produces full-GC series only
 * for non-concurrent suspension time.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class RuntimeFullGcPlotter : RealTimeGcPlotter<RealTimeRuntimeFullGcBufferItem>
    {
        internal RuntimeFullGcPlotter(RealTimeRuntimeStatistics managedStatistics)
            : base(managedStatistics)
        {
        }

        protected override CompressedBuffer<RealTimeRuntimeFullGcBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Each entry must be a RealTimeRuntimeEntry, otherwise the cast throws.
            return ((RealTimeRuntimeEntry)entry).FullGcReports;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect)
        {
            switch (plotType)
            {
                case RealTimePlotType.NonConcurrentSuspensionTime:
                    // The series is given the plotter itself rather than expanded buffers.
                    return new RealTimeRuntimeFullGcDataSeries(this, plotType, reportGroup, connect);

                default:
                    // Every other plot type throws ArgumentException, including the types that
                    // RuntimeGcPlotter accepts.
                    throw new ArgumentException();
            }
        }
    }
}
