/*
 * Presents a TileNavPane to UI Automation as a group control, adding no patterns beyond those the
 * base peer provides.
 */
using System.Windows.Automation.Peers;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class TileNavPaneAutomationPeer : WinUIAutomationPeerBase<TileNavPane>
    {
        public TileNavPaneAutomationPeer(TileNavPane owner) : base(owner) { }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Group; }
    }
}
