/*
 * Drives the hamburger menu's view state from width thresholds, actual width, available states and
 * visibility; it attaches a menu, toggles view state and closes the pane.
 */
using DevExpress.Xpf.WindowsUI.Internal;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface IHamburgerMenuLayoutController {
		HamburgerMenuViewState ViewState { get; set; }
		double MinimizedFlyoutStateThreshold { get; set; }
		double CompactOverlayStateThreshold { get; set; }
		double ActualWidth { get; set; }
		HamburgerMenuAvailableViewStates AvailableViewStates { get; set; }
		bool IsMenuVisible { get; set; }
		bool IsCompactOnShow { get; set; }
		void ClosePane();
		void OnPaneClosed();
		void ToggleViewState();
		void AttachMenu(IHamburgerMenu menu);
	}
}
