/*
 * Pairs two node references with a shared edge-data object and forwards the data's flags and
 * levels through read-only properties. Those properties dereference the data, so they need an edge
 * built through the constructor; ToString uses null-conditional access and prints empty parts for
 * a default value.
 */
using System;
using System.ComponentModel;

namespace GaltaVan.Profiler.Memory.Graph
{

    public struct GraphEdge<T>
        where T : IEquatable<T>
    {
        private readonly GraphEdgeData<T> edgeData;
        private readonly GraphNode<T> fromNode;
        private readonly GraphNode<T> toNode;

        /// <summary>
        /// Nothing is validated; null nodes or data are stored as given.
        /// </summary>
        public GraphEdge(GraphNode<T> fromNode, GraphNode<T> toNode, GraphEdgeData<T> data)
        {
            this.fromNode = fromNode;
            this.toNode = toNode;
            this.edgeData = data;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphEdgeData<T> Data { get { return this.edgeData; } }

        public GraphElementType EdgeType { get { return this.edgeData.EdgeType; } }

        public GraphNode<T> FromNode { get { return this.fromNode; } }

        public int HotReferenceLevel { get { return this.edgeData.HotReferenceLevel; } }

        public bool IsAnyRootPathEdge { get { return this.edgeData.IsAnyRootPathEdge; } }

        public bool IsShortestRootPathEdge { get { return this.edgeData.IsShortestRootPathEdge; } }

        public int NonShortestPathLevel { get { return this.edgeData.NonShortestPathLevel; } }

        public GraphNode<T> ToNode { get { return this.toNode; } }

        public override string ToString()
        {
            return "(" + this.fromNode?.ToString() + ", " + this.toNode?.ToString() + "): " + this.edgeData?.ToString();
        }
    }
}
