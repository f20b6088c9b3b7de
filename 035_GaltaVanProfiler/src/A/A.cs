/*
 * Defines a per-edge callback that returns a reference-walker action, and a three-valued edge
 * kind.
 */
namespace A
{
    internal delegate GaltaVan.Profiler.Memory.ReferenceWalkerAction EdgeWalkHandler(GaltaVan.Profiler.Memory.Graph.GraphEdgeKey<GaltaVan.Profiler.Memory.TypeInstanceId> edgeKey, EdgeSearchState state); 

    internal enum EdgeKind 
	{
	None,
	Primary,
	Secondary,
	};
}
