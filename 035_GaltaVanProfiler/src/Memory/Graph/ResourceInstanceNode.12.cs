/*
 * Graph node for resource instances that adds only a typed view of the inherited id.
 */
using System;
using System.Windows;
using GraphHelper;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Stores nothing itself; it reads the base class's InstanceId.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId { get { return InstanceId; } }
    }

}
