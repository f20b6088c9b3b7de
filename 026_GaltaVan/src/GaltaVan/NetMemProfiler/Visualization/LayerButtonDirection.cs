/*
 * Direction of a layer button: left or right.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum LayerButtonDirection
    {
        Left,
        Right
    }
}
