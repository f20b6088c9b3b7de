/*
 * Graph node that returns the inherited member i cast to ResourceInstanceId.
 */
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Diagnostics;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId
        {
            get
            {
                // Debug.Assert is compiled out of release builds, so this check runs only in debug
                // builds.
                Debug.Assert(this.i != null);
                return (ResourceInstanceId)this.i;
            }
        }
    }
}
