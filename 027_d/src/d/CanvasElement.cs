using System;
using GaltaVan.UI;

namespace d
{
    /// <summary>
    /// Provides a base class for different object visual elements
    /// </summary>
    public abstract class CanvasElement
    {
        private ElementAnimation viewArea;
        private RectangleD bounds;
        private object lastCanvasTransform;
        private AnimatedCanvas canvas;
        private object disposeState;

        /// <summary>
        /// Calculates the bounds of this element
        /// </summary>
        protected abstract RectangleD ComputedBounds
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the CanvasElement class.
        /// </summary>
        protected CanvasElement(AnimatedCanvas canvas, ElementAnimation viewArea)
        {
            // The canvas is required because bounds, painting and node lookup all go through it.
            // The view area may be null.
            if (canvas == null)
                throw new ArgumentNullException("canvas");

            this.canvas = canvas;
            this.viewArea = viewArea;
        }

        /// <summary>
        /// Gets the ElementAnimation that represents the view area.
        /// </summary>
        public ElementAnimation ViewArea
        {
            get { return this.viewArea; }
        }

        /// <summary>
        /// Gets the bounds of the element. This is the smallest rectangle 
        /// that surrounds this element.
        /// </summary>
        public RectangleD Bounds
        {
            get
            {
                // The transform object is the cache key and is compared by reference. A transform
                // that changed in place, keeping the same object, does not recompute the bounds.
                object transformKey = this.canvas.CanvasTransform;
                if (this.lastCanvasTransform != transformKey)
                {
                    // The bounds are recomputed only when a different transform object is seen, so
                    // a subclass whose points move under an unchanged transform keeps returning
                    // stale bounds.
                    this.bounds = this.ComputedBounds;
                    this.lastCanvasTransform = transformKey;
                }
                return this.bounds;
            }
        }

        /// <summary>
        /// Gets the canvas that contains this element.
        /// </summary>
        public AnimatedCanvas Canvas
        {
            get { return this.canvas; }
        }

        /// <summary>
        /// Updates the element using the specified fill properties.
        /// </summary>
        /// <param name="bounds">The fill properties.</param>
        /// <param name="time">The time of the update.</param>
        public virtual void Update(FillProperties bounds, TimeSpan? time)
        {
        }

        /// <summary>
        /// Updates the element using the specified pen properties.
        /// </summary>
        /// <param name="bounds">The pen properties.</param>
        /// <param name="time">The time of the update.</param>
        public virtual void Update(PenProperties bounds, TimeSpan? time)
        {
        }

        /// <summary>
        /// Determines whether this element intersects or contains a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <returns>Whether the rectangle contains or intersects this element.</returns>
        public bool Intersects(RectangleD rect)
        {
            return this.Bounds.IntersectsWith(rect);
        }

        /// <summary>
        /// Paints the element onto the canvas.
        /// </summary>
        /// <param name="drawState">The drawing context to use.</param>
        internal void Paint(object drawState)
        {
            // This is kept apart from the bounds cache key, so painting and bounds queries each
            // notice a transform change on their own. Calling one does not reset the other.
            if (this.canvas.CanvasTransform != this.disposeState)
            {
                // Tranform has changed; invalidate all resources
                InvalidateResources();
                // The new transform is stored after invalidation, so resources are dropped once
                // per transform change and not on every paint.
                this.disposeState = this.canvas.CanvasTransform;
            }

            OnPaint(drawState);
        }

        /// <summary>
        /// Performs the drawing operations using the specified graphics object.
        /// </summary>
        /// <param name="drawState">The drawing context to use.</param>
        protected abstract void OnPaint(object drawState);

        /// <summary>
        /// Invalidates the resources used by this visual, so the resources are recreated if needed.
        /// </summary>
        protected virtual void InvalidateResources()
        {
        }
    }

    /// <summary>
    /// Encapsulates a visual element on a <see cref="AnimatedCanvas"/> that is defined by a set of points.
    /// </summary>
    /// <remarks>
    /// <para>This class holds a set of canvas node indexes that define the points to draw the visual element.</para>
    /// </remarks>
    public abstract class ArrowPolylineElement : CanvasElement
    {
        private int[] virtualNodeIndexes;

