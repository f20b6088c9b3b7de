/*
 * Graph node for a resource instance, giving typed read-only access to its ResourceInstanceId.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    using System;
    using Microsoft;
    using Microsoft.Glee.Drawing;
    using GaltaVan;
    using GaltaVan.Collections.Concurrent;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Profiler.Memory.UI;

    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Each read evaluates C again, since nothing is cached here.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId => C;
    }
}
