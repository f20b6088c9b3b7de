/*
 * Holds a set of nodes and a set of edges keyed by their from and to nodes, each key mapped to its
 * edge data. Graphs are filled with AddEdge and AddNode, then merged in place: Intersect keeps
 * only the edges and nodes the other graph also has, and Union adds those only the other has. An
 * edge already present here keeps its own data, so the order of merging decides which data
 * survives.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    using System;
    using System.Collections.Generic;

    public class SubRootGraph<T>
        where T : IEquatable<T>
    {
        private Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>> edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
        private HashSet<GraphNode<T>> nodes = new HashSet<GraphNode<T>>();

        public SubRootGraph()
        { }

        public ICollection<GraphEdgeKey<T>> Edges
        {
            get { return this.edges.Keys; }
        }

        public ICollection<GraphNode<T>> Nodes
        {
            get { return this.nodes; }
        }

        public bool AddEdge(GraphEdge<T> edge)
        {
            return this.AddEdge(new GraphEdgeKey<T>(edge.FromNode, edge.ToNode), edge.Data);
        }

        /// <summary>
        /// Returns false and leaves the stored data unchanged when the key already exists, so the
        /// first data added for a from/to pair wins.
        /// </summary>
        public bool AddEdge(GraphEdgeKey<T> edgeKey, GraphEdgeData<T> edgeData)
        {
            if (!this.edges.ContainsKey(edgeKey))
            {
                this.edges.Add(edgeKey, edgeData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields the default value of GraphEdgeData&lt;T&gt; for an absent key instead of
        /// throwing.
        /// </summary>
        public GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey)
        {
            GraphEdgeData<T> result;
            this.edges.TryGetValue(edgeKey, out result);
            return result;
        }

        public bool AddNode(GraphNode<T> node)
        {
            return this.nodes.Add(node);
        }

        public void Intersect(SubRootGraph<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Keys are gathered first because removing from a Dictionary while enumerating its
            // keys throws.
            var keysToRemove = new List<GraphEdgeKey<T>>();

            foreach (GraphEdgeKey<T> key in this.edges.Keys)
            {
                if (!other.edges.ContainsKey(key))
                    keysToRemove.Add(key);
            }

            foreach (GraphEdgeKey<T> key in keysToRemove)
            {
                this.edges.Remove(key);
            }

            this.nodes.IntersectWith(other.nodes);
        }

        public void Union(SubRootGraph<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            foreach (GraphEdgeKey<T> key in other.Edges)
            {
                if (!this.edges.ContainsKey(key))
                    this.edges.Add(key, other.GetEdgeData(key));
            }

            foreach (GraphNode<T> node in other.Nodes)
            {
                this.nodes.Add(node);
            }
        }
    }
}
