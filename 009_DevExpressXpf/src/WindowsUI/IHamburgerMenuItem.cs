/*
 * Hamburger menu item contract adding a top or bottom placement.
 */
namespace DevExpress.Xpf.WindowsUI {
	public interface IHamburgerMenuItem : IHamburgerMenuItemBase, IVisualItem {
		HamburgerMenuItemPlacement Placement { get; }
	}
}
