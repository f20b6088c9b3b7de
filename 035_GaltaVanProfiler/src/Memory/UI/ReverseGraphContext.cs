using System.Collections.Generic;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory.UI
{
    /// <summary>
    /// State of one layer of a reverse (referrer) walk. Queued edges are kept per shortest
    /// distance so that nearer referrers are handled first; each layer entered from an edge
    /// gets its own context, chained through PreviousContext.
    /// </summary>
    internal class ReverseGraphContext
    {
        internal int PathLengthCount;
        internal int PrevPathLengthCount = -1;
        internal bool FoundHotPathEdge;
        internal bool TestAccuracy;
        internal GraphEdgeKey<TypeInstanceId> CurrentEdge;
        internal Queue<GraphEdgeKey<TypeInstanceId>> CurReferrers = new Queue<GraphEdgeKey<TypeInstanceId>>();
        internal readonly SortedDictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>> ReferrerQueues =
            new SortedDictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>>();

        private readonly HashSet<GraphEdgeKey<TypeInstanceId>> knownEdges = new HashSet<GraphEdgeKey<TypeInstanceId>>();

        internal ReverseGraphContext PreviousContext { get; private set; }

        /// <summary>
        /// 1 for the first layer, one more for each layer entered below it.
        /// </summary>
        internal int CurGraphLevel { get; private set; }

        /// <summary>
        /// The edge of this layer that the walk is at, i.e. the edge the next layer was entered
        /// from; following PreviousContext gives the whole path.
        /// </summary>
        internal GraphEdgeKey<TypeInstanceId> EntryEdge => CurrentEdge;

        internal void SetPreviousContext(ReverseGraphContext previousContext)
        {
            PreviousContext = previousContext;
            CurGraphLevel = previousContext == null ? 1 : previousContext.CurGraphLevel + 1;
            TestAccuracy = previousContext != null && previousContext.TestAccuracy;
            PathLengthCount = 0;
            PrevPathLengthCount = -1;
            FoundHotPathEdge = false;
            CurrentEdge = default(GraphEdgeKey<TypeInstanceId>);
            CurReferrers.Clear();
            knownEdges.Clear();
        }

        /// <summary>
        /// An edge is known when this layer or a layer above it has already queued it.
        /// </summary>
        internal bool IsOnKnownPath(GraphEdgeKey<TypeInstanceId> edgeKey)
        {
            for (ReverseGraphContext context = this; context != null; context = context.PreviousContext)
            {
                if (context.knownEdges.Contains(edgeKey))
                    return true;
            }

            return false;
        }

        internal void OnEdgeKnown(GraphEdgeKey<TypeInstanceId> edgeKey)
        {
            knownEdges.Add(edgeKey);
        }

        internal Queue<GraphEdgeKey<TypeInstanceId>> GetBuildReferrerQueue(int distance, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool)
        {
            Queue<GraphEdgeKey<TypeInstanceId>> queue;
            if (!ReferrerQueues.TryGetValue(distance, out queue))
            {
                queue = queuePool.Count > 0 ? queuePool.Pop() : new Queue<GraphEdgeKey<TypeInstanceId>>();
                ReferrerQueues.Add(distance, queue);
            }

            return queue;
        }

        /// <summary>
        /// Takes out the queue of the nearest distance still waiting and makes that distance the
        /// current layer distance.
        /// </summary>
        internal Queue<GraphEdgeKey<TypeInstanceId>> DequeueNextReferrerQueue(ref int prevPathLengthCount, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool)
        {
            using (var enumerator = ReferrerQueues.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    return queuePool.Count > 0 ? queuePool.Pop() : new Queue<GraphEdgeKey<TypeInstanceId>>();

                KeyValuePair<int, Queue<GraphEdgeKey<TypeInstanceId>>> next = enumerator.Current;
                ReferrerQueues.Remove(next.Key);
                prevPathLengthCount = next.Key;
                return next.Value;
            }
        }
    }
}
