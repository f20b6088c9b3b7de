using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace d
{
    /// <summary>
    /// Encapsulates a visual element on a <see cref="AnimatedCanvas"/> that is placed at a point and has a variable size.
    /// </summary>
    public abstract class ImageElement : CanvasElement
    {
        private PointD offsetInLayout;

        private int topLeftIndex;


        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="viewArea"></param>
        /// <param name="pointIndex"></param>
        /// <param name="offset"></param>
        protected ImageElement(AnimatedCanvas canvas, ElementAnimation viewArea, int pointIndex, PointD offset)
            : base(canvas, viewArea)
        {
            this.topLeftIndex = pointIndex;
            this.offsetInLayout = offset;

        }

        /// <summary>
        /// Gets the canvas position offset
        /// </summary>
        public PointD Offset
        {
            get { return this.offsetInLayout; }
        }

        /// <summary>
        /// The order index of the virtual node
        /// </summary>
        public int OrderIndex
        {
            get { return this.topLeftIndex; }
        }

        /// <summary>
        /// Gets the size of the node
        /// </summary>
        public abstract SizeD Size
        {
            get;
        }


        /// <summary>
        /// Gets the bounds of the element. This is the boundingbox that contain
        /// the points 
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get
            {
                // Size is abstract and is read at every recompute, but the result is cached until
                // the canvas transform object changes. A size change alone does not refresh
                // Bounds.
                PointD p = Canvas.GetCurrentPoint(this.topLeftIndex);
                p.X += this.offsetInLayout.X;
                p.Y += this.offsetInLayout.Y;
                return new RectangleD(p, this.Size);
            }
        }

    }

    /// <summary>
    /// Encapsulates a rectangular visual element on a <see cref="AnimatedCanvas"/> that is defined by one or two points.
    /// </summary>
    public abstract class ShapeElement : CanvasElement
    {
        private int endIndex;
        private bool isSingle;

        private int pIndex;

        private CanvasShapeType type;
        private SizeD size;

        /// <summary>
        /// Initializes a new instance of the class with a fixed size centered on a point.
        /// </summary>
        protected ShapeElement(AnimatedCanvas canvas, ElementAnimation viewArea, CanvasShapeType type, SizeD fixedSize, int pIndex)
            : base(canvas, viewArea)
        {
            this.type = type;
            this.size = fixedSize;
            this.pIndex = pIndex;
            isSingle = true;
        }

        /// <summary>
        /// Initializes a new instance of the class spanning two points.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="viewArea"></param>
        /// <param name="type"></param>
        /// <param name="pStartIndex"></param>
        /// <param name="pEndIndex"></param>
        protected ShapeElement(AnimatedCanvas canvas, ElementAnimation viewArea, CanvasShapeType type, int pStartIndex, int pEndIndex)
            : base(canvas, viewArea)
        {
            this.type = type;
            pIndex = pStartIndex;
            endIndex = pEndIndex;
            isSingle = false;
        }

        /// <summary>
        /// Gets the type of the rectangle
        /// </summary>
        public CanvasShapeType RectType
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets the size of the node
        /// </summary>
        public SizeD RectSize
        {
            get
            {
                // In single-point mode the stored fixed size is returned. In two-point mode the
                // size is derived from the two nodes and can be negative when the end lies left of
                // or above the start.
                if (isSingle)
                    return this.size;

                PointD p1 = Canvas.GetCurrentPoint(pIndex);
                PointD p2 = Canvas.GetCurrentPoint(endIndex);

                // For example, start (10,10) and end (30,25) give a size of 20x15.
                return new SizeD(p2.X - p1.X, p2.Y - p1.Y);
            }
        }

        /// <summary>
        /// Gets the bounds of the element. This is the smallest rectangle 
        /// that surrounds this element.
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get
            {
                if (isSingle)
                {
                    // In single-point mode the rectangle is centered on the node. For example,
                    // node (50,50) with size 20x10 gives left 40, top 45.
                    PointD p = Canvas.GetCurrentPoint(pIndex);
                    return new RectangleD
                        (p.X - this.size.Width / 2, p.Y - size.Height / 2, size.Width, size.Height);
                }
                else
                {
                    PointD p1 = Canvas.GetCurrentPoint(pIndex);
                    PointD p2 = Canvas.GetCurrentPoint(endIndex);
                    // In two-point mode the start node is taken as left-top and the end node as
                    // right-bottom.
                    return RectangleD.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
                }
            }
        }

    }


    /// <summary>
    /// Holds a text.
    /// </summary>
    public class CanvasImage
    {
        private string text;

        public CanvasImage(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }

    }

 
}
