/*
 * Adds hot-path edges, level by level, to a root graph that already holds shortest root paths. The
 * first call to UpdateHotPaths handles level 1. It scans the shortest-path layers for chains of
 * single nodes, builds a separate root graph for each link found with RootGraphBuilder, and merges
 * that graph's edges back through ConnectMagicGraphs. Later calls go through
 * UpdateHotPathsToLevel, which walks the origin's referrers with ReferenceWalker: once to count
 * edges for progress, then again to collect edge chains of the requested depth. Merged edges and
 * circular shortcuts wait in two sets until StoreHotPaths writes them into the graph and empties
 * them. The graph's HotPathLevel and MaxHotPathLevelReached decide which route the next call
 * takes.
 */
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.UI
{
    /// <summary>
    /// The walker callbacks below talk to each other only through these fields, so one instance
    /// serves one update of one graph at a time.
    /// </summary>
    class AnalysisGraphs
    {
        /// <summary>
        /// Cap on the number of edges met at one depth during CountAncestorGraphNodes; once a depth
        /// reaches it, deeper depths are not counted, and that depth's count sizes the progress
        /// bar.
        /// </summary>
        const int maxNumAncestorGraphNodes = 100000;

        ProfilerComparison session;
        object sessionVersion;
        OpInfoToken progressOpInfo;
        /// <summary>
        /// The graph being extended; every merged node, edge and hot-path flag is written into it.
        /// </summary>
        RootGraph<TypeInstanceId> shortestRootPathsGraph;
        /// <summary>
        /// Target depth of the current level walk, set by UpdateHotPathsToLevel.
        /// </summary>
        int hotPathsLevel;
        /// <summary>
        /// True while CountAncestorGraphNodes is walking, which makes
        /// ReverseReferenceHotPathsAction count edges instead of collecting paths.
        /// </summary>
        bool updatingToHotPathLevel;
        ReferenceWalker referenceWalker;
        /// <summary>
        /// Edges met at depth currentLevel during the latest counting walk; it keeps the count of
        /// the last depth counted.
        /// </summary>
        int totalAncestorGraphNodes;
        /// <summary>
        /// Depth at which progress is reported; after counting it holds the last depth walked,
        /// which is below hotPathsLevel if the cap stopped the loop.
        /// </summary>
        int currentLevel;
        /// <summary>
        /// Set when the collecting walk reaches hotPathsLevel; if it stays false the graph has no
        /// deeper level.
        /// </summary>
        bool hotPathsLevelReached;

        /// <summary>
        /// Edges from merged graphs with their field details, waiting for StoreHotPaths.
        /// </summary>
        HashSet<EdgeInfo> edgesForNonShortestRootPathEdge = new HashSet<EdgeInfo>();
        /// <summary>
        /// Existing edges whose hot reference count StoreHotPaths raises, recorded when a merged
        /// graph brought no edges.
        /// </summary>
        HashSet<GraphEdgeKey<TypeInstanceId>> edgesForCircularShortcuts = new HashSet<GraphEdgeKey<TypeInstanceId>>();
        /// <summary>
        /// Scratch sets filled and cleared within each AddAllMatchingEdgesToHotPathsGraph call;
        /// only their keys are used, the values are always true.
        /// </summary>
        Dictionary<InstanceReference, bool> instanceRefs = new Dictionary<InstanceReference, bool>();
        Dictionary<RootReferrer, bool> rootRefs = new Dictionary<RootReferrer, bool>();

        internal AnalysisGraphs(ProfilerComparison session, RootGraph<TypeInstanceId> shortestRootPathsGraph, OpInfoToken progressOpInfo)
        {
            ArgumentValidation.NotNull(shortestRootPathsGraph, "shortestRootPathsGraph");
            // Both the layer scan and the walker's queue ordering rely on shortest-path layers and
            // distances, so a graph without them is refused.
            if ((shortestRootPathsGraph.Contents & GraphElementType.ShortestPath) == 0)
            {
                throw new ArgumentException("Root graph must contain shortest paths information.");
            }

            this.session = session;
            this.sessionVersion = session.Version;
            this.shortestRootPathsGraph = shortestRootPathsGraph;
            this.progressOpInfo = progressOpInfo;
        }

        static readonly ILogger log = LoggerManager.GetLogger(typeof(AnalysisGraphs));

        internal static readonly object SynchRoot = new object();

        /// <summary>
        /// Extends the hot paths by one level per call: level 1 on the first call, then each later
        /// call asks for HotPathLevel plus one until the walker finds no deeper level.
        /// </summary>
        internal void UpdateHotPaths()
        {
            RootGraph<TypeInstanceId> shortestRootPathsGraph = this.shortestRootPathsGraph;
            // Level 1 is already stored, so move to the next level, or do nothing once a previous
            // walk found no deeper one.
            if ((shortestRootPathsGraph.Contents & GraphElementType.HotPath) != 0)
            {
                if (!shortestRootPathsGraph.MaxHotPathLevelReached)
                {
                    UpdateHotPathsToLevel(shortestRootPathsGraph.HotPathLevel + 1);
                }
                return;
            }

            // Strong item-to-item references between consecutive single-node layers; each one is
            // later passed alone to RootGraphBuilder.
            var magicRefs = new List<InstanceReference>();

            RootGraphNode<TypeInstanceId> intersectingRootNode = null;

            #region Magic Shortcut Circular Reference checking

            // look for the special case where there is always a circular reference path

            // special case checking:
            // if the closest node to the root, starting at the second layer, is an
            // item node that is only referenced by a root node or single item node,
            // and the following layer has a normal root node, then there must always
            // be a circular reference path for this object, so we can skip the
            // expensive operation of actually calculating that circular root path

            ReadOnlyCollection<ShortestNodeLayer<TypeInstanceId>> shortestNodeLayers = shortestRootPathsGraph.ShortestNodeLayers;

            if (shortestNodeLayers.Count > 1)
            {
                var itemLayer = shortestNodeLayers[0];

                // Example: layers [origin], [A], [B], [strong root R] add A->origin at i=1 and
                // B->A at i=2 if those edges are strong; at i=3 the lone strong root R becomes
                // intersectingRootNode and the loop stops.
                for (int i = 1; i < shortestNodeLayers.Count; i++)
                {
                    var nextLayer = shortestNodeLayers[i];

                    // The current layer must hold a single item, and the next layer exactly one of
                    // either an item node or a strong root.
                    if (itemLayer.ItemNodes.Count == 1 && (nextLayer.ItemNodes.Count + nextLayer.StrongRootNodesCount) == 1)
                    {
                        // The as casts can give null, in which case the item branch records
                        // nothing for this pair.
                        ItemGraphNode<TypeInstanceId> itemNode = itemLayer.ItemNodes[0] as ItemGraphNode<TypeInstanceId>;

                        if (nextLayer.ItemNodes.Count == 1)
                        {
                            ItemGraphNode<TypeInstanceId> nextLayerNode = nextLayer.ItemNodes[0] as ItemGraphNode<TypeInstanceId>;

                            if (itemNode != null && nextLayerNode != null)
                            {
                                // Only strong edges from the next layer's node to this layer's
                                // node count, and each one found is added.
                                foreach (GraphEdge<TypeInstanceId> reference in shortestRootPathsGraph.GetReferences(nextLayerNode))
                                {
                                    if (reference.ToNode == itemNode && ((reference.EdgeType & GraphElementType.Weak) == 0))
                                    {
                                        magicRefs.Add(new InstanceReference(nextLayerNode.ItemId, itemNode.ItemId));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The counted node here is a strong root; RootNodes may also list weak
                            // roots, so the first non-weak one is taken.
                            foreach (RootGraphNode<TypeInstanceId> rootNode in nextLayer.RootNodes)
                            {
                                if (((rootNode.NodeType & GraphElementType.Weak) == 0))
                                {
                                    intersectingRootNode = rootNode;

                                    break;
                                }
                            }
                        }
                    }

                    // A strong root ends the chain of single-node layers, so later layers are not
                    // examined.
                    if (nextLayer.StrongRootNodesCount > 0)
                    {
                        // abort if we can no longer find the magic circular reference inside
                        break;
                    }

                    itemLayer = nextLayer;
                }
            }

            TypeInstanceId originItemId = shortestRootPathsGraph.OriginItem.ItemId;

            #endregion

            // One unit for the scan already done, one per magic reference and one for the root;
            // the scan's unit is reported at once.
            progressOpInfo.AddToExpectedTotalProgress(magicRefs.Count + 1);
            if (intersectingRootNode != null)
            {
                progressOpInfo.AddToExpectedTotalProgress(1);
            }

            progressOpInfo.IncreaseProgress();

            // Every RootGraphBuilder below reports into this one child token.
            OpInfoToken childOpInfo = progressOpInfo.AddChildOp();

            foreach (InstanceReference instanceReference in magicRefs)
            {
                var magicInstanceRefs = new InstanceReference[] { instanceReference };

                // A new graph is built from the origin with only this reference passed in, and its
                // edges are merged into the shortest-path graph at level 1.
                var rootGraphBuilder = new RootGraphBuilder(session, originItemId, magicInstanceRefs, null, null, shortestRootPathsGraph.IncludedRoots);
                rootGraphBuilder.AddShortestRootPaths(false, childOpInfo);

                RootGraph<TypeInstanceId> newRootGraph = rootGraphBuilder.RootGraph;

                ConnectMagicGraphs(magicInstanceRefs, null, newRootGraph, 1);

                progressOpInfo.IncreaseProgress();

                progressOpInfo.CheckCancelled();
            }

            if (intersectingRootNode != null)
            {
                var magicRootRefs = new RootReferrer[] { intersectingRootNode.Root };

                var rootGraphBuilder = new RootGraphBuilder(session, originItemId, null, magicRootRefs, null, shortestRootPathsGraph.IncludedRoots);
                rootGraphBuilder.AddShortestRootPaths(false, childOpInfo);

                RootGraph<TypeInstanceId> newRootGraph = rootGraphBuilder.RootGraph;

                ConnectMagicGraphs(null, magicRootRefs, newRootGraph, 1);

                progressOpInfo.IncreaseProgress();

                progressOpInfo.CheckCancelled();
            }

            // The buffered edges are written before the contents flag and level are set, so the
            // next call sees level 1 as complete and takes the walker route.
            StoreHotPaths(1);

            shortestRootPathsGraph.CreateItemGraph();
            shortestRootPathsGraph.SetContents(GraphElementType.HotPath);
            shortestRootPathsGraph.HotPathLevel = 1;
        }

        /// <summary>
        /// Connects the magic graphs created to the hot paths graph that created it.
        /// </summary>
        bool ConnectMagicGraphs(ICollection<InstanceReference> magicRefs, ICollection<RootReferrer> magicRoots, RootGraph<TypeInstanceId> createdGraph, int hotPathsLevel)
        {
            RootGraph<TypeInstanceId> graph = shortestRootPathsGraph;

            bool canHelp = false;

            // Each edge of the created graph is mirrored into the main graph; canHelp records that
            // there was at least one.
            foreach (GraphEdge<TypeInstanceId> edge in createdGraph.AllEdges)
            {
                canHelp = true;

                // The cast needs every edge target in the created graph to be an item node and
                // throws otherwise.
                var toItemNode = (ItemGraphNode<TypeInstanceId>)edge.ToNode;
                ItemGraphNode<TypeInstanceId> newNode;
                // A missing target is added as a hot-path node at this level, with int.MaxValue
                // for both numeric arguments.
                graph.AddNodeIfNotExists(toItemNode.ItemId, GraphElementType.HotPath, int.MaxValue, int.MaxValue, 
                    hotPathsLevel, out newNode);

                ItemGraphNode<TypeInstanceId> fromItemNode = edge.FromNode as ItemGraphNode<TypeInstanceId>;

                GraphNode<TypeInstanceId> fromNode;
                if (fromItemNode != null)
                {
                    ItemGraphNode<TypeInstanceId> fromNewNode;
                    graph.AddNodeIfNotExists(fromItemNode.ItemId, GraphElementType.HotPath, int.MaxValue, int.MaxValue, 
                        hotPathsLevel, out fromNewNode);
                    fromNode = fromNewNode;
                }
                else
                {
                    // Sources that are not item nodes, such as roots, are looked up as the
                    // matching existing node instead of being added.
                    fromNode = shortestRootPathsGraph.GetMatchingNode(edge.FromNode);
                }


                GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>(fromNode, newNode);

                var existingEdgeData = (InstanceGraphEdgeData)graph.GetEdgeData(edgeKey);
                // An edge already flagged as non-shortest is not queued again; any other is queued
                // with the created edge's field details, and the set drops exact duplicates by
                // struct field equality.
                if (existingEdgeData == null || !existingEdgeData.IsNonShortestRootPathEdge)
                {
                    var newData = (InstanceGraphEdgeData)edge.Data;
                    edgesForNonShortestRootPathEdge.Add(new EdgeInfo(edgeKey, newData.CommonField, newData.CommonFieldName,
                        newData.ReferencesCount, newData.CommonFieldType));
                }

                // Marks the main graph as holding edges that are not on shortest paths.
                graph.SetContents(GraphElementType.NonShortestPath);
            }

            if (!canHelp)
            {
                // Normally we get edges here, but not always, so let's at least record the 
                // circular shortcut edges
                if (magicRefs != null)
                {
                    // For each magic reference, every child edge of its source whose target is the
                    // reference's target is recorded as a shortcut.
                    foreach (InstanceReference magicRef in magicRefs)
                    {
                        ItemGraphNode<TypeInstanceId> fromNode = graph[magicRef.FromInstance];

                        IList<GraphNodeId> references = fromNode.References;
                        for (int i = 0; i < references.Count; i++)
                        {
                            ItemGraphNode<TypeInstanceId> childItemNode = graph.GetNode(references[i]) as ItemGraphNode<TypeInstanceId>;
                            if (childItemNode != null && childItemNode.ItemId == magicRef.ToInstance)
                                edgesForCircularShortcuts.Add(new GraphEdgeKey<TypeInstanceId>(fromNode, childItemNode));
                        }
                    }
                }

                if (magicRoots != null)
                {
                    foreach (RootReferrer magicRootReferrer in magicRoots)
                    {
                        RootGraphNode<TypeInstanceId> fromNode = graph[magicRootReferrer];
                        IList<GraphNodeId> references = fromNode.References;

                        // For a root, all of its children are recorded without a target check; a
                        // child that is not an item node gives a null node in the key.
                        for (int i = 0; i < references.Count; i++)
                        {
                            ItemGraphNode<TypeInstanceId> childItemNode = graph.GetNode(references[i]) as ItemGraphNode<TypeInstanceId>;
                            edgesForCircularShortcuts.Add(new GraphEdgeKey<TypeInstanceId>(fromNode, childItemNode));
                        }
                    }
                }
            }

            return canHelp;
        }

        /// <summary>
        /// Writes the buffered edges into the graph at the given level and raises hot counts for
        /// circular shortcuts, then empties both buffers so the next level starts from none.
        /// </summary>
        void StoreHotPaths(int hotPathLevel)
        {
            RootGraph<TypeInstanceId> graph = shortestRootPathsGraph;

            foreach (EdgeInfo edgeInfo in edgesForNonShortestRootPathEdge)
            {
                // The level's edge data comes from UpdateEdgeContents, gets the field details
                // captured in ConnectMagicGraphs, and is attached between the key's two nodes.
                var nonShortFlagData = (InstanceGraphEdgeData)graph.UpdateEdgeContents(GraphElementType.HotPath,
                    hotPathLevel);

                nonShortFlagData.SetCommonField(edgeInfo.CommonField, edgeInfo.CommonFieldName, edgeInfo.CommonFieldLength,
                    edgeInfo.CommonFieldType);

                graph.AddMatchingEdge(edgeInfo.Key.FromNode, edgeInfo.Key.ToNode, nonShortFlagData, false);
            }

            foreach (var edgeKey in edgesForCircularShortcuts)
            {
                graph.IncreaseHotRefCount(edgeKey, hotPathLevel);
            }
            
            edgesForNonShortestRootPathEdge.Clear();
            edgesForCircularShortcuts.Clear();
        }

        /// <summary>
        /// Advances indices to the next set of distinct values below count, moving position index
        /// first; it returns false when no position can move. Example with count 3: {0,1} becomes
        /// {2,1}, then {0,2}, then {1,2}, and the next call returns false.
        /// </summary>
        static bool NextCombination(int index, int[] indices, int count)
        {
            if (index >= indices.Length)
            {
                return false;
            }

            // Values held by later positions are skipped so that the set stays distinct.
            int next = indices[index];
            bool isTaken = true;
            while (isTaken)
            {
                next++;
                isTaken = false;
                for (int i = index + 1; i < indices.Length; i++)
                {
                    if (next == indices[i])
                    {
                        isTaken = true;
                        break;
                    }
                }
            }

            if (next < count)
            {
                indices[index] = next;
                return true;
            }

            // This position has run out, so the next one moves and this one restarts from -1,
            // which gives it the lowest free value.
            if (NextCombination(index + 1, indices, count))
            {
                indices[index] = -1;
                return NextCombination(index, indices, count);
            }

            return false;
        }

        /// <summary>
        /// Counts edges first to size progress, then walks again to collect paths; the level is
        /// stored only if some path reached it, otherwise the graph is marked as having no deeper
        /// level.
        /// </summary>
        void UpdateHotPathsToLevel(int hotPathsLevel)
        {
            RootGraph<TypeInstanceId> shortestRootPathsGraph = this.shortestRootPathsGraph;

            // A new walker for each update, so its context and queue pools serve this update only.
            referenceWalker = new ReferenceWalker(shortestRootPathsGraph);

            CountAncestorGraphNodes(hotPathsLevel, shortestRootPathsGraph);

            progressOpInfo.SetExpectedTotalProgress(totalAncestorGraphNodes);

            this.hotPathsLevel = hotPathsLevel;
            // Switches the shared callback from counting to collecting.
            updatingToHotPathLevel = false;
            hotPathsLevelReached = false;

            referenceWalker.WalkReferrers(shortestRootPathsGraph.OriginItem, GraphElementType.AnyRootPath, ReverseReferenceHotPathsAction);

            if (hotPathsLevelReached)
            {
                StoreHotPaths(hotPathsLevel);

                shortestRootPathsGraph.CreateItemGraph();
                shortestRootPathsGraph.HotPathLevel = hotPathsLevel;
                return;
            }

            shortestRootPathsGraph.MaxHotPathLevelReached = true;
        }

        /// <summary>
        /// Walks once per depth from 1 upward, counting edges met at that depth, and stops early at
        /// the cap. Example: with hotPathsLevel 3 and 120000 edges at depth 2, the loop stops at
        /// i=2, leaving currentLevel 2 and a total of 120000.
        /// </summary>
        void CountAncestorGraphNodes(int hotPathsLevel, RootGraph<TypeInstanceId> graph)
        {
            updatingToHotPathLevel = true;

            for (int i = 1; i <= hotPathsLevel; i++)
            {
                totalAncestorGraphNodes = 0;
                currentLevel = i;

                referenceWalker.WalkReferrers(graph.OriginItem, GraphElementType.AnyRootPath, ReverseReferenceHotPathsAction);

                if (totalAncestorGraphNodes >= maxNumAncestorGraphNodes)
                    break;
            }
        }

        /// <summary>
        /// Called for each referrer edge in the walk; it decides whether to count the edge, report
        /// progress, open a deeper layer or, at the target depth, test the chain of edges gathered
        /// so far.
        /// </summary>
        ReferenceWalkerAction ReverseReferenceHotPathsAction(GraphEdgeKey<TypeInstanceId> edgeKey,
            ReverseGraphContext context)
        {
            progressOpInfo.CheckCancelled();

            GraphEdgeData<TypeInstanceId> edgeData = shortestRootPathsGraph.GetEdgeData(edgeKey);

            bool isHighRefCount = false;

            // An edge stored as a level-1 hot path is neither counted nor descended from, but the
            // return value below still lets the walker continue past it.
            bool foundHotPathEdge = (edgeData.EdgeType & GraphElementType.HotPath) != 0;

            if (foundHotPathEdge)
            {
                if (edgeData.HotReferenceLevel == 1)
                {
                    isHighRefCount = true;
                }
            }

            if (!isHighRefCount)
            {
                if (updatingToHotPathLevel)
                {
                    // In counting mode, edges at the depth being counted add to the total, and
                    // edges at any other depth open a deeper layer.
                    if (context.CurGraphLevel == currentLevel)
                    {
                        totalAncestorGraphNodes++;
                    }
                    else
                    {
                        referenceWalker.EnterNextLayer(context, foundHotPathEdge, ReverseReferenceHotPathsAction);
                    }
                }
                else
                {
                    if (context.CurGraphLevel == currentLevel)
                    {
                        progressOpInfo.IncreaseProgress();
                    }

                    // At the target depth the chain of contexts is complete; a further walk with
                    // ReverseReferenceHotPathsFoundAction checks whether it still reaches a
                    // shortest-path node or a strong root.
                    if (context.CurGraphLevel == hotPathsLevel)
                    {
                        hotPathsLevelReached = true;

                        // EnterNextLayer returns true only when that walk ran out of edges without
                        // finding such a node, and only then are the chain's edges tested and
                        // merged.
                        if ((referenceWalker.EnterNextLayer(context, foundHotPathEdge, ReverseReferenceHotPathsFoundAction))
                            && !updatingToHotPathLevel)
                        {
                            AddAllMatchingEdgesToHotPathsGraph(context);
                        }
                    }
                    else
                    {
                        referenceWalker.EnterNextLayer(context, foundHotPathEdge, ReverseReferenceHotPathsAction);
                    }
                }
            }

            // Reaching a strong root ends this layer's iteration; any other source node has its
            // referrers queued by the walker.
            if (shortestRootPathsGraph.GetNode(edgeKey.FromNode).IsStrongRootNode)
            {
                return ReferenceWalkerAction.FoundRootDescend;
            }
            else
            {
                return ReferenceWalkerAction.Continue;
            }
        }

        /// <summary>
        /// Gathers the entry edge of every context up the chain. If the context asks for it, it
        /// checks that each gathered entry is needed, and if so builds and merges a root graph for
        /// the whole set at hotPathsLevel. The scratch sets are cleared at the end either way.
        /// </summary>
        void AddAllMatchingEdgesToHotPathsGraph(ReverseGraphContext context)
        {
            progressOpInfo.CheckCancelled();

            ReverseGraphContext currentContext = context;

            while (currentContext != null)
            {
                GraphEdgeKey<TypeInstanceId> edgeKey = currentContext.EntryEdge;

                ItemGraphNode<TypeInstanceId> toItemNode = (ItemGraphNode<TypeInstanceId>)shortestRootPathsGraph.GetNode(edgeKey.ToNode);

                SingleGraphNode<TypeInstanceId> fromNode = shortestRootPathsGraph.GetNode(edgeKey.FromNode);

                ItemGraphNode<TypeInstanceId> fromItemNode = fromNode as ItemGraphNode<TypeInstanceId>;

                if (fromItemNode != null)
                {
                    // Dictionary.Add throws on a repeated key, so each item edge and each root
                    // along the chain must be distinct.
                    instanceRefs.Add(new InstanceReference(fromItemNode.ItemId, toItemNode.ItemId), true);
                }
                else
                {
                    RootGraphNode<TypeInstanceId> fromRootNode = (RootGraphNode<TypeInstanceId>)fromNode;
                    rootRefs.Add(fromRootNode.Root, true);
                }

                currentContext = currentContext.PreviousContext;
            }
            bool addedAllHotPaths = true;
            // Each entry is left out in turn, instance references first and then roots, and
            // OtherPathsExist must still find a route each time. Example: with level 2, refs
            // {A->B} and roots {R}, the tests run without A->B and then without R.
            if (context.TestAccuracy)
            {
                InstanceReference[] magicInstanceRefs = AnalysisGraphHelpers.GetKeys(instanceRefs.Keys);

                RootReferrer[] magicRootRefs = AnalysisGraphHelpers.GetKeys(rootRefs.Keys);

                for (int hotPathIndex = 0; hotPathIndex < hotPathsLevel; hotPathIndex++)
                {
                    bool canFindPathsForLevel;

                    if (hotPathIndex < magicInstanceRefs.Length)
                    {
                        InstanceReference instanceRef = magicInstanceRefs[hotPathIndex];

                        instanceRefs.Remove(instanceRef);
                        canFindPathsForLevel = OtherPathsExist(instanceRefs, rootRefs);
                        instanceRefs.Add(instanceRef, true);
                    }
                    else
                    {
                        RootReferrer rootRef = magicRootRefs[hotPathIndex - magicInstanceRefs.Length];

                        rootRefs.Remove(rootRef);
                        canFindPathsForLevel = OtherPathsExist(instanceRefs, rootRefs);
                        rootRefs.Add(rootRef, true);
                    }
                    if (!canFindPathsForLevel)
                    {
                        addedAllHotPaths = false;
                        break;
                    }
                }
            }

            if (addedAllHotPaths)
            {
                var rootGraphBuilder = new RootGraphBuilder(session, shortestRootPathsGraph.OriginItem.ItemId, instanceRefs.Keys, rootRefs.Keys, null, shortestRootPathsGraph.IncludedRoots);
                // OpInfoToken.Empty means this build reports no progress.
                rootGraphBuilder.AddShortestRootPaths(false, OpInfoToken.Empty);

                RootGraph<TypeInstanceId> newRootGraph = rootGraphBuilder.RootGraph;

                ConnectMagicGraphs(instanceRefs.Keys, rootRefs.Keys, newRootGraph, hotPathsLevel);
            }

            instanceRefs.Clear();
            rootRefs.Clear();
        }

        /// <summary>
        /// Used for the walk past the target depth: it reports progress at currentLevel and stops
        /// at the first shortest-path node or strong root, which makes EnterNextLayer return false.
        /// </summary>
        ReferenceWalkerAction ReverseReferenceHotPathsFoundAction(GraphEdgeKey<TypeInstanceId> edgeKey,
            ReverseGraphContext context)
        {
            progressOpInfo.CheckCancelled();

            if (context.CurGraphLevel == currentLevel)
            {
                progressOpInfo.IncreaseProgress();
            }

            GraphNode<TypeInstanceId> fromNode = shortestRootPathsGraph.GetNode(edgeKey.FromNode);

            if (fromNode.IsShortestRootPathNode || fromNode.IsStrongRootNode)
            {
                return ReferenceWalkerAction.FoundRootDescend;
            }
            else
            {
                return ReferenceWalkerAction.Continue;
            }
        }

        #region Magic hot paths for accuracy testing

        /// <summary>
        /// Walks the origin's referrers with the given roots and instance edges cut, and returns
        /// whether a strong root outside the set is still reached.
        /// </summary>
        bool OtherPathsExist(Dictionary<InstanceReference, bool> magicInstances,
            Dictionary<RootReferrer, bool> magicRoots)
        {
            MagicHotPathSearch search = new MagicHotPathSearch(magicRoots, magicInstances);

            RootGraph<TypeInstanceId> graph = shortestRootPathsGraph;

            graph.WalkReferrers(graph.OriginItem, false, GraphElementType.AnyRootPath, search.HotPathsActionMagic);

            return search.foundPath;
        }

        /// <summary>
        /// A queued edge together with the common-field details copied from the created graph's
        /// edge data.
        /// </summary>
        struct EdgeInfo
        {
            internal EdgeInfo(GraphEdgeKey<TypeInstanceId> key, StructuredField commonField, string commonFieldName,
                int? commonFieldLength, CommonFieldType commonFieldType)
            {
                this.Key = key;
                this.CommonField = commonField;
                this.CommonFieldName = commonFieldName;
                this.CommonFieldLength = commonFieldLength;
                this.CommonFieldType = commonFieldType;
            }

            internal GraphEdgeKey<TypeInstanceId> Key;

            internal StructuredField CommonField;
            internal string CommonFieldName;
            internal int? CommonFieldLength;
            internal CommonFieldType CommonFieldType;
        }

        /// <summary>
        /// Per-search state for OtherPathsExist; the callback sets foundPath, and it is read after
        /// the walk.
        /// </summary>
        sealed class MagicHotPathSearch
        {
            Dictionary<RootReferrer, bool> magicRoots;

            internal bool foundPath;

            Dictionary<InstanceReference, bool> magicInstances;

            internal MagicHotPathSearch(Dictionary<RootReferrer, bool> magicRoots,
                 Dictionary<InstanceReference, bool> magicInstances)
            {
                this.magicInstances = magicInstances;
                this.magicRoots = magicRoots;
            }

            internal ReferenceWalkerAction HotPathsActionMagic(
                GraphNode<TypeInstanceId> from, GraphNode<TypeInstanceId> to, IDictionary<GraphNode<TypeInstanceId>, int> visited)
            {
                RootGraphNode<TypeInstanceId> rootNode = from as RootGraphNode<TypeInstanceId>;

                if (rootNode != null)
                {
                    // Roots in the set are skipped, weak roots are walked through, and any other
                    // root ends the search as found.
                    if (magicRoots.ContainsKey(rootNode.Root))
                    {
                        return ReferenceWalkerAction.Skip;
                    }
                    else if ((rootNode.NodeType & GraphElementType.Weak) == 0)
                    {
                        // found another entry point, so set the found flag and quit
                        // the search
                        foundPath = true;

                        return ReferenceWalkerAction.FoundRootDescend;
                    }
                    else
                    {
                        return ReferenceWalkerAction.Continue;
                    }
                }
                else
                {
                    ItemGraphNode<TypeInstanceId> fromNode = from as ItemGraphNode<TypeInstanceId>;
                    ItemGraphNode<TypeInstanceId> toNode = to as ItemGraphNode<TypeInstanceId>;

                    // An item edge in the set is cut with SkipNode; all other edges continue.
                    if (fromNode != null && toNode != null && magicInstances.ContainsKey(
                        new InstanceReference(fromNode.ItemId, toNode.ItemId)))
                    {
                        return ReferenceWalkerAction.SkipNode;
                    }
                    else
                    {
                        return ReferenceWalkerAction.Continue;
                    }
                }

            }
        }
        #endregion
    }
}
