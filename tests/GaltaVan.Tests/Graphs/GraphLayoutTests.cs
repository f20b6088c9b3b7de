/*
 * Lays out small graphs through the graph provider and checks the result. A full layout places a
 * chain from the bottom up with siblings on one layer, and an incremental layout around an anchor
 * places a new node next to its nearest neighbour. The first test copies the computed layout into
 * the graph with ApplyLayout before it reads the bounds.
 */
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.Graphs
{
    public class GraphLayoutTests
    {
        [Fact]
        public async Task LayoutStacksAChainBottomToTopWithDistinctPositions()
        {
            IVisualGraphProvider provider = new YFilesGraphProvider();
            VisualGraph graph = provider.CreateVisualGraph(null);
            var size = new SizeD(40, 20);
            VisualNode root = graph.AddVisualNode(new GraphNodeId(1), "root", null, size);
            VisualNode referrer = graph.AddVisualNode(new GraphNodeId(2), "referrer", null, size);
            VisualNode instance = graph.AddVisualNode(new GraphNodeId(3), "instance", null, size);
            VisualNode other = graph.AddVisualNode(new GraphNodeId(4), "other", null, size);
            VisualEdge edge = graph.AddVisualEdge(root, referrer, null, SizeD.Empty);
            graph.AddVisualEdge(referrer, instance, null, SizeD.Empty);
            // root has two children, referrer and other, so those two share a layer and must be
            // apart horizontally.
            graph.AddVisualEdge(root, other, null, SizeD.Empty);

            VisualGraphLayout layout = await provider.PerformIncrementalLayoutAsync(
                graph, new NodeLayer[0], null, new VisualGraphChanges(), OpInfoToken.Empty);
            layout.ApplyLayout(graph);

            // The provider lays out bottom to top: every edge goes up to a higher layer.
            Assert.True(root.Bounds.Y > referrer.Bounds.Y);
            Assert.True(referrer.Bounds.Y > instance.Bounds.Y);
            Assert.Equal(referrer.Bounds.Y, other.Bounds.Y);
            Assert.NotEqual(referrer.Bounds.X, other.Bounds.X);
            Assert.True(root.Location.HasValue && instance.Location.HasValue);
            Assert.True(edge.HasPoints);
            PointD[] path = layout.GetEdgePoints(edge);
            // The path starts at root, which lies above referrer in Y, so its first point has the
            // larger Y.
            Assert.True(path[0].Y > path[path.Length - 1].Y);
        }

        [Fact]
        public async Task ANewNodeStartsAtTheNeighbourNearestToItInTheAnchoredLayout()
        {
            IVisualGraphProvider provider = new YFilesGraphProvider();
            VisualGraph graph = provider.CreateVisualGraph(null);
            var size = new SizeD(40, 20);
            // Only anchor and other get fixed locations, far apart on x, so it is clear which one
            // the new node lands on.
            VisualNode anchor = graph.AddVisualNode(new GraphNodeId(1), "anchor", new PointD(10000, 0), size);
            VisualNode other = graph.AddVisualNode(new GraphNodeId(2), "other", new PointD(0, 0), size);
            VisualNode added = graph.AddVisualNode(new GraphNodeId(3), "added", null, size);
            graph.AddVisualEdge(anchor, added, null, SizeD.Empty);
            graph.AddVisualEdge(other, added, null, SizeD.Empty);

            // anchor is passed as the node that the layout keeps in place.
            await provider.PerformIncrementalLayoutAsync(graph, new NodeLayer[0], anchor, new VisualGraphChanges(), OpInfoToken.Empty);

            // The layout is moved to keep the anchor in place, so the anchor at 10000 is the neighbour
            // nearest to the new node's neighbours' centre.
            Assert.Equal(anchor.Bounds.CenterPoint, added.Bounds.CenterPoint);
        }
    }
}
