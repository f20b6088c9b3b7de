/*
 * How layout treats a reference node: nothing, keep it stable, or center it.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum LayoutReferenceNodeAction
    {
        None,
        Stable,
        Center
    }
}
