using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Core.UI
{
    class ReferenceWalkState
    {
        private ReferenceWalkState parent;
        private int depth;

        internal bool isHandled;
        internal bool isActive;

        private Dictionary<GraphEdgeKey<TypeInstanceId>, bool> visitedEdges = new Dictionary<GraphEdgeKey<TypeInstanceId>, bool>();

        internal Queue<GraphEdgeKey<TypeInstanceId>> edgeQueue = new Queue<GraphEdgeKey<TypeInstanceId>>();
        internal Dictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>> depthEdgeQueues = new Dictionary<int, Queue<GraphEdgeKey<TypeInstanceId>>>();

        internal int referenceCount;
        internal int targetIndex;

        internal GraphEdgeKey<TypeInstanceId> edgeKey;

        public ReferenceWalkState()
        {
        }

        internal int Depth { get { return depth; } }

        internal GraphEdgeKey<TypeInstanceId> EdgeKey { get { return edgeKey; } }

        internal ReferenceWalkState Parent { get { return parent; } }

        internal bool IsHandled { get { return isHandled; } }

        internal bool IsActive { get { return isActive; } }

        internal void Initialize(ReferenceWalkState parentState)
        {
            this.parent = parentState;
            // Clearing all collections lets one instance be reused for a new walk step without
            // carrying edges over from its previous use.
            visitedEdges.Clear();
            edgeQueue.Clear();
            depthEdgeQueues.Clear();

            referenceCount = 0;
            targetIndex = -1;

            isHandled = false;
            isActive = true;

            // A child starts one level below its parent and inherits its reference count, target
            // index and pending edges; a root state starts at depth 1 with targetIndex -1.
            if (parentState != null)
            {
                depth = this.parent.depth + 1;
                referenceCount = this.parent.referenceCount;
                targetIndex = this.parent.targetIndex;

                // Copies the parent's pending edges instead of sharing the queue, so the child can
                // dequeue without changing the parent.
                foreach (GraphEdgeKey<TypeInstanceId> p in parentState.edgeQueue)
                    edgeQueue.Enqueue(p);
            }
            else
                depth = 1;
        }

        internal void AddVisitedEdge(GraphEdgeKey<TypeInstanceId> edge)
        {
            // Dictionary.Add throws if the same edge is added twice to this state; callers test
            // IsEdgeVisited first.
            visitedEdges.Add(edge, true);
        }

        /// <summary>
        /// An edge counts as visited if this state or any ancestor recorded it, so the check grows
        /// with depth.
        /// </summary>
        internal bool IsEdgeVisited(GraphEdgeKey<TypeInstanceId> edge)
        {
            if (visitedEdges.ContainsKey(edge))
                return true;

            if (this.parent != null)
                return this.parent.IsEdgeVisited(edge);

            return false;
        }

        /// <summary>
        /// Gets the parent state edge queue for the specified index (depth).
        /// </summary>
        internal Queue<GraphEdgeKey<TypeInstanceId>> GetParentEdgeQueue(int index)
        {
            Queue<GraphEdgeKey<TypeInstanceId>> v;
            // A miss here falls through to the parent; at the root a miss returns null, which
            // callers must check for.
            if (!this.depthEdgeQueues.TryGetValue(index, out v))
            {
                if (this.parent != null)
                    return this.parent.GetParentEdgeQueue(index);
            }

            return v;
        }

        internal Queue<GraphEdgeKey<TypeInstanceId>> GetNextEdgeQueue(ref int index, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool)
        {
            int c = index + 1;

            Queue<GraphEdgeKey<TypeInstanceId>> v;
            Queue<GraphEdgeKey<TypeInstanceId>> x = null;

            // Searches upward from index + 1 and never bounds c, so the loop ends only when a
            // local queue exists at some deeper index or a parent chain holds a non-empty queue
            // there; otherwise it never returns.
            while (true)
            {
                // First check if there's a local state edge queue (assigned by descendent state)
                if (this.depthEdgeQueues.TryGetValue(c, out v))
                {
                    this.depthEdgeQueues.Remove(c);
                    index = c;
                    return v;
                }

                if (this.parent != null)
                {
                    x = this.parent.GetParentEdgeQueue(c);
                    if (x != null && x.Count > 0)
                        break;
                }

                c++;
            }

            // A parent's queue is copied into a pooled or new queue rather than returned, so
            // draining it here leaves the parent's queue intact for its other children.
            if (queuePool.Count > 0)
                v = queuePool.Pop();
            else
                v = new Queue<GraphEdgeKey<TypeInstanceId>>();

            foreach (GraphEdgeKey<TypeInstanceId> p in x)
                v.Enqueue(p);

            index = c;
            return v;
        }

        internal Queue<GraphEdgeKey<TypeInstanceId>> GetEdgeQueue(int index, Stack<Queue<GraphEdgeKey<TypeInstanceId>>> queuePool)
        {
            Queue<GraphEdgeKey<TypeInstanceId>> v;
            // Creates the queue for this depth at most once; later calls return the same instance,
            // including edges already dequeued from it.
            if (!this.depthEdgeQueues.TryGetValue(index, out v))
            {
                if (queuePool.Count > 0)
                    v = queuePool.Pop();
                else
                    v = new Queue<GraphEdgeKey<TypeInstanceId>>();


                if (this.parent != null)
                {
                    // Copy queue from parent state, to make sure all outgoing edges are traversed.
                    var x = this.parent.GetParentEdgeQueue(index);
                    if (x != null)
                    {
                        foreach (GraphEdgeKey<TypeInstanceId> p in x)
                            v.Enqueue(p);
                    }
                }

                // Registering the queue here lets descendant states find it through
                // GetParentEdgeQueue at this depth.
                this.depthEdgeQueues.Add(index, v);
            }

            return v;
        }
    }
    class SequenceIdGenerator
    {
        int lastId;


        public SequenceIdGenerator()
        {
        }


        internal int NextId()
        {
            // Interlocked.Increment makes ids unique across threads; the first id is 1, and after
            // int.MaxValue it wraps to int.MinValue.
            return System.Threading.Interlocked.Increment(ref lastId);
        }

        /// <summary>
        /// Ids are never reused, so releasing one has no effect.
        /// </summary>
        internal void ReleaseId(int id)
        {
        }
    }

    sealed class FnvStringHasher
    {
        /// <summary>
        /// 32-bit FNV-1a over UTF-16 code units: each char is XORed in and then multiplied by the
        /// FNV prime, wrapping modulo 2^32. A null string hashes to 0, while an empty string hashes
        /// to the offset basis 2166136261.
        /// </summary>
        internal static uint ComputeHash(string text)
        {
            uint c = default(uint);

            if (text != null)
            {
                c = 2166136261;

                for (int i = 0; i < text.Length; i++)
                {
                    c = (text[i] ^ c) * 16777619;
                }
            }

            return c;
        }
    }

    enum DeepCopyMode
    {
        None,

        /// <summary>
        /// The deep copy contains references to the selected instances.
        /// </summary>
        IncludeReferences,

        /// <summary>
        /// The deep copy does not contain references to the selected instances.
        /// </summary>
        ExcludeReferences
    }

    [Flags]
    enum WalkFlags
    {
        None = 0,
        Primary = 1,
        Secondary = 2,
    }

    /// <summary>
    /// Flags indicating what data is available for an instance.
    /// </summary>
    [Flags]
    enum InstanceDataFlags
    {
        /// <summary>
        /// Allocation call stack is available.
        /// </summary>
        AllocationCallStack = 0x1,

        /// <summary>
        /// An allocation id is available.
        /// </summary>
        AllocationId = 0x2,

        /// <summary>
        /// An allocation snapshot is available.
        /// </summary>
        AllocationSnapshot = 0x4,

        /// <summary>
        /// The instance represents a type, and not a normal allocated instance.
        /// </summary>
        TypeInstance = 0x8,
    }

    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255; members after Normal number on from 2
    /// in declaration order, so inserting a member shifts every later value.
    /// </summary>
    enum ReferencePathState : byte
    {
        None = 0,

        /// <summary>
        /// Indicates that the reference or state is part of a normal (non-circular) path or shortest path.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Indicates that the reference or state is part of a circular path.
        /// </summary>
        Circular,

        /// <summary>
        /// Indicates that the reference or state is part of a circular path trough the search target.
        /// </summary>
        CircularThroughTarget,

        /// <summary>
        /// Indicates that the object is a root object.
        /// </summary>
        Root,

        /// <summary>
        /// Indicates that the state object or value type box that is currently being examined has already been visited.
        /// </summary>
        Visited,

        Revisited,

        /// <summary>
        /// Indicates that the target instance has been added to the state. It's the state object of blacklisting purposes.
        /// </summary>
        TargetAdded,

        /// <summary>
        /// Indicates that the reference or state is exluded due to a blacklist (or lack of whitelist) entry.
        /// </summary>
        Excluded,

        Other
    }

    delegate ReferenceWalkerAction EdgeVisitCallback(GraphEdgeKey<TypeInstanceId> edgeKey, ReferenceWalkState state);
}
