/*
 * Whether a visual graph element is in its normal state or under the mouse.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum VisualGraphElementState
    {
        Normal,
        MouseOver
    }
}
