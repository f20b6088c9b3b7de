/*
 * Theme keys for the selected breadcrumb item's hover and pressed brushes, with separate button
 * and arrow backgrounds.
 */
namespace DevExpress.Xpf.Controls.ThemeKeys {
	public enum BreadcrumbSelectedItemThemeKeys {
		HoverBackground,
		HoverForeground,
		PressedForeground,
		ButtonHoverBackground,
		ButtonPressedBackground,
		ArrowHoverBackground,
		ArrowPressedBackground,
		HoverBorderBrush,
		PressedBorderBrush,
	}
}
