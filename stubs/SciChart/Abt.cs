// Stand-in for the older SciChart namespaces (Abt.Controls.SciChart.*) that older project files still name; they hand on to the SciChart stand-ins.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart
{
    public interface IRange : global::SciChart.Data.Model.IRange
    {
    }

    public class DoubleRange : global::SciChart.Data.Model.DoubleRange, IRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max) : base(min, max)
        {
        }
    }

    /// <summary>The values of one series under the mouse.</summary>
    public class SeriesInfo
    {
        public global::SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries RenderableSeries { get; set; }
        public bool IsVisible { get; set; }
        public IComparable XValue { get; set; }
        public double Value { get; set; }
        public string SeriesName { get; set; }
    }
}

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries : global::SciChart.Charting.Model.DataSeries.IDataSeries
    {
    }

    public class XyDataSeries<TX, TY> : global::SciChart.Charting.Model.DataSeries.XyDataSeries<TX, TY>, IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
    }
}

namespace Abt.Controls.SciChart.Numerics.CoordinateCalculators
{
    internal static class NamespaceMarker { }
}

namespace Abt.Controls.SciChart.Visuals.Annotations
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
        BelowChart
    }

    public enum LabelPlacement
    {
        Top,
        TopLeft
    }

    public abstract class AnnotationBase : Control
    {
        /// <summary>
        /// In this stub these are plain properties, so they cannot be bound or styled. In SciChart,
        /// annotation coordinates are dependency properties.
        /// </summary>
        public IComparable X1 { get; set; }
        public IComparable X2 { get; set; }
        public IComparable Y1 { get; set; }
        public IComparable Y2 { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        public AnnotationCanvas AnnotationCanvas { get; set; }
    }

    public class AnnotationLabel : Control
    {
        public string Text { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public double RotationAngle { get; set; }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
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
