/*
 * Exposes a graph node's inherited instance key as a typed resource instance identifier.
 */
using System;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId
        {
            // Nothing is stored here; each read casts the inherited key again.
            get { return (ResourceInstanceId)base.InstanceKey; }
        }
    }            
}
