// Stand-in for SciChart's annotations (SciChart.Charting.Visuals.Annotations): WPF elements placed on a chart by data coordinates. Placement is left to the placement strategy; nothing is rendered.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        Relative,
        RelativeX,
        RelativeY
    }

    public enum AnnotationCanvas
    {
        AboveChart,
        BelowChart,
        YAxis,
        XAxis
    }

    public enum LabelPlacement
    {
        Auto,
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight,
        Left,
        Right
    }

    /// <summary>The pixel coordinates of an annotation's two corners.</summary>
    public struct AnnotationCoordinates
    {
        public double X1Coord { get; set; }
        public double Y1Coord { get; set; }
        public double X2Coord { get; set; }
        public double Y2Coord { get; set; }
    }

    public interface IAnnotationCanvas
    {
        double ActualWidth { get; }
        double ActualHeight { get; }
    }

    public interface IAnnotationPlacementStrategy
    {
        Point[] GetBasePoints(AnnotationCoordinates coordinates);
        bool IsInBounds(AnnotationCoordinates coordinates, IAnnotationCanvas annotationCanvas);
        void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizontalOffset, double verticalOffset, IAnnotationCanvas annotationCanvas);
        void PlaceAnnotation(AnnotationCoordinates coordinates);
        void SetBasePoint(Point newPoint, int index);
    }

    public abstract class AnnotationBase : Control
    {
        public IComparable X1 { get; set; }
        public IComparable X2 { get; set; }
        public IComparable Y1 { get; set; }
        public IComparable Y2 { get; set; }
        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;
        public IAxis XAxis { get; set; }
        public IAxis YAxis { get; set; }
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        public AnnotationCanvas AnnotationCanvas { get; set; }

        /// <summary>Places the annotation through its placement strategy.</summary>
        public void UpdatePosition()
        {
            // This stub passes all-zero coordinates and has no placement strategy by default, so
            // nothing is placed. SciChart works out the coordinates from X1, Y1, X2 and Y2 through
            // the axes.
            GetCurrentPlacementStrategy()?.PlaceAnnotation(new AnnotationCoordinates());
        }

        protected virtual IAnnotationPlacementStrategy GetCurrentPlacementStrategy() => null;
    }

    public class BoxAnnotation : AnnotationBase
    {
    }

    public class AnnotationLabel : Control
    {
        public string Text { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public double RotationAngle { get; set; }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        public bool ShowLabel { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();

        public AnnotationLabel AddLabel()
        {
            var label = new AnnotationLabel();
            AnnotationLabels.Add(label);
            return label;
        }
    }
}
