/*
 * Whether the magnifier zoom map is drawn opaque or with alpha.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    internal enum ZoomMapMode
    {
        Opaque,
        Alpha
    }
}
