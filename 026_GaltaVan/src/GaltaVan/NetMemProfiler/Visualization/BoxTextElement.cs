/*
 * Base for text laid out in a box anchored to one canvas point. The stored offset and text size
 * fix the box relative to that point, whose position is looked up whenever bounds are computed.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class BoxTextElement : CanvasElement
    {
        private PointD m_offset;
        private int m_referencePointId;
        private SizeD m_textSize;

        /// <summary>
        /// The text size comes from the caller and is never recomputed here.
        /// </summary>
        protected BoxTextElement(AnimatedCanvas canvas, ElementAnimation animation, SizeD textSize, int referencePointId, PointD offset) : base(canvas, animation)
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
                // The reference point plus the offset gives the box's top-left corner; TextElement
                // centres its box instead. Example: point (10,20), offset (2,-5) and size 30×12
                // give a 30×12 rectangle starting at (12,15).
                PointD location = this.Canvas.GetPoint(this.m_referencePointId);
                location.X += this.m_offset.X;
                location.Y += this.m_offset.Y;

                return new RectangleD(location, this.m_textSize);
            }
        }
    }
}
