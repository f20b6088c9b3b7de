using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// The view of a root graph that is shown: single nodes that stay as they are, collapsed nodes
    /// that stand for several single nodes of a layer (or of the layers below the allowed height),
    /// and dynamic nodes that a subclass adds for related items. The collapsed nodes have ids of
    /// their own (flagged), so they never clash with the ids of the root graph's nodes.
    /// </summary>
    public abstract class CollapsedRootGraph<T> : RootGraphBase<T> where T : IEquatable<T>
    {
        private RootGraph<T> rootGraph;
        private readonly CollapseSettings settings;
        private readonly Dictionary<GraphNodeId, CombinedGraphNode<T>> parents;
        private readonly Dictionary<GraphNodeId, CollapsedGraphNode<T>> collapsedNodes;
        private Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>> edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
        private Dictionary<GraphNodeId, List<GraphNodeId>> references = new Dictionary<GraphNodeId, List<GraphNodeId>>();
        private Dictionary<GraphNodeId, List<GraphNodeId>> referrers = new Dictionary<GraphNodeId, List<GraphNodeId>>();
        private HashSet<GraphNodeId> visibleNodes = new HashSet<GraphNodeId>();
        private Dictionary<GraphNodeId, int> nodeLayers = new Dictionary<GraphNodeId, int>();
        private ReadOnlyCollection<ShortestNodeLayer<T>> shortestNodeLayers;
        private GraphElementType collapsedContents;
        private int collapsedLevel;
        private bool updateInProgress;

        /// <summary>
        /// What edges are grouped by when they are collapsed.
        /// </summary>
        public class CollapseOptions
        {
            public bool ByField { get; set; }

            public bool ByType { get; set; }
        }

        protected CollapsedRootGraph(RootGraph<T> rootGraph, CollapseSettings settings)
            : base(rootGraph.IncludedRoots)
        {
            this.rootGraph = rootGraph;
            this.settings = settings ?? new CollapseSettings();
            this.parents = new Dictionary<GraphNodeId, CombinedGraphNode<T>>();
            this.collapsedNodes = new Dictionary<GraphNodeId, CollapsedGraphNode<T>>();
        }

        /// <summary>
        /// Copy of a frozen collapsed graph over another base graph (or the same one when newBase is
        /// null). Collapsed nodes are copied against this graph; dynamic nodes are the subclass's.
        /// </summary>
        protected CollapsedRootGraph(CollapsedRootGraph<T> other, RootGraph<T> newBase)
            : base(other)
        {
            this.rootGraph = newBase ?? other.rootGraph;
            this.settings = other.settings;
            this.collapsedContents = other.collapsedContents;
            this.collapsedLevel = other.collapsedLevel;
            this.collapsedNodes = new Dictionary<GraphNodeId, CollapsedGraphNode<T>>();
            foreach (var node in other.collapsedNodes.Values)
            {
                var copy = node.CopyForRoot(this);
                this.collapsedNodes.Add(copy.Id, copy);
                NodeAdded(copy);
            }

            this.parents = new Dictionary<GraphNodeId, CombinedGraphNode<T>>();
            foreach (var entry in other.parents)
            {
                this.parents.Add(entry.Key, entry.Value is CollapsedGraphNode<T> collapsed ? this.collapsedNodes[collapsed.Id] : entry.Value);
            }

            this.edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>(other.edges);
            this.references = other.references.ToDictionary(e => e.Key, e => new List<GraphNodeId>(e.Value));
            this.referrers = other.referrers.ToDictionary(e => e.Key, e => new List<GraphNodeId>(e.Value));
            this.visibleNodes = new HashSet<GraphNodeId>(other.visibleNodes);
            this.nodeLayers = new Dictionary<GraphNodeId, int>(other.nodeLayers);
        }

        #region Members of the subclasses
        public abstract IEnumerable<DynamicGraphNode<T>> DynamicNodes { get; }

        public abstract int DynamicNodesCount { get; }

        public abstract CollapsedRootGraph<T> Clone(RootGraph<T> baseGraph);

        internal abstract CombinedGraphNode<T> GetCombinedItem(GraphElementType elementType);

        internal abstract DynamicGraphNode<T> GetCombinedItem(T itemId);

        /// <summary>
        /// Puts the related items into the dynamic nodes; returns the element types they add.
        /// </summary>
        protected abstract GraphElementType UpdateRelatedItems();

        internal abstract void UpdateRelatedItems(SingleGraphNode<T> rootNode);

        internal abstract void VerifyDynamicNodeElementTypes(SingleGraphNode<T> rootPathNode, HashSet<GraphNodeId> set);

        internal abstract void VerifyDynamicNodeElementTypes(DynamicGraphNode<T> rootPathNode, HashSet<GraphNodeId> set);

        internal abstract CollapsedGraphNode<T> CreateCollapsedNode(GraphNodeId collapsedGraphId);

        internal abstract RootCollapsedGraphNode<T> CreateCollapsedRootNode(GraphNodeId concreteNodeId);

        internal abstract void UpdateForSearch();

        internal abstract GraphNode<T> SelectEdgeReferenceOriginNode(GraphNode<T> rootPathNode, ICollection<GraphNode<T>> originNodes);

        internal abstract int GetNodeDifferenceCount(GraphNode<T> node, GraphNode<T> otherNode);

        internal abstract bool IsSameCollapsedEdge(GraphEdgeKey<T> currentKey, GraphEdgeKey<T> collapseKey);

        internal abstract GraphEdgeData<T> GetCollapsedEdgeData(GraphEdgeKey<T> realKey);

        internal abstract object GetNodeUserData(GraphNode<T> node);

        internal abstract object GetEdgeUserData(GraphNode<T> node, GraphEdgeData<T> edgeData, int referenceCount, CollapseOptions collapseSettings);

        protected virtual void BeginUpdate()
        {
        }

        protected virtual void EndUpdate()
        {
        }
        #endregion

        #region Properties
        public RootGraph<T> RootGraph => this.rootGraph;

        public GraphElementType CollapsedContents => this.collapsedContents;

        public int CollapsedLevel => this.collapsedLevel;

        public IEnumerable<CollapsedGraphNode<T>> CollapsedNodes => this.collapsedNodes.Values.Where(n => n.NodesCount > 0);

        internal IEnumerable<CollapsedGraphNode<T>> CollapsedItemNodes =>
            this.CollapsedNodes.Where(n => !(n is RootCollapsedGraphNode<T>));

        public IEnumerable<ItemGraphNode<T>> AllItemNodes =>
            this.rootGraph.ItemNodes.Where(n => this.visibleNodes.Contains(n.Id) && !this.parents.ContainsKey(n.Id));

        public IDictionary<GraphNodeId, int> NodeLayers => this.nodeLayers;

        /// <summary>
        /// The nodes that are shown: visible single nodes that are in no combined node, the
        /// collapsed nodes and the dynamic nodes.
        /// </summary>
        public override IEnumerable<GraphNode<T>> AllNodes
        {
            get
            {
                foreach (var id in this.visibleNodes)
                {
                    if (!this.parents.ContainsKey(id))
                        yield return this.rootGraph.GetNode(id);
                }
                foreach (var node in this.CollapsedNodes)
                    yield return node;
                foreach (var node in this.DynamicNodes)
                    yield return node;
            }
        }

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

        public override ItemGraphNode<T> OriginItem => this.rootGraph.OriginItem;

        public override ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers
        {
            get
            {
                if (this.shortestNodeLayers == null)
                    this.shortestNodeLayers = Array.AsReadOnly(CreateNodeDistances());
                return this.shortestNodeLayers;
            }
        }

        /// <summary>
        /// The node that shows the item: its combined node, the item node itself when shown, or the
        /// dynamic node that holds it; else null.
        /// </summary>
        public GraphNode<T> this[T itemId]
        {
            get
            {
                var node = this.rootGraph[itemId];
                if (node != null)
                {
                    if (this.parents.TryGetValue(node.Id, out var parent))
                        return parent;
                    if (this.visibleNodes.Contains(node.Id))
                        return node;
                }
                return GetCombinedItem(itemId);
            }
        }

        /// <summary>
        /// The node that shows the root: its combined node or the root node itself; else null.
        /// </summary>
        public GraphNode<T> this[RootReferrer root]
        {
            get
            {
                GraphNode<T> node = this.rootGraph[root];
                return node != null ? this.GetCollapsedGraphNode(node) : null;
            }
        }
        #endregion

        #region Nodes and edges
        public override GraphNode<T> GetNode(GraphNodeId graphNodeId)
        {
            if ((graphNodeId.RawId & GraphNodeId.FlagMask) != 0)
                return GetNodeFromIndex(GetNodeIndexFromId(graphNodeId));
            return this.rootGraph.GetNode(graphNodeId);
        }

        public override GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey)
        {
            return this.edges.TryGetValue(edgeKey, out var data) ? data : null;
        }

        public override ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> toNode)
        {
            return this.referrers.TryGetValue(toNode.Id, out var ids) ? ids : (ICollection<GraphNodeId>)new GraphNodeId[0];
        }

        internal override ICollection<GraphNodeId> GetReferrerNodesIds(GraphNode<T> sourceNode, ReferenceUsage includeWeakRef)
        {
            return this.references.TryGetValue(sourceNode.Id, out var ids) ? ids : (ICollection<GraphNodeId>)new GraphNodeId[0];
        }

        /// <summary>
        /// The node shown for a node of another graph over the same items: a single node is looked
        /// up by its item or root, a combined node by its id and key.
        /// </summary>
        public GraphNode<T> GetMatchingNode(GraphNode<T> node)
        {
            if (node == null)
                return null;
            if (node is CombinedGraphNode<T>)
            {
                var own = GetNode(node.Id);
                return own != null && Equals(own.NodeKey, node.NodeKey) ? own : null;
            }
            var single = this.rootGraph.GetMatchingNode(node);
            return single != null ? GetCollapsedGraphNode(single) : null;
        }

        /// <summary>
        /// The combined node that holds the node, or the node itself.
        /// </summary>
        public GraphNode<T> GetCollapsedGraphNode(GraphNode<T> node)
        {
            return (GraphNode<T>)GetCombinedNodeFor(node, true) ?? node;
        }

        /// <summary>
        /// The collapsed node that holds the node; with includeDynamic also a dynamic node.
        /// </summary>
        internal CombinedGraphNode<T> GetCombinedNodeFor(GraphNode<T> node, bool includeDynamic)
        {
            if (node == null)
                return null;
            this.parents.TryGetValue(node.Id, out var parent);
            if (!includeDynamic)
                return parent as CollapsedGraphNode<T>;
            if (parent == null && node is ItemGraphNode<T> itemNode)
                parent = GetCombinedItem(itemNode.ItemId);
            return parent;
        }

        internal GraphNodeId GetCombinedNodeFor(GraphNodeId nodeId)
        {
            return GetCombinedNodeFor(GetNode(nodeId), false)?.Id ?? GraphNodeId.Empty;
        }

        internal CombinedGraphNode<T> GetCurrentParent(SingleGraphNode<T> node, bool includeDynamic)
        {
            return GetCombinedNodeFor(node, includeDynamic);
        }

        internal DynamicGraphNode<T> GetDynamicNode(T itemId)
        {
            return GetCombinedItem(itemId);
        }

        internal bool IsCollapsed(GraphNode<T> node)
        {
            return this.parents.ContainsKey(node.Id);
        }

        internal ShortestNodeLayer<T> GetShortestLayer(GraphNode<T> node)
        {
            var layers = this.ShortestNodeLayers;
            if (node != null && this.nodeLayers.TryGetValue(node.Id, out int index) && index < layers.Count)
                return layers[index];
            return null;
        }

        internal GraphNodeId AllocateCollapsedId()
        {
            return GetUniqueNodeId();
        }

        internal CollapsedGraphNode<T> CreateCollapsedNode()
        {
            var node = CreateCollapsedNode(AllocateCollapsedId());
            this.collapsedNodes.Add(node.Id, node);
            NodeAdded(node);
            return node;
        }

        protected override GraphNodeId GetIdFromNodeIndex(int index)
        {
            return new GraphNodeId(index | GraphNodeId.FlagMask);
        }

        protected override int GetNodeIndexFromId(GraphNodeId id)
        {
            return id.RawId & ~GraphNodeId.FlagMask;
        }

        /// <summary>
        /// The item joins the combined node; with removeFromCurrent it first leaves the combined
        /// node it was in.
        /// </summary>
        internal void HandleItemAddedToCollapsed(CombinedGraphNode<T> combinedNode, SingleGraphNode<T> node, bool removeFromCurrent)
        {
            if (removeFromCurrent && this.parents.TryGetValue(node.Id, out var current) && current != combinedNode)
                RemoveFromRelatedOrCollapsed(current, node);

            if (combinedNode is CollapsedGraphNode<T> collapsed)
            {
                collapsed.AddInternal(node);
                if (!collapsed.Nodes.Contains(node.Id))
                    return;
            }
            this.parents[node.Id] = combinedNode;
        }

        internal void RemoveFromRelatedOrCollapsed(CombinedGraphNode<T> combinedNode, SingleGraphNode<T> node)
        {
            combinedNode.RemoveInternal(node);
            if (this.parents.TryGetValue(node.Id, out var current) && current == combinedNode)
                this.parents.Remove(node.Id);
        }

        internal void VerifyUpdateInProgress()
        {
            if (!this.updateInProgress)
                throw new InvalidOperationException("The collapsed graph is not being updated");
        }

        /// <summary>
        /// The base graph's nodes are about to change, so it must be a writeable one.
        /// </summary>
        internal void VerifyKnownBase()
        {
            if (this.rootGraph.IsFrozen)
                throw new InvalidOperationException("The base graph of the collapsed graph is frozen");
        }

        /// <summary>
        /// Sets the element types that the dynamic nodes add to the graph's contents; only while
        /// an update is in progress.
        /// </summary>
        internal void VerifySetDynamicNodeTypes(GraphElementType relatedTypes)
        {
            VerifyUpdateInProgress();
            AddContents(relatedTypes);
        }
        #endregion

        #region Collapsing
        /// <summary>
        /// Collapses the root graph: the nodes of the wanted contents (and the root path nodes of the
        /// level) are shown, layers wider than MaxLayerWidth are collapsed by node user data (the
        /// roots of a layer into one root node when CollapseRootNodes), nodes below
        /// MaxShortestRootPathHeight are collapsed vertically, and the edges are joined up.
        /// </summary>
        public void Update(int level, GraphElementType contents)
        {
            EnsureNotFrozen();
            BeginUpdate();
            this.updateInProgress = true;
            try
            {
                foreach (var node in this.collapsedNodes.Values.ToArray())
                {
                    node.ClearInternal();
                    NodeRemoved(node);
                }
                this.collapsedNodes.Clear();
                this.parents.Clear();

                this.visibleNodes = new HashSet<GraphNodeId>();
                foreach (var node in this.rootGraph.AllNodes)
                {
                    if (node.IsOrigin || (node.IsRootPathNode ? node.IsRootPathNodeAtLevel(level) : (node.NodeType & contents) != 0))
                        this.visibleNodes.Add(node.Id);
                }

                GraphElementType relatedTypes = UpdateRelatedItems();

                CollapseLayers();

                this.collapsedContents = contents | relatedTypes;
                this.collapsedLevel = level;

                UpdateEdges();
                this.shortestNodeLayers = null;
                this.nodeLayers = new Dictionary<GraphNodeId, int>();
                foreach (var layer in this.ShortestNodeLayers)
                {
                    foreach (var node in layer.AllNodes)
                        this.nodeLayers[node.Id] = layer.LayerIndex;
                }
            }
            finally
            {
                this.updateInProgress = false;
                EndUpdate();
            }
        }

        private void CollapseLayers()
        {
            int maxWidth = this.settings.MaxLayerWidth;
            int maxHeight = this.settings.MaxShortestRootPathHeight;
            var deepGroups = new Dictionary<object, CollapsedGraphNode<T>>();

            foreach (var layer in this.rootGraph.ShortestNodeLayers)
            {
                var nodes = layer.AllNodes.Where(n => this.visibleNodes.Contains(n.Id) && !this.parents.ContainsKey(n.Id)).ToList();
                bool belowHeight = maxHeight > 0 && layer.MinShortestRootPathDistance > maxHeight;

                if (belowHeight)
                {
                    // Vertical: one collapsed node per kind of node for all the layers too deep.
                    foreach (var node in nodes)
                    {
                        if (node.IsOrigin || node.IsRootNode)
                            continue;
                        object key = GetNodeUserData(node) ?? typeof(ItemGraphNode<T>);
                        if (!deepGroups.TryGetValue(key, out var collapsed))
                        {
                            collapsed = CreateCollapsedNode();
                            deepGroups.Add(key, collapsed);
                        }
                        HandleItemAddedToCollapsed(collapsed, (SingleGraphNode<T>)node, false);
                    }
                    continue;
                }

                if (maxWidth <= 0 || nodes.Count <= maxWidth)
                    continue;

                // Horizontal: nodes of the layer with the same user data share one collapsed node.
                var roots = nodes.Where(n => n.IsRootNode).ToList();
                if (this.settings.CollapseRootNodes && roots.Count > 1)
                {
                    var rootNode = CreateCollapsedRootNode(AllocateCollapsedId());
                    this.collapsedNodes.Add(rootNode.Id, rootNode);
                    NodeAdded(rootNode);
                    foreach (var node in roots)
                        HandleItemAddedToCollapsed(rootNode, (SingleGraphNode<T>)node, false);
                }

                foreach (var group in nodes.Where(n => !n.IsRootNode && !n.IsOrigin)
                                           .GroupBy(n => GetNodeUserData(n) ?? typeof(ItemGraphNode<T>)))
                {
                    var members = group.ToList();
                    if (members.Count < 2)
                        continue;
                    var collapsed = CreateCollapsedNode();
                    foreach (var node in members)
                        HandleItemAddedToCollapsed(collapsed, (SingleGraphNode<T>)node, false);
                }
            }
        }

        /// <summary>
        /// Each edge between shown nodes of the root graph is moved to the nodes that show its ends;
        /// edges that end up inside one combined node are dropped, and edges that meet combine their
        /// data. The dynamic nodes get the edges that the subclass finds for them.
        /// </summary>
        private void UpdateEdges()
        {
            this.edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
            this.references = new Dictionary<GraphNodeId, List<GraphNodeId>>();
            this.referrers = new Dictionary<GraphNodeId, List<GraphNodeId>>();

            foreach (var edge in this.rootGraph.AllEdges)
            {
                var from = edge.FromNode;
                var to = edge.ToNode;
                if (!this.visibleNodes.Contains(from.Id) || !this.visibleNodes.Contains(to.Id))
                    continue;

                var shownFrom = GetCollapsedGraphNode(from);
                var shownTo = GetCollapsedGraphNode(to);
                if (shownFrom == shownTo)
                    continue;

                var key = new GraphEdgeKey<T>(shownFrom, shownTo);
                if (this.edges.TryGetValue(key, out var data))
                {
                    data.Combine(edge.Data);
                }
                else
                {
                    if (shownFrom is CombinedGraphNode<T> || shownTo is CombinedGraphNode<T>)
                    {
                        data = GetCollapsedEdgeData(key) ?? edge.Data.Clone();
                        data.Combine(edge.Data);
                    }
                    else
                    {
                        data = edge.Data;
                    }
                    AddEdge(key, data);
                }
            }

            var set = new HashSet<GraphNodeId>();
            foreach (var dynamicNode in this.DynamicNodes.ToArray())
            {
                set.Clear();
                VerifyDynamicNodeElementTypes(dynamicNode, set);
                foreach (var toId in set)
                    AddDynamicEdge(dynamicNode.Id, toId);
            }

            if (this.DynamicNodesCount > 0)
            {
                foreach (var id in this.visibleNodes.ToArray())
                {
                    if (!(this.rootGraph.GetNode(id) is SingleGraphNode<T> single))
                        continue;
                    set.Clear();
                    VerifyDynamicNodeElementTypes(single, set);
                    var shownFrom = GetCollapsedGraphNode(single);
                    foreach (var toId in set)
                        AddDynamicEdge(shownFrom.Id, toId);
                }
            }
        }

        private void AddDynamicEdge(GraphNodeId fromId, GraphNodeId toId)
        {
            var to = GetNode(toId);
            if (to == null)
                return;
            toId = GetCollapsedGraphNode(to).Id;
            if (fromId == toId)
                return;
            var key = new GraphEdgeKey<T>(fromId, toId);
            if (!this.edges.ContainsKey(key))
                AddEdge(key, GetCollapsedEdgeData(key));
        }

        private void AddEdge(GraphEdgeKey<T> key, GraphEdgeData<T> data)
        {
            this.edges.Add(key, data);
            if (!this.references.TryGetValue(key.FromNode, out var refs))
                this.references.Add(key.FromNode, refs = new List<GraphNodeId>());
            refs.Add(key.ToNode);
            if (!this.referrers.TryGetValue(key.ToNode, out var refBy))
                this.referrers.Add(key.ToNode, refBy = new List<GraphNodeId>());
            refBy.Add(key.FromNode);
        }
        #endregion
    }
}
