// Stand-in for SciChart's axes (SciChart.Charting.Visuals.Axes): WPF controls that hold the visible range, grow-by, limits and tick/label providers that the project's axes extend.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model;
using SciChart.Charting.Numerics.DeltaCalculators;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    [Flags]
    public enum RangeOptions
    {
        None = 0,
        GrowRange = 1,
        IncludeHiddenSeries = 2,
        IncludeSecondarySeries = 4
    }

    /// <summary>What a tick provider reads from an axis.</summary>
    public interface IAxisParams
    {
        IRange GetMaximumRange();
        IRange<double> GrowBy { get; set; }
        IComparable MajorDelta { get; set; }
        IComparable MinorDelta { get; set; }
        IRange VisibleRange { get; set; }
    }

    public interface IAxisCore
    {
        string Id { get; set; }
        IRange VisibleRange { get; set; }
    }

    public interface IAxis : IAxisCore, IAxisParams
    {
        new IRange VisibleRange { get; set; }
        bool IsXAxis { get; }
        bool IsHorizontalAxis { get; }
        bool IsLogarithmicAxis { get; }
        IRange VisibleRangeLimit { get; set; }
        RangeClipMode VisibleRangeLimitMode { get; set; }
        ISciChartSurface ParentSurface { get; }
        IComparable GetDataValue(double pixelCoordinate);
        double GetCoordinate(IComparable value);
        double GetAxisOffset();
        double GetAxisSize();
        event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;
    }

    /// <summary>The values that describe an axis at one time.</summary>
    public class AxisParams
    {
        public IRange VisibleRange { get; set; }
        public IComparable MajorDelta { get; set; }
        public IComparable MinorDelta { get; set; }
        public bool IsXAxis { get; set; }
        public double Size { get; set; }
    }

    public abstract class AxisCore : Control, IAxisCore
    {
        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register(
            "AxisTitle", typeof(string), typeof(AxisCore), new PropertyMetadata(null));

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register(
            "Id", typeof(string), typeof(AxisCore), new PropertyMetadata(AxisBase.DefaultAxisId));

        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public abstract IRange VisibleRange { get; set; }
    }

    public abstract class AxisBase : AxisCore, IAxis
    {
        public const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            "VisibleRange", typeof(IRange), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => ((AxisBase)d).OnVisibleRangeChanged(
                new VisibleRangeChangedEventArgs((IRange)e.OldValue, (IRange)e.NewValue, false))));

        public static readonly DependencyProperty GrowByProperty = DependencyProperty.Register(
            "GrowBy", typeof(IRange<double>), typeof(AxisBase), new PropertyMetadata(null));

        /// <summary>
        /// The limit is only stored here, and setting VisibleRange never clips to it. SciChart
        /// clips the visible range to VisibleRangeLimit as VisibleRangeLimitMode says.
        /// </summary>
        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(
            "VisibleRangeLimit", typeof(IRange), typeof(AxisBase), new PropertyMetadata(null));

        private IDeltaCalculator defaultDeltaCalculator;
        private LabelProviderBase labelProvider;

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public override IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange<double> GrowBy
        {
            get => (IRange<double>)GetValue(GrowByProperty);
            set => SetValue(GrowByProperty, value);
        }

        public IRange VisibleRangeLimit
        {
            get => (IRange)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }

        public RangeClipMode VisibleRangeLimitMode { get; set; }
        public IComparable MajorDelta { get; set; }
        public IComparable MinorDelta { get; set; }
        public bool IsXAxis { get; set; }
        /// <summary>
        /// Here horizontal always means the X axis. In SciChart it follows the axis alignment, so
        /// an X axis can be vertical.
        /// </summary>
        public bool IsHorizontalAxis => IsXAxis;
        public virtual bool IsLogarithmicAxis => false;
        public ISciChartSurface ParentSurface { get; set; }
        public TickProvider<double> TickProvider { get; set; }

        public LabelProviderBase LabelProvider
        {
            get => labelProvider;
            set
            {
                labelProvider = value;
                if (value != null)
                    value.Init(this);
            }
        }

        /// <summary>The data range of the series on this axis (of the visible range when there are none).</summary>
        public virtual IRange GetMaximumRange()
        {
            IRange result = null;
            if (ParentSurface?.RenderableSeries != null)
            {
                foreach (var series in ParentSurface.RenderableSeries)
                {
                    if ((IsXAxis ? series.XAxisId : series.YAxisId) != Id || series.DataSeries == null || !series.DataSeries.HasValues)
                        continue;
                    IRange range = IsXAxis ? series.DataSeries.XRange : series.DataSeries.YRange;
                    result = result == null ? range : range.Union(result);
                }
            }
            return result ?? VisibleRange ?? GetDefaultNonZeroRange();
        }

        public virtual IRange GetDefaultNonZeroRange() => new DoubleRange(0, 10);

        /// <summary>Widens a zero-length range so that it can be shown.</summary>
        public virtual IRange CoerceZeroRange(IRange maximumRange) => maximumRange.GrowBy(0.01, 0.01);

        /// <summary>The data value at a pixel coordinate along the axis.</summary>
        public IComparable GetDataValue(double pixelCoordinate)
        {
            DoubleRange range = VisibleRange?.AsDoubleRange();
            double size = GetAxisSize();
            if (range == null || size <= 0)
                return double.NaN;
            double fraction = IsXAxis ? pixelCoordinate / size : 1 - pixelCoordinate / size;
            return range.Min + fraction * range.Diff;
        }

        /// <summary>The pixel coordinate of a data value along the axis.</summary>
        public double GetCoordinate(IComparable value)
        {
            DoubleRange range = VisibleRange?.AsDoubleRange();
            double size = GetAxisSize();
            if (range == null || range.Diff == 0)
                return 0;
            double fraction = (Convert.ToDouble(value) - range.Min) / range.Diff;
            return IsXAxis ? fraction * size : (1 - fraction) * size;
        }

        /// <summary>
        /// This stub always gives 0. In SciChart it is the axis' offset within its parent surface.
        /// </summary>
        public virtual double GetAxisOffset() => 0;

        public double GetAxisSize() => IsXAxis ? ActualWidth : ActualHeight;

        public virtual AxisParams GetAxisParams() => new AxisParams
        {
            VisibleRange = VisibleRange,
            MajorDelta = MajorDelta,
            MinorDelta = MinorDelta,
            IsXAxis = IsXAxis,
            Size = GetAxisSize()
        };

        protected virtual IDeltaCalculator GetDeltaCalculator() => defaultDeltaCalculator ?? (defaultDeltaCalculator = new NumericDeltaCalculator());

        protected virtual void OnVisibleRangeChanged(VisibleRangeChangedEventArgs args)
        {
            VisibleRangeChanged?.Invoke(this, args);
        }
    }

    public class NumericAxis : AxisBase
    {
    }

    /// <summary>The axes of a surface.</summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
        public IAxis GetAxisById(string axisId) => this.FirstOrDefault(a => a.Id == axisId);
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ITickLabelViewModel
    {
        string Text { get; set; }
    }

    public class NumericTickLabelViewModel : ITickLabelViewModel
    {
        public string Text { get; set; }
    }

    /// <summary>Formats the labels of one axis.</summary>
    public abstract class LabelProviderBase
    {
        public IAxis ParentAxis { get; private set; }

        public virtual void Init(IAxis parentAxis)
        {
            ParentAxis = parentAxis;
        }

        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString();

        public virtual string FormatCursorLabel(IComparable dataValue) => FormatLabel(dataValue);

        public virtual ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var context = new NumericTickLabelViewModel();
            UpdateDataContext(context, dataValue);
            return context;
        }

        public virtual ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            labelDataContext.Text = FormatLabel(dataValue);
            return labelDataContext;
        }
    }
}
