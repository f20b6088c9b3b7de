using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory.UI
{
    /// <summary>
    /// Called by ReferenceWalker for each referrer edge; the context tells the layer and the path
    /// that led to the edge.
    /// </summary>
    internal delegate ReferenceWalkerAction ReverseReferenceWalkerCallback(GraphEdgeKey<TypeInstanceId> edgeKey,
        ReverseGraphContext context);
}
