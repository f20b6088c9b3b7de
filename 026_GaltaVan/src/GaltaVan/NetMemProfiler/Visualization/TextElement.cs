/*
 * Base for text centred on a canvas point plus an offset. The text size is fixed at construction,
 * and the point's position is read from the canvas whenever the bounds are computed.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class TextElement : CanvasElement
    {
        private PointD m_offset;
        private int m_referencePointId;
        private SizeD m_textSize;

        protected TextElement(AnimatedCanvas canvas, ElementAnimation animation, SizeD textSize, int referencePointId, PointD offset) : base(canvas, animation)
        {
            this.m_referencePointId = referencePointId;
            this.m_offset = offset;
            this.m_textSize = textSize;
        }

        public PointD Offset
        {
            get { return this.m_offset; }
        }

        public int ReferencePointId
        {
            get { return this.m_referencePointId; }
        }

        public SizeD TextSize
        {
            get { return this.m_textSize; }
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                PointD location = this.Canvas.GetPoint(this.m_referencePointId);
                // Subtracting half the size centres the box on the point plus the offset. Example:
                // point (100,40), offset (0,10) and size 60×20 give a 60×20 box with its top-left
                // corner at (70,40).
                location.X += this.m_offset.X - this.m_textSize.Width / 2;
                location.Y += this.m_offset.Y - this.m_textSize.Height / 2;

                return new RectangleD(location, this.m_textSize);
            }
        }
    }
}
