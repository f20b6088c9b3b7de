using System;
using System.Collections.Generic;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// The common part of the root graph builders: the origin of the graph (one instance, or the
    /// empty id with a set of referrers), the referrers and roots added to the origin, and the
    /// search of the shortest root paths through the referrers of the primary snapshot.
    /// </summary>
    public class RootGraphBuilderBase
    {
        private readonly ProfilerComparison comparison;
        private readonly TypeInstanceId originInstanceId;
        private readonly IEnumerable<TypeInstanceId> originReferrers;
        private readonly ICollection<InstanceReference> originItemReferrers;
        private readonly ICollection<RootReferrer> originRootReferrers;
        private readonly InstanceRootGraph rootGraph;

        /// <summary>
        /// Without a graph to continue, a new graph holding only the origin is created.
        /// </summary>
        internal RootGraphBuilderBase(ProfilerComparison comparison,
            TypeInstanceId originInstanceId,
            IEnumerable<TypeInstanceId> originReferrers,
            ICollection<InstanceReference> originItemReferrers,
            ICollection<RootReferrer> originRootReferrers,
            InstanceRootGraph shortestRootPathsGraph,
            InstanceGraphRoots includedRoots)
        {
            this.comparison = comparison;
            this.originInstanceId = originInstanceId;
            this.originReferrers = originReferrers ?? new TypeInstanceId[0];
            this.originItemReferrers = originItemReferrers;
            this.originRootReferrers = originRootReferrers;
            this.rootGraph = shortestRootPathsGraph
                ?? new InstanceRootGraph(originInstanceId, true, includedRoots, comparison.Version);
        }

        internal ProfilerComparison Comparison => this.comparison;

        /// <summary>
        /// The lock that keeps the compared snapshots unchanged while the graph is built.
        /// </summary>
        internal ProfilerComparison SnapshotsLock => this.comparison;

        public InstanceRootGraph RootGraph => this.rootGraph;

        public TypeInstanceId OriginInstanceId => this.originInstanceId;

        public IEnumerable<TypeInstanceId> OriginReferrers => this.originReferrers;

        /// <summary>
        /// Searches the referrers of previousLayer, layer by layer, up to the nearest included
        /// roots, and adds the instances and edges of every shortest path found, with the root
        /// nodes. An id of previousLayer that the graph doesn't hold is a referrer of the origin
        /// (a graph built from a set of referrers), one step above it. maxDepth is the distance of
        /// the roots found from baseDepth, or the graph's MaxDepth when no root is reached.
        /// </summary>
        internal void AddShortestPaths(IEnumerable<TypeInstanceId> previousLayer, InstanceRootGraph graph,
            bool includeWeakRoots, InstanceSet instanceSet, int baseDepth, OpInfoToken opInfo, out int maxDepth)
        {
            var distances = new Dictionary<TypeInstanceId, int>();
            // For each instance, the instances of the layer below it that it references.
            var references = new Dictionary<TypeInstanceId, List<TypeInstanceId>>();
            var queue = new Queue<TypeInstanceId>();
            var rootedIds = new List<TypeInstanceId>();
            int rootDistance = int.MaxValue;

            foreach (TypeInstanceId id in previousLayer)
            {
                if (distances.ContainsKey(id))
                    continue;
                ItemGraphNode<TypeInstanceId> node = graph[id];
                distances.Add(id, node != null ? node.ShortestDistance : baseDepth + 1);
                if (node == null)
                    references.Add(id, new List<TypeInstanceId> { graph.OriginItem.ItemId });
                queue.Enqueue(id);
            }

            while (queue.Count > 0)
            {
                if (opInfo != null)
                    opInfo.CancellationToken.ThrowIfCancellationRequested();

                TypeInstanceId id = queue.Dequeue();
                int distance = distances[id];
                if (distance > rootDistance)
                    break;

                if (GetIncludedRoots(id, graph.IncludedRoots, includeWeakRoots).Count > 0)
                {
                    rootDistance = distance;
                    rootedIds.Add(id);
                    continue;
                }

                // Referrers beyond the layer of the nearest roots can't lie on a shortest path.
                if (distance == rootDistance)
                    continue;

                foreach (TypeInstanceId referrerId in GetReferrers(id))
                {
                    int referrerDistance;
                    if (!distances.TryGetValue(referrerId, out referrerDistance))
                    {
                        referrerDistance = distance + 1;
                        distances.Add(referrerId, referrerDistance);
                        references.Add(referrerId, new List<TypeInstanceId>());
                        queue.Enqueue(referrerId);
                    }

                    if (referrerDistance == distance + 1)
                        references[referrerId].Add(id);
                }
            }

            if (rootedIds.Count == 0)
            {
                maxDepth = graph.MaxDepth;
                return;
            }

            // Back from the roots to the start layer: every instance reached lies on a shortest
            // path.
            var pathNodes = new Dictionary<TypeInstanceId, ItemGraphNode<TypeInstanceId>>();
            var pending = new Queue<TypeInstanceId>();
            foreach (TypeInstanceId id in rootedIds)
            {
                ItemGraphNode<TypeInstanceId> node = AddPathNode(graph, id, distances[id], pathNodes, instanceSet);
                foreach (RootReferrer root in GetIncludedRoots(id, graph.IncludedRoots, includeWeakRoots))
                {
                    RootGraphNode<TypeInstanceId> rootNode;
                    graph.AddRootNodeIfNotExists(root, rootDistance + 1, out rootNode);
                    graph.AddHeldBackReference(rootNode, graph[id], graph.CreateData(GraphElementType.ShortestPath));
                }
                pending.Enqueue(id);
            }

            while (pending.Count > 0)
            {
                TypeInstanceId id = pending.Dequeue();
                List<TypeInstanceId> referenced;
                if (!references.TryGetValue(id, out referenced))
                    continue;

                foreach (TypeInstanceId referencedId in referenced)
                {
                    bool isNew = !pathNodes.ContainsKey(referencedId);
                    int referencedDistance;
                    if (!distances.TryGetValue(referencedId, out referencedDistance))
                        referencedDistance = graph[referencedId].ShortestDistance;
                    AddPathNode(graph, referencedId, referencedDistance, pathNodes, instanceSet);
                    graph.AddHeldBackReference(graph[id], graph[referencedId], graph.CreateData(GraphElementType.ShortestPath));
                    if (isNew)
                        pending.Enqueue(referencedId);
                }
            }

            graph.SetContents(GraphElementType.ShortestPath);
            maxDepth = rootDistance - baseDepth;
        }

        /// <summary>
        /// Adds the shortest root paths of each instance, one search an instance (the graph of a set
        /// of instances). An instance already on the graph lies on another's shortest path, whose
        /// rest is its own.
        /// </summary>
        internal void AddShortestPathsOfEach(IEnumerable<TypeInstanceId> instances, bool includeWeakRoots, OpInfoToken opInfo)
        {
            using (this.SnapshotsLock.EnterRead())
            {
                foreach (TypeInstanceId id in instances)
                {
                    if (!this.rootGraph.ContainsItemNode(id))
                        AddShortestPaths(new[] { id }, this.rootGraph, includeWeakRoots, null, 0, opInfo, out int maxDepth);
                }
            }
        }

        private static ItemGraphNode<TypeInstanceId> AddPathNode(InstanceRootGraph graph, TypeInstanceId id, int distance,
            Dictionary<TypeInstanceId, ItemGraphNode<TypeInstanceId>> pathNodes, InstanceSet instanceSet)
        {
            ItemGraphNode<TypeInstanceId> node;
            if (!pathNodes.TryGetValue(id, out node))
            {
                graph.AddNodeIfNotExists(id, GraphElementType.ShortestPath | GraphElementType.Rooted, distance, distance, int.MaxValue, out node);
                pathNodes.Add(id, node);
                if (instanceSet != null)
                    instanceSet.Add(id);
            }
            return node;
        }

        /// <summary>
        /// The instances of the primary snapshot that reference the instance, without the
        /// references hidden by the comparison's filter; the origin also has the referrers given
        /// to the builder.
        /// </summary>
        internal IList<TypeInstanceId> GetReferrers(TypeInstanceId instanceId)
        {
            List<TypeInstanceId> referrers = GetReferrers(this.comparison, instanceId);
            if (instanceId == this.originInstanceId && this.originItemReferrers != null)
            {
                foreach (InstanceReference reference in this.originItemReferrers)
                {
                    if (!referrers.Contains(reference.FromInstance))
                        referrers.Add(reference.FromInstance);
                }
            }
            return referrers;
        }

        internal static List<TypeInstanceId> GetReferrers(ProfilerComparison comparison, TypeInstanceId instanceId)
        {
            var referrers = new List<TypeInstanceId>();
            foreach (TypeInstanceId referrerId in comparison.PrimarySnapshot.Instances.GetReferrers(instanceId))
            {
                if (!comparison.ReferencesFilter.IsReferenceHidden(referrerId, instanceId))
                    referrers.Add(referrerId);
            }
            return referrers;
        }

        /// <summary>
        /// The roots of the instance whose kind the graph includes; weak roots only with
        /// includeWeakRoots. The origin also has the roots given to the builder.
        /// </summary>
        internal IList<RootReferrer> GetIncludedRoots(TypeInstanceId instanceId, InstanceGraphRoots includedRoots, bool includeWeakRoots)
        {
            var roots = new List<RootReferrer>();
            IEnumerable<RootReferrer> instanceRoots = this.comparison.PrimarySnapshot.Instances.GetRootReferrers(instanceId.ToValue());
            foreach (RootReferrer root in Concat(instanceRoots, instanceId == this.originInstanceId ? this.originRootReferrers : null))
            {
                if ((includedRoots & GetRootCategory(root.RootType)) != 0 && (includeWeakRoots || !root.IsWeak))
                    roots.Add(root);
            }
            return roots;
        }

        private static IEnumerable<RootReferrer> Concat(IEnumerable<RootReferrer> first, IEnumerable<RootReferrer> second)
        {
            foreach (RootReferrer root in first)
                yield return root;
            if (second != null)
            {
                foreach (RootReferrer root in second)
                    yield return root;
            }
        }

        internal static InstanceGraphRoots GetRootCategory(RootType rootType)
        {
            switch (rootType)
            {
                case RootType.StaticField:
                    return InstanceGraphRoots.Static;
                case RootType.Argument:
                case RootType.Local:
                case RootType.Method:
                    return InstanceGraphRoots.Stack;
                case RootType.Finalizer:
                    return InstanceGraphRoots.Finalizer;
                case RootType.GCHandle:
                    return InstanceGraphRoots.GCHandle;
                default:
                    return InstanceGraphRoots.Other;
            }
        }
    }
}
