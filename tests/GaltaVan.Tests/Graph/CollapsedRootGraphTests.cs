using System.Collections.Generic;
using System.Linq;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using Xunit;

namespace GaltaVan.Tests.Graph
{
    public class CollapsedRootGraphTests
    {
        private class Node : ItemGraphNode<int>
        {
            internal Node(GraphNodeId id, GraphElementType type, int item, int distance)
                : base(id, type, item, distance, distance, int.MaxValue) { }

            private Node(Node other) : base(other) { }

            internal override GraphNode<int> Clone() => new Node(this);
        }

        private class Group : CollapsedGraphNode<int>
        {
            internal Group(GraphNodeId id, CollapsedRootGraph<int> graph) : base(id, graph) { }

            private Group(Group other, CollapsedRootGraph<int> graph) : base(other, graph) { }

            /// <summary>
            /// The copy is bound to the graph it is given, not to the source node's graph.
            /// </summary>
            internal override CollapsedGraphNode<int> CopyForRoot(CollapsedRootGraph<int> graph) => new Group(this, graph);
        }

        private class Graph : RootGraph<int>
        {
            internal Graph() : base(0, true, InstanceGraphRoots.Static, null) { }

            private Graph(Graph other) : base(other) { }

            public override RootGraph<int> Clone() => new Graph(this);

            internal override GraphEdgeData<int> CreateData(GraphElementType edgeType, int sourceId) => new GraphEdgeData<int>(edgeType, sourceId);

            internal override ItemGraphNode<int> CreateNode(GraphNodeId id, GraphElementType nodeType, int itemId, int shortestDistance, int maxShortestDistance, int nonShortestLevel)
                => new Node(id, nodeType, itemId, shortestDistance);
        }

        /// <summary>Every item node has the same user data, so a wide layer collapses into one node.</summary>
        private class Collapsed : CollapsedRootGraph<int>
        {
            internal Collapsed(RootGraph<int> graph, int maxLayerWidth)
                : base(graph, new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxLayerWidth = maxLayerWidth }) { }

            public override IEnumerable<DynamicGraphNode<int>> DynamicNodes => new DynamicGraphNode<int>[0];
            public override int DynamicNodesCount => 0;
            public override CollapsedRootGraph<int> Clone(RootGraph<int> baseGraph) => null;
            internal override CombinedGraphNode<int> GetCombinedItem(GraphElementType elementType) => null;
            internal override DynamicGraphNode<int> GetCombinedItem(int itemId) => null;
            protected override GraphElementType UpdateRelatedItems() => GraphElementType.None;
            internal override void UpdateRelatedItems(SingleGraphNode<int> rootNode) { }
            internal override void VerifyDynamicNodeElementTypes(SingleGraphNode<int> rootPathNode, HashSet<GraphNodeId> set) { }
            internal override void VerifyDynamicNodeElementTypes(DynamicGraphNode<int> rootPathNode, HashSet<GraphNodeId> set) { }
            internal override CollapsedGraphNode<int> CreateCollapsedNode(GraphNodeId id) => new Group(id, this);
            internal override RootCollapsedGraphNode<int> CreateCollapsedRootNode(GraphNodeId id) => new RootCollapsedGraphNode<int>(id, this);
            internal override void UpdateForSearch() { }
            internal override GraphNode<int> SelectEdgeReferenceOriginNode(GraphNode<int> rootPathNode, ICollection<GraphNode<int>> originNodes) => null;
            internal override int GetNodeDifferenceCount(GraphNode<int> node, GraphNode<int> otherNode) => 0;
            internal override bool IsSameCollapsedEdge(GraphEdgeKey<int> currentKey, GraphEdgeKey<int> collapseKey) => false;
            internal override GraphEdgeData<int> GetCollapsedEdgeData(GraphEdgeKey<int> realKey) => null;
            /// <summary>
            /// Every node returns the same user data, so any layer that is too wide can merge into
            /// one node.
            /// </summary>
            internal override object GetNodeUserData(GraphNode<int> node) => "type";
            internal override object GetEdgeUserData(GraphNode<int> node, GraphEdgeData<int> edgeData, int referenceCount, CollapseOptions collapseSettings) => null;
        }

        /// <summary>Origin 0; items 1..4 one step away, each holding the origin.</summary>
        private static Graph BuildGraph()
        {
            var graph = new Graph();
            var origin = graph[0];
            for (int i = 1; i <= 4; i++)
            {
                // Each item sits at distance 1, so all four form the same layer.
                graph.AddNodeIfNotExists(i, GraphElementType.ShortestPath, 1, 1, int.MaxValue, out var node);
                // Each item gets a shortest-path edge to the origin, which it holds.
                graph.AddHeldBackReference(node, origin, graph.CreateData(GraphElementType.ShortestPath));
            }
            return graph;
        }

        private static Collapsed Collapse(Graph graph, int maxLayerWidth)
        {
            var collapsed = new Collapsed(graph, maxLayerWidth);
            collapsed.Update(0, GraphElementType.ShortestPath);
            return collapsed;
        }

        [Fact]
        public void LayerWiderThanTheLimitBecomesOneNodeWithOneEdge()
        {
            var graph = BuildGraph();
            // Four items against a width of 2 exceed the limit, so all four are merged.
            var collapsed = Collapse(graph, 2);

            var node = Assert.IsAssignableFrom<CollapsedGraphNode<int>>(collapsed[3]);
            Assert.Equal(4, node.NodesCount);
            Assert.Same(node, collapsed[1]);
            // Only the origin and the merged node remain.
            Assert.Equal(2, collapsed.AllNodes.Count());
            // The four edges into the origin become a single edge from the merged node.
            Assert.Equal(new[] { node.Id }, collapsed.GetReferrerNodesIds(graph[0]));
            // The merged edge keeps its shortest-root-path flag.
            Assert.True(collapsed.GetEdgeData(new GraphEdgeKey<int>(node, graph[0])).IsShortestRootPathEdge);
            Assert.Same(node, collapsed.ShortestNodeLayers.Single().AllNodes.Single());
        }

        [Fact]
        public void LayerWithinTheLimitKeepsItsNodes()
        {
            var graph = BuildGraph();
            // Four items within a width of 4 stay separate: a layer exactly at the limit is kept.
            var collapsed = Collapse(graph, 4);

            Assert.Empty(collapsed.CollapsedNodes);
            Assert.Same(graph[2], collapsed[2]);
            Assert.Equal(4, collapsed.GetReferrerNodesIds(graph[0]).Count);
        }

        [Fact]
        public void ExpandingReportsTheMembersAsExtractedFromTheCollapsedNode()
        {
            var graph = BuildGraph();
            var before = Collapse(graph, 2);
            // A width of 0 leaves the four items single here, as the four extracted nodes below
            // show.
            var after = Collapse(graph, 0);
            var collapsedId = before[1].Id;

            // The newer graph comes first and the older one second.
            var changes = new GraphChanges<int>(after, before);

            Assert.Equal(4, changes.ExtractedNodes.Count);
            // Each extracted item points back to the merged node it left, and all four share that
            // origin.
            var origin = changes.GetExtractedNodeOrigin(graph[1].Id);
            Assert.True(origin.HasValue);
            Assert.Equal(collapsedId, changes.GetOldNodeId(origin));
            Assert.Equal(origin, changes.GetExtractedNodeOrigin(graph[4].Id));
        }
    }
}
