using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;

namespace GaltaVan.Charts
{
    /// <summary>
    /// A curve shown in a chart: its data series, its colour, the id of the Y axis it is drawn
    /// against, and whether its points get markers.
    /// </summary>
    public class ChartSeriesInfo
    {
        public virtual IDataSeries DataSeries { get; set; }

        public virtual Color Color { get; set; }

        public virtual string YAxisId { get; set; }

        public virtual bool IncludeMarker { get; set; }
    }
}
