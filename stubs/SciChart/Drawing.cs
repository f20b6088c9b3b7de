// Stand-in for SciChart's render context (SciChart.Drawing.Common) and resampling modes (SciChart.Data.Numerics): what custom series draw with. No renderer runs here.
using System;
using System.Windows;
using System.Windows.Media;

namespace SciChart.Drawing.Common
{
    public interface IPen2D : IDisposable
    {
        Color Color { get; }
        float StrokeThickness { get; }
    }

    public interface IRenderContext2D
    {
        Size ViewportSize { get; }
        IPen2D CreatePen(Color color, bool antiAliasing, float strokeThickness, double opacity = 1.0, double[] strokeDashArray = null, PenLineCap strokeEndLineCap = PenLineCap.Round);
        void DrawLine(IPen2D pen, Point pt1, Point pt2);
        void DrawText(Rect dstBoundingRect, Color foreColor, float fontSize, string text, FontFamily fontFamily = null, FontWeight fontWeight = default(FontWeight), FontStyle fontStyle = default(FontStyle));
    }
}

namespace SciChart.Data.Numerics
{
    public enum ResamplingMode
    {
        None,
        MinMax,
        Auto
    }
}
