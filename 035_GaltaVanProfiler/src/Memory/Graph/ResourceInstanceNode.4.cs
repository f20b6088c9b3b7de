/*
 * Gives a resource instance graph node a read-only property that returns its resource instance
 * identifier from the resInst field.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    using GaltaVan.Memory.Instrumentation;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using System;

    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// The property has only a getter, so callers cannot replace the identifier through it.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId
        {
            get { return resInst; }
        }
    }
}
