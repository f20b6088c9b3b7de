/*
 * Drawing layers of a canvas, listed from Background to Control.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum CanvasLayer
    {
        Background,
        Contents,
        Overlay,
        Control
    }
}
