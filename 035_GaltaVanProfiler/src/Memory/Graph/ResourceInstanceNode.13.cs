/*
 * Instance graph node that carries the identifier of a resource instance.
 */
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Get-only, so it can be assigned only during construction.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId { get; }
    }
}
