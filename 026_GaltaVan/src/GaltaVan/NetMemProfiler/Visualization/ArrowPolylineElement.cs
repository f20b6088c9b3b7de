/*
 * Base for polyline elements that carry arrows, holding an ordered array of canvas point ids. Its
 * bounds are the box around the current positions of those points. Subclasses must support
 * switching to a new LineAppearance, optionally animated over a duration.
 */
using GaltaVan.UI;
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class ArrowPolylineElement : CanvasElement
    {
        private int[] m_pointIds;

        /// <summary>
        /// The id array is kept by reference, not copied. It must not be null, since BoundsCore
        /// reads its Length.
        /// </summary>
        protected ArrowPolylineElement(AnimatedCanvas canvas, ElementAnimation animation, int[] pointIndices) : base(canvas, animation)
        {
            this.m_pointIds = pointIndices;
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                // An empty id array leaves the bounds at RectangleD.Empty.
                RectangleD bounds = RectangleD.Empty;

                int[] points = this.GetPointIds();
                AnimatedCanvas canvas = this.Canvas;
                for (int i = 0; i < points.Length; ++i)
                    bounds.Union(canvas.GetPoint(points[i]));

                return bounds;
            }
        }

        public abstract bool ChangeAppearance(LineAppearance appearance, TimeSpan? animationDuration);

        protected int[] GetPointIds()
        {
            return this.m_pointIds;
        }
    }
}
