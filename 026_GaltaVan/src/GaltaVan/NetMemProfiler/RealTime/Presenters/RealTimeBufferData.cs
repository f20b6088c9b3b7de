/*
 * Holds the per-buffer state for one real-time data source: the data itself, plus indices, change
 * flags and averaging counters that other presenter code reads and writes directly through
 * internal fields.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal class RealTimeBufferData
    {
        internal readonly RealTimeDataBase RealTimeData;

        internal int m_fullGcIndex;

        internal int m_gcIndex;

        internal int m_deltaIndex;

        internal bool m_fullGcChanged;

        internal bool m_gcChanged;

        internal int m_nAveragingReports;

        internal int m_nPrevAveragingReports;

        internal double m_averagingTime;

        internal bool m_isLiveData;

        internal RealTimeBufferData(RealTimeDataBase realTimeData)
        {
            RealTimeData = realTimeData;

            // All three indices start at -1 rather than 0, so no valid array position is implied
            // until one is assigned.
            m_fullGcIndex = -1;
            m_gcIndex = -1;
            m_deltaIndex = -1;
        }

    }
}
