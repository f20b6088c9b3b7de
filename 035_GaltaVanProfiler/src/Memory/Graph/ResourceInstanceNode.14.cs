/*
 * A graph node that exposes the resource identifier held inside its instance identifier.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Throws InvalidCastException if InstanceId is not a ResourceTracker.ResourceInstance.
        /// </summary>
        public ResourceTracker.ResourceInstanceId ResourceInstanceId => ((ResourceTracker.ResourceInstance)InstanceId).ResourceInstanceId;

    }
}
