/*
 * Base for polyline elements defined by an ordered array of canvas point ids. Their bounds are the
 * box around the current positions of those points, and subclasses read the ids through
 * GetPointIds.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class PolylineElement : CanvasElement
    {
        private int[] m_pointIds;

        /// <summary>
        /// The id array is stored as passed, not copied. Later changes a caller makes to it show up
        /// in the next bounds calculation.
        /// </summary>
        protected PolylineElement(AnimatedCanvas canvas, ElementAnimation animation, int[] pointIndices) : base(canvas, animation)
        {
            this.m_pointIds = pointIndices;
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                RectangleD bounds = RectangleD.Empty;

                int[] points = this.GetPointIds();
                AnimatedCanvas canvas = this.Canvas;
                // An empty id array leaves the bounds at RectangleD.Empty.
                for (int i = 0; i < points.Length; ++i)
                    bounds.Union(canvas.GetPoint(points[i]));

                return bounds;
            }
        }

        protected int[] GetPointIds()
        {
            return this.m_pointIds;
        }
    }
}
