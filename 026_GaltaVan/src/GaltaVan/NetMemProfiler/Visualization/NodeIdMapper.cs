/*
 * Maps one GraphNodeId to another GraphNodeId.
 */
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal delegate GraphNodeId NodeIdMapper(GraphNodeId nodeId);
}
