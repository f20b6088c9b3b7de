// Stand-in for yFiles' breadth-first traversal: hands each node's depth to an INodeOrderer.
using System.Collections.Generic;
using System.Linq;

namespace yWorks.yFiles.Algorithms
{
    public enum EdgeTraversalDirection
    {
        Outbound,
        Inbound,
        Both
    }

    /// <summary>Receives the position (here the depth) that a traversal gives each node.</summary>
    public interface INodeOrderer
    {
        object Remove(object item);
        bool Contains(object node);
        double Index(object node);
        int GetPosition(object node);
        void Bind(object node, object item);
        void Set(object node, bool value);
        void SetIndex(object node, double value);
        void SetPosition(object node, int value);
    }

    public class BreadthFirstTraversal
    {
        public EdgeTraversalDirection Direction { get; set; } = EdgeTraversalDirection.Outbound;

        /// <summary>
        /// Visits every node: first from startNodes, or, when none are given, from the nodes that
        /// no edge reaches in the traversal direction; then from any node still unvisited. Each node
        /// gets its distance from the start of its search as position.
        /// </summary>
        public void TraverseAll(Graph graph, INodeOrderer depths, NodeList startNodes)
        {
            var visited = new HashSet<Node>();
            IEnumerable<Node> starts = startNodes != null && startNodes.Count > 0
                ? startNodes
                : graph.Nodes.Where(n => !Incoming(n).Any());
            Search(starts, depths, visited);
            foreach (Node node in graph.Nodes)
                if (!visited.Contains(node))
                    Search(new[] { node }, depths, visited);
        }

        private void Search(IEnumerable<Node> starts, INodeOrderer depths, HashSet<Node> visited)
        {
            var queue = new Queue<KeyValuePair<Node, int>>();
            foreach (Node start in starts)
                if (visited.Add(start))
                    queue.Enqueue(new KeyValuePair<Node, int>(start, 0));
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                depths.SetPosition(item.Key, item.Value);
                foreach (Node next in Outgoing(item.Key))
                    if (visited.Add(next))
                        queue.Enqueue(new KeyValuePair<Node, int>(next, item.Value + 1));
            }
        }

        private IEnumerable<Node> Outgoing(Node node)
        {
            if (Direction != EdgeTraversalDirection.Inbound)
                foreach (Edge e in node.OutEdges) yield return e.Target;
            if (Direction != EdgeTraversalDirection.Outbound)
                foreach (Edge e in node.InEdges) yield return e.Source;
        }

        private IEnumerable<Node> Incoming(Node node)
        {
            if (Direction != EdgeTraversalDirection.Inbound)
                foreach (Edge e in node.InEdges) if (e.Source != node) yield return e.Source;
            if (Direction != EdgeTraversalDirection.Outbound)
                foreach (Edge e in node.OutEdges) if (e.Target != node) yield return e.Target;
        }
    }
}
