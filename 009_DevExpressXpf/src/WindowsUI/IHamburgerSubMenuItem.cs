/*
 * Sub-menu item contract: owned by a HamburgerSubMenu, with preview visibility and preview button.
 */
using DevExpress.Xpf.WindowsUI.Internal;

namespace DevExpress.Xpf.WindowsUI {
	public interface IHamburgerSubMenuItem : IVisualItem, ISupportOwner<HamburgerSubMenu> {
		bool ShowInPreview { get; set; }
		HamburgerSubMenuPreviewNavigationButton PreviewItem { get; }
	}
}
