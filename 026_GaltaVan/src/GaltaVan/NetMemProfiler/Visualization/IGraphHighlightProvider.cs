/*
 * Internal source of graph highlighting. It can change node and edge appearances and layers,
 * update its state asynchronously from graph changes with an OpInfoToken, and be reset or cleared
 * of highlights.
 */
using System;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal interface IGraphHighlightProvider
    {
        bool HasHighLight { get; }

        NodeAppearance GetNodeAppearance(VisualNode node, NodeAppearance currAppearance);

        EdgeAppearance GetEdgeAppearance(VisualEdge edge, EdgeAppearance currAppearance);

        Nullable<CanvasLayer> GetGraphElementLayer(VisualGraphElement element);

        void Reset();

        void VisualGraphChanged();

        Task UpdateStateAsync(VisualGraph visualGraph, VisualGraphChanges visualGraphChanges, OpInfoToken opInfo);

        void RemoveHighLights();
    }
}
