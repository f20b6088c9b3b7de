using System;

namespace d
{
    /// <summary>
    /// Represents text visual properties together with a selection state.
    /// </summary>
    public class SelectableTextProperties : CanvasAppearance
    {
      

        private LineAppearance textSelectState;
        private TextProperties textProps;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public SelectableTextProperties(LineAppearance textSelectState)
        {
            this.textSelectState = textSelectState;

        }
        /// <summary>
        /// Initializes a new instance of the class from existing properties.
        /// </summary>
        public SelectableTextProperties(SelectableTextProperties properties)
        {
            if (properties != null)
            {
                // The selection state and text properties are copied, so freezing either the
                // clone or the source does not affect the other.
                this.textSelectState = properties.textSelectState != null ? (LineAppearance)properties.textSelectState.Clone() : null;
                this.textProps = properties.textProps != null ? (TextProperties)properties.textProps.Clone() : null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public SelectableTextProperties()
        {
        }

        #region ICloneable Members

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns></returns>
        public override CanvasAppearance Clone()
        {
            // The clone starts unfrozen, with its own copies of the nested objects.
            return new SelectableTextProperties(this);
        }

        /// <summary>
        /// Freezes the contained properties.
        /// </summary>
        protected override void FreezeInternal()
        {
            // Both nested objects are frozen together with this instance.
            if (this.textSelectState!= null)
                this.textSelectState.Freeze();
            if (this.textProps != null)
                this.textProps.Freeze();
        }

        #endregion

        /// <summary>
        /// Gets or sets the text selection state.
        /// </summary>
        public LineAppearance TextSelectState
        {
            get { return this.textSelectState; }
            set
            {
                CheckIfFrozen();
                this.textSelectState= value;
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

    }
}
