/*
 * Scroll button layout mode, either Default or Overlap.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Controls.Primitives {
	public enum ScrollButtonMode { Default, Overlap }
}
