/*
 * Extends InstanceGraphNode with one read-only ResourceInstanceId property.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    using System;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Memory.Graph.ProjectView;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Profiler.Memory.ResourceTracker.ResourceInfos;

    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId
        {
            // Returns H directly, with no computation or caching in this getter.
            get { return H; }
        }
    }
}
