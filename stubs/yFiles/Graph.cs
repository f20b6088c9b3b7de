// Stand-in for yFiles' graph structure (yWorks.yFiles.Algorithms.Graph, Node, Edge): nodes and edges with hiding, and the data providers and maps attached to them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace yWorks.yFiles.Algorithms
{
    public class Graph
    {
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<Edge> edges = new List<Edge>();
        private readonly HashSet<Node> hiddenNodes = new HashSet<Node>();
        private readonly HashSet<Edge> hiddenEdges = new HashSet<Edge>();
        private readonly Dictionary<object, IDataProvider> dataProviders = new Dictionary<object, IDataProvider>();

        /// <summary>The visible nodes, in creation order.</summary>
        public IEnumerable<Node> Nodes => nodes.ToArray();

        /// <summary>The visible edges, in creation order.</summary>
        public IEnumerable<Edge> Edges => edges.ToArray();

        public Node CreateNode()
        {
            Node node = new Node(this);
            nodes.Add(node);
            OnNodeCreated(node);
            return node;
        }

        public Edge CreateEdge(Node source, Node target)
        {
            if (source.Graph != this || target.Graph != this)
                throw new ArgumentException("Both end nodes must belong to this graph.");
            Edge edge = new Edge(this, source, target);
            AttachEdge(edge);
            OnEdgeCreated(edge);
            return edge;
        }

        public bool Contains(Node node) => node != null && node.Graph == this && nodes.Contains(node);

        public bool Contains(Edge edge) => edge != null && edge.Graph == this && edges.Contains(edge);

        public void RemoveEdge(Edge edge)
        {
            if (edge.Graph != this)
                return;
            DetachEdge(edge);
            hiddenEdges.Remove(edge);
            edge.Graph = null;
        }

        /// <summary>Removes the node and every edge at it.</summary>
        public void RemoveNode(Node node)
        {
            if (node.Graph != this)
                return;
            foreach (Edge edge in node.AllEdges.ToList())
                RemoveEdge(edge);
            foreach (Edge edge in hiddenEdges.Where(e => e.Source == node || e.Target == node).ToList())
                RemoveEdge(edge);
            nodes.Remove(node);
            hiddenNodes.Remove(node);
            node.Graph = null;
        }

        /// <summary>Takes the edge out of the visible graph; it stays owned by the graph.</summary>
        public void Hide(Edge edge)
        {
            if (edge.Graph == this && edges.Contains(edge))
            {
                DetachEdge(edge);
                hiddenEdges.Add(edge);
            }
        }

        /// <summary>Takes the node and its edges out of the visible graph.</summary>
        public void Hide(Node node)
        {
            if (node.Graph == this && nodes.Contains(node))
            {
                foreach (Edge edge in node.AllEdges.ToList())
                    Hide(edge);
                nodes.Remove(node);
                hiddenNodes.Add(node);
            }
        }

        public void Unhide(Node node)
        {
            if (hiddenNodes.Remove(node))
                nodes.Add(node);
        }

        public void Unhide(Edge edge)
        {
            if (hiddenEdges.Contains(edge) && nodes.Contains(edge.Source) && nodes.Contains(edge.Target))
            {
                hiddenEdges.Remove(edge);
                AttachEdge(edge);
            }
        }

        public void AddDataProvider(object providerKey, IDataProvider provider)
        {
            dataProviders[providerKey] = provider;
        }

        public void RemoveDataProvider(object providerKey)
        {
            dataProviders.Remove(providerKey);
        }

        public IDataProvider GetDataProvider(object providerKey)
        {
            IDataProvider provider;
            dataProviders.TryGetValue(providerKey, out provider);
            return provider;
        }

        public INodeMap CreateNodeMap() => new HashedDataMap();

        public IEdgeMap CreateEdgeMap() => new HashedDataMap();

        /// <summary>Forgets the map's values.</summary>
        public void DisposeNodeMap(INodeMap map)
        {
            (map as HashedDataMap)?.Clear();
        }

        protected virtual void OnNodeCreated(Node node)
        {
        }

        protected virtual void OnEdgeCreated(Edge edge)
        {
        }

        private void AttachEdge(Edge edge)
        {
            edges.Add(edge);
            edge.Source.OutEdgeList.Add(edge);
            edge.Target.InEdgeList.Add(edge);
        }

        private void DetachEdge(Edge edge)
        {
            edges.Remove(edge);
            edge.Source.OutEdgeList.Remove(edge);
            edge.Target.InEdgeList.Remove(edge);
        }
    }

    public class Node
    {
        internal readonly List<Edge> OutEdgeList = new List<Edge>();
        internal readonly List<Edge> InEdgeList = new List<Edge>();

        internal Node(Graph graph)
        {
            Graph = graph;
        }

        /// <summary>The owning graph; null once the node is removed.</summary>
        public Graph Graph { get; internal set; }

        /// <summary>The number of visible edges at the node (a self-loop counts twice).</summary>
        public int Degree => OutEdgeList.Count + InEdgeList.Count;

        public IEnumerable<Edge> OutEdges => OutEdgeList.ToArray();

        public IEnumerable<Edge> InEdges => InEdgeList.ToArray();

        internal IEnumerable<Edge> AllEdges => OutEdgeList.Concat(InEdgeList).Distinct();

        /// <summary>The nodes at the other end of each visible edge, targets first.</summary>
        public IEnumerable<Node> Neighbors
        {
            get
            {
                foreach (Edge edge in OutEdgeList.ToArray())
                    yield return edge.Target;
                foreach (Edge edge in InEdgeList.ToArray())
                    yield return edge.Source;
            }
        }
    }

    public class Edge
    {
        internal Edge(Graph graph, Node source, Node target)
        {
            Graph = graph;
            Source = source;
            Target = target;
        }

        /// <summary>The owning graph; null once the edge is removed.</summary>
        public Graph Graph { get; internal set; }

        public Node Source { get; }

        public Node Target { get; }
    }

    public class NodeList : List<Node>
    {
    }

    public class EdgeList : List<Edge>
    {
    }
}
