using System;

namespace d
{
    /// <summary>
    /// Represents line and fill properties.
    /// </summary>
    public class LineAndFillProperties: CanvasAppearance
    {
        private FillProperties fillProps;
        private PenProperties outlineProps;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public LineAndFillProperties()
        {
        }

        /// <summary>
        /// Initializes a new instance of the class from existing properties.
        /// </summary>
        public LineAndFillProperties(LineAndFillProperties props)
        {
            if (props != null)
            {
                // The line and fill properties are copied, so freezing either the clone or the
                // source does not affect the other.
                this.fillProps = props.fillProps != null ? (FillProperties)props.fillProps.Clone() : null;
                this.outlineProps = props.outlineProps != null ? (PenProperties)props.outlineProps.Clone() : null;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns></returns>
        public override CanvasAppearance Clone()
        {
            // The clone starts unfrozen, with its own copies of the line and fill properties.
            return new LineAndFillProperties(this);
        }

        /// <summary>
        /// Freezes the contained properties.
        /// </summary>
        protected override void FreezeInternal()
        {
            // Nested properties are frozen along with this instance, so guarded setters on the
            // line and fill objects start throwing too.
            if (this.fillProps != null)
                this.fillProps.Freeze();
            if (outlineProps != null)
                this.outlineProps.Freeze();
        }

        #endregion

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
    }
}
