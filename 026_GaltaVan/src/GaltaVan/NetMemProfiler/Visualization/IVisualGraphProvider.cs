/*
 * Builds a VisualGraph from any data and lays it out asynchronously. A full layout uses node
 * layers, a stable node, node orders and fixed-layer flags; an incremental layout works from a set
 * of graph changes. Both take an OpInfoToken.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IVisualGraphProvider
    {
        VisualGraph CreateVisualGraph(object data);

        Task<VisualGraphLayout> PerformLayoutAsync(
            VisualGraph visualGraph, 
            NodeLayer[] nodeLayers,
            VisualNode stableNode, 
            ICollection<GraphNodeId[]> nodeOrders, 
            bool[] fixedLayers,
            OpInfoToken opInfo);

        Task<VisualGraphLayout> PerformIncrementalLayoutAsync(
            VisualGraph visualGraph, 
            NodeLayer[] nodeLayers,
            VisualNode stableNode, 
            VisualGraphChanges graphChanges,
            OpInfoToken opInfo);
    }
}
