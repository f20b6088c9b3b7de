/*
 * Builds CharProperties for a text run from a CharFormat. The format can be used alone with fixed
 * defaults, or layered over a base CharProperties whose values fill every attribute the format
 * leaves unset. Both paths resolve a font family, size and style, get the font from FontCache and
 * the brushes from BrushCache, and store the unreduced size as the height, so script offsets are
 * computed from the full size.
 */
using System;
using System.Drawing;

using GaltaVan.UI;
using GaltaVan.Drawing;
using Font = GaltaVan.Drawing.HybridFont;

namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Provides static methods for combining and caching CharProperty instances.
    /// </summary>
    internal sealed class CharPropertiesCache
	{
		private CharPropertiesCache()
		{
		}

        /// <summary>
        /// Fallback family when the format names none; it is the same family
        /// CharProperties.DefaultFont uses.
        /// </summary>
        private static readonly System.Drawing.FontFamily defaultFontFamily = System.Drawing.SystemFonts.MessageBoxFont.FontFamily;

        static internal CharProperties GetCharProperties(CharFormat charFormat)
        {
            FontFamily fontFamily = charFormat.HasFontFamily ? charFormat.FontFamily : defaultFontFamily;
                        
            // The fallback size is 12, in points, because the GetFont call below uses
            // GraphicsUnit.Point.
            float height = charFormat.HasHeight ? charFormat.Height : 12;
            float actualHeight = height;
            // Sub- and superscript shrink only the font. For example, a 12-point superscript gets
            // an 8-point font (12 × 2 / 3), while CharProperties still receives 12 as its height.
            if (charFormat.HasScript && charFormat.Script != Script.None)
            {
                actualHeight = CharProperties.CalculateScriptSize(height);
            }

            FontStyle fontStyle = FontStyle.Regular;
            if (charFormat.HasBold && charFormat.Bold)
                fontStyle = fontStyle | FontStyle.Bold;

            if (charFormat.HasItalic && charFormat.Italic)
                fontStyle = fontStyle | FontStyle.Italic;

            if (charFormat.HasUnderline && charFormat.Underline != Underline.None)
                fontStyle = fontStyle | FontStyle.Underline;

            Font font = FontCache.GetFont(fontFamily, actualHeight, fontStyle, GraphicsUnit.Point);

            // Colours the format leaves unset produce null brushes on this path.
            HybridBrush textBrush = charFormat.HasColor ? BrushCache.GetBrush(charFormat.Color) : null;
            HybridBrush backBrush = charFormat.HasBackColor ? BrushCache.GetBrush(charFormat.BackColor) : null;

            // On this path the flags come from the format alone.
            return new CharProperties(charFormat.Flags, font, height,
                textBrush, backBrush, charFormat.HasScript ? charFormat.Script : Script.None,
                charFormat.HasYOffset ? charFormat.YOffset : 0);
        }

        static internal CharProperties GetCharProperties(CharProperties baseProperties, CharFormat charFormat)
        {
            FontFamily fontFamily = charFormat.HasFontFamily ? charFormat.FontFamily : baseProperties.Font.FontFamily;

            // Falls back to the base's unreduced height, so nested script runs do not shrink
            // twice. For example, a 12-point superscript base (8-point font) gives a child a
            // height of 12 and again an 8-point font, not 5.33.
            float height = charFormat.HasHeight ? charFormat.Height : baseProperties.ActualFontHeight;
            float actualHeight = height;
            Script script = charFormat.HasScript ? charFormat.Script : baseProperties.Script;
            if (script != Script.None)
            {
                actualHeight = CharProperties.CalculateScriptSize(height);
            }

            FontStyle fontStyle = FontStyle.Regular;
            // Bold, italic and underline the format leaves unset are read back from the base
            // font's style.
            bool bold = charFormat.HasBold ? charFormat.Bold : baseProperties.Font.IsBold;
            bool italic = charFormat.HasItalic ? charFormat.Italic : baseProperties.Font.IsItalic;
            bool underline = charFormat.HasUnderline ? charFormat.Underline != Underline.None: baseProperties.Font.IsUnderline;

            if (bold)
                fontStyle = fontStyle | FontStyle.Bold;

            if (italic)
                fontStyle = fontStyle | FontStyle.Italic;

            if (underline)
                fontStyle = fontStyle | FontStyle.Underline;

            Font font = FontCache.GetFont(fontFamily, actualHeight, fontStyle, GraphicsUnit.Point);

            HybridBrush textBrush = charFormat.HasColor ? BrushCache.GetBrush(charFormat.Color) : baseProperties.TextBrush;
            HybridBrush backBrush = charFormat.HasBackColor ? BrushCache.GetBrush(charFormat.BackColor) : baseProperties.BackBrush;

            float yOffset = charFormat.HasYOffset ? charFormat.YOffset : baseProperties.YOffset;
            
            // Flags from both levels are ORed, so the format cannot clear a flag set on the base.
            return new CharProperties(charFormat.Flags | baseProperties.Flags, font, height,
                textBrush, backBrush, script, yOffset);

        }
    }    
}
