/*
 * Enumerations for hamburger menu item placement, bottom-bar placement, sub-menu more-button
 * visibility, sub-menu flyout display and compact-mode visibility.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Mvvm;
using DevExpress.Xpf.Mvvm.UI;
using DevExpress.Xpf.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Navigation.Internal;
using DevExpress.Xpf.Utils;

namespace DevExpress.Xpf.WindowsUI {
	public enum HamburgerMenuItemPlacement { Top, Bottom }
	public enum HamburgerMenuBottomBarItemPlacement { Left, Right }
	/// <summary>
	/// Auto is first here and in the compact-mode enum, so it is the default value of both.
	/// </summary>
	public enum HamburgerSubMenuMoreButtonVisibility { Auto, Hidden, Visible }
	public enum HamburgerSubMenuFlyoutDisplayMode { Always, Disabled }
	public enum HamburgerItemCompactModeVisibility { Auto, Hidden, Visible }
}
