/*
 * Theme keys for app bar background, separator, button and tile button templates, button
 * foreground and default button width.
 */
namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
	public enum AppBarElements {
		Background,
		AppBarSeparatorTemplate,
		AppBarButtonTemplate,
		AppBarButtonForeground,
		AppBarButtonForegroundColor,
		AppBarTileButtonTemplate,
		AppBarTileBorderButtonTemplate,
		AppBarTileDropDownButtonTemplate,
		AppBarTileButtonBackground,
		AppBarButtonDefaultWidth
	}
}
