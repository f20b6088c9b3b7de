/*
 * Returns an untyped object for a given plot type, so callers must cast the result themselves.
 */
using GaltaVan.Profiler.Memory;

using GaltaVan.NetMemProfiler.RealTime.Presenters;

using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels {
  internal interface IRealTimeStatisticsValueRetriever {
    object GetValue(RealTimePlotType plotInfo);
  }
}
