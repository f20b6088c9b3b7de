/*
 * Instance graph node that also carries a resource instance identifier, which only this class can
 * set.
 */
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{

    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId { get; private set; }
    }
}
