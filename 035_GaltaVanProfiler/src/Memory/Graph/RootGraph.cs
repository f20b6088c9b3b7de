using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Root graph of single nodes: item nodes keyed by their item id, root nodes keyed by their root
    /// referrer, and the edges between them keyed by the node ids.
    /// </summary>
    public abstract class RootGraph<T> : RootGraphBase<T> where T : IEquatable<T>
    {
        private readonly Dictionary<T, ItemGraphNode<T>> itemNodes;
        private readonly Dictionary<RootReferrer, RootGraphNode<T>> rootNodes;
        private readonly Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>> edges;
        private readonly T originItemId;
        private readonly object comparisonVersion;
        private int hotPathLevel;
        private bool maxHotPathLevelReached;
        private ReadOnlyCollection<ShortestNodeLayer<T>> shortestNodeLayers;

        /// <summary>
        /// With addEmptyOrigin the origin node is added at once, at distance 0 and without links;
        /// else the builder adds it.
        /// </summary>
        protected RootGraph(T originItem, bool addEmptyOrigin, InstanceGraphRoots includedRoots, object comparisonVersion)
            : base(includedRoots)
        {
            this.itemNodes = new Dictionary<T, ItemGraphNode<T>>();
            this.rootNodes = new Dictionary<RootReferrer, RootGraphNode<T>>();
            this.edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
            this.originItemId = originItem;
            this.comparisonVersion = comparisonVersion;

            if (addEmptyOrigin)
            {
                ItemGraphNode<T> origin;
                AddNodeIfNotExists(originItem, GraphElementType.Origin, 0, 0, int.MaxValue, out origin);
            }
        }

        /// <summary>
        /// The source must be frozen; nodes and edge data are shared until they are changed.
        /// </summary>
        protected RootGraph(RootGraph<T> other)
            : base(other)
        {
            this.itemNodes = new Dictionary<T, ItemGraphNode<T>>(other.itemNodes);
            this.rootNodes = new Dictionary<RootReferrer, RootGraphNode<T>>(other.rootNodes);
            this.edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>(other.edges);
            this.originItemId = other.originItemId;
            this.comparisonVersion = other.comparisonVersion;
            this.hotPathLevel = other.hotPathLevel;
            this.maxHotPathLevelReached = other.maxHotPathLevelReached;
        }

        public abstract RootGraph<T> Clone();

        internal abstract GraphEdgeData<T> CreateData(GraphElementType edgeType, int sourceId);

        internal abstract ItemGraphNode<T> CreateNode(GraphNodeId id, GraphElementType nodeType, T itemId,
            int shortestDistance, int maxShortestDistance, int nonShortestLevel);

        internal GraphEdgeData<T> CreateData(GraphElementType edgeType)
        {
            return CreateData(edgeType, int.MaxValue);
        }

        internal GraphEdgeData<T> GetReferenceData(GraphElementType edgeType)
        {
            return CreateData(edgeType);
        }

        public object ComparisonVersion => this.comparisonVersion;

        /// <summary>
        /// Gets the item node of the item, or null when the graph does not hold it.
        /// </summary>
        public ItemGraphNode<T> this[T key]
        {
            get
            {
                ItemGraphNode<T> node;
                return this.itemNodes.TryGetValue(key, out node) ? node : null;
            }
        }

        public RootGraphNode<T> this[RootReferrer key]
        {
            get
            {
                RootGraphNode<T> node;
                return this.rootNodes.TryGetValue(key, out node) ? node : null;
            }
        }

        public override ItemGraphNode<T> OriginItem => this[this.originItemId];

        public ICollection<ItemGraphNode<T>> ItemNodes => this.itemNodes.Values;

        public ICollection<RootGraphNode<T>> RootNodes => this.rootNodes.Values;

        public bool ContainsItemNode(T itemId) => this.itemNodes.ContainsKey(itemId);

        public override IEnumerable<GraphNode<T>> AllNodes =>
            this.itemNodes.Values.Cast<GraphNode<T>>().Concat(this.rootNodes.Values);

        public IEnumerable<GraphEdge<T>> AllEdges
        {
            get
            {
                foreach (var entry in this.edges)
                    yield return new GraphEdge<T>(GetNode(entry.Key.FromNode), GetNode(entry.Key.ToNode), entry.Value);
            }
        }

        /// <summary>
        /// The largest known shortest distance of the shortest root path nodes; 0 for no such node.
        /// </summary>
        public override int MaxDepth
        {
            get
            {
                int maxDepth = 0;
                foreach (var node in AllNodes)
                {
                    if (node.IsShortestRootPathNode && node.ShortestDistance != int.MaxValue)
                        maxDepth = Math.Max(maxDepth, node.ShortestDistance);
                }
                return maxDepth;
            }
        }

        /// <summary>
        /// Built on first use and again after the nodes have changed.
        /// </summary>
        public override ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers
        {
            get
            {
                if (this.shortestNodeLayers == null)
                    this.shortestNodeLayers = Array.AsReadOnly(CreateNodeDistances());
                return this.shortestNodeLayers;
            }
        }

        public int HotPathLevel
        {
            get { return this.hotPathLevel; }
            internal set { this.hotPathLevel = value; }
        }

        public bool MaxHotPathLevelReached
        {
            get { return this.maxHotPathLevelReached; }
            internal set { this.maxHotPathLevelReached = value; }
        }

        internal void SetContents(GraphElementType contents)
        {
            AddContents(contents);
        }

        public override GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey)
        {
            GraphEdgeData<T> data;
            return this.edges.TryGetValue(edgeKey, out data) ? data : null;
        }

        public override ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> toNode)
        {
            return ((SingleGraphNode<T>)toNode).Referrers;
        }

        /// <summary>
        /// The ids of the nodes that sourceNode refers to.
        /// </summary>
        internal override ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> sourceNode, ReferenceUsage includeWeakRef)
        {
            return ((SingleGraphNode<T>)sourceNode).References;
        }

        /// <summary>
        /// Gets the node of this graph that stands for the same item or root as a node of another
        /// graph, or null.
        /// </summary>
        public GraphNode<T> GetMatchingNode(GraphNode<T> node)
        {
            var itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
                return this[itemNode.ItemId];

            var rootNode = node as RootGraphNode<T>;
            if (rootNode != null)
                return this[rootNode.Root];

            return null;
        }

        /// <summary>
        /// Gets the sub graph of the shortest root paths (origin to root) that pass through
        /// <paramref name="throughNode"/>, with their edges; empty for a node of another graph.
        /// </summary>
        public SubRootGraph<T> GetRootPathInstances(GraphNode<T> throughNode)
        {
            var subgraph = new SubRootGraph<T>();
            foreach (RootGraphPath<T> path in this.EnumRootPaths())
            {
                if (throughNode == null || !path.Nodes.Contains(throughNode))
                    continue;

                for (int i = 0; i < path.Nodes.Count; i++)
                {
                    subgraph.AddNode(path.Nodes[i]);
                    if (i > 0)
                    {
                        // Each node of the path is referenced by the one after it.
                        var edgeKey = new GraphEdgeKey<T>(path.Nodes[i], path.Nodes[i - 1]);
                        GraphEdgeData<T> edgeData = this.GetEdgeData(edgeKey);
                        if (edgeData != null)
                            subgraph.AddEdge(edgeKey, edgeData);
                    }
                }
            }
            return subgraph;
        }

        /// <summary>
        /// A frozen node is replaced by a writeable clone under the same id; callers must use the
        /// returned node.
        /// </summary>
        internal ItemGraphNode<T> VerifyUpdatableNode(ItemGraphNode<T> node)
        {
            return (ItemGraphNode<T>)EnsureNotFrozen(node);
        }

        /// <summary>
        /// Returns true when a new node was added. An existing node gains the type flags and keeps
        /// the lower non-shortest level.
        /// </summary>
        internal bool AddNodeIfNotExists(T itemId, GraphElementType type, int shortestDistance, int maxShortestDistance,
            int nonShortestLevel, out ItemGraphNode<T> node)
        {
            EnsureNotFrozen();
            if (this.itemNodes.TryGetValue(itemId, out node))
            {
                var changed = node.CloneIfModified(type, nonShortestLevel);
                if (changed != null)
                {
                    node = (ItemGraphNode<T>)changed;
                    NodeAdded(node);
                }
                return false;
            }

            node = CreateNode(GetUniqueNodeId(), type, itemId, shortestDistance, maxShortestDistance, nonShortestLevel);
            NodeAdded(node);
            return true;
        }

        /// <summary>
        /// Returns true when a new root node was added; an existing one is returned as it is.
        /// </summary>
        internal bool AddRootNodeIfNotExists(RootReferrer root, int shortestPathLevel, out RootGraphNode<T> node)
        {
            EnsureNotFrozen();
            if (this.rootNodes.TryGetValue(root, out node))
                return false;

            node = new RootGraphNode<T>(GetUniqueNodeId(), root, shortestPathLevel);
            NodeAdded(node);
            return true;
        }

        /// <summary>
        /// Adds the edge fromNode -> toNode with its data, linking both nodes; an edge that exists
        /// already is kept as it is. Returns true when the edge was added.
        /// </summary>
        internal bool AddHeldBackReference(SingleGraphNode<T> fromNode, ItemGraphNode<T> toNode, GraphEdgeData<T> data)
        {
            var edgeKey = new GraphEdgeKey<T>(fromNode, toNode);
            if (this.edges.ContainsKey(edgeKey))
                return false;

            var from = (SingleGraphNode<T>)EnsureNotFrozen(fromNode);
            var to = (ItemGraphNode<T>)EnsureNotFrozen(toNode);
            from.AddReference(to);
            to.AddReferenceBy(from);
            this.edges.Add(edgeKey, data);
            return true;
        }

        protected override void NodeAdded(GraphNode<T> node)
        {
            base.NodeAdded(node);
            this.shortestNodeLayers = null;

            var itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
                this.itemNodes[itemNode.ItemId] = itemNode;

            var rootNode = node as RootGraphNode<T>;
            if (rootNode != null)
                this.rootNodes[rootNode.Root] = rootNode;
        }

        protected override void NodeRemoved(GraphNode<T> node)
        {
            base.NodeRemoved(node);
            this.shortestNodeLayers = null;

            var itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
                this.itemNodes.Remove(itemNode.ItemId);

            var rootNode = node as RootGraphNode<T>;
            if (rootNode != null)
                this.rootNodes.Remove(rootNode.Root);
        }
    }
}
