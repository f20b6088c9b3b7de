/*
 * Type delta aggregator subclass with no added behaviour; its constructor passes every argument to
 * the base constructor unchanged and in the same order.
 */
using GaltaVan.Profiler.RealTime.Memory;

namespace A
{
    internal class RuntimeTypeDeltaAggregator : RealTimeTypeDeltaAggregator
    {
        internal RuntimeTypeDeltaAggregator(RuntimeRealTimeData realTimeData,
            double wantedAveraging, int lastAveragingReportCount,
            int reportIndex, int lastKnownReportCount)
            : base(realTimeData,
                  wantedAveraging, lastAveragingReportCount,
                  reportIndex, lastKnownReportCount)
        {
        }
    }
}
