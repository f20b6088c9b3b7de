/*
 * Represents one layout edge as an edge shape. Route and bounds are recomputed on each call from
 * the graph that layout.k() returns, through LayoutGraphProvider's static helpers, while the
 * source and target shapes are fixed at construction.
 */
using O;
using GaltaVan.UI;

namespace VisualGraphAdapters
{
    internal sealed class VisualEdgeShape : EdgeShapeBase
    {
        internal VisualEdgeShape(VisualGraphLayout layout, LayoutEdge edge, VisualNodeShape source,
                                 VisualNodeShape target, object tag)
            : base(tag)
        {
            this.layout = layout;
            this.edge = edge;
            this.source = source;
            this.target = target;
        }

        #region Internal members

        internal LayoutEdge GetLayoutEdge()
        {
            return edge;
        }

        #endregion

        public override PointD[] GetRoute()
        {
            return LayoutGraphProvider.ComputeEdgeRoute(edge, layout.k());
        }

        /// <summary>
        /// Writes back through ApplyEdgeRoute, so the first and last points become end offsets and
        /// the points between them become the interior route points.
        /// </summary>
        public override void SetRoute(PointD[] value)
        {
            LayoutGraphProvider.ApplyEdgeRoute(edge, layout.k(), value);
        }

        public override RectangleD GetBounds()
        {
            return LayoutGraphProvider.ComputeEdgeBounds(edge, layout.k());
        }

        public override SizeD GetSize()
        {
            return c.Size;
        }

        public override void SetSize(SizeD value)
        {
            // layout.o is called only when the value differs from base.H, so setting an equal size
            // leaves the layout untouched.
            if (base.H != value)
                layout.o(edge, value);
        }

        public override NodeShapeBase GetSourceNode()
        {
            return source;
        }

        public override NodeShapeBase GetTargetNode()
        {
            return target;
        }

        #region Non-Public members

        private readonly VisualGraphLayout layout;
        private readonly LayoutEdge edge;
        private readonly VisualNodeShape source;
        private readonly VisualNodeShape target;

        #endregion
    }
}
