/*
 * Holds a subgraph as a node set plus a dictionary that maps each edge key, built from the edge's
 * from and to nodes, to its edge data, and merges other subgraphs into itself in place. Adding an
 * edge is first-wins: a key that is already present keeps its stored data. Intersect removes edge
 * keys the other graph lacks and intersects the node sets. Union adds the other graph's missing
 * edges and all its nodes. Edges and nodes are merged separately.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// A graph consisting of nodes and edges starting from one or more root nodes.
    /// </summary>
    /// <typeparam name="T">The type of 'Id' used for the graph nodes.</typeparam>
    public class SubRootGraph<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Returns the dictionary's live key view, not a copy; fetch the data for a key with
        /// GetEdgeData.
        /// </summary>
        public ICollection<GraphEdgeKey<T>> Edges
        {
            get
            {
                return this.edges.Keys;
            }
        }

        /// <summary>
        /// Returns the internal node set itself, not a copy.
        /// </summary>
        public ICollection<GraphNode<T>> Nodes
        {
            get
            {
                return this.nodes;
            }
        }

        public bool AddEdge(GraphEdge<T> edge)
        {
            return AddEdge(new GraphEdgeKey<T>(edge.FromNode, edge.ToNode), edge.Data);
        }

        /// <summary>
        /// Returns false and keeps the existing data when the key is already stored.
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
        /// The TryGetValue result is ignored, so a missing key yields the default value of
        /// GraphEdgeData&lt;T&gt;.
        /// </summary>
        public GraphEdgeData<T> GetEdgeData(GraphEdgeKey<T> edgeKey)
        {
            GraphEdgeData<T> edgeData;
            this.edges.TryGetValue(edgeKey, out edgeData);
            return edgeData;
        }

        public bool AddNode(GraphNode<T> node)
        {
            return this.nodes.Add(node);
        }

        public void Intersect(SubRootGraph<T> other)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(other, "other");

            // Keys are collected first and removed after the loop, because changing a Dictionary
            // while enumerating its Keys throws.
            var removalKeys = new List<GraphEdgeKey<T>>();
            foreach (var edgeKey in this.edges.Keys)
            {
                if (!other.edges.ContainsKey(edgeKey))
                {
                    removalKeys.Add(edgeKey);
                }
            }
            foreach (var edgeKey in removalKeys)
            {
                this.edges.Remove(edgeKey);
            }

            this.nodes.IntersectWith(other.nodes);
        }

        public void Union(SubRootGraph<T> other)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(other, "other");

            // Only new keys take the other graph's data; a key present in both keeps this graph's
            // data.
            foreach(var otherKey in other.Edges)
            {
                if (!this.edges.ContainsKey(otherKey))
                    this.edges.Add(otherKey, other.GetEdgeData(otherKey));
            }

            foreach (var otherNode in other.Nodes)
            {
                this.nodes.Add(otherNode);
            }
        }

        private readonly Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>> edges = new Dictionary<GraphEdgeKey<T>, GraphEdgeData<T>>();
        private readonly Set<GraphNode<T>> nodes = new Set<GraphNode<T>>();
    }
}
