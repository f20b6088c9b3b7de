using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// <para>
    /// A graph representation of an object tree, that can be traversed both in
    /// forward and backward direction, with identification of paths between
    /// item objects and root nodes.
    /// </para>
    /// <para>
    /// This is the base class for RootGraph&lt;T&gt; and MutableRootGraph&lt;T&gt;.
    /// </para>
    /// </summary>
    /// <typeparam name="T">The type of the Value stored in the graph.</typeparam>
    public abstract class RootGraphBase<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Slot 0 holds null from the start, so an index of 0 never maps to a node and
        /// GetNodeFromIndex(0) returns null.
        /// </summary>
        private readonly List<GraphNode<T>> nodeIndices = new List<GraphNode<T>>() { null };

        private RootGraphBase<T> cloneSource;

        /// <summary>
        /// Gets the type of elements the graph contains.
        /// </summary>
        private GraphElementType contents;

        /// <summary>
        /// Allocates the indices of the nodes in the graph; removed nodes' indices are not
        /// released, since clones share the allocator.
        /// </summary>
        private IndexAllocator indexAllocator;

        private bool isFrozen;

        /// <summary>
        /// Default constructor. Creates an empty graph.
        /// </summary>
        protected RootGraphBase()
        {
            this.indexAllocator = new IndexAllocator();
        }

        /// <summary>
        /// Clone constructor. Creates a shallow copy of the Value graph other.
        /// The Value graph other should be frozen to allow safe copying of the Value graph. Changes to this
        /// graph will not be reflected in the other graph and vice versa.
        /// </summary>
        /// <param name="other">The Value RootGraph to clone non-recursively.</param>
        /// <exception cref="InvalidOperationException">Occurs if the Value graph other isn't frozen.</exception>
        protected RootGraphBase(RootGraphBase<T> other)
        {
            // Cloning is only allowed from a frozen source, because the node list and the
            // allocator are shared with it.
            if (!other.IsFrozen)
                throw new InvalidOperationException("Can only clone frozen graphs");

            this.cloneSource = other;

            // Values are frozen so we can reuse them
            this.nodeIndices = new List<GraphNode<T>>(other.nodeIndices);

            this.contents = other.contents;

            // The allocator is shared with the source graph rather than copied, so the ids that
            // either graph hands out never collide.
            this.indexAllocator = other.indexAllocator;
        }

        /// <summary>
        /// <para>
        /// Returns whether this graph is frozen or not.
        /// </para>
        /// <para>
        /// Frozen graphs cannot be changed and nodes added to them will result in an exception.
        /// </para>
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                return this.isFrozen;
            }
            private set
            {
                this.isFrozen = value;
            }
        }

        /// <summary>
        /// <para>
        /// Gets the contents of graph, i.e. which types of elements can be
        /// added to this graph.
        /// </para>
        /// </summary>
        public GraphElementType Contents
        {
            get
            {
                return this.contents;
            }
        }

        public RootGraphBase<T> CloneSource
        {
            get
            {
                return this.cloneSource;
            }
        }

        /// <summary>
        /// Enumerates all nodes in the current graph.
        /// </summary>
        public abstract IEnumerable<GraphNode<T>> AllNodes { get; }

        public abstract int MaxDepth { get; }

        public abstract ItemGraphNode<T> OriginItem { get; }

        public abstract ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers { get; }

        /// <summary>
        /// Freezes the graph so that new nodes cannot be created.
        /// </summary>
        public virtual void Freeze()
        {
            if (!this.IsFrozen)
            {
                // The flag is set before the nodes are frozen, so any modification attempted from
                // here on fails in CheckMutable.
                this.IsFrozen = true;
                // Discard the source graph to avoid reference counting problems.
                this.cloneSource = null;

                // Optimize caches
                foreach (GraphNode<T> node in this.nodeIndices)
                {
                    // Slot 0 and the slots of removed nodes hold null, so those are skipped.
                    if(node != null)
                        node.FreezeContents();
                }
            }
        }

        /// <summary>
        /// <para>
        /// Enumerates all paths from the graph to a root nodes.
        /// </para>
        /// </summary>
        /// <param name="allowedNodes">If non-null only nodes in this collection will be considered.
        /// If null the paths will be searched for in all nodes.</param>
        /// <returns>An enumeration of all paths.</returns>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(ICollection<GraphNode<T>> allowedNodes)
        {
            // With no origin item there is nothing to search from, and the enumeration yields
            // nothing.
            if (OriginItem != null)
            {
                GraphNode<T> startNode = OriginItem;

                Queue<PathNode> pathQueue = new Queue<PathNode>();
                Dictionary<GraphNode<T>, bool> visitedNodeSet = new Dictionary<GraphNode<T>, bool>();

                // If the origin is excluded by allowedNodes, the queue stays empty and no paths
                // are produced.
                if (allowedNodes == null || allowedNodes.Contains(startNode))
                {
                    pathQueue.Enqueue(new PathNode(startNode, null));
                    // Each node is marked when it is queued, not when it is dequeued. So a node
                    // enters the queue at most once, and each node appears in at most one reported
                    // path, namely the one found first.
                    visitedNodeSet.Add(startNode, true);// We don't search nodes that are allready in a path, to prevent getting into an ecternal loop
                }

                while (pathQueue.Count > 0)
                {
                    PathNode dequeuedNode = pathQueue.Dequeue();

                    // The search stops at a strong root and does not look past it for longer paths
                    // through that root. Because the search is breadth first, paths come out in
                    // order of length.
                    if (dequeuedNode.GraphNode.IsStrongRootNode)
                    {
                        RootGraphPath<T> rtPath = this.CreateRootGraphPath(dequeuedNode);
                        yield return rtPath;
                        continue;
                    }

                    ICollection<GraphEdge<T>> refs = this.GetReferrers(dequeuedNode.GraphNode);

                    // Add referees to queue
                    foreach (GraphEdge<T> edge in refs)
                    {
                        GraphNode<T> referringNode = edge.FromNode;
                        // Only edges that carry the Reference flag are followed. Edges of other
                        // kinds are ignored even when the node has not been visited.
                        if (!visitedNodeSet.ContainsKey(referringNode) &&
                            (edge.EdgeType & GraphElementType.Reference) != 0 &&
                            (allowedNodes == null || allowedNodes.Contains(referringNode)))
                        {
                            visitedNodeSet.Add(referringNode, true);
                            pathQueue.Enqueue(new PathNode(referringNode, dequeuedNode));
                        }

                    }
                }
            }
        }

        public IEnumerable<RootGraphPath<T>> EnumRootPaths()
        {
            // The cast selects the ICollection overload. Without it, a bare null would be
            // ambiguous with the IList overload.
            return this.EnumRootPaths((ICollection<GraphNode<T>>)null);
        }

        /// <summary>
        /// Finds root paths whose first nodes match partialPath element by element, compared by
        /// reference. For example, with a partialPath of [A, B], the search goes past depth 0 only
        /// if node 0 is A, and past depth 1 only if node 1 is B. From depth 2 on, any referrer is
        /// allowed.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(IList<GraphNode<T>> partialPath)
        {
            if (this.OriginItem != null)
            {
                GraphNode<T> startNode = this.OriginItem;

                Queue<PathNodeWithIndex> pathQueue = new Queue<PathNodeWithIndex>();
                Dictionary<GraphNode<T>, bool> visitedNodeSet = new Dictionary<GraphNode<T>, bool>();

                // partialPath must not be null, because its Count is read for every dequeued node.
                pathQueue.Enqueue(new PathNodeWithIndex(startNode, null, 0));
                // A node that does not match is still marked as visited. As a result, it cannot be
                // reached again through some other branch at a later depth.
                visitedNodeSet.Add(startNode, true); // We don't search nodes that are allready in a path, to prevent getting into an infinite loop

                while (pathQueue.Count > 0)
                {
                    bool atUnknownBranch = false;
                    PathNodeWithIndex dequeuedNode = pathQueue.Dequeue();
                    int pathIndex = dequeuedNode.PathIndex;
                    // A node at depth pathIndex is expanded only if it is the same object as
                    // partialPath[pathIndex]. Once the search is deeper than the partial path,
                    // every node is expanded.
                    if (pathIndex < partialPath.Count)
                    {
                        if (object.ReferenceEquals(partialPath[pathIndex], dequeuedNode.GraphNode))
                        {
                            atUnknownBranch = true;
                        }
                    }
                    else
                    {
                        atUnknownBranch = true;
                    }

                    if (atUnknownBranch)
                    {
                        // A root is reported only once the whole partial path has been matched. A
                        // root that is reached earlier is expanded like any other node instead.
                        if (pathIndex >= partialPath.Count && dequeuedNode.GraphNode.IsStrongRootNode)
                        {
                            RootGraphPath<T> rtPath = this.CreateRootGraphPath(dequeuedNode);
                            yield return rtPath;
                            continue;
                        }

                        ICollection<GraphEdge<T>> refs = this.GetReferrers(dequeuedNode.GraphNode);

                        // Add referees to queue
                        foreach (GraphEdge<T> edge in refs)
                        {
                            GraphNode<T> referringNode = edge.FromNode;
                            if (!visitedNodeSet.ContainsKey(referringNode) &&
                                (edge.EdgeType & GraphElementType.Reference) != 0)
                            {
                                visitedNodeSet.Add(referringNode, true);
                                pathQueue.Enqueue(new PathNodeWithIndex(referringNode, dequeuedNode, pathIndex + 1));
                            }

                        }
                    }
                }
            }
        }

        public ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode)
        {
            return this.GetRefNodes(fromNode, OutgoingVertexTraversal.Default);
        }

        public ICollection<GraphEdge<T>> GetReferences(GraphNode<T> fromNode)
        {
            ICollection<GraphNodeId> references = this.GetOutgoingRefIds(fromNode, OutgoingVertexTraversal.Default);

            // The array is sized from the id collection, so that collection must list each target
            // only once and must not change during the loop.
            GraphEdge<T>[] edges = new GraphEdge<T>[references.Count];

            int index = 0;
            foreach (GraphNodeId nodeId in references)
            {
                GraphNode<T> toNode = GetNode(nodeId);

                var edgeKey = new GraphEdgeKey<T>(fromNode, toNode);
                GraphEdgeData<T> edgeData = GetEdgeData(edgeKey);
                edges[index++] = new GraphEdge<T>(fromNode, toNode, edgeData);
            }

            return edges;
        }

        public ICollection<GraphEdge<T>> GetReferrers(GraphNode<T> toNode)
        {
            ICollection<GraphNodeId> referrers = this.GetReferrerNodesIds(toNode);

            GraphEdge<T>[] edges = new GraphEdge<T>[referrers.Count];

            int index = 0;
            foreach (GraphNodeId referrerId in referrers)
            {
                GraphNode<T> referrer = this.GetNode(referrerId);

                var edgeKey = new GraphEdgeKey<T>(referrer, toNode);
                // Must add different edge objects, since *both* could be added when converting an undirected cyclic references into a directed graph
                edges[index++] = new GraphEdge<T>(referrer, toNode, this.GetEdgeData(edgeKey));
            }

            return edges;
        }

        public abstract GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey);

        public abstract ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> toNode);

        internal abstract ICollection<GraphNodeId> GetOutgoingRefIds(GraphNode<T> fromNode, OutgoingVertexTraversal traversal);

        public void WalkReferences(GraphNode<T> fromNode,
            bool includeFromNode,
            GraphElementType includeEdges,
            GraphWalkerCallback<T> callback)
        {
            this.WalkReferences(fromNode,
                includeFromNode,
                OutgoingVertexTraversal.Default,
                includeEdges,
                callback);
        }

        public virtual void WalkReferrers(GraphNode<T> fromNode,
            bool includeFromNode,
            GraphElementType includeEdges,
            GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            // Depth per node, starting at 0 for fromNode. The callback receives this same
            // dictionary, so it can read how deep each node was found.
            Dictionary<GraphNode<T>, int> visitedNodeSet = new Dictionary<GraphNode<T>, int>(100); // null value as node could be poorly implemented
            Queue<GraphNode<T>> pathQueue = new Queue<GraphNode<T>>(1000); // Breadt first search

            visitedNodeSet.Add(fromNode, 0);
            bool follow = true;

            ReferenceWalkerAction action;
            if (includeFromNode)
            {
                action = callback(fromNode, null, visitedNodeSet);

                // StopAtDepth on the start node ends the walk at once here, while the
                // WalkReferences overloads go on in that case.
                if (action == ReferenceWalkerAction.Stop || action == ReferenceWalkerAction.StopAtDepth)
                    return;

                follow = (action == ReferenceWalkerAction.Follow);
            }

            if (follow)
                pathQueue.Enqueue(fromNode);

            int stopAtDepth = Int32.MaxValue;

            while (pathQueue.Count > 0)
            {
                GraphNode<T> dequeuedNode = pathQueue.Dequeue();
                // Every queued node was given a depth before it was enqueued, so this lookup
                // cannot fail.
                int dequeuedNodeDepth = visitedNodeSet[dequeuedNode];

                // Once StopAtDepth has been returned, nodes at that depth still get their
                // callbacks, but the walk ends before any of their referrers are visited.
                if (dequeuedNodeDepth >= stopAtDepth)
                    return;

                ICollection<GraphEdge<T>> refs = this.GetReferrers(dequeuedNode);

                // Add referees to queue
                foreach (GraphEdge<T> edge in refs)
                {
                    GraphElementType edgeType = edge.EdgeType;
                    if ((edgeType & includeEdges) != 0)
                    {
                        GraphNode<T> referringNode = edge.FromNode;
                        if (!visitedNodeSet.ContainsKey(referringNode))
                        {
                            // The depth is recorded before the callback, so the callback already
                            // sees the node's depth in the dictionary.
                            visitedNodeSet[referringNode] = dequeuedNodeDepth + 1;

                            action = callback(referringNode, dequeuedNode, visitedNodeSet);

                            switch (action)
                            {
                                case ReferenceWalkerAction.Follow:
                                    pathQueue.Enqueue(referringNode);
                                    break;
                                case ReferenceWalkerAction.NoFollowReference:
                                    // The node is removed from the visited set, so it can be
                                    // reached again through another referrer and passed to the
                                    // callback again.
                                    visitedNodeSet.Remove(referringNode);
                                    break;
                                case ReferenceWalkerAction.Stop:
                                    return;
                                case ReferenceWalkerAction.StopAtDepth:
                                    // Neighbours of the current node keep being reported, and the
                                    // rest of the current level is processed. Stopping happens
                                    // only when a node at the new limit is dequeued.
                                    stopAtDepth = dequeuedNodeDepth + 1;
                                    break;
                            }
                        }
                    }

                }
            }
        }

        internal static GraphElementType AddGraphElementTypes(GraphElementType first, GraphElementType second)
        {
            GraphElementType merged = first | second;

            // Weak wins. If either input is weak, the merged value loses the strong flag. For
            // example, Strong | Weak gives Weak.
            if ((merged & GraphElementType.WeakReference) != 0)
                merged = merged & ~GraphElementType.StrongReference;

            // SharedEdge survives only when both inputs have it, or when the two inputs differ in
            // their Undirected or Directional flags. When both flags match on each side and only
            // one input is shared, SharedEdge is cleared.
            if ((first & GraphElementType.Undirected) == (second & GraphElementType.Undirected) &&
                (first & GraphElementType.Directional) == (second & GraphElementType.Directional) &&
                (merged & GraphElementType.SharedEdge) != 0)
            {
                if ((first & GraphElementType.SharedEdge) == 0 || (second & GraphElementType.SharedEdge) == 0)
                    merged = merged & ~GraphElementType.SharedEdge;
            }

            return merged;
        }

        internal void CheckMutable()
        {
            if (this.IsFrozen)
                throw new InvalidOperationException("Cannot modify a frozen graph");
        }

        internal void AddToContents(GraphElementType gl)
        {
            this.CheckMutable();
            // Contents only ever gains flags. Element types are never removed from it.
            this.contents = this.contents | gl;
        }



        internal virtual void AddItemGraphNodeLayer(ShortestNodeLayer<T> shortestNodeLayer, GraphNode<T> node)
        {
            shortestNodeLayer.Add(node);
        }

        internal ShortestNodeLayer<T>[] UpdateShortestDistances()
        {
            Dictionary<int, ShortestNodeLayer<T>> nodeLayers = new Dictionary<int, ShortestNodeLayer<T>>();

            bool removed = false;

            foreach (var node in this.AllNodes)
            {
                // Only item nodes are put into layers. Other node types do not appear in any
                // layer.
                if ((node.NodeType & GraphElementType.ItemNode) != 0)
                {
                    int distance = node.ShortestDistance;
                    ShortestNodeLayer<T> layer;
                    if (!nodeLayers.TryGetValue(distance, out layer))
                    {
                        layer = new ShortestNodeLayer<T>(distance);
                        nodeLayers.Add(distance, layer);
                    }

                    this.AddItemGraphNodeLayer(layer, node);
                }
            }

            // Create list of layers, ordered by distance
            ShortestNodeLayer<T>[] sortedLayers = CreateSortedLayers(nodeLayers);

            // Update node links, remove layer if it's empty
            ShortestNodeLayer<T> prevLayer = null;
            for (int i = 0; i < sortedLayers.Length; i++)
            {
                ShortestNodeLayer<T> curLayer = sortedLayers[i];
                ShortestNodeLayer<T> nextLayer = i + 1 < sortedLayers.Length ? sortedLayers[i + 1] : null;

                // This looks at the previous layer, not the current one. When the layer kept
                // before this one has no item nodes, the nodes of this layer are moved into it.
                // For example, if layer 2 is empty, layer 3's nodes go into layer 2.
                if (prevLayer != null && prevLayer.ItemNodes.Count == 0)
                {                   
                    // Empty layer and not tha first, move nodes to the previous layer
                    int curMinDist = curLayer.MinShortestRootPathDistance;
                    // ToArray takes a snapshot first, because removing nodes changes
                    // curLayer.AllNodes during the loop.
                    foreach (GraphNode<T> n in curLayer.AllNodes.ToArray())
                    {
                        this.RemoveItemGraphNodeLayer(curLayer, n);
                        this.AddItemGraphNodeLayer(prevLayer, n);
                    }

                    // The layer is removed by its MinShortestRootPathDistance value. This assumes
                    // that value is the same as the ShortestDistance key it was stored under.
                    nodeLayers.Remove(curMinDist);
                    removed = true;
                    // prevLayer stays the same, so if several layers in a row are merged into it,
                    // its NextLayer ends up pointing past all of them.
                    prevLayer.NextLayer = nextLayer;
                }
                else
                {
                    curLayer.PrevLayer = prevLayer;
                    curLayer.NextLayer = nextLayer;
                    prevLayer = curLayer;
                }
            }

            // The layers are sorted again so that LayerIndex values have no gaps after a merge.
            if (removed) // Update sorted layers
                sortedLayers = CreateSortedLayers(nodeLayers);

            return sortedLayers;
        }

        /// <summary>
        /// Gets the node with the specified id, or null if there's no node with the specified id in this graph.
        /// </summary>
        /// <param name="graphNodeId">The id of the node to get.</param>
        /// <returns>The node with the specified id, or null if there's no node with the specified id in this graph.</returns>
        public virtual GraphNode<T> GetNode(GraphNodeId graphNodeId)
        {
            int index = graphNodeId.GetReferenceIndex();
            return this.GetNodeFromIndex(index);
        }

        protected GraphNode<T> GetNodeFromIndex(int index)
        {
            // An index past the end of the list means the node is unknown and null is returned. A
            // negative index is not guarded against.
            if (index < this.nodeIndices.Count)
                return this.nodeIndices[index];
            else
                return null;
        }

        internal GraphNode<T> GetNodeMutable(GraphNodeId nodeId)
        {
            this.CheckMutable();
            // The node found here may be frozen and shared with a clone source. In that case it is
            // cloned and registered under the same id, so the copy replaces the shared node in
            // this graph only.
            GraphNode<T> node = this.nodeIndices[this.GetNodeIndexFromId(nodeId)];

            // A frozen node is never changed in place. The caller always gets a node owned by this
            // graph.
            if (node.IsFrozen)
            {
                node = this.Clone(node);
                this.NodeAdded(node);
            }

            return node;
        }

        internal virtual GraphNode<T> Clone(GraphNode<T> src)
        {
            return src.Clone();
        }

        internal ICollection<GraphNode<T>> GetRefNodes(GraphNode<T> fromNode, OutgoingVertexTraversal traversal)
        {
            ICollection<GraphNodeId> references = this.GetOutgoingRefIds(fromNode, traversal);

            GraphNode<T>[] nodes = new GraphNode<T>[references.Count];

            int index = 0;
            foreach (GraphNodeId nodeId in references)
            {
                nodes[index++] = GetNode(nodeId);
            }

            return nodes;
        }

        internal virtual bool RemoveItemGraphNodeLayer(ShortestNodeLayer<T> shortestNodeLayer, GraphNode<T> node)
        {
            return shortestNodeLayer.Remove(node);
        }

        /// <summary>
        /// Walks through references acording to parameters.
        /// </summary>
        /// <param name="fromNode">The node that the walk should start from.</param>
        /// <param name="includeFromNode">If true, the from node is also included in the walk and passed to the callback method, otherwise, the from node is not passed to the callback method.</param>
        /// <param name="traversal">This determines whick types of references (strong, weak, both) should be followed.</param>
        /// <param name="includeEdges">Determines whics types of edges (strong, weak, or undirected, strong or weak) that should be walked.</param>
        internal virtual void WalkReferences(GraphNode<T> fromNode,
            bool includeFromNode,
            OutgoingVertexTraversal traversal,
            GraphElementType includeEdges,
            GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            Dictionary<GraphNode<T>, int> visitedNodeSet = new Dictionary<GraphNode<T>, int>(100); // null value as node could be poorly implemented
            Queue<GraphNode<T>> pathQueue = new Queue<GraphNode<T>>(1000); // Breadt first search

            visitedNodeSet.Add(fromNode, 0);
            bool follow = true;

            ReferenceWalkerAction action;
            if (includeFromNode)
            {
                action = callback(fromNode, null, visitedNodeSet);

                // Only Stop ends the walk at the start node. Any other action other than Follow
                // leaves the start node unexpanded.
                if (action == ReferenceWalkerAction.Stop)
                    return;

                follow = (action == ReferenceWalkerAction.Follow);
            }

            if (follow)
                pathQueue.Enqueue(fromNode);

            int stopAtDepth = Int32.MaxValue;

            while (pathQueue.Count > 0)
            {
                GraphNode<T> dequeuedNode = pathQueue.Dequeue();
                int dequeuedNodeDepth = visitedNodeSet[dequeuedNode];

                if (dequeuedNodeDepth >= stopAtDepth)
                    return;

                ICollection<GraphNode<T>> refs = this.GetRefNodes(dequeuedNode, traversal);

                // Add referees to queue
                foreach (GraphNode<T> referee in refs)
                {
                    GraphEdgeData<T> edgeData = this.GetEdgeData(new GraphEdgeKey<T>(dequeuedNode, referee));
                    GraphElementType edgeType = edgeData.EdgeType;
                    if ((edgeType & includeEdges) != 0 &&
                        !visitedNodeSet.ContainsKey(referee))
                    {
                        // A node that is skipped here, because of an edge type filter, can still
                        // be visited later through another edge that passes the filter.
                        visitedNodeSet.Add(referee, dequeuedNodeDepth + 1);

                        action = callback(referee, dequeuedNode, visitedNodeSet);

                        switch (action)
                        {
                            case ReferenceWalkerAction.Follow:
                                pathQueue.Enqueue(referee);
                                break;
                            case ReferenceWalkerAction.Stop:
                                return;
                            case ReferenceWalkerAction.StopAtDepth:
                                stopAtDepth = dequeuedNodeDepth + 1;
                                break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Walks through references acording to parameters.
        /// </summary>
        /// <param name="fromNode">The node that the walk should start from.</param>
        /// <param name="includeFromNode">If true, the from node is also included in the walk and passed to the callback method, otherwise, the from node is not passed to the callback method.</param>
        /// <param name="traversal">This determines whick types of references (strong, weak, both) should be followed.</param>
        /// <param name="includeEdges">Determines whics types of edges (strong, weak, or undirected, strong or weak) that should be walked.</param>
        internal virtual void WalkReferences(IEnumerable<GraphNode<T>> fromNode,
            bool includeFromNode,
            OutgoingVertexTraversal traversal,
            GraphElementType includeEdges,
            GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            Dictionary<GraphNode<T>, int> visitedNodeSet = new Dictionary<GraphNode<T>, int>(100); // null value as node could be poorly implemented
            Queue<GraphNode<T>> pathQueue = new Queue<GraphNode<T>>(1000); // Breadt first search

            // Duplicate start nodes are handled only once. All start nodes sit at depth 0, so they
            // form a single first level of the breadth-first walk.
            foreach (var node in fromNode)
            {
                if (!visitedNodeSet.ContainsKey(node))
                {
                    visitedNodeSet.Add(node, 0);
                    bool follow = true;

                    ReferenceWalkerAction action;
                    if (includeFromNode)
                    {
                        action = callback(node, null, visitedNodeSet);

                        if (action == ReferenceWalkerAction.Stop)
                            return;

                        follow = (action == ReferenceWalkerAction.Follow);
                    }

                    if (follow)
                        pathQueue.Enqueue(node);
                }
            }

            int stopAtDepth = Int32.MaxValue;

            while (pathQueue.Count > 0)
            {
                GraphNode<T> dequeuedNode = pathQueue.Dequeue();
                int dequeuedNodeDepth = visitedNodeSet[dequeuedNode];

                if (dequeuedNodeDepth >= stopAtDepth)
                    return;

                ICollection<GraphNode<T>> refs = this.GetRefNodes(dequeuedNode, traversal);

                // Add referees to queue
                foreach (GraphNode<T> referee in refs)
                {
                    GraphEdgeData<T> edgeData = this.GetEdgeData(new GraphEdgeKey<T>(dequeuedNode, referee));
                    GraphElementType edgeType = edgeData.EdgeType;
                    if ((edgeType & includeEdges) != 0 &&
                        !visitedNodeSet.ContainsKey(referee))
                    {
                        visitedNodeSet.Add(referee, dequeuedNodeDepth + 1);

                        ReferenceWalkerAction action = callback(referee, dequeuedNode, visitedNodeSet);

                        switch (action)
                        {
                            case ReferenceWalkerAction.Follow:
                                pathQueue.Enqueue(referee);
                                break;
                            case ReferenceWalkerAction.Stop:
                                return;
                            case ReferenceWalkerAction.StopAtDepth:
                                stopAtDepth = dequeuedNodeDepth + 1;
                                break;
                        }
                    }

                }
            }
        }

        protected virtual void NodeAdded(GraphNode<T> node)
        {
            int nodeIndex = this.GetNodeIndexFromId(node.Id);
            // The list is padded with nulls up to the node's index, so ids can arrive in any
            // order.
            while (nodeIndex >= this.nodeIndices.Count)
                this.nodeIndices.Add(null);
            this.nodeIndices[nodeIndex] = node;
        }

        protected virtual void NodeRemoved(GraphNode<T> node)
        {
            int nodeIndex = this.GetNodeIndexFromId(node.Id);
            if (nodeIndex < this.nodeIndices.Count)
                this.nodeIndices[nodeIndex] = null;

            // The index is not released: the allocator is shared with clones that may still
            // hold a node at that index.
        }

        internal GraphNodeId GetNextNodeId()
        {
            int nodeIndex = this.indexAllocator.Allocate();
            return this.GetIdFromNodeIndex(nodeIndex);
        }

        protected virtual GraphNodeId GetIdFromNodeIndex(int index)
        {
            return new GraphNodeId(index);
        }

        protected virtual int GetNodeIndexFromId(GraphNodeId id)
        {
            return id.GetReferenceIndex();
        }

        private static ShortestNodeLayer<T>[] CreateSortedLayers(Dictionary<int, ShortestNodeLayer<T>> nodeLayers)
        {
            ShortestNodeLayer<T>[] sortedLayers = nodeLayers.Values.ToArray();

            // Layers are ordered by their minimum root distance. LayerIndex is then set to the
            // position in this order, from 0 upwards.
            Array.Sort(sortedLayers, (x, y) => x.MinShortestRootPathDistance.CompareTo(y.MinShortestRootPathDistance));
            for (int i = 0; i < sortedLayers.Length; i++)
            {
                sortedLayers[i].LayerIndex = i;
            }

            return sortedLayers;
        }

        private RootGraphPath<T> CreateRootGraphPath(PathNode lastNode)
        {
            List<GraphNode<T>> pathNodes = new List<GraphNode<T>>();
            for (PathNode pathNode = lastNode;
                pathNode != null;
                pathNode = pathNode.Prev)
            {
                pathNodes.Add(pathNode.GraphNode);
            }
            // The chain was built by walking from the root back to the origin, so after reversing,
            // the path starts at the origin item and ends at the root.
            pathNodes.Reverse();

            RootGraphPath<T> rtPath = new RootGraphPath<T>(pathNodes);

            return rtPath;
        }

        private class PathNode
        {
            internal GraphNode<T> GraphNode;
            internal PathNode Prev;

            internal PathNode(GraphNode<T> node, PathNode previous)
            {
                this.GraphNode = node;
                this.Prev = previous;
            }
        }

        private class PathNodeWithIndex : PathNode
        {
            internal int PathIndex;

            internal PathNodeWithIndex(GraphNode<T> node, PathNode previous, int pathIndex)
                : base(node, previous)
            {
                this.PathIndex = pathIndex;
            }
        }
    }
}
