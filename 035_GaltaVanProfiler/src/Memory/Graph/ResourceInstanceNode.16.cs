/*
 * Graph node for a resource instance, exposing its inherited instance id as a read-only property.
 */
using System;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId { get { return m_InstanceId; } }

    }
}
