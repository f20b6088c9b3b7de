/*
 * Instance graph node that exposes a resource instance identifier through a read-only property.
 */
using System;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId { get { return q; } }
    }
}
