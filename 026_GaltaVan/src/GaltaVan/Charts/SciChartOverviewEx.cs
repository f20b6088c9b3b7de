/*
 * SciChartOverview subclass that adds no behaviour of its own.
 */
using System.Windows;
using SciChart.Charting.Visuals;

namespace GaltaVan.Charts
{
    public class SciChartOverviewEx : SciChartOverview
    {
        public SciChartOverviewEx()
        {
        }
    }
}
