/*
 * Extends the clickable contract with a click handler method.
 */
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Controls.Primitives {
	interface IClickableControl : IClickable {
		void OnClick();
	}
}
