/*
 * Scales a font family's design-unit metrics to the font's height, giving the ascent and descent
 * used to place runs on a baseline.
 */
using System.Drawing;
using GaltaVan.Drawing;
using Font = GaltaVan.Drawing.HybridFont;

namespace GaltaVan.UI.RichTexts
{
    sealed class FontMetrics
	{ 
		internal FontMetrics(Font font)
		{
			FontFamily fontFamily = font.FontFamily;
			int emHeight = fontFamily.GetEmHeight(font.Style);
			metricsMultiplier = font.GetHeight() / emHeight;
			lineSpacing = fontFamily.GetLineSpacing(font.Style) * metricsMultiplier;
			descent = fontFamily.GetCellDescent(font.Style) * metricsMultiplier;
			// Ascent is line spacing minus descent, so it includes any leading above the glyphs.
			ascent = lineSpacing - descent;
		}

		internal float Ascent
		{
			get
			{
				return ascent;
			}
		}

		internal float Descent
		{
			get
			{
				return descent;
			}
		}

		private float metricsMultiplier;
		private float lineSpacing;
		private float ascent;
		private float descent;
	}
}
