using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Carries the graph node that an event refers to.
    /// </summary>
    public class GraphNodeEventArgs<T> : EventArgs
        where T : IEquatable<T>
    {
        private GraphNode<T> node;

        internal GraphNodeEventArgs(GraphNode<T> node)
        {
            this.node = node;
        }

        public GraphNode<T> Node
        {
            get { return node; }
        }
    }

    /// <summary>
    /// Represents a reference path from a root node to a specific node.
    /// </summary>
    public class RootGraphPath<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Ordered from the root node to the target node; the list is stored as given, not copied.
        /// </summary>
        public readonly IList<GraphNode<T>> Nodes;

        internal RootGraphPath(IList<GraphNode<T>> nodes)
        {
            this.Nodes = nodes;
        }
    }
}
