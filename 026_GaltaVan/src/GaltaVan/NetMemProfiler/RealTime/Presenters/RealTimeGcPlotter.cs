/*
 * Abstract base for plotters of GC buffers. It adds a connect flag to series creation and a curve
 * lookup that also tells connected curves apart from marker-drawn ones. The interface version of
 * that lookup forwards to the internal one.
 */
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal abstract class
        RealTimeGcPlotter<T> : RealTimePlotter<T>, IRealTimeGcPlotter
        where T : ICompressedItem<T>
    {
        #region Constructors and Destructor

        internal RealTimeGcPlotter(CombinedRealTimeEntry combinedEntry)
            : base(combinedEntry)
        {
        }

        #endregion

        #region Instance Methods

        public abstract RealTimeDataSeries CreateDataSeries(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType, bool connect);

        internal ChartSeriesInfo GetCurve(
            RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType,
            bool connect)
        {
            foreach (var curve in LinePlots)
            {
                var rtCurve = curve.DataSeries as RealTimeGcDataSeries<T>;
                // A curve without markers counts as connected, so a connected curve and a marker
                // curve for the same group and plot type are told apart here.
                bool isConnect = !curve.IncludeMarker;

                // Curves whose series is not this plotter's GC series type are skipped; the first
                // match wins, and null means there is none.
                if (rtCurve != null && rtCurve.ReportGroup == reportGroup && rtCurve.PlotType == plotType && connect == isConnect)
                {
                    return curve;
                }
            }

            return null;
        }

        #endregion

        #region IRealTimeGcPlotter Members

        ChartSeriesInfo IRealTimeGcPlotter.GetCurve(
            RealTimeEntriesReportGroup group, RealTimePlotType plotType, bool connect)
        {
            return GetCurve(group, plotType, connect);
        }

        #endregion
    }
}
