// Stand-in for SciChart's surfaces, scrollbar and overview (SciChart.Charting.Visuals): WPF controls that hold the axes, series and selected ranges. Nothing is rendered.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals
{
    public interface ISciChartSurface
    {
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
        AxisCollection XAxes { get; }
        AxisCollection YAxes { get; }
        void InvalidateElement();
    }

    public class SciChartSurface : Control, ISciChartSurface
    {
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public AxisCollection XAxes { get; } = new AxisCollection();
        public AxisCollection YAxes { get; } = new AxisCollection();

        /// <summary>The chart library's own runtime key: this stand-in renders nothing and has no use for it.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        /// <summary>Asks for a new render pass.</summary>
        public void InvalidateElement()
        {
            InvalidateVisual();
        }
    }

    /// <summary>A scrollbar that shows and edits the selected part of an axis' data range.</summary>
    public class SciChartScrollbar : Control
    {
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
            "Axis", typeof(IAxis), typeof(SciChartScrollbar),
            new PropertyMetadata(null, (d, e) => ((SciChartScrollbar)d).UpdateAxisBindings((IAxis)e.NewValue)));

        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register(
            "SelectedRange", typeof(IRange), typeof(SciChartScrollbar),
            new PropertyMetadata(null, (d, e) => ((SciChartScrollbar)d).OnSelectedRangeChanged((IRange)e.NewValue)));

        public static readonly DependencyProperty DataRangeProperty = DependencyProperty.Register(
            "DataRange", typeof(IRange), typeof(SciChartScrollbar), new PropertyMetadata(null));

        private SelectedRangeEventType pendingEventType = SelectedRangeEventType.Default;

        public event EventHandler<SelectedRangeChangedEventArgs> SelectedRangeChanged;

        public IAxis Axis
        {
            get => (IAxis)GetValue(AxisProperty);
            set => SetValue(AxisProperty, value);
        }

        public IRange SelectedRange
        {
            get => (IRange)GetValue(SelectedRangeProperty);
            set => SetValue(SelectedRangeProperty, value);
        }

        public IRange DataRange
        {
            get => (IRange)GetValue(DataRangeProperty);
            set => SetValue(DataRangeProperty, value);
        }

        /// <summary>Sets the selected range as a user's drag would, so that listeners see eventType.</summary>
        public void SelectRange(IRange range, SelectedRangeEventType eventType)
        {
            pendingEventType = eventType;
            try
            {
                SelectedRange = range;
            }
            finally
            {
                pendingEventType = SelectedRangeEventType.Default;
            }
        }

        protected virtual void UpdateAxisBindings(IAxis axis)
        {
        }

        private void OnSelectedRangeChanged(IRange range)
        {
            SelectedRangeChanged?.Invoke(this, new SelectedRangeChangedEventArgs(range, pendingEventType));
        }
    }

    public class SciChartOverview : Control
    {
    }
}
