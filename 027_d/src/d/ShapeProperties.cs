using System;

namespace d
{
    /// <summary>
    /// Represents the visual properties of a shape.
    /// </summary>
    public class ShapeProperties : CanvasAppearance
    {

        private CanvasShapeType? type;
        private FillProperties fillProps;
        private PenProperties outlineProps;
        private PenProperties borderOutlineProps;

        private TextProperties textProps;

        /// <summary>
        /// Padding and radius default to 0 and, unlike the other members, have no "not set" null
        /// state.
        /// </summary>
        private double padding;
        private double radius;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ShapeProperties()
        {
        }

        /// <summary>
        /// Initializes a new instance of the class from existing properties.
        /// </summary>
        public ShapeProperties(ShapeProperties properties)
        {
            if (properties != null)
            {
                this.type = properties.type;
                // Nested properties are copied, so freezing either the clone or the source does
                // not affect the other.
                this.fillProps = properties.fillProps != null ? (FillProperties)properties.fillProps.Clone() : null;
                this.outlineProps = properties.outlineProps != null ? (PenProperties)properties.outlineProps.Clone() : null;
                this.textProps = properties.textProps != null ? (TextProperties)properties.textProps.Clone() : null;
                this.radius = properties.radius;
                this.padding = properties.padding;
                this.borderOutlineProps = properties.borderOutlineProps != null ? (PenProperties)properties.borderOutlineProps.Clone() : null;

            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns></returns>
        public override CanvasAppearance Clone()
        {
            // The clone starts unfrozen, with its own copies of the nested properties.
            return new ShapeProperties(this);
        }

        /// <summary>
        /// Freezes the contained properties.
        /// </summary>
        protected override void FreezeInternal()
        {
            // All four nested property objects are frozen whenever they are present. The type,
            // padding and radius are values and are covered by the frozen flag alone.
            if (this.fillProps != null)
                this.fillProps.Freeze();
            if (this.outlineProps != null)
                this.outlineProps.Freeze();
            if (this.textProps != null)
                this.textProps.Freeze();
            if (this.borderOutlineProps != null)
                this.borderOutlineProps.Freeze();
        }

        #endregion

        /// <summary>
        /// Gets or sets the shape type.
        /// </summary>
        public CanvasShapeType? Type
        {
            get { return this.type; }
            set
            {
                CheckIfFrozen();
                this.type = value;
            }
        }
        /// <summary>
        /// Gets or sets the fill properties.
        /// </summary>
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
        /// Gets or sets the outline properties.
        /// </summary>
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
        /// Gets or sets the border outline properties.
        /// </summary>
        public PenProperties BorderOutlineProps
        {
            get { return this.borderOutlineProps; }
            set
            {
                CheckIfFrozen();
                this.borderOutlineProps = value;
            }
        }
        /// <summary>
        /// Gets or sets the text properties.
        /// </summary>
        public TextProperties TextProps
        {
            get { return this.textProps; }
            set
            {
                CheckIfFrozen();
                this.textProps = value;
            }
        }

        /// <summary>
        /// Gets or sets the padding.
        /// </summary>
        public double Padding
        {
            get { return this.padding; }
            set
            {
                CheckIfFrozen();
                this.padding = value;
            }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        public double Radius
        {
            get { return this.radius; }
            set
            {
                CheckIfFrozen();
                this.radius = value;
            }
        }
    }
}
