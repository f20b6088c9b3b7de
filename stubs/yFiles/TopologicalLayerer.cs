// Stand-in for yFiles' topological layerer: assigns each node a layer so that edges point from lower to higher layers, reversing the edges that close cycles.
using System.Collections.Generic;
using System.Linq;
using yWorks.yFiles.Algorithms;

namespace yWorks.yFiles.Layout.Hierarchic
{
    public enum RankingPolicy
    {
        /// <summary>Longest-path layers.</summary>
        NoRerank,
        /// <summary>Longest-path layers, then each node is moved down as far as its edges allow, so that edges get as short as they can.</summary>
        TightTree
    }

    public class TopologicalLayerer
    {
        public RankingPolicy RankingPolicy { get; set; } = RankingPolicy.NoRerank;

        /// <summary>
        /// Writes each node's layer (from 0) into layerMap with SetInt, and adds the edges that it
        /// had to reverse to break cycles to reversedEdges.
        /// </summary>
        public void AssignNodeLayer(LayoutGraph graph, INodeMap layerMap, EdgeList reversedEdges)
        {
            List<Node> nodes = graph.Nodes.ToList();
            var forward = new Dictionary<Node, List<Node>>();
            var backward = new Dictionary<Node, List<Node>>();
            foreach (Node node in nodes)
            {
                forward[node] = new List<Node>();
                backward[node] = new List<Node>();
            }

            // Depth-first search: an edge to a node still on the stack closes a cycle and is reversed.
            var state = new Dictionary<Node, int>();
            foreach (Node root in nodes)
            {
                if (state.ContainsKey(root))
                    continue;
                var stack = new Stack<KeyValuePair<Node, IEnumerator<Edge>>>();
                state[root] = 1;
                stack.Push(new KeyValuePair<Node, IEnumerator<Edge>>(root, root.OutEdges.GetEnumerator()));
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.Value.MoveNext())
                    {
                        state[top.Key] = 2;
                        stack.Pop();
                        continue;
                    }
                    Edge edge = top.Value.Current;
                    if (edge.Target == edge.Source)
                        continue;
                    int targetState;
                    state.TryGetValue(edge.Target, out targetState);
                    if (targetState == 1)
                    {
                        reversedEdges?.Add(edge);
                        forward[edge.Target].Add(edge.Source);
                        backward[edge.Source].Add(edge.Target);
                        continue;
                    }
                    forward[edge.Source].Add(edge.Target);
                    backward[edge.Target].Add(edge.Source);
                    if (targetState == 0)
                    {
                        state[edge.Target] = 1;
                        stack.Push(new KeyValuePair<Node, IEnumerator<Edge>>(edge.Target, edge.Target.OutEdges.GetEnumerator()));
                    }
                }
            }

            // Longest path from the sources, in topological order.
            var layer = new Dictionary<Node, int>();
            var remaining = nodes.ToDictionary(n => n, n => backward[n].Count);
            var ready = new Queue<Node>(nodes.Where(n => remaining[n] == 0));
            var order = new List<Node>();
            while (ready.Count > 0)
            {
                Node node = ready.Dequeue();
                order.Add(node);
                int own = backward[node].Count == 0 ? 0 : backward[node].Max(p => layer[p]) + 1;
                layer[node] = own;
                foreach (Node next in forward[node])
                    if (--remaining[next] == 0)
                        ready.Enqueue(next);
            }

            if (RankingPolicy == RankingPolicy.TightTree)
            {
                // Pull each node towards its successors, latest first, so that it sits just above the nearest one.
                for (int i = order.Count - 1; i >= 0; i--)
                {
                    Node node = order[i];
                    if (forward[node].Count > 0)
                        layer[node] = forward[node].Min(s => layer[s]) - 1;
                }
            }

            foreach (Node node in order)
                layerMap.SetInt(node, layer[node]);
        }
    }
}
