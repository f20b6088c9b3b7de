/*
 * Handler delegate for selection-changing events using SelectionChangingEventArgs.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Base {
	public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);
}