        /// <summary>
        /// Updates the element for the specified state and time.
        /// </summary>
        /// <param name="state">The state to update for.</param>
        /// <param name="time">The time of the update.</param>
        public abstract bool Update(LineAppearance state, TimeSpan? time);

        /// <summary>
        /// Initializes a new instance of the ArrowPolylineElement class.
        /// </summary>
        /// <param name="canvas">The canvas associated with this visual.</param>
        /// <param name="viewArea">The view area that defines the canvas area to use.</param>
        /// <param name="pointIndexes">The indexes of the points in the canvas that defines 
        /// this visual element.</param>
        protected ArrowPolylineElement(AnimatedCanvas canvas, ElementAnimation viewArea, int[] pointIndexes)
            : base(canvas, viewArea)
        {
            // The array is stored as given and not copied, so later changes the caller makes to it
            // change this element's points.
            this.virtualNodeIndexes = pointIndexes;
        }

        /// <summary>
        /// Determines the bounds of the figure from its points.
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get
            {
                // This starts from an empty rectangle, so an empty index array yields an empty
                // rectangle. A null array throws on Length.
                RectangleD result = RectangleD.Empty;
                int[] vIndexes = this.GetVirtualNodeIndexes();
                AnimatedCanvas canvas = this.Canvas;
                for (int i = 0; i < vIndexes.Length; i++)
                {
                    // Each point is resolved through the canvas at the moment the bounds are
                    // computed. The element stores only indexes, not coordinates.
                    PointD p = canvas.GetCurrentPoint(vIndexes[i]);
                    result.Union(p);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the indexes of the virtual nodes of the canvas, that 
        /// defines the points of the visual figure.
        /// </summary>
        protected int[] GetVirtualNodeIndexes()
        {
            return this.virtualNodeIndexes;
        }
    }

    /// <summary>
    /// Encapsulates a visual element on a <see cref="AnimatedCanvas"/> that is defined by a set of points.
    /// </summary>
    /// <remarks>
    /// <para>This class holds a set of canvas node indexes that define the points to draw the visual element.</para>
    /// </remarks>
    public abstract class PolylineElement : CanvasElement
    {
        private int[] virtualNodeIndexes;

        /// <summary>
        /// Initializes a new instance of the PolylineElement class.
        /// </summary>
        /// <param name="canvas">The canvas associated with this visual.</param>
        /// <param name="viewArea">The view area that defines the canvas area to use.</param>
        /// <param name="pointIndexes">The indexes of the points in the canvas that defines 
        /// this visual element.</param>
        protected PolylineElement(AnimatedCanvas canvas, ElementAnimation viewArea, int[] pointIndexes)
            : base(canvas, viewArea)
        {
            this.virtualNodeIndexes = pointIndexes;
        }

        /// <summary>
        /// Determines the bounds of the figure from its points.
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get
            {
                RectangleD result = RectangleD.Empty;
                int[] vIndexes = this.GetVirtualNodeIndexes();
                AnimatedCanvas canvas = this.Canvas;
                for (int i = 0; i < vIndexes.Length; i++)
                {
                    // The logic matches the bounds computation in ArrowPolylineElement: an empty index array gives
                    // an empty rectangle, and each node is resolved through the canvas.
                    PointD p = canvas.GetCurrentPoint(vIndexes[i]);
                    result.Union(p);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the indexes of the virtual nodes of the canvas, that 
        /// defines the points of the visual figure.
        /// </summary>
        protected int[] GetVirtualNodeIndexes()
        {
            return this.virtualNodeIndexes;
        }
    }

    /// <summary>
    /// Represents a arrow head to connect to a visual path element.
    /// </summary>
    public abstract class ArrowElement: CanvasElement
    {
        private static readonly ArrowOnWayPoints[] arrowPoints;

        private PathProperties styleProperties;
        private int centerIndex;
        private int endIndex;
     
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowElement"/> class.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="viewArea">The view area.</param>
        /// <param name="style">The style.</param>
        /// <param name="centerIndex">Index of the center.</param>
        /// <param name="endIndex">Index of the end.</param>
        protected ArrowElement(AnimatedCanvas canvas, ElementAnimation viewArea, PathProperties style, int centerIndex, int endIndex)
            : base(canvas, viewArea)
        {
            this.styleProperties = style;
            this.endIndex = endIndex;
            this.centerIndex = centerIndex;
        }

        #region Properties

        /// <summary>
        /// Gets the type of the arrow.
        /// </summary>
        /// <value>The type of the arrow.</value>
        public CanvasArrowType ArrowType
        {
            get { return this.styleProperties.ArrowType.GetValueOrDefault(); }
        }
      
        #endregion

        #region Static Methods

        /// <summary>
        /// Creates the arrow points.
        /// </summary>
        /// <param name="center">The location of the arrow tip.</param>
        /// <param name="end">The end point of the direction.</param>
        /// <param name="start">The start point of the direction.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public  static PointD[] CreateArrowPoints(PointD center, PointD end, PointD start, PathProperties.ArrowCreationDefinition size)
        {
     
            // The direction is classified from center to start, but the sign or angle below is
            // taken from start to end.
            LineDirection dir = AnimatedCanvas.GetLineSegmentDirection(center, start);
            double dx= 0, dy= 0; 
            switch (dir)
            {
                case LineDirection.s: 
                    // A horizontal arrow points toward +X when end lies right of start, otherwise
                    // toward -X. Equal X gives -1.
                    dx = end.X > start.X ? 1 : -1;
                    dy = 0;
                    break;
                case LineDirection.A:
                    dx = 0;
                    // A vertical arrow points toward -Y when end lies above start (smaller Y),
                    // otherwise toward +Y.
                    dy = end.Y < start.Y ? -1:1 ;
                    break;
                case LineDirection.Q: 
     
                    // For a diagonal the unit direction comes from the start-to-end angle. For
                    // example, start (0,0) and end (1,1) give dx = dy ≈ 0.707.
                    double ang = Math.Atan2((end.Y - start.Y),(end.X - start.X));
                    dx = Math.Cos(ang);
                    dy = Math.Sin(ang);
                    break;

                default:
                    // Any other direction falls back to pointing along +X.
                    dx=1; dy=0;
                    break;
            }
            // The arrow type is cast to a byte and used directly as an index, so only the three
            // defined entries (0 to 2) are valid. Any other value throws IndexOutOfRangeException.
            PointD[] points = arrowPoints[(byte) size.ArrowType].Points;
            PointD[] ret  = new PointD[points.Length];
            double xlen  = size.XLen;
            double ylen  = size.YLen;
            for(int i  = 0 ; i < points.Length; i++)
            {
                PointD p = points[i];
                // Template points are scaled first, X by the length along the direction and Y by
                // the width across it.
                double xx = p.X * xlen;
                double yy = p.Y * ylen;
                // The scaled point is rotated by (dx, dy) and moved to center. For example,
                // template (-1,-1) with xlen 10, ylen 4, dx 1, dy 0 and center (100,50) gives
                // (90,46).
                double rx = xx * dx - yy * dy + center.X;
                double ry = center.Y + (yy * dx + xx * dy);
                ret[i] = new PointD(rx,ry);
            }
            
 
            return ret;
        
        }
        
        
        /// <summary>
        /// Determines whether [is center arrow type] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if [is center arrow type] [the specified type]; otherwise, <c>false</c>.</returns>
        public static bool IsCenterArrowType(CanvasArrowType type)
        {
            // This reads the per-type table entry, so it has the same valid index range as
            // CreateArrowPoints.
            return arrowPoints[(byte) type].UpdateEndPoint;
        }

        /// <summary>
        /// Determines whether [is arrow open type] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if [is arrow open type] [the specified type]; otherwise, <c>false</c>.</returns>
        public static bool IsArrowOpenType(CanvasArrowType type)
        {
         
                // This returns the table's Cloased flag, which is true for types 0 and 1 and false
                // for type 2.
                return arrowPoints[(byte) type].Cloased;
          
        }

        #endregion

        #region ClassData

        private sealed class ArrowOnWayPoints
        {
            public bool UpdateEndPoint;
            public bool Cloased;
            public PointD[] Points;
        }

        #endregion

        static ArrowElement()
        {
            // The order of entries is significant because they are indexed by the numeric value of
            // the arrow type. Type 1 adds a fourth point at (-0.7,0) that notches the back of the
            // head.
            arrowPoints = new ArrowOnWayPoints[]{
                                                         new ArrowOnWayPoints(){
                                                             Points = 
                                                                 new PointD[]{
                                                                                 new PointD(-1,-1),
                                                                                 new PointD(0,0),
                                                                                 new PointD(-1,1) },
                                                             UpdateEndPoint = true,
                                                             Cloased = true},
                                                         new ArrowOnWayPoints(){
                                                             Points = 
                                                                 new PointD[]{
                                                                                 new PointD(-1,-1),
                                                                                 new PointD(0,0),
                                                                                 new PointD(-1,1),
                                                                                 new PointD(-0.7,0)
                                                                             },
                                                             UpdateEndPoint = true,
                                                             Cloased = true},
                                                        new ArrowOnWayPoints(){
                                                             Points = 
                                                                 new PointD[]{
                                                                                 new PointD(-1,-1),
                                                                                 new PointD(0,0),
                                                                                 new PointD(-1,1)},
                                                             UpdateEndPoint = false,
                                                             Cloased = false }};


        }
    }


    /// <summary>
    /// Encapsulates a visual element on a <see cref="AnimatedCanvas"/> that is centered on a point and has a fixed size.
    /// </summary>
    public abstract class Dvt : CanvasElement
    {
        private PointD offsetInLayout;
        private int topLeftIndex;
        private SizeD basicSize;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="viewArea"></param>
        /// <param name="basicSize"></param>
        /// <param name="pointIndex"></param>
        /// <param name="offset"></param>
        protected Dvt(AnimatedCanvas canvas, ElementAnimation viewArea, SizeD basicSize, int pointIndex, PointD offset)
            : base(canvas, viewArea)
        {
            this.topLeftIndex = pointIndex;
            this.offsetInLayout = offset;
            this.basicSize = basicSize;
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
        /// Gets the basic size of the node
        /// </summary>
        public SizeD BasicSize
        {
            get { return this.basicSize; }
        }

     

        /// <summary>
        /// Gets the bounds of the element. This is the smallest rectangle 
        /// that surrounds this element.
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get 
            {
                // The node point is treated as the center. Half the size is subtracted so the
                // rectangle is centered on node plus offset; for example, node (100,100) with size
                // 20x10 gives top-left (90,95).
                PointD p =  this.Canvas.GetCurrentPoint(this.topLeftIndex);
                p.X += this.offsetInLayout.X - this.basicSize.Width / 2;
                p.Y += this.offsetInLayout.Y - this.basicSize.Height / 2;
                return new RectangleD(p, this.basicSize);
            }
        }

    }

    /// <summary>
    /// Encapsulates a visual element on a <see cref="AnimatedCanvas"/> that is placed at a point and has a fixed size.
    /// </summary>
    public abstract class DvZ : CanvasElement
    {
        private PointD offsetInLayout;
        private int bottomRightIndex;
        private SizeD basicSize;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="viewArea"></param>
        /// <param name="basicSize"></param>
        /// <param name="pointIndex"></param>
        /// <param name="offset"></param>
        protected DvZ(AnimatedCanvas canvas, ElementAnimation viewArea, SizeD basicSize, int pointIndex, PointD offset)
            : base(canvas, viewArea)
        {
            this.bottomRightIndex = pointIndex;
            this.offsetInLayout = offset;
            this.basicSize = basicSize;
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
            get { return this.bottomRightIndex; }
        }

        /// <summary>
        /// Gets the basic size of the node
        /// </summary>
        public SizeD BasicSize
        {
            get { return this.basicSize; }
        }



        /// <summary>
        /// Gets the bounds of the element. This is the smallest rectangle 
        /// that surrounds this element.
        /// </summary>
        protected override RectangleD ComputedBounds
        {
            get
            {
                // Unlike the centered variant, the node point plus offset is used directly as the
                // rectangle's top-left corner.
                PointD p = this.Canvas.GetCurrentPoint(this.bottomRightIndex);
                p.X += this.offsetInLayout.X;
                p.Y += this.offsetInLayout.Y;
                return new RectangleD(p, this.basicSize);
            }
        }

    }
}
