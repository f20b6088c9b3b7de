/*
 * Walks a root graph backwards from a node along referrer edges, and calls back for each edge so
 * the caller decides whether to expand its source, stop, or open a nested layer. Each layer runs
 * in a ReverseGraphContext that holds its pending edges and links to the layer it was opened from.
 * Contexts and edge queues are pooled and reused. An edge whose source lies on a shortest root
 * path at a greater distance waits in a per-distance queue until the current queue empties.
 */
using GaltaVan;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.UI
{
    class ReferenceWalker
    {
        RootGraph<TypeInstanceId> graph;
        /// <summary>
        /// Edge types to follow, set by each WalkReferrers call and reused by nested layers.
        /// </summary>
        GraphElementType typesOfEdgesToFollow;
        /// <summary>
        /// Released contexts and queues, kept for reuse by later layers.
        /// </summary>
        Stack<ReverseGraphContext> contextPool = new Stack<ReverseGraphContext>();
        Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool = new Stack<Queue<GraphEdgeKey<TypeInstanceId>>>();

        internal ReferenceWalker(RootGraph<TypeInstanceId> graph)
        {
            this.graph = graph;
        }

        /// <summary>
        /// Starts a walk at fromNode in a fresh context with no previous one; returns false if the
        /// callback reported a root and true if the edges ran out.
        /// </summary>
        internal bool WalkReferrers(SingleGraphNode<TypeInstanceId> fromNode, GraphElementType typesOfEdgesToFollow,
            ReverseReferenceWalkerCallback callback)
        {
            this.typesOfEdgesToFollow = typesOfEdgesToFollow;

            ReverseGraphContext context = GetContext(null);
            if (fromNode.IsShortestRootPathNode)
            {
                // The start node's distance is the level from which deferred queues are counted.
                context.PrevPathLengthCount = fromNode.ShortestDistance;
            }

            AddIncomingEdges(fromNode, context);

            return Iterate(context, callback);
        }

        /// <summary>
        /// Opens a nested layer linked to context, walks it with callback, returns it to the pool
        /// and passes on Iterate's result.
        /// </summary>
        internal bool EnterNextLayer(ReverseGraphContext context, bool foundHotPathEdge, ReverseReferenceWalkerCallback callback)
        {
            ReverseGraphContext nextContext = GetContext(context);
            if (foundHotPathEdge)
            {
                nextContext.FoundHotPathEdge = true;
            }

            bool result = Iterate(nextContext, callback);

            // After check-in the context can be handed out again, so callers must not keep it.
            CheckInContext(nextContext);

            return result;
        }

        ReverseGraphContext GetContext(ReverseGraphContext previousContext)
        {
            ReverseGraphContext context;

            if (contextPool.Count > 0)
            {
                context = contextPool.Pop();
            }
            else
            {
                context = new ReverseGraphContext();
            }

            context.SetPreviousContext(previousContext);

            return context;
        }

        void CheckInContext(ReverseGraphContext context)
        {
            // Queues go back to the pool empty, so a reused context starts with none.
            foreach (Queue<GraphEdgeKey<TypeInstanceId>> referrerQueue in context.ReferrerQueues.Values)
            {
                referrerQueue.Clear();
                queuePool.Push(referrerQueue);
            }

            context.ReferrerQueues.Clear();

            contextPool.Push(context);
        }

        bool Iterate(ReverseGraphContext context, ReverseReferenceWalkerCallback callback)
        {
            // PathLengthCount is the number of edges queued in this context but not yet passed to
            // the callback.
            while (context.PathLengthCount > 0)
            {
                if (context.CurReferrers.Count == 0)
                {
                    queuePool.Push(context.CurReferrers);
                    // When the current queue is empty it is pooled, and the context hands over the
                    // next deferred queue, advancing PrevPathLengthCount.
                    context.CurReferrers = context.DequeueNextReferrerQueue(ref context.PrevPathLengthCount, queuePool);
                }

                GraphEdgeKey<TypeInstanceId> fromEdgeKey = context.CurReferrers.Dequeue();
                context.PathLengthCount--;

                context.CurrentEdge = fromEdgeKey;

                ReferenceWalkerAction nextAction = callback(fromEdgeKey, context);
                switch (nextAction)
                {
                    case ReferenceWalkerAction.Continue:
                        break;
                    case ReferenceWalkerAction.Skip:
                        break;
                    case ReferenceWalkerAction.SkipNode:
                        break;
                    // Returning here leaves the remaining queued edges unvisited.
                    case ReferenceWalkerAction.FoundRootDescend:
                        return false;
                    case ReferenceWalkerAction.FoundRootStop:
                        throw new NotSupportedException();
                    default:
                        throw new InvalidOperationException("Invalid walker action");
                }

                // Only Continue expands the source node; Skip and SkipNode just drop the edge.
                if (nextAction == ReferenceWalkerAction.Continue)
                {
                    SingleGraphNode<TypeInstanceId> fromNode = (SingleGraphNode<TypeInstanceId>)graph.GetNode(fromEdgeKey.FromNode);
                    AddIncomingEdges(fromNode, context);
                }
            }

            return true;
        }

        void AddIncomingEdges(SingleGraphNode<TypeInstanceId> from, ReverseGraphContext context)
        {
            foreach (GraphNodeId fromNode in from.Referrers)
            {
                GraphEdgeKey<TypeInstanceId> fromEdgeKey = new GraphEdgeKey<TypeInstanceId>(fromNode, from.Id);

                GraphElementType edgeType = graph.GetEdgeData(fromEdgeKey).EdgeType;

                // An edge is followed only if its type matches the filter, it is not weak and the
                // context does not report it as already known.
                if (((edgeType & typesOfEdgesToFollow) != 0)
                    && ((edgeType & GraphElementType.Weak) == 0)
                    && !context.IsOnKnownPath(fromEdgeKey))
                {
                    Queue<GraphEdgeKey<TypeInstanceId>> referrerQueue;
                    SingleGraphNode<TypeInstanceId> fromGraphNode = (SingleGraphNode<TypeInstanceId>)graph.GetNode(fromNode);

                    if (fromGraphNode.IsShortestRootPathNode)
                    {
                        int fromDistance = fromGraphNode.ShortestDistance;

                        // Example: with PrevPathLengthCount 3, a source at distance 4 goes to the
                        // queue for distance 4, while one at distance 3 or less joins the current
                        // queue. A negative count is first set to the distance minus one.
                        if (fromDistance > context.PrevPathLengthCount)
                        {
                            if (context.PrevPathLengthCount < 0)
                                context.PrevPathLengthCount = fromDistance - 1;

                            referrerQueue = context.GetBuildReferrerQueue(fromDistance, queuePool);
                        }
                        else
                        {
                            referrerQueue = context.CurReferrers;
                        }
                    }
                    else
                    {
                        referrerQueue = context.CurReferrers;
                    }

                    // Marked known before queueing so that later checks skip the same edge.
                    context.OnEdgeKnown(fromEdgeKey);

                    referrerQueue.Enqueue(fromEdgeKey);

                    context.PathLengthCount++;
                }
            }
        }
    }
}
