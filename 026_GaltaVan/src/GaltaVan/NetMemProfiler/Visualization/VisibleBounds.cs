using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Specifies the bounds and preferred alignment of text relative to that rectangle.
    /// </summary>
    public class VisibleBounds
    {
        /// <summary>
        /// Stores the rectangle and the preferred alignment as given; both are read-only after
        /// construction, so a different placement needs a new instance.
        /// </summary>
        public VisibleBounds(RectangleD bounds, BoundsAlignment alignment)
        {
            this.Bounds = bounds;
            this.Alignment = alignment;
        }

        /// <summary>
        /// Gets the bounds of the element
        /// </summary>
        public RectangleD Bounds { get; }

        /// <summary>
        /// Gets the alignment/position of the element.
        /// </summary>
        public BoundsAlignment Alignment { get; }
    }
}
