/*
 * Presents an OfficeNavigationBar as a single-selection list. GetSelection turns the selected item
 * into its generated container, the container into an automation peer, and the peer into a
 * provider. If any step yields null, it returns null instead of an array. The pattern reports that
 * only one item may be selected and that a selection is always required.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class OfficeNavigationBarAutomationPeer : WinUIAutomationPeerBase<OfficeNavigationBar>, ISelectionProvider
    {
        public OfficeNavigationBarAutomationPeer(OfficeNavigationBar owner) : base(owner) { }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.List; }
        public override object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Selection ? this : base.GetPattern(patternInterface);
        }
        public IRawElementProviderSimple[] GetSelection()
        {
            if (Owner.SelectedItem == null)
                return null;
            // ContainerFromItem gives null when no container has been generated for the item, and
            // that case ends in a null selection.
            var container = Owner.ItemContainerGenerator.ContainerFromItem(Owner.SelectedItem) as UIElement;
            if (container == null)
                return null;
            var peer = UIElementAutomationPeer.CreatePeerForElement(container);
            if (peer == null)
                return null;
            var provider = ProviderFromPeer(peer);
            if (provider == null)
                return null;
            return new[] { provider };
        }
        public bool CanSelectMultiple { get { return false; } }
        /// <summary>
        /// Fixed to true here, while the tile bar peer reads this value from its owner.
        /// </summary>
        public bool IsSelectionRequired { get { return true; } }
    }
}
