/*
 * Bottom bar item contract adding a left or right placement.
 */
namespace DevExpress.Xpf.WindowsUI {
	public interface IHamburgerMenuBottomBarItem : IHamburgerMenuItemBase, IVisualItem {
		HamburgerMenuBottomBarItemPlacement Placement { get; }
	}
}
