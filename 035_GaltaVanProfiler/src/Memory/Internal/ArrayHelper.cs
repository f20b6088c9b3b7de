/*
 * Declares the per-edge walk callback over instance-id edge keys, returning a
 * ReferenceWalkerAction.
 */
using System;

namespace GaltaVan.Profiler.Memory.Internal
{
  internal delegate GaltaVan.Profiler.Memory.ReferenceWalkerAction EdgeWalkerCallback(GaltaVan.Profiler.Memory.Graph.GraphEdgeKey<GaltaVan.Profiler.Memory.TypeInstanceId> edgeKey, global::A.EdgeSearchState state);
}
