using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Appearance of highlighted graph elements.
    /// </summary>
    internal static class HighlightHelper
    {
        /// <summary>
        /// A highlighted edge keeps its colour and arrows and is drawn twice as wide; a weak
        /// reference keeps its normal width, so that it stays apart from the strong paths.
        /// </summary>
        internal static EdgeAppearance GetHighlightedEdgeAppearance(VisualEdge edge, EdgeAppearance currAppearance, LineAppearance linePattern, GraphElementType edgeType)
        {
            PenAppearance stroke = linePattern.Stroke ?? new PenAppearance();
            double width = stroke.Width ?? 1;
            if ((edgeType & GraphElementType.Weak) == 0)
            {
                width *= 2;
            }

            var appearance = new EdgeAppearance(currAppearance);
            appearance.Line = new LineAppearance(new PenAppearance(stroke.Color, width, stroke.PixelWidth), linePattern.SourceArrow, linePattern.TargetArrow);
            return appearance;
        }
    }
}
