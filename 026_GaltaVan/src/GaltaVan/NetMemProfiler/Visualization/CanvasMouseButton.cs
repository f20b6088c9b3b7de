/*
 * Mouse buttons as single bits (1, 2, 4), with None as 0.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum CanvasMouseButton
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4,
    }
}
