/*
 * Browses performance counters: categories, the counters in one category, the instances of a
 * category, and a single counter by name.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace A
{
    internal interface IPerfCounterCatalog
    {
        PerfCounterCategoryInfo[] GetCategories();

        PerformanceCounterInfo[] GetCounters(string category);

        PerformanceCounterInstanceInfo GetInstances(string category, bool verbose);

        PerformanceCounterInfo FindCounter(string name, bool counterOnly);
    }
}
