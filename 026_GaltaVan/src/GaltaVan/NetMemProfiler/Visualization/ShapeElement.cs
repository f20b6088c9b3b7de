/*
 * Base for shapes of a given CanvasShapeType, placed in one of two ways: a fixed size centred on
 * one canvas point, or the rectangle spanned by two canvas points. The constructor that is used
 * sets m_hasSize to select the form. Size and BoundsCore both branch on that flag.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class ShapeElement : CanvasElement
    {
        private int m_bottomRightPointId;
        /// <summary>
        /// True for the centred fixed-size form. False for the two-point form, where m_size stays
        /// at its default and m_bottomRightPointId is used.
        /// </summary>
        private bool m_hasSize;
        private int m_referencePointId;
        private CanvasShapeType m_shapeType;
        private SizeD m_size;


        /// <summary>
        /// In this form the reference point is the centre of the shape.
        /// </summary>
        protected ShapeElement(AnimatedCanvas canvas, ElementAnimation animation, CanvasShapeType shapeType, SizeD size, int referencePointId) : base(canvas, animation)
        {
            this.m_shapeType = shapeType;
            this.m_size = size;
            this.m_referencePointId = referencePointId;
            this.m_hasSize = true;
        }

        protected ShapeElement(AnimatedCanvas canvas, ElementAnimation animation, CanvasShapeType shapeType, int topLeftPointId, int bottomRightPointId) : base(canvas, animation)
        {
            this.m_shapeType = shapeType;
            this.m_referencePointId = topLeftPointId;
            this.m_bottomRightPointId = bottomRightPointId;
            this.m_hasSize = false;
        }

        public CanvasShapeType ShapeType
        {
            get { return this.m_shapeType; }
        }

        public SizeD Size
        {
            get
            {
                if (this.m_hasSize)
                    return this.m_size;
                else
                {
                    PointD topLeft = this.Canvas.GetPoint(this.m_referencePointId);
                    PointD bottomRight = this.Canvas.GetPoint(this.m_bottomRightPointId);

                    // Computed from the current point positions. Width or height comes out
                    // negative when the second point lies left of or above the first. Example:
                    // points (10,10) and (40,30) give 30×20.
                    return new SizeD(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
                }
            }
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                if (this.m_hasSize)
                {
                    PointD topLeft = this.Canvas.GetPoint(this.m_referencePointId);
                    // Centres the box on the point. Point (50,50) with size 20×10 gives left 40,
                    // top 45, width 20 and height 10.
                    return new RectangleD(topLeft.X - this.m_size.Width / 2, topLeft.Y - this.m_size.Height / 2, this.m_size.Width, this.m_size.Height);
                }
                else
                {
                    PointD topLeft = this.Canvas.GetPoint(this.m_referencePointId);
                    PointD bottomRight = this.Canvas.GetPoint(this.m_bottomRightPointId);

                    // Uses the two points as left-top and right-bottom coordinates.
                    return RectangleD.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
                }
            }
        }
    }
}
