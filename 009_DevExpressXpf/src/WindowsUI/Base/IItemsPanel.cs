/*
 * Internal contract linking a panel to its settable ItemsControl.
 */
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Base {
	interface IItemsPanel {
		ItemsControl ItemsControl { get; set; }
	}
}
