/*
 * Computes how one collapsed graph differs from another, so ids and changes can be carried between
 * them. The two-graph constructor runs three passes in a fixed order. UpdateMappings pairs new and
 * old combined nodes and records collapsed and extracted members. UpdateLayerChanges and
 * UpdateNodeOrders then translate ids through GetOldNodeId and GetNewNodeId, which read those
 * pairings, so running them earlier would compare against incomplete mappings. Id translation
 * tries the explicit maps first, then structural matching through GetMatchingNode, unless the new
 * graph was cloned from the old one, in which case ids are shared.
 */
using GaltaVan.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class GraphChanges<T>
        where T : System.IEquatable<T>
    {
        /// <summary>
        /// Keyed by new combined node id; each list holds original node ids collapsed into that
        /// node whose old combined node has no counterpart in the new graph.
        /// </summary>
        private readonly Dictionary<GraphNodeId, List<GraphNodeId>> collapsedNodes = new Dictionary<GraphNodeId, List<GraphNodeId>>();
        /// <summary>
        /// Maps an extracted node id to the new-graph id of the combined node it came out of; the
        /// first origin recorded for a node is kept.
        /// </summary>
        private readonly Dictionary<GraphNodeId, GraphNodeId> extractedNodes = new Dictionary<GraphNodeId, GraphNodeId>();

        /// <summary>
        /// Both layer maps are keyed by new node id: the added map stores the node's old layer and
        /// the removed map its new layer, for nodes whose layer differs or has no counterpart.
        /// </summary>
        private readonly Dictionary<GraphNodeId, int> layerChangesAdded = new Dictionary<GraphNodeId, int>();
        private readonly Dictionary<GraphNodeId, int> layerChangesRemoved = new Dictionary<GraphNodeId, int>();

        /// <summary>
        /// Each array lists new node ids that share one new shortest layer and also shared one old
        /// shortest layer.
        /// </summary>
        private readonly List<GraphNodeId[]> nodeOrders = new List<GraphNodeId[]>();
        /// <summary>
        /// Null only when the instance was built without two graphs, which turns id translation
        /// into the identity.
        /// </summary>
        private readonly Dictionary<GraphNodeId, GraphNodeId> oldToNewId;
        private readonly Dictionary<GraphNodeId, GraphNodeId> newToOldId;

        private CollapsedRootGraph<T> newGraph;
        private CollapsedRootGraph<T> oldGraph;
        /// <summary>
        /// True when the new graph was cloned from the old one; clones keep node ids, so
        /// translation skips structural matching.
        /// </summary>
        private bool isClonedGraph;

        /// <summary>
        /// When either graph is null the maps stay null and nothing is computed, so ids translate
        /// to themselves and IsEmpty reports false.
        /// </summary>
        public GraphChanges(CollapsedRootGraph<T> newGraph, CollapsedRootGraph<T> oldGraph)
        {
            if ( newGraph != null && oldGraph != null)
            {
                this.oldGraph = oldGraph;
                this.newGraph = newGraph;

                isClonedGraph = newGraph.CloneSource == oldGraph;

                this.oldToNewId = new Dictionary<GraphNodeId, GraphNodeId>();
                this.newToOldId = new Dictionary<GraphNodeId, GraphNodeId>();

                // Mappings come first because the two passes below translate ids through them.
                this.UpdateMappings();

                this.UpdateLayerChanges();

                this.UpdateNodeOrders();
            }
        }

        public GraphChanges()
        {
        }

        /// <summary>
        /// Groups each new shortest layer's nodes by the old layer their counterparts sat in. For
        /// example, if new layer 1 holds A, B and C, and A and B were in old layer 2 while C was in
        /// old layer 3, only [A, B] is recorded, since a single node has no relative order.
        /// </summary>
        private void UpdateNodeOrders()
        {
            var newLayers = this.newGraph.ShortestNodeLayers;
            var layerNodes = new Dictionary<int, List<GraphNodeId>>();
            foreach (var newLayer in newLayers)
            {
                foreach (var node in newLayer.AllNodes)
                {
                    // New nodes without an old counterpart, or whose counterpart has no shortest
                    // layer, join no group.
                    var oldNodeId = this.GetOldNodeId(node.Id);
                    if (oldNodeId != GraphNodeId.Empty)
                    {
                        var oldNode = this.oldGraph.GetNode(oldNodeId);
                        var oldLayer = this.oldGraph.GetShortestLayer(oldNode);
                        if (oldLayer != null)
                        {
                            List<GraphNodeId> nodes;
                            if (!layerNodes.TryGetValue(oldLayer.LayerIndex, out nodes))
                            {
                                nodes = new List<GraphNodeId>();
                                layerNodes.Add(oldLayer.LayerIndex, nodes);
                            }
                            nodes.Add(node.Id);
                        }
                    }
                }

                // The lists are cleared rather than removed, so keys from earlier layers stay and
                // their lists are reused while grouping restarts for each new layer.
                foreach (var nodes in layerNodes.Values)
                {
                    if (nodes.Count > 1)
                        this.nodeOrders.Add(nodes.ToArray());
                    nodes.Clear();
                }
            }
        }

        private void UpdateLayerChanges()
        {
            // A node at old layer 2 and new layer 3 ends up with removed[id] = 3 here and
            // added[id] = 2 in the loop below; a node with no old counterpart or no old layer only
            // gets the removed entry.
            foreach (var newEntry in this.newGraph.NodeLayers)
            {
                var newNodeId = newEntry.Key;
                int newLayer = newEntry.Value;
                var oldNodeId = this.GetOldNodeId(newNodeId);
                if (oldNodeId != GraphNodeId.Empty)
                {
                    int oldLayer;
                    if (!this.oldGraph.NodeLayers.TryGetValue(oldNodeId, out oldLayer) || newLayer != oldLayer)
                        this.layerChangesRemoved.Add(newNodeId, newLayer);
                }
                else
                {
                    this.layerChangesRemoved.Add(newNodeId, newLayer);
                }
            }

            // Old nodes with no new counterpart are skipped, since the maps are keyed by new id.
            foreach (var oldEntry in this.oldGraph.NodeLayers)
            {
                var newNodeId = this.GetNewNodeId(oldEntry.Key);
                if (newNodeId != GraphNodeId.Empty)
                {
                    int oldLayer = oldEntry.Value;
                    int newLayer;
                    if (!this.newGraph.NodeLayers.TryGetValue(newNodeId, out newLayer) || newLayer != oldLayer)
                        this.layerChangesAdded.Add(newNodeId, oldLayer);
                }
            }
        }

        /// <summary>
        /// Live view of the dictionary keys, so it reflects later additions and removals;
        /// CollapsedNodes below works the same way.
        /// </summary>
        public ICollection<GraphNodeId> ExtractedNodes
        {
            get { return extractedNodes.Keys; }
        }

        public ICollection<GraphNodeId> CollapsedNodes
        {
            get { return collapsedNodes.Keys; }
        }

        public ICollection<GraphNodeId[]> NodeOrders
        {
            get { return this.nodeOrders; }
        }

        internal IDictionary<GraphNodeId, int> AddedLayerChanges
        {
            get { return this.layerChangesAdded; }
        }

        internal IDictionary<GraphNodeId, int> RemovedLayerChanges
        {
            get { return this.layerChangesRemoved; }
        }

        /// <summary>
        /// Returns a read-only wrapper over the stored list, or the shared empty collection when
        /// the id has no recorded members.
        /// </summary>
        public ReadOnlyCollection<GraphNodeId> GetCollapsedNodeOrigins(GraphNodeId combinedNodeId)
        {
            List<GraphNodeId> nodes;
            if (collapsedNodes.TryGetValue(combinedNodeId, out nodes))
                return nodes.AsReadOnly();
            return ArrayUtilities<GraphNodeId>.EmptyCollection;
        }

        /// <summary>
        /// An unknown id leaves the default GraphNodeId, which equals GraphNodeId.Empty.
        /// </summary>
        public GraphNodeId GetExtractedNodeOrigin(GraphNodeId nodeId)
        {
            GraphNodeId origin;
            this.extractedNodes.TryGetValue(nodeId, out origin);
            return origin;
        }
        public GraphNodeId GetExtractedNodeOrigin(GraphNode<T> node)
        {
            return GetExtractedNodeOrigin( node.Id);
        }
        /// <summary>
        /// Tries the explicit match, then for non-cloned graphs a structural match through
        /// GetMatchingNode, returning Empty when none exists. In a cloned graph an unmatched id is
        /// returned unchanged because clones share ids.
        /// </summary>
        public GraphNodeId GetNewNodeId(GraphNodeId oldNodeId)
        {
            if(this.oldToNewId != null)
            {
                if (this.oldToNewId.TryGetValue(oldNodeId, out var newNodeId))
                    return newNodeId;
                if (!this.isClonedGraph)
                {
                    var oldNode = this.oldGraph.GetNode(oldNodeId);
                    if (oldNode != null)
                    {
                        var newNode = this.newGraph.GetMatchingNode(oldNode);
                        if (newNode != null)
                            return newNode.Id;
                    }
                    return GraphNodeId.Empty;
                }
            }
            return oldNodeId;
        }

        /// <summary>
        /// Mirrors GetNewNodeId, except that in a cloned graph the id is returned only if the old
        /// graph has a node with it, so nodes created in the clone report Empty.
        /// </summary>
        public GraphNodeId GetOldNodeId(GraphNodeId newNodeId)
        {
            if (this.newToOldId != null)
            {
                if (this.newToOldId.TryGetValue(newNodeId, out var oldNodeId))
                    return oldNodeId;
                if (!this.isClonedGraph)
                {
                    var newNode = this.newGraph.GetNode(newNodeId);
                    if (newNode != null)
                    {
                        var oldNode = this.oldGraph.GetMatchingNode(newNode);
                        if (oldNode != null)
                            return oldNode.Id;
                    }
                    return GraphNodeId.Empty;
                } else if(this.oldGraph.GetNode(newNodeId) != null)
                {
                    return newNodeId;
                } else
                {
                    return GraphNodeId.Empty;
                }
            }
            return newNodeId;
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same original id can be listed twice
        /// under one combined node.
        /// </summary>
        internal void AddCollapsedNodes(GraphNodeId combinedNodeId, GraphNodeId nodeId)
        {
            List<GraphNodeId> nodes;
            if (!this.collapsedNodes.TryGetValue(combinedNodeId, out nodes))
            {
                nodes = new List<GraphNodeId>();
                this.collapsedNodes.Add(combinedNodeId, nodes);
            }
            nodes.Add(nodeId);
        }

        internal void AddCollapsedNodes(CombinedGraphNode<T> combinedNode, GraphNode<T> node)
        {
            AddCollapsedNodes(combinedNode.Id, node.Id);
        }

        /// <summary>
        /// Keeps the first origin; later calls for an already extracted id are ignored.
        /// </summary>
        internal void AddExtractedNodes(GraphNodeId extractedNodeId, GraphNodeId originId)
        {
            GraphNodeId tmp2;
            if (!this.extractedNodes.TryGetValue(extractedNodeId, out tmp2))
                this.extractedNodes.Add(extractedNodeId, originId);
        }

        internal void AddExtractedNodes(GraphNode<T> extractedNode, CombinedGraphNode<T> origin)
        {
            AddExtractedNodes(extractedNode.Id, origin.Id);
        }
        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        internal void RemoveExtractedNodes(GraphNodeId nodeId)
        {
            this.extractedNodes.Remove(nodeId);
        }
        internal void RemoveExtractedNodes( GraphNode<T> node)
        {
            this.extractedNodes.Remove(node.Id);
        }

        /// <summary>
        /// Records the pairing in both maps. Dictionary.Add throws if either id is already paired,
        /// so each old and each new id can be matched at most once. Without maps, only identity
        /// pairs are accepted.
        /// </summary>
        void AddMatchingNode(GraphNodeId newNodeId, GraphNodeId oldNodeId)
        {
            if(this.oldToNewId == null)
            {
                if(newNodeId != oldNodeId)
                    throw new System.InvalidOperationException("Node matching is not enabled");
            }
            else
            {
                this.oldToNewId.Add(oldNodeId, newNodeId);
                this.newToOldId.Add(newNodeId, oldNodeId);
            }
        }

        /// <summary>
        /// Builds the pairing in four passes whose order matters, since later passes read the
        /// matches made by earlier ones through GetNewNodeId and GetOldNodeId.
        /// </summary>
        private void UpdateMappings()
        {
            // Pass 1 matches each old collapsed node to the new collapsed node holding most of its
            // members.
            foreach (var collapsedNode in this.oldGraph.CollapsedNodes)
            {
                this.CollapsedOldNodesToNewNode(collapsedNode);
            }

            // Pass 2 gives each unmatched new collapsed node an old counterpart, then classifies
            // its members by where they lived before.
            foreach (var newCollapsedNode in this.newGraph.CollapsedNodes)
            {
                var newNodeId = newCollapsedNode.Id;
                if (this.GetOldNodeId(newCollapsedNode.Id).IsEmpty)
                {
                    this.NewCollapsedNodeToOldCombinedNode(newCollapsedNode);
                }
                foreach (var orgNodeId in newCollapsedNode.Nodes)
                {
                    var newNodeInDiffGraph = this.newGraph.RootGraph.GetNode(orgNodeId);
                    var oldNodeInDiffGraph = this.oldGraph.RootGraph.GetMatchingNode(newNodeInDiffGraph);

                    CombinedGraphNode<T> oldCombinedNodeForNode = null;

                    // A member absent from the old root graph may still have been inside an old
                    // dynamic node for its item id.
                    if (oldNodeInDiffGraph != null)
                        oldCombinedNodeForNode = this.oldGraph.GetCombinedNodeFor(oldNodeInDiffGraph, false);
                    else if (newNodeInDiffGraph is ItemGraphNode<T> itemNode) 
                        oldCombinedNodeForNode = this.oldGraph.GetDynamicNode(itemNode.ItemId);

                    if (oldCombinedNodeForNode != null)
                    {
                        var oldCombinedNodeId = oldCombinedNodeForNode != null ? this.GetNewNodeId(oldCombinedNodeForNode.Id) : GraphNodeId.Empty;
                        // The old combined node has a new counterpart under a different id, so
                        // this collapsed node is recorded as extracted from it, first origin
                        // winning.
                        if (!oldCombinedNodeId.IsEmpty)
                        {
                            if (oldCombinedNodeId != newNodeId)
                            {
                                AddExtractedNodes(newNodeId, oldCombinedNodeId);
                            }
                        }
                        else
                        {
                            // The old combined node has no new counterpart, so the member is
                            // recorded as collapsed into this node.
                            this.AddCollapsedNodes(newNodeId, orgNodeId);
                        }
                    }
                }
            }

            // Pass 3: members of an old collapsed node that exist in the new graph but belong to
            // no new combined node were extracted from it.
            foreach (CollapsedGraphNode<T> oldCollapsedNode in this.oldGraph.CollapsedNodes)
            {
                foreach (var orgNodeId in oldCollapsedNode.Nodes)
                {
                    var newOrgNodeId = this.GetNewNodeId(orgNodeId);
                    if (!newOrgNodeId.IsEmpty)
                    {
                        if (this.newGraph.GetCombinedNodeFor(newOrgNodeId).IsEmpty)
                        {
                            var orgOldOrgCombinedNodeId = this.oldGraph.GetCombinedNodeFor(orgNodeId);
                            var newOrgCombinedNodeId = this.GetNewNodeId(orgOldOrgCombinedNodeId);

                            // If the old combined node has no new counterpart yet, a fresh
                            // collapsed id is allocated in the new graph and paired with it, so
                            // the extracted member has an origin id to point to.
                            if(newOrgCombinedNodeId.IsEmpty)
                            {
                                newOrgCombinedNodeId = this.newGraph.AllocateCollapsedId();
                                AddMatchingNode(newOrgCombinedNodeId, orgOldOrgCombinedNodeId);
                            }

                            if(this.GetExtractedNodeOrigin(newOrgNodeId).IsEmpty)
                                AddExtractedNodes(newOrgNodeId, newOrgCombinedNodeId);
                        }
                    }
                }
            }

            // Pass 4: uncollapsed item nodes that are new since the old root graph but have a new
            // dynamic node are recorded as extracted from that node.
            foreach ( var itemNode in this.newGraph.RootGraph.ItemNodes)
            {
                if (!this.newGraph.IsCollapsed(itemNode) && !this.oldGraph.RootGraph.ContainsItemNode(itemNode.ItemId))
                {
                    DynamicGraphNode<T> newDynamicNode = this.newGraph.GetDynamicNode(itemNode.ItemId);
                    if (newDynamicNode != null)
                    {
                        if (this.GetExtractedNodeOrigin(itemNode.Id).IsEmpty)
                            this.AddExtractedNodes(itemNode.Id, newDynamicNode.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the old combined node holding the most counterparts of this node's members,
        /// counting only old combined nodes not yet matched. For example, members A, B and C with A
        /// and B in old X and C in old Y give X two votes and Y one, so X is matched. Ties keep the
        /// first candidate reached in dictionary order because the comparison is strict.
        /// </summary>
        CombinedGraphNode<T> NewCollapsedNodeToOldCombinedNode(CollapsedGraphNode<T> newCollapsedNode)
        {
            // The same graph object on both sides means ids are shared, so no voting is needed.
            if (this.oldGraph == this.newGraph)
                return (CombinedGraphNode<T>)this.oldGraph.GetNode(newCollapsedNode.Id);
            var oldId = this.GetOldNodeId(newCollapsedNode.Id);
            if (oldId.HasValue)
                return (CombinedGraphNode<T>)this.oldGraph.GetNode(oldId);

            Dictionary<CombinedGraphNode<T>, int> possibleMatches = new Dictionary<CombinedGraphNode<T>, int>();

            foreach (var id in newCollapsedNode.Nodes)
            {
                var node = this.newGraph.RootGraph.GetNode(id);
                var oldNodeInDiffGraph = this.oldGraph.RootGraph.GetMatchingNode(node);
                var oldCombinedNodeForNode = this.oldGraph.GetCombinedNodeFor(oldNodeInDiffGraph, false);
                if (oldCombinedNodeForNode != null)
                {
                    var newId = this.GetNewNodeId(oldCombinedNodeForNode.Id);
                    if (newId.IsEmpty)
                    {
                        possibleMatches.TryGetValue(oldCombinedNodeForNode, out var count);
                        possibleMatches[oldCombinedNodeForNode] = count + 1;
                    }
                }
            }


            CombinedGraphNode<T> bestMatch = null;

            int maxMatches = 0;
            foreach (var possibleMatch in possibleMatches)
            {
                if (possibleMatch.Value > maxMatches)
                {
                    bestMatch = possibleMatch.Key;
                    maxMatches = possibleMatch.Value;
                }
            }

            if (bestMatch != null)
                this.AddMatchingNode(newCollapsedNode.Id, bestMatch.Id);
            return bestMatch;
        }

        /// <summary>
        /// Reverse of NewCollapsedNodeToOldCombinedNode: votes over the old node's members for a
        /// new collapsed node not yet matched. Only old collapsed nodes are matched; any other
        /// combined node returns null.
        /// </summary>
        private CombinedGraphNode<T> CollapsedOldNodesToNewNode(CombinedGraphNode<T> oldCombinedNode)
        {
            if (this.oldGraph == this.newGraph)
                return (CombinedGraphNode<T>)this.newGraph.GetNode(oldCombinedNode.Id);
            var newId = this.GetNewNodeId(oldCombinedNode.Id);
            if (newId.HasValue)
                return (CombinedGraphNode<T>)this.newGraph.GetNode(newId);

            var oldCollapsedNode = oldCombinedNode as CollapsedGraphNode<T>;
            if (oldCollapsedNode != null)
            {
                Dictionary<CollapsedGraphNode<T>, int> possibleMatches = new Dictionary<CollapsedGraphNode<T>, int>();

                foreach (var id in oldCollapsedNode.Nodes)
                {
                    var node = this.oldGraph.RootGraph.GetNode(id);
                    var newNodeInDiffGraph = this.newGraph.RootGraph.GetMatchingNode(node);
                    // A new combined node that is not a collapsed node is skipped.
                    var newCombinedNodeForNode = this.newGraph.GetCombinedNodeFor(newNodeInDiffGraph, false) as CollapsedGraphNode<T>;
                    if (newCombinedNodeForNode != null)
                    {
                        var oldId = this.GetOldNodeId(newCombinedNodeForNode.Id);
                        if (oldId.IsEmpty)
                        {
                            possibleMatches.TryGetValue(newCombinedNodeForNode, out var count);
                            possibleMatches[newCombinedNodeForNode] = count + 1;
                        }
                    }
                }


                CollapsedGraphNode<T> bestMatch = null;

                int maxMatches = 0;
                foreach (var possibleMatch in possibleMatches)
                {
                    if (possibleMatch.Value > maxMatches)
                    {
                        bestMatch = possibleMatch.Key;
                        maxMatches = possibleMatch.Value;
                    }
                }

                if (bestMatch != null)
                    this.AddMatchingNode(bestMatch.Id, oldCombinedNode.Id);
                return bestMatch;
            }
            return null;
        }

        /// <summary>
        /// True only when both graphs are set, their collapsed contents and level agree, and no
        /// mapping or change was recorded; an instance built without graphs is never empty.
        /// </summary>
        public bool IsEmpty
        {
            get {
                return (
                    (this.oldGraph != null &&
                    this.newGraph != null) &&
                    (this.oldGraph.CollapsedContents == this.newGraph.CollapsedContents && this.oldGraph.CollapsedLevel == this.newGraph.CollapsedLevel) &&
                    this.newToOldId.Count == 0 &&
                    this.oldToNewId.Count == 0 &&
                    this.extractedNodes.Count == 0 &&
                    this.collapsedNodes.Count == 0 &&
                    this.layerChangesRemoved.Count == 0 &&
                    this.layerChangesAdded.Count == 0 );
            }
        }
    }
}
