// Stand-in for SciChart's chart modifiers (SciChart.Charting.ChartModifiers): the mouse handlers of a chart. The pan, scale and zoom ones change their axes' visible ranges.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.ChartModifiers
{
    public enum ExecuteOn
    {
        MouseLeftButton,
        MouseMiddleButton,
        MouseRightButton,
        MouseDoubleClick,
        MouseMove
    }

    /// <summary>The canvas over a chart on which modifiers draw and capture the mouse.</summary>
    public interface IChartModifierSurface : IHitTestable
    {
        UIElementCollection Children { get; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        bool CaptureMouse();
        void ReleaseMouseCapture();
    }

    public interface IChartModifier
    {
        IChartModifierSurface ModifierSurface { get; }
        ISciChartSurface ParentSurface { get; }
    }

    /// <summary>Rendered-message of a surface, passed to its modifiers.</summary>
    public class SciChartRenderedMessage : EventArgs
    {
        public SciChartRenderedMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public abstract class ChartModifierBase : Control, IChartModifier
    {
        public static readonly DependencyProperty ExecuteOnProperty = DependencyProperty.Register(
            "ExecuteOn", typeof(ExecuteOn), typeof(ChartModifierBase), new PropertyMetadata(ExecuteOn.MouseLeftButton));

        public ExecuteOn ExecuteOn
        {
            get => (ExecuteOn)GetValue(ExecuteOnProperty);
            set => SetValue(ExecuteOnProperty, value);
        }

        public IChartModifierSurface ModifierSurface { get; set; }
        public ISciChartSurface ParentSurface { get; set; }
        public IAxis XAxis => XAxes.FirstOrDefault();
        public IAxis YAxis => YAxes.FirstOrDefault();
        public IEnumerable<IAxis> XAxes => ParentSurface?.XAxes ?? Enumerable.Empty<IAxis>();
        public IEnumerable<IAxis> YAxes => ParentSurface?.YAxes ?? Enumerable.Empty<IAxis>();
        public bool IsAttached { get; private set; }

        public virtual void OnAttached() => IsAttached = true;
        public virtual void OnDetached() => IsAttached = false;
        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseMove(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseUp(ModifierMouseArgs e) { }
        public virtual void OnModifierDoubleClick(ModifierMouseArgs e) { }
        public virtual void OnParentSurfaceRendered(SciChartRenderedMessage e) { }

        /// <summary>Whether the pressed buttons are the ones that executeOn names.</summary>
        protected bool MatchesExecuteOn(MouseButtons mouseButtons, ExecuteOn executeOn)
        {
            switch (executeOn)
            {
                case ExecuteOn.MouseLeftButton: return (mouseButtons & MouseButtons.Left) != 0;
                case ExecuteOn.MouseMiddleButton: return (mouseButtons & MouseButtons.Middle) != 0;
                case ExecuteOn.MouseRightButton: return (mouseButtons & MouseButtons.Right) != 0;
                default: return false;
            }
        }

        /// <summary>The point in the coordinates of relativeTo.</summary>
        protected Point GetPointRelativeTo(Point point, IHitTestable relativeTo) =>
            ModifierSurface != null && relativeTo != null ? ModifierSurface.TranslatePoint(point, relativeTo) : point;

        protected void SetCursor(Cursor cursor)
        {
            Cursor = cursor;
        }
    }

    /// <summary>Drags the X axis: the first half of the axis scales its min, the second its max; with no half it pans.</summary>
    public class XAxisDragModifier : ChartModifierBase
    {
        private Point lastPoint;
        private bool isDragging;
        private bool isSecondHalf;

        public IAxis CurrentAxis => XAxis;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);
            IAxis axis = CurrentAxis;
            if (axis != null && MatchesExecuteOn(e.MouseButtons, ExecuteOn))
            {
                isDragging = true;
                lastPoint = e.MousePoint;
                isSecondHalf = e.MousePoint.X > axis.GetAxisSize() / 2;
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);
            if (isDragging)
            {
                // This stub always scales and never calls PerformPan. SciChart chooses between
                // scaling and panning by the modifier's DragMode.
                PerformScale(e.MousePoint, lastPoint, isSecondHalf);
                lastPoint = e.MousePoint;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);
            isDragging = false;
        }

        protected virtual void PerformPan(Point currentPoint, Point lastPoint)
        {
            IAxis axis = CurrentAxis;
            DoubleRange range = axis?.VisibleRange?.AsDoubleRange();
            if (range == null)
                return;
            double shift = Convert.ToDouble(axis.GetDataValue(lastPoint.X)) - Convert.ToDouble(axis.GetDataValue(currentPoint.X));
            axis.VisibleRange = new DoubleRange(range.Min + shift, range.Max + shift);
        }

        protected virtual void PerformScale(Point currentPoint, Point lastPoint, bool isSecondHalf)
        {
            IAxis axis = CurrentAxis;
            IRange range = axis != null ? CalculateScaledRange(currentPoint, lastPoint, isSecondHalf, axis) : null;
            if (range != null)
                axis.VisibleRange = range;
        }

        /// <summary>Moves the dragged end of the visible range by the data distance the mouse moved.</summary>
        protected virtual IRange CalculateScaledRange(Point currentPoint, Point lastPoint, bool isSecondHalf, IAxis axis)
        {
            DoubleRange range = axis.VisibleRange?.AsDoubleRange();
            if (range == null)
                return null;
            double delta = Convert.ToDouble(axis.GetDataValue(lastPoint.X)) - Convert.ToDouble(axis.GetDataValue(currentPoint.X));
            return isSecondHalf ? new DoubleRange(range.Min, range.Max + delta) : new DoubleRange(range.Min + delta, range.Max);
        }
    }

    /// <summary>Shows the whole data range of every axis.</summary>
    public class ZoomExtentsModifier : ChartModifierBase
    {
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            base.OnModifierDoubleClick(e);
            // ExecuteOn is not checked here. SciChart zooms only on the mouse action that
            // ExecuteOn names.
            PerformZoom();
        }

        protected virtual void PerformZoom()
        {
            foreach (IAxis axis in XAxes.Concat(YAxes))
                axis.VisibleRange = axis.GetMaximumRange();
        }
    }

    /// <summary>Shows the values of the series along vertical lines.</summary>
    public class VerticalSliceModifier : ChartModifierBase
    {
        protected virtual void HandleMasterMouseEvent(Point mousePoint)
        {
        }
    }
}
