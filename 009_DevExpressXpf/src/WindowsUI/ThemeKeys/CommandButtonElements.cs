/*
 * Command button theme keys: template, back, forward and exit glyphs, and border, back and fore
 * colors per state.
 */
namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
	public enum CommandButtonElements {
		Template,
		BackGlyph,
		ForwardGlyph,
		ExitGlyph,
		HoverBorderBrush,
		HoverBackBrush,
		HoverForeColor,
		PressedBorderBrush,
		PressedBackBrush,
		PressedForeColor,
		NormalBorderBrush,
		NormalBackBrush,
		NormalForeColor
	}
}
