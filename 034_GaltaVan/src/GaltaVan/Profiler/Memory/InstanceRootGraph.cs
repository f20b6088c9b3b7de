using System;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Represents a root graph of type instances.
    /// </summary>
    public class InstanceRootGraph : RootGraph<TypeInstanceId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceRootGraph"/> class.
        /// </summary>
        /// <param name="selectedInstanceId">The selected instance id.</param>
        public InstanceRootGraph(TypeInstanceId selectedInstanceId)
            : base(selectedInstanceId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceRootGraph"/> class as a copy of another graph.
        /// </summary>
        /// <param name="other">The graph to copy.</param>
        public InstanceRootGraph(InstanceRootGraph other)
            : base(other)
        {
        }

        /// <summary>
        /// Creates a copy of this graph.
        /// </summary>
        /// <returns>The copy.</returns>
        public override RootGraph<TypeInstanceId> Clone()
        {
            return new InstanceRootGraph(this);
        }

        /// <summary>
        /// Factory hook for the base graph, so every item node in this graph is an
        /// InstanceGraphNode and the casts to instance-specific node types hold.
        /// </summary>
        protected override ItemGraphNode<TypeInstanceId> CreateItemNode(GraphElementType type, TypeInstanceId instanceId, int minShortestDistance, int maxShortestDistance, int nonShortestLevel)
        {
            return new InstanceGraphNode(type, instanceId, minShortestDistance, maxShortestDistance, nonShortestLevel);
        }

        /// <summary>
        /// Edge data is always created as InstanceGraphEdgeData here, which the casts in
        /// GetInstanceEdgeData and in InstanceGraphEdgeData.Combine and UpdateInternal depend on.
        /// </summary>
        internal override GraphEdgeData<TypeInstanceId> CreateEdgeData(GraphElementType edgeType, int nonShortestPathLevel)
        {
            return new InstanceGraphEdgeData(edgeType, nonShortestPathLevel);
        }

        /// <summary>
        /// Sets a single reference through commonField, so the reference count starts at 1.
        /// </summary>
        internal GraphEdgeData<TypeInstanceId> GetInstanceEdgeData(GraphElementType edgeType, StructuredField commonField)
        {
            InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)this.GetInstanceEdgeData(edgeType);
            edgeData.SetCommonField(commonField);
            return edgeData;
        }

        /// <summary>
        /// A null referencesCount leaves the edge with a field but no known count, so
        /// ReferencesCount reports null.
        /// </summary>
        internal GraphEdgeData<TypeInstanceId> GetInstanceEdgeData(GraphElementType edgeType, StructuredField commonField, int? referencesCount)
        {
            InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)this.GetInstanceEdgeData(edgeType);
            edgeData.SetCommonField(commonField, referencesCount);
            return edgeData;
        }
    }
}
