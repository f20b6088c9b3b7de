/*
 * Resolves how each visual node, edge and group looks, plus node images, edge label images and
 * labels, based on a default appearance that can be set. Labels depend on the GraphLabelPlacement
 * passed in.
 */
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IVisualGraphAppearanceProvider
    {
        GraphPresenterAppearance DefaultAppearance { get; set; }

        NodeAppearance GetNodeApperance(VisualNode node);

        EdgeAppearance GetEdgeApperance(VisualEdge edge);

        GroupAppearance GetGroupAppearance(VisualGroup group);

        CanvasImage GetNodeImage(VisualNode node);

        CanvasImage GetEdgeLabelImage(VisualEdge edge);

        FormattedText GetNodeLabel(VisualNode node, GraphLabelPlacement labelPlacement);

        FormattedText GetEdgeLabel(VisualEdge edge, GraphLabelPlacement labelPlacement);
    }

}
