// Stand-in for SciChart's hit-test results (SciChart.Charting.Model.ChartData): the series values found under the mouse.
using System;
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public struct HitTestInfo
    {
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public IComparable Y1Value { get; set; }
        public Point HitTestPoint { get; set; }
        public int DataSeriesIndex { get; set; }
        public DataSeriesType DataSeriesType { get; set; }
        public bool IsHit { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
        public SeriesInfo(IRenderableSeries renderableSeries, HitTestInfo hitTestInfo)
        {
            RenderableSeries = renderableSeries;
            XValue = hitTestInfo.XValue;
            YValue = hitTestInfo.YValue;
            XyCoordinate = hitTestInfo.HitTestPoint;
            DataSeriesIndex = hitTestInfo.DataSeriesIndex;
            DataSeriesType = hitTestInfo.DataSeriesType;
            IsHit = hitTestInfo.IsHit;
        }

        public IRenderableSeries RenderableSeries { get; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public Point XyCoordinate { get; set; }
        public int DataSeriesIndex { get; set; }
        public DataSeriesType DataSeriesType { get; set; }
        public bool IsHit { get; set; }
    }

    /// <summary>The values of a band series: two Y values at one X.</summary>
    public class BandSeriesInfo : SeriesInfo
    {
        public BandSeriesInfo(IRenderableSeries renderableSeries, HitTestInfo hitTestInfo)
            : base(renderableSeries, hitTestInfo)
        {
            Y1Value = hitTestInfo.Y1Value;
            Xy1Coordinate = hitTestInfo.HitTestPoint;
        }

        public IComparable Y1Value { get; set; }
        public Point Xy1Coordinate { get; set; }
        public bool IsFirstSeries { get; set; }
    }
}
