using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Charts
{
    /// <summary>
    /// An axis of a chart: its id, unit text, numeric scaling and order, the autoscale settings it
    /// shares with other axes, and whether it is the chart's primary axis.
    /// </summary>
    public class ChartAxisInfo
    {
        private ChartAxisInfo(string id, string unit, NumericScaling scaling, int axisOrder)
        {
            this.Id = id;
            this.Unit = unit;
            this.Scaling = scaling;
            this.AxisOrder = axisOrder;
        }

        public static ChartAxisInfo Create(string id, string unit, NumericScaling scaling, int axisOrder)
        {
            return new ChartAxisInfo(id, unit, scaling, axisOrder);
        }

        public string Id { get; }

        public string Unit { get; }

        public NumericScaling Scaling { get; }

        public int AxisOrder { get; }

        public AutoscaleSettings AutoscaleSettings { get; set; }

        public bool IsPrimary { get; set; }
    }
}
