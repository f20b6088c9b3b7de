/*
 * Extends the collapsed root graph over object instances with related instances nodes, each
 * standing for a set of heap instances that have no item node of their own. The instancesNodes
 * array is the state every override shares: RecalculateNodeTypes marks and links the item nodes of
 * each set, RecordTargetChildren and LookupGraphEdge route references into and out of the sets,
 * and edge labels come from MergeReferences, which folds the fields of many references into one.
 * Instance data is read through the comparison, whose read access is taken in BeginUpdate and
 * released in EndUpdate. Clones copy the sets, and MergeClone folds them back, matched by node
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Metadata;

namespace GaltaVan.Profiler.Memory
{
    public class CollapsedInstanceRootGraph : CollapsedRootGraph<TypeInstanceId>
    {
        /// <summary>
        /// Source of sessions, instance accessors, the references filter and the roots manager;
        /// passed unchanged to every clone.
        /// </summary>
        private ProfilerComparison comparison;

        /// <summary>
        /// Starts as an empty array so the Length checks and loops below never meet null; it is
        /// only ever replaced by a new array, never changed in place.
        /// </summary>
        private RelatedInstancesNode[] instancesNodes = new RelatedInstancesNode[0];

        /// <summary>
        /// Creates an ungrouped object instance graph.
        /// </summary>
        /// <param name="comparison"></param>
        /// <param name="rootGraph"></param>
        /// <param name="settings"></param>
        public CollapsedInstanceRootGraph(ProfilerComparison comparison,
            InstanceRootGraph rootGraph, CollapseSettings settings)
            : base(rootGraph, settings)
        {
            this.comparison = comparison;
        }

        private CollapsedInstanceRootGraph(CollapsedInstanceRootGraph b, bool trackChanges)
            : base(b, trackChanges)
        {
            this.comparison = b.comparison;
            
            // Each copy is a new node bound to this graph but sharing the source's InstanceSet and
            // cached counts, so the copy's NodeType can change without touching the source node.
            this.instancesNodes = new RelatedInstancesNode[b.instancesNodes.Length];
            for (int i = 0; i < instancesNodes.Length; i++)
            {
                this.instancesNodes[i] = new RelatedInstancesNode(this, b.instancesNodes[i]);
                AddCloneNodeOrigin(this.instancesNodes[i], b.instancesNodes[i]);
            }
        }

        internal ProfilerComparison Comparison => comparison;

        protected override CollapsedRootGraph<TypeInstanceId> CloneCore(bool trackChanges)
        {
            return new CollapsedInstanceRootGraph(this, trackChanges);
        }

        /// <summary>
        /// Nodes are matched by NodeType, which AddRelatedInstancesNodes keeps unique. The result
        /// follows the clone's order, and nodes of this graph whose type does not appear in the
        /// clone are dropped.
        /// </summary>
        public override GraphChanges<TypeInstanceId> MergeClone(
            CollapsedRootGraph<TypeInstanceId> clonedGraph,
            GraphChanges<TypeInstanceId> cloneChanges)
        {
            var b = (CollapsedInstanceRootGraph)clonedGraph;
            var newInstanceNodes = new RelatedInstancesNode[b.instancesNodes.Length];

            for (int i = 0; i < newInstanceNodes.Length; i++)
            {
                var sourceNode = b.instancesNodes[i];

                var existingNode = Array.Find(this.instancesNodes,
                    n => n.NodeType == sourceNode.NodeType);

                // Reusing the existing object keeps references to it from this graph valid;
                // MergeWith throws if the two nodes do not share the same InstanceSet.
                if (existingNode != null)
                {
                    existingNode.MergeWith(sourceNode);
                    newInstanceNodes[i] = existingNode;
                }
                else
                {
                    var newNode = new RelatedInstancesNode(this, sourceNode);
                    newInstanceNodes[i] = newNode;

                    b.AddCloneNodeOrigin(sourceNode, newNode);
                }
            }

            // The merged set is stored before the base merge runs, so any override that the base
            // merge calls already reads the merged nodes.
            this.instancesNodes = newInstanceNodes;
            GraphChanges<TypeInstanceId> result = base.MergeClone(clonedGraph, cloneChanges);

            return result;
        }

        protected override void BeginUpdate()
        {
            // Takes read access on the comparison; EndUpdate releases it, so the two must stay
            // paired.
            this.comparison.EnterRead();
        }

        internal override void RecalculateNodeTypes()
        {
           
            // Each set's item nodes are marked with that set's type before the base pass runs.
            foreach(var node in this.instancesNodes)
            {
                SetNodeTypes(node.NodeType, node.u);
            }
            
            base.RecalculateNodeTypes();
        }

        protected override void EndUpdate()
        {
            this.comparison.LeaveRead();
        }

        /// <summary>
        /// Creates a new collapsed graph node.
        /// </summary>
        /// <returns></returns>
        internal override CollapsedGraphNode<TypeInstanceId> CreateNewCollapsedGraphNode()
        {
            return new InstanceCollapsedGraphNode(this.comparison);
        }

        internal override RootCollapsedGraphNode<TypeInstanceId> CreateNewRootNode()
        {
            return new RootCollapsedGraphNode<TypeInstanceId>();
        }

        /// <summary>
        /// For every id in ids that has an item node, ORs type into that node and adds edges to
        /// each referrer, each referenced instance and each root referrer that also has a node; ids
        /// and neighbours without nodes are skipped. For example, an id held by a weak root gets
        /// that root edge typed Weak rather than type.
        /// </summary>
        private void SetNodeTypes(GraphElementType type, ICollection<TypeInstanceId> ids)
        {
            ProfilerSession session = this.Comparison.CurrentSession;
            ReferencesFilter referencesFilter = this.Comparison.ReferencesFilter;

            RootGraph<TypeInstanceId> graph = this.RootGraph;

            foreach (var id in ids)
            {
                ItemGraphNode<TypeInstanceId> node = graph[id];
                if (node != null)
                {
                    node.NodeType |= type;

                    var accessor = session.GetTypeInstanceAccessor(id);

                    var referrers = accessor.EnumerateReferrerIds(referencesFilter);
                    foreach (TypeInstanceId referrerId in referrers)
                    {
                        ItemGraphNode<TypeInstanceId> referrerNode = graph[referrerId];
                        if (referrerNode != null)
                        {
                            graph.AddParent(node, referrerNode, graph.AddNodeType(type));
                        }
                    }

                    var referenced = accessor.EnumerateReferencedIds(referencesFilter);
                    foreach (TypeInstanceId referencedId in referenced)
                    {
                        ItemGraphNode<TypeInstanceId> referencedNode = graph[referencedId];
                        if (referencedNode != null)
                        {
                            graph.AddParent(referencedNode, node, graph.AddNodeType(type));
                        }
                    }

                    var rootedInstances = this.Comparison.RootsManager.GetRootedInstances(id.ToValue());
                    if (rootedInstances.Count > 0)
                    {          
                        foreach (RootReferrer referrer in rootedInstances)
                        {
                            RootGraphNode<TypeInstanceId> rootNode = graph[referrer];
                            if (rootNode != null)
                            {
                                // A weak root replaces the requested type, so weak rooting stays
                                // visible on the edge.
                                GraphElementType refType = type;
                                if ((referrer.RootFlags & RootFlags.WeakRef) != 0)
                                {
                                    refType = GraphElementType.Weak;
                                }
                                graph.AddParent(rootNode, node, graph.AddNodeType(refType));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends new nodes after the existing ones. A node whose NodeType matches an existing
        /// node or an earlier new node throws; the stored array then stays unchanged, although the
        /// nodes before it were already initialized.
        /// </summary>
        public void AddRelatedInstancesNodes(ICollection<RelatedInstancesNode> nodes)
        {
            var newInstanceNodes = new List<RelatedInstancesNode>(this.instancesNodes);
            foreach (var newNode in nodes)
            {
                if (newInstanceNodes.Find(n => n.NodeType == newNode.NodeType) != null)
                {
                    throw new InvalidOperationException("Cannot have two related instances nodes of the same type");
                }

                newInstanceNodes.Add(newNode);
                // Binds the node to this graph and clears its cached counts, so they are
                // recomputed against this graph's item nodes.
                newNode.Initialize(this);
            }

            this.instancesNodes = newInstanceNodes.ToArray();
        }

        #region Internal members

        #region IRootGraphBase Member

        /// <summary>
        /// Collects the related instances nodes that an item node references: each referenced
        /// instance without an item node goes to the first set that contains it, so each reference
        /// adds at most one set. Does nothing when there are no sets or when the node is not an
        /// item node.
        /// </summary>
        internal override void RecordTargetChildren(SingleGraphNode<TypeInstanceId> node,
            IRecordSet<GraphNode<TypeInstanceId>> targetCollection)
        {
            if (this.instancesNodes.Length == 0)
                return;

            ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
            if (itemNode != null)
            {
                TypeInstanceAccessor accessor = this.comparison.GetTypeInstanceAccessor(itemNode.NodeId);

                foreach (TypeInstanceId referencedId
                    in
                    accessor.EnumerateReferencedIds(this.comparison.ReferencesFilter))
                {
                    if (this.RootGraph.ContainsItemNode(referencedId) == false)
                    {
                        foreach (var instancesNode in this.instancesNodes)
                        {
                            if (instancesNode.Contains(referencedId))
                            {
                                targetCollection.Add(instancesNode);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the targets of a related instances node. For every instance in the raw set that
        /// lacks an item node, each referenced id that this graph resolves to a node is added,
        /// except the node itself, so a set never links to itself. The cast throws
        /// InvalidCastException for other kinds of dynamic node.
        /// </summary>
        internal override void RecordTargetChildren(DynamicGraphNode<TypeInstanceId> node, IRecordSet<GraphNode<TypeInstanceId>> targetCollection)
        {
            if (this.instancesNodes.Length == 0)
                return;

            TypeInstanceId itemId = this.RootGraph.OriginItem.NodeId;
            RelatedInstancesNode relatedInstances = (RelatedInstancesNode)node;
            IEnumerable<TypeInstanceId> instances = relatedInstances.u;
            
            foreach (TypeInstanceId instId in instances)
            {
                if (this.RootGraph.ContainsItemNode(instId) == false)
                {
                    var accessor = this.comparison.GetTypeInstanceAccessor(instId);

                    foreach (var referencedId
                        in
                        accessor.EnumerateReferencedIds(this.comparison.ReferencesFilter))
                    {
                        var referencedNode = this[referencedId];
                        if (referencedNode != null && referencedNode != node)
                        {
                            targetCollection.Add(referencedNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The edge type is the OR of the NodeType of whichever ends are related instances nodes,
        /// and None when neither is. When the source exposes instances, their references to the
        /// target are merged into one field and counted; for example, two instances that each point
        /// at the target through the same field give that field and a count of 2.
        /// </summary>
        internal override GraphEdgeData<TypeInstanceId> LookupGraphEdge(GraphEdgeKey<TypeInstanceId> key)
        {
            GraphElementType type = GraphElementType.None;
            var sourceInstancesNode = key.FromNode as IInstancesNode;
            IEnumerable<TypeInstanceId> sourceInstances = null;
            if (sourceInstancesNode != null)
            {
                sourceInstances = sourceInstancesNode.Instances;
            }
            var sourceRelatedInstances = key.FromNode as RelatedInstancesNode;
            if (sourceRelatedInstances != null)
            {
                type |= sourceRelatedInstances.NodeType;
            }

            var targetRelatedInstances = key.ToNode as RelatedInstancesNode;
            if (targetRelatedInstances != null)
            {
                type |= targetRelatedInstances.NodeType;
            }

            InstanceGraphEdgeData result = (InstanceGraphEdgeData)this.RootGraph.AddNodeType(type);

            if (sourceInstances != null)
            {
                // Overwritten by the out argument; the initial value is never read.
                int? maxRefs = 0;
                StructuredField field = MergeReferences(sourceInstances,
                    key.ToNode, false, out maxRefs);

                result.AddMergedEdge(field, maxRefs);
            }
            return result;
        }



        /// <summary>
        /// Tests the raw set u, so an id that already has its own item node still maps to the first
        /// set holding it, where Contains would exclude it.
        /// </summary>
        internal override DynamicGraphNode<TypeInstanceId> LookupDynamicNode(TypeInstanceId itemId)
        {
            foreach (RelatedInstancesNode node in this.instancesNodes)
            {
                if (node.u.Contains(itemId))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields only non-empty sets; reading InstancesCount computes each node's cached data on
        /// first use.
        /// </summary>
        public override IEnumerable<DynamicGraphNode<TypeInstanceId>> DynamicNodes
        {
            get
            {
                foreach (RelatedInstancesNode node in this.instancesNodes)
                {
                    if (node.InstancesCount > 0)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Counts every set, including the empty ones that DynamicNodes skips.
        /// </summary>
        public override int DynamicNodesCount
        {
            get
            {
                return this.instancesNodes.Length;
            }
        }

        /// <summary>
        /// Links an item node to its direct neighbours that already have item nodes. Outgoing edges
        /// carry the exact field offset of each reference. Each incoming edge is labelled by
        /// merging all references from that referrer to the node, so two fields of one referrer
        /// pointing here give a count of 2. Root path nodes throw, and non-item nodes are ignored.
        /// </summary>
        internal override void AddInChildren(SingleGraphNode<TypeInstanceId> node)
        {
            ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;

            if (itemNode != null)
            {
                if (itemNode.IsRootPathNode)
                {
                    throw new InvalidOperationException("Root path nodes cannot be dynamically added");
                }

                GraphElementType sourceType = itemNode.NodeType;

                InstanceRootGraph result = (InstanceRootGraph)this.RootGraph;

                var accessor = this.comparison.GetTypeInstanceAccessor(itemNode.NodeId);

                foreach (var reference in accessor.GetReferencedIdsWithOffsets(this.comparison.ReferencesFilter))
                {
                    ItemGraphNode<TypeInstanceId> childNode = result[reference.TypeInstanceId];
                    if (childNode != null)
                    {
                        GraphEdgeData<TypeInstanceId> edgeData = CreateHeapReferenceEdgeData(sourceType, ref accessor, reference.FieldOffset);
                        result.AddParent(itemNode, childNode, edgeData);
                    }
                }

                foreach (TypeInstanceId referrerId in accessor.EnumerateReferrerIds(this.comparison.ReferencesFilter))
                {
                    ItemGraphNode<TypeInstanceId> parentNode = result[referrerId];
                    if (parentNode != null)
                    {
                        StructuredField structuredField = MergeReferences(new[]{referrerId},
                            itemNode, false, out int? maxRefs);
                        result.AddParent(parentNode, itemNode, result.AddMergedReference(sourceType, structuredField, maxRefs));
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unmerged edge labelled with the field at offset in the referencing instance's
        /// runtime type, which is read from the primary session.
        /// </summary>
        private GraphEdgeData<TypeInstanceId> CreateHeapReferenceEdgeData(GraphElementType type, ref TypeInstanceAccessor accessor, int offset)
        {
            ProfilerSession session = this.comparison.PrimarySession;

            StructuredField field =
                StructuredField.CreateHeapReferenceField(offset, null,
                    session.GetRuntimeType(accessor.TypeId), session, accessor.GetTypeMap(), true);

            GraphEdgeData<TypeInstanceId> edgeData =
                ((InstanceRootGraph)this.RootGraph).CreateNonMergedEdge(type, field);
            return edgeData;
        }

        /// <summary>
        /// Item nodes resolve to their managed type in the primary session and collapsed nodes to
        /// their common type; related instances nodes and any other node kind give null.
        /// </summary>
        internal override object GetType(GraphNode<TypeInstanceId> node)
        {
            ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
            if (itemNode != null)
            {
                var accessor = this.comparison.GetTypeInstanceAccessor(itemNode.NodeId);
                return this.comparison.PrimarySession.GetManagedType(accessor.TypeId);
            }
            else
            {
                InstanceCollapsedGraphNode typeNode = node as InstanceCollapsedGraphNode;
                if (typeNode != null)
                {
                    return typeNode.CommonType;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Describes how the instances in sourceIds reference graphNode as a single field, and
        /// counts the matching references in maxRefs. The first matching field is kept, and each
        /// later one must equal it or differ only by array index; otherwise the result becomes null
        /// and stays null while counting goes on. For example, references from element 0 and
        /// element 3 of the same array merge, the array indices are removed, and the count is 2.
        /// </summary>
        private StructuredField MergeReferences(IEnumerable<TypeInstanceId> sourceIds,
            GraphNode<TypeInstanceId> graphNode,
            bool onlyArrayIndices,
            out int? maxRefs)
        {
            ProfilerComparison comparison = this.comparison;
            int? currMaxRefs = 0;
            StructuredField mergedField = null;
            bool hasFirstField = false;
            bool indicesDiffer = false;

            ReferencesFilter filter = onlyArrayIndices ? null : this.Comparison.ReferencesFilter;
            
            ProfilerSession session = comparison.PrimarySession;
            foreach (TypeInstanceId sourceId in sourceIds)
            {
                TypeInstanceAccessor accessor = comparison.GetTypeInstanceAccessor(sourceId);
                RuntimeType type = session.GetRuntimeType(accessor.TypeId);

                var references = accessor.GetReferencedIdsWithOffsets(filter);
                foreach (var referencedIndex in references)
                {
                    if (MatchesNode(graphNode, referencedIndex.TypeInstanceId))
                    {
                        StructuredField currField = StructuredField.CreateHeapReferenceField(referencedIndex.FieldOffset, null,
                            type, session, accessor.GetTypeMap(), true);

                        if (!hasFirstField)
                        {
                            mergedField = currField;
                            hasFirstField = true;
                        }
                        else if (mergedField != null && !TryMergeWith(mergedField, currField, ref indicesDiffer))
                        {
                            // Cannot merge
                            mergedField = null;
                        }

                        // Counts every match, including matches found after merging has failed.
                        currMaxRefs = currMaxRefs + 1;
                    }
                }
            }

            if (mergedField != null)
            {
                if (indicesDiffer)
                {
                    mergedField = mergedField.RemoveArrayIndices();
                }
            }

            maxRefs = currMaxRefs;
            return mergedField;
        }

        /// <summary>
        /// Item nodes match their own id, collapsed nodes match ids whose item node they contain,
        /// and related instances nodes use Contains; other node kinds never match.
        /// </summary>
        private bool MatchesNode(GraphNode<TypeInstanceId> graphNode, TypeInstanceId testId)
        {
            var itemNode = graphNode as ItemGraphNode<TypeInstanceId>;
            if (itemNode != null)
            {
                return itemNode.NodeId == testId;
            }
            var typeNode = graphNode as CollapsedGraphNode<TypeInstanceId>;
            if (typeNode != null)
            {
                ItemGraphNode<TypeInstanceId> reverseStack = this.RootGraph[testId];

                return reverseStack != null && typeNode.Nodes.Contains(reverseStack);
            }
            else
            {
                var instanceNode = graphNode as RelatedInstancesNode;
                if (instanceNode != null)
                {
                    return instanceNode.Contains(testId);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for reference field merge
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="indicesDiffer">Set when the fields only differ by array index.</param>
        /// <returns></returns>
        private static bool TryMergeWith(StructuredField a, StructuredField b, ref bool indicesDiffer)
        {
            // Two nulls count as mergeable; a single null does not.
            if (a == null || b == null)
            {
                return a == b;
            }
            // Once indices have differed, exact equality is skipped and only the index-free
            // comparison decides; indicesDiffer is never cleared, so it stays set for later calls.
            if (!indicesDiffer && a.Equals(b))
            {
                return true;
            }
            else if (a.EqualsIgnoreIndex(b))
            {
                indicesDiffer = true;
                return true;
            }

            return false;
        }

        #endregion

        #endregion
    }
}
