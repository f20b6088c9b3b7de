/*
 * Cancelable arguments for app bar events, adding nothing to CancelEventArgs.
 */
using System.ComponentModel;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	public class AppBarEventArgs : CancelEventArgs {
		public AppBarEventArgs() {
		}
	}
}
