/*
 * Base for images placed at an offset from one canvas point. The subclass reports the image Size,
 * and the bounds start at the point's current position plus the offset.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class ImageElement : CanvasElement
    {
        private PointD m_imageOffset;
        private int m_referencePointId;

        /// <summary>
        /// Only the point id is stored; the position is read from the canvas each time the bounds
        /// are computed.
        /// </summary>
        protected ImageElement(AnimatedCanvas canvas, ElementAnimation animation, int referencePointId, PointD imageOffset) : base(canvas, animation)
        {
            this.m_referencePointId = referencePointId;
            this.m_imageOffset = imageOffset;
        }

        public PointD ImageOffset
        {
            get { return this.m_imageOffset; }
        }

        public int ReferencePointId
        {
            get { return this.m_referencePointId; }
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                // The offset locates the top-left corner, not the centre. Reference point
                // (100,50), offset (-8,-8) and a 16×16 Size give a box from (92,42) to (108,58).
                PointD location = this.Canvas.GetPoint(this.m_referencePointId);
                location.X += this.m_imageOffset.X;
                location.Y += this.m_imageOffset.Y;

                SizeD size = this.Size;

                return new RectangleD(location, size);
            }
        }

        /// <summary>
        /// Gets the element size
        /// </summary>
        public abstract SizeD Size { get; }
    }
}
