/*
 * Glyph display settings: image or template, width, height and stretch mode.
 */
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface IGlyphElement {
		ImageSource Glyph { get; }
		DataTemplate GlyphTemplate { get; }
		double GlyphWidth { get; }
		double GlyphHeight { get; }
		Stretch GlyphStretch { get; }
	}
}
