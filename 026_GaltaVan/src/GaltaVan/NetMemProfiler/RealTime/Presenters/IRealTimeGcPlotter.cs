/*
 * Same shape as the delta plotter contract, except both methods also take a connect flag, which is
 * passed along with the report group and plot type.
 */
using GaltaVan.Profiler.RealTime;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters {
  internal interface IRealTimeGcPlotter : IRealTimePlotter {
    ChartSeriesInfo GetCurve(RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType,
      bool connect);
    RealTimeDataSeries CreateDataSeries(RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect);
  }
}
