/*
 * A button that, when clicked inside an AppBar, runs the bar's exit command or, if it has none,
 * closes the Window found as its root.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Core.Native;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI {
	public class AppBarExitButton : AppBarButton {
		static AppBarExitButton() {
			DependencyPropertyRegistrator<AppBarExitButton>.New().OverrideDefaultStyleKey();
		}

		protected override void OnClick() {
			base.OnClick();
			AppBar appBar = LayoutHelper.FindParentObject<AppBar>(this);
			if(appBar == null) return;
			// When an ExitCommand is set, it alone decides: if it cannot execute, the click does
			// nothing and no window is closed.
			if(appBar.ExitCommand != null) {
				if(appBar.ExitCommand.CanExecute(null))
					appBar.ExitCommand.Execute(null);
			}
			else {
				Window window = LayoutHelper.FindRoot(this, false) as Window;
				if(window != null)
					window.Close();
			}
		}
	}
}
