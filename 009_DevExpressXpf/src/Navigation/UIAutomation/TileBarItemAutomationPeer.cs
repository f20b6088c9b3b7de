/*
 * Reuses the tile selector item peer unchanged for TileBarItem owners.
 */
namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class TileBarItemAutomationPeer : TileSelectorItemAutomationPeer
    {
        public TileBarItemAutomationPeer(TileBarItem owner) : base(owner) { }
    }
}
