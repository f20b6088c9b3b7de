/*
 * Delta plotter over the delta buffers of individual type entries. It builds class delta series
 * for counts and sizes, and class averaging series for the cumulative averages.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeDeltaPlotter : RealTimeDeltaPlotter<RealTimeDeltaBufferItem>
    {
        internal TypeDeltaPlotter(CombinedRealTimeTypeEntry combinedEntry)
            : base(combinedEntry)
        {
        }

        protected override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeEntry; any other entry kind makes the cast throw.
            return ((RealTimeTypeEntry) entry).DeltaBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType)
        {
            switch (plotType)
            {
                case RealTimePlotType.ObjectCount:
                case RealTimePlotType.SampledObjectSize:
                    // The expanded buffers are looked up at creation time and are null if the
                    // group is not in the combined entry.
                    return new RealTimeClassDeltaDataSeries(
                        plotType, reportGroup, GetExpandedBuffers(reportGroup));

                case RealTimePlotType.CumulativeObjectCountAverage:
                case RealTimePlotType.CumulativeObjectSizeAverage:
                    return new RealTimeClassAveragingDataSeries(
                        plotType, reportGroup, GetExpandedBuffers(reportGroup));

                default:
                    // Other plot types throw.
                    throw new ArgumentException();
            }
        }
    }
}
