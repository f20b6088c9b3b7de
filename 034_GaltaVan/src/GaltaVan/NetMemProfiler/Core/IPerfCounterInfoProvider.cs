/*
 * Describes lookup of performance counter metadata: list categories, list a category's counters,
 * or resolve one counter or instance from a path.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace GaltaVan.NetMemProfiler.Core
{
    internal interface IPerfCounterInfoProvider
    {
        PerfCounterCategoryInfo[] GetCategories();
        PerformanceCounterInfo[] GetCounters(string categoryName);
        PerformanceCounterInstanceInfo GetCounterInstance(string path, bool exact);
        PerformanceCounterInfo GetCounter(string path, bool exact);
    }
}
