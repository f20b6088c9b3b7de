using System;

namespace d
{
    /// <summary>
    /// Represents the properties of a path object.
    /// </summary>
    /// <remarks>
    /// Instances of <see cref="PathProperties" /> can be frozen to prevent modification.
    /// </remarks>
    public class PathProperties : CanvasAppearance
    {

        private PenProperties outlineProps;
        private FillProperties fillProps;
        private CanvasArrowType? arrowType;
        private double? arrowLength;
        private double? arrowWidth;
        private ArrowCreationDefinition buf;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public PathProperties(PathProperties properties)
        {
            if (properties != null)
            {
                this.arrowType = properties.arrowType;
                // Fill and line properties are deep-copied through their own copy constructors, so
                // the clone does not share them with the source.
                this.outlineProps = properties.outlineProps != null ? new PenProperties(properties.outlineProps) : null;
                this.fillProps = properties.fillProps != null ? new FillProperties(properties.fillProps) : null;
                this.arrowLength = properties.arrowLength;
                this.arrowWidth = properties.arrowWidth;
            }
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="arrowType">Type of the arrow.</param>
        public PathProperties(CanvasArrowType? arrowType)
        {
            // This assignment behaves the same as assigning arrowType directly.
            this.arrowType = !arrowType.HasValue ? null : arrowType;
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="arrowType">Type of the arrow.</param>
        /// <param name="outlineProps">The outline props.</param>
        /// <param name="fillProps">The fill props.</param>
        /// <param name="arrowLength">The arrow length.</param>
        /// <param name="arrowWidth">The arrow width.</param>
        public PathProperties(CanvasArrowType? arrowType, PenProperties outlineProps, FillProperties fillProps,
            double? arrowLength, double? arrowWidth)
        {
            this.arrowType = !arrowType.HasValue ? null : arrowType;
            this.outlineProps = outlineProps;
            this.fillProps = fillProps;
            this.arrowLength = arrowLength;
            this.arrowWidth = arrowWidth;
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public PathProperties()
        {
        }

        #region ICloneable Members

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns></returns>
        public override CanvasAppearance Clone()
        {
            // The clone starts unfrozen and holds its own copies of the fill and line properties.
            return new PathProperties(this);
        }

        /// <summary>
        /// Freezes the instance.
        /// </summary>
        protected override void FreezeInternal()
        {
            // The fill and line properties are frozen along with this instance.
            if (this.outlineProps != null)
                this.outlineProps.Freeze();
            if (this.fillProps != null)
                this.fillProps.Freeze();
          
        }

        #endregion
        /// <summary>
        /// Gets or sets the type of the arrow.
        /// </summary>
        /// <value>The type of the arrow.</value>
        public CanvasArrowType? ArrowType
        {
            get { return this.arrowType; }
            set
            {
                CheckIfFrozen();
                this.arrowType = value;
            }
        }
        /// <summary>
        /// Gets or sets the outline props.
        /// </summary>
        /// <value>The outline props.</value>
        public PenProperties OutlineProps
        {
            get { return this.outlineProps; }
            set
            {
                CheckIfFrozen();
                this.outlineProps = value;
            }
        }
        /// <summary>
        /// Gets or sets the fill props.
        /// </summary>
        /// <value>The fill props.</value>
        public FillProperties FillProps
        {
            get { return this.fillProps; }
            set
            {
                CheckIfFrozen();
                this.fillProps = value;
            }
        }
        /// <summary>
        /// Gets or sets the arrow length.
        /// </summary>
        /// <value>The arrow length.</value>
        public double? ArrowLength
        {
            get { return this.arrowLength; }
            set
            {
                CheckIfFrozen();
                this.arrowLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the arrow width.
        /// </summary>
        /// <value>The arrow width.</value>
        public double? ArrowWidth
        {
            get { return this.arrowWidth; }
            set
            {
                CheckIfFrozen();
                this.arrowWidth = value;
            }
        }

        /// <summary>
        /// Gets the size definition used for creating arrow points.
        /// </summary>
        /// <param name="type">The arrow type to use if none is set.</param>
        /// <param name="maxYLen">The width to use if none is set.</param>
        /// <param name="maxXLen">The length to use if none is set.</param>
        /// <returns></returns>
        public ArrowCreationDefinition GetSize(CanvasArrowType type, double maxYLen, double maxXLen)
        {
            // Unset values fall back to the caller's defaults, so a null arrow type, width or
            // length takes the type, maxYLen or maxXLen argument.
            CanvasArrowType attype = this.arrowType??type;
            double ysize = this.arrowWidth??maxYLen;
            double xsize = this.arrowLength??maxXLen;



            // The cached definition is reused while all three resolved values match. A new object
            // is created only when one of them changes, so callers may get the same instance back.
            if (this.buf == null || this.buf.ArrowType != attype ||
                 this.buf.YLen != ysize || this.buf.XLen != xsize)
                this.buf = new ArrowCreationDefinition(attype, ysize, xsize);


            return this.buf;

        }

        #region Helper Classes

        /// <summary>
        /// Cahched information about the curretn state of an arrow
        /// </summary>
        /// <remarks>
        /// Will be automatically created by <see cref="GetSize"/>
        /// </remarks>
        public class ArrowCreationDefinition
        {
            /// <summary>
            /// Initializes a new instance of the ArrowCreationDefinition class.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="yLen"></param>
            /// <param name="xLen"></param>
            internal ArrowCreationDefinition(CanvasArrowType type, double yLen, double xLen)
            {
                this.ArrowType = type;
                this.YLen = yLen;
                this.XLen = xLen;

            }
            /// <summary>
            /// The type of the arrow
            /// </summary>
            public readonly CanvasArrowType ArrowType;
            /// <summary>
            /// The extent of the arrow across its direction
            /// </summary>
            public readonly double YLen;
            /// <summary>
            /// The extent of the arrow along its direction
            /// </summary>
            public readonly double XLen;



        }
        #endregion
    }
}
