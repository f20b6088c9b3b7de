/*
 * Defines the abstract base for nodes that stand for a group of single nodes, plus an empty
 * dynamic subtype. Members are added through TryMergeNode, which succeeds only when a subclass
 * overrides CanMergeNode. Each member's element flags and level are folded in through AddTypeRefs,
 * which refuses to touch a frozen node.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public abstract class CombinedGraphNode<T> : GraphNode<T>
        where T :  IEquatable<T>
    {
        abstract public int NodesCount {get;}

        abstract public CollapseDirection CollapseDirection { get; }

        /// <summary>
        /// Adds the single node when CanMergeNode accepts it.
        /// </summary>
        internal virtual bool TryMergeNode(SingleGraphNode<T> other)
        {
            return CanMergeNode(other) && AddInternal(other);
        }

        internal abstract bool AddInternal(SingleGraphNode<T> singleNode);

        internal abstract bool RemoveInternal(SingleGraphNode<T> singleNode);

        /// <summary>
        /// Empties the node: its element types and level go back to none.
        /// </summary>
        internal virtual void ClearInternal()
        {
            Reset();
        }

        /// <summary>
        /// Merges a member's element types and keeps the lower non-shortest level.
        /// </summary>
        internal void AddTypeRefs(GraphElementType type, int nonShortestLevel)
        {
            EnsureNotFrozen();
            NodeType |= type;
            // An empty node's level is int.MaxValue, so the first member's level is taken as is;
            // adding levels 5 and then 3 leaves 3.
            NonShortestRootPathLevel = Math.Min(NonShortestRootPathLevel, nonShortestLevel);
        }

        /// <summary>
        /// Because this throws, CreateNonfrozenClone or GetWriteableCopy on a frozen combined node
        /// throws as well.
        /// </summary>
        internal sealed override GraphNode<T> Clone()
        {
            throw new InvalidOperationException("Cannot clone a collapsed node without providing a CollapsedRootGraph.");
        }

        internal CombinedGraphNode( GraphNodeId id, GraphElementType type) 
            : base(id, type)
        {
        }

        internal CombinedGraphNode( GraphNodeId id,GraphElementType type, int nonShortestDistance) 
            : base(id, type, nonShortestDistance)
        {
        }

        /// <summary>
        /// The default refuses every node, so TryMergeNode returns false unless a subclass
        /// overrides this.
        /// </summary>
        internal virtual bool CanMergeNode( SingleGraphNode<T> other)
        {
            return false;
        }

        public virtual SingleGraphNode<T> LookupSingleNode(T itemId)
        {
            return null;
        }
    }

    public abstract class DynamicGraphNode<T> : CombinedGraphNode<T>
        where T : IEquatable<T>
    {
        internal DynamicGraphNode(GraphNodeId id, GraphElementType type)
            : base(id, type)
        {
        }
    }
}
