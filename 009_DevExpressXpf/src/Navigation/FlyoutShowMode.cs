/*
 * Whether a flyout is shown in an adorner or a popup.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Navigation {
	public enum FlyoutShowMode {
		Adorner,
		Popup
	}
}
