/*
 * Maps a mouse position to a filtered position.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasMouseFilter
    {
        PointD FilterMousePosition(PointD pt);
    }
}
