// ReSharper disable CheckNamespace

namespace GaltaVan.Profiler.Memory.Graph
{
    using GaltaVan.Profiler.Memory.ResourceTracker;

    /// <summary>
    /// Graph node type that exposes the resource id held within its instanceId.
    /// </summary>
    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Read afresh on each access, so it reflects instanceId's current value.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId => this.instanceId.ResourceInstanceId;
    }
}
