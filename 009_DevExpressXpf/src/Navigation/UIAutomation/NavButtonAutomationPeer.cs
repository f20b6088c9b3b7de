/*
 * Exposes a NavButton to UI Automation as an invokable button. The constructor subscribes to the
 * owner's flyout open changes. Each change clears the cached children and raises StructureChanged,
 * so clients re-read the children. The children include the items presenter's contents only while
 * the flyout is open. Invoke checks the enabled state, then queues the owner's click on the
 * dispatcher instead of running it inline.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using DevExpress.Xpf.Bars.Automation;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class NavButtonAutomationPeer : WinUIAutomationPeerBase<NavButton>, IInvokeProvider
    {
        readonly EventHandler isFlyoutOpenChangedHandler;
        public NavButtonAutomationPeer(NavButton owner) : base(owner)
        {
            isFlyoutOpenChangedHandler = OnOwnerIsFlyoutOpenChanged;
            Owner.IsFlyoutOpenChanged += isFlyoutOpenChangedHandler;
        }
        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);
        }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Button; }
        protected override List<AutomationPeer> GetChildrenCore()
        {
            var result = base.GetChildrenCore();
            // Flyout items are walked recursively and appended after the base children, but only
            // while the flyout is open.
            if (Owner.IsFlyoutOpen)
                BarsAutomationHelper.GetChildrenRecursive(result, Owner.GetItemsPresenter());
            return result;
        }
        void OnOwnerIsFlyoutOpenChanged(object sender, EventArgs e)
        {
            // Queued at Loaded priority, so the reset runs after higher-priority layout and render
            // work already queued for the flyout change.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ResetChildrenCache();
                RaiseAutomationEvent(AutomationEvents.StructureChanged);
            }), DispatcherPriority.Loaded);
        }
        public void Invoke()
        {
            // A disabled button rejects invocation with the standard UI Automation exception.
            if (!IsEnabled())
                throw new ElementNotEnabledException();
            // Invoke returns before the click runs, because the click is queued at Input priority
            // on the owner's dispatcher.
            Owner.Dispatcher.BeginInvoke(new Action(() => Owner.Controller.InvokeClick()), DispatcherPriority.Input);
        }
    }
}
