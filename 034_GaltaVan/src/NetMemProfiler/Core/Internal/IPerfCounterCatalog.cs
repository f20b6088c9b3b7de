/*
 * Contract for browsing performance counters: list all categories or one category's counters by
 * name, and look up a counter or an instance by path, with a flag that allows creating it.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace NetMemProfiler.Core.Internal
{
    internal interface IPerfCounterCatalog
    {
        PerfCounterCategoryInfo[] GetCategories();
        PerformanceCounterInfo[] GetCounters(string categoryName);
        PerformanceCounterInstanceInfo GetCounterInstance(string counterPath, bool create);
        PerformanceCounterInfo GetCounter(string counterPath, bool create);
    }
}
