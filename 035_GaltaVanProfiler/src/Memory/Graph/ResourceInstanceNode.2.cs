/*
 * Returns the node's resourceInstanceId value through a getter-only property, with no setter
 * offered.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public partial class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceTracker.ResourceInstanceId ResourceInstanceId
        {
            get { return resourceInstanceId; }
        }
    }
}
