/*
 * Extends the plotter contract with two methods keyed by report group and plot type: one returns a
 * chart series info, the other creates a data series.
 */
using GaltaVan.Profiler.RealTime;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters {
  internal interface IRealTimeDeltaPlotter : IRealTimePlotter {
    ChartSeriesInfo GetCurve(RealTimeEntriesReportGroup group, RealTimePlotType plotKind);
    RealTimeDataSeries CreateDataSeries(RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType);
  }
}
