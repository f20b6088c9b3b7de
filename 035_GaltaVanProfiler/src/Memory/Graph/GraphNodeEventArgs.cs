/*
 * Carries one graph node as event data; only code in the same assembly can create it, and handlers
 * read it through Node.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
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
            get { return this.node; }
        }
    }
}
