/*
 * Wraps a tracked resource instance so it can be used as the origin of an instance root graph and
 * as a node in one. The graph turns the resource id into a TypeInstanceId for its base class and
 * cannot be cloned.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceRootGraph: InstanceRootGraph
    {
        public ResourceInstanceRootGraph(ResourceTracker.ResourceInstanceId originInstance, InstanceGraphRoots includedRoots, object comparisonVersion)
            :base(TypeInstanceId.FromResourceInstanceId(originInstance), false, includedRoots, comparisonVersion)
        {
            
        }

        /// <summary>
        /// Any caller that clones through the RootGraph API gets NotSupportedException for this
        /// graph type.
        /// </summary>
        public override RootGraph<TypeInstanceId> Clone()
        {
            throw new NotSupportedException();
        }
    }

    public class ResourceInstanceNode: InstanceGraphNode
    {
        /// <summary>
        /// The base node is given TypeInstanceId.Empty, so this field is the only place the node
        /// keeps the resource it stands for.
        /// </summary>
        readonly ResourceTracker.ResourceInstanceId resourceInstanceId;

        internal ResourceInstanceNode(GraphNodeId nodeId, GraphElementType elementType, ResourceTracker.ResourceInstanceId resourceInstanceId, int level)
            : base(nodeId, GraphElementType.ResourceInstance, TypeInstanceId.Empty, level)
        {
            this.resourceInstanceId = resourceInstanceId;
        }

        public ResourceTracker.ResourceInstanceId ResourceInstanceId
        {
            get { return this.resourceInstanceId; }
        }
    }
}
