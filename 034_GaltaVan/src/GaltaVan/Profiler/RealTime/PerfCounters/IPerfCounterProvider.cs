/*
 * Declares lookups over performance counter metadata: list all categories, list the counters of a
 * named category, and find one instance or one counter by path, each find taking an optional flag.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    using System.Runtime.CompilerServices;
    using XmlReader = System.Xml.XmlReader;

    internal interface IPerfCounterProvider
    {
        PerfCounterCategoryInfo[] GetCategories();
        PerformanceCounterInfo[] GetCounters(string categoryName);
        PerformanceCounterInstanceInfo FindInstance(string path, bool optional);
        PerformanceCounterInfo FindCounter(string path, bool optional);
    }
}
