/*
 * Builds and extends an InstanceRootGraph for one origin instance in a ProfilerComparison, linking
 * instances along shortest reference paths. The constructor reuses a supplied graph or creates one
 * keyed by the origin id and the comparison's Version, and it makes a single reference enumerator
 * from the comparison's ReferencesFilter. AddShortestRootPathInstances drives a ReferenceWalker
 * and records depths through a callback. PruneDistances and AddShortestPath both clear and refill
 * the one shared queue and move the same enumerator, so neither may run while the other is in
 * progress. Both call instanceSource.SA on an id before wb on that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;


namespace GaltaVan.Profiler.Memory.Graph
{
    using V = GaltaVan.Profiler.Memory;

    public partial class RootGraphBuilderBase
    {
        /// <summary>
        /// Static, so every builder and thread adds its timings to the same stopwatch.
        /// </summary>
        static GaltaVan.Diagnostics.StopwatchEx stopwatch = new GaltaVan.Diagnostics.StopwatchEx("AddShortestRootPathInstances");

        private ProfilerComparison comparison;
        object version;
        ProfilerSession session;
        V.SI instanceSource;
        V.SI.YwG referenceEnumerator;
        System.Collections.Generic.ICollection<V.LV> roots;
        System.Collections.Generic.ICollection<RootReferrer> rootReferrers;
        InstanceRootGraph rootGraph;
        TypeInstanceId originInstanceId;
        /// <summary>
        /// Reused by PruneDistances and AddShortestPath; each clears it before use.
        /// </summary>
        Queue<TypeInstanceId> queue = new Queue<TypeInstanceId>();

        internal RootGraphBuilderBase(ProfilerComparison comparison, TypeInstanceId originInstanceId, System.Collections.Generic.ICollection<V.LV> roots, ICollection<RootReferrer> rootReferrers, InstanceRootGraph rootGraph)
        {
            this.comparison = comparison;
            this.session = comparison.PrimarySession;
            this.version = comparison.Version;
            this.roots = roots;
            this.rootReferrers = rootReferrers;
            this.instanceSource = comparison.k;
            // Created once here and repositioned with wb for each instance visited.
            this.referenceEnumerator = instanceSource.ui(comparison.ReferencesFilter);
            this.originInstanceId = originInstanceId;
            // A null rootGraph gives this builder a new graph of its own; otherwise several
            // builders can fill one shared graph.
            if (rootGraph == null)
                this.rootGraph = new InstanceRootGraph(this.originInstanceId, comparison.Version);
            else
                this.rootGraph = rootGraph;
        }

        internal ProfilerComparison Comparison
        {
            get { return comparison; }
        }

        public InstanceRootGraph RootGraph
        {
            get { return rootGraph; }
        }

        public TypeInstanceId OriginInstanceId
        {
            get { return originInstanceId; }
        }

        internal void AddShortestRootPathInstances(IEnumerable<TypeInstanceId> instanceIds, InstanceRootGraph graph, bool flag, InstanceSet instanceSet, int baseDepth, AsyncWorkerBase worker, out int maxDistance)
        {
            using (var activeStopwatch = stopwatch.Start())
            {
                using (var walker = new ReferenceWalker(comparison, worker))
                {
                    // Cancellation is checked only once, before the walk starts.
                    if (worker != null)
                        worker.CheckCancelled();
                    int largestDistance = 0;
                    walker.a(instanceIds, true, delegate (TypeInstanceId typeInstanceId, int nest, GraphElementType graphElementType)
                    {
                        // With no instanceSet the callback accepts every element and only tracks
                        // distance.
                        if (instanceSet != null)
                        {
                            if (!(graphElementType == GraphElementType.ShortestPath))
                            {
                                // Returning false tells the walker to reject an element that is
                                // not a shortest-path element and is outside the set.
                                if (!instanceSet.Contains(typeInstanceId))
                                    return false;
                                int currentDepth;
                                // Keeps the smallest depth seen: a depth is written when none is
                                // stored yet or when nest is lower than the stored value.
                                if (!graph.pT(typeInstanceId, out currentDepth) || nest < currentDepth)
                                {
                                    graph.ti(typeInstanceId, nest, instanceSet);
                                }
                            }
                            else
                                instanceSet.wO(typeInstanceId);
                        }
                        // Distance is measured from baseDepth, so nest 5 with baseDepth 2 gives 3.
                        int distance = nest - baseDepth;
                        if (distance > largestDistance)
                            largestDistance = distance;

                        if (graphElementType == GraphElementType.ShortestPath)
                        {
                            // Only shortest-path elements at exactly the graph's
                            // MaxShortestDistance are passed to wP.
                            if (distance == graph.MaxShortestDistance)
                            {
                                graph.wP(typeInstanceId);
                            }
                        }

                        if (typeInstanceId.FastHashCode == -551112667)
                        {
                            Console.WriteLine("Got bad InstanceID: {0}/{1}", typeInstanceId.FastHashCode, graph.ti().ToString());
                        }

                        return true;
                    });


                    maxDistance = largestDistance;
                    // Called after the walk, once every element has gone through the callback.
                    graph.lC(GraphElementType.ShortestPath);
                }
            }
        }


        void PruneDistances(TypeInstanceId instanceId, InstanceDictionary<int> distances, InstanceDictionary<int> otherDistances)
        {
            int level;
            // Ids with no recorded distance are left untouched.
            if (!distances.TryGetValue(instanceId, out level))
                return;
            System.Collections.Generic.Queue<TypeInstanceId> pending = this.queue;
            pending.Clear();
            pending.Enqueue(instanceId);
            // Empty acts as a level marker in a breadth-first walk. From [A, Empty], A's
            // references are enqueued to give [Empty, B, C]; the marker is then moved to the back
            // and B is taken, so level drops by one for each layer crossed.
            pending.Enqueue(TypeInstanceId.Empty);
            while (pending.Count > 0)
            {
                TypeInstanceId current = pending.Dequeue();
                if (current == TypeInstanceId.Empty)
                {
                    // A marker with nothing after it means the last level is finished.
                    if (pending.Count == 0)
                        break;
                    pending.Enqueue(TypeInstanceId.Empty);
                    current = pending.Dequeue();
                    --level;
                }
                int currentDistance;
                bool hasDistance = distances.TryGetValue(current, out currentDistance);
                ItemGraphNode<TypeInstanceId> node = this.rootGraph[current];
                this.instanceSource.SA(current);
                this.referenceEnumerator.wb(current);
                while (this.referenceEnumerator.MoveNext())
                {
                    V.VH reference = this.referenceEnumerator.K;
                    int referenceDistance;
                    if (distances.TryGetValue(reference.m_, out referenceDistance))
                    {
                        // A referenced id keeps its distance only if it is exactly one less than
                        // the current id's: current 3 keeps a 2 and drops a 3 or a 1. Every id
                        // that had a distance is enqueued, kept or not.
                        if (!hasDistance || referenceDistance != currentDistance - 1)
                            distances.Remove(reference.m_);
                        pending.Enqueue(reference.m_);
                    }
                }
            }
        }

        internal void AddShortestPath(TypeInstanceId instanceId, InstanceRootGraph graph, InstanceDictionary<int> distances, bool addReferrers, ref int maxDistance)
        {
            System.Collections.Generic.Queue<TypeInstanceId> pending = this.queue;
            pending.Clear();
            pending.Enqueue(instanceId);
            // Distances come from the caller's map and must hold an entry for instanceId.
            int distance = distances[instanceId];
            int addRoot = 0;
            ItemGraphNode<TypeInstanceId> node = graph[instanceId];
            xH addResult = xH.X;
            if (node == null)
                addResult = graph.n(instanceId, GraphElementType.ShortestPath | GraphElementType.Rooted, distance, out node);
            else
            {
                // For a node already in the graph, addRoot shifts later distances onto that node's
                // scale: ShortestDistance 5 against a map value of 2 gives 3, so a referrer at 1
                // is added at 4. A new node leaves addRoot at 0.
                addRoot = node.ShortestDistance - distance;
            }
            // a is applied to the start node when graph.n reports xH.o or when the node is not
            // strongly rooted; for an existing node addResult stays xH.X, so only the rooting test
            // applies.
            if (addResult == xH.o || !node.IsStrongRootedNode)
                this.a(node, graph, addReferrers);

            // Only the start instance's distance feeds maxDistance, not the distances of the ids
            // reached from it.
            maxDistance = Math.Max(distance, maxDistance);
            while (pending.Count > 0)
            {
                TypeInstanceId currentId = pending.Dequeue();
                int currentDistance = distances[currentId];
                ItemGraphNode<TypeInstanceId> currentNode = graph[currentId];
                TypeInstanceAccessor accessor = this.instanceSource.SA(currentId);
                referenceEnumerator.wb(currentId);

                while (referenceEnumerator.MoveNext())
                {
                    V.VH reference = this.referenceEnumerator.K;
                    int referrerDistance;
                    if (distances.TryGetValue(reference.m_, out referrerDistance))
                    {
                        // Only ids strictly closer than the current one are followed, so each step
                        // moves to a lower distance.
                        if (referrerDistance < currentDistance)
                        {
                            ItemGraphNode<TypeInstanceId> referrerNode;
                            // An id is enqueued only when graph.n returns xH.o, so an id that is
                            // already in the graph is not expanded again.
                            if (graph.n(reference.m_, GraphElementType.ShortestPath, referrerDistance + addRoot, out referrerNode) == xH.o)
                                pending.Enqueue(reference.m_);
                            if (addReferrers)
                                this.lN(referrerNode, graph);

                            // accessor still refers to currentId, so the edge describes the field
                            // of the current instance at reference.u.
                            GraphEdgeData<TypeInstanceId> edgeData = CreateEdgeData(GraphElementType.ShortestPath, ref accessor, reference.u, graph);
                            // The edge runs from the current node to the closer node.
                            graph.F(currentNode, referrerNode, edgeData);

                        }
                    }
                }
            }
        }

        internal GraphEdgeData<TypeInstanceId> CreateEdgeData(GraphElementType elementType, ref TypeInstanceAccessor accessor, int fieldIndex, InstanceRootGraph graph)
        {
            // Resolves the field at fieldIndex using the session's data for the accessor's TypeId
            // and the accessor's CV value.
            var structuredField = VH.x(fieldIndex, this.session.lF(accessor.TypeId), this.session, accessor.CV(), true);
            GraphEdgeData<TypeInstanceId> edgeData = graph.W(elementType, structuredField, RD.G);
            return edgeData;
        }
    }
}
