/*
 * Builds a collapsed view over an instance root graph. Heap instances are gathered into "related
 * instances" set nodes (held, reachable or referrer), and nodes and edges are labelled with
 * runtime types, back-reference kinds and shared field names read from the primary snapshot of a
 * ProfilerComparison. Callers hand in sets with AssignRelatedInstancesSets while an update is in
 * progress. The protected UpdateRelatedItems override then reconciles the set nodes: it reuses or
 * creates them, moves member items into them, flags those items in the root graph and drops stale
 * set nodes. Field and edge lookups share one references iterator that each walk restarts with
 * IterateReachable. One walk must therefore end before another begins. BeginUpdate and EndUpdate
 * bracket an update with the comparison's read lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.Collections;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler.Memory.Graph
{
    using GaltaVan.Metadata.Managed;


    /// <summary>
    /// Instance-level specialisation of CollapsedRootGraph keyed by TypeInstanceId. Set nodes are
    /// its dynamic nodes, and it supplies the collapsed, root and edge factories and the user-data
    /// keys the base class groups by.
    /// </summary>
    public sealed class CollapsedInstanceRootGraph : CollapsedRootGraph<TypeInstanceId>
    {
        /// <summary>
        /// Set nodes this graph currently owns. It starts as an empty array so Length checks work
        /// before the first update, and UpdateRelatedItems replaces the whole array rather than
        /// editing it.
        /// </summary>
        private RelatedInstancesNode[] _relatedInstancesSetNodes = new RelatedInstancesNode[0];

        /// <summary>
        /// Sets waiting for the next UpdateRelatedItems. Null there means no sets, so every
        /// existing set node is removed. A clone keeps the same collection reference.
        /// </summary>
        private ICollection<RelatedInstancesSet> _relatedInstancesSets;

        /// <summary>
        /// Element types returned from UpdateRelatedItems and checked through
        /// VerifySetDynamicNodeTypes.
        /// </summary>
        private GraphElementType _relatedInstancesTypes;

        /// <summary>
        /// Bits that identify which kind of set a node stands for. GetCombinedItem and
        /// CollapseByCategorized look only at these bits.
        /// </summary>
        private const GraphElementType kRelatedInstanceSetTypes = GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;

        private readonly ProfilerComparison _comparison;

        /// <summary>
        /// Shared cursor over instance references in the primary snapshot, filtered by the
        /// comparison's ReferencesFilter. Every method that calls IterateReachable resets it, so
        /// walks cannot be nested.
        /// </summary>
        private InstanceSnapshot.InstanceReferencesIterator _references;

        public CollapsedInstanceRootGraph(ProfilerComparison comparison, InstanceRootGraph rootGraph, CollapseSettings settings)
            : base(rootGraph, settings)
        {
            // The iterator opened here takes the comparison's references filter as it is now.
            _comparison = comparison;
            _references = _comparison.PrimarySnapshot.InstanceReferences(_comparison.ReferencesFilter);
        }

        /// <summary>
        /// Copy constructor used by Clone. It keeps the comparison and set assignments but builds
        /// fresh set nodes bound to this graph over the new base.
        /// </summary>
        private CollapsedInstanceRootGraph(CollapsedInstanceRootGraph baseCollapsedGraph, RootGraph<TypeInstanceId> newBase)
            : base(baseCollapsedGraph, newBase)
        {
            _comparison = baseCollapsedGraph._comparison;

            // A new iterator is opened rather than sharing the source graph's, because iteration
            // state lives in the cursor.
            _references = _comparison.PrimarySnapshot.InstanceReferences(_comparison.ReferencesFilter);

            _relatedInstancesSets = baseCollapsedGraph._relatedInstancesSets;
            _relatedInstancesTypes = baseCollapsedGraph._relatedInstancesTypes;

            _relatedInstancesSetNodes = new RelatedInstancesNode[baseCollapsedGraph._relatedInstancesSetNodes.Length];
            for(int i = 0; i < _relatedInstancesSetNodes.Length; i++)
            {
                // Each copied set node is registered with NodeAdded so the base graph knows it,
                // just as a newly created set node is.
                _relatedInstancesSetNodes[i] = new RelatedInstancesNode(this, baseCollapsedGraph._relatedInstancesSetNodes[i]);
                NodeAdded(_relatedInstancesSetNodes[i]);
            }
        }
        
        /// <summary>
        /// Yields only set nodes that currently hold instances. DynamicNodesCount counts all of
        /// them, so it can be larger than the number enumerated here.
        /// </summary>
        public override IEnumerable<DynamicGraphNode<TypeInstanceId>> DynamicNodes
        {
            get
            {
                for (int i = 0; i < _relatedInstancesSetNodes.Length; i++)
                {
                    var setNode = _relatedInstancesSetNodes[i];
                    if (setNode.InstancesCount == 0)
                        continue;

                    yield return setNode;
                }
            }
        }

        public override int DynamicNodesCount => _relatedInstancesSetNodes.Length;

        public ProfilerComparison Comparison => _comparison;
        
        /// <summary>
        /// Only records the sets and their element types; nothing changes until UpdateRelatedItems
        /// runs. VerifyUpdateInProgress ties the call to an active update.
        /// </summary>
        public void AssignRelatedInstancesSets(ICollection<RelatedInstancesSet> relatedInstancesSets, GraphElementType relatedInstancesTypes)
        {
            VerifyUpdateInProgress();
            _relatedInstancesSets = relatedInstancesSets;
            _relatedInstancesTypes = relatedInstancesTypes;
        }

        /// <summary>
        /// Returns the first set node whose held, reachable and referrer bits exactly equal those
        /// of elementType; all other bits are ignored. For example, Held plus any non-set flag
        /// matches a node typed Held, but a node typed Held|Reachable does not. It returns null
        /// when no node matches.
        /// </summary>
        internal override CombinedGraphNode<TypeInstanceId> GetCombinedItem(GraphElementType elementType)
        {
            for (int i = 0; i < _relatedInstancesSetNodes.Length; i++)
            {
                if ((_relatedInstancesSetNodes[i].NodeType & kRelatedInstanceSetTypes)
                    == (elementType & kRelatedInstanceSetTypes))
                {
                    return _relatedInstancesSetNodes[i];
                }
            }

            return null;
        }
		
        /// <summary>
        /// Reconciles set nodes with the assigned sets and returns the related element types.
        /// Existing nodes are matched to sets by comparing InstancesSet with == against each set's
        /// Set. Unmatched sets get a new node, and nodes whose set was not assigned again are
        /// removed at the end.
        /// </summary>
        protected override GraphElementType UpdateRelatedItems()
        {
            VerifyUpdateInProgress();
            var relatedInstancesSets = _relatedInstancesSets;

            var newSetNodes = new List<RelatedInstancesNode>();

            if (relatedInstancesSets != null)
            {
                foreach (var relSet in relatedInstancesSets)
                {
                    // The lookup runs over the old array, so a node created earlier in this loop
                    // is never found here. Two assigned entries with the same Set both reuse one
                    // old node, or else each creates a node of its own.
                    var relatedInstancesNode = _relatedInstancesSetNodes?.FirstOrDefault(r => r.InstancesSet == relSet.Set);
                    if (relatedInstancesNode != null)
                        newSetNodes.Add(relatedInstancesNode);

                    if (relatedInstancesNode == null)
                    {
                        // New node
                        relatedInstancesNode = new RelatedInstancesNode(this, relSet.ElementType, relSet.Set);
                        NodeAdded(relatedInstancesNode);
                        newSetNodes.Add(relatedInstancesNode);
                    }

                    // Each member instance that has a node in the root graph is brought into line
                    // with the set. Instances without a root node are skipped here.
                    foreach (var inst in relatedInstancesNode.Instances)
                    {
                        var itemNode = RootGraph[inst];
                        if (itemNode != null)
                        {
                            // Missing bits are OR'd in rather than assigned. For example, a node
                            // typed Reachable that joins a Held set becomes Reachable|Held, and
                            // UpdateReferencingNodes then adds Held edges for it.
                            if ((itemNode.NodeType & relSet.ElementType) != relSet.ElementType)
                            {
                                // Item is not in the correct set
                                VerifyKnownBase();

                                // VerifyUpdatableNode may hand back a different node object than
                                // the one looked up, so the returned node is the one changed.
                                itemNode = RootGraph.VerifyUpdatableNode(itemNode);
                                itemNode.NodeType |= relSet.ElementType;

                                UpdateReferencingNodes(itemNode, relSet.ElementType);
                            }

                            // If the item already sits in this set node, only UpdateNode runs.
                            // Otherwise it is added here. Only when its previous parent was
                            // another set node is it removed from there and reported through
                            // HandleItemAddedToCollapsed.
                            var currentRelated = GetCurrentParent(itemNode, true);
                            if (currentRelated != relatedInstancesNode)
                            {
                                relatedInstancesNode.AddInternal(itemNode);

                                if (currentRelated is RelatedInstancesNode relatedInto)
                                {
                                    RemoveFromRelatedOrCollapsed(relatedInto, itemNode);
                                    
                                    HandleItemAddedToCollapsed(relatedInstancesNode, itemNode, false);
                                }
                            }
                            else
                            {
                                relatedInstancesNode.UpdateNode(itemNode);
                            }
                        }
                    }
                }
            }

            if (_relatedInstancesSetNodes != null)
            {
                foreach (var setNode in _relatedInstancesSetNodes)
                {
                    // List.Contains uses default equality, so reused nodes survive and only nodes
                    // not carried over are passed to NodeRemoved.
                    if (!newSetNodes.Contains(setNode))
                    {
                        NodeRemoved(setNode);
                    }
                }
            }

            _relatedInstancesSetNodes = newSetNodes.ToArray();

            VerifySetDynamicNodeTypes(_relatedInstancesTypes);

            return _relatedInstancesTypes;
        }

        /// <summary>
        /// Adds edges for a node that just gained the element type itemType. Held instances get
        /// edges from this node to them, reachable instances get edges from them to this node, and
        /// root referrers get edges from the root to this node. Only targets that already have a
        /// node in the root graph get an edge.
        /// </summary>
        private void UpdateReferencingNodes(ItemGraphNode<TypeInstanceId> node, GraphElementType itemType)
        {
            var snapshot = Comparison.PrimarySnapshot;
            var referencesFilter = Comparison.ReferencesFilter;
            var rootGraph = RootGraph;
            var itemId = node.ItemId;
            TypeInstanceAccessor itemInstance = Comparison.GetTypeInstanceAccessor(itemId);

            using (var heldEnumerator = itemInstance.HeldInstances(referencesFilter).GetEnumerator())
            {
                while (heldEnumerator.MoveNext())
                {
                    TypeInstanceId refId = heldEnumerator.Current;
                    ItemGraphNode<TypeInstanceId> rootNode = rootGraph[refId];
                    if (rootNode != null)
                    {
                        rootGraph.AddHeldBackReference(node, rootNode, rootGraph.GetReferenceData(itemType));
                    }
                }
            }

            using (var reachableEnumerator = itemInstance.ReachableInstances(referencesFilter).GetEnumerator())
            {
                while (reachableEnumerator.MoveNext())
                {
                    TypeInstanceId refId = reachableEnumerator.Current;
                    ItemGraphNode<TypeInstanceId> rootNode = rootGraph[refId];
                    if (rootNode != null)
                    {
                        rootGraph.AddHeldBackReference(rootNode, node, rootGraph.GetReferenceData(itemType));
                    }
                }
            }

            // Root referrers are looked up by the raw id value in the primary snapshot.
            var rootReferrers = snapshot.Instances.GetRootReferrers(itemId.ToValue());

            if (rootReferrers.Count > 0)
            {
                foreach (RootReferrer entry in rootReferrers)
                {
                    RootGraphNode<TypeInstanceId> refNode = rootGraph[entry];
                    if (refNode != null)
                    {
                        var edgeType = itemType;
                        // A root that holds the item through a weak reference gets a Weak edge
                        // instead of itemType, so the weak root is not shown as holding the item
                        // the same way.
                        if ((entry.RootFlags & RootFlags.WeakRef) != 0)
                        {
                            edgeType = GraphElementType.Weak;
                        }
                        rootGraph.AddHeldBackReference(refNode, node, rootGraph.GetReferenceData(edgeType));
                    }
                }
            }
        }

        /// <summary>
        /// Splits each set-typed collapsed node by the set node its members belong to. The first
        /// set node met keeps its members in the original node, and each further set node's members
        /// move to a fresh collapsed node. For example, members a(S1), b(S2), c(S1), d(S2) leave a
        /// and c in place and move b and d to one new node. Members in no set stay where they are.
        /// </summary>
        private void CollapseByCategorized()
        {
            // Collapse instances that has heldreferences to the same item
            var referencedItems = new Dictionary<DynamicGraphNode<TypeInstanceId>, CollapsedGraphNode<TypeInstanceId>>();
            foreach (var n in CollectionUtils.AsSet<CollapsedGraphNode<TypeInstanceId>>(CollapsedItemNodes))
            {
                if ((n.NodeType & kRelatedInstanceSetTypes) != GraphElementType.None)
                {
                    foreach (GraphNodeId heldNodeId in CollectionUtils.AsSet<GraphNodeId>(n.Nodes))
                    {
                        var heldNode = (ItemGraphNode<TypeInstanceId>)RootGraph.GetNode(heldNodeId);
                        var refNode = GetCombinedItem(heldNode.ItemId);
                        if (refNode != null)
                        {
                            if (referencedItems.Count == 0)
                            {
                                // First node, no need to check if it's aleady added
                                referencedItems.Add(refNode, n);
                            }
                            else
                            {
                                if (referencedItems.TryGetValue(refNode, out CollapsedGraphNode<TypeInstanceId> newSetNode))
                                {
                                    if (newSetNode != n)
                                    {
                                        RemoveFromRelatedOrCollapsed(n, heldNode);
                                        HandleItemAddedToCollapsed(newSetNode, heldNode, false);
                                    }
                                }
                                else
                                {
                                    newSetNode = CreateCollapsedNode();
                                    RemoveFromRelatedOrCollapsed(n, heldNode);
                                    HandleItemAddedToCollapsed(newSetNode, heldNode, false);

                                    referencedItems.Add(refNode, newSetNode);
                                }
                            }
                        }
                    }

                    // Cleared per collapsed node so members of different collapsed nodes are never
                    // merged together.
                    referencedItems.Clear();
                }
            }
        }

        /// <summary>
        /// The GCHandle flags are tested in a fixed order: weak, then reference counted, then
        /// dependent. A handle with several flags therefore reports the first one that matches.
        /// Pinning and unknown roots are kinds of root flags (of any root type) in RootFlags.
        /// </summary>
        internal static BackReferenceType GetReferenceType(RootReferrer rootReferrer)
        {
            // Pinning outranks Unknown, and both outrank the root type, so a pinned weak GCHandle
            // reports Pinned and never Weak.
            if ((rootReferrer.RootFlags & RootFlags.Pinning) != 0)
                return BackReferenceType.Pinned;

            if ((rootReferrer.RootFlags & RootFlags.Unknown) != 0)
                return BackReferenceType.Unknown;

            switch (rootReferrer.RootType)
            {
                // Stack slots, and the roots of the runtime itself (app domains, execution engine)
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                case RootType.Other:
                    return BackReferenceType.Native;

                case RootType.GCHandle:
                    if ((rootReferrer.RootFlags & RootFlags.WeakRef) != 0)
                        return BackReferenceType.Weak;
                    if ((rootReferrer.RootFlags & RootFlags.RefCounted) != 0)
                        return BackReferenceType.ReferenceCounted;
                    if ((rootReferrer.RootFlags & RootFlags.Dependent) != 0)
                        return BackReferenceType.Dependent;
                    return BackReferenceType.Strong;

                case RootType.Finalizer:
                    return BackReferenceType.Finalization;

                // Any other root type maps to None, which GetNodeUserData treats as no user data.
                default:
                    return BackReferenceType.None;
            }
        }

        /// <summary>
        /// For an item node, adds the id of each set node that holds a target of the item's
        /// references. Only the first set in array order that contains a target is added. Nodes
        /// that are not item nodes, and graphs with no set nodes, add nothing.
        /// </summary>
        internal override void VerifyDynamicNodeElementTypes(SingleGraphNode<TypeInstanceId> rootPathNode, HashSet<GraphNodeId> set)
        {
            if (_relatedInstancesSetNodes.Length == 0)
                return;

            if (rootPathNode is ItemGraphNode<TypeInstanceId> itemNode)
            {
                _comparison.PrimaryProcess.GetRuntimeType(_comparison.GetTypeInstanceAccessor(itemNode.ItemId).TypeId);

                _references.IterateReachable(itemNode.ItemId);
                while (_references.MoveNext())
                {
                    RelatedReference entry = _references.Current;

                    TypeInstanceId id = entry.TargetInstanceId;
                    foreach (var setNode in _relatedInstancesSetNodes)
                    {
                        if (setNode.Contains(id))
                        {
                            set.Add(setNode.Id);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a set node, walks the references of every member instance and adds the ids of the
        /// nodes in this graph that hold the targets, except the set node itself. A target owned by
        /// another set node therefore adds that set node's id.
        /// </summary>
        internal override void VerifyDynamicNodeElementTypes(DynamicGraphNode<TypeInstanceId> rootPathNode, HashSet<GraphNodeId> set)
        {
            if (_relatedInstancesSetNodes.Length == 0)
                return;

            var SourcePrimary = _comparison.PrimaryProcess;
            foreach (var itemId in ((RelatedInstancesNode)rootPathNode).Instances)
            {
                TypeInstanceAccessor itemInstance = _comparison.GetTypeInstanceAccessor(itemId);
                SourcePrimary.GetRuntimeType(itemInstance.TypeId);

                _references.IterateReachable(itemId);
                while (_references.MoveNext())
                {
                    RelatedReference entry = _references.Current;

                    TypeInstanceId id = entry.TargetInstanceId;
                    var toNode = this[id];
                    if (toNode != null && toNode != rootPathNode)
                    {
                        set.Add(toNode.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Factory the base graph calls for ordinary collapsed nodes; here they are instance-aware
        /// nodes that carry a common type.
        /// </summary>
        internal override CollapsedGraphNode<TypeInstanceId> CreateCollapsedNode(GraphNodeId collapsedGraphId)
        {
            return new InstanceCollapsedGraphNode(collapsedGraphId, this);
        }

        internal override RootCollapsedGraphNode<TypeInstanceId> CreateCollapsedRootNode(GraphNodeId concreteNodeId)
        {
            return new RootCollapsedGraphNode<TypeInstanceId>(concreteNodeId, this);
        }

        /// <summary>
        /// A member of a set node that has no node in the root graph gets a short-lived node of the
        /// set's kind and the set node's id; it is added to no graph.
        /// </summary>
        internal SingleGraphNode<TypeInstanceId> LookupNode(RelatedInstancesNode node, TypeInstanceId itemId)
        {
            return new InstanceGraphNode(node.Id, node.NodeType, itemId, int.MaxValue);
        }

        /// <summary>
        /// Forwards search preparation to every set node; collapsed and item nodes get nothing
        /// here.
        /// </summary>
        internal override void UpdateForSearch()
        {
            if (_relatedInstancesSetNodes != null)
            {
                foreach (var relset in _relatedInstancesSetNodes)
                {
                    relset.UpdateForSearch();
                }
            }
        }

        /// <summary>
        /// Chooses, from originNodes other than rootPathNode itself, the candidate most like
        /// rootPathNode. Root nodes look for the same back-reference kind with the fewest nodes.
        /// Instance nodes compare their type sets. It returns null when no candidate qualifies or
        /// when rootPathNode is neither a root node nor an IInstancesNode.
        /// </summary>
        internal override GraphNode<TypeInstanceId> SelectEdgeReferenceOriginNode(GraphNode<TypeInstanceId> rootPathNode, ICollection<GraphNode<TypeInstanceId>> originNodes)
        {
            GraphNode<TypeInstanceId> bestCollapsed = null;
            int leastDifferentInstancesOnly = 0;
            int leastDifferentTypes = 0;
            int leastDifferentInstances = 0;

            if (rootPathNode.IsRootNode)
            {
                BackReferenceType backReferenceType = GetReferenceType(rootPathNode);

                foreach (var originNode in originNodes)
                {
                    if (originNode != rootPathNode)
                    {
                        BackReferenceType compareType = GetReferenceType(originNode);
                        if (compareType == backReferenceType)
                        {
                            CollapsedGraphNode<TypeInstanceId> collapsed = originNode as CollapsedGraphNode<TypeInstanceId>;
                            // A single root node counts as 1. Because the test below is strictly
                            // less, the first candidate wins a tie.
                            int nodesCount = collapsed?.NodesCount ?? 1;
                            if(bestCollapsed != null)
                            {
                                if (nodesCount < leastDifferentInstances)
                                {
                                    bestCollapsed = originNode;
                                    leastDifferentInstances = nodesCount;
                                }
                            }
                            else
                            {
                                bestCollapsed = originNode;
                                leastDifferentInstances = nodesCount;
                            }
                        }
                    }
                }

                return bestCollapsed;
            }
            else if (rootPathNode is IInstancesNode collapsed)
            {
                // Ranking for instance nodes runs in this order: fewest of rootPathNode's types
                // missing from the candidate, then fewest types in the candidate, then fewest
                // instances. For example, own {A,B} with candidates X {A} and Y {A,B,C} gives X
                // one missing type and Y none, so Y wins.
                var ownTypes = collapsed.GetCollapsedTypes(_comparison);
                foreach (var node in originNodes)
                {
                    if (node != rootPathNode)
                    {
                        if (node is IInstancesNode compareCollapsed)
                        {
                            var differentTypes = 0;
                            var compareTypes = compareCollapsed.GetCollapsedTypes(_comparison);

                            // Only types missing from the candidate are counted; extra types in
                            // the candidate show up only in the second tie-breaker.
                            foreach (var t in ownTypes.Keys)
                            {
                                if (!compareTypes.ContainsKey(t))
                                    differentTypes++;
                            }

                            bool setBest = false;
                            if (bestCollapsed != null)
                            {
                                if (differentTypes < leastDifferentTypes)
                                {
                                    setBest = true;
                                }
                                else if (differentTypes == leastDifferentTypes)
                                {
                                    int comparedDifferentTypes = compareTypes.Count;

                                    if (comparedDifferentTypes < leastDifferentInstancesOnly)
                                    {
                                        setBest = true;
                                    }
                                    else if (comparedDifferentTypes == leastDifferentInstancesOnly)
                                    {
                                        setBest = compareCollapsed.InstancesCount < leastDifferentInstances;
                                    }
                                }
                            }
                            else
                            {
                                setBest = true;
                            }

                            if (setBest)
                            {
                                bestCollapsed = node;
                                leastDifferentTypes = differentTypes;
                                leastDifferentInstancesOnly = compareTypes.Count;
                                leastDifferentInstances = compareCollapsed.InstancesCount;
                            }

                        }
                    }
                }

                return bestCollapsed;
            }

            return null;
        }

        /// <summary>
        /// Counts the types found in only one of the two nodes. For example, {A,B} against {B,C}
        /// gives 2. The result is 0 unless both nodes are IInstancesNode.
        /// </summary>
        internal override int GetNodeDifferenceCount(GraphNode<TypeInstanceId> node, GraphNode<TypeInstanceId> otherNode)
        {
            var pc = node as IInstancesNode;
            var otherPc = otherNode as IInstancesNode;

            if (pc != null && otherPc != null)
            {
                var cd = pc.GetCollapsedTypes(_comparison);
                var diff = 0;
                var cd2 = otherPc.GetCollapsedTypes(_comparison);
                foreach (var t in cd.Keys)
                {
                    if (!cd2.ContainsKey(t))
                        diff++;
                }

                foreach (var t in cd2.Keys)
                {
                    if (!cd.ContainsKey(t))
                        diff++;
                }
                return diff;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Compares two fields with matchOnIndex as sticky state. The object casts compare
        /// references, so both null gives true and exactly one null gives false. Once an
        /// index-insensitive match has set matchOnIndex, exact Equals is no longer tried.
        /// </summary>
        private static bool FieldMatches(StructuredField field, StructuredField compField, ref bool matchOnIndex)
        {
            if ((object)field == null || (object)compField == null)
            {
                return ((object)field == (object)compField);
            }
            else
            {
                if (!matchOnIndex && field.Equals(compField))
                    return true;

                if (field.EqualsIgnoreIndex(compField))
                {
                    matchOnIndex = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Grouping key returned by GetEdgeUserData. Edges whose keys are equal share the same
        /// target user data, field name, back-reference kind and reference count.
        /// </summary>
        private class EdgeDataKey : IEquatable<EdgeDataKey>
        {
            readonly int referenceCount;

            readonly string fieldName;

            readonly BackReferenceType backReferenceType;

            readonly object itemOrType;

            internal EdgeDataKey(object itemOrType, string fieldName, BackReferenceType backReferenceType, int referenceCount)
            {
                this.itemOrType = itemOrType;
                this.fieldName = fieldName;
                this.referenceCount = referenceCount;
                this.backReferenceType = backReferenceType;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as EdgeDataKey);
            }

            public bool Equals(EdgeDataKey other)
            {
                return other != null
                       && object.Equals(this.itemOrType, other.itemOrType)
                       && object.Equals(this.fieldName, other.fieldName)
                       && referenceCount == other.referenceCount
                       && backReferenceType == other.backReferenceType;
            }

            public override int GetHashCode()
            {
                // The hash adds the field hashes to the back-reference kind shifted by 8 bits and
                // the count shifted by 16. Collisions are possible, and Equals settles them.
                return (this.itemOrType?.GetHashCode() ?? 0)
                    + (this.fieldName?.GetHashCode() ?? 0)
                    + (((byte)this.backReferenceType) << 8)
                    + (referenceCount << 16);
            }
        }

        /// <summary>
        /// Two edges count as the same collapsed edge only when both have instance edge data and
        /// the same non-empty common field name. Edges without a field name never merge here.
        /// </summary>
        internal override bool IsSameCollapsedEdge(GraphEdgeKey<TypeInstanceId> currentKey, GraphEdgeKey<TypeInstanceId> collapseKey)
        {
            var currentEdgeData = (InstanceGraphEdgeData)GetEdgeData(currentKey);
            var collapsedData = (InstanceGraphEdgeData)GetEdgeData(collapseKey);

            return currentEdgeData != null && collapsedData != null
                                           && !string.IsNullOrEmpty(currentEdgeData.CommonFieldName)
                                           && currentEdgeData.CommonFieldName == collapsedData.CommonFieldName;
        }

        /// <summary>
        /// Builds edge data for a collapsed edge. The element type is the union of the NodeTypes of
        /// any endpoints that are set nodes. When the source holds instances, the field those
        /// instances share in reaching the target is looked up and added as a Reachable reference
        /// with its count.
        /// </summary>
        internal override GraphEdgeData<TypeInstanceId> GetCollapsedEdgeData(GraphEdgeKey<TypeInstanceId> realKey)
        {
            var graphElementType = GraphElementType.None;
            var fromNode = GetNode(realKey.FromNode);
            var fromCollapsed = fromNode as IInstancesNode;
            IEnumerable<TypeInstanceId> collapsedInstances = null;
            if (fromCollapsed != null)
            {
                collapsedInstances = fromCollapsed.Instances;
            }

            if (fromNode is RelatedInstancesNode relatedNode)
            {
                graphElementType |= relatedNode.NodeType;
            }

            var toNode = GetNode(realKey.ToNode);
            if (toNode is RelatedInstancesNode relatedNode2)
            {
                graphElementType |= relatedNode2.NodeType;
            }

            var edgeData = (InstanceGraphEdgeData)RootGraph.GetReferenceData(graphElementType);

            if (collapsedInstances != null)
            {
                int? referenceCount;
                string commonFieldName;
                var field = GetFirstMatchingField(collapsedInstances, toNode, false, out commonFieldName, out referenceCount);
                // Even with no shared field, the data gets a null field and name together with the
                // reference count.
                edgeData.Add(field, commonFieldName, referenceCount, BackReferenceType.Reachable);
            }

            return edgeData;

        }

        /// <summary>
        /// User data that describes a node for grouping. Root nodes give their back-reference kind,
        /// unless it is None. Item nodes give their resource object or their managed type, and
        /// instance collapsed nodes give their common type. Everything else gives null.
        /// </summary>
        internal override object GetNodeUserData(GraphNode<TypeInstanceId> node)
        {
            object userData = null;

            if (node.IsRootNode)
            {
                BackReferenceType type = GetReferenceType(node);
                if (type != BackReferenceType.None)
                    userData = type;
            }
            else if (node is ItemGraphNode<TypeInstanceId>)
            {
                var itemNode = (ItemGraphNode<TypeInstanceId>)node;

                // Resource items are looked up by resource address instead of through a type
                // instance accessor.
                if (itemNode.ItemId.IsResource)
                {
                    userData = _comparison.GetResourceInstance(itemNode.ItemId.GetResourceAddressId()).Resource;
                }
                else
                {
                    TypeInstanceAccessor instance = _comparison.GetTypeInstanceAccessor(itemNode.ItemId);

                    userData = _comparison.PrimaryProcess.GetManagedType(instance.TypeId);
                }
            }
            else if (node is InstanceCollapsedGraphNode collapsedNode)
            {
                userData = collapsedNode.CommonType;
            }

            return userData;
        }

        /// <summary>
        /// Root graph nodes derive the kind from their RootReferrer, while collapsed root nodes
        /// carry a kind already stored. Every other node reports None.
        /// </summary>
        private static BackReferenceType GetReferenceType(GraphNode<TypeInstanceId> node)
        {
            BackReferenceType referenceType = BackReferenceType.None;

            if (node is RootGraphNode<TypeInstanceId> rootNode)
            {
                referenceType = GetReferenceType(rootNode.Root);
            }
            else if (node is RootCollapsedGraphNode<TypeInstanceId> collapsedRootNode)
            {
                referenceType = collapsedRootNode.BackReferenceType;
            }

            return referenceType;
        }

        /// <summary>
        /// Builds the EdgeDataKey that decides which edges collapse together. With ByField, edges
        /// of kind None, and Reachable edges without a common field, return null. Edge data of
        /// another class leaves the kind at None without returning null. With ByType, a node
        /// without user data returns null. With neither option, the key differs only by reference
        /// count.
        /// </summary>
        internal override object GetEdgeUserData(GraphNode<TypeInstanceId> node, GraphEdgeData<TypeInstanceId> edgeData,
                                                int referenceCount, CollapsedRootGraph<TypeInstanceId>.CollapseOptions collapseSettings)
        {
            string fieldName = null;
            BackReferenceType backRefType = BackReferenceType.None;
            if (collapseSettings.ByField)
            {
                var instRefData = edgeData as InstanceGraphEdgeData;
                if (instRefData != null)
                {
                    backRefType = instRefData.BackReferenceType;
                    if (backRefType == BackReferenceType.None)
                        return null;

                    if (backRefType == BackReferenceType.Reachable)
                    {
                        // Only include fields that are marked as common
                        fieldName = instRefData.CommonFieldName;
                        if (string.IsNullOrEmpty(fieldName))
                            return null;
                    }
                }
            }

            object userData = null;
            if (collapseSettings.ByType)
            {
                userData = GetNodeUserData(node);
                if (userData == null)
                    return null;
            }

            return new EdgeDataKey(userData, fieldName, backRefType, referenceCount);
        }

        /// <summary>
        /// Returns the first set node whose set contains the item, in array order. Returns null
        /// when the item is in no set.
        /// </summary>
        internal override DynamicGraphNode<TypeInstanceId> GetCombinedItem(TypeInstanceId itemId)
        {
            for (var i = 0; i < _relatedInstancesSetNodes.Length; i++)
            {
                var setNode = _relatedInstancesSetNodes[i];
                if (setNode.InstancesSet.Contains(itemId))
                    return setNode;
            }

            return null;
        }

        /// <summary>
        /// Adds edges for an item node added to the graph dynamically. There are forward Field
        /// edges to each referenced instance that has a node, with the field resolved by reference
        /// index, and back edges from each instance that reaches the item, with the field found by
        /// GetFirstMatchingField. Self references are skipped. Nodes that are not item nodes are
        /// ignored.
        /// </summary>
        internal override void UpdateRelatedItems(SingleGraphNode<TypeInstanceId> rootNode)
        {
            if (rootNode is ItemGraphNode<TypeInstanceId> itemNode)
            {
                // Root path nodes are rejected because they must not be added through this path.
                if (itemNode.IsRootPathNode)
                    throw new InvalidOperationException("Root path nodes cannot be dynamically added");

                GraphElementType fromType = itemNode.NodeType;
                var instanceRootGraph = (InstanceRootGraph)RootGraph;
                var item = _comparison.GetTypeInstanceAccessor(itemNode.ItemId);
                _references.IterateReachable(itemNode.ItemId);

                while(_references.MoveNext())
                {
                    RelatedReference entry = _references.Current;
                    if (entry.TargetInstanceId != itemNode.ItemId)
                    {
                        var childNode = instanceRootGraph[entry.TargetInstanceId];
                        if (childNode != null)
                        {
                            GraphEdgeData<TypeInstanceId> referencing = GetReferenceData(fromType, ref item, entry.Index);
                            instanceRootGraph.AddHeldBackReference(itemNode, childNode, referencing);
                        }
                    }
                }
                
                // GetFirstMatchingField below restarts the shared _references cursor, so this loop
                // uses its own enumerator from ReachableInstances and runs only after the forward
                // walk has finished.
                using (var reachableEnumerator = item.ReachableInstances(_comparison.ReferencesFilter).GetEnumerator())
                {
                    while (reachableEnumerator.MoveNext())
                    {
                        TypeInstanceId refId = reachableEnumerator.Current;
                        if (refId != itemNode.ItemId)
                        {
                            ItemGraphNode<TypeInstanceId> refNode = instanceRootGraph[refId];
                            if (refNode != null)
                            {
                                // The field search runs over just the one referring instance, so
                                // the field comes from that instance's references to this item.
                                StructuredField field = GetFirstMatchingField(new[] { refId }, itemNode,
                                                                              false, out string fieldName,
                                                                              out int? referenceCount);
                                GraphEdgeData<TypeInstanceId> referencing = instanceRootGraph.CreateData(fromType, field, fieldName,
                                                                                                               referenceCount, BackReferenceType.Field);
                                instanceRootGraph.AddHeldBackReference(refNode, itemNode, referencing);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update work reads snapshot data under the comparison's read lock. BeginUpdate enters it
        /// and EndUpdate leaves it.
        /// </summary>
        protected override void BeginUpdate()
        {
            _comparison.EnterRead();
        }

        public override CollapsedRootGraph<TypeInstanceId> Clone(RootGraph<TypeInstanceId> baseGraph)
        {
            return new CollapsedInstanceRootGraph(this, baseGraph);
        }

        protected override void EndUpdate()
        {
            _comparison.LeaveRead();
        }

        /// <summary>
        /// Resolves which field of the instance holds reference number index, using the instance's
        /// runtime type and address, and wraps it as Field edge data.
        /// </summary>
        private GraphEdgeData<TypeInstanceId> GetReferenceData(GraphElementType elementType, ref TypeInstanceAccessor instance, int index)
        {
            ProfiledProcess process = _comparison.PrimaryProcess;
            StructuredField field = RelatedReference.GetField(index, process.GetRuntimeType(instance.TypeId), process, instance.GetAddress(), true);
            return ((InstanceRootGraph)RootGraph).CreateData(elementType, field, BackReferenceType.Field);
        }

        /// <summary>
        /// Walks every reference from the given instances to any item in toNode, counts them and
        /// tries to find one field shared by all of them. The name can survive when the field
        /// itself does not, as long as the index-free names still agree. With no matching
        /// references, the field and name are null and the count is 0, never null.
        /// </summary>
        private StructuredField GetFirstMatchingField(IEnumerable<TypeInstanceId> instances, GraphNode<TypeInstanceId> toNode, bool allReferences,
                                                      out string commonFieldName, out int? referenceCount)
        {
            ProfilerComparison comparison = _comparison;
            referenceCount = 0;
            StructuredField commonField = null;
            commonFieldName = null;
            bool firstFound = false;
            bool matchOnIndex = false;

            ProfiledProcess process = comparison.PrimaryProcess;
            foreach (var instanceId in instances)
            {
                TypeInstanceAccessor instance = comparison.GetTypeInstanceAccessor(instanceId);
                RuntimeType type = process.GetRuntimeType(instance.TypeId);

                _references.IterateReachable(instanceId);
                while (_references.MoveNext())
                {
                    RelatedReference entry = _references.Current;
                    // A reference only counts when its target belongs to toNode, which may be an
                    // item, collapsed or set node.
                    if (ContainsItem(toNode, entry.TargetInstanceId))
                    {
                        StructuredField field = entry.GetField(type, process, instance.GetAddress(), true);
                        if (!firstFound)
                        {
                            commonField = field;
                            // The first matching reference fixes both candidates; each later match
                            // can only keep or clear them.
                            commonFieldName = (object)field != null ? field.GetFullName(SyntaxLanguage.CSharp) : null;
                            firstFound = true;
                        }
                        else
                        {
                            bool fieldMatched = false;
                            if ((object)commonField != null)
                            {
                                if (!FieldMatches(commonField, field, ref matchOnIndex))
                                {
                                    commonField = null;
                                }
                                else
                                {
                                    fieldMatched = true;
                                    // After an index-insensitive match, the common field and its
                                    // name switch to their index-free form. Every later comparison
                                    // then works without indices.
                                    if (matchOnIndex)
                                    {
                                        commonField = commonField.RemoveArrayIndices();
                                        commonFieldName = commonField.GetFullName(SyntaxLanguage.CSharp);
                                    }
                                }
                            }

                            // Reached when the field no longer matches. If the later field's name
                            // without indices equals the common name, the name is kept even though
                            // commonField has been cleared.
                            if (!fieldMatched && commonFieldName != null)
                            {
                                string fieldName = (object)field != null ? field.RemoveArrayIndices().GetFullName(SyntaxLanguage.CSharp) : null;
                                if (!string.Equals(fieldName, commonFieldName))
                                {
                                    commonFieldName = null;
                                }
                            }
                        }

                        referenceCount++;
                    }
                }
            }

            // Strips indices again on return, so a field that matched only by ignoring indices is
            // never returned with them.
            if ((object)commonField != null && matchOnIndex)
            {
                commonField = commonField.RemoveArrayIndices();
            }

            return commonField;
        }

        /// <summary>
        /// Tests membership by node kind. Item nodes compare ids. Collapsed nodes look up the
        /// item's root graph node and check its id among their nodes. Set nodes check their set,
        /// and any other node gives false.
        /// </summary>
        private bool ContainsItem(GraphNode<TypeInstanceId> node, TypeInstanceId itemId)
        {
            if (node is ItemGraphNode<TypeInstanceId> itemNode)
            {
                return itemNode.ItemId == itemId;
            }

            if (node is CollapsedGraphNode<TypeInstanceId> collapsedNode)
            {
                SingleGraphNode<TypeInstanceId> singleNode = RootGraph[itemId];
                return singleNode != null && collapsedNode.Nodes.Contains(singleNode.Id);
            }

            return node is RelatedInstancesNode relatedNode && relatedNode.Contains(itemId);
        }
    }
}
