/*
 * A group description that also carries the performance counter info it was built from, set once
 * in the constructor for internal use.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace GaltaVan.Profiler.RealTime.Series
{
    class PerfGroupDescription : RealTimeGroupDescription
    {
        internal PerfGroupDescription( RealTimeGroupDescriptionData data, PerformanceCounterInfo counterInfo ) : base( data )
        {
            this.CounterInfo = counterInfo;
        }

        internal PerformanceCounterInfo CounterInfo
        {
            get;
        }
    }
}
