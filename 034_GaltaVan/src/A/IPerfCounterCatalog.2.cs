/*
 * Lookups for counter categories, the counters in one category, and per-name counter or instance
 * info with a refresh flag.
 */
namespace A {
	using GaltaVan.Profiler.RealTime.PerfCounters;
	internal interface IPerfCounterCatalog {
		PerfCounterCategoryInfo[] GetCategories();
		PerformanceCounterInfo[] GetCounters(string categoryName);
		PerformanceCounterInstanceInfo GetInstanceInfo(string name, bool refresh);
		PerformanceCounterInfo GetCounterInfo(string name, bool refresh);
	}
}
