/*
 * Lookup contract for performance counter metadata: all categories, the counters of a named
 * category, and instance or counter info addressed by a path string.
 */
namespace A
{
    internal interface IPerfCounterInfoProvider
    {
        GaltaVan.Profiler.RealTime.PerfCounters.PerfCounterCategoryInfo[] GetCategories();

        GaltaVan.Profiler.RealTime.PerfCounters.PerformanceCounterInfo[] GetCounters(string categoryName);

        GaltaVan.Profiler.RealTime.PerfCounters.PerformanceCounterInstanceInfo GetInstanceInfo(string path, bool create);

        GaltaVan.Profiler.RealTime.PerfCounters.PerformanceCounterInfo GetCounterInfo(string path, bool create);
    }
}
