/*
 * Identifies a directed edge by its two node ids only, so two keys are equal whenever both ids
 * match, whatever the node objects or edge data.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public struct GraphEdgeKey<T> : IEquatable<GraphEdgeKey<T>>
        where T : IEquatable<T>
    {
        private readonly GraphNodeId fromId;
        private readonly GraphNodeId toId;

        /// <summary>
        /// Both endpoints must be non-null; the key keeps only their ids.
        /// </summary>
        public GraphEdgeKey(GraphEdge<T> edge)
        {
            this.fromId = edge.FromNode.Id;
            this.toId = edge.ToNode.Id;
        }

        public GraphEdgeKey(GraphNode<T> fromNode, GraphNode<T> toNode)
        {
            this.fromId = fromNode.Id;
            this.toId = toNode.Id;
        }

        public GraphEdgeKey(GraphNodeId fromNode, GraphNodeId toNode)
        {
            this.fromId = fromNode;
            this.toId = toNode;
        }

        public GraphNodeId FromNode { get { return this.fromId; } }

        public GraphNodeId ToNode { get { return this.toId; } }

        public override string ToString()
        {
            return "(" + this.fromId.ToString() + ", " + this.toId.ToString() + ")";
        }

        public bool Equals(GraphEdgeKey<T> other)
        {
            return fromId.Equals(other.fromId) && toId.Equals(other.toId);
        }

        public override bool Equals(object obj)
        {
            return obj is GraphEdgeKey<T> key && Equals(key);
        }

        /// <summary>
        /// The sum ignores direction: ids 3 and 5 hash to 8 either way, so an edge and its reverse
        /// share a bucket while Equals still keeps them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return fromId.GetHashCode() + toId.GetHashCode();
        }
    }
}
