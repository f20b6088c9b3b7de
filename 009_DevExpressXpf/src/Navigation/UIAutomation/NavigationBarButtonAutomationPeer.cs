/*
 * Exposes a NavigationBarButton to UI Automation as a button that adds the Invoke pattern to the
 * base patterns. Invoke throws ElementNotEnabledException when the peer reports the button as
 * disabled. Otherwise it queues the controller's click at Input priority on the owner's dispatcher
 * and returns at once.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class NavigationBarButtonAutomationPeer : WinUIAutomationPeerBase<NavigationBarButton>, IInvokeProvider
    {
        public NavigationBarButtonAutomationPeer(NavigationBarButton owner) : base(owner) { }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Button; }
        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);
        }
        public void Invoke()
        {
            if (!IsEnabled())
                throw new ElementNotEnabledException();
            Owner.Dispatcher.BeginInvoke(new Action(() => Owner.Controller.InvokeClick()), DispatcherPriority.Input);
        }
    }
}
