/*
 * Theme keys for breadcrumb item brushes in normal, hover and pressed states.
 */
namespace DevExpress.Xpf.Controls.ThemeKeys {
	public enum BreadcrumbItemThemeKeys {
		HoverBackground,
		PressedBackground,
		Foreground,
		HoverForeground,
		PressedForeground,
		HoverBorderBrush,
		PressedBorderBrush
	}
}
