/*
 * Registers and unregisters senders with their navigation target and parameter, and the navigation
 * targets themselves.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Navigation {
    public interface INavigationHandler {
        void RegisterSender(DependencyObject sender, object navigateTo, object param);
        void UnregisterSender(DependencyObject sender);
        void RegisterTarget(object target);
        void UnregisterTarget(object target);
    }
}
