/*
 * Reuses the tile selector item peer unchanged for NavElementBase owners.
 */
namespace DevExpress.Xpf.Navigation.UIAutomation {
    public class NavElementBaseAutomationPeer : TileSelectorItemAutomationPeer {
        public NavElementBaseAutomationPeer(NavElementBase owner) : base(owner) { }
    }
}
