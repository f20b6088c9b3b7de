/*
 * Delta plotter for resource summary entries that builds delta or averaging series over a group's
 * expanded buffers and passes along its associate-memory setting.
 */
#region Using directives

using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;

#endregion

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class ResourceSummaryDeltaPlotter : RealTimeDeltaPlotter<RealTimeResourceDeltaBufferItem>
    {
        #region Constructors and Destructor

        internal ResourceSummaryDeltaPlotter(RealTimeResourceStatistics resourceStatistics, bool associateMemory)
            : base(resourceStatistics)
        {
            m_associateMemory = associateMemory;
        }

        #endregion

        /// <summary>
        /// The flag's value is copied into each series when it is created, so changing it affects
        /// only series created later.
        /// </summary>
        internal bool AssociateMemory
        {
            get { return m_associateMemory; }
            set { m_associateMemory = value; }
        }

        private bool m_associateMemory;
    
        protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(
            RealTimeDataEntry entry)
        {
            // The entry must be a RealTimeResourceSummaryEntry that is also a
            // RealTimeResourceEntry; any other entry makes the casts throw InvalidCastException.
            return ((RealTimeResourceEntry) (RealTimeResourceSummaryEntry) entry).DeltaBuffer;
        }

        public override RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType)
        {
            // Null when the group is not part of the combined entry.
            var buffers = GetExpandedBuffers(reportGroup);

            switch (plotType)
            {
                case RealTimePlotType.ObjectCount:
                case RealTimePlotType.SampledObjectSize:
                    return new RealTimeResourceDeltaDataSeries(
                        plotType, reportGroup, buffers, m_associateMemory);

                case RealTimePlotType.CumulativeObjectCountAverage:
                case RealTimePlotType.CumulativeObjectSizeAverage:
                    return new RealTimeResourceAveragingDataSeries(
                        plotType, reportGroup, buffers, m_associateMemory);

                default:
                    // Any other plot type is rejected.
                    throw new ArgumentException();
            }
        }
    }
}
