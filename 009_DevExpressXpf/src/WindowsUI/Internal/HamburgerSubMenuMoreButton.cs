/*
 * Defines a button owned by a HamburgerSubMenu that opens the submenu's flyout when clicked, once
 * the submenu accepts the click. It adds IsOwnerSubMenuOpened and IsSelected dependency
 * properties, both false by default, and hands IsSelected to the base class as its selection key.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Windows;
    using DevExpress.Mvvm.Native;
    using DevExpress.Mvvm.UI.Native;

    public class HamburgerSubMenuMoreButton : HamburgerMenuButtonBase<HamburgerSubMenu> {
        public static readonly DependencyProperty IsOwnerSubMenuOpenedProperty;
        public static readonly DependencyProperty IsSelectedProperty;

        static HamburgerSubMenuMoreButton() {
            DependencyPropertyRegistrator<HamburgerSubMenuMoreButton>.New()
                .OverrideDefaultStyleKey()
                .Register(d => d.IsOwnerSubMenuOpened, out IsOwnerSubMenuOpenedProperty, false)
                .Register(d => d.IsSelected, out IsSelectedProperty, false);
        }
        public bool IsOwnerSubMenuOpened {
            get { return (bool)GetValue(IsOwnerSubMenuOpenedProperty); }
            set { SetValue(IsOwnerSubMenuOpenedProperty, value); }
        }
        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        protected override DependencyProperty IsSelectedKey {
            get { return IsSelectedProperty; }
        }

        protected override void OnClick() {
            // The fallback lambda yields true when there is no owner, so the click goes ahead; a
            // false answer from the owner cancels everything below.
            if(!Owner.Return(x => x.CanProcessItemClick(this), () => true))
                return;
            base.OnClick();
            // The flyout opens only after the base click handling has run.
            Owner.ShowFlyout();
        }
    }
}
