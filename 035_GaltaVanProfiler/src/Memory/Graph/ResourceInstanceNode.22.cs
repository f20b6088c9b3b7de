/*
 * Gives a graph node's identifier a resource-specific type by casting the node's Id on each read.
 */
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Adds no state of its own beyond the base node.
    /// </summary>
    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// The runtime instance id.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId { get { return (ResourceInstanceId)this.Id; } }
    }
}
