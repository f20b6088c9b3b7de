/*
 * A button that acts as a top-placed hamburger menu item, stays visible in compact mode and serves
 * as its own visual element; UI automation sees it through a dedicated peer.
 */
using System.Windows;
using DevExpress.Xpf.WindowsUI.Automation;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuEmptySpaceBar : System.Windows.Controls.Button, IHamburgerMenuItem, IVisualItem{
		UIElement IVisualItem.Visual { get { return this; } }
		HamburgerMenuItemPlacement IHamburgerMenuItem.Placement { get { return HamburgerMenuItemPlacement.Top; } }
		HamburgerItemCompactModeVisibility IHamburgerMenuItemBase.CompactModeVisibility { get { return HamburgerItemCompactModeVisibility.Visible; } }

		public HamburgerMenuEmptySpaceBar() {
			DefaultStyleKey = typeof(HamburgerMenuEmptySpaceBar);
		}

		/// <summary>
		/// Replaces the ButtonAutomationPeer that Button would create, so automation clients see
		/// this bar through its own peer type.
		/// </summary>
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuEmptySpaceButtonAutomationPeer(this);
		}
	}
}
