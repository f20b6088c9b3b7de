/*
 * Whether a real-time series comes from the profiler or from performance counters.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public enum RealTimeSeriesCategoryType
    {
        ProfilerSeries,
        PerformanceCounters
    }
}
