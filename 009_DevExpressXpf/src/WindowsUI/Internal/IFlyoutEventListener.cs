/*
 * Internal listener for flyout events: opened, closed with or without a click-through flag, mouse
 * enter and leave, plus the flyout it listens to.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Flyout;
using DevExpress.Xpf.Utils;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Navigation;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.Native;
using System.Runtime.CompilerServices;

namespace DevExpress.Xpf.WindowsUI.Internal {
	interface IFlyoutEventListener {
		void OnFlyoutClosed(bool onClickThrough);
		void OnFlyoutClosed();
		void OnFlyoutOpened();
		void OnMouseLeave();
		void OnMouseEnter();
		Flyout.FlyoutBase Flyout { get; }
	}
}
