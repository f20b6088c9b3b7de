/*
 * Exposes SplitViewAnimationBuilder under a hamburger-menu type name and adds no members.
 */
using DevExpress.Xpf.WindowsUI.Internal;
namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuAnimator : SplitViewAnimationBuilder {
	}
}
