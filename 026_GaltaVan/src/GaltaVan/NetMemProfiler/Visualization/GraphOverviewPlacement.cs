/*
 * Corner in which a graph overview is placed.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum GraphOverviewPlacement
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
