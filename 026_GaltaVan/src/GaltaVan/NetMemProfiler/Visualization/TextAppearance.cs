/*
 * Holds optional text settings: font family, size, style and colour. A null value leaves that
 * choice to the code that uses the appearance. Every setter goes through CheckFrozen, and Clone
 * copies all four values into a new, unfrozen instance.
 */
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class TextAppearance : CanvasAppearanceBase
    {
        private Color? m_color;
        private string m_fontFamily;
        private FontStyle? m_fontStyle;
        private float? m_size;

        public TextAppearance(string fontFamily, float? size, FontStyle? fontStyle, Color? color)
        {
            this.m_fontFamily = fontFamily;
            this.m_size = size;
            this.m_fontStyle = fontStyle;
            this.m_color = color;
        }

        /// <summary>
        /// Copy constructor behind Clone. A null other yields an instance with every setting unset.
        /// </summary>
        public TextAppearance(TextAppearance other)
        {
            if (other != null)
            {
                m_fontFamily = other.m_fontFamily;
                m_fontStyle = other.m_fontStyle;
                m_size = other.m_size;
                m_color = other.m_color;
            }
        }

        /// <summary>
        /// Colour-only form: family, size and style stay unset.
        /// </summary>
        public TextAppearance(Color? color)
        {
            this.m_color = color;
        }

        public string FontFamily
        {
            get { return this.m_fontFamily; }
            set
            {
                this.CheckFrozen();
                this.m_fontFamily = value;
            }
        }

        public float? Size
        {
            get { return this.m_size; }
            set
            {
                this.CheckFrozen();
                this.m_size = value;
            }
        }

        public FontStyle? FontStyle
        {
            get { return this.m_fontStyle; }
            set
            {
                this.CheckFrozen();
                this.m_fontStyle = value;
            }
        }

        public Color? Color
        {
            get { return this.m_color; }
            set
            {
                this.CheckFrozen();
                this.m_color = value;
            }
        }

        public override CanvasAppearanceBase Clone()
        {
            return new TextAppearance(this);
        }
    }
}
