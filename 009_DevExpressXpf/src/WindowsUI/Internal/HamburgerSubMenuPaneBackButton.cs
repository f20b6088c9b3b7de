/*
 * Gives a Button subclass a constructor that sets DefaultStyleKey to its own type, so it picks up
 * its own theme style instead of the plain Button style.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Windows.Controls;

    public class HamburgerSubMenuPaneBackButton : Button {
        public HamburgerSubMenuPaneBackButton() {
            DefaultStyleKey = typeof(HamburgerSubMenuPaneBackButton);
        }
    }
}
