/*
 * Holds the state every graph node shares: an immutable id, element-type flags, a non-shortest
 * root path level and a one-way frozen flag. The flag queries test bits of the type, and the level
 * narrows the non-shortest queries. Freezing makes a node read-only for guarded operations. Code
 * that needs to change a node goes through GetWriteableCopy or CloneIfModified and must use the
 * node they return, which is either the same object or an unfrozen clone.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public abstract class GraphNode<T>
        where T : IEquatable<T>
    {
        private readonly GraphNodeId id;
        /// <summary>
        /// int.MaxValue means no level is known; merging code takes Math.Min, so any real level
        /// replaces it.
        /// </summary>
        private int nonShortestRootPathLevel;
        private GraphElementType type;
        private bool frozen;

        internal GraphNode( GraphNodeId id, GraphElementType type)
        {
            this.id = id;
            this.type = type;
            this.nonShortestRootPathLevel = int.MaxValue;
        }

        internal GraphNode( GraphNodeId id, GraphElementType type, int nonShortestDistance)
        {
            this.id = id;
            this.type = type;
            this.nonShortestRootPathLevel = nonShortestDistance;
        }

        /// <summary>
        /// The frozen flag is not copied, so a copy starts writable.
        /// </summary>
        internal GraphNode(GraphNode<T> other)
        {
            this.id = other.id;
            this.type = other.type;
            this.nonShortestRootPathLevel = other.nonShortestRootPathLevel;
        }

        /// <summary>
        /// Refuses a frozen node, then returns type and level to their empty values.
        /// </summary>
        internal virtual void Reset()
        {
            this.EnsureNotFrozen();
            this.type = GraphElementType.None;
            this.nonShortestRootPathLevel = int.MaxValue;
        }

        abstract internal GraphNode<T> Clone();

        /// <summary>
        /// The clone is a new node, so it is never frozen even when this node is.
        /// </summary>
        internal GraphNode<T> CreateNonfrozenClone()
        {
            return Clone();
        }

        /// <summary>
        /// Called before a node's links change; a frozen node is shared and must not change.
        /// </summary>
        internal virtual void OnCacheInvalidate()
        {
            EnsureNotFrozen();
        }

        public bool IsOrigin
        {
            get { return (type & GraphElementType.Origin) != 0; }
        }

        abstract public object NodeKey { get; }

        public bool IsNonShortestRootPathNode
        {
            get { return (type & GraphElementType.NonShortestPath) != 0; }
        }

        public bool IsRootNode
        {
            get { return (type & GraphElementType.RootReferrer) != 0; }
        }

        /// <summary>
        /// A root referrer counts as strong only without the Weak bit; IsStrongRootedNode applies
        /// the same rule to Rooted.
        /// </summary>
        public bool IsStrongRootNode
        {
            get
            {
                return (type & GraphElementType.RootReferrer) != 0 &&
                       (type & GraphElementType.Weak) == 0;
            }
        }

        public bool IsRootPathNode
        {
            get { return (type & GraphElementType.AnyRootPath) != 0; }
        }

        public bool IsRootedNode
        {
            get { return (type & GraphElementType.Rooted) != 0; }
        }

        public bool IsStrongRootedNode
        {
            get
            {
                return (type & GraphElementType.Rooted) != 0 &&
                       (type & GraphElementType.Weak) == 0;
            }
        }

        /// <summary>
        /// A node at level 2 passes for queries at 2 or higher and fails at 1; a node without the
        /// non-shortest bit fails at every level.
        /// </summary>
        public bool IsNonShortestRootPathNodeAtLevel(int level)
        {
            return (type & GraphElementType.NonShortestPath) != 0 && nonShortestRootPathLevel <= level;
        }

        /// <summary>
        /// Shortest-path nodes qualify at every level; otherwise the non-shortest rule applies.
        /// </summary>
        public bool IsRootPathNodeAtLevel(int level)
        {
            if ((type & GraphElementType.ShortestPath) != 0)
                return true;

            return (type & GraphElementType.NonShortestPath) != 0 && nonShortestRootPathLevel <= level;
        }

        abstract public int ShortestDistance { get; }

        abstract public int MaxShortestDistance { get; }

        public bool IsShortestRootPathNode
        {
            get { return (type & GraphElementType.ShortestPath) != 0; }
        }

        public GraphElementType NodeType
        {
            get { return type; }
            // This setter does not check the frozen flag; callers that must respect freezing, such
            // as AddTypeRefs, call EnsureNotFrozen first.
            internal set
            {
                type = value;
            }
        }

        public int NonShortestRootPathLevel
        {
            get { return nonShortestRootPathLevel; }
            internal set
            {
                nonShortestRootPathLevel = value;
            }
        }

        public bool IsFrozen
        {
            get { return frozen; }
        }

        /// <summary>
        /// One-way: nothing here unfreezes a node, so further changes need a clone.
        /// </summary>
        internal void Freeze()
        {
            if (!this.frozen)
                this.frozen = true;
        }

        internal void EnsureNotFrozen()
        {
            if (this.frozen)
                throw new InvalidOperationException("Cannot modify a frozen node");
        }

        /// <summary>
        /// Returns null when both type and level already equal the given ones. Otherwise it merges
        /// the types through GetMergedContents and keeps the smaller level, so levels 4 and 2 give
        /// 2. When this node is not frozen, the copy is this very node, changed in place.
        /// </summary>
        internal GraphNode<T> CloneIfModified(GraphElementType type, int nonShortestPathLevel)
        {
            if(this.type != type || this.nonShortestRootPathLevel != nonShortestPathLevel)
            {
                var itemToAdd = this.GetWriteableCopy();
                itemToAdd.type = RootGraphBase<T>.GetMergedContents(this.type, type);
                itemToAdd.nonShortestRootPathLevel = Math.Min(this.nonShortestRootPathLevel, nonShortestPathLevel);
                return itemToAdd;
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// A frozen node yields a fresh clone, while an unfrozen one is returned itself, so callers
        /// must not assume a separate object.
        /// </summary>
        internal GraphNode<T> GetWriteableCopy()
        {
            if(frozen)
            {
                return Clone();
            } else
            {
                return this;
            }
        }

        public GraphNodeId Id => id;
    }
}
