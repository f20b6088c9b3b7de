/*
 * Performance counter lookup: list the categories, list a category's counters, or find one counter
 * or counter instance by name, with optional exact matching.
 */
namespace A
{
    using GaltaVan.Profiler.RealTime.PerfCounters;

    internal interface IPerfCounterProvider
    {
        PerfCounterCategoryInfo[] GetCategories();
        PerformanceCounterInfo[] GetCounters(string categoryName);
        PerformanceCounterInstanceInfo GetCounterInstance(string name, bool exactMatch);
        PerformanceCounterInfo GetCounter(string name, bool exactMatch);
    }
}
