/*
 * App bar edge placement, and alignment choices for its elements.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.WindowsUI {
	public enum AppBarAlignment { Bottom, Top, Left, Right }
	public enum AppBarElementAlignment { Alignment, Near, Center, Far }
}
