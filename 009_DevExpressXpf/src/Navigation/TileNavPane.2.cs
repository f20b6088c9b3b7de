/*
 * Handler delegates for TileNavPane selection events; each takes the sending object and an event
 * arguments type specific to that event, so changing and changed handlers can't be swapped.
 */
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Navigation.Internal;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Mvvm.UI.Native;
using DevExpress.Xpf.Core.Native;
using SysKeys = System.Windows.Input.Key;
using DevExpress.Xpf.Utils;
using DevExpress.Mvvm.UI.Native;
using System.Runtime.CompilerServices;

namespace DevExpress.Xpf.Navigation {
	public delegate void TileNavPaneSelectionChangedEventHandler(object sender, TileNavPaneSelectionChangedEventArgs e);
	/// <summary>
	/// Handler signature for the selection-changing event, taking
	/// TileNavPaneSelectionChangingEventArgs.
	/// </summary>
	public delegate void TileNavPaneSelectionChangingEventHandler(object sender, TileNavPaneSelectionChangingEventArgs e);
}
