/*
 * Hamburger menu view states: opened, closed, inline, overlay and compact variants.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	public enum HamburgerMenuViewState { Opened, Closed, Inline, CompactInline, Overlay, CompactOverlay }
}
