/*
 * Keeps a graph's nodes in a list indexed by node id. Slot 0 stays null because the index
 * generator starts at 1. Subclasses supply edge data, referrer ids and layers. This base class
 * turns ids into nodes and edges, walks the graph breadth-first in either direction, lists
 * shortest paths from the origin item back to strong roots, and groups shortest-path nodes into
 * distance layers. A graph is built while unfrozen and then frozen. A clone copies a frozen
 * graph's node list and shares its index generator, and any shared frozen node it edits is swapped
 * for a nonfrozen clone through EnsureNotFrozen.
 */
using A;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler.Memory.Graph
{
    public abstract class RootGraphBase<T> where T : IEquatable<T>
    {
        #region Fields
        /// <summary>
        /// Node slots indexed by GetNodeIndexFromId. A slot holds null when no node has that index
        /// or when its node was removed.
        /// </summary>
        private readonly List<GraphNode<T>> _nodes;

        /// <summary>
        /// Set only by the copy constructor and cleared by Freeze, so it points to the source graph
        /// only while this clone can still be edited.
        /// </summary>
        private RootGraphBase<T>? _cloneSource;

        /// <summary>
        /// Union of the flags passed to AddContents. The builder checks its ShortestPath flag so
        /// that it does not add shortest paths twice.
        /// </summary>
        private GraphElementType _contents;
        /// <summary>
        /// Shared with clones, so ids acquired in a clone never collide with ids already used by
        /// the source graph.
        /// </summary>
        private readonly NodeIndexGenerator _nodeIndexGenerator;

        private bool _isFrozen;

        private readonly InstanceGraphRoots _includedRoots;
        #endregion Fields

        #region Abstract methods and properties
        public abstract IEnumerable<GraphNode<T>> AllNodes { get; }

        public abstract int MaxDepth { get; }

        public abstract ItemGraphNode<T> OriginItem { get; }

        public abstract ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers { get; }

        public abstract GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey);

        /// <summary>
        /// GetReferrers treats these ids as nodes that have an edge into toNode.
        /// </summary>
        public abstract ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> toNode);

        /// <summary>
        /// GetReferences, GetReferenceNodes and WalkReferences treat these ids as the nodes that
        /// sourceNode refers to.
        /// </summary>
        internal abstract ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> sourceNode, ReferenceUsage includeWeakRef);

        #endregion Abstract methods and properties

        #region Constructor

        /// <summary>
        /// Builds an editable clone of a frozen graph. The list is new, but it holds the same node
        /// objects as the source, so an edit must first go through EnsureNotFrozen. The clone
        /// starts unfrozen, and an unfrozen source throws InvalidOperationException.
        /// </summary>
        protected RootGraphBase(RootGraphBase<T> other)
        {
            if (!other.IsFrozen)
                throw new InvalidOperationException("Can only clone frozen graphs");

            this._cloneSource = other;

            this._nodes = new List<GraphNode<T>>(other._nodes);
            this._contents = other._contents;
            this._includedRoots = other._includedRoots;
            this._nodeIndexGenerator = other._nodeIndexGenerator;
        }

        protected RootGraphBase(InstanceGraphRoots includedRoots)
        {
            // The null in slot 0 lines list indexes up with raw ids, because
            // NodeIndexGenerator.Acquire returns 1 on its first call.
            this._nodes = new List<GraphNode<T>>() { null };
            this._nodeIndexGenerator = new NodeIndexGenerator();
            this._includedRoots = includedRoots;
        }
        #endregion Constructor

        #region Public properties
        public bool IsFrozen
        {
            get => _isFrozen;
            private set => _isFrozen = value;
        }

        public GraphElementType Contents => _contents;

        public InstanceGraphRoots IncludedRoots => _includedRoots;

        public RootGraphBase<T>? CloneSource => _cloneSource;

        #endregion Public properties

        #region Public methods
        /// <summary>
        /// A second call does nothing. Freeze marks the graph frozen, forgets the clone source and
        /// freezes each stored node, skipping empty slots. From then on EnsureNotFrozen throws, and
        /// the graph can serve as a clone source.
        /// </summary>
        public virtual void Freeze()
        {
            if (!IsFrozen)
            {
                this.IsFrozen = true;
                this._cloneSource = null;

                foreach (var node in _nodes)
                {
                    node?.Freeze();
                }
            }
        }

        /// <summary>
        /// Breadth-first search from the origin item along referrer edges that carry ShortestPath.
        /// It yields a path each time a strong root node is dequeued, so paths come out shortest
        /// first, and each root gets at most one path. When allowedNodes is given, nodes outside it
        /// are never entered, and if the origin itself is outside it nothing is yielded.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(ICollection<GraphNode<T>>? allowedNodes)
        {
            GraphNode<T>? originItem = this.OriginItem;

            if (originItem is null)
                yield break;

            Queue<QPathNode> queue = new Queue<QPathNode>();
            // Nodes are marked when enqueued rather than when dequeued. A node reached through two
            // referrers is therefore queued once and keeps its first, shortest predecessor.
            Dictionary<GraphNode<T>, bool> visitedNodes = new Dictionary<GraphNode<T>, bool>();

            if (allowedNodes == null || allowedNodes.Contains(originItem))
            {
                queue.Enqueue(new QPathNode(originItem!, null));
                visitedNodes.Add(originItem!, true);
            }

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();

                // A strong root is still expanded after it is yielded, so paths that continue
                // through it to further roots are yielded too.
                if (node.Node.IsStrongRootNode)
                {
                    var path = CreatePath(node);
                    yield return path;
                }

                foreach (var edge in this.GetReferrers(node.Node))
                {
                    var fromNode = edge.FromNode;

                    if (!visitedNodes.ContainsKey(fromNode)
                        && ((edge.EdgeType & GraphElementType.ShortestPath) != 0))
                    {
                        if (allowedNodes == null || allowedNodes.Contains(fromNode))
                        {
                            visitedNodes.Add(fromNode, true);
                            queue.Enqueue(new QPathNode(fromNode, node));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null means no node filter. The cast selects the ICollection overload, since a bare null
        /// would bind to the more specific IList overload.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths()
        {
            return EnumRootPaths((ICollection<GraphNode<T>>?)null);
        }


        /// <summary>
        /// Same search, but a node at depth i is expanded only if it is the same object as
        /// partialPath[i], and every node past the end of partialPath matches. Roots are yielded
        /// only beyond the prefix, so each path begins with partialPath. Example: with partialPath
        /// = [origin, A], depth 0 must be the origin and depth 1 must be A, and roots at depth 2 or
        /// deeper reached through A are yielded.
        /// </summary>
        public IEnumerable<RootGraphPath<T>> EnumRootPaths(IList<GraphNode<T>> partialPath)
        {
            GraphNode<T>? originItem = this.OriginItem;

            if (originItem is null)
                yield break;

            Queue<RootGraphBase<T>.QPathNode2> queue = new Queue<RootGraphBase<T>.QPathNode2>();
            Dictionary<GraphNode<T>, bool> visitedNodes = new Dictionary<GraphNode<T>, bool>();
          
            // Unlike the filtered overload, the origin is always enqueued, and the match check on
            // dequeue decides whether it gets expanded.
            queue.Enqueue(new RootGraphBase<T>.QPathNode2(originItem!, null, 0));
            visitedNodes.Add(originItem!, true);

            while (queue.Count > 0)
            {
                bool pathMatches = false;
                var node = queue.Dequeue();

                if (node.Index < partialPath.Count)
                {
                    if (object.ReferenceEquals(partialPath[node.Index], node.Node))
                        pathMatches = true;
                }
                else
                {
                    pathMatches = true;
                }

                if (pathMatches)
                {
                    // A root inside the prefix is skipped, because its path would be shorter than
                    // partialPath.
                    if (node.Node.IsStrongRootNode && node.Index >= partialPath.Count)
                    {
                        var path = CreatePath(node);
                        yield return path;
                    }

                    foreach (var edge in this.GetReferrers(node.Node))
                    {
                        var fromNode = edge.FromNode;

                        if (!visitedNodes.ContainsKey(fromNode)
                            && ((edge.EdgeType & GraphElementType.ShortestPath) != 0))
                        {
                            // Nodes are marked visited at enqueue even if they later fail the
                            // match. A node that fails at one depth is therefore not queued again
                            // at a deeper depth.
                            visitedNodes.Add(fromNode, true);
                            queue.Enqueue(new RootGraphBase<T>.QPathNode2(fromNode, node, node.Index + 1));
                        }
                    }
                }
            }
        }


        public ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode)
        {
            return GetReferenceNodes(fromNode, ReferenceUsage.Any);
        }


        /// <summary>
        /// Turns each id from GetReferrerNodesIds(fromNode, Any) into an edge from fromNode to the
        /// looked-up node, carrying the data stored for that pair. The array is sized from the id
        /// count, so every slot is filled.
        /// </summary>
        public ICollection<GraphEdge<T>> GetReferences(GraphNode<T> fromNode)
        {
            var referenceNodeIds = GetReferrerNodesIds(fromNode, ReferenceUsage.Any);

            var edges = new GraphEdge<T>[referenceNodeIds.Count];
            int count = 0;
            foreach (var toNodeId in referenceNodeIds)
            {
                var toNode = GetNode(toNodeId);
                var edgeKey = new GraphEdgeKey<T>(fromNode, toNode);
                var edgeData = GetEdgeData(edgeKey);

                GraphEdge<T> edge = new GraphEdge<T>(fromNode, toNode, edgeData);
                edges[count++] = edge;

            }

            return edges;
        }

        /// <summary>
        /// Mirror of GetReferences: each id from GetReferrerNodesIds(toNode) becomes the source of
        /// an edge into toNode. EnumRootPaths and WalkReferrers move through the graph with this
        /// method.
        /// </summary>
        public ICollection<GraphEdge<T>> GetReferrers(GraphNode<T> toNode)
        {
            var referrerNodeIds = GetReferrerNodesIds(toNode);
            var edges = new GraphEdge<T>[referrerNodeIds.Count];
            
            int count = 0;
            foreach (var fromNodeId in referrerNodeIds)
            {
                var fromNode = GetNode(fromNodeId);
                var edgeKey = new GraphEdgeKey<T>(fromNode, toNode);

                edges[count++] = new GraphEdge<T>(fromNode, toNode, GetEdgeData(edgeKey));
            }

            return edges;
        }

        public void WalkReferences(GraphNode<T> fromNode, bool includeFromNode, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            WalkReferences(fromNode, includeFromNode, ReferenceUsage.Any, includeEdges, callback);
        }

        /// <summary>
        /// Performs a breadth-first walk of all nodes and edges.
        /// </summary>
        public virtual void WalkReferrers(GraphNode<T> fromNode, bool includeFromNode, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            // Maps each discovered node to its distance from fromNode. The callback receives this
            // map, and a node is entered in it as soon as it is discovered, before its callback
            // runs.
            var visitedNodes = new Dictionary<GraphNode<T>, int>(100);
            
            var queue = new Queue<GraphNode<T>>(1000);


            visitedNodes[fromNode] = 0;

            bool addFromNode = true;
            // The start node gets a callback with a null parent. Stop or SkipLayer end the walk at
            // once, and any other value except Continue keeps the start out of the queue, so
            // nothing is walked.
            if (includeFromNode)
            {
                ReferenceWalkerAction action = callback(fromNode, null, visitedNodes);


                if (action == ReferenceWalkerAction.Stop || action == ReferenceWalkerAction.SkipLayer)
                    return;

                addFromNode = (action == ReferenceWalkerAction.Continue);
            }

            if (addFromNode)
                queue.Enqueue(fromNode);

            // Lowered by SkipLayer. The walk ends at the first dequeued node at or beyond this
            // distance. Example: SkipLayer returned for a node at distance 3 sets this to 3.
            // Queued nodes at distance 2 still expand, and the first node at distance 3 ends the
            // loop.
            int maxDepth = int.MaxValue;

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                int nodeDistance = visitedNodes[node];

                if (nodeDistance >= maxDepth)
                    break; // Max depth would be exceeded

                var edges = GetReferrers(node);

                foreach (var edge in edges)
                {
                    // Only edges whose EdgeType shares at least one flag with includeEdges are
                    // followed.
                    if ((edge.EdgeType & includeEdges) != 0)
                    {
                        var fromNode2 = edge.FromNode;

                        if (!visitedNodes.ContainsKey(fromNode2))
                        {
                            visitedNodes[fromNode2] = nodeDistance + 1;

                            ReferenceWalkerAction action = callback(fromNode2, node, visitedNodes);

                            switch (action)
                            {
                                case ReferenceWalkerAction.Continue:
                                    queue.Enqueue(fromNode2);
                                    break;
                                // Removing the node lets another referrer discover it again, and
                                // it then gets another callback.
                                case ReferenceWalkerAction.SkipNode:
                                    visitedNodes.Remove(fromNode2);
                                    break;
                                case ReferenceWalkerAction.Stop:
                                    return;
                                case ReferenceWalkerAction.SkipLayer:
                                    maxDepth = nodeDistance + 1;
                                    break;
                                default:

                                    break;
                            }
                        }
                    }
                }
            }
        }
        #endregion Public methods


        #region Internal methods
        /// <summary>
        /// Combines two contents masks. Reachable is cleared whenever the union has ShortestPath.
        /// Weak is cleared when both sides agree on ShortestPath and on Finalizer and only one side
        /// has Weak. Example: ShortestPath|Weak merged with ShortestPath gives ShortestPath.
        /// ShortestPath|Weak merged with Reachable gives ShortestPath|Weak, because the
        /// ShortestPath flags differ and Reachable is dropped.
        /// </summary>
        internal static GraphElementType GetMergedContents(GraphElementType contents, GraphElementType newContents)
        {
            var mergedContents = contents | newContents;

            if ((mergedContents & GraphElementType.ShortestPath) != 0)
                mergedContents &= ~GraphElementType.Reachable;

            if ((contents & GraphElementType.ShortestPath) == (newContents & GraphElementType.ShortestPath)
                && ((contents & GraphElementType.Finalizer) == (newContents & GraphElementType.Finalizer))
                && (mergedContents & GraphElementType.Weak) != 0)
            {
                if ((contents & GraphElementType.Weak) == 0
                    || (newContents & GraphElementType.Weak) == 0)
                {
                    // If one of them didn't have weak edges, they will be merged together
                    mergedContents &= ~GraphElementType.Weak;
                }
            }

            return mergedContents;
        }

        internal void EnsureNotFrozen()
        {
            if (_isFrozen)
                throw new InvalidOperationException("Cannot modify a frozen graph");
        }

        /// <summary>
        /// Flags can only be added here, never cleared. Throws on a frozen graph.
        /// </summary>
        internal void AddContents(GraphElementType graphElementType)
        {
            EnsureNotFrozen();
            _contents |= graphElementType;
        }

        internal virtual void AddNodeToLayer(ShortestNodeLayer<T> layer, GraphNode<T> node)
        {
            layer.AddNode(node);
        }

        /// <summary>
        /// Puts every node flagged ShortestPath into one layer per ShortestDistance, sorts the
        /// layers and links them through LayerAbove and LayerBelow. A layer that comes after a
        /// layer with no item nodes is merged into that earlier layer, and the layers are then
        /// re-sorted. Example: with distances 0, 1 and 2 where layer 1 has no item nodes, layer 2's
        /// nodes move into layer 1, layer 1's LayerBelow becomes null, and two layers are returned.
        /// </summary>
        internal ShortestNodeLayer<T>[] CreateNodeDistances()
        {
            var nodeDistanceDictionary = new Dictionary<int, ShortestNodeLayer<T>>();

            foreach (var node in this.AllNodes)
            {
                if ((node.NodeType & GraphElementType.ShortestPath) != 0)
                {
                    int shortestDistance = node.ShortestDistance;

                    if (!nodeDistanceDictionary.TryGetValue(shortestDistance, out var layer))
                    {
                        layer = new ShortestNodeLayer<T>(shortestDistance);
                        nodeDistanceDictionary.Add(shortestDistance, layer);
                    }

                    this.AddNodeToLayer(layer, node);
                }
            }

            var layers = CreateSortedLayers(nodeDistanceDictionary);
          
            bool changed = false;
            ShortestNodeLayer<T>? previousLayer = null;
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layers[i];
                var nextLayer = i + 1 < layers.Length ? layers[i + 1] : null;

                if (previousLayer != null && previousLayer.ItemNodes.Count == 0)
                {
                    // The removal key is read before the nodes are moved out of the layer.
                    int minDistance = layer.MinShortestRootPathDistance;

                    foreach (var node in layer.AllNodes.ToArray())
                    {
                        this.RemoveNodeFromLayer(layer, node);
                        this.AddNodeToLayer(previousLayer, node);
                    }

                    // Layer removed as nodes has been moved
                    nodeDistanceDictionary.Remove(minDistance);
                    changed = true;

                    // previousLayer does not advance after a merge, so following layers keep
                    // merging into it for as long as it has no item nodes.
                    previousLayer.LayerBelow = nextLayer;
                }
                else
                {
                    layer.LayerAbove = previousLayer;
                    layer.LayerBelow = nextLayer;
                    previousLayer = layer;
                }
            }

            // Re-sorting drops the merged layers and renumbers LayerIndex, so the indexes run
            // without gaps.
            if (changed)
                layers = CreateSortedLayers(nodeDistanceDictionary);

            return layers;
        }

        /// <summary>
        /// Orders the layers by MinShortestRootPathDistance and sets each LayerIndex to its
        /// position in the array.
        /// </summary>
        private static ShortestNodeLayer<T>[] CreateSortedLayers(Dictionary<int, ShortestNodeLayer<T>> nodeDistanceDictionary)
        {
            var layers = nodeDistanceDictionary.Values.ToArray();
            Array.Sort(layers, (x, y) => x.MinShortestRootPathDistance.CompareTo(y.MinShortestRootPathDistance));

            for (int i = 0; i < layers.Length; i++)
                layers[i].LayerIndex = i;
            return layers;
        }

        /// <summary>
        /// Uses RawId directly as the list index. An id past the end of the list, or a cleared
        /// slot, gives null, and a negative id makes the List indexer throw.
        /// </summary>
        public virtual GraphNode<T>? GetNode(GraphNodeId graphNodeId)
        {
            int index = graphNodeId.RawId;
            if (index < _nodes.Count)
                return _nodes[index];

            return null;
        }

        protected GraphNode<T>? GetNodeFromIndex(int index)
        {
            if (index < _nodes.Count)
                return _nodes[index];

            return null;
        }

        /// <summary>
        /// Returns a node that may be edited. A frozen node, such as one still shared with the
        /// clone source, is replaced by a nonfrozen clone and stored through NodeAdded. Callers
        /// must use the returned node. Throws if the graph itself is frozen, and an id whose slot
        /// is empty fails on the null node.
        /// </summary>
        internal GraphNode<T> EnsureNotFrozen(GraphNodeId nodeId)
        {
            EnsureNotFrozen();
            var node = _nodes[GetNodeIndexFromId(nodeId)];
  
            if (node.IsFrozen)
            {
                node = this.CloneFrozenNode(node);
                NodeAdded(node);
            }

            return node;
        }

        /// <summary>
        /// Same as the id overload, for a node the caller already holds.
        /// </summary>
        internal GraphNode<T> EnsureNotFrozen(GraphNode<T> node)
        {
            EnsureNotFrozen();

            if (node.IsFrozen)
            {
                node = this.CloneFrozenNode(node);
                NodeAdded(node);
            }

            return node;
        }
     

        internal virtual GraphNode<T> CloneFrozenNode(GraphNode<T> node)
        {
            return node.CreateNonfrozenClone();
        }

        /// <summary>
        /// Resolves each id to its node. The null-forgiving operator assumes every id has a stored
        /// node.
        /// </summary>
        internal ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode, ReferenceUsage includeWeakRef)
        {
            var referenceNodeIds = GetReferrerNodesIds(fromNode, includeWeakRef);
            var referenceNodes = new GraphNode<T>[referenceNodeIds.Count];

            int count = 0;
            foreach (var fromNodeId in referenceNodeIds)
                referenceNodes[count++] = GetNode(fromNodeId)!;

            return referenceNodes;
        }
      

        /// <summary>
        /// CreateNodeDistances ignores the returned flag.
        /// </summary>
        internal virtual bool RemoveNodeFromLayer(ShortestNodeLayer<T> layer, GraphNode<T> node)
        {
            return layer.RemoveNode(node); ;
        }

        /// <summary>
        /// Breadth-first walk along outgoing references, with the same callback and depth rules as
        /// WalkReferrers. Targets come from GetReferenceNodes with includeWeakRef, and each pair's
        /// edge data is looked up separately. SkipNode leaves the node marked visited, so it is
        /// never reported again.
        /// </summary>
        internal virtual void WalkReferences(GraphNode<T> fromNode, bool includeFromNode, ReferenceUsage includeWeakRef, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (fromNode == null)
                return;

            var visitedNodes = new Dictionary<GraphNode<T>, int>(100);

            var queue = new Queue<GraphNode<T>>(1000);
            visitedNodes[fromNode] = 0;

            bool addFromNode = true;
            if (includeFromNode)
            {
                ReferenceWalkerAction action = callback(fromNode, null, visitedNodes);

                if (action == ReferenceWalkerAction.Stop)
                    return;
                addFromNode = action == ReferenceWalkerAction.Continue;
            }

            if (addFromNode)
                queue.Enqueue(fromNode);

            // Plays the same role as maxDepth in WalkReferrers: SkipLayer lowers it, and the walk
            // ends at the first dequeued node at that distance.
            int minDepth = int.MaxValue;

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                int nodeDistance = visitedNodes[node];

                if (nodeDistance >= minDepth)
                    break; // Max depth would be exceeded

                foreach (var toNode in this.GetReferenceNodes(node, includeWeakRef))
                {
                    var edge = this.GetEdgeData(new GraphEdgeKey<T>(node, toNode));
                    if ((edge.EdgeType & includeEdges) != 0)
                    {
                        if (!visitedNodes.ContainsKey(toNode))
                        {
                            visitedNodes.Add(toNode, nodeDistance + 1);

                            ReferenceWalkerAction action = callback(toNode, node, visitedNodes);

                            switch (action)
                            {
                                case ReferenceWalkerAction.Stop:
                                    return;
                                case ReferenceWalkerAction.Continue:
                                    queue.Enqueue(toNode);
                                    break;
                                case ReferenceWalkerAction.SkipNode:
                                    break;
                                case ReferenceWalkerAction.SkipLayer:
                                    minDepth = nodeDistance + 1;
                                    break;
                                default:

                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the same walk from several nodes at once, each at distance 0. Duplicates in
        /// fromNodes are handled once. With includeFromNodes set, each start node gets its own
        /// callback, and Stop from any of them ends the walk before anything is expanded.
        /// </summary>
        internal virtual void WalkReferences(IEnumerable<GraphNode<T>> fromNodes, bool includeFromNodes, ReferenceUsage includeWeakRef, GraphElementType includeEdges, GraphWalkerCallback<T> callback)
        {
            if (fromNodes == null)
                return;

            var visitedNodes = new Dictionary<GraphNode<T>, int>(100);

            var nodeQueue = new Queue<GraphNode<T>>(1000);

            foreach (var fromNode in fromNodes)
            {
                if (!visitedNodes.ContainsKey(fromNode))
                {
                    visitedNodes[fromNode] = 0;

                    bool addFromNode = true;
                    if (includeFromNodes)
                    {
                        ReferenceWalkerAction action = callback(fromNode, null, visitedNodes);

                        if (action == ReferenceWalkerAction.Stop)
                            return;
                        addFromNode = action == ReferenceWalkerAction.Continue;
                    }

                    if (addFromNode)
                        nodeQueue.Enqueue(fromNode);
                }
            }

            int minDepth = int.MaxValue;

            while (nodeQueue.Count > 0)
            {
                var node = nodeQueue.Dequeue();
                int nodeDistance = visitedNodes[node];
                if (nodeDistance >= minDepth)
                    break; // Max depth would be exceeded


                foreach (var toNode in this.GetReferenceNodes(node, includeWeakRef))
                {
                    var edge = this.GetEdgeData(new GraphEdgeKey<T>(node, toNode));
                    if ((edge.EdgeType & includeEdges) != 0)
                    {
                        if (!visitedNodes.ContainsKey(toNode))
                        {
                            visitedNodes.Add(toNode, nodeDistance + 1);

                            ReferenceWalkerAction action = callback(toNode, node, visitedNodes);

                            switch (action)
                            {
                                case ReferenceWalkerAction.Stop:
                                    return;
                                case ReferenceWalkerAction.Continue:
                                    nodeQueue.Enqueue(toNode);
                                    break;
                                case ReferenceWalkerAction.SkipNode:
                                    break;
                                case ReferenceWalkerAction.SkipLayer:
                                    minDepth = nodeDistance + 1;
                                    break;
                                default:

                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pads the list with null slots until the node's index fits, then stores the node,
        /// overwriting whatever was in that slot. Example: with slots 0 to 2 and node index 5, null
        /// slots 3, 4 and 5 are added, then slot 5 is set.
        /// </summary>
        protected virtual void NodeAdded(GraphNode<T> node)
        {
            var nodeIndex = GetNodeIndexFromId(node.Id);

            while (nodeIndex >= _nodes.Count)
            {
                _nodes.Add(null!);
            }

            _nodes[nodeIndex] = node;
        }

        /// <summary>
        /// Clears the slot but keeps the list length, so later indexes stay valid. Release has no
        /// effect, so the index is not handed out again.
        /// </summary>
        protected virtual void NodeRemoved(GraphNode<T> node)
        {
            int nodeIndex = GetNodeIndexFromId(node.Id);
            if (nodeIndex < _nodes.Count)
                _nodes[nodeIndex] = null!;

            _nodeIndexGenerator.Release(nodeIndex);
        }

        /// <summary>
        /// The generator is shared with clones, so ids are unique across a graph and its clones,
        /// and the first id is 1.
        /// </summary>
        internal GraphNodeId GetUniqueNodeId()
        {
            int index = _nodeIndexGenerator.Acquire();
            return GetIdFromNodeIndex(index);
        }

        /// <summary>
        /// The default mapping is the identity. An override must stay the inverse of
        /// GetNodeIndexFromId so that nodes land in, and are read from, the same slot.
        /// </summary>
        protected virtual GraphNodeId GetIdFromNodeIndex(int index)
        {
            return new GraphNodeId(index);
        }

        protected virtual int GetNodeIndexFromId(GraphNodeId id)
        {
            return id.RawId;
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Follows the PreviousNode links back to the origin and then reverses the list, so Nodes
        /// runs from the origin item to the root.
        /// </summary>
        private RootGraphPath<T> CreatePath(RootGraphBase<T>.QPathNode? node)
        {
            var nodes = new List<GraphNode<T>>();

            while (node != null)
            {
                nodes.Add(node.Node);
                node = node.PreviousNode;
            }

            nodes.Reverse();

            return new RootGraphPath<T>(nodes);

        }

        /// <summary>
        /// An immutable link back toward the origin. Queued entries can share a predecessor, so
        /// together the links form a tree rooted at the origin.
        /// </summary>
        private class QPathNode
        {
            internal QPathNode(GraphNode<T> node, QPathNode? previousNode)
            {
                this.Node = node;
                this.PreviousNode = previousNode;
            }

            internal GraphNode<T> Node { get; }

            internal QPathNode? PreviousNode { get; }
        }

        /// <summary>
        /// Adds the node's depth from the origin, which is compared with positions in partialPath.
        /// </summary>
        private class QPathNode2 : QPathNode
        {
            internal QPathNode2(GraphNode<T> node, QPathNode? previousNode, int index)
                : base(node, previousNode)
            {
                this.Index = index;
            }

            internal int Index { get; }
        }
        #endregion Private methods
    }

    /// <summary>
    /// Keeps the list it is given without copying it. CreatePath builds a fresh list for each path.
    /// </summary>
    public class RootGraphPath<T> where T : IEquatable<T>
        {

            public readonly IList<GraphNode<T>> Nodes;

            internal RootGraphPath(IList<GraphNode<T>> nodes)
            {
                this.Nodes = nodes;
            }
        }
}
