using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using GaltaVan.Profiler.RealTime.ViewModels;

namespace GaltaVan.Charts
{
    /// <summary>
    /// A curve shown in a chart: its data series, its colour, the ids of the X and Y axes it is
    /// drawn against, how it is drawn, and whether its points get markers.
    /// </summary>
    public class ChartSeriesInfo
    {
        public virtual IDataSeries DataSeries { get; set; }

        public virtual Color Color { get; set; }

        public virtual string YAxisId { get; set; }

        public virtual bool IncludeMarker { get; set; }

        public virtual string XAxisId { get; set; }

        public virtual ChartSeriesType ChartSeriesType { get; set; }

        /// <summary>
        /// Set for the curves of a source other than the primary one; they are drawn subdued.
        /// </summary>
        public virtual bool IsSecondary { get; set; }
    }
}
