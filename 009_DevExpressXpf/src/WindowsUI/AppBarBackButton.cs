/*
 * A button that, when clicked inside an AppBar, runs the bar's back command or, if it has none,
 * navigates back from the button's own position when navigation allows it.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI.Navigation;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI {
	public class AppBarBackButton : AppBarButton {
		static AppBarBackButton() {
			DependencyPropertyRegistrator<AppBarBackButton>.New().OverrideDefaultStyleKey();
		}

		protected override void OnClick() {
			base.OnClick();
			AppBar appBar = LayoutHelper.FindParentObject<AppBar>(this);
			if(appBar == null) return;
			// A set BackCommand takes precedence and is executed without a CanExecute check.
			if(appBar.BackCommand != null)
				appBar.BackCommand.Execute(null);
			else if(NavigationHelper.CanGoBack(this))
				NavigationHelper.GoBack(this, null);
		}
	}
}
