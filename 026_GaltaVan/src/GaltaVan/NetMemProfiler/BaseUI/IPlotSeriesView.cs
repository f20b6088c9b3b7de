/*
 * Declares a plot series view and a factory interface. The view adds, removes and lists series and
 * raises events on those changes. The factory builds series data and series models from a context
 * and a key.
 */
using System;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal interface IPlotSeriesView {
        PlotSeriesCollection Series { get; }

        /// <summary>
        /// There are two AddSeries overloads: one takes an explicit definition, the other works
        /// from a key alone.
        /// </summary>
        PlotSeries AddSeries( SeriesDefinition definition, SeriesKey key );

        PlotSeries AddSeries( SeriesKey key );

        bool ShowLegend { get; set; }

        event EventHandler SeriesAdded;

        event EventHandler SeriesRemoved;

        PlotSeries AddMarkerSeries( string name, Color color );

        void RemoveSeries( PlotSeries series );

        bool AutoScale { get; set; }

        event EventHandler SelectedSeriesChanged;
    }

    internal interface ISeriesDataFactory : ISeriesDataProvider {
        SeriesData CreateSeriesData( SeriesDataContext context, SeriesKey key );

        SeriesModel CreateSeriesModel( SeriesDataContext context, SeriesKey key );
    }
}
