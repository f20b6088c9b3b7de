/*
 * Presents a NavigationBarItem as a list item with the SelectionItem pattern. Each pattern call
 * maps onto the owner's IsSelected flag, and the owner's Owner is reported as the selection
 * container.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class NavigationBarItemAutomationPeer : WinUIAutomationPeerBase<NavigationBarItem>, ISelectionItemProvider
    {
        public NavigationBarItemAutomationPeer(NavigationBarItem owner) : base(owner) { }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.ListItem; }
        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.SelectionItem ? this : base.GetPattern(patternInterface);
        }

        public void Select()
        {
            Owner.IsSelected = true;
        }
        /// <summary>
        /// Behaves exactly like Select and sets the flag to true.
        /// </summary>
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
        /// type. A non-UIElement value makes the cast throw, and null passes through as null.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer { get { return ProviderFromPeer(UIElementAutomationPeer.CreatePeerForElement((UIElement)(object)Owner.Owner)); } }
    }
}
