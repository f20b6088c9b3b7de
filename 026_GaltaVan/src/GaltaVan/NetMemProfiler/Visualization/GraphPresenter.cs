using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Abstract base class for a graph presenter.
    /// </summary>
    /// <typeparam name="T">The type of keys for the object instances.</typeparam>
    public abstract partial class GraphPresenter<T> : GraphPresenterBase, IVisualGraphAppearanceProvider, IGraphPresenter<T> where T : IEquatable<T>
    {
        /// <summary>
        /// Asynchronously builds an async graph.
        /// </summary>
        /// <param name="collapsedGraph">The collapsed graph to build the yFile graph for.</param>
        /// <param name="orgCollapsedGraph">The collapsed graph that the changes are calculated against.</param>
        /// <param name="stableNodeId">The node that should be stable.</param>
        /// <param name="selectNodes">The nodes that should be selected.</param>
        /// <param name="opInfo">Information about the asynchronous operation.</param>
        /// <returns>The asynchronous result.</returns>
        private async Task<AsyncGraphLayoutData> BuildAndLayoutAsyncGraphAsync(
            CollapsedRootGraph<T> collapsedGraph,
            CollapsedRootGraph<T>? orgCollapsedGraph,
            GraphNodeId stableNodeId,
            ICollection<GraphNode<T>>? selectNodes,
            OpInfoToken opInfo
            )
        {
            // Changes are computed against the graph shown before this operation, so the visual
            // graph builder can give unique element ids when it updates an existing graph.
            var graphChanges = new GraphChanges<T>(collapsedGraph, orgCollapsedGraph);
            var visualGraphChanges = new VisualGraphChanges();

            // Cancellation is checked before the visual graph is built, and again before layout,
            // so a cancelled request never reaches layout.
            opInfo.CheckCancelled();

            VisualGraph? visualGraph = await BuildVisualGraphAsync(collapsedGraph, false, graphChanges, visualGraphChanges, opInfo);

            opInfo.CheckCancelled();

            // Layout cannot proceed without a graph, so a null result is turned into an exception
            // rather than a null layout result.
            if(visualGraph == null)
            {
                throw new InvalidOperationException("Failed to build visual graph");
            }

            // Layout runs on the thread pool. If the token is already cancelled, the task is
            // cancelled without running the layout.
            return await Task.Run(async () =>
            {
                await this.profilerGraphLayout.LayoutGraphAsync(visualGraph, stableNodeId, selectNodes, opInfo);
                // Only the collapsed graph and its changes are returned. Callers read the visual
                // graph from the presenter, not from this result.
                return new AsyncGraphLayoutData(collapsedGraph, graphChanges);
            }, opInfo.CancellationToken);
        }

        /// <summary>
        /// Asynchronously builds a visual graph based on the specified collapsed graph.
        /// </summary>
        /// <param name="newRootGraph">The collapsed graph to build the visual graph for.</param>
        /// <param name="clearGraph">Indicates of the visual graph should be cleared before building.</param>
        /// <param name="graphChanges">The collapsed graph changes since the last build. This parameter is needed to assign unique element ids when rebuilding an existing graph.</param>
        /// <param name="visualGraphChanges">Object that describes changes to the visual graph.</param>
        /// <param name="opInfo">Information about the asynchronous operation.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        private async Task<VisualGraph> BuildVisualGraphAsync(
            CollapsedRootGraph<T> newRootGraph,
            bool clearGraph,
            GraphChanges<T> graphChanges,
            VisualGraphChanges visualGraphChanges,
            OpInfoToken opInfo
            )
        {
            // The graph is cleared first, and the builder is then given no existing graph, so
            // nothing from the previous visual graph is reused.
            if (clearGraph)
                this.ClearGraph();

            // When the graph is not cleared, the current visual graph is passed in so the builder
            // can update it, using the changes to keep element ids unique.
            var visualGraphBuilder = new VisualGraphBuilder<T>(this, newRootGraph, clearGraph ? null : this.VisualGraph, graphChanges);

            visualGraphBuilder.BuildVisualGraph(visualGraphChanges);

            // Custom build steps are awaited one at a time, in registration order. They all finish
            // before highlighters see the graph.
            foreach(var customBuildFunc in this.customBuildFuncs)
                await customBuildFunc(visualGraphBuilder.VisualGraph, opInfo);

            opInfo.CheckCancelled();
            opInfo.Start("Updating highlighters", true);
            // Highlighter state is refreshed for the new graph and its changes before any listener
            // is told that the graph is built.
            await this.UpdateHighlightersStateAsync(visualGraphBuilder.VisualGraph, visualGraphChanges, opInfo);

            opInfo.CheckCancelled();
            // The built event is raised only after highlighting completes and a final cancellation
            // check passes.
            this.OnVisualGraphBuilt(new VisualGraphEventArgs<T>(visualGraphBuilder.VisualGraph, visualGraphChanges, newRootGraph));

            return visualGraphBuilder.VisualGraph;
        }

        /// <summary>
        /// Groups and highlights the root paths contained in the specified path graph.
        /// </summary>
        /// <param name="pathGraph">The sub root graph containing the root paths.</param>
        private async void HighlightRootPaths(SubRootGraph<T> pathGraph)
        {
            // Every BeginModify is paired with EndModify in a finally block, so the modify scope
            // is closed even if highlighting throws.
            this.BeginModify(false);
            try
            {
                await this.RootPathHighlighter.GroupAndHighlightRootPaths(pathGraph, null, null, OpInfoToken.Empty);
            }
            finally
            {
                this.EndModify();
            }
        }

        /// <summary>
        /// Asynchronously highlights matching root paths for the path specified by the <paramref name="graphEdge"/>.
        /// </summary>
        /// <param name="graphEdge">The graph edge to find the matching paths for.</param>
        /// <param name="opInfo">Information about the asynchronous operation.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task HighlightRootPathMatchesAsync(GraphEdgeKey<T> graphEdge, OpInfoToken opInfo)
        {
            this.BeginModify(false);
            try
            {
                opInfo.Start("Retrieving root path instances", true);

                // Collecting the root path instances may be expensive, so it runs on the thread
                // pool. If the token is cancelled before the task starts, the work is skipped.
                var subRootGraph = await Task.Run(() => GetRootPathInstancesSubGraph(graphEdge), opInfo.CancellationToken);

                await this.RootPathHighlighter.GroupAndHighlightRootPaths(subRootGraph,
                    this.collapsedRootGraph.GetNode(graphEdge.ToNode), null, opInfo);
            }
            finally
            {
                this.EndModify();
            }
        }

        /// <summary>
        /// Asynchronously highlights matching root paths for the path specified by the <paramref name="graphNode"/>.
        /// </summary>
        /// <param name="graphNode">The graph node to find the matching paths for.</param>
        /// <param name="fixedLayers">Array of flags that indicate if the highlighting algorithm shouldn't change the layout of a layer.</param>
        /// <param name="opInfo">Information about the asynchronous operation.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task HighlightRootPathMatchesAsync(GraphNode<T> graphNode, bool[]? fixedLayers, OpInfoToken opInfo)
        {
            this.BeginModify(false);
            try
            {
                opInfo.Start("Retrieving root path instances", true);

                var subRootGraph = await Task.Run(() => GetRootPathInstancesSubGraph(graphNode), opInfo.CancellationToken);

                await this.RootPathHighlighter.GroupAndHighlightRootPaths(subRootGraph,
                    graphNode, fixedLayers, opInfo);
            }
            finally
            {
                this.EndModify();
            }
        }

        /// <summary>
        /// Asynchronously expands the specified graph nodes.
        /// </summary>
        /// <param name="expandedNodeGroups">The expanded node groups. Subject to the <paramref name="collapseExpandedNodes"/> setting.</param>
        /// <param name="collapseExpandedNodes">Indicates if previously expanded nodes should be collapsed.</param>
        /// <param name="opInfo">Information about the asynchronous operation.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        /// <remarks>This method must be called from the UI thread.</remarks>
        public async Task ExpandGraphInstancesAsync(
            ICollection<ICollection<GraphNode<T>>> expandedNodeGroups,
            bool collapseExpandedNodes,
            OpInfoToken opInfo)
        {
            
            // This scope stays open across every await below and is closed in the finally block.
            // It is therefore ended even when the operation is cancelled or fails.
            this.BeginModify(true);
            try
            {
                bool foundRecentNodes = false;
                bool foundNonRecentNodes = false;

                // The scan stops as soon as both flags are set. A node with an empty id sets
                // foundRecentNodes.
                foreach (var expandedGroup in expandedNodeGroups)
                {
                    foreach (GraphNode<T> node in expandedGroup)
                    {
                        GraphNodeId id = node.Id;
                        if (id.IsEmpty)
                        {
                            foundRecentNodes = true;
                        }

                        if (foundRecentNodes && foundNonRecentNodes)
                            break;
                    }

                    if (foundRecentNodes && foundNonRecentNodes)
                        break;
                }

                CollapsedRootGraph<T> origCollapsedGraph = this.collapsedRootGraph;
                // The underlying root graph is cloned only when some node has an empty id. In all
                // other cases a null root graph is passed to Clone.
                RootGraph<T>? clonedRootGraph = foundRecentNodes ? origCollapsedGraph.RootGraph.Clone() : null;
                
                // Expansion is applied to a clone, so the current collapsed graph stays unchanged.
                // It is needed for computing changes and for the undo entry.
                CollapsedRootGraph<T> clonedCollapsedGraph = origCollapsedGraph.Clone(clonedRootGraph);

                // Do the following in a background thread as there potentially can be lots of nodes
                await Task.Run(() => clonedCollapsedGraph.ExpandNodes(expandedNodeGroups, collapseExpandedNodes, null));


                // The stable node is chosen in this priority order: an expanded combined node that
                // still has nodes in the clone, then the first matching single node, then Empty.
                GraphNode<T>? bestCombinedNode = null;
                GraphNode<T>? bestSingleNode = null;

                foreach (var expandedGroup in expandedNodeGroups)
                {
                    foreach (GraphNode<T> node in expandedGroup)
                    {
                        CombinedGraphNode<T>? collapsedNode = origCollapsedGraph.GetCollapsedGraphNode(node) as CombinedGraphNode<T>;
                        if (collapsedNode != null)
                        {
                            if (clonedCollapsedGraph.GetNode(collapsedNode.Id) is CombinedGraphNode<T> clonedCombinedNode && clonedCombinedNode.NodesCount > 0)
                            {
                                bestCombinedNode = clonedCombinedNode;
                                // This break exits only the inner loop. A combined node found in a
                                // later group can therefore replace one found in an earlier group.
                                break;
                            }
                        }

                        var singleNode = clonedCollapsedGraph.RootGraph.GetMatchingNode(node);
                        if (singleNode != null)
                        {
                            _ = clonedCollapsedGraph.GetCollapsedGraphNode(singleNode);
                            // Only the first single-node match found across all groups is kept.
                            if (bestSingleNode == null)
                            {
                                // This node is the best single node candidate, since it is the first matching single node
                                bestSingleNode = singleNode;
                            }
                        }
                    }
                }

                // The nodes to select are the collapsed nodes in the clone that now contain each
                // expanded node. Nodes with no match in the clone are skipped.
                var selectNodes = new List<GraphNode<T>>();

                foreach (var expandedGroup in expandedNodeGroups)
                {
                    foreach (GraphNode<T> node in expandedGroup)
                    {
                        var matchingNode = clonedCollapsedGraph.RootGraph.GetMatchingNode(node);
                        if (matchingNode != null)
                        {
                            GraphNode<T>? collapsedNode = clonedCollapsedGraph.GetCollapsedGraphNode(matchingNode);
                            selectNodes.Add(collapsedNode);
                        }
                    }
                }

                GraphNodeId stableNodeId;
                if (bestCombinedNode != null)
                {
                    // We have expanded a combined node, use this as reference that should be stable
                    stableNodeId = bestCombinedNode.Id;
                }
                else
                {
                    stableNodeId = bestSingleNode?.Id ?? GraphNodeId.Empty;
                }

                AsyncGraphLayoutData data = await this.BuildAndLayoutAsyncGraphAsync(
                    clonedCollapsedGraph, origCollapsedGraph, stableNodeId, selectNodes, opInfo);

                // The undo entry is added only after build and layout have succeeded. A cancelled
                // or failed operation throws before this line, so it leaves no undo entry.
                this.undoBuffer.Add(new RevertableGraphChanges<T>(clonedCollapsedGraph, data.GraphChanges));

                this.FinishInteractiveAsyncOp(data);
            }
            finally
            {
                this.EndModify();
            }
        }
    }
}
