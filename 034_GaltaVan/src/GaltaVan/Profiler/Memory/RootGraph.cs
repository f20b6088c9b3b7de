/*
 * Holds a memory graph of item nodes and root nodes, kept in dictionaries by id and by root
 * referrer, with the typed edges between them, and answers which root paths pass through a given
 * node or edge. Nodes are added through the AddItemNode and AddRootInstanceNode overloads and
 * linked with AddEdge, which also keeps each node's reference and referrer lists in step with the
 * edge dictionary. Merge and the copy constructor build a graph from another one by adding all its
 * nodes first and then its edges. The GetRootPathInstances overloads start walks from the chosen
 * node or edge and find the shortest-path nodes nearest to it. They then copy the edges of the
 * shortest routes into a new SubRootGraph with breadth-first passes over the values the walks
 * record for each node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using GaltaVan.Threading;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// T has to be IEquatable because ids key the item dictionary and the constructor compares the
    /// origin id with default(T).
    /// </summary>
    public class RootGraph<T> : RootGraphBase<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// int.MaxValue marks a depth, level or distance as unset; the add methods skip any
        /// distance equal to int.MaxValue when they widen maxDepth.
        /// </summary>
        public const int InvalidNodeDepth = int.MaxValue;
        public const int InvalidNonShortestNodeLevel = int.MaxValue;

        /// <summary>
        /// This is the same value the one-argument CreateEdgeData passes, so edges created that way
        /// start with no hot reference level.
        /// </summary>
        public const int InvalidHotReferenceLevel = int.MaxValue;

        /// <summary>
        /// Cached layers: null until ShortestNodeLayers is first read, and rebuilt at the end of
        /// every Merge; adding or removing nodes directly does not reset it.
        /// </summary>
        private ShortestNodeLayer<T>[] shortestNodeLayers;

        /// <summary>
        /// Stays null when the constructor gets default(T) or a graph without an origin; the walks
        /// compare nodes with this reference to tell when they have reached the origin.
        /// </summary>
        private ItemGraphNode<T> originItem;
        /// <summary>
        /// Largest shortest distance seen among shortest-path item nodes and root nodes; every add
        /// can widen it, nothing here lowers it, and int.MaxValue is never stored.
        /// </summary>
        private int maxDepth;

        /// <summary>
        /// Item nodes by id, one node per id; Merge and AddReferences read it with the indexer,
        /// which throws KeyNotFoundException for an absent id.
        /// </summary>
        Dictionary<T, ItemGraphNode<T>> itemNodeDict;
        /// <summary>
        /// Root nodes by their RootReferrer, one node per referrer.
        /// </summary>
        private Dictionary<RootReferrer, RootGraphNode<T>> rootNodeDict;
        /// <summary>
        /// Edge data per from/to key; each entry is matched by one entry in the source node's
        /// references and one in the target node's referrers, which AddEdge and RemoveNode keep in
        /// step.
        /// </summary>
        private Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>> edgeDict;

        /// <summary>
        /// Gets an edge only once, when SetHotReference first sets that edge's HotPath bit; that
        /// bit check keeps Add from meeting a key twice.
        /// </summary>
        private Dictionary<GraphEdgeKey<T>, bool> hotEdgeDict;

        /// <summary>
        /// Union of the types of everything added, built with bitwise OR, so flags accumulate and
        /// are never cleared.
        /// </summary>
        private GraphElementType contentsType;
        /// <summary>
        /// Both hot path fields are set from outside through the internal setters; Merge keeps the
        /// larger level and ORs the flag.
        /// </summary>
        private int hotPathLevel;
        private bool maxHotPathLevelReached;

        #region Constructors
        public RootGraph(T originItem)
        {
            this.edgeDict = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
            this.hotEdgeDict = new Dictionary<GraphEdgeKey<T>, bool>();
            this.itemNodeDict = new Dictionary<T, ItemGraphNode<T>>();
            this.rootNodeDict = new Dictionary<RootReferrer, RootGraphNode<T>>();
            // Only an origin that differs from default(T) is added, at distance 0; with int ids,
            // for example, an origin of 0 leaves the graph with no origin node and contentsType at
            // its default.
            if(!originItem.Equals(default(T)))
            {
                AddItemNode(originItem, GraphElementType.Origin, 0, out this.originItem);
                this.contentsType = GraphElementType.Origin;
            }
        }

        public RootGraph(RootGraph<T> retrievedGraph)
        {
            // The copy adds the other graph's origin first, at distance 0 with the Origin type,
            // and then takes every node and edge through Merge, which also rebuilds the shortest
            // node layers.
            this.edgeDict = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
            this.hotEdgeDict = new Dictionary<GraphEdgeKey<T>, bool>();
            this.itemNodeDict = new Dictionary<T, ItemGraphNode<T>>();
            ItemGraphNode<T> origin = retrievedGraph.OriginItem;
            if (origin != null)
            {
                this.AddItemNode(origin.NodeId, GraphElementType.Origin, 0, out this.originItem);
            }
            // rootNodeDict is created before Merge because Merge fills it; AddItemNode for the
            // origin above only touches the item dictionary.
            this.rootNodeDict = new Dictionary<RootReferrer, RootGraphNode<T>>();
            this.Merge(retrievedGraph);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the origin item node of the graph.
        /// </summary>
        public override ItemGraphNode<T> OriginItem
        {
            get { return this.originItem; }
        }

        /// <summary>
        /// Gets the maximum number of nodes before the longest shortest path.
        /// </summary>
        public override int MaxDepth
        {
            get { return this.maxDepth; }
        }

        /// <summary>
        /// Gets the shortest node layers of the graph.
        /// </summary>
        public override ReadOnlyCollection<ShortestNodeLayer<T>> ShortestNodeLayers
        {
            get
            {
                // The layers are built on the first read and cached until the next Merge.
                if (this.shortestNodeLayers == null)
                    BuildShortestNodeLayers();

                // Each read wraps the cached array in a new read-only view, so a view taken before
                // a Merge keeps showing the array that existed then.
                return new ReadOnlyCollection<ShortestNodeLayer<T>>(this.shortestNodeLayers);
            }
        }

        /// <summary>
        /// Builds the <see cref="ShortestNodeLayers"/> of this graph.
        /// </summary>
        private void BuildShortestNodeLayers()
        {
            this.shortestNodeLayers = BuildShortestNodeLayers_Array();
        }

        /// <summary>
        /// Gets the type of items contained in this graph.
        /// </summary>
        public GraphElementType Contents
        {
            get { return this.contentsType; }
        }

        /// <summary>
        /// Gets the hot reference path level, i.e. how many times in a row
        /// a hot reference have been found in a chain of hot references.
        /// </summary>
        public int HotPathLevel
        {
            get { return this.hotPathLevel; }
            internal set { this.hotPathLevel = value; }
        }

        /// <summary>
        /// Gets whether the maximum hot path level has been reached,
        /// which means that some hot references might have been skipped because of this.
        /// </summary>
        public bool MaxHotPathLevelReached
        {
            get { return this.maxHotPathLevelReached; }
            internal set { this.maxHotPathLevelReached = value; }
        }

        /// <summary>
        /// Sets the contents of this graph (used to build sub graphs).
        /// </summary>
        /// <param name="contents"></param>
        internal void SetContentsType(GraphElementType contents)
        {
            // Flags are ORed in, so a call can add content types but never remove them.
            this.contentsType |= contents;
        }
        #endregion

        #region Retrieving nodes

        #region Retrieving ItemNodes
        /// <summary>
        /// Tries to get the memory item instance with the specified ID.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ItemGraphNode<T> this[T key]
        {
            get
            {
                ItemGraphNode<T> val;
                // An unknown id yields null instead of an exception.
                if (this.itemNodeDict.TryGetValue(key, out val))
                    return val;

                return null;
            }
        }

        /// <summary>
        /// Determines whether the graph contains the specified item.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsItemNode(T id)
        {
            return this.itemNodeDict.ContainsKey(id);
        }

        /// <summary>
        /// Determines whether this graph contains the specified node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool ContainsNode(GraphNode<T> node)
        {
            // Nodes are matched by id or root referrer, not by reference, so a node from another
            // graph with the same id counts as contained.
            ItemGraphNode<T> itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
                return ContainsItemNode(itemNode.NodeId);

            RootGraphNode<T> rootInstanceNode = node as RootGraphNode<T>;
            if (rootInstanceNode != null)
                return this.rootNodeDict.ContainsKey(rootInstanceNode.Root);

            return false;
        }

        /// <summary>
        /// Gets the corresponding node in this graph (of a graph has been merged into this one).
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public GraphNode<T> GetMatchingNode(GraphNode<T> node)
        {
            // Lookup goes by id or root referrer; null comes back when there is no match or the
            // node is neither an item node nor a root node.
            ItemGraphNode<T> itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
            {
                ItemGraphNode<T> matchingNode;
                this.itemNodeDict.TryGetValue(itemNode.NodeId, out matchingNode);
                return matchingNode;
            }

            RootGraphNode<T> rootInstanceNode = node as RootGraphNode<T>;
            if (rootInstanceNode != null)
            {
                RootGraphNode<T> matchingNode;
                this.rootNodeDict.TryGetValue(rootInstanceNode.Root, out matchingNode);
                return matchingNode;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Both AddInternalItemNode and AddItemNode create nodes here, so an override changes the
        /// node type for every item node this graph adds.
        /// </summary>
        protected virtual ItemGraphNode<T> CreateItemNode(GraphElementType type, T instanceId, int minShortestDistance, int maxShortestDistance, int nonShortestLevel)
        {
            return new ItemGraphNode<T>(type, instanceId, minShortestDistance, maxShortestDistance, nonShortestLevel);
        }

        internal virtual GraphEdgeData<T> CreateEdgeData(GraphElementType edgeType, int hotReferenceLevel)
        {
            return new GraphEdgeData<T>(edgeType, hotReferenceLevel);
        }

        internal GraphEdgeData<T> CreateEdgeData(GraphElementType edgeType)
        {
            // int.MaxValue equals InvalidHotReferenceLevel, so the edge starts without a hot
            // reference level.
            return CreateEdgeData(edgeType, int.MaxValue);
        }

        /// <summary>
        /// Force-adds an item node (used when populating the graph).
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="type"></param>
        /// <param name="shortestDistance"></param>
        /// <param name="maxShortestDistance"></param>
        /// <param name="nonShortestLevel"></param>
        /// <returns></returns>
        internal ItemGraphNode<T> AddInternalItemNode(T instanceId, GraphElementType type, int shortestDistance, int maxShortestDistance, int nonShortestLevel)
        {
            // Only a node with the ShortestPath bit and a real max distance widens maxDepth: a
            // ShortestPath node with maxShortestDistance 4 lifts maxDepth from 2 to 4, while
            // int.MaxValue or a missing bit leaves it unchanged.
            if ((type & GraphElementType.ShortestPath) != 0 && maxShortestDistance != int.MaxValue)
                this.maxDepth = Math.Max(maxShortestDistance, this.maxDepth);

            // Unlike AddItemNode, this neither merges into an existing node nor ORs the type into
            // contentsType.
            ItemGraphNode<T> itemNode = CreateItemNode(type, instanceId, shortestDistance, maxShortestDistance, nonShortestLevel);
            // Dictionary.Add throws ArgumentException if the id is already present, so callers
            // must add each id once.
            this.itemNodeDict.Add(instanceId, itemNode);
            return itemNode;
        }

        /// <summary>
        /// Adds an item node.
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="type"></param>
        /// <param name="shortestDistance"></param>
        /// <param name="maxShortestDistance"></param>
        /// <param name="nonShortestLevel"></param>
        /// <param name="itemNode"></param>
        /// <returns></returns>
        internal AddStatus AddItemNode(T instanceId, GraphElementType type, int shortestDistance, int maxShortestDistance, int nonShortestLevel, out ItemGraphNode<T> itemNode)
        {
            // Same depth rule as AddInternalItemNode: only ShortestPath nodes with a max distance
            // other than int.MaxValue count.
            if ((type & GraphElementType.ShortestPath) != 0 && maxShortestDistance != int.MaxValue)
                this.maxDepth = Math.Max(maxShortestDistance, this.maxDepth);

            // The type is ORed into the contents even when the node already exists and nothing
            // else changes.
            this.contentsType |= type;

            // For an existing node, UpdateTypeAndDistances decides between Updated and Exists, and
            // the existing node is handed back instead of a new one.
            if (this.itemNodeDict.TryGetValue(instanceId, out itemNode))
            {
                if(itemNode.UpdateTypeAndDistances(type, shortestDistance, maxShortestDistance, nonShortestLevel))
                {
                    return AddStatus.Updated;
                }
                return AddStatus.Exists;
            }

            itemNode = CreateItemNode(type, instanceId, shortestDistance, maxShortestDistance, nonShortestLevel);
            this.itemNodeDict.Add(instanceId, itemNode);
            return AddStatus.Added;
        }

        internal AddStatus AddItemNode(T instanceId, GraphElementType type, int distance, out ItemGraphNode<T> itemNode)
        {
            // One distance serves as both the min and the max shortest distance, and the
            // non-shortest level is left at int.MaxValue.
            return AddItemNode(instanceId, type, distance, distance, int.MaxValue, out itemNode);
        }

        /// <summary>
        /// Adds a copy of an item node or a root instance node from another graph.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="addedNode"></param>
        /// <returns></returns>
        internal AddStatus AddItemNode(GraphNode<T> node, out SingleGraphNode<T> addedNode)
        {
            // Item nodes are copied with their type, both shortest distances and their
            // non-shortest level.
            ItemGraphNode<T> itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
            {
                ItemGraphNode<T> thisItemNode;
                AddStatus status = AddItemNode(itemNode.NodeId, node.NodeType, node.ShortestDistance, node.MaxShortestDistance, node.NonShortestRootPathLevel, out thisItemNode);
                addedNode = thisItemNode;
                return status;
            }

            // Root nodes carry over only their referrer and shortest distance.
            RootGraphNode<T> rootNode = node as RootGraphNode<T>;
            if (rootNode != null)
            {
                RootGraphNode<T> thisRootNode;
                AddStatus status = AddRootInstanceNode(rootNode.Root, node.ShortestDistance, out thisRootNode);
                addedNode = thisRootNode;
                return status;
            }

            // Any other node kind adds nothing and reports Exists with a null node.
            addedNode = null;
            return AddStatus.Exists;
        }

        #region Retrieving RootInstanceNodes
        /// <summary>
        /// Gets the <see cref="RootGraphNode{T}"/> matching the specified root.
        /// </summary>
        public RootGraphNode<T> this[RootReferrer key]
        {
            get
            {
                RootGraphNode<T> val;
                if (this.rootNodeDict.TryGetValue(key, out val))
                    return val;

                return null;
            }
        }
        #endregion
        #endregion

        #region Accessing Edges
        public override ICollection<GraphNode<T>> GetReferrerNodes(GraphNode<T> toNode)
        {
            // The cast throws InvalidCastException for any node that is not a SingleGraphNode; the
            // list is the one AddEdge and RemoveNode maintain on the node.
            SingleGraphNode<T> singleNode = (SingleGraphNode<T>)toNode;
            return singleNode.Referrers;
        }

        internal override ICollection<GraphNode<T>> GetReferenceNodes(GraphNode<T> fromNode, ReferenceFilter filter)
        {
            // This reads the node's references list the same way GetReferrerNodes reads referrers.
            SingleGraphNode<T> singleNode = (SingleGraphNode<T>)fromNode;
            return singleNode.References;
        }
        #endregion

        /// <summary>
        /// Adds a root instance node (used when populating the graph).
        /// </summary>
        /// <param name="instanceHome"></param>
        /// <param name="distance"></param>
        /// <param name="rootInstanceNode"></param>
        /// <returns>Whether the instance node was added or already existed.</returns>
        internal AddStatus AddRootInstanceNode(RootReferrer instanceHome, int distance, out RootGraphNode<T> rootInstanceNode)
        {
            // Root nodes widen maxDepth by their distance whenever it is not int.MaxValue, with no
            // ShortestPath check.
            if (distance != int.MaxValue)
                this.maxDepth = Math.Max(distance, this.maxDepth);

            // An existing root node is reported as Exists and keeps its distance; unlike item
            // nodes, it is never updated.
            if (this.rootNodeDict.TryGetValue(instanceHome, out rootInstanceNode))
                return AddStatus.Exists;

            rootInstanceNode = new RootGraphNode<T>(instanceHome, distance);
            // The root node's type is ORed into the contents only when the node is created.
            this.contentsType |= rootInstanceNode.NodeType;
            this.rootNodeDict.Add(instanceHome, rootInstanceNode);
            return AddStatus.Added;
        }

        #region Iterators
        /// <summary>
        /// Gets a enumerator of all item nodes.
        /// </summary>
        /// <returns></returns>
        public ICollection<ItemGraphNode<T>> ItemNodes
        {
            // This is the dictionary's live value collection; adding or removing nodes while
            // enumerating it throws InvalidOperationException.
            get { return this.itemNodeDict.Values; }
        }

        /// <summary>
        /// Gets a enumerator of all root instance nodes.
        /// </summary>
        /// <returns></returns>
        public ICollection<RootGraphNode<T>> RootNodes
        {
            get { return this.rootNodeDict.Values; }
        }

        public IEnumerable<GraphNode<T>> AllNodes
        {
            get
            {
                // Items come first and roots after, produced lazily, so the dictionaries must not
                // change during the enumeration.
                foreach (ItemGraphNode<T> itemNode in this.itemNodeDict.Values)
                {
                    yield return itemNode;
                }

                foreach (RootGraphNode<T> rootInstanceNode in this.rootNodeDict.Values)
                {
                    yield return rootInstanceNode;
                }
            }
        }

        public IEnumerable<GraphEdge<T>> AllEdges
        {
            get
            {
                // A new GraphEdge is built for each entry, in the dictionary's enumeration order.
                foreach (KeyValuePair<GraphEdgeKey<T>, GraphEdgeData<T>> pair in this.edgeDict)
                {
                    yield return new GraphEdge<T>(pair.Key, pair.Value);
                }
            }
        }
        #endregion

        #region Adding Edges and Removing Nodes
        public override GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey)
        {
            GraphEdgeData<T> data;
            // Returns null when the edge is absent; SetHotReference and the edge overload of
            // GetRootPathInstances turn that into an ArgumentException.
            this.edgeDict.TryGetValue(edgeKey, out data);
            return data;
        }

        public bool TryGetEdge(GraphEdgeKey<T> edgeKey, out GraphEdge<T> edge)
        {
            GraphEdgeData<T> data;
            if (this.edgeDict.TryGetValue(edgeKey, out data))
            {
                edge = new GraphEdge<T>(edgeKey, data);
                return true;
            }
            else
            {
                edge = default(GraphEdge<T>);
                return false;
            }
        }

        public bool TryGetEdge(GraphNode<T> fromNode, GraphNode<T> toNode, out GraphEdge<T> edge)
        {
            // Builds the key from the two nodes and defers to the key overload.
            GraphEdgeKey<T> edgeKey = new GraphEdgeKey<T>(fromNode, toNode);
            return TryGetEdge(edgeKey, out edge);
        }

        internal AddStatus AddEdge(SingleGraphNode<T> fromNode, ItemGraphNode<T> toNode, GraphEdgeData<T> data)
        {
            // Only a new edge appends to the source's references and the target's referrers; an
            // existing edge merges the new data through UpdateEdgeData and leaves both node lists
            // as they are.
            var edgeKey = new GraphEdgeKey<T>(fromNode, toNode);

            GraphEdgeData<T> existingData;

            if (this.edgeDict.TryGetValue(edgeKey, out existingData))
            {
                if (existingData.UpdateEdgeData(data))
                {
                    return AddStatus.Updated;
                }
                return AddStatus.Exists;
            }

            // The data object is stored as given, so Merge passes its data through Clone before
            // calling here.
            this.edgeDict.Add(edgeKey, data);
            fromNode.AddReference(toNode);
            toNode.AddReferrer(fromNode);

            return AddStatus.Added;
        }

        /// <summary>
        /// Removes a node from the graph.
        /// Also removes any edges on that node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        /// <remarks>This method doesn't update the shortest path data!</remarks>
        internal bool RemoveNode(SingleGraphNode<T> node)
        {
            // Removal goes by the dictionary that matches the node kind; a node that is not
            // present returns false and leaves every edge as it is.
            bool removed = false;
            ItemGraphNode<T> itemNode = node as ItemGraphNode<T>;
            if (itemNode != null)
            {
                removed = this.itemNodeDict.Remove(itemNode.NodeId);
            }
            else
            {
                RootGraphNode<T> rootNode = node as RootGraphNode<T>;
                if (rootNode != null)
                {
                    removed = this.rootNodeDict.Remove(rootNode.Root);
                }
            }

            if (removed)
            {
                // Keys are collected first because removing from edgeDict while enumerating its
                // keys would throw InvalidOperationException.
                List<GraphEdgeKey<T>> edgesToRemove = new List<GraphEdgeKey<T>>();
                foreach (GraphEdgeKey<T> edgeKey in this.edgeDict.Keys)
                {
                    bool remove = false;
                    // For an incoming edge, the source node drops its reference to the removed
                    // node.
                    if (Object.ReferenceEquals(edgeKey.ToNode, node))
                    {
                        remove = true;
                        ((SingleGraphNode<T>)edgeKey.FromNode).RemoveReference(itemNode);
                    }

                    // For an outgoing edge, the target drops the removed node as a referrer; the
                    // cast holds because AddEdge only accepts item nodes as targets.
                    if (Object.ReferenceEquals(edgeKey.FromNode, node))
                    {
                        remove = true;
                        ((ItemGraphNode<T>)edgeKey.ToNode).RemoveReferrer(node);
                    }
                    if (remove)
                        edgesToRemove.Add(edgeKey);
                }

                foreach (GraphEdgeKey<T> edgeKey in edgesToRemove)
                {
                    this.edgeDict.Remove(edgeKey);
                }
            }

            return removed;
        }
        #endregion

        #region Merging With Another Graph

        /// <summary>
        /// Merges this graph with another graph.
        /// All items in the other graph will be added to this one.
        /// For all items in the other graph, all references that originate from an item in that other graph will be added.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Merge(RootGraph<T> other)
        {
            // All nodes are copied in two passes before any edge, because AddReferences looks up
            // every edge target with the dictionary indexer and would throw KeyNotFoundException
            // for a node not yet added.
            bool updated = false;
            SingleGraphNode<T> thisItem;
            foreach (ItemGraphNode<T> otherItem in other.itemNodeDict.Values)
            {
                // An add counts as a change whenever its status differs from default(AddStatus).
                if (AddItemNode(otherItem, out thisItem) != default(AddStatus))
                {
                    updated = true;
                }
            }

            RootGraphNode<T> thisRootNode;
            foreach (RootGraphNode<T> otherRootNode in other.rootNodeDict.Values)
            {
                if (AddRootInstanceNode(otherRootNode.Root, otherRootNode.ShortestDistance, out thisRootNode) != default(AddStatus))
                {
                    updated = true;
                }
            }

            ItemGraphNode<T> matchingThisNode;

            foreach (ItemGraphNode<T> otherItem in other.itemNodeDict.Values)
            {
                // The indexer cannot miss here because the first pass added every item id of the
                // other graph.
                matchingThisNode = this.itemNodeDict[otherItem.NodeId];
                if (AddReferences(matchingThisNode, otherItem, other))
                {
                    updated = true;
                }
            }

            RootGraphNode<T> matchingThisRootNode;
            foreach (RootGraphNode<T> otherRootNode in other.rootNodeDict.Values)
            {
                matchingThisRootNode = this.rootNodeDict[otherRootNode.Root];
                if (AddReferences(matchingThisRootNode, otherRootNode, other))
                {
                    updated = true;
                }
            }
            // These fields are combined with the other graph's values, so after a merge maxDepth,
            // contents, hot path level and the max-level flag cover both graphs.
            this.maxDepth = Math.Max(this.maxDepth, other.maxDepth);
            this.contentsType |= other.contentsType;
            this.hotPathLevel = Math.Max(this.hotPathLevel, other.hotPathLevel);
            this.maxHotPathLevelReached |= other.maxHotPathLevelReached;
            // The layers are rebuilt eagerly, so ShortestNodeLayers reflects the merged graph on
            // its next read.
            BuildShortestNodeLayers();
            return updated;
        }

        private bool AddReferences(SingleGraphNode<T> thisNode, SingleGraphNode<T> otherNode, RootGraph<T> otherGraph)
        {
            bool updated = false;
            // Rebuilds each outgoing edge of otherNode in this graph: the key is built from the
            // other graph's nodes to read that graph's edge data, while the new edge links this
            // graph's matching nodes.
            ICollection<GraphNode<T>> otherReferences = otherNode.References;

            ItemGraphNode<T> thisItemRef;
            GraphEdgeKey<T> edgeKey;

            foreach (ItemGraphNode<T> otherItemRef in otherReferences)
            {
                thisItemRef = this.itemNodeDict[otherItemRef.NodeId];
                edgeKey = new GraphEdgeKey<T>(otherNode, otherItemRef);
                // The edge data read from the other graph goes through Clone before AddEdge stores
                // it.
                if (AddEdge(thisNode, thisItemRef, otherGraph.GetEdgeData(edgeKey).Clone()) != default(AddStatus))
                {
                    updated = true;
                }
            }

            return updated;
        }

        internal void SetHotReference(GraphEdgeKey<T> edgeKey, int hotReferenceLevel)
        {
            // Throws ArgumentException if the edge has not been added yet.
            GraphEdgeData<T> edgeData = GetEdgeData(edgeKey);
            if (edgeData == null)
                throw new ArgumentException("A hot reference edge must already by added to the graph");

            // Only the first call for an edge sets the HotPath bit and adds the edge to
            // hotEdgeDict, so a repeat call does nothing and cannot throw on a duplicate key.
            if ((edgeData.EdgeType & GraphElementType.HotPath) == 0)
            {
                edgeData.UpdateEdgeType(GraphElementType.HotPath);
                this.hotEdgeDict.Add(edgeKey, true);

                // If we for some reason move through this node in more than one hot reference path we only store the level for the first path.
                edgeData.HotReferenceLevel = hotReferenceLevel;
            }
        }
        internal void SetNonShortestPathBits()
        {
            // Two passes: every non-shortest-path node gets its totals reset first, and only then
            // does each shortest-path node run its walks, so a total written by one walk is not
            // wiped out by a later reset.
            foreach (ItemGraphNode<T> node in this.ItemNodes)
            {
                if (node.IsNonShortestRootPathNode)
                {
                    // We have to initilize these totals.
                    node.SetMaxNonShortestNodeTotal(int.MinValue);
                    node.SetMinNonShortestNodeTotal(int.MaxValue);
                }
            }

            foreach (ItemGraphNode<T> node in this.ItemNodes)
            {
                if (node.IsShortestRootPathNode)
                {
                    SetNonShortestPathBits(node);
                }
            }
        }

        private void SetNonShortestPathBits(ItemGraphNode<T> node)
        {
            // From a shortest-path node, one walk goes over referrers and one over references
            // along NonShortestPath edges. Each walk passes only through non-shortest-path nodes
            // and gives up at any other node.
            int shortestDistance = node.ShortestDistance;

            WalkReferrers(node, false, GraphElementType.NonShortestPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (fromNode.IsNonShortestRootPathNode)
                {
                    ((ItemGraphNode<T>)fromNode).SetMinNonShortestNodeTotal(Math.Min(shortestDistance, fromNode.ShortestDistance));
                    return ReferenceWalkerAction.Follow;
                }

                return ReferenceWalkerAction.NoFollow;
            }
            );

            WalkReferences(node, false, GraphElementType.NonShortestPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (fromNode.IsNonShortestRootPathNode)
                {
                    ((ItemGraphNode<T>)fromNode).SetMaxNonShortestNodeTotal(Math.Max(shortestDistance, fromNode.MaxShortestDistance));
                    return ReferenceWalkerAction.Follow;
                }

                return ReferenceWalkerAction.NoFollow;
            }
            );
        }
        #endregion

        #region GetRootPathInstances

        /// <summary>
        /// Gets the sub graph of all root paths that pass through the specified node.
        /// </summary>
        /// <param name="throughNode">The node through which all paths must pass to be included.</param>
        /// <param name="nodeFilter">Optional filter that determines whether a node should be included in the path (or null to accept all nodes).</param>
        /// <param name="onlyShortest">Whether only shortest root path nodes should be followed.</param>
        /// <param name="worker">Optional worker that is checked for cancellation.</param>
        public SubRootGraph<T> GetRootPathInstances(SingleGraphNode<T> throughNode, Predicate<GraphNode<T>> nodeFilter, bool onlyShortest, AsyncWorkerBase worker)
        {

            // Walks write straight into this subgraph, so ancestor lookups below can already add
            // routes before the two main passes run.
            SubRootGraph<T> subgraph = new SubRootGraph<T>();

            IList<SingleGraphNode<T>> shortestRootPathNodes, nonShortestRootPathNodes;
            ICollection<RootGraphNode<T>> rootInstancesFilter = null;
            RootGraphNode<T> rootThroughNode = throughNode as RootGraphNode<T>;
            // For a root node, the targets of its shortest-path edges start both passes, and the
            // root becomes the one-element root filter.
            if (rootThroughNode != null)
            {
                rootInstancesFilter = new RootGraphNode<T>[] { rootThroughNode };
                shortestRootPathNodes = new List<SingleGraphNode<T>>();
                nonShortestRootPathNodes = shortestRootPathNodes;
                foreach (GraphEdge<T> edge in GetReferences(rootThroughNode))
                {
                    if ((edge.EdgeType & GraphElementType.ShortestPath) != 0)
                    {
                        shortestRootPathNodes.Add((SingleGraphNode<T>)edge.ToNode);
                    }
                }
            }
            else if (!throughNode.IsShortestRootPathNode)
            {
                // A node off every shortest path is first linked to nearby shortest-path nodes:
                // those found over referrers start the referrer pass, and those found over
                // references start the reference pass.
                shortestRootPathNodes = GetAncestorShortestNodes(throughNode, nodeFilter, subgraph);
                nonShortestRootPathNodes = GetAncestorNonShortestNodes(throughNode, nodeFilter, subgraph);
            }
            else
            {
                // A shortest-path node serves directly as the single start for both passes.
                shortestRootPathNodes = new SingleGraphNode<T>[] { throughNode };
                nonShortestRootPathNodes = shortestRootPathNodes;
            }

            foreach (SingleGraphNode<T> node in shortestRootPathNodes)
            {
                // Cancellation is checked only between start nodes, not during a single walk.
                if (worker != null)
                    worker.CheckCancelled();
                GetRootPathInstancesCore(node, rootInstancesFilter, onlyShortest, nodeFilter, subgraph);
            }

            foreach (SingleGraphNode<T> node in nonShortestRootPathNodes)
            {
                if (worker != null)
                    worker.CheckCancelled();
                GetRootPathInstances_References(node, nodeFilter, subgraph);
            }

            return subgraph;
        }

        public SubRootGraph<T> GetRootPathInstances(SingleGraphNode<T> throughNode, bool onlyShortest, AsyncWorkerBase worker)
        {
            // A null filter accepts every node, and a null worker skips every cancellation check.
            return GetRootPathInstances(throughNode, null, onlyShortest, worker);
        }

        public SubRootGraph<T> GetRootPathInstances(SingleGraphNode<T> throughNode, bool onlyShortest)
        {
            return GetRootPathInstances(throughNode, null, onlyShortest, null);
        }

        public SubRootGraph<T> GetRootPathInstances(SingleGraphNode<T> throughNode, Predicate<GraphNode<T>> nodeFilter, bool onlyShortest)
        {
            return GetRootPathInstances(throughNode, nodeFilter, onlyShortest, null);
        }

        /// <summary>
        /// Gets the sub graph of all root paths that pass through the specified edge.
        /// </summary>
        /// <param name="throughEdge">The edge through which all paths must pass to be included.</param>
        /// <param name="onlyShortest">Whether only shortest root path nodes should be followed.</param>
        public SubRootGraph<T> GetRootPathInstances(GraphEdgeKey<T> throughEdge, bool onlyShortest)
        {
            SubRootGraph<T> subgraph = new SubRootGraph<T>();

            IList<SingleGraphNode<T>> shortestRootPathNodes, nonShortestRootPathNodes;
            ICollection<RootGraphNode<T>> rootInstancesFilter = null;
            SingleGraphNode<T> fromNode = throughEdge.FromNode as SingleGraphNode<T>;
            SingleGraphNode<T> toNode = throughEdge.ToNode as SingleGraphNode<T>;
            // Throws unless both ends are SingleGraphNodes.
            if (fromNode == null || toNode == null)
                throw new ArgumentException("Invalid edge, it must be between two SingleGraphNodes", "throughEdge");

            GraphEdgeData<T> edgeData = GetEdgeData(throughEdge);
            // Throws if the edge is not in this graph.
            if (edgeData == null)
                throw new ArgumentException("Edge doesn't exist in graph");

            // The edge itself goes in first, so it is part of the result whatever the walks find.
            subgraph.AddEdge(new GraphEdge<T>(throughEdge, edgeData));

            RootGraphNode<T> rootFromNode = fromNode as RootGraphNode<T>;
            if (rootFromNode != null)
            {
                // When the edge leaves a root, the targets of that root's shortest-path edges
                // start the referrer pass.
                shortestRootPathNodes = new List<SingleGraphNode<T>>();
                rootInstancesFilter = new RootGraphNode<T>[] { rootFromNode };
                foreach (GraphEdge<T> edge in GetReferences(rootFromNode))
                {
                    // This tests the ShortestPath bit, like the node overload, so an edge that has
                    // other flags set as well is still included.
                    if ((edge.EdgeType & GraphElementType.ShortestPath) != 0)
                    {
                        shortestRootPathNodes.Add((SingleGraphNode<T>)edge.ToNode);
                    }
                }
            }
            else if (!fromNode.IsShortestRootPathNode)
            {
                shortestRootPathNodes = GetAncestorShortestNodes(fromNode, null, subgraph);
            }
            else
            {
                shortestRootPathNodes = new SingleGraphNode<T>[] { fromNode };
            }

            // The reference pass starts from the edge's target, or from the shortest-path nodes
            // found from it if the target is off every shortest path; unlike the node overload, no
            // filter or cancellation check is used.
            if (!toNode.IsShortestRootPathNode)
            {
                nonShortestRootPathNodes = GetAncestorNonShortestNodes(toNode, null, subgraph);
            }
            else
            {
                nonShortestRootPathNodes = new SingleGraphNode<T>[] { toNode };
            }

            foreach (SingleGraphNode<T> node in shortestRootPathNodes)
            {
                GetRootPathInstancesCore(node, rootInstancesFilter, onlyShortest, null, subgraph);
            }

            foreach (SingleGraphNode<T> node in nonShortestRootPathNodes)
            {
                GetRootPathInstances_References(node, null, subgraph);
            }

            return subgraph;
        }

        /// <summary>
        /// Gets all root path nodes from a node that is reached by following a rooted reference.
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="rootInstancesFilter"></param>
        /// <param name="onlyShortest"></param>
        /// <param name="nodeFilter"></param>
        /// <param name="subgraph"></param>
        private void GetRootPathInstancesCore(SingleGraphNode<T> startNode, ICollection<RootGraphNode<T>> rootInstancesFilter, bool onlyShortest, Predicate<GraphNode<T>> nodeFilter, SubRootGraph<T> subgraph)
        {
            // Walks referrers from the start node over ShortestPath edges; with onlyShortest, any
            // node off a shortest path stops that branch.
            WalkReferrers(startNode, true, GraphElementType.ShortestPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (onlyShortest && !fromNode.IsShortestRootPathNode)
                {
                    return ReferenceWalkerAction.NoFollow;
                }
                if (nodeFilter == null || nodeFilter(fromNode))
                {
                    // When the walk reaches the origin, the shortest routes down from the origin
                    // are copied using the values recorded so far, and the callback returns Stop.
                    if (fromNode == this.OriginItem)
                    {
                        AddShortestRootPaths(this.OriginItem, visitedNodes, subgraph);
                        return ReferenceWalkerAction.Stop;
                    }
                    else
                    {
                        return ReferenceWalkerAction.Follow;
                    }
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            });
        }

        private IList<SingleGraphNode<T>> GetAncestorShortestNodes(SingleGraphNode<T> node, Predicate<GraphNode<T>> filter, SubRootGraph<T> subgraph)
        {
            List<SingleGraphNode<T>> subItems = new List<SingleGraphNode<T>>();
            // Walks referrers over any root path edge; when the step comes from a root over a
            // shortest-path edge, the node reached from that root is recorded.
            WalkReferrers(node, true, GraphElementType.AnyRootPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (fromNode is RootGraphNode<T>)
                {
                    GraphEdgeData<T> edgeData = GetEdgeData(new GraphEdgeKey<T>(fromNode, toNode));
                    if (edgeData != null && (edgeData.EdgeType & GraphElementType.ShortestPath) != 0)
                    {
                        subItems.Add((ItemGraphNode<T>)toNode);
                    }
                }

                // Once any node has been recorded, this and every later callback returns Stop.
                if (subItems.Count > 0) return ReferenceWalkerAction.Stop;
                if (filter == null || filter(fromNode))
                {
                    // Reaching the origin copies the shortest routes from it into the subgraph, as
                    // in GetRootPathInstancesCore.
                    if (fromNode == this.OriginItem)
                    {
                        AddShortestRootPaths(this.OriginItem, visitedNodes, subgraph);
                        return ReferenceWalkerAction.Stop;
                    }
                    else
                    {
                        return ReferenceWalkerAction.Follow;
                    }
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            });
            return subItems;
        }

        private void GetRootPathInstances_References(SingleGraphNode<T> node, Predicate<GraphNode<T>> filter, SubRootGraph<T> subgraph)
        {
            // Walks references over ShortestPath edges, passing only through shortest-path nodes
            // that pass the filter; a null node ends that branch.
            WalkReferences(node, true, GraphElementType.ShortestPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (fromNode != null && fromNode.IsShortestRootPathNode)
                {
                    if (filter == null || filter(fromNode))
                    {
                        // At the origin, the shortest referrer routes leading to it are copied and
                        // the callback returns Stop.
                        if (fromNode == this.OriginItem)
                        {
                            AddShortestRootReferrers(this.OriginItem, visitedNodes, subgraph);
                            return ReferenceWalkerAction.Stop;
                        }
                        else
                        {
                            return ReferenceWalkerAction.Follow;
                        }
                    }
                }
                
                return ReferenceWalkerAction.NoFollow;
            });
        }

        private IList<SingleGraphNode<T>> GetAncestorNonShortestNodes(SingleGraphNode<T> node, Predicate<GraphNode<T>> filter, SubRootGraph<T> subgraph)
        {
            List<SingleGraphNode<T>> items = new List<SingleGraphNode<T>>();
            // Walks references over any root path edge, passing through non-shortest-path nodes
            // that pass the filter.
            WalkReferences(node, true, GraphElementType.AnyRootPath, (GraphNode<T> fromNode, GraphNode<T> toNode, IDictionary<GraphNode<T>, int> visitedNodes) =>
            {
                if (filter == null || filter(fromNode))
                {
                    // At the first shortest-path node on a branch, the shortest referrer routes to
                    // it are copied, the node is kept as a start node unless it is the origin, and
                    // the callback returns Stop.
                    if (fromNode.IsShortestRootPathNode)
                    {
                        AddShortestRootReferrers((ItemGraphNode<T>)fromNode, visitedNodes, subgraph);

                        if (fromNode != this.OriginItem)
                        {
                            items.Add((ItemGraphNode<T>)fromNode);
                        }
                        return ReferenceWalkerAction.Stop;
                    }
                    else
                    {
                        return ReferenceWalkerAction.Follow;
                    }
                }
                else
                {
                    return ReferenceWalkerAction.NoFollow;
                }
            });
            return items;
        }

        private void AddShortestRootPaths(GraphNode<T> ancestorNode, IDictionary<GraphNode<T>, int> visitedNodes, SubRootGraph<T> subgraph)
        {
            // Breadth-first pass from the ancestor over its references, using the values the walk
            // recorded for each node.
            Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>();
            queue.Clear();
            queue.Enqueue(ancestorNode);
            subgraph.AddNode(ancestorNode);
            while (queue.Count > 0)
            {
                GraphNode<T> fromNode = queue.Dequeue();
                // The visitedNodes indexer throws for a node the walk never recorded, so the
                // ancestor must be among them.
                int fromNodeMinStackCost = visitedNodes[fromNode];
                ICollection<GraphEdge<T>> references = GetReferences(fromNode);
                foreach (GraphEdge<T> reference in references)
                {
                    GraphNode<T> toNode = (GraphNode<T>)reference.ToNode;
                    int minStackSize;
                    // An edge is kept only if its target's recorded value is below the source's:
                    // with the source at 3, a target at 2 is kept, while one at 3 or one the walk
                    // never reached is skipped.
                    if (visitedNodes.TryGetValue(toNode, out minStackSize) && minStackSize < fromNodeMinStackCost)
                    {
                        // This a shortest path reference.
                        bool added = subgraph.AddNode(toNode);
                        subgraph.AddEdge(new GraphEdge<T>(fromNode, toNode, reference.Data));
                        // A node is queued only when AddNode reports it as newly added, so each
                        // node is expanded once even if several kept edges reach it.
                        if (added)
                            queue.Enqueue(toNode);
                    }
                }
            }
        }

        private void AddShortestRootReferrers(ItemGraphNode<T> descendantNode, IDictionary<GraphNode<T>, int> visitedNodes, SubRootGraph<T> subgraph)
        {
            // Same breadth-first pass as AddShortestRootPaths, but it follows referrers from the
            // descendant.
            Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>();
            queue.Clear();
            queue.Enqueue(descendantNode);
            subgraph.AddNode(descendantNode);
            while (queue.Count > 0)
            {
                GraphNode<T> toNode = queue.Dequeue();
                int toNodeMinStackCost = visitedNodes[toNode];

                ICollection<GraphEdge<T>> referrers = GetReferrers(toNode);
                foreach (GraphEdge<T> referrer in referrers)
                {
                    // Referrers that are not item nodes, such as root nodes, are skipped by the
                    // as-cast.
                    ItemGraphNode<T> fromNode = referrer.FromNode as ItemGraphNode<T>;
                    int minStackSize;
                    if (fromNode != null
                        && visitedNodes.TryGetValue(fromNode, out minStackSize)
                        && minStackSize < toNodeMinStackCost)
                    {
                        // This a shortest path referrer.
                        bool added = subgraph.AddNode(fromNode);
                        subgraph.AddEdge(new GraphEdge<T>(fromNode, toNode, referrer.Data));
                        if (added)
                            queue.Enqueue(fromNode);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies this object.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// This is a shallow copy!
        /// </remarks>
        public virtual RootGraph<T> Clone()
        {
            // The copy goes through the copy constructor, which rebuilds the nodes and edges
            // through Merge and passes each edge's data through Clone.
            return new RootGraph<T>(this);
        }
    }
}
