/*
 * Delta plotter for type summary entries of managed statistics. It builds the same class delta and
 * averaging series as TypeDeltaPlotter and differs only in reading buffers from summary entries.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class TypeSummaryDeltaPlotter : RealTimeDeltaPlotter<RealTimeDeltaBufferItem>
    {
        #region Constructors and Destructor

        internal TypeSummaryDeltaPlotter(RealTimeManagedStatistics managedStatistics)
            : base(managedStatistics)
        {
        }

        #endregion

        protected override CompressedBuffer<RealTimeDeltaBufferItem> GetBuffer(
            RealTimeDataEntry entry)
        {
            // Entries must be RealTimeTypeSummaryEntry, otherwise the cast throws.
            return ((RealTimeTypeSummaryEntry) entry).DeltaBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType)
        {
            // Fetched once before the switch and null when the group is not in the combined entry;
            // an unsupported plot type still throws after this lookup.
            ExpandedBuffersCollection<RealTimeDeltaBufferItem> buffers =
                GetExpandedBuffers(reportGroup);

            switch (plotType)
            {
                case RealTimePlotType.ObjectCount:
                case RealTimePlotType.SampledObjectSize:
                    return new RealTimeClassDeltaDataSeries(plotType, reportGroup, buffers);

                case RealTimePlotType.CumulativeObjectCountAverage:
                case RealTimePlotType.CumulativeObjectSizeAverage:
                    return new RealTimeClassAveragingDataSeries(
                        plotType, reportGroup, buffers);

                default:
                    // Unsupported plot types throw.
                    throw new ArgumentException();
            }
        }
    }
}
