/*
 * Provides shared graph logic over nodes and edges supplied by a subclass through the abstract
 * GetReferenceNodes, GetReferrerNodes, GetEdgeData and OriginItem members. GetReferences and
 * GetReferrers turn neighbour nodes into GraphEdge objects, and the walk methods run breadth-first
 * searches over referrers or references, asking a callback after each newly reached node whether
 * to follow it, skip it or stop. EnumRootPaths searches from OriginItem along referrer edges
 * flagged ShortestPath and yields each path that ends at a strong root node. GetShortestNodeLayers
 * uses WalkReferrers to group nodes by ShortestDistance, then folds and links those layers in
 * distance order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Base implementation of a root graph.
    /// </summary>
    /// <typeparam name="T">Implements IEquatable{T} to ensure better performance.</typeparam>
    public abstract class RootGraphBase<T> where T : IEquatable<T>
    {
        /// <summary>
        /// Builds one edge per referenced node with fromNode as source, fetching its data through
        /// GetEdgeData; the array is sized from Count, so the collection's Count must match what
        /// its enumeration yields.
        /// </summary>
        public ICollection<GraphEdge<T>> GetReferences(GraphNode<T> fromNode)
        {
            var toNodes = GetReferenceNodes(fromNode);

            var refs = new GraphEdge<T>[toNodes.Count];

            GraphEdgeKey<T> edgeKey;
            GraphEdgeData<T> edgeData;

            int index = 0;
            foreach (var node in toNodes)
            {
                edgeKey = new GraphEdgeKey<T>(fromNode, node);
                edgeData = GetEdgeData(edgeKey);

                refs[index++] = new GraphEdge<T>(edgeKey, edgeData);
            }

            return refs;
        }

        /// <summary>
        /// Passes ReferenceQuality.Reference as the required quality to the internal abstract
        /// overload.
        /// </summary>
        public ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode)
        {
            return GetReferenceNodes(fromNode, ReferenceQuality.Reference);
        }

        /// <summary>
        /// Mirror of GetReferences: each referrer becomes the source and toNode the target of the
        /// edge key, so edge data is looked up in the same direction as when walking references.
        /// </summary>
        public ICollection<GraphEdge<T>> GetReferrers(GraphNode<T> toNode)
        {
            var fromNodes = GetReferrerNodes(toNode);

            var refs = new GraphEdge<T>[fromNodes.Count];

            GraphEdgeKey<T> edgeKey;

            int index = 0;
            foreach (var node in fromNodes)
            {
                edgeKey = new GraphEdgeKey<T>(node, toNode);
                refs[index++] = new GraphEdge<T>(edgeKey, GetEdgeData(edgeKey));
            }

            return refs;
        }

        internal abstract ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode,
            ReferenceQuality requiredRefQuality);

        public abstract ICollection<GraphNode<T>> GetReferrerNodes(GraphNode<T> toNode);

        public abstract GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey);

        protected RootGraphBase()
        {
        }

        public abstract ItemGraphNode<T> OriginItem
        {
            get;
        }

        public abstract int MaxDepth
        {
            get;
        }

        /// <summary>
        /// Virtual hooks through which GetShortestNodeLayers adds and removes layer nodes, so a
        /// subclass can change how layers are filled; the base versions forward straight to the
        /// layer.
        /// </summary>
        internal virtual void AddShortestNode(ShortestNodeLayer<T> layer, GraphNode<T> node)
        {
            layer.AddNode(node);
        }

        internal virtual bool RemoveShortestStrongReference(ShortestNodeLayer<T> layer, GraphNode<T> node)
        {
            return layer.RemoveStrongReference(node);
        }


        internal ShortestNodeLayer<T>[] GetShortestNodeLayers()
        {
            var shortLayers = new Dictionary<int, ShortestNodeLayer<T>>();

            // Walks from the origin, the origin included, along ShortestPath referrer edges,
            // following every node and filing it under the layer for its ShortestDistance,
            // creating layers on first use.
            WalkReferrers(this.OriginItem, true, GraphElementType.ShortestPath,
                   delegate(GraphNode<T> node, GraphNode<T> referrerNode, IDictionary<GraphNode<T>, int> visitedNodes)
                   {
                       int dist = node.ShortestDistance;
                       ShortestNodeLayer<T> layer;
                       if (!shortLayers.TryGetValue(dist, out layer))
                       {
                           layer = new ShortestNodeLayer<T>(dist);
                           shortLayers.Add(dist, layer);
                       }

                       AddShortestNode(layer, node);

                       return ReferenceWalkerAction.Follow;
                   });

            var shortestNodeLayers = CreateShortestNodeLayerArray(shortLayers);
            bool changed = false;

            ShortestNodeLayer<T> prevLayer = null;
            // Each sorted layer is either kept and linked to the previous kept layer, or folded
            // into it when that layer has no item nodes. prevLayer is not advanced after a fold,
            // so a run of layers keeps folding into the same one while its ItemNodes stays empty.
            // Example: with layers at distances 0, 1 and 2 where layer 0 has no item nodes, layer
            // 1's nodes move into layer 0, and if layer 0 still has none, layer 2's do too,
            // leaving layer 0 linked to whatever follows.
            for (int i = 0; i < shortestNodeLayers.Length; i++)
            {
                var curLayer = shortestNodeLayers[i];
                var nextLayer = i + 1 < shortestNodeLayers.Length ? shortestNodeLayers[i + 1] : null;

                if (prevLayer != null && prevLayer.ItemNodes.Count == 0)
                {
                    // Remove layers following a layer with no item nodes and transfer all their nodes to the previous layer

                    int removeIndex = curLayer.MinShortestRootPathDistance;

                    // Iterates over an array copy of AllNodes so the loop is unaffected by what
                    // RemoveShortestStrongReference does to curLayer.
                    foreach (var node in GaltaVan.Internal.Collections.ArrayUtilities.ToArray<GraphNode<T>>(curLayer.AllNodes))
                    {
                        RemoveShortestStrongReference(curLayer, node);
                        AddShortestNode(prevLayer, node);
                    }

                    // The removal key is the layer's MinShortestRootPathDistance while layers were
                    // filed under ShortestDistance, so the two values must agree for the layer to
                    // leave the map.
                    shortLayers.Remove(removeIndex);
                    changed = true;
                    prevLayer.NextLayer = nextLayer;
                }
                else
                {
                    curLayer.PrevLayer = prevLayer;
                    curLayer.NextLayer = nextLayer;

                    prevLayer = curLayer;
                }
            }

            // The first array still holds the folded layers, so it is rebuilt from the map, which
            // now holds only the kept layers, and sorted again.
            if (changed)
            {
                // Resort the layers array if changed
                shortestNodeLayers = CreateShortestNodeLayerArray(shortLayers);
            }

            return shortestNodeLayers;
        }

        /// <summary>
        /// Array.Sort works in place, so the returned array a is the sorted one; shortestNodeLayers
        /// is the same reference.
        /// </summary>
        private static ShortestNodeLayer<T>[] CreateShortestNodeLayerArray(Dictionary<int, ShortestNodeLayer<T>> layerMap)
        {
            // Convert to array and sort by shortest distance
            ShortestNodeLayer<T>[] a = GaltaVan.Internal.Collections.ArrayUtilities.GetArray<ShortestNodeLayer<T>>(layerMap.Values);

            ShortestNodeLayer<T>[] shortestNodeLayers = a;
            Array.Sort<ShortestNodeLayer<T>>(shortestNodeLayers, LayerByDistanceComparison);
            return a;
        }

        public abstract ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers { get; }

        /// <summary>
        /// Breadth-first walk of all referring nodes.
        /// </summary>
        /// <param name="fromNode">Node to walk references from.</param>
        /// <param name="includeFromNode">If true the from node will be included in the walk.</param>
        /// <param name="callback">Callback delegate that is called for each node in the graph. </param>
        public virtual void WalkReferrers(GraphNode<T> fromNode, bool includeFromNode,
            GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            // Maps each reached node to its depth from fromNode, which is 0, and is passed to the
            // callback so it can read those depths.
            Dictionary<GraphNode<T>, int> visitedNodes = new Dictionary<GraphNode<T>, int>(100);

            Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>(1000);
            visitedNodes[fromNode] = 0;

            bool addedToQueue = true;
            // When the start node is reported too, Stop or StopAtDepth ends the walk at once, and
            // any action other than Follow leaves the queue empty, so no referrer is visited.
            if (includeFromNode)
            {
                var action = callback(fromNode, null, visitedNodes);

                if (action == ReferenceWalkerAction.Stop || action == ReferenceWalkerAction.StopAtDepth)
                    return;
                else
                    addedToQueue = action == ReferenceWalkerAction.Follow;
            }

            if (addedToQueue)
                queue.Enqueue(fromNode);

            int maxDepth = int.MaxValue;

            while (queue.Count > 0)
            {
                GraphNode<T> curNode = queue.Dequeue();

                int depth = visitedNodes[curNode];
                // StopAtDepth takes effect here: the queue holds nodes in nondecreasing depth, so
                // the remaining nodes at the current depth still report their referrers, and the
                // first node dequeued one level deeper ends the walk. Example: a StopAtDepth for a
                // depth-2 referrer sets maxDepth to 2; other depth-1 nodes still report depth-2
                // referrers, and the walk returns when a depth-2 node is dequeued.
                if (depth >= maxDepth)
                    return;

                var referrers = GetReferrers(curNode);

                foreach (var reference in referrers)
                {
                    var edgeType = reference.EdgeType;

                    // GraphElementType is used as flags: an edge is taken when it shares any bit
                    // with includeEdges.
                    if ((edgeType & includeEdges) != 0)
                    {
                        GraphNode<T> referrerNode = reference.FromNode;
                        if (!visitedNodes.ContainsKey(referrerNode))
                        {
                            visitedNodes[referrerNode] = depth + 1;

                            var action = callback(referrerNode, curNode, visitedNodes);

                            // Any action not handled by this switch leaves the node marked visited
                            // without enqueuing it.
                            switch (action)
                            {
                                case ReferenceWalkerAction.Follow:
                                    queue.Enqueue(referrerNode);
                                    break;

                                case ReferenceWalkerAction.NoFollowReference:
                                    // Unmarking the node lets it be reached again through another
                                    // referrer edge, with the callback asked once more.
                                    visitedNodes.Remove(referrerNode);
                                    break;

                                case ReferenceWalkerAction.Stop:
                                    return;

                                case ReferenceWalkerAction.StopAtDepth:
                                    maxDepth = depth + 1;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily runs a breadth-first search from the origin over referrer edges flagged
        /// ShortestPath, entering each node at most once through refMap. A strong root node ends
        /// its branch: its path is yielded and its referrers are not followed. Paths come out in
        /// nondecreasing length because the queue is first-in first-out. A null allowedNodes allows
        /// every node; otherwise nodes outside it are never entered, and if the origin is outside
        /// it nothing is yielded.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(ICollection<GraphNode<T>> allowedNodes)
        {
            var originNode = this.OriginItem;

            if (originNode != null)
            {
                var stack = new Queue<RootGraphNode<GraphNode<T>>>();
                var refMap = new Dictionary<GraphNode<T>, bool>();

                if (allowedNodes == null || allowedNodes.Contains(originNode))
                {
                    stack.Enqueue(new RootGraphNode<GraphNode<T>>(originNode, null));
                    refMap.Add(originNode, true);
                }

                while (stack.Count > 0)
                {
                    var curNode = stack.Dequeue();

                    if (curNode.Node.IsStrongRootNode)
                    {
                        yield return GetRootPath(curNode);
                    }
                    else
                    {
                        foreach (var refNode in GetReferrers(curNode.Node))
                        {
                            var newNode = refNode.FromNode;
                            if (!refMap.ContainsKey(newNode) && (refNode.EdgeType & GraphElementType.ShortestPath) != 0)
                            {
                                if (allowedNodes == null || allowedNodes.Contains(newNode))
                                {
                                    refMap.Add(newNode, true);
                                    stack.Enqueue(new RootGraphNode<GraphNode<T>>(newNode, curNode));
                                }
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<RootGraphPath<T>> EnumRootPaths()
        {
            // A bare null would bind to the more specific IList partialPath overload, so the cast
            // selects the allowedNodes overload, where null means no restriction.
            return EnumRootPaths((ICollection<GraphNode<T>>)null);
        }

        /// <summary>
        /// The path must begin with partialPath: a node at depth d continues only if it is
        /// partialPath[d], and past the end of partialPath every node matches. A strong root is
        /// yielded only once its depth reaches partialPath.Count, so strong roots inside the prefix
        /// are searched through. Example: with partialPath {origin, A}, all of the origin's
        /// ShortestPath referrers are queued at depth 1 but only A is expanded, and every referrer
        /// of A at depth 2 matches.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(IList<GraphNode<T>> partialPath)
        {
            var originNode = this.OriginItem;

            if (originNode != null)
            {
                var stack = new Queue<RootGraphInstanceNode<GraphNode<T>>>();
                var refMap = new Dictionary<GraphNode<T>, bool>();

                // Only continue from the origin node if the partial path matches the origin node.

                stack.Enqueue(new RootGraphInstanceNode<GraphNode<T>>(originNode, null, 0));
                refMap.Add(originNode, true);

                while (stack.Count > 0)
                {
                    var curNode = stack.Dequeue();

                    int depth = curNode.Depth;
                    bool matches = false;
                    if (depth < partialPath.Count)
                    {
                        // Matching is by reference identity, not by IEquatable equality.
                        matches = object.ReferenceEquals(partialPath[depth], curNode.Node);
                    } else
                    {
                        matches = true;
                    }

                    if (matches)
                    {
                        if (curNode.Node.IsStrongRootNode && depth >= partialPath.Count)
                        {
                            yield return GetRootPath(curNode);
                        }
                        else
                        {
                            foreach (var refNode in GetReferrers(curNode.Node))
                            {
                                var newNode = refNode.FromNode;
                                if (!refMap.ContainsKey(newNode) && (refNode.EdgeType & GraphElementType.ShortestPath) != 0)
                                {
                                    refMap.Add(newNode, true);
                                    stack.Enqueue(new RootGraphInstanceNode<GraphNode<T>>(newNode, curNode, depth + 1));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows ParentNode links from the strong root back to the origin, whose parent is null,
        /// then reverses the list so the path starts at the origin and ends at the root.
        /// </summary>
        private RootGraphPath<T> GetRootPath(RootGraphNode<GraphNode<T>> curNode)
        {
            var rootPath = new List<GraphNode<T>>();
            RootGraphNode<GraphNode<T>> parentNode;
            while (curNode != null)
            {
                rootPath.Add(curNode.Node);

                parentNode = curNode.ParentNode;

                curNode = parentNode;
            }

            rootPath.Reverse();

            return new RootGraphPath<T>(rootPath);
        }

        /// <summary>
        /// Breadth-first walk of all target nodes from the specified source node.
        /// </summary>
        /// <param name="fromNode">Node to walk references from.</param>
        /// <param name="includeFromNode">If true the from node will be included in the walk.</param>
        /// <param name="callback">Callback delegate that is called for each node in the graph. </param>
        public void WalkReferences(GraphNode<T> fromNode, bool includeFromNode,
            GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            WalkReferences(fromNode, includeFromNode, ReferenceQuality.Reference, includeEdges, callback);
        }

        /// <summary>
        /// Same breadth-first scheme as WalkReferrers but forward along GetReferenceNodes edges of
        /// the given quality, fetching each edge type from GetEdgeData. The switch has no
        /// NoFollowReference case, so that action keeps the node visited and unfollowed; for the
        /// start node only Stop returns directly, while StopAtDepth just keeps it out of the queue.
        /// </summary>
        internal virtual void WalkReferences(GraphNode<T> fromNode, bool includeFromNode,
            ReferenceQuality minRequiredQuality, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            Dictionary<GraphNode<T>, int> visitedNodes = new Dictionary<GraphNode<T>, int>(100);

            Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>(1000);
            visitedNodes[fromNode] = 0;

            bool addedToQueue = true;
            if (includeFromNode)
            {
                var action = callback(fromNode, null, visitedNodes);

                if (action == ReferenceWalkerAction.Stop)
                    return;
                else
                    addedToQueue = action == ReferenceWalkerAction.Follow;
            }

            if (addedToQueue)
                queue.Enqueue(fromNode);

            int maxDepth = int.MaxValue;

            while (queue.Count > 0)
            {
                GraphNode<T> curNode = queue.Dequeue();

                int depth = visitedNodes[curNode];
                if (depth >= maxDepth)
                    return;

                var referencedNodes = GetReferenceNodes(curNode, minRequiredQuality);

                foreach (var refNode in referencedNodes)
                {
                    // Edge data is looked up with curNode as source, the same direction
                    // GetReferences uses.
                    var edgeType = GetEdgeData(new GraphEdgeKey<T>(curNode, refNode)).EdgeType;

                    if ((edgeType & includeEdges) != 0 && !visitedNodes.ContainsKey(refNode))
                    {
                        visitedNodes.Add(refNode, depth + 1);

                        var action = callback(refNode, curNode, visitedNodes);

                        switch (action)
                        {
                            case ReferenceWalkerAction.Follow:
                                queue.Enqueue(refNode);
                                break;

                            case ReferenceWalkerAction.Stop:
                                return;

                            case ReferenceWalkerAction.StopAtDepth:
                                maxDepth = depth + 1;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Multi-source version: every distinct start node gets depth 0 and, when includeFromNode
        /// is set, its callback before any edge is expanded; a repeated start node is skipped, and
        /// a Stop from any start callback ends the walk before the search begins.
        /// </summary>
        internal virtual void WalkReferences(IEnumerable<GraphNode<T>> nodes, bool includeFromNode,
             ReferenceQuality minRequiredQuality, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (nodes == null)
                return;

            Dictionary<GraphNode<T>, int> visitedNodes = new Dictionary<GraphNode<T>, int>(100);

            Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>(1000);
            foreach (var node in nodes)
            {
                if (!visitedNodes.ContainsKey(node))
                {
                    visitedNodes[node] = 0;

                    bool addedToQueue = true;
                    if (includeFromNode)
                    {
                        var action = callback(node, null, visitedNodes);

                        if (action == ReferenceWalkerAction.Stop)
                            return;
                        else
                            addedToQueue = action == ReferenceWalkerAction.Follow;
                    }

                    if (addedToQueue)
                      queue.Enqueue(node);
                }
            }

            // From here on the search matches the single-start walk, with all start nodes sharing
            // one visited map.
            int maxDepth = int.MaxValue;

            while (queue.Count > 0)
            {
                GraphNode<T> curNode = queue.Dequeue();

                int depth = visitedNodes[curNode];
                if (depth >= maxDepth)
                    return;

                var referencedNodes = GetReferenceNodes(curNode, minRequiredQuality);

                foreach (var refNode in referencedNodes)
                {
                    var edgeType = GetEdgeData(new GraphEdgeKey<T>(curNode, refNode)).EdgeType;

                    if ((edgeType & includeEdges) != 0 && !visitedNodes.ContainsKey(refNode))
                    {
                        visitedNodes.Add(refNode, depth + 1);

                        var action = callback(refNode, curNode, visitedNodes);

                        switch (action)
                        {
                            case ReferenceWalkerAction.Follow:
                                queue.Enqueue(refNode);
                                break;


                            case ReferenceWalkerAction.Stop:
                                return;

                            case ReferenceWalkerAction.StopAtDepth:
                                maxDepth = depth + 1;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A link in the search tree built by EnumRootPaths: each entry points back to the entry it
        /// was reached from, the origin's entry having a null parent, and GetRootPath follows these
        /// links to rebuild a path.
        /// </summary>
        private class RootGraphNode<TNode>
        {
            internal TNode Node;
            internal RootGraphNode<TNode> ParentNode;

            internal RootGraphNode(TNode node, RootGraphNode<TNode> parentNode)
            {
                Node = node;
                ParentNode = parentNode;
            }
        }

        /// <summary>
        /// Adds the distance from the origin, which EnumRootPaths uses to index partialPath.
        /// </summary>
        private class RootGraphInstanceNode<TNode> : RootGraphNode<TNode>
        {
            internal int Depth;

            internal RootGraphInstanceNode(TNode node, RootGraphNode<TNode> parentNode, int depth)
                : base(node, parentNode)
            {
                this.Depth = depth;
            }
        }

        /// <summary>
        /// Merges the flags of two edges: ShortestPath is always dropped from the result, and when
        /// both inputs agree on the bits 8 and 256 and at least one is Weak, the result is Weak
        /// only if both are. Example: a Weak edge combined with a strong edge having the same 8 and
        /// 256 bits yields a type without Weak; when those bits differ, Weak from either side is
        /// kept.
        /// </summary>
        internal static GraphElementType CombineEdgeTypes(GraphElementType edgeType1, GraphElementType edgeType2)
        {
            GraphElementType combinedTypes = edgeType1 | edgeType2;

            if ((combinedTypes & GraphElementType.ShortestPath) != 0)
            {
                // The combined edge may no longer be a strictly shortest path from root to target node.
                combinedTypes = combinedTypes & ~GraphElementType.ShortestPath;
            }

            if (((int)edgeType1 & 8) == ((int)edgeType2 & 8) &&
                ((int)edgeType1 & 256) == ((int)edgeType2 & 256) &&
                (combinedTypes & GraphElementType.Weak) != 0)
            {
                if ((edgeType1 & GraphElementType.Weak) == 0 || (edgeType2 & GraphElementType.Weak) == 0)
                {
                    // If one of the types is strong, the pair is marked as strong.
                    combinedTypes = combinedTypes & ~GraphElementType.Weak;
                }
            }

            return combinedTypes;
        }

        /// <summary>
        /// Orders layers by ascending MinShortestRootPathDistance for Array.Sort.
        /// </summary>
        private static int LayerByDistanceComparison(ShortestNodeLayer<T> layer1, ShortestNodeLayer<T> layer2)
        {
            return layer1.MinShortestRootPathDistance.CompareTo(layer2.MinShortestRootPathDistance);
        }
    }
}
