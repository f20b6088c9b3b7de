/*
 * Wraps a system performance counter category as a series category under the performance counter
 * factory's id, using the category name for both name arguments and keeping the category for later
 * use.
 */
using System.Diagnostics;

namespace GaltaVan.Profiler.RealTime.Series
{
    class PerfCounterSeriesCategory : RealTimeSeriesCategory
    {
        internal PerfCounterSeriesCategory( PerformanceCounterCategory perfCounterCategory ) : base( PerformanceCounterSeriesFactory.FactoryId,
            RealTimeSeriesCategoryType.PerformanceCounters, perfCounterCategory.CategoryName, perfCounterCategory.CategoryName )
        {
            this.PerfCounterCategory = perfCounterCategory;
        }

        internal PerformanceCounterCategory PerfCounterCategory
        {
            get;
        }
    }
}
