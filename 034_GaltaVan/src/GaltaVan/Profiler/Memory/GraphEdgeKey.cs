/*
 * Identifies a directed edge by its two endpoint nodes, so edges can be used as dictionary or set
 * keys without holding a GraphEdge object.
 */
namespace GaltaVan.Profiler.Memory
{
    using System;

    public struct GraphEdgeKey<T> : IEquatable<GraphEdgeKey<T>>
        where T : IEquatable<T>
    {
        private GraphNode<T> fromNode;
        private GraphNode<T> toNode;

        public GraphEdgeKey(GraphEdge<T> edge)
        {
            this.fromNode = edge.FromNode;
            this.toNode = edge.ToNode;
        }

        public GraphEdgeKey(GraphNode<T> fromNode, GraphNode<T> toNode)
        {
            this.fromNode = fromNode;
            this.toNode = toNode;
        }

        public GraphNode<T> FromNode
        {
            get
            {
                return this.fromNode;
            }
        }

        public GraphNode<T> ToNode
        {
            get
            {
                return this.toNode;
            }
        }

        /// <summary>
        /// Compares the nodes by reference, so distinct node objects with equal contents make
        /// different keys.
        /// </summary>
        public bool Equals(GraphEdgeKey<T> other)
        {
            return object.ReferenceEquals(this.fromNode, other.fromNode) && object.ReferenceEquals(this.toNode, other.toNode);
        }

        public override bool Equals(object obj)
        {
            return obj is GraphEdgeKey<T> && this.Equals((GraphEdgeKey<T>)obj);
        }

        public override int GetHashCode()
        {
            // Addition is symmetric, so A-to-B and B-to-A get the same hash code; Equals still
            // tells them apart because it checks each endpoint in its own position.
            return this.fromNode.GetHashCode() + this.toNode.GetHashCode();
        }
    }
}
