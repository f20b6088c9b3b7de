/*
 * Back navigation choice: return to the previous screen or straight to the root.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI.Navigation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Utils;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core.Core2Win8Bridge.Native;
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core.Commands;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Pdf.Native;

namespace DevExpress.Xpf.WindowsUI {
	/// <summary>
	/// PreviousScreen is the first member, so an uninitialized field of this type holds
	/// PreviousScreen.
	/// </summary>
	public enum BackNavigationMode { PreviousScreen, Root }
}
