/*
 * Direction a flyout opens in: default or inverted.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Navigation {
	public enum FlyoutShowDirection {
		Default,
		Inverted
	}
}
