/*
 * A Button used to toggle the hamburger menu. It registers an IsInFlyout dependency property that
 * defaults to false and overrides the default style key so a theme style applies.
 */
namespace DevExpress.Xpf.WindowsUI {
	using DevExpress.Mvvm.UI;
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.Xpf.WindowsUI.Automation;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	public class HamburgerMenuToggleStateButton : Button {
		static HamburgerMenuToggleStateButton() {
			DependencyPropertyRegistrator<HamburgerMenuToggleStateButton>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.IsInFlyout, out IsInFlyoutProperty, false);
		}
		public static readonly DependencyProperty IsInFlyoutProperty;
		public bool IsInFlyout {
			get { return (bool)GetValue(IsInFlyoutProperty); }
			set { SetValue(IsInFlyoutProperty, value); }
		}
		/// <summary>
		/// Exposes the button to UI automation through a peer class specific to the hamburger menu.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuButtonAutomationPeer(this);
		}
	}
}
