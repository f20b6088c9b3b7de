/*
 * Whether a render covers only the visible contents or all of them.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum CanvasRenderContents
    {
        OnlyVisible,
        All
    }
}
