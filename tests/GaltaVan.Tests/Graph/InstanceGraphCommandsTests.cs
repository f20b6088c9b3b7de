using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Analysis;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using Xunit;
using static GaltaVan.Tests.Graph.CollapsedInstanceRootGraphTests;

namespace GaltaVan.Tests.Graph
{
    /// <summary>
    /// The commands of an instance graph node's menu, on the chain #5 -> #4 -> #3 -> #2 -> #1 (the
    /// origin) under a GC handle, with #5 and #4 collapsed into one node.
    /// </summary>
    public class InstanceGraphCommandsTests
    {
        /// <summary>
        /// Builds the shortest root path graph from #1 and a collapsed copy of it. CompareAsync and
        /// Id come from CollapsedInstanceRootGraphTests through the static using. A maximum
        /// shortest root path height of 2 is what folds #5 and #4 into one node.
        /// </summary>
        private static async Task<(InstanceRootGraph, CollapsedInstanceRootGraph)> GraphsAsync()
        {
            var comparison = await CompareAsync();
            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));
            var collapsed = new CollapsedInstanceRootGraph(comparison, builder.RootGraph, new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxShortestRootPathHeight = 2 });
            collapsed.Update(0, GraphElementType.ShortestPath);
            // The plain graph gives one node per instance. The collapsed graph gives the merged
            // node for #5 and #4.
            return (builder.RootGraph, collapsed);
        }

        [Fact]
        public async Task AnInstanceNodeShowsItsDetailsByDefaultAndACollapsedNodeExpands()
        {
            var (graph, collapsed) = await GraphsAsync();
            var navigator = new Navigator();
            var presenter = new Presenter();
            bool highlighted = false;

            // The highlight action is a lambda so the test can see that the second command ran it.
            var commands = InstanceGraphCommandProvider.GetNodeCommands(graph[Id(2)], presenter, navigator, () => highlighted = true);
            Assert.Equal(new[] { "Show instance details", "Highlight root path" }, commands.Select(c => c.Text));
            Assert.True(commands[0].IsDefault);
            commands[0].Execute();
            Assert.Equal(Id(2), navigator.Shown);
            // A single instance is shown with no navigation list.
            Assert.Null(navigator.Navigation);
            commands[1].Execute();
            Assert.True(highlighted);

            // The origin's own details are already shown.
            Assert.DoesNotContain(InstanceGraphCommandProvider.GetNodeCommands(graph[Id(1)], presenter, navigator, null), c => c.IsDefault);

            // Looking up #5 in the collapsed graph gives the node that also holds #4.
            GraphNode<TypeInstanceId> deep = collapsed[Id(5)];
            commands = InstanceGraphCommandProvider.GetNodeCommands(deep, presenter, navigator, null);
            Assert.Equal(new[] { "Show details", "Expand" }, commands.Select(c => c.Text));
            commands.Single(c => c.IsDefault).Execute();
            // The navigation list holds both merged instances. It is sorted here so the test does
            // not depend on their order.
            Assert.Equal(new[] { 4u, 5u }, navigator.Navigation.Select(i => i.ToValue()).OrderBy(i => i));
            commands.Single(c => c.Text == "Expand").Execute();
            // Assert.Same checks that the node handed to ExpandNodes is the very node the menu was
            // built for.
            Assert.Same(deep, presenter.Expanded.Single());
        }

        [Fact]
        public async Task TheHighlightedRootPathRunsFromTheOriginThroughTheNodeToItsRoot()
        {
            var (graph, _) = await GraphsAsync();

            // The root path of #3 reaches down to the origin #1 as well as up to the handle.
            SubRootGraph<TypeInstanceId> paths = graph.GetRootPathInstances(graph[Id(3)]);

            // All five instances are on the path, not only #3 and the ones above it.
            Assert.Equal(new[] { 1u, 2u, 3u, 4u, 5u }, paths.Nodes.OfType<IInstancesNode>().Select(n => n.SingleInstance.ToValue()).OrderBy(i => i));
            // The single root node is the GC handle at the top of the chain.
            Assert.Single(paths.Nodes, n => n.IsRootNode);
            // An edge key runs from the referrer to the instance it references, here #3 to #2.
            Assert.Contains(new GraphEdgeKey<TypeInstanceId>(graph[Id(3)], graph[Id(2)]), paths.Edges);
            // The five edges are handle->#5, #5->#4, #4->#3, #3->#2 and #2->#1.
            Assert.Equal(5, paths.Edges.Count);
        }

        /// <summary>
        /// A stub presenter that records expanded nodes. Every other member throws, so an
        /// unexpected call fails the test.
        /// </summary>
        private sealed class Presenter : IGraphPresenter<TypeInstanceId>
        {
            internal ICollection<GraphNode<TypeInstanceId>> Expanded;

            public TypeInstanceId OriginItem => Id(1);
            public bool CanUndoExpand => false;
            public bool CanRedoExpand => false;
            public void ExpandNodes(ICollection<GraphNode<TypeInstanceId>> expandedNodes, bool collapseExpandedNodes) => this.Expanded = expandedNodes;
            public void ClearHighLights() => throw new NotSupportedException();
            public void ResetCollapsedNodes() => throw new NotSupportedException();
            public void UndoExpand() => throw new NotSupportedException();
            public void RedoExpand() => throw new NotSupportedException();
        }

        /// <summary>
        /// A stub navigator that only records the instance and navigation list it is asked to show.
        /// Any other call throws.
        /// </summary>
        private sealed class Navigator : ISnapshotNavigator
        {
            internal TypeInstanceId Shown;
            internal TypeInstanceIdCollection Navigation;

            public void ShowTypeInstanceDetails(TypeInstanceId instanceId, TypeInstanceIdCollection navigationInstances, bool switchView, bool addToHistory)
            {
                this.Shown = instanceId;
                this.Navigation = navigationInstances;
            }

            public void ShowTypeInstanceDetails(TypeInstanceId instance, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowTypeDetails(ManagedType type, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowTypeDetails(ManagedType selectedType, ICollection<ManagedType> navigationTypes, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public AsyncOp ShowFilterDetails(TypeInstancesFilterDefinition filter, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public AsyncOp ShowFilterDetails(TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition> navigationFilters, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowResourceInstanceDetails(ResourceInstanceId instance, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowResourceInstanceDetails(ResourceInstanceId selectedInstance, ResourceInstanceIdCollection navigationInstances, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowResourceDetails(UnmanagedResource resource, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public void ShowResourceDetails(UnmanagedResource resource, UnmanagedResourceCollection navigationResources, bool switchView, bool addToHistory) => throw new NotSupportedException();
            public bool CanShowSource => false;
            public void ShowSourceDocument(string documentName, int sourceLine) => throw new NotSupportedException();
            public void ShowSource(string documentName) => throw new NotSupportedException();
            public void ShowMemoryLeakInformation(TypeInstanceId instanceId) => throw new NotSupportedException();
            public void ShowMemoryAssertions(IReadOnlyList<MemoryLeak> memoryAssertions) => throw new NotSupportedException();
        }
    }
}
