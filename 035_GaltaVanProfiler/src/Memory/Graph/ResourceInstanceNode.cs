/*
 * A graph node for a resource instance that reads its inherited instance id back as a
 * ResourceInstanceId.
 */
using System;

using GraphHelper;

using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId
        {
            // The base InstanceId is cast again on every read, and no value is stored here.
            get { return (ResourceInstanceId)this.InstanceId; }
        }
    }
}
