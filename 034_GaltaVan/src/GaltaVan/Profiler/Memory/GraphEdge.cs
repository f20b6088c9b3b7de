using System;
using System.ComponentModel;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Represents an edge in a root graph.
    /// </summary>
    public struct GraphEdge<T>
        where T : IEquatable<T>
    {
        private GraphNode<T> fromNode;
        private GraphNode<T> toNode;
        private GraphEdgeData<T> data;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphEdge{T}"/> struct.
        /// </summary>
        /// <param name="fromNode">The node the edge starts at.</param>
        /// <param name="toNode">The node the edge ends at.</param>
        /// <param name="data">The edge data.</param>
        public GraphEdge( GraphNode<T> fromNode, GraphNode<T> toNode, GraphEdgeData<T> data )
        {
            this.fromNode = fromNode;
            this.toNode = toNode;
            this.data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphEdge{T}"/> struct.
        /// </summary>
        /// <param name="edgeKey">The key holding the nodes of the edge.</param>
        /// <param name="data">The edge data.</param>
        public GraphEdge( GraphEdgeKey<T> edgeKey, GraphEdgeData<T> data )
        {
            this.fromNode = edgeKey.FromNode;
            this.toNode = edgeKey.ToNode;
            this.data = data;
        }

        /// <summary>
        /// Gets the node the edge starts at.
        /// </summary>
        public GraphNode<T> FromNode
        {
            get { return this.fromNode; }
        }

        /// <summary>
        /// Gets the node the edge ends at.
        /// </summary>
        public GraphNode<T> ToNode
        {
            get { return this.toNode; }
        }

        /// <summary>
        /// Gets the type of the edge.
        /// </summary>
        public GraphElementType EdgeType
        {
            get { return this.data.EdgeType; }
        }

        /// <summary>
        /// Gets the data associated with the edge.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public GraphEdgeData<T> Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Gets a value indicating whether this edge is part of any root path.
        /// </summary>
        public bool IsAnyRootPathEdge
        {
            get { return this.data.IsAnyRootPathEdge; }
        }

        /// <summary>
        /// Gets a value indicating whether this edge is part of a shortest root path.
        /// </summary>
        public bool IsShortestRootPathEdge
        {
            get { return this.data.IsShortestRootPathEdge; }
        }

        /// <summary>
        /// Gets the non-shortest path level of the edge.
        /// </summary>
        public int NonShortestPathLevel
        {
            get { return this.data.NonShortestPathLevel; }
        }

        /// <summary>
        /// Gets the hot reference level of the edge.
        /// </summary>
        public int HotReferenceLevel
        {
            get { return this.data.HotReferenceLevel; }
        }
    }
}
