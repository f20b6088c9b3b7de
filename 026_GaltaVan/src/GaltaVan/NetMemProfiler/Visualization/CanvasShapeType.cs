/*
 * Byte-sized choice among rectangle, rounded rectangle and hexagon shapes.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum CanvasShapeType : byte
    {
        Rectangle,
        RoundedRectangle,
        Hexagon
    }
}
