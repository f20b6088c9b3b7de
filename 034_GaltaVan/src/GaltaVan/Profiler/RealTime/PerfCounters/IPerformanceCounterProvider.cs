/*
 * Lists counter categories and their counters, and looks up one counter or instance by name,
 * current value optional.
 */
namespace GaltaVan.Profiler.RealTime.PerfCounters {
    internal interface IPerformanceCounterProvider {
        PerfCounterCategoryInfo[] GetCategories();
        PerformanceCounterInfo[] GetCounters(string categoryName);
        PerformanceCounterInstanceInfo GetCounterInstance(string counterName, bool currentValue);
        PerformanceCounterInfo GetCounter(string counterName, bool currentValue);
    }
}
