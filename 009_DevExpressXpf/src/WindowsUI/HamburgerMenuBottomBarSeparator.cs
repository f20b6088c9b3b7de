/*
 * A separator for the hamburger menu's bottom bar: it stays visible in compact mode, sits on the
 * left of the bar, and serves as its own visual element.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
    public class HamburgerMenuBottomBarSeparator : System.Windows.Controls.Control, IHamburgerMenuBottomBarItem, IVisualItem {

        HamburgerItemCompactModeVisibility IHamburgerMenuItemBase.CompactModeVisibility {
            get { return HamburgerItemCompactModeVisibility.Visible; }
        }
        HamburgerMenuBottomBarItemPlacement IHamburgerMenuBottomBarItem.Placement {
            get { return HamburgerMenuBottomBarItemPlacement.Left; }
        }
        UIElement IVisualItem.Visual { get { return this; } }

        public HamburgerMenuBottomBarSeparator() {
            // Keys the default style to this type, so WPF looks up this control's own theme style
            // rather than the plain Control style.
            DefaultStyleKey = typeof(HamburgerMenuBottomBarSeparator);
        }
    }
}
