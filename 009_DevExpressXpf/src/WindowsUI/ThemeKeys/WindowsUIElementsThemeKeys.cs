/*
 * Declares one markup extension per group of WindowsUI theme keys, such as page view, slide view,
 * app bar, message box, navigation bar, tile nav pane, menu flyout and hamburger menu. Each group
 * fixes the type argument of a shared generic base so that it exposes the matching set of keys.
 * None of them adds members; all behaviour comes from ThemeKeyExtensionBase.
 */
using System.Windows;
using DevExpress.Xpf.Utils.Themes;

namespace DevExpress.Xpf.WindowsUI.ThemeKeys {
	/// <summary>
	/// Intermediate base that every WindowsUI key extension below derives from, so the whole family
	/// shares one ancestor.
	/// </summary>
	public abstract class WindowsUIElementsThemeKeyExtensionBase<T> : ThemeKeyExtensionBase<T> {
	}
	public class WindowsUIElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<WindowsUIElements> { }
	public class PageViewElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<PageViewElements> { }
	public class SlideViewElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<SlideViewElements> { }
	public class CommandButtonElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<CommandButtonElements> { }
	public class AppBarElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<AppBarElements> { }
	public class MessageBoxElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<MessageBoxElements> { }
	public class NavigationBarElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<NavigationBarElements> { }
	public class TileNavPaneElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<TileNavPaneElements> { }
	public class MenuFlyoutElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<MenuFlyoutElements> { }
	public class HamburgerMenuElementsThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<HamburgerMenuElements> { }
	public class HamburgerMenuBrushesThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<HamburgerMenuBrushes> { }
	public class HamburgerMenuSvgPaletteThemeKeyExtension : WindowsUIElementsThemeKeyExtensionBase<HamburgerMenuSvgPalettes> { }
}
