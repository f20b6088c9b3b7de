/*
 * Colors a graph presenter uses for edges, groups, nodes and highlighted paths; only WeakEdgeColor
 * can be set.
 */
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IGraphPresenterAppearance
    {
        Color DefaultEdgeColor { get; }
        Color GroupFillColor { get; }
        Color GroupOutlineColor { get; }
        Color HotPathEdgeColor { get; }
        Color HotReferenceEdgeEndColor { get; }
        Color HotReferenceEdgeStartColor { get; }
        Color NodeOutlineColor { get; }
        Color NodeTextColor { get; }
        Color SecondaryNodeOutlineColor { get; }
        Color SecondaryNodeTextColor { get; }
        Color ShortestPathEdgeColor { get; }
        Color WeakEdgeColor { get; set; }

        /// <summary>
        /// Clone returns the base appearance class, not this interface.
        /// </summary>
        CanvasAppearanceBase Clone();
    }
}
