/*
 * How an item is shown: default, content, content with glyph, or glyph.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Controls.Primitives {
	public enum ItemDisplayMode { Default, Content, ContentAndGlyph, Glyph }
}
