/*
 * Exposes this instance-graph node's V through a read-only ResourceInstanceId property, without
 * conversion.
 */
using System;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId
        {
            get { return V; }
        }
    }
}
