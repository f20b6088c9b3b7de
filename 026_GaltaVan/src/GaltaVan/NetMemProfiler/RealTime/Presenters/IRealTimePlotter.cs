/*
 * Base plotter contract: it adds and removes ChartSeriesInfo curves, lists them either with or
 * without a plot type argument, reports through DataChanged, and exposes the combined entry it
 * works on.
 */
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters {
  internal interface IRealTimePlotter {
    ChartSeriesInfo[] GetCurves(RealTimePlotType plotType);

    ChartSeriesInfo[] GetCurves();

    void AddCurve(ChartSeriesInfo curve);

    bool DataChanged();

    void RemoveCurve(ChartSeriesInfo curve);

    CombinedRealTimeEntry CombinedEntry { get; }
  }
}
