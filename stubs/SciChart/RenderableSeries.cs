// Stand-in for SciChart's renderable series (SciChart.Charting.Visuals.RenderableSeries): the WPF elements that bind a data series to an X and a Y axis. Drawing is left to a renderer this build doesn't have.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using SciChart.Drawing.Common;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface ICoordinateCalculator<T>
    {
        double VisibleMin { get; }
        double VisibleMax { get; }
        double GetCoordinate(T dataValue);
    }

    /// <summary>What a series draws from in one render pass.</summary>
    public interface IRenderPassData
    {
        ICoordinateCalculator<double> XCoordinateCalculator { get; }
        ICoordinateCalculator<double> YCoordinateCalculator { get; }
        IndexRange PointRange { get; }
        IPointSeries PointSeries { get; }
    }

    public interface IRenderableSeries
    {
        string XAxisId { get; set; }
        string YAxisId { get; set; }
        bool IsVisible { get; }
        IDataSeries DataSeries { get; set; }
        IRange GetXRange();
        IRange GetYRange(IRange xRange);
    }

    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty ZeroLineYProperty = DependencyProperty.Register(
            "ZeroLineY", typeof(double), typeof(BaseRenderableSeries), new PropertyMetadata(0.0));

        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            "DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Color), typeof(BaseRenderableSeries), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(int), typeof(BaseRenderableSeries), new PropertyMetadata(1));

        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;
        public IAxis XAxis { get; set; }
        public IAxis YAxis { get; set; }
        public ResamplingMode ResamplingMode { get; set; } = ResamplingMode.Auto;
        public IRenderPassData CurrentRenderPassData { get; protected set; }

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public virtual IRange GetXRange() => DataSeries?.XRange;

        /// <summary>The Y range of the points whose X lies in xRange.</summary>
        public virtual IRange GetYRange(IRange xRange)
        {
            if (DataSeries is XyDataSeries<double, double> xy && xRange != null)
            {
                DoubleRange x = xRange.AsDoubleRange();
                int first = -1, last = -1;
                lock (xy.SyncRoot)
                {
                    for (int i = 0; i < xy.Count; i++)
                    {
                        if (xy.XValues[i] >= x.Min && xy.XValues[i] <= x.Max)
                        {
                            if (first < 0) first = i;
                            last = i;
                        }
                    }
                }
                return first < 0 ? new DoubleRange() : xy.GetWindowedYRange(new IndexRange(first, last));
            }
            return DataSeries?.YRange;
        }

        /// <summary>The Y pixel coordinate of the series' zero line.</summary>
        public virtual double GetYZeroCoord() =>
            CurrentRenderPassData != null ? CurrentRenderPassData.YCoordinateCalculator.GetCoordinate((double)GetValue(ZeroLineYProperty)) : 0;

        protected virtual void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            CurrentRenderPassData = renderPassData;
        }
    }

    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
        public bool UseUniformWidth { get; set; }
    }

    /// <summary>A series that draws itself in Draw.</summary>
    public abstract class CustomRenderableSeries : BaseRenderableSeries
    {
        protected abstract void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData);

        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            base.InternalDraw(renderContext, renderPassData);
            Draw(renderContext, renderPassData);
        }
    }
}

namespace SciChart.Charting.Services
{
    using SciChart.Charting.Visuals.RenderableSeries;

    /// <summary>The series, their data and the point ranges of one render pass.</summary>
    public class RenderPassInfo
    {
        public IRenderableSeries[] RenderableSeries { get; set; }
        public IDataSeries[] DataSeries { get; set; }
        public IPointSeries[] PointSeries { get; set; }
        public IndexRange[] IndicesRanges { get; set; }
    }
}
