/*
 * Shared automation peer for tile selector items, exposed as buttons. It supports SelectionItem,
 * Invoke and ScrollItem, and also ExpandCollapse while the flyout button is visible. Selection
 * calls map to the owner's IsSelected, Expand and Collapse map to IsFlyoutOpen, and Invoke queues
 * the controller's click at Input priority. Opening or closing the flyout triggers a deferred
 * children reset and a StructureChanged event. After that, GetChildrenCore includes the flyout
 * content while the flyout is open. ScrollIntoView acts only when the owner sits in a TileBar.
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
    public abstract class TileSelectorItemAutomationPeer : WinUIAutomationPeerBase<TileSelectorItem>, ISelectionItemProvider, IInvokeProvider, IExpandCollapseProvider, IScrollItemProvider
    {
        readonly EventHandler isFlyoutOpenChangedHandler;
        public TileSelectorItemAutomationPeer(TileSelectorItem owner) : base(owner)
        {
            isFlyoutOpenChangedHandler = OnOwnerIsFlyoutOpenChanged;
            Owner.IsFlyoutOpenChanged += isFlyoutOpenChangedHandler;
        }
        public override object GetPattern(PatternInterface patternInterface)
        {
            switch(patternInterface) {
                case PatternInterface.Invoke:
                case PatternInterface.ScrollItem:
                case PatternInterface.SelectionItem:
                    return this;
                // ExpandCollapse is offered only while the flyout button is visible. Otherwise the
                // request falls through to the base peer.
                case PatternInterface.ExpandCollapse:
                    if(Owner.IsFlyoutButtonVisible)
                        return this;
                    break;
            }
            return base.GetPattern(patternInterface);
        }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Button; }
        protected override List<AutomationPeer> GetChildrenCore()
        {
            var result = base.GetChildrenCore();
            // The flyout content container is walked recursively and appended to the base
            // children, but only while the flyout is open.
            if (Owner.IsFlyoutOpen)
                BarsAutomationHelper.GetChildrenRecursive(result, Owner.FlyoutContentContainer);
            return result;
        }
        void OnOwnerIsFlyoutOpenChanged(object sender, EventArgs e)
        {
            // Deferred to Loaded priority, so the children cache is cleared and clients are told
            // to re-query after queued layout work for the flyout change.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ResetChildrenCache();
                RaiseAutomationEvent(AutomationEvents.StructureChanged);
            }), DispatcherPriority.Loaded);
        }

        public void Select()
        {
            Owner.IsSelected = true;
        }
        public void AddToSelection()
        {
            Select();
        }
        public void RemoveFromSelection()
        {
            Owner.IsSelected = false;
        }
        public bool IsSelected { get { return Owner.IsSelected; } }
        /// <summary>
        /// The cast through object allows Owner.Owner to be cast to UIElement whatever its static
        /// type. A non-UIElement value makes the cast throw.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer { get { return ProviderFromPeer(UIElementAutomationPeer.CreatePeerForElement((UIElement)(object)Owner.Owner)); } }
        public void Invoke()
        {
            if (!IsEnabled())
                throw new ElementNotEnabledException();
            // Queued rather than run inline, so Invoke returns before the click happens.
            Owner.Dispatcher.BeginInvoke(new Action(() => Owner.Controller.InvokeClick()), DispatcherPriority.Input);
        }
        /// <summary>
        /// Sets the flag directly, without checking IsFlyoutButtonVisible.
        /// </summary>
        public void Expand()
        {
            Owner.IsFlyoutOpen = true;
        }
        public void Collapse()
        {
            Owner.IsFlyoutOpen = false;
        }
        public ExpandCollapseState ExpandCollapseState
        {
            get { return Owner.IsFlyoutOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed; }
        }
        public void ScrollIntoView()
        {
            // Items whose owner is not a TileBar are ignored without error.
            var tileBar = Owner.Owner as TileBar;
            if (tileBar != null)
                tileBar.BringChildIntoView(Owner);
        }
    }
}
