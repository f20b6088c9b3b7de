/*
 * Combinable view-state flags; All is the bitwise OR, 1|2|4 = 7.
 */
using System;

namespace DevExpress.Xpf.WindowsUI {
	[Flags]
	public enum HamburgerMenuAvailableViewStates {
		Flyout = 1, Overlay = 2, Inline = 4,
		All = Flyout | Overlay | Inline
	}
}
