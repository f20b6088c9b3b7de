/*
 * Holds what every graph node keeps: a GraphElementType flag set and a non-shortest root path
 * level that defaults to int.MaxValue. Each Is property tests flags; the Strong variants also
 * require Weak to be clear, and the AtLevel methods compare the stored level. AddNodeType merges
 * flags through RootGraphBase.MergeTypes and keeps the lowest level, and ResetState returns both
 * fields to their defaults. Subclasses supply the shortest-distance values.
 */
using System;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    public abstract class GraphNode<T> where T : IEquatable<T>
    {
        private GraphElementType type;
        private int nonShortestRootPathLevel;

        /// <summary>
        /// Creates a node with the specified type
        /// </summary>
        /// <param name="type"></param>
        internal GraphNode(GraphElementType type)
        {
            this.type = type;
            // int.MaxValue is the starting level, so any smaller level passed to AddNodeType
            // replaces it.
            this.nonShortestRootPathLevel = int.MaxValue;
        }

        /// <summary>
        /// Creates a node with the specified type and non-shortest root path level
        /// </summary>
        /// <param name="type"></param>
        /// <param name="nonShortestRootPathLevel"></param>
        internal GraphNode(GraphElementType type, int nonShortestRootPathLevel)
        {
            this.type = type;
            this.nonShortestRootPathLevel = nonShortestRootPathLevel;
        }

        public abstract int ShortestDistance
        {
            get;
        }

        public abstract int MaxShortestDistance
        {
            get;
        }

        internal virtual void ResetState()
        {
            this.type = GraphElementType.None;
            this.nonShortestRootPathLevel = int.MaxValue;
        }

        internal virtual bool AddNodeType(GraphElementType type, int pathLevel)
        {
            // Returns true when type or pathLevel differs from the stored value; the flags are
            // then merged and the lower level kept. For example, stored level 5 with pathLevel 3
            // gives 3, while identical inputs return false and change nothing.
            if (this.type != type || this.nonShortestRootPathLevel != pathLevel)
            {
                this.type = RootGraphBase<T>.MergeTypes(this.type, type);
                this.nonShortestRootPathLevel = Math.Min(this.nonShortestRootPathLevel, pathLevel);

                return true;
            }

            return false;
        }

        public GraphElementType NodeType
        {
            get { return this.type; }
            internal set { this.type = value; }
        }

        public bool IsShortestRootPathNode
        {
            get { return (this.type & GraphElementType.ShortestPath) != GraphElementType.None; }
        }

        public bool IsRootedNode
        {
            get { return (this.type & GraphElementType.Root) != GraphElementType.None; }
        }

        public bool IsStrongRootedNode
        {
            // A node rooted only through weak references does not count as strongly rooted.
            get { return (this.type & GraphElementType.Root) != GraphElementType.None && (this.type & GraphElementType.Weak) == GraphElementType.None; }
        }

        public bool IsNonShortestRootPathNode
        {
            get { return (this.type & GraphElementType.NonShortestPath) != GraphElementType.None; }
        }

        public bool IsRootPathNode
        {
            get { return (this.type & GraphElementType.AnyRootPath) != GraphElementType.None; }
        }

        public bool IsNonShortestRootPathNodeAtLevel(int level)
        {
            // For example, a non-shortest path node at level 2 matches level 3 but not level 1.
            return (this.type & GraphElementType.NonShortestPath) != GraphElementType.None &&
                this.nonShortestRootPathLevel <= level;
        }

        public bool IsRootPathNodeAtLevel(int level)
        {
            // Shortest-path nodes match at any level; non-shortest ones match only once level
            // reaches theirs.
            return (this.type & GraphElementType.ShortestPath) != GraphElementType.None ||
                ((this.type & GraphElementType.NonShortestPath) != GraphElementType.None &&
                this.nonShortestRootPathLevel <= level);
        }

        public bool IsRootNode
        {
            get { return (this.type & GraphElementType.RootReferrer) != GraphElementType.None; }
        }

        public bool IsStrongRootNode
        {
            get { return (this.type & GraphElementType.RootReferrer) != GraphElementType.None && (this.type & GraphElementType.Weak) == GraphElementType.None; }
        }

        public int NonShortestRootPathLevel
        {
            get { return this.nonShortestRootPathLevel; }
            internal set { this.nonShortestRootPathLevel = value; }
        }
    }
}
