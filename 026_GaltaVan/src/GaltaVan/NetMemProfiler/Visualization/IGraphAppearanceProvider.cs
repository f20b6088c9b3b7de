/*
 * Supplies the visuals used to render a graph: appearance, image and label for nodes, appearance
 * for groups, and appearance, label and label image for edges. Labels depend on the given
 * placement.
 */
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Visualization
{    
    public interface IGraphAppearanceProvider
    {
        NodeAppearance GetNodeApperance(VisualNode node);
        CanvasImage GetNodeImage(VisualNode node);
        FormattedText GetNodeLabel(VisualNode node, GraphLabelPlacement labelPlacement);

        GroupAppearance GetGroupAppearance(VisualGroup group);

        EdgeAppearance GetEdgeApperance(VisualEdge edge);

        FormattedText GetEdgeLabel(VisualEdge edge, GraphLabelPlacement labelPlacement);
        CanvasImage GetEdgeLabelImage(VisualEdge edge);
    }

}
