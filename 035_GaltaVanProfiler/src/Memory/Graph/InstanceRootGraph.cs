/*
 * Specialises RootGraph for individual type instances. It overrides the base class's factories, so
 * edge data produced by the overridden CreateData is InstanceGraphEdgeData and nodes produced by
 * CreateNode are InstanceGraphNode. The overloads that take a field first create empty edge data,
 * then add the field reference to it. Constructors pass every argument straight to the base.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    using GaltaVan.Metadata.Managed;

    public class InstanceRootGraph : RootGraph<TypeInstanceId>
    {
        #region Constructors

        public InstanceRootGraph(TypeInstanceId selectedInstanceId, bool addEmptyOrigin, InstanceGraphRoots includedRoots, object comparisonVersion)
            : base(selectedInstanceId, addEmptyOrigin, includedRoots, comparisonVersion)
        {
        }

        public InstanceRootGraph(InstanceRootGraph other)
            : base(other)
        {
        }

        #endregion

        #region Public Members

        public override RootGraph<TypeInstanceId> Clone()
        {
            return new InstanceRootGraph(this);
        }

        #endregion

        #region Internal Members

        internal override GraphEdgeData<TypeInstanceId> CreateData(
            GraphElementType edgeType, int sourceId)
        {
            return new InstanceGraphEdgeData(edgeType, sourceId);
        }

        internal GraphEdgeData<TypeInstanceId> CreateData(GraphElementType edgeType, StructuredField field,
            BackReferenceType referenceType)
        {
            // The cast relies on the one-argument CreateData returning an InstanceGraphEdgeData.
            var edgeData = (InstanceGraphEdgeData) CreateData(edgeType);
            edgeData.Add(field, referenceType);
            return edgeData;
        }

        internal GraphEdgeData<TypeInstanceId> CreateData(GraphElementType edgeType, StructuredField field, string fieldName,
            int? fieldIndex, BackReferenceType referenceType)
        {
            var edgeData = (InstanceGraphEdgeData) CreateData(edgeType);
            // Unlike the overload above, this one also records an explicit field name and an
            // optional index.
            edgeData.Add(field, fieldName, fieldIndex, referenceType);
            return edgeData;
        }

        internal override ItemGraphNode<TypeInstanceId> CreateNode(
            GraphNodeId id, GraphElementType nodeType, TypeInstanceId itemId,
            int itemCount, int outgoingCount, int incomingCount)
        {
            // outgoingCount and incomingCount become the node's internal and external edge counts,
            // in that order.
            return new InstanceGraphNode(id, nodeType, itemId, itemCount, outgoingCount, incomingCount);
        }

        #endregion
    }
}
