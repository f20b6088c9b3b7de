/*
 * Computes arrowhead geometry for a canvas element from two point ids, resolving their positions
 * on the canvas each time. A static table holds unit-sized head shapes, indexed by the integer
 * value of the arrow type. GetRotatedArrowPoints scales a shape by the resolved length and width,
 * rotates it to the line's angle and moves it to the head point. BoundsCore unions those points,
 * and CanvasElement caches the resulting box per canvas version.
 */
using GaltaVan.UI;
using System;
using System.Linq;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Base class for 2D arrow elements.
    /// </summary>
    /// <remarks>
    /// ArrowElements are drawn in arrow direction, i.e. the arrow head points in the direction
    /// from one point (<see cref="m_directionPointId"/>) to another (<see cref="m_headPointId"/>). 
    /// </remarks>
    public abstract class ArrowElement : CanvasElement
    {
        /// <summary>
        /// Unit head outlines in a local frame: the tip sits at (0,0), x runs back along the shaft
        /// as negative values, and y spans the width. The order of entries must match the numeric
        /// values of CanvasArrowType, because lookups cast the type to an index. The second entry
        /// adds a point at (-0.7, 0) that notches the back of the closed head. The third entry is
        /// the same outline as the first, left open and unfilled.
        /// </summary>
        private static readonly ArrowPoints[] Arrows =
        {
            new ArrowPoints()
            {
                Points = new []
                {
                    new PointD(-1, -1),
                    new PointD(0, 0),
                    new PointD(-1, 1),
                },
                IsClosed = true,
                IsFilled = true,
            },
            new ArrowPoints()
            {
                Points = new []
                {
                    new PointD(-1, -1),
                    new PointD(0, 0),
                    new PointD(-1, 1),
                    new PointD(-0.7, 0),
                },
                IsClosed = true,
                IsFilled = true,
            },
            new ArrowPoints()
            {
                Points = new []
                {
                    new PointD(-1, -1),
                    new PointD(0, 0),
                    new PointD(-1, 1),
                },
                IsClosed = false,
                IsFilled = false,
            },
        };

        private ArrowAppearance m_appearance;

        /// <summary>
        /// Id of the canvas point the head turns away from. Only its position relative to the head
        /// point affects the angle.
        /// </summary>
        private int m_directionPointId;

        /// <summary>
        /// The arrowhead point id.
        /// </summary>
        private int m_headPointId;

        /// <summary>
        /// Ids are stored instead of positions, so geometry always uses the canvas's current point
        /// positions. The appearance must not be null, because ArrowType and GetArrowPoints
        /// dereference it.
        /// </summary>
        protected ArrowElement(AnimatedCanvas canvas, ElementAnimation animation, ArrowAppearance appearance, int headPointId, int directionPointId) : base(canvas, animation)
        {
            this.m_appearance = appearance;

            this.m_directionPointId = directionPointId;
            this.m_headPointId = headPointId;
        }

        /// <summary>
        /// Gets the arrow type .
        /// </summary>
        public CanvasArrowType ArrowType
        {
            get
            {
                // An unset type falls back to Short, the same default that GetArrowPoints passes
                // to GetArrowData.
                return this.m_appearance.ArrowType ?? CanvasArrowType.Short;
            }
        }

        /// <summary>
        /// The head drawn at the head point, turned away from the direction point.
        /// </summary>
        protected PointD[] GetArrowPoints()
        {
            PointD headPoint = this.Canvas.GetPoint(this.m_headPointId);
            // The head point serves both as the anchor and as the angle reference. Width 4 and
            // length 4 fill in whatever the appearance leaves unset.
            return GetRotatedArrowPoints(headPoint, headPoint, this.Canvas.GetPoint(this.m_directionPointId), this.m_appearance.GetArrowData(CanvasArrowType.Short, 4, 4));
        }

        protected override RectangleD BoundsCore
        {
            get
            {
                RectangleD bounds = RectangleD.Empty;
                // Grows the box point by point over the rotated outline, so the box covers the
                // barbs as well as the tip.
                foreach (PointD point in this.GetArrowPoints())
                    bounds.Union(point);
                return bounds;
            }
        }

        /// <summary>
        /// headPoint places the tip, while angleHeadPoint and directionPoint set the rotation. The
        /// line is classified as horizontal, vertical or neither from headPoint and directionPoint,
        /// but the angle itself is measured from angleHeadPoint.
        /// </summary>
        public static PointD[] GetRotatedArrowPoints(PointD headPoint, PointD angleHeadPoint, PointD directionPoint, ArrowAppearance.Data arrowData)
        {
            // Orthogonal lines get exact unit cosine and sine values instead of trigonometric
            // results. This keeps horizontal and vertical heads free of the small rounding error
            // that Math.Cos and Math.Sin introduce near right angles.
            LineDirection direction = AnimatedCanvas.GetLineDirection(headPoint, directionPoint);

            double cosAngle;
            double sinAngle;
            switch (direction)
            {
                case LineDirection.Horizontal:
                    // Angle 0 when the head lies right of the direction point. Otherwise the angle
                    // is π and the head points left, and that includes equal X.
                    if (angleHeadPoint.X > directionPoint.X)
                        cosAngle = 1;
                    else
                        cosAngle = -1;
                    sinAngle = 0;
                    break;

                case LineDirection.Vertical:
                    // With the head above the direction point (smaller Y), sine is -1 and the tip
                    // points up the screen. Otherwise sine is +1.
                    if (angleHeadPoint.Y < directionPoint.Y)
                        // Note Y-axis is flipped
                        sinAngle = -1;
                    else
                        sinAngle = 1;

                    cosAngle = 0;
                    break;

                case LineDirection.NonOrthogonal:
                    // Atan2 of the vector from the direction point to the angle head point gives
                    // the angle in radians, in canvas coordinates.
                    double angle = Math.Atan2(angleHeadPoint.Y - directionPoint.Y, angleHeadPoint.X - directionPoint.X);
                    cosAngle = Math.Cos(angle);
                    sinAngle = Math.Sin(angle);
                    break;

                // Any other classification falls back to angle 0, so the head points right.
                default:
                    cosAngle = 1.0;
                    sinAngle = 0;
                    break;
            }

            // The arrow type is used directly as an array index, so a type value outside the
            // table's three entries throws IndexOutOfRangeException.
            var points = Arrows[(int)arrowData.Type].Points;
            PointD[] transformedPoints = new PointD[points.Length];
            double arrowLength = arrowData.Length;
            double arrowWidth = arrowData.Width;

            for (int i = 0; i < points.Length; ++i)
            {
                PointD point = points[i];
                // Each unit point is scaled (x by length, y by width), rotated by the angle and
                // then moved to the head point. Example: head (0,0), direction point (0,10),
                // length and width 4 give sine -1 and cosine 0. Barb (-1,-1) becomes (-4,-4) and
                // then lands at (-4,4), back toward the direction point, while the tip stays at
                // (0,0).
                double length = point.X * arrowLength;
                double width = point.Y * arrowWidth;
                transformedPoints[i] = new PointD(
                    length * cosAngle - width * sinAngle + headPoint.X,
                    headPoint.Y + (width * cosAngle + length * sinAngle));
            }

            return transformedPoints;
        }

        /// <summary>
        /// Reads the same table as GetRotatedArrowPoints, so a renderer can tell whether to close
        /// the outline and, through IsFilled, whether to fill it.
        /// </summary>
        public static bool IsClosed(CanvasArrowType arrowType)
        {
            return Arrows[(int)arrowType].IsClosed;
        }

        public static bool IsFilled(CanvasArrowType arrowType)
        {
            return Arrows[(int)arrowType].IsFilled;
        }

        /// <summary>
        /// One head shape: unit points plus flags for closing and filling the outline.
        /// </summary>
        private class ArrowPoints
        {
            internal bool IsClosed;
            internal bool IsFilled;

            internal PointD[] Points;
        }
    }
}
