/*
 * Hamburger menu item state: Normal or Hidden.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI.Navigation;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Navigation.Internal;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core.Native;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using DevExpress.Data.Utils;

namespace DevExpress.Xpf.WindowsUI.Internal {
	/// <summary>
	/// Normal is first, so a default-initialized value of this type is Normal.
	/// </summary>
	public enum HamburgerMenuItemState { Normal, Hidden }
}
