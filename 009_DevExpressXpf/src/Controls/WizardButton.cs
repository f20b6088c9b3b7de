/*
 * Defines a plain Button whose constructor points WPF's default-style lookup at WizardButton, so
 * themes can style it apart from Button.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Core.Automation;

namespace DevExpress.Xpf.Controls {
	public class WizardButton : Button {
		public WizardButton() {
			DefaultStyleKeyHelper.SetDefaultStyleKey(this, typeof(WizardButton));
		}
	}
}
