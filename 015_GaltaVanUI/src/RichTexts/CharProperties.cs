using System;
using GaltaVan.Drawing;
using Font = GaltaVan.Drawing.HybridFont;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
    /// Represents the properties of a concrete text run. CharProperties instances are generally
    /// created by combining a BaseProperties with CharFormat instances.
    /// <para>Objects of this class is immutable and can safely be accessed from any thread.</para>
	///</summary>
	sealed class CharProperties
	{ 
		/// <summary>
		/// Default font (MessageBoxFont, 12pt).
		/// </summary>
        internal static readonly Font DefaultFont = new Font(System.Drawing.SystemFonts.MessageBoxFont.FontFamily, 12, System.Drawing.FontStyle.Regular);
        /// <summary>
        /// Base properties with no flags, no brushes and no script, used when no outer formatting
        /// applies.
        /// </summary>
        internal static readonly CharProperties Default = new CharProperties();

		/// <summary>
		/// Font metrics are computed once here from the given font, so the font must not be null.
		/// </summary>
		internal CharProperties(CharFormatFlags flags, Font font, float actualFontHeight, HybridBrush textBrush, HybridBrush backBrush, Script script, float yOffset)
		{
			this.flags = flags;
			this.font = font;
            // actualFontHeight is the nominal height before script scaling, while font may already
            // be shrunk for sub- or superscript.
            this.fontMetrics = new FontMetrics(font);
            this.actualFontHeight = actualFontHeight;
			this.textBrush = textBrush;
			this.backBrush = backBrush;
			this.script = script;
			this.yOffset = yOffset;
		}

		private CharProperties()
		{
			this.font = DefaultFont;
            this.fontMetrics = new FontMetrics(font);
            this.actualFontHeight = DefaultFont.GetHeight();
            this.textBrush = null;
            this.backBrush = null;
			this.script = Script.None;
			this.yOffset = 0;
        }

		/// <summary>
		/// Creates a new CharProperties instances that merges the properties specified by this
		/// instance with the other instance specified. Properties specified by the other instance
		/// override properties specified by this instance.
		/// </summary>
		/// <param name="other">CharProperties instance used to inherit an override various properties.</param>
		/// <returns>A new instance with properties merged from this and other instance.</returns>
		internal CharProperties Merge(CharProperties other)
		{
            // The other instance is turned into a format whose values all count as set, so each of
            // its properties overrides this one's.
            CharFormat charFormat = new CharFormat(other, true);

            return CharPropertiesCache.GetCharProperties(this, charFormat);
        }

        internal static float CalculateScriptSize(float fontSize)
        {
            // Sub- and superscript text is drawn at two thirds of the nominal size, e.g. 12pt
            // becomes 8pt.
            return fontSize * 2 / 3f;
        }

        internal static float CalculateSuperScriptPos(float fontSize)
        {
            // Superscript is raised by a third of the nominal height, e.g. 4pt for 12pt text.
            return fontSize / 3f;
        }

        internal static float CalculateSubScriptPos(float fontSize)
        {
            // Subscript offset is negative, a fifth of the nominal height, e.g. -2.4pt for 12pt
            // text.
            return -fontSize / 5f;
        }

		internal CharFormatFlags Flags
		{
			get
			{
				return flags;
			}
		}

		internal float YOffset
		{
            get
            {
                return yOffset;
            }
		}

        /// <summary>
        /// The script shift is derived from the unscaled height, so 12pt superscript adds 4 to the
        /// explicit offset.
        /// </summary>
        internal float CalcYOffset()
        {
            switch (script)
            {
                case (Script.Sub):
                    return yOffset + CharProperties.CalculateSubScriptPos(actualFontHeight);
                case (Script.Super):
                    return yOffset + CharProperties.CalculateSuperScriptPos(actualFontHeight);
                default:
                    return yOffset;
            }
        }

        internal HybridBrush TextBrush
        {
            get
            {
                return textBrush;
            }
        }

        internal HybridBrush BackBrush
        {
            get
            {
                return backBrush;
            }
        }

		internal Script Script
		{
			get
			{
				return script;
			}
		}
        
        internal Font Font
        {
            get
            {
                return font;
            }
        }

        internal float ActualFontHeight
        {
            get
            { 
                return actualFontHeight;
            }
        }

        internal FontMetrics FontMetrics
        {
            get
            { 
                return fontMetrics;
            }
        }

        private CharFormatFlags flags;
        private float yOffset;
        private HybridBrush textBrush;
        private HybridBrush backBrush;
        private Script script;
        private Font font;
        private FontMetrics fontMetrics;
        private float actualFontHeight;
    }
}
