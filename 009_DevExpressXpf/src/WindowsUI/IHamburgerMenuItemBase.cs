/*
 * Base hamburger item contract: a visual with compact-mode visibility.
 */
namespace DevExpress.Xpf.WindowsUI {
	public interface IHamburgerMenuItemBase : IVisualItem {
		HamburgerItemCompactModeVisibility CompactModeVisibility { get; }
	}
}
