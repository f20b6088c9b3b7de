/*
 * Hamburger menu contracts: the menu vets item clicks and holds view state and visibility; flyout
 * items show, hide and refresh a flyout.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface IHamburgerMenu {
		bool CanProcessItemClick(object container);
		HamburgerMenuViewState ViewState { get; set; }
		bool IsMenuVisible { get; set; }
	}

	public interface IHamburgerMenuFlyoutItem {
		bool CanShowFlyout { get; }
		bool IsOpen { get; }
		void ShowFlyout();
		void HideFlyout();
		void UpdateFlyoutState();
	}
}
