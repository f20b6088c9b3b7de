using System;

namespace d
{
    /// <summary>
    /// Represents line and fill properties.
    /// </summary>
    public class LineAndFillProperties: CanvasAppearance
    {
        private LineProperties lineProps;
        private FillProperties fillProps;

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
                this.lineProps = props.lineProps != null ? (LineProperties)props.lineProps.Clone() : null;
                this.fillProps = props.fillProps != null ? (FillProperties)props.fillProps.Clone() : null;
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
            if (this.lineProps != null)
                this.lineProps.Freeze();
            if (fillProps != null)
                this.fillProps.Freeze();
        }

        #endregion

        /// <summary>
        /// Gets or sets the line properties.
        /// </summary>
        public LineProperties LineProps
        {
            get { return this.lineProps; }
            set
            {
                CheckIfFrozen();
                this.lineProps = value;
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
    }
}
