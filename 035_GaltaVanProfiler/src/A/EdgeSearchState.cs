/*
 * Tracks one level of a layered edge search in which each state can inherit from a parent state.
 * Reset links a state to its parent and copies the parent's depth plus one, counter, index and
 * pending edges. The visited set and the distance-keyed edge queues start empty and are looked up
 * through the parent chain on demand. IsVisited and FindEdges fall back to ancestors,
 * GetOrCreateEdges copies an ancestor's queue into a local one, and TakeNextEdges walks distances
 * upward to hand out the next queue, drawing new queues from a caller-supplied pool.
 */
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory;
using GaltaVan;

namespace A
{
    class EdgeSearchState
    {
        EdgeSearchState parent;
        int depth;

        internal bool Finished;
        internal bool Active;

        internal int Counter;

        /// <summary>
        /// Edges marked at this level only; ancestors keep their own sets, which IsVisited reaches
        /// through the parent chain.
        /// </summary>
        Dictionary<GraphEdgeKey<TypeInstanceId>, bool> visitedEdges = new Dictionary<GraphEdgeKey<TypeInstanceId>, bool>();

        internal Queue<GraphEdgeKey<TypeInstanceId>> PendingEdges = new Queue<GraphEdgeKey<TypeInstanceId>>();
        /// <summary>
        /// Queues of edges per distance owned by this level; a missing key means the nearest
        /// ancestor's queue for that distance applies.
        /// </summary>
        internal Dictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>> EdgesByDistance = new Dictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>>();

        internal int Depth
        {
            get
            {
                return depth;
            }
        }

        internal int Index;
        internal GraphEdgeKey<TypeInstanceId> CurrentEdgeKey;

        internal GraphEdgeKey<TypeInstanceId> CurrentEdge
        {
            get
            {
                return CurrentEdgeKey;
            }
        }

        internal EdgeSearchState Parent
        {
            get
            {
                return parent;
            }
        }

        internal bool IsFinished
        {
            get
            {
                return Finished;
            }
        }

        internal bool IsActive
        {
            get
            {
                return Active;
            }
        }

        /// <summary>
        /// Clears every per-level collection, so it must run before a recycled state is used. With
        /// a parent at depth 3, this state gets depth 4 and copies the parent's Counter, Index and
        /// pending edges; without a parent it starts at depth 1 with Index -1.
        /// </summary>
        internal void Reset( EdgeSearchState parent )
        {
            this.parent = parent;
            visitedEdges.Clear();
            PendingEdges.Clear();
            EdgesByDistance.Clear();

            Counter = 0;
            Index = -1;
            Finished = false;
            Active = true;

            if ( parent != null )
            {
                depth = this.parent.depth + 1;
                Counter = this.parent.Counter;
                Index = this.parent.Index;

                foreach ( GraphEdgeKey<TypeInstanceId> edge in parent.PendingEdges )
                {
                    PendingEdges.Enqueue( edge );
                }
            }
            else
            {
                depth = 1;
            }
        }

        internal void MarkVisited( GraphEdgeKey<TypeInstanceId> edge )
        {
            // Dictionary.Add throws if the edge is already marked at this level; an edge marked
            // only by an ancestor is not detected here.
            visitedEdges.Add( edge, true );
        }

        internal bool IsVisited( GraphEdgeKey<TypeInstanceId> edge )
        {
            if ( visitedEdges.ContainsKey( edge ) )
            {
                return true;
            }
            else
            {
                // Recurses up the parent chain, so an edge counts as visited if any ancestor
                // marked it.
                return ( this.parent != null ) && this.parent.IsVisited( edge );
            }
        }

        internal Queue<GraphEdgeKey<TypeInstanceId>> FindEdges( int distance )
        {
            Queue<GraphEdgeKey<TypeInstanceId>> edges;

            // Returns the nearest level's queue for the distance, or null when no level in the
            // chain has one; the queue returned belongs to that level and is not copied.
            if ( ( !EdgesByDistance.TryGetValue( distance, out edges ) ) && ( this.parent != null ) )
            {
                return this.parent.FindEdges( distance );
            }
            else
            {
                return edges;
            }
        }

        /// <summary>
        /// Starts at distance + 1 and moves up one step at a time. A local queue is removed from
        /// this level and returned even if empty; otherwise a non-empty ancestor queue is copied
        /// into a pooled or new queue that is not stored here. For example, with distance 2, no
        /// local entries and a parent holding three edges at distance 4, the loop skips 3, returns
        /// a copy of those three edges and sets distance to 4.
        /// </summary>
        internal Queue<GraphEdgeKey<TypeInstanceId>> TakeNextEdges( ref int distance, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool )
        {
            int nextDistance = distance + 1;
            Queue<GraphEdgeKey<TypeInstanceId>> edges;
            Queue<GraphEdgeKey<TypeInstanceId>> parentEdges = null;

            while ( true )
            {
                if ( EdgesByDistance.TryGetValue( nextDistance, out edges ) )
                {
                    EdgesByDistance.Remove( nextDistance );
                    distance = nextDistance;
                    return edges;
                }
                else
                {
                    if ( this.parent != null )
                    {
                        parentEdges = this.parent.FindEdges( nextDistance );

                        if ( ( parentEdges != null ) && ( parentEdges.Count > 0 ) )
                        {
                            break;
                        }
                    }

                    nextDistance++;
                }
            }

            if ( queuePool.Count > 0 )
            {
                edges = queuePool.Pop();
            }
            else
            {
                edges = new Queue<GraphEdgeKey<TypeInstanceId>>();
            }

            // Copying rather than handing out the ancestor's queue means dequeuing here leaves the
            // ancestor's edges intact.
            foreach ( GraphEdgeKey<TypeInstanceId> edge in parentEdges )
            {
                edges.Enqueue( edge );
            }

            distance = nextDistance;

            return edges;
        }

        internal Queue<GraphEdgeKey<TypeInstanceId>> GetOrCreateEdges( int distance, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool )
        {
            Queue<GraphEdgeKey<TypeInstanceId>> edges;

            // The first request for a distance at this level seeds a local queue with the nearest
            // ancestor's edges and stores it, so later calls and local enqueues use that queue and
            // never touch the ancestor's.
            if ( !EdgesByDistance.TryGetValue( distance, out edges ) )
            {
                if ( queuePool.Count > 0 )
                {
                    edges = queuePool.Pop();
                }
                else
                {
                    edges = new Queue<GraphEdgeKey<TypeInstanceId>>();
                }

                if ( this.parent != null )
                {
                    Queue<GraphEdgeKey<TypeInstanceId>> parentEdges = this.parent.FindEdges( distance );

                    if ( parentEdges != null )
                    {
                        foreach ( GraphEdgeKey<TypeInstanceId> edge in parentEdges )
                        {
                            edges.Enqueue( edge );
                        }
                    }
                }

                EdgesByDistance.Add( distance, edges );
            }

            return edges;
        }
    }
}
