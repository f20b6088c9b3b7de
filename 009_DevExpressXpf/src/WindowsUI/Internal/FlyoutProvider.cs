/*
 * Flyout provider contracts: a flyout control, its placement and a settable event listener; the
 * service variant also exposes a FlyoutService.
 */
using System.Windows;
using DevExpress.Xpf.Editors.Flyout;

namespace DevExpress.Xpf.WindowsUI.Internal {
    interface IFlyoutProvider {
        FlyoutControl FlyoutControl { get; }
        FlyoutPlacement Placement { get; }
        IFlyoutEventListener FlyoutEventListener { get; set; }
    }

    interface IFlyoutServiceProvider : IFlyoutProvider {
        FlyoutService FlyoutService { get; }
    }
}
