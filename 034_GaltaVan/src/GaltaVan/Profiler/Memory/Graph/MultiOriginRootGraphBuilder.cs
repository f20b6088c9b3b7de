/*
 * Builds a root graph holding every shortest reference path from one or more origin instances to
 * strongly rooted instances. AddAllShortestRootPaths runs the whole build under the comparison's
 * read lock. AddShortestPaths walks referrers outward from each origin, and at each root it
 * reaches, AddAllShortestPaths walks back down to fill a map from each path instance to its
 * referrers on shortest paths. ReduceEdges can then prune that map, AssignPathLayers ranks it with
 * a yFiles topological layerer, and AddPathInstances and AddInterReferrers turn it into nodes and
 * edges. The referrer map is the state these steps pass along, so they must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Memory;
using GaltaVan.Threading;
using Ref = GaltaVan.Profiler.Memory.RefFiltering;
using C = GaltaVan.Profiler.Memory.ComparisonHelpers;
using Node = yWorks.yFiles.Algorithms.Node;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Fills the RootGraph supplied through the base constructor; AddAllShortestRootPaths returns
    /// at once when the graph already reports shortest-path contents, so the paths are built at
    /// most once per graph.
    /// </summary>
    public class MultiOriginRootGraphBuilder : RootGraphBuilderBase
    {
        /// <summary>
        /// Static, so one timer is shared by all builders; it times only the origin traversal in
        /// AddShortestPaths.
        /// </summary>
        private static StopwatchEx s_AddSRPInstancesFromOriginsSW = new StopwatchEx("AddShortestRootPathInstancesFromOrigins");

        /// <summary>
        /// Origins searched in addition to the primary one; may be null, in which case only
        /// primaryOriginId is searched.
        /// </summary>
        private ICollection<TypeInstanceId>? originInits;
        private TypeInstanceId primaryOriginId;
        /// <summary>
        /// Maps a node to the number of the path group it belongs to; together with nodePaths and
        /// pathCount it is read and written only by AddRootStructure.
        /// </summary>
        private Dictionary<SingleGraphNode<TypeInstanceId>, int> nodePathLookup = new Dictionary<SingleGraphNode<TypeInstanceId>, int>();
        /// <summary>
        /// Indexed by path number; a slot is set to null once its nodes have been merged into
        /// another path.
        /// </summary>
        private FList<List<SingleGraphNode<TypeInstanceId>>?> nodePaths = new FList<List<SingleGraphNode<TypeInstanceId>>?>();
        /// <summary>
        /// Next free path number, advanced when AddRootStructure starts a new path group.
        /// </summary>
        private int pathCount;
        /// <summary>
        /// When true, AddAllShortestRootPaths runs ReduceEdges between collecting the paths and
        /// layering them.
        /// </summary>
        private bool reduceEdges;
        /// <summary>
        /// Largest referrer-list count reached when AddAllShortestPaths appends a referrer to an
        /// existing entry.
        /// </summary>
        private int maxPathLength;

        /// <summary>
        /// Passes null root and unknown-referrer collections to the base; the primary origin is
        /// kept separately so it is always part of the searched set, even when
        /// additionalOriginInstanceIds is null.
        /// </summary>
        public MultiOriginRootGraphBuilder(
           ProfilerComparison comparison,
           TypeInstanceId originInstanceId,
           ICollection<TypeInstanceId>? additionalOriginInstanceIds,
           InstanceRootGraph shortestRootPathsGraph,
           bool reduceEdges
            )
            : base(comparison, originInstanceId, null, null, shortestRootPathsGraph)
        {
            this.originInits = additionalOriginInstanceIds;
            this.primaryOriginId = originInstanceId;
            this.reduceEdges = reduceEdges;
        }

        /// <summary>
        /// The worker is optional: cancellation checks and progress reporting are skipped when it
        /// is null. If CheckCancelled throws, the finally block still releases the read lock.
        /// </summary>
        public void AddAllShortestRootPaths(AsyncWorkerBase? worker)
        {
            // Held for the whole build because every step below queries the comparison's instance
            // data.
            this.InstanceComparison.EnterRead();
            try
            {
                worker?.CheckCancelled();

                // Only add shortest paths if not already added, i.e. this is the first request for a level 1
                if ((this.RootGraph.Contents & GraphContents.ShortestPath) != GraphContents.None)
                {
                    return;
                }

                // The originInstanceId given to the constructor is searched together with any
                // additional origins.
                InstanceSet originSet = this.InstanceComparison.CreateInstanceSet();
                originSet.Add(this.primaryOriginId);

                // Because both go into one set, an origin passed both as primary and as additional
                // is searched only once.
                if (this.originInits != null)
                {
                    originSet.UnionWith(this.originInits);
                }

                // Only strongly rooted instances end a path; the search treats any instance in
                // this set as a root.
                InstanceSet rootInstances = this.InstanceComparison.CreateInstanceSet(this.InstanceComparison.GetRootInstances(RootClassification.AllStrong, false));
                // Receives each root the search reaches that had no referrer entry yet;
                // ReduceEdges uses these roots as the starting points when it keeps only reachable
                // instances.
                var foundOrigins = new List<TypeInstanceId>();

                // The result maps every instance on a shortest path to the instances that refer to
                // it on such paths; a root maps to an empty list.
                var referrerMap = this.AddShortestPaths(originSet, rootInstances, foundOrigins, worker);
                if (this.reduceEdges)
                {
                    this.ReduceEdges(originSet, foundOrigins, referrerMap, worker);
                }

                if (worker != null)
                    worker.ProgressTracker.StartWork("Assigning instance layers", true);

                // Layers must exist before nodes are created, because AddPathInstances reads a
                // layer for every key of referrerMap.
                var pathInitLayers = this.AssignPathLayers(originSet, rootInstances, referrerMap);
                worker?.ProgressTracker.StartWork("Building graph", true);

                // Nodes are created first because AddInterReferrers looks up both ends of each
                // edge in the graph.
                this.AddPathInstances(originSet, rootInstances, referrerMap, pathInitLayers);
                this.AddInterReferrers(referrerMap);

                // Marks the graph so that a repeated call returns early.
                this.RootGraph.AddContents(GraphElementType.ShortestPath | GraphElementType.Origin);
            }
            finally
            {
                this.InstanceComparison.LeaveRead();
            }
        }

        /// <summary>
        /// Adds one edge for each actual reference from a path instance to another path instance
        /// that lists it as a referrer, so two fields of A that both point at B give two edges.
        /// Edges run from the referrer node to the referenced node, and their data comes from the
        /// referrer's accessor and the reference descriptor. Every key must already have a graph
        /// node.
        /// </summary>
        private void AddInterReferrers(InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap)
        {
            InstanceRootGraph rootGraph = this.RootGraph;
            // Created once and re-pointed at each instance with Init, rather than built anew per
            // instance.
            var refFilter = this.InstanceComparison.ReferenceAnalyzer.CreateReferenceEnumerator(this.InstanceComparison.ReferencesFilter);

            foreach (var item in referrerMap)
            {
                TypeInstanceId instId = item.Key;
                ItemGraphNode<TypeInstanceId> n = rootGraph[instId];

                TypeInstanceAccessor referrerAccessor = this.InstanceComparison.GetTypeInstanceAccessor(instId);
                refFilter.Init(instId);

                while (refFilter.MoveNext())
                {
                    var rd = refFilter.Current;

                    TypeInstanceId refInstId = rd.TypeInstanceId;
                    // A reference counts only if the map recorded this instance as a shortest-path
                    // referrer of the target; references leading off the recorded paths are
                    // skipped.
                    if (referrerMap.TryGetValue(refInstId, out var refInstIds)
                         && refInstIds.Contains(instId))
                    {
                        var refGraphNode = rootGraph[refInstId];
                        var refData = GetRefData(GraphElementType.ShortestPath, ref referrerAccessor, rd.ReferenceDescriptorId, rootGraph);
                        rootGraph.AddEdge(n, refGraphNode, refData);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one node per referrerMap key, flagged ShortestPath and, as the sets say, Origin
        /// and Root, and placed at the layer computed by AssignPathLayers. Root nodes also get
        /// their root reference nodes. instLayers is expected to hold a layer for every key.
        /// </summary>
        private void AddPathInstances(
            InstanceSet originSet,
            InstanceSet rootInstances,
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            InstanceDictionary<int> instLayers)
        {
            // Create graph nodes and determine their types
            foreach (var item in referrerMap)
            {
                TypeInstanceId instId = item.Key;
                int layers = instLayers[instId];

                GraphElementType type = GraphElementType.ShortestPath;
                if (originSet.Contains(instId))
                    type |= GraphElementType.Origin;

                bool isRootInstance = rootInstances.Contains(instId);
                if (isRootInstance)
                    type |= GraphElementType.Root;

                this.RootGraph.AddItemNode(item.Key, type, layers, out var n);
                if (isRootInstance)
                    this.AddRootRefNodes(n, this.RootGraph, false);
            }
            // Create graph nodes for origin instances which should be available, but no referrers refers to it
            foreach (TypeInstanceId originId in originSet)
            {
                // An origin with no path to a root, or one whose entry ReduceEdges dropped, still
                // gets a node at layer 0, so every origin appears in the graph.
                if (!this.RootGraph.ContainsItemNode(originId))
                {
                    this.RootGraph.AddItemNode(originId, GraphElementType.ShortestPath | GraphElementType.Origin, 0, out var originNode);
                }
            }
        }

        /// <summary>
        /// Prunes referrerMap with two breadth-first passes per origin over the recorded referrers.
        /// The first pass writes each referrer's layer on every visit, so the value left is the one
        /// from the last edge processed. The second pass recomputes layers the same way and keeps
        /// an edge from an instance to its referrer only when the referrer's first-pass layer is
        /// exactly one more than the instance's second-pass layer. referrerMap is then rebuilt from
        /// the kept edges, restricted to instances reachable from the found roots.
        /// </summary>
        private void ReduceEdges(
            InstanceSet originSet,
            ICollection<TypeInstanceId> foundOrigins,
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            AsyncWorkerBase? worker)
        {
            if (worker != null)
            {
                worker.ProgressTracker.StartWork("Reducing graph edges", ProgressType.Known, true);
                worker.ProgressTracker.ExpectedTotalProgress = originSet.Count;
            }

            // pm2 holds edges in the reverse direction of referrerMap, mapping a referrer to the
            // instances it refers to along kept edges; it accumulates over all origins.
            var pm2 = this.InstanceComparison.CreateInstanceDictionary<IxReadOnlyList<TypeInstanceId>>();

            var layerMap = this.InstanceComparison.CreateInstanceDictionary<int>();
            var rlayerMap = this.InstanceComparison.CreateInstanceDictionary<int>();
            var bfsQueue = new Queue<TypeInstanceId>();
            int removedCount = 0;

            // Shared scratch buffer for CopySkipArray. Its contents are valid only until the next
            // copy, so each loop finishes reading it before the next copy is made.
            TypeInstanceId[] skipArray = new TypeInstanceId[100];
            foreach (TypeInstanceId originInstId in originSet)
            {
                worker?.CheckCancelled();

                // The queue and layer maps are reset for each origin; pm2 is not, so kept edges
                // from all origins add up.
                bfsQueue.Clear();
                layerMap.Clear();

                rlayerMap.Clear();

                bfsQueue.Enqueue(originInstId);
                layerMap.Add(originInstId, 0);

                while (bfsQueue.Count > 0)
                {
                    var instId = bfsQueue.Dequeue();
                    int layer = layerMap[instId];
                    if (referrerMap.TryGetValue(instId, out var referrers))
                    {
                        CopySkipArray(ref skipArray, referrers);
                        int refCount = referrers.Count;
                        for (var i = 0; i < refCount; i++)
                        {
                            var refId = skipArray[i];

                            if (!layerMap.ContainsKey(refId))
                            {
                                bfsQueue.Enqueue(refId);
                            }

                            // Overwritten even for referrers already seen, so the last assignment
                            // wins: B first reached from a layer-1 instance gets 2, and a later
                            // visit from a layer-3 instance sets it to 4.
                            layerMap[refId] = layer + 1;
                        }
                    }
                }

                bfsQueue.Clear();
                bfsQueue.Enqueue(originInstId);
                rlayerMap.Add(originInstId, 0);
                if (!pm2.ContainsKey(originInstId))
                    pm2.Add(originInstId, default);

                while (bfsQueue.Count > 0)
                {
                    var instId = bfsQueue.Dequeue();
                    var referrerLayer = rlayerMap[instId];

                    // Every instance dequeued in this pass gets a pm2 key, even one without kept
                    // edges.
                    if (!pm2.ContainsKey(instId))
                        pm2.Add(instId, default);

                    if (referrerMap.TryGetValue(instId, out var referrers))
                    {
                        CopySkipArray(ref skipArray, referrers);
                        int refCount = referrers.Count;
                        for (var i = 0; i < refCount; i++)
                        {
                            var refId = skipArray[i];
                            if (!rlayerMap.ContainsKey(refId))
                            {
                                bfsQueue.Enqueue(refId);
                            }

                            rlayerMap[refId] = referrerLayer + 1;

                            // For example, with instId at second-pass layer 2, a referrer at
                            // first-pass layer 3 records instId, while a referrer at first-pass
                            // layer 4 drops the edge.
                            if (layerMap[refId] == referrerLayer + 1)
                            {
                                pm2.TryGetValue(refId, out var p);
                                // The list is stored back only when AddIfNotContains reports an
                                // addition; for a missing key this store is what creates the pm2
                                // entry.
                                if (p.AddIfNotContains(instId))
                                {
                                    pm2[refId] = p;
                                }
                            }
                            else
                            {
                                removedCount++;
                            }
                        }
                    }

                }
                // pm2 now contains ALL btw. refs paths from each origin to its greater origins

                worker?.ProgressTracker.IncreaseProgress();
            }

            // The same dictionary is emptied and refilled below, so the caller's referrerMap ends
            // up holding only the reduced edges.
            referrerMap.Clear();

            // Keep only the instances reachable from the found origins
            var reachableSet = this.InstanceComparison.CreateInstanceSet();
            bfsQueue.Clear();
            // Reachability starts from the roots found by AddShortestPaths and follows pm2 from
            // referrer to referred instance, that is, back toward the origins.
            foreach (var origin in foundOrigins)
            {
                reachableSet.Add(origin);
                bfsQueue.Enqueue(origin);
            }

            while (bfsQueue.Count > 0)
            {
                var instId = bfsQueue.Dequeue();
                var btwRefs = pm2[instId];
                CopySkipArray(ref skipArray, btwRefs);

                int refCount = btwRefs.Count;
                for (var i = 0; i < refCount; i++)
                {
                    var btwRef = skipArray[i];
                    // Add succeeds only on first insertion, so each instance is queued once.
                    if (reachableSet.Add(btwRef))
                        bfsQueue.Enqueue(btwRef);
                }
            }

            // Converts pm2 back into referrer form: for each kept edge between two reachable
            // instances, refId is added to the referrers of instId. A reachable referrer with no
            // kept edges of its own still gets an empty entry, so CreateYLayout finds a node for
            // it.
            foreach (var item in pm2)
            {
                var refId = item.Key;
                if (reachableSet.Contains(refId))
                {
                    if (!referrerMap.ContainsKey(refId))
                        referrerMap.Add(refId, default);

                    var btwRefs = item.Value;
                    CopySkipArray(ref skipArray, btwRefs);
                    int refCount = btwRefs.Count;
                    for (var i = 0; i < refCount; i++)
                    {
                        var instId = skipArray[i];
                        if (reachableSet.Contains(instId))
                        {
                            // A missing entry yields a default list that exists in the map only
                            // once it is stored back.
                            referrerMap.TryGetValue(instId, out var s);
                            s.AddIfNotContains(refId);
                            referrerMap[instId] = s;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the list into the reusable buffer, growing it to the larger of double its length
        /// and the list count: a 100-slot buffer becomes 200 for 150 items and 250 for 250 items.
        /// Only the first Count slots are meaningful, and later slots keep stale ids.
        /// </summary>
        private static void CopySkipArray(ref TypeInstanceId[] skipArray, IxReadOnlyList<TypeInstanceId> referrers)
        {
            var count = referrers.Count;
            if (skipArray.Length < count)
                skipArray = new TypeInstanceId[Math.Max(skipArray.Length * 2, count)];
            referrers.CopyTo(skipArray, 0);
        }

        /// <summary>
        /// Ranks the referrer graph with the yFiles TopologicalLayerer using the TightTree policy
        /// and returns one layer per instance. The layerer writes its results through
        /// YModelMapper.SetInt into the dictionary returned here.
        /// </summary>
        private InstanceDictionary<int> AssignPathLayers(
           InstanceSet originSet,
           InstanceSet rootInstances,
           InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap)
        {
            var pathInitLayers = this.InstanceComparison.CreateInstanceDictionary<int>();

            var map = new Dictionary<Node, TypeInstanceId>();

            var ylayout = CreateYLayout(referrerMap, map);
            var instMap = new YModelMapper(map, pathInitLayers);

            var topLayerer = new yWorks.yFiles.Layout.Hierarchic.TopologicalLayerer();
            topLayerer.RankingPolicy = yWorks.yFiles.Layout.Hierarchic.RankingPolicy.TightTree;
            // Receives the edges the layerer reverses; only the node layers are kept.
            var backList = new yWorks.yFiles.Algorithms.EdgeList();
            topLayerer.AssignNodeLayer(ylayout, instMap, backList);

            return pathInitLayers;
        }

        /// <summary>
        /// Creates one yFiles node per referrerMap key and one edge from each instance to each of
        /// its referrers, and fills map so that layer results can be traced back to instances.
        /// Every referrer must itself be a key, or the instNodeMap lookup throws
        /// KeyNotFoundException. AddAllShortestPaths and ReduceEdges both make a referrer a key
        /// before or when they list it.
        /// </summary>
        private static yWorks.yFiles.Layout.LayoutGraph CreateYLayout(
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            Dictionary<Node, TypeInstanceId> map)
        {
            var instNodeMap = new Dictionary<TypeInstanceId, Node>();

            var ylayout = new yWorks.yFiles.Layout.DefaultLayoutGraph();
            // Create nodes
            foreach (var item in referrerMap)
            {
                var y = ylayout.CreateNode();
                instNodeMap.Add(item.Key, y);
                map.Add(y, item.Key);
            }

            // Create edges
            foreach (var item in referrerMap)
            {
                var inst = item.Key;
                var y = instNodeMap[inst];

                foreach (var referrer in item.Value)
                {
                    var yRef = instNodeMap[referrer];
                    ylayout.CreateEdge(y, yRef);
                }
            }

            return ylayout;
        }

        /// <summary>
        /// Sets a layer for instId only if it has none, then walks its referrers breadth-first.
        /// Each unvisited referrer is set to one less than the instance it was reached from, when
        /// that fills or lowers its layer. For example, starting at 5, a referrer at 7 becomes 4
        /// and its own referrers become 3, while a referrer already at 2 is left alone and not
        /// explored. Every reached instance must be a key of referrerMap.
        /// </summary>
        private void PropagateLayoutLayer(TypeInstanceId instId, InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap, int layer, InstanceDictionary<int> instLayers)
        {
            InstanceSet visited = this.InstanceComparison.CreateInstanceSet();
            var bfsQueue = new Queue<TypeInstanceId>();
            bfsQueue.Enqueue(instId);
            visited.Add(instId);
            if (!instLayers.TryGetValue(instId, out int currentLayer))
                instLayers[instId] = layer;

            while (bfsQueue.Count > 0)
            {
                var id1 = bfsQueue.Dequeue();
                var layer1 = instLayers[id1];

                var referrers = referrerMap[id1];
                foreach (var id2 in referrers)
                {
                    if (visited.Contains(id2))
                        continue;

                    if (!instLayers.TryGetValue(id2, out currentLayer) || currentLayer > layer1 - 1)
                    {
                        bfsQueue.Enqueue(id2);

                        instLayers[id2] = layer1 - 1;
                        visited.Add(id2);
                    }
                }
            }
        }

        /// <summary>
        /// For each instance with no referrers, walks down the references that the referrer map
        /// confirms and gives each reached instance the larger of its existing layer and its
        /// parent's layer plus one. visited is cleared for each start, so a shared instance reached
        /// at depth 2 from one start and depth 4 from another ends at 4.
        /// </summary>
        private InstanceDictionary<int> GetMaxLayers(InstanceSet instances, InstanceDictionary<IxList<TypeInstanceId>> referrerMap)
        {
            var visited = this.InstanceComparison.CreateInstanceSet();
            var layers = this.InstanceComparison.CreateInstanceDictionary<int>();
            var filter = this.InstanceComparison.ReferencesFilter;
            var analyzer = this.InstanceComparison.ReferenceAnalyzer;
            var bfsQueue = new Queue<TypeInstanceId>();

            foreach (TypeInstanceId instId in instances)
            {
                var referrers = referrerMap[instId];
                if (referrers.Count == 0)
                {
                    visited.Clear();
                    bfsQueue.Enqueue(instId);
                    layers.Add(instId, 0);
                    visited.Add(instId);

                    while (bfsQueue.Count > 0)
                    {
                        var id1 = bfsQueue.Dequeue();
                        int layer1 = layers[id1];

                        foreach (TypeInstanceId id2 in analyzer.GetReferences(id1, filter))
                        {
                            if (!visited.Contains(id2)
                                && referrerMap.TryGetValue(id2, out var id2Referrers)
                                && id2Referrers.Contains(id1))
                            {
                                if (!layers.TryGetValue(id2, out int currentLayer) || currentLayer < layer1 + 1)
                                    layers[id2] = layer1 + 1;

                                bfsQueue.Enqueue(id2);
                                visited.Add(id2);
                            }
                        }
                    }
                }
            }

            return layers;
        }

        /// <summary>
        /// For each start not yet in referrerMap, runs a breadth-first search over the ids the
        /// enumerator yields, following recorded referrers where they exist, and records shortest
        /// paths through AddAllShortestPathsFrom at every target it reaches. A start already in the
        /// map counts as found at once. When a search finds no target, every instance it visited
        /// goes into unreachable and is skipped by later searches.
        /// </summary>
        private void AddShortestPathsToTargets(
            InstanceSet targetInstances,
            InstanceSet startInstances,
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            List<TypeInstanceId> foundStarts)
        {
            var refFilter = this.InstanceComparison.ReferenceAnalyzer.AllActiveReferences(this.InstanceComparison.ReferencesFilter);
            var bfsQueue = new Queue<RefDepth>();
            var foundInstances = this.InstanceComparison.CreateInstanceSet();
            var unreachable = this.InstanceComparison.CreateInstanceSet();
            var layerMap = new Dictionary<TypeInstanceId, int>();

            foreach (TypeInstanceId startId in startInstances)
            {
                layerMap.Clear();
                foundInstances.Clear();
                bool found = false;
                bool wasExpanded = referrerMap.ContainsKey(startId);
                if (!wasExpanded)
                {
                    bfsQueue.Enqueue(new RefDepth { InstId = startId, Referrers = wasExpanded });
                    layerMap.Add(startId, 0);

                    while (bfsQueue.Count > 0)
                    {
                        var refDepth = bfsQueue.Dequeue();
                        var instId = refDepth.InstId;
                        int layer = layerMap[refDepth.InstId];

                        wasExpanded = referrerMap.TryGetValue(instId, out var referrers);
                        if (targetInstances.Contains(instId))
                        {
                            this.AddAllShortestPathsFrom(instId, layerMap, referrerMap, foundInstances);
                            found = true;
                        }

                        if (wasExpanded)
                        {
                            foreach (var refId in referrers)
                            {
                                if (!layerMap.ContainsKey(refId))
                                {
                                    layerMap.Add(refId, layer + 1);
                                    bfsQueue.Enqueue(new RefDepth { InstId = refId, Referrers = true });
                                }
                            }
                            // A recorded instance is followed through its stored referrers only,
                            // never through the enumerator.
                            continue;
                        }

                        refFilter.SetInstance(instId);
                        while (refFilter.MoveNext())
                        {
                            var referrerId = refFilter.Current;
                            if (!unreachable.Contains(referrerId) && !layerMap.ContainsKey(referrerId))
                            {
                                layerMap.Add(referrerId, layer + 1);
                                bfsQueue.Enqueue(new RefDepth { InstId = referrerId, Referrers = false });
                            }
                        }
                    }
                }
                else
                {
                    found = true;
                }

                if (found)
                {
                    foundStarts.Add(startId);
                }
                else
                {
                    foreach (TypeInstanceId visitedId in layerMap.Keys)
                    {
                        unreachable.Add(visitedId);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a breadth-first search from each origin over referrers, with layerMap holding the
        /// distance from that origin. Each root met triggers AddAllShortestPaths, which records all
        /// shortest paths from that root back to the origin. The search does not stop at roots, so
        /// deeper roots reached later add their paths too. Per-origin sets are cleared each round,
        /// while referrerMap accumulates across origins.
        /// </summary>
        private InstanceDictionary<IxReadOnlyList<TypeInstanceId>> AddShortestPaths(InstanceSet originSet, InstanceSet rootInstances, List<TypeInstanceId> foundOrigins, AsyncWorkerBase? worker)
        {
            var referrerMap = this.InstanceComparison.CreateInstanceDictionary<IxReadOnlyList<TypeInstanceId>>();
            var refFilter = this.InstanceComparison.ReferenceAnalyzer.AllActiveReferrerReferences(this.InstanceComparison.ReferencesFilter);
            var bfsQueue = new Queue<TypeInstanceId>();
            var foundInstances = this.InstanceComparison.CreateInstanceSet();
            var insideOrigin = this.InstanceComparison.CreateInstanceSet();
            var layerMap = new Dictionary<TypeInstanceId, int>();
            ProgressTracker? progressTracker = null;
            if (worker != null)
            {
                progressTracker = worker.ProgressTracker;
                progressTracker.StartWork("Retrieving shortest root paths", ProgressType.Known, true);
                progressTracker.ExpectedTotalProgress = originSet.Count;
            }

            using (s_AddSRPInstancesFromOriginsSW.Start())
            {
                // Add shortest references "from origins to roots

                foreach (TypeInstanceId originInstId in originSet)
                {
                    layerMap.Clear();
                    foundInstances.Clear();
                    insideOrigin.Clear();

                    // An origin already in the map lies on a path recorded for an earlier origin
                    // and is not searched again, though it still counts toward progress.
                    if (!referrerMap.ContainsKey(originInstId))
                    {
                        bfsQueue.Enqueue(originInstId);
                        layerMap.Add(originInstId, 0);

                        // Find non-origin instances
                        while (bfsQueue.Count > 0)
                        {
                            worker?.CheckCancelled();

                            var instId = bfsQueue.Dequeue();
                            int layer = layerMap[instId];

                            bool wasExpanded = referrerMap.TryGetValue(instId, out var referrers);
                            if (rootInstances.Contains(instId))
                            {
                                // A root is reported as found only the first time it enters the
                                // map.
                                if (!wasExpanded)
                                    foundOrigins.Add(instId);
                                // If a root/internal instance, it's a shortest path that needs to be expanded with all shortest paths
                                this.AddAllShortestPaths(instId, layerMap, referrerMap, foundInstances, insideOrigin);
                            }

                            // An instance already in the map is followed through its recorded
                            // referrers instead of the full referrer enumeration.
                            if (wasExpanded)
                            {
                                foreach (var refId in referrers!)
                                {
                                    if (!layerMap.ContainsKey(refId))
                                    {
                                        layerMap.Add(refId, layer + 1);
                                        bfsQueue.Enqueue(refId);
                                    }
                                }
                                continue;
                            }

                            refFilter.SetReferrent(instId);
                            while (refFilter.MoveNext())
                            {
                                var referrerId = refFilter.Current;
                                // The first visit fixes the layer, so layerMap holds the
                                // breadth-first distance from the origin.
                                if (!layerMap.ContainsKey(referrerId))
                                {
                                    layerMap.Add(referrerId, layer + 1);
                                    bfsQueue.Enqueue(referrerId);
                                }
                            }
                        }
                    }

                    progressTracker?.IncreaseProgress();
                }
            }
            return referrerMap;
        }

        /// <summary>
        /// Walks from instId down the analyzer's references to instances exactly one layer closer
        /// to the start and adds the current instance as their referrer. An instance already in the
        /// map gains a new referrer only if this search first recorded it, as tracked in
        /// foundInstances.
        /// </summary>
        private void AddAllShortestPathsFrom(
            TypeInstanceId instId,
            Dictionary<TypeInstanceId, int> layerMap,
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            InstanceSet foundInstances)
        {
            var analyzer = this.InstanceComparison.ReferenceAnalyzer;
            var filter = this.InstanceComparison.ReferencesFilter;
            var queue = new Queue<TypeInstanceId>();
            queue.Enqueue(instId);

            if (!referrerMap.ContainsKey(instId))
                referrerMap.Add(instId, default);

            while (queue.Count > 0)
            {
                var instId2 = queue.Dequeue();
                int layer2 = layerMap[instId2];

                foreach (TypeInstanceId instId3 in analyzer.GetReferences(instId2, filter))
                {
                    if (layerMap.TryGetValue(instId3, out int layer3) && layer3 == layer2 - 1)
                    {
                        if (referrerMap.TryGetValue(instId3, out var referrers))
                        {
                            if (!referrers.Contains(instId2))
                            {
                                if (!foundInstances.Contains(instId3))
                                    continue;

                                referrers.AddIfNotContains(instId2);
                                referrerMap[instId3] = referrers;
                            }
                        }
                        else
                        {
                            referrers.AddIfNotContains(instId2);
                            referrerMap[instId3] = referrers;
                            foundInstances.Add(instId3);
                        }

                        queue.Enqueue(instId3);
                    }
                }
            }
        }

        /// <summary>
        /// Find all shortest paths from the specified start reference to original origin set
        /// </summary>
        private void AddAllShortestPaths(
            TypeInstanceId instId,
            Dictionary<TypeInstanceId, int> layerMap,
            InstanceDictionary<IxReadOnlyList<TypeInstanceId>> referrerMap,
            InstanceSet foundInstances,
            InstanceSet insideOrigin)
        {
            // Walks down from the root through references, stepping only to an instance whose
            // origin distance is exactly one less. Every recorded path is therefore a shortest
            // one, and the walk ends at the origin, which has layer 0. insideOrigin makes sure
            // each instance is queued at most once for the current origin.
            var refFilter = this.InstanceComparison.ReferenceAnalyzer.AllActiveReferences(this.InstanceComparison.ReferencesFilter);
            var queue = new Queue<TypeInstanceId>();
            queue.Enqueue(instId);
            insideOrigin.Add(instId);

            // The root gets an empty referrer list so it is a key even though nothing on the path
            // refers to it.
            if (!referrerMap.ContainsKey(instId))
            {
                referrerMap.Add(instId, default);
                foundInstances.Add(instId);
            }

            // Find all paths from all known original origins to this instance
            while (queue.Count > 0)
            {
                var instId2 = queue.Dequeue();
                int layer2 = layerMap[instId2];

                refFilter.SetInstance(instId2);
                while (refFilter.MoveNext())
                {
                    var instId3 = refFilter.Current;
                    bool enqueue = false;
                    // For example, at a root with layer 3 only referenced instances at layer 2 are
                    // considered; instances at layer 3 or deeper, or never reached by the outward
                    // search, are ignored.
                    if (layerMap.TryGetValue(instId3, out int layer3) && layer3 == layer2 - 1)
                    {
                        if (referrerMap.TryGetValue(instId3, out var referrers))
                        {
                            // An instance recorded in this origin's walk gains the extra referrer;
                            // one recorded only by an earlier origin keeps its list unchanged.
                            if (!referrers.Contains(instId2))
                            {
                                if (foundInstances.Contains(instId3))
                                {
                                    referrers.AddIfNotContains(instId2);
                                    if (this.maxPathLength< referrers.Count)
                                        this.maxPathLength = referrers.Count;
                                    referrerMap[instId3] = referrers;
                                }
                            }
                            else
                            {
                                // Already linked to this referrer: the walk continues through it
                                // unless this origin's walk has already queued it.
                                enqueue = !insideOrigin.Contains(instId3);
                            }
                        }
                        else
                        {
                            // New instance: referrers is the default from the failed lookup, so
                            // the list has to be written into the map.
                            referrers.AddIfNotContains(instId2);
                            referrerMap[instId3] = referrers;
                            foundInstances.Add(instId3);
                            enqueue = true;
                        }
                    }

                    if (enqueue)
                    {
                        insideOrigin.Add(instId3);
                        queue.Enqueue(instId3);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the edges of another root graph into RootGraph and creates next-level nodes for
        /// ends with no matching node. When an edge's existing referrer belongs to a path, the new
        /// nodes join that path and their shortest distances are shifted by adjustPathNo, the
        /// smallest gap between that referrer's distance and the incoming node's distance. Without
        /// such a referrer, the new nodes start a fresh path numbered by pathCount.
        /// </summary>
        private void AddRootStructure(InstanceRootGraph graph)
        {
            InstanceRootGraph rg = this.RootGraph;

            int? adjustPathNo = null;
            int currentPathNo = -1;
            var vertex = rg.GetMatchingNode(graph.OriginItem);
            if (vertex != null)
            {
                vertex.NodeType |= GraphElementType.Origin;
            }

            var newNodes = new List<SingleGraphNode<TypeInstanceId>>();

            foreach (var edgeMap in graph.AllEdges)
            {
                var refChainEdge = edgeMap.FromNode;
                var referrerNode = rg.GetMatchingNode(refChainEdge);
                var vertexReferrer = rg.GetMatchingNode(edgeMap.ToNode);

                bool isNewNode = false;
                if (vertexReferrer == null)
                {
                    rg.AddNextLevelNode(edgeMap.ToNode, out vertexReferrer);
                    newNodes.Add(vertexReferrer);
                    isNewNode = true;
                }

                if (referrerNode != null)
                {
                    if (this.nodePathLookup.TryGetValue(referrerNode, out var origPathNo))
                    {
                        if (currentPathNo < 0)
                        {
                            currentPathNo = origPathNo;
                            if (isNewNode)
                            {
                                // For example, an existing referrer at distance 5 and an incoming
                                // node at distance 2 give an adjustment of 3.
                                adjustPathNo = referrerNode.ShortestDistance - refChainEdge.ShortestDistance;
                            }
                        }
                        else
                        {
                            if (origPathNo == currentPathNo)
                            {
                                if (isNewNode)
                                {
                                    if (adjustPathNo.HasValue)
                                        adjustPathNo = Math.Min(adjustPathNo.Value, referrerNode.ShortestDistance - refChainEdge.ShortestDistance);
                                    else
                                        adjustPathNo = referrerNode.ShortestDistance - refChainEdge.ShortestDistance;
                                }
                            }
                            else
                            {
                                // Merge two path while updating their respective adjustments
                                var adjustedPathNo = refChainEdge.ShortestDistance + adjustPathNo.Value; // the referer node's new shortest distance
                                var adjust = adjustedPathNo - referrerNode.ShortestDistance; // the adjust vs their current shortest distance

                                // The other path's nodes are shifted by the same adjustment,
                                // relabelled to the current path and appended to it.
                                List<SingleGraphNode<TypeInstanceId>>? oldPath = nodePaths[origPathNo];
                                nodePaths[origPathNo] = null; // null the old path
                                foreach (var node in oldPath)
                                {
                                    AdjustShortestDistance(adjust, node);
                                    nodePathLookup[node] = currentPathNo;
                                }

                                // Add old paths to new
                                nodePaths[currentPathNo].AddRange(oldPath);
                            }
                        }
                    }
                }
                else
                {
                    rg.AddNextLevelNode(refChainEdge, out referrerNode);
                    newNodes.Add(referrerNode);
                }
                // All data is created during above find/create

                rg.AddEdge(referrerNode, (ItemGraphNode<TypeInstanceId>)vertexReferrer, edgeMap.Data);
            }

            // Update short paths with adjustments
            if (adjustPathNo.HasValue)
            {
                foreach (var node in newNodes)
                {
                    AdjustShortestDistance(adjustPathNo.Value, node);
                    nodePathLookup.Add(node, currentPathNo);
                }

                // Add new paths
                nodePaths[currentPathNo].AddRange(newNodes);
            }
            else
            {
                // No existing path was touched, so the new nodes get the next path number and are
                // not shifted.
                var pathNo = this.pathCount++;
                foreach (var node in newNodes)
                {
                    nodePathLookup.Add(node, pathNo);
                }

                // Add new paths
                nodePaths[pathNo] = newNodes;
            }
        }

        /// <summary>
        /// Shifts a node's shortest distance by adjust. Item nodes get the new value as both
        /// distance and mapped ref, root nodes get it as ref depth, and other node kinds are left
        /// unchanged.
        /// </summary>
        private static void AdjustShortestDistance(int adjust, SingleGraphNode<TypeInstanceId> node)
        {
            if (node is ItemGraphNode<TypeInstanceId> itemNode)
            {
                int updatedDistance = itemNode.ShortestDistance + adjust;
                itemNode.SetShortestDistanceMappedRef(updatedDistance, updatedDistance);
            }
            else if (node is RootGraphNode<TypeInstanceId> rootNode)
            {
                rootNode.SetRefDepth(rootNode.ShortestDistance + adjust);
            }
        }

        /// <summary>
        /// Node map handed to the yFiles layerer and backed by the instance dictionaries. Only
        /// integer reads and writes are supported, and every other accessor throws
        /// NotSupportedException, so the layerer in use must need only int values.
        /// </summary>
        private class YModelMapper : yWorks.yFiles.Algorithms.INodeMap
        {
            Dictionary<Node, TypeInstanceId> insts;
            InstanceDictionary<int> instLayers;

            public object Get(object? key)
            {
                throw new NotSupportedException();
            }

            public bool GetBool(object? key)
            {
                throw new NotSupportedException();
            }

            public int GetInt(object? key)
            {
                // The lookup's success flag is ignored, so a node with no stored layer reads as
                // whatever TryGetValue outputs on a miss.
                var inst = this.insts[(Node)key];
                instLayers.TryGetValue(inst, out int value);
                return value;
            }

            public double GetDouble(object? key)
            {
                throw new NotSupportedException();
            }

            public void Set(object? key, object? value)
            {
                throw new NotSupportedException();
            }

            public void SetBool(object? key, bool value)
            {
                throw new NotSupportedException();
            }

            public void SetInt(object? key, int value)
            {
                var inst = this.insts[(Node)key];
                // Layer results from the layerer land here, keyed back to their instance through
                // insts.
                this.instLayers[inst] = value;
            }

            public void SetDouble(object? key, double value)
            {
                throw new NotSupportedException();
            }

            internal YModelMapper(Dictionary<Node, TypeInstanceId> c, InstanceDictionary<int> d)
            {
                this.insts = c;
                this.instLayers = d;
            }
        }

        /// <summary>
        /// Queue item for AddShortestPathsToTargets that pairs an instance with a flag telling
        /// whether it was reached through recorded referrers.
        /// </summary>
        private struct RefDepth
        {
            internal TypeInstanceId InstId;
            internal bool Referrers;
        }
    }
}
