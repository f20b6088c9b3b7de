using System;
using System.Drawing;

namespace d
{
    /// <summary>
    /// Represents the visual properties used for drawing text.
    /// </summary>
    public class TextProperties : CanvasAppearance
    {

        private string fontName;
        /// <summary>
        /// The fields are nullable so that null can mean "not set" rather than a concrete value.
        /// </summary>
        private float? fontSize;
        private FontStyle? fontStyle;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="fontName">Name of the font.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="fontStyle">The font style.</param>
        /// <param name="fontColor">Color of the font.</param>
        public TextProperties(string fontName, float? fontSize, FontStyle? fontStyle, Color? fontColor)
        {
            this.fontName = fontName;
            this.fontSize = fontSize;
            this.fontStyle = fontStyle;
            this.fontColor = fontColor;
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public TextProperties(TextProperties properties)
        {
            // Copying from null leaves every field null, meaning no font settings are set.
            if (properties != null)
            {
                this.fontName = properties.fontName;
                this.fontStyle = properties.fontStyle;
                this.fontSize = properties.fontSize;
                this.fontColor = properties.fontColor;
            }
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="color">The color.</param>
        public TextProperties(Color? color)
        {
            // Only the color is set; name, size and style stay null.
            this.fontColor = color;
        }

        /// <summary>
        /// Gets or sets name of the font.
        /// </summary>
        /// <value>The name of the font.</value>
        public string FontName
        {
            get { return this.fontName; }
            set
            {
                CheckIfFrozen();
                this.fontName = value;
            }
        }

        /// <summary>
        /// Gets or sets size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public float? FontSize
        {
            get { return this.fontSize; }
            set
            {
                CheckIfFrozen();
                this.fontSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        /// <value>The font style.</value>
        public FontStyle? FontStyle
        {
            get { return this.fontStyle; }
            set
            {
                CheckIfFrozen();
                this.fontStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets color of the font.
        /// </summary>
        /// <value>The color of the font.</value>
        public Color? FontColor
        {
            get { return this.fontColor; }
            set
            {
                CheckIfFrozen();
                this.fontColor = value;
            }
        }
        #region ClassData 
        /// <summary>
        /// The color used for drawing the font if not <see langword="null" />.
        /// </summary>
        private Color? fontColor;
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override CanvasAppearance Clone()
        {
            // The copy does not carry the frozen flag, so a clone of a frozen instance can be
            // modified.
            return new TextProperties(this);
        }

        #endregion
    }
}
