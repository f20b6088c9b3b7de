/*
 * Drives the details pane for one selected managed type instance in a memory comparison. It keeps
 * a set of child presenters (referrers, references, shortest root paths, fields, call stack,
 * analysis issues and an instance graph) fed with the selected instance, and keeps the graph in
 * step with what is expanded or selected in the lists. Graph syncs are deferred while the graph
 * animates or runs an interactive operation, and they are replayed once it settles. Each selection
 * change goes through UpdateSelectedInstance, which resets per-instance state, pushes the instance
 * to the children and starts async held and reachable size calculations whose completions refresh
 * the info text. Comparison, process and preference changes revalidate the selection and the
 * navigation list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using System.Windows;
using System.Runtime.CompilerServices;

using cm = GaltaVan.ComponentModel;

using DG = GaltaVan.Diagnostics;
using SP = GaltaVan.Profiler.Memory;
using SA = GaltaVan.Profiler.Memory.Analysis;
using SV = GaltaVan.NetMemProfiler.Visualization;
using m = GaltaVan.Profiler.Memory;

using DevExpress.Mvvm;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Visualization;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Uses Comparison, Process, NameProvider, Application and MainPresenter without declaring them
    /// here. The selection state in the fields below is changed through SetSelectedInstance,
    /// SelectedType, ApplyPresenterState and the change notification overrides.
    /// </summary>
    public class TypeInstanceDetailsPresenter : DetailsPresenterBase, ITypeInstanceDetailsPresenter
    {
        /// <summary>
        /// The debug logger's name is the full type name prefixed with "-". The performance logger
        /// receives the stopwatch reports written in Dispose.
        /// </summary>
        private static readonly DG.ILogger DbgLogger = DG.LoggerManager.GetLogger("-" + typeof(TypeInstanceDetailsPresenter).FullName);
        private static readonly DG.ILogger perfLogger = DG.LoggerManager.GetLogger("$Performance." + typeof(TypeInstanceDetailsPresenter).Name);

        /// <summary>
        /// Starts as Empty rather than null, so the SelectedType setter can read Count directly;
        /// other readers still guard against null with ?. before Count.
        /// </summary>
        private TypeInstanceIdCollection m_navigationInstances = TypeInstanceIdCollection.Empty;

        /// <summary>
        /// Can be set while no instance is selected; when an instance is selected,
        /// SetSelectedInstance makes this equal to that instance's ManagedType.
        /// </summary>
        private ManagedType m_selectedType;
        private SP::TypeInstance m_selectedInstance;

        private TypeInstanceDetailsViewModel viewModel;

        SV::InstanceGraphPresenter m_instanceGraphPresenter;

        private InstanceRootGraphListPresenter m_rootPathBrowser;
        private ReferrersPresenter m_referersPresenter;
        private ReferencesPresenter m_referencesPresenter;
        private CallStackPresenter m_callStackPresenter;
        private FieldsPresenter m_fieldsPresenter;
        private AnalysisIssueStdPresenter m_analysisIssuePresenter;

        /// <summary>
        /// Stays null until the held-bytes operation for the current instance completes, and is
        /// reset on every selection change, so the info text shows an unknown held size meanwhile.
        /// </summary>
        private SP::ExtendedSize? m_heldSize;


        /// <summary>
        /// Filled by the async held and reachable calculations. CancelHeldInstancesCalculation
        /// disposes a set only when its operation is no longer pending; otherwise it just cancels
        /// the operation.
        /// </summary>
        private m::InstanceSet m_heldInstances;
        private m::InstanceSet m_reachableInstances;

        private SP::ExtendedSize? m_sizeWithChildren;

        /// <summary>
        /// Non-null while the held-bytes calculation runs; set back to null by the completion
        /// handler or by a cancel.
        /// </summary>
        GaltaVan.Threading.AsyncOp m_heldInstancesOp;

        GaltaVan.Threading.AsyncOp m_sizeWithChildrenOp;

        /// <summary>
        /// Set when SyncGraphRootPath had to wait for the graph to settle; CheckPendingSync replays
        /// the sync when this is true.
        /// </summary>
        bool m_hasPendingRootGraphSync;
        /// <summary>
        /// These two flags ensure the AnimationFinished and InteractiveAsyncOpCompleted handlers
        /// are subscribed at most once per wait.
        /// </summary>
        bool m_waitingForAnimationFinshed;
        bool m_waitingForAsyncOp;

        /// <summary>
        /// The highlight operation started by the latest SyncGraphRootPath; a newer call cancels it
        /// before starting its own.
        /// </summary>
        GaltaVan.Threading.AsyncOp syncGraphOp;

        /// <summary>
        /// The instance that was selected when a references or referrers sync was deferred;
        /// CheckPendingSync replays that sync only if this still equals the selected instance.
        /// </summary>
        SP::TypeInstance m_pendingReferencesSyncInstance;
        SP::TypeInstance m_pendingReferrersSyncInstance;

        /// <summary>
        /// Times the references expand handler and the references sync; both totals are reported in
        /// Dispose.
        /// </summary>
        private readonly DG.StopwatchEx sw2 = new DG.StopwatchEx("referencesPresenter_ExpandedNodesChanged");
        private readonly DG.StopwatchEx sw = new DG.StopwatchEx("SyncReferencesToGraph");

        internal TypeInstanceDetailsPresenter(ProfilerMainPresenter owner)
            : base(owner, new TypeInstanceDetailsViewModel())
        {
            this.viewModel = (TypeInstanceDetailsViewModel)base.ViewModel;

            // Shares the main window's progress object, so progress from this pane's async work
            // appears in the same place.
            viewModel.MainProgress = owner.ViewModel.MainProgress;

            // One formatter list is passed to both the references and fields presenters, so both
            // format field values the same way.
            var formatters = cm::InstanceFactory.Current.GetList<m::IFormattedFieldProvider>();
            this.m_referersPresenter = new ReferrersPresenter(owner, viewModel.Referrers);
            this.m_referencesPresenter = new ReferencesPresenter(owner, viewModel.References, formatters);
            this.m_rootPathBrowser = new InstanceRootGraphListPresenter(owner, viewModel.RootGraphList);
            this.m_callStackPresenter = new CallStackPresenter(Comparison, owner, this.viewModel.CallStackFrames, this.Application?.DecompilerService);
            this.m_fieldsPresenter = new FieldsPresenter(owner, ViewModel.Fields, false, formatters);
            // Adds the field as an extra column of the instance list of the shown instance's type.
            this.m_fieldsPresenter.ViewModel.AddFieldCommand = new DelegateCommand<FieldsTreeNode>(
                node => owner.TypeDetailsPresenter.AddField(this.m_selectedType, this.NameProvider.GetName(node.Field.Field)), node => node != null && this.m_selectedType != null);
            this.m_analysisIssuePresenter = new AnalysisIssueStdPresenter(owner, new StdIssueLinkHandler(owner), viewModel.IssuesAndInfo);
            m_instanceGraphPresenter = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphPresenter(owner, this.viewModel.InstanceGraph);
            // Graph settings are read from the "Graph" settings provider.
            m_instanceGraphPresenter.Settings = new InstanceGraphSettings(Application.GetSettingsProvider("Graph"));
            // These subscriptions wire the graph, root path list, references and referrers into
            // the sync methods below. All of these event sources are created in this constructor.
            this.m_instanceGraphPresenter.GraphContentsChanged += this.instanceGraphPresenter_GraphContentsChanged;
            this.m_instanceGraphPresenter.RootGraphRetrieved += this.instanceGraphPresenter_RootGraphRetrieved;
            this.m_rootPathBrowser.EntrySelected += rootPathBrowser_EntrySelected;
            this.m_referencesPresenter.ExpandedNodesChanged += this.referencesPresenter_ExpandedNodesChanged;
            this.m_referencesPresenter.SelectionChanged += this.referencesPresenter_SelectionChanged;
            this.m_referersPresenter.ExpandedNodesChanged += this.referersPresenter_Changed;
            this.m_referersPresenter.SelectionChanged += this.referersPresenter_Changed;

            // With nothing selected yet, this sets the info text to its "?" placeholders and
            // clears every child presenter.
            UpdateSelectedInstance();
        }

        /// <summary>
        /// False both when no instance is selected and when the selected instance reports itself
        /// invalid.
        /// </summary>
        public override bool HasValidState => SelectedInstance?.IsValid ?? false;

        internal ReferrersPresenter ReferrersPresenter
        {
            get { return m_referersPresenter; }
        }

        IReferrersPresenter ITypeInstanceDetailsPresenter.ReferrersPresenter
        {
            get { return m_referersPresenter; }
        }

        IReferencesPresenter ITypeInstanceDetailsPresenter.ReferencesPresenter
        {
            get { return m_referencesPresenter; }
        }

        /// <summary>
        /// Takes the issues for the selected instance from the main presenter's current analysis
        /// result. If either the instance or the result is missing, it passes null to clear the
        /// issues list.
        /// </summary>
        private void UpdateAnalysisResult()
        {
            SA::AnalysisResult result = MainPresenter.AnalysisResult;
            SP::TypeInstance instance = this.SelectedInstance;

            if (instance != null && result != null)
            {
                var issues = result.GetInstanceIssues(instance.InstanceId);

                this.m_analysisIssuePresenter.SetCurrentIssues(issues);
            }
            else
            {
                this.m_analysisIssuePresenter.SetCurrentIssues(null);
            }
        }

        /// <summary>
        /// Both expansion and selection changes in the referrers list lead to the same full resync
        /// of the graph.
        /// </summary>
        private void referersPresenter_Changed(object sender, EventArgs e)
        {
            this.SyncReferrersToGraph();
        }

        private void referencesPresenter_SelectionChanged(object sender, EventArgs e)
        {
            SyncReferencesToGraph();
        }

        /// <summary>
        /// Only the expand path is timed by sw2; SyncReferencesToGraph also times itself with sw.
        /// </summary>
        private void referencesPresenter_ExpandedNodesChanged(object sender, EventArgs e)
        {
            using (sw2.Start())
            {
                SyncReferencesToGraph();
            }
        }

        /// <summary>
        /// A root graph is handed to the root path browser only when three things hold. Its origin
        /// must be the instance selected now, it must contain shortest paths, and the browser must
        /// be waiting for one. A graph that arrives late for a previously selected instance is
        /// therefore ignored.
        /// </summary>
        private void instanceGraphPresenter_RootGraphRetrieved(object sender, SV::RootGraphEventArgs<TypeInstanceId> e)
        {
            SP::Graph.RootGraph<TypeInstanceId> rootGraph = e.RootGraph;
            if (rootGraph != null)
            {
                var node = rootGraph.OriginItem as SP::Graph.InstanceGraphNode;
                // When OriginItem is not an InstanceGraphNode, node is null, and the
                // null-conditional comparison is against the selected id.
                if (node?.SingleInstance == this.SelectedInstanceId)
                {
                    if (rootGraph.Contents.HasFlag(SP::Graph.GraphElementType.ShortestPath))
                    {
                        if (this.m_rootPathBrowser.IsWaitingForRootGraph)
                        {
                            this.m_rootPathBrowser.AssignRootGraph(rootGraph);
                        }
                    }
                }
            }
        }

        private void instanceGraphPresenter_GraphContentsChanged(object sender, SV::GraphContentsEventArgs e)
        {
            // Once the graph gains shortest path contents, any path already chosen in the browser
            // can be highlighted.
            if (e.NewContents.HasFlag(SP::Graph.GraphElementType.ShortestPath))
            {
                this.SyncGraphRootPath();
            }
        }

        private void rootPathBrowser_EntrySelected(object sender, EventArgs e)
        {
            this.SyncGraphRootPath();
        }

        /// <summary>
        /// Returns true only when the graph has neither an interactive operation nor a running
        /// animation. Otherwise it subscribes a one-shot handler that calls CheckPendingSync when
        /// the graph settles, and it returns false so the caller can record its sync as pending. An
        /// interactive operation is checked first, so a running animation is only waited for after
        /// that operation completes.
        /// </summary>
        private bool WaitForAnimationFinished()
        {
            SV::AnimationController animationController = this.m_instanceGraphPresenter.AnimationController;
            if (this.m_instanceGraphPresenter.HasInteractiveOperation)
            {
                if (!this.m_waitingForAsyncOp)
                {
                    this.m_instanceGraphPresenter.InteractiveAsyncOpCompleted += this.graphPresenter_ActiveAsyncOpCompleted;

                    this.m_waitingForAsyncOp = true;
                }

                return false;
            }
            else if (animationController != null && animationController.IsAnimating)
            {
                if (!this.m_waitingForAnimationFinshed)
                {
                    animationController.AnimationFinished += this.animationController_AnimationFinished;

                    this.m_waitingForAnimationFinshed = true;
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Syncing is skipped when nothing is selected or when the child presenter is not active,
        /// for example when its panel is not visible.
        /// </summary>
        private bool ShouldSyncGraph(IDetailsPresenter presenter)
        {
            return m_selectedInstance != null && presenter.IsActive;
        }

        /// <summary>
        /// Highlights in the instance graph the root path selected in the root path browser. An
        /// earlier highlight still running is cancelled first. When the graph is busy, the request
        /// is only flagged and later replayed by CheckPendingSync. Nothing is highlighted until the
        /// graph has a collapsed root graph and its full graph contains shortest paths.
        /// </summary>
        private void SyncGraphRootPath()
        {
            DbgLogger.Info("SyncGraphRootPath begin");
            if (this.ShouldSyncGraph(this.m_rootPathBrowser))
            {
                // This flag only affects logging: it marks that a previous highlight was cancelled
                // by this call.
                bool raceConditionLoss = false;
                if (syncGraphOp != null)
                {
                    DbgLogger.Info("Cancelling previous SyncGraphRootPath");
                    syncGraphOp.Cancel();
                    syncGraphOp = null;
                    raceConditionLoss = true;
                }

                if (!this.WaitForAnimationFinished())
                {
                    if (raceConditionLoss)
                    {
                        DbgLogger.Info("SyncGraphRootPath cancelled");
                    }

                    // The pending flag is kept even when a previous operation was cancelled, so
                    // the latest request is the one that runs once the graph settles.
                    this.m_hasPendingRootGraphSync = true;
                    return;
                }

                this.m_hasPendingRootGraphSync = false;

                // With no entry selected, the function ends here, and any earlier highlight has
                // already been cancelled above.
                var path = this.m_rootPathBrowser.SelectedEntry;
                if (path != null)
                {
                    DbgLogger.Info($"SelectedEntry retrieved from RootPathBrowser, lengh={path.Items?.Count}");
                    // The three graphs are captured on the calling thread and passed into the
                    // lambda, so the path is built against the graphs present now, even though the
                    // lambda may run after the presenter has moved on.
                    var browserCollapsedGraph = this.m_rootPathBrowser.CollapsedRootGraph;
                    var fullRootGraph = this.m_instanceGraphPresenter.FullRootGraph;
                    var collapsedRootGraph = this.m_instanceGraphPresenter.CollapsedRootGraph;

                    if (collapsedRootGraph == null || !fullRootGraph.Contents.HasFlag(SP::Graph.GraphElementType.ShortestPath))
                    {
                        DbgLogger.Info("Shortest paths not available in graph");
                        return;
                    }

                    // The path graph is built inside the operation's callback. The OpInfoToken
                    // passed there lets GetRootGraphFromPath poll for cancellation.
                    var op = this.m_instanceGraphPresenter.HighLightRootPathAsync(
                        (info) => GetRootGraphFromPath(path, browserCollapsedGraph, fullRootGraph, collapsedRootGraph, info));
                    this.syncGraphOp = op;

                    op.GetResult(
                        (res) =>
                        {
                            if (res.IsCanceled)
                            {
                                DbgLogger.Info("SyncGraphRootPath cancelled");
                            }
                            else if (res.Error != null)
                            {
                                DbgLogger.Warn("SyncGraphRootPath error, " + res.Error.Message);
                            }

                            // The operation field is cleared only when it still refers to this
                            // operation. A completion from a cancelled, older operation must not
                            // clear the field of a newer one that replaced it.
                            if (this.syncGraphOp == op)
                            {
                                DbgLogger.Info("SyncGraphRootPath finished");
                                this.syncGraphOp = null;
                            }
                            else
                            {
                                DbgLogger.Info("SyncGraphRootPath unmatched op");
                            }
                        });
                }
            }
            else
            {
                DbgLogger.Info("No SyncGraphRootPath");
            }
        }

        /// <summary>
        /// Converts a path from the browser's collapsed graph into a subgraph of the full instance
        /// graph. Path items are walked in order, and each merged node is mapped to the matching
        /// instance node. An edge is added only between a node of this item and a node of the
        /// previous item, and only when the full graph marks that edge as a shortest root path
        /// edge. For a path A→B→C, the first item adds only nodes, the second adds B plus edge B→A
        /// if marked, and the third adds C plus edge C→B if marked.
        /// </summary>
        private static SP::Graph.SubRootGraph<TypeInstanceId> GetRootGraphFromPath(
            MergedRootGraphPath<TypeInstanceId> path,
            SP::Graph.CollapsedRootGraph<TypeInstanceId> browserCollapsedGraph,
            SP::Graph.RootGraph<TypeInstanceId> fullRootGraph,
            SP::Graph.CollapsedInstanceRootGraph collapsedRootGraph,
            GaltaVan.Threading.OpInfoToken opInfo)
        {
            DbgLogger.Info("GetRootGraphFromPath begin");
            SP::Graph.SubRootGraph<TypeInstanceId> pathGraph = new SP::Graph.SubRootGraph<TypeInstanceId>();

            // origNodes holds the matched nodes of the previous path item and newNodes collects
            // those of the current one. The two sets are swapped after each item.
            var origNodes = new HashSet<SP::Graph.GraphNode<TypeInstanceId>>();
            var newNodes = new HashSet<SP::Graph.GraphNode<TypeInstanceId>>();
            foreach (var mergedItem in path.Items)
            {
                foreach (var browserMergedId in mergedItem.MergedNodes)
                {
                    var browserNode = browserCollapsedGraph.GetNode(browserMergedId);
                    // A browser node with no counterpart in the full graph is skipped, so no edges
                    // touching it are added and the highlighted path may have gaps.
                    var instanceMatchingNode = fullRootGraph.GetMatchingNode(browserNode);
                    if (instanceMatchingNode != null)
                    {
                        DbgLogger.Debug("Matching node found");
                        newNodes.Add(instanceMatchingNode);

                        pathGraph.AddNode(instanceMatchingNode);
                        if (origNodes != null)
                        {
                            // The cast requires the matching node to be a SingleGraphNode; any
                            // other node type throws InvalidCastException and ends the operation
                            // with an error.
                            foreach (GaltaVan.Profiler.Memory.Graph.GraphNodeId referenceId in ((SP::Graph.SingleGraphNode<TypeInstanceId>)instanceMatchingNode).References)
                            {
                                // Checked once per reference, so a long reference list can be
                                // abandoned quickly after a newer sync cancels this one.
                                opInfo.CheckCancelled();
                                // References are resolved through the collapsed graph, so the
                                // resulting node can be found in origNodes, which holds nodes from
                                // the full graph's matches.
                                var reference = collapsedRootGraph.GetNode(referenceId);
                                if (origNodes.Contains(reference))
                                {
                                    // We want to add the references that are part of the shortest paths.
                                    // But these edges doesn't necessarily exist in the instance graph.
                                    // Since there are no definitive way of knowing which from/to instances
                                    // is a shortest path reference in the instance graph, we use
                                    // info from the collapsed/instance graph.
                                    var edgeKey = new SP::Graph.GraphEdgeKey<TypeInstanceId>(instanceMatchingNode, reference);
                                    SP::GraphEdgeData<TypeInstanceId> edgeData = fullRootGraph.GetEdgeData(edgeKey);
                                    if (edgeData != null && edgeData.IsShortestRootPathEdge)
                                    {
                                        pathGraph.AddEdge(new SP::Graph.GraphEdge<TypeInstanceId>(instanceMatchingNode, reference, edgeData));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        DbgLogger.Debug("Matching node not found");
                    }
                }

                // Swap origNodes and newNodes.
                var tmpNodes = origNodes;
                origNodes = newNodes;
                newNodes = tmpNodes;
                // After the swap, newNodes holds the item before the previous one. Clearing it
                // leaves origNodes as the only history, so edges connect only adjacent path items.
                newNodes.Clear();
            }

            DbgLogger.Info($"pathGraph retrieved, nEdges={pathGraph.Edges.Count}, nNodes={pathGraph.Nodes.Count}");
            return pathGraph;
        }

        /// <summary>
        /// Mirrors the expanded nodes of the references tree into the graph. Each expanded instance
        /// whose graph node is included and is a combined node has its single-instance node
        /// expanded. If nothing needs expanding, the graph instead selects the instance of the
        /// tree's selected node. When the graph is busy, the current selection is recorded and
        /// CheckPendingSync replays the sync later.
        /// </summary>
        private void SyncReferencesToGraph()
        {
            if (this.ShouldSyncGraph(m_referencesPresenter))
            {
                if (!this.WaitForAnimationFinished())
                {
                    m_pendingReferencesSyncInstance = SelectedInstance;
                    return;
                }

                m_pendingReferencesSyncInstance = null;

                using (sw.Start())
                {
                    ReferencesNode[] expandedNodes = m_referencesPresenter.GetExpandedNodes();
                    var graphNodesToExpand = new List<SP::Graph.GraphNode<TypeInstanceId>>();
                    SP::Graph.RootGraph<TypeInstanceId> fullGraph = this.m_instanceGraphPresenter.FullRootGraph;
                    SP::Graph.CollapsedInstanceRootGraph collapsedGraph = this.m_instanceGraphPresenter.CollapsedRootGraph;
                    // Without a collapsed graph there is nothing to map tree nodes onto, so the
                    // sync does nothing; this return is inside the using, so the stopwatch still
                    // stops.
                    if (collapsedGraph == null)
                        return;

                    foreach (var expandedRefNode in expandedNodes)
                    {
                        var instance = expandedRefNode.Instance;
                        if (instance != null)
                        {
                            SP::Graph.GraphNode<TypeInstanceId> expandedGraphNode = collapsedGraph[instance.InstanceId];
                            // Only nodes the graph presenter currently includes are considered. An
                            // instance shown in the tree but not placed in the graph is neither
                            // expanded nor selected.
                            if (this.m_instanceGraphPresenter.IsNodeIncluded(expandedGraphNode))
                            {
                                // Only combined nodes are expanded, by looking up the single node
                                // for this instance inside them. An instance that already has its
                                // own node needs no expansion.
                                if (expandedGraphNode is SP::Graph.CombinedGraphNode<TypeInstanceId> combinedGraphNode)
                                {
                                    var singleNode = combinedGraphNode.LookupSingleNode(instance.InstanceId);
                                    graphNodesToExpand.Add(singleNode);
                                }
                            }
                        }
                    }

                    // Expansion and selection are alternatives: when any node is expanded, the
                    // selected tree node is not pushed to the graph in the same pass.
                    if (graphNodesToExpand.Count > 0)
                    {
                        this.m_instanceGraphPresenter.ExpandNodes(graphNodesToExpand, false);
                    }
                    else
                    {
                        ReferencesNode selectedNode = m_referencesPresenter.SelectedNode;
                        if (selectedNode != null)
                        {
                            SelectGraphInstance(selectedNode.Instance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as SyncReferencesToGraph, applied to the referrers tree. It differs in two
        /// ways: there is no IsNodeIncluded filter, and a selected node may stand for a GC root
        /// rather than an instance.
        /// </summary>
        private void SyncReferrersToGraph()
        {
            if (this.ShouldSyncGraph(this.m_referersPresenter))
            {
                if (!this.WaitForAnimationFinished())
                {
                    this.m_pendingReferrersSyncInstance = this.SelectedInstance;
                    return;
                }

                this.m_pendingReferrersSyncInstance = null;

                ReferrersNode[] expandedNodes = this.m_referersPresenter.GetExpandedNodes();
                var graphNodesToExpand = new List<SP::Graph.GraphNode<TypeInstanceId>>();
                SP::Graph.RootGraph<TypeInstanceId> fullGraph = this.m_instanceGraphPresenter.FullRootGraph;
                SP::Graph.CollapsedInstanceRootGraph collapsedGraph = this.m_instanceGraphPresenter.CollapsedRootGraph;
                if (collapsedGraph == null)
                    return;

                foreach (var expandedReferrerNode in expandedNodes)
                {
                    var instance = expandedReferrerNode.Instance;
                    if (instance != null)
                    {
                        // When the instance has no node in the collapsed graph, the `is` pattern
                        // fails and the referrer is skipped.
                        if (collapsedGraph[instance.InstanceId] is SP::Graph.CombinedGraphNode<TypeInstanceId> combinedGraphNode)
                        {
                            var singleNode = combinedGraphNode.LookupSingleNode(instance.InstanceId);
                            graphNodesToExpand.Add(singleNode);
                        }
                    }
                }

                if (graphNodesToExpand.Count > 0)
                {
                    this.m_instanceGraphPresenter.ExpandNodes(graphNodesToExpand, false);
                }
                else
                {
                    ReferrersNode selectedNode = this.m_referersPresenter.SelectedNode;
                    if (selectedNode != null)
                    {
                        // A referrers node carries either an instance or a root referrer; the
                        // instance is preferred when both are set.
                        if (selectedNode.Instance != null)
                        {
                            SelectGraphInstance(selectedNode.Instance);
                        }
                        else if (selectedNode.RootReferer != null)
                        {
                            this.SelectGraphRoot(selectedNode.RootReferer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the graph node of a GC root and aligns the view to the bottom. When the node is
        /// already selected, the selection is left alone, which avoids another scroll and
        /// animation.
        /// </summary>
        private void SelectGraphRoot(RootReferrer root)
        {
            SP::Graph.CollapsedInstanceRootGraph collapsedGraph = this.m_instanceGraphPresenter.CollapsedRootGraph;
            if (root != null && collapsedGraph != null)
            {
                SP::Graph.GraphNode<TypeInstanceId> rootNode = collapsedGraph[root];
                if (rootNode != null)
                {
                    if (!this.m_instanceGraphPresenter.IsSelected(rootNode))
                    {
                        this.m_instanceGraphPresenter.SetVisibleSelection(new SP::Graph.GraphNode<TypeInstanceId>[] { rootNode }, null, SV::BoundsAlignment.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Same as SelectGraphRoot, but for an instance node and with no bounds alignment.
        /// </summary>
        private void SelectGraphInstance(SP::TypeInstance instance)
        {
            SP::Graph.CollapsedInstanceRootGraph collapsedGraph = this.m_instanceGraphPresenter.CollapsedRootGraph;
            if (instance != null && collapsedGraph != null)
            {
                SP::Graph.GraphNode<TypeInstanceId> instanceNode = collapsedGraph[instance.InstanceId];
                if (instanceNode != null)
                {
                    if (!this.m_instanceGraphPresenter.IsSelected(instanceNode))
                    {
                        this.m_instanceGraphPresenter.SetVisibleSelection(new SP::Graph.GraphNode<TypeInstanceId>[] { instanceNode }, null, SV::BoundsAlignment.None);
                    }
                }
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself and clears its flag, so a later wait can
        /// subscribe again, and then replays any deferred syncs.
        /// </summary>
        private void animationController_AnimationFinished(object sender, EventArgs e)
        {
            this.m_waitingForAnimationFinshed = false;
            this.m_instanceGraphPresenter.AnimationController.AnimationFinished -= this.animationController_AnimationFinished;
            CheckPendingSync();
        }

        /// <summary>
        /// One-shot like the animation handler. If an animation is still running,
        /// CheckPendingSync's replays call WaitForAnimationFinished again, which defers them once
        /// more.
        /// </summary>
        private void graphPresenter_ActiveAsyncOpCompleted(object sender, EventArgs e)
        {
            this.m_waitingForAsyncOp = false;
            this.m_instanceGraphPresenter.InteractiveAsyncOpCompleted -= this.graphPresenter_ActiveAsyncOpCompleted;
            CheckPendingSync();
        }

        /// <summary>
        /// Replays each deferred sync at most once, in this order: root path, references,
        /// referrers. A references or referrers sync recorded for an instance that is no longer
        /// selected is dropped. When nothing was deferred and nothing is selected, both sides are
        /// null, so the sync runs but returns at ShouldSyncGraph.
        /// </summary>
        private void CheckPendingSync()
        {
            if (this.m_hasPendingRootGraphSync)
            {
                this.m_hasPendingRootGraphSync = false;
                this.SyncGraphRootPath();
            }

            if (m_pendingReferencesSyncInstance == m_selectedInstance)
            {
                this.m_pendingReferencesSyncInstance = null;
                this.SyncReferencesToGraph();
            }

            if (m_pendingReferrersSyncInstance == m_selectedInstance)
            {
                this.m_pendingReferrersSyncInstance = null;
                this.SyncReferrersToGraph();
            }
        }

        /// <summary>
        /// Yields "Type instance details - &lt;id&gt; (&lt;type&gt;)" for a valid instance, and
        /// "Type instance details - (&lt;type&gt;)" for a type with no instance. An invalid
        /// instance, or no selection at all, gives the plain title. An invalid instance never falls
        /// back to the type title.
        /// </summary>
        public string DetailsTitle
        {
            get
            {
                SP::TypeInstance instance = this.SelectedInstance;
                if (instance != null)
                {
                    if (instance.IsValid)
                    {
                        string typeName = NameProvider.GetNestedName(instance.ManagedType);
                        return string.Format(ProfilerCultureInfo.CurrentCulture,
                            "Type instance details - {0} ({1})", instance.InstanceId, typeName);
                    }

                }
                else if (this.SelectedType != null)
                {
                    string typeName = NameProvider.GetNestedName(SelectedType);
                    return string.Format(ProfilerCultureInfo.CurrentCulture,
                        "Type instance details - ({0})", typeName);
                }

                return "Type instance details";
            }
        }

        public string GetPresenterStateText()
        {
            return DetailsTitle;
        }

        /// <summary>
        /// Snapshots the selection, the navigation list, the selected root path index and the
        /// states of the fields, referrers and references children.
        /// </summary>
        public override DetailsPresenterState GetPresenterState()
        {
            TypeInstanceDetailsPresenterState viewState = new TypeInstanceDetailsPresenterState();

            viewState.m_selectedType = this.SelectedType;
            viewState.m_selectedInstance = this.SelectedInstance;
            viewState.m_navigationInstances = this.NavigationInstances;
            viewState.m_fieldsState = this.m_fieldsPresenter.GetPresenterState();
            viewState.m_selectedRootPath = this.m_rootPathBrowser.SelectedIndex;
            viewState.m_referrersState = this.m_referersPresenter.GetPresenterState();
            viewState.m_referencesState = this.m_referencesPresenter.GetPresenterState();
            viewState.m_fieldsState = this.m_fieldsPresenter.GetPresenterState();

            return viewState;
        }

        /// <summary>
        /// Restores a snapshot from GetPresenterState. The instance is looked up again by id in the
        /// current comparison, so a state saved against another comparison only restores it if the
        /// id still exists. When it does not, the selection is cleared and only the type is
        /// restored. Children are restored after the selection, because SetSelectedInstance resets
        /// them. Throws InvalidOperationException for any other state type.
        /// </summary>
        public override void ApplyPresenterState(DetailsPresenterState viewState)
        {
            TypeInstanceDetailsPresenterState state = viewState as TypeInstanceDetailsPresenterState;
            if (state == null)
                throw new InvalidOperationException("Invalid viewstate");

            SP::TypeInstance viewInstance = this.Comparison.GetTypeInstance(state.m_selectedInstance != null ?
                state.m_selectedInstance.InstanceId : SP::TypeInstanceId.Empty);

            if (viewInstance != null)
            {
                SetSelectedInstance(viewInstance, state.m_navigationInstances);
            }
            else
            {
                SetSelectedInstance(null, null);
                // The SelectedType setter throws ArgumentException if the saved type is not in the
                // current process.
                SelectedType = state.m_selectedType;
            }

            this.m_fieldsPresenter.ApplyPresenterState(state.m_fieldsState);
            this.m_referersPresenter.ApplyPresenterState(state.m_referrersState);
            this.m_referencesPresenter.ApplyPresenterState(state.m_referencesState);
        }

        private class TypeInstanceDetailsPresenterState : DetailsPresenterState
        {
            internal ManagedType m_selectedType;
            internal SP::TypeInstance m_selectedInstance;
            internal TypeInstanceIdCollection m_navigationInstances;
            internal int m_selectedRootPath;
            internal DetailsPresenterState m_referrersState;
            internal DetailsPresenterState m_referencesState;
            internal DetailsPresenterState m_fieldsState;

            internal TypeInstanceDetailsPresenterState()
            {
            }

            /// <summary>
            /// A state with a type but no instance still counts as empty.
            /// </summary>
            public override bool IsEmpty
            {
                get { return m_selectedInstance == null; }
            }
        }

        public event EventHandler SelectedTypeChanged;

        public event NavigationSelectionChangedEventHandler SelectedInstanceChanged;

        private void OnSelectedInstanceChanged(NavigationSelectionChangedEventArgs e)
        {
            if (this.SelectedInstanceChanged != null)
            {
                this.SelectedInstanceChanged(this, e);
            }
        }

        /// <summary>
        /// Resets all per-instance state and pushes the current selection to every child presenter.
        /// Any running size calculations are cancelled. Deferred syncs and size values are cleared.
        /// For a selected instance, new held-bytes and reachable-size calculations start, and their
        /// completions fill in the sizes and the info text. Callers set m_selectedInstance and
        /// m_selectedType first and raise their change events afterwards.
        /// </summary>
        private void UpdateSelectedInstance()
        {
            SP::TypeInstance instance = this.SelectedInstance;

            // The animation handler is removed here and m_waitingForAnimationFinshed is reset. A
            // later AnimationFinished is therefore not delivered to this presenter unless
            // WaitForAnimationFinished subscribes again.
            this.CancelHeldInstancesCalculation();
            if (this.m_waitingForAnimationFinshed)
            {
                this.m_instanceGraphPresenter.AnimationController.AnimationFinished -= animationController_AnimationFinished;
                this.m_waitingForAnimationFinshed = false;
            }

            // Deferred syncs belong to the previous selection; dropping them keeps
            // CheckPendingSync from replaying them against the new instance.
            m_pendingReferencesSyncInstance = null;
            m_pendingReferrersSyncInstance = null;
            this.m_hasPendingRootGraphSync = false;

            this.m_heldSize = null;
            this.m_sizeWithChildren = null;

            // The graph origin is cleared first and set again below only when an instance is
            // selected, so with no selection the graph has no origin.
            this.m_instanceGraphPresenter.OriginItem = TypeInstanceId.Empty;

            UpdateInfoText();
            this.m_rootPathBrowser.OriginItem = instance != null ? instance.InstanceId : TypeInstanceId.Empty;
            m_referencesPresenter.SetSelectedInstance(instance);
            // The call stack is rebuilt from the instance's own stack, or cleared when nothing is
            // selected.
            m_referersPresenter.SetSelectedInstance(instance, false);
            m_fieldsPresenter.BaseInstance = instance;

            this.m_callStackPresenter.CallStack = instance != null ? GaltaVan.Profiler.ConstructedCallStack.Create(instance.CallStack, int.MaxValue) : null;

            if (this.m_instanceGraphPresenter != null)
            {
                if (this.m_selectedInstance != null)
                {
                    this.m_instanceGraphPresenter.OriginItem = this.m_selectedInstance.InstanceId;
                }
            }

            if (this.m_selectedInstance != null)
            {
                SP::TypeInstanceId[] instanceIds = new SP::TypeInstanceId[] { m_selectedInstance.InstanceId };
                // GC handle pseudo types get no held-bytes calculation, so their held size stays
                // unknown.
                if (!m_selectedType.IsGCHandlePseudoType)
                {
                    // The set is captured in a local and passed to the completion lambda as well
                    // as stored in the field.
                    var heldInstances = this.Comparison.CreateInstanceSet();
                    this.m_heldInstances = heldInstances;
                    this.m_heldInstancesOp = this.Comparison.CalculateHeldBytesAsync(instanceIds, this.m_heldInstances);
                    this.m_heldInstancesOp.GetResult((res) => this.heldInstancesOp_Completed(res, heldInstances));
                }

                // The reachable calculation runs for every selected instance, including GC handle
                // pseudo types.
                this.m_reachableInstances = this.Comparison.CreateInstanceSet();
                this.m_sizeWithChildrenOp = this.Comparison.CalculateSizeWithChildrenAsync(instanceIds, this.m_reachableInstances);
                this.m_sizeWithChildrenOp.GetResult(
                    (AsyncResult res) => this.sizeWithChildrenOp_Completed(res));
            }

            UpdateAnalysisResult();
        }

        /// <summary>
        /// Ignored when the result is absent. On success it stores the reachable size for the
        /// selected id from the comparison, passes the reachable set to the graph and refreshes the
        /// info text. The operation field is cleared here, so a later
        /// CancelHeldInstancesCalculation disposes the reachable set instead of cancelling.
        /// </summary>
        private void sizeWithChildrenOp_Completed(AsyncResult res)
        {
            if (res.HasResult)
            {
                this.m_sizeWithChildrenOp = null;
                this.m_sizeWithChildren = Comparison.ReachableInstances[this.m_selectedInstance.InstanceId];
                if (this.m_instanceGraphPresenter != null)
                {
                    this.m_instanceGraphPresenter.SetReachableInstances(m_selectedInstance.InstanceId, this.m_reachableInstances);
                }
                UpdateInfoText();
            }
        }

        /// <summary>
        /// On success it hands the held set to the references tree and the graph and reads the held
        /// size for the selected id from the comparison. Clearing the operation field last
        /// transfers the set to the dispose branch of CancelHeldInstancesCalculation.
        /// </summary>
        private void heldInstancesOp_Completed(AsyncResult res, m::InstanceSet heldInstances)
        {
            if (res.HasResult)
            {
                this.m_referencesPresenter.SetHeldInstances(m_selectedInstance, m_heldInstances);
                if (this.m_instanceGraphPresenter != null)
                {
                    this.m_instanceGraphPresenter.SetHeldInstance(m_selectedInstance.InstanceId, m_heldInstances);
                }
                this.m_heldSize = Comparison.HeldInstances[this.m_selectedInstance.InstanceId];
                UpdateInfoText();

                this.m_heldInstancesOp = null;
            }
        }

        /// <summary>
        /// Each of the two calculations is handled the same way. A still-running operation is
        /// cancelled without disposing its set. A finished one, whose operation field is already
        /// null, has its set disposed. Either way the set field ends up null.
        /// </summary>
        private void CancelHeldInstancesCalculation()
        {
            if (this.m_heldInstancesOp != null)
            {
                this.m_heldInstancesOp.Cancel();
                this.m_heldInstancesOp = null;
            }
            else if (this.m_heldInstances != null)
            {
                this.m_heldInstances.Dispose();
            }
            this.m_heldInstances = null;

            if (this.m_sizeWithChildrenOp != null)
            {
                this.m_sizeWithChildrenOp.Cancel();
                this.m_sizeWithChildrenOp = null;
            }
            else if (this.m_reachableInstances != null)
            {
                this.m_reachableInstances.Dispose();
            }
            this.m_reachableInstances = null;
        }

        private void OnSelectedTypeChanged(EventArgs e)
        {
            if (this.SelectedTypeChanged != null)
            {
                this.SelectedTypeChanged(this, e);
            }
        }

        /// <summary>
        /// Called after the comparison changes. A selected instance is always treated as changed,
        /// because it is replaced by the matching object from the new comparison, or cleared if
        /// none exists. The type is cleared when there is no process or when the type cache does
        /// not return the same type object. The navigation list is validated first, against the old
        /// selection's id.
        /// </summary>
        protected internal override void ComparisonVersionChanged()
        {
            bool typeChanged = false;
            bool instanceChanged = false;

            bool navigationInstancesChanged = ValidateNavigationInstances(this.SelectedInstanceId);

            if (m_selectedInstance != null)
            {
                instanceChanged = true;
                SP::TypeInstance matchingInstance = this.Comparison.GetTypeInstance(m_selectedInstance.InstanceId);
                if (matchingInstance != null)
                {
                    m_selectedInstance = matchingInstance;
                }
                else
                {
                    m_selectedInstance = null;
                    if (m_selectedType != null)
                    {
                        // When the instance disappeared, the type may still survive. The selection
                        // then falls back to type-only, and no type change event is raised.
                        if (this.Process == null || Comparison.TypeNameCache.GetMatchingType(m_selectedType, true) != m_selectedType)
                        {
                            typeChanged = true;
                            m_selectedType = null;
                        }
                    }
                }
            }
            else if (m_selectedType != null)
            {
                if (this.Process == null || Comparison.TypeNameCache.GetMatchingType(m_selectedType, true) != m_selectedType)
                {
                    typeChanged = true;
                    m_selectedType = null;
                }
            }

            if (typeChanged)
                this.RaiseEvent(this.SelectedTypeChanged, EventArgs.Empty);

            // UpdateSelectedInstance runs before the event, so listeners see the new child state
            // and the size calculations already started.
            if (instanceChanged || navigationInstancesChanged)
            {
                UpdateSelectedInstance();
                this.RaiseEvent(this.SelectedInstanceChanged, new NavigationSelectionChangedEventArgs(navigationInstancesChanged));
            }
        }

        /// <summary>
        /// A new process always clears the selection and navigation list. It also picks the layout
        /// without the call stack panel when the comparison has no instance call stacks.
        /// </summary>
        protected internal override void ProcessChanged()
        {
            base.ProcessChanged();
            this.SetSelectedInstance(null, null);
            this.viewModel.LayoutName = this.Comparison.HasInstanceCallStacks ? "TypeInstanceDetails" : "TypeInstanceDetailsNoStack";
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();

            bool enableGCHandleIdentification = this.MainPresenter.Application.Preferences.EnableGCHandleIdentification;

            bool typeChanged = false;
            bool instanceChanged = false;
            bool navigationInstancesChanged = false;

            // Only turning GC handle identification off matters here. A selected pseudo type is
            // then cleared together with its instance and the navigation list, since such types
            // are no longer identified.
            if (!enableGCHandleIdentification && m_selectedType != null && m_selectedType.IsGCHandlePseudoType)
            {
                this.m_selectedType = null;
                typeChanged = true;

                if (m_selectedInstance != null)
                {
                    this.m_selectedInstance = null;
                    instanceChanged = true;
                }

                if (this.m_navigationInstances != null && this.m_navigationInstances.Count > 0)
                {
                    this.m_navigationInstances = TypeInstanceIdCollection.Empty;
                    navigationInstancesChanged = true;
                }
            }

            if (typeChanged)
                this.RaiseEvent(this.SelectedTypeChanged, EventArgs.Empty);

            if (instanceChanged || navigationInstancesChanged)
            {
                UpdateSelectedInstance();
                this.RaiseEvent(this.SelectedInstanceChanged, new NavigationSelectionChangedEventArgs(navigationInstancesChanged));
            }
        }

        protected internal override void AnalysisResultsChanged()
        {
            this.UpdateAnalysisResult();
        }

        public event EventHandler BeforeStateKeyChange;

        /// <summary>
        /// Upper bound on the navigation list kept by ValidateNavigationInstances.
        /// </summary>
        public int MaxNavigationInstances
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// Validates the NavigationInstances.
        /// </summary>
        /// <returns>True if the value of NavigationInstance property was changed. This occurs if
        /// one or more instances are no longer valid, or if there are more instances
        /// than the viewmodel supports.</returns>
        private bool ValidateNavigationInstances(SP::TypeInstanceId instanceId)
        {
            // Stale ids are dropped first, then the list is trimmed to the limit. Either case sets
            // the result to true and replaces the collection.
            bool result = false;
            int index = 0;
            int origCount = this.m_navigationInstances?.Count ?? 0;
            var instances = new List<SP::TypeInstanceId>(origCount);
            for (; index < origCount; index++)
            {
                if (this.Comparison.GetTypeInstance(this.m_navigationInstances[index]) != null)
                {
                    instances.Add(this.m_navigationInstances[index]);
                }
                else
                {
                    // TypeInstance is not longer valid
                    result = true;
                }
            }

            int maxNavigationInstances = this.MaxNavigationInstances;
            if (instances.Count > maxNavigationInstances)
            {
                int removeIndex = 0;
                if (instanceId != SP::TypeInstanceId.Empty)
                {
                    int currentIndex = instances.IndexOf(instanceId);
                    if (currentIndex >= 0)
                    {
                        // Keeps a window of up to the limit, centred on the given instance where
                        // possible. With 1500 ids, a limit of 1000 and the instance at 1200,
                        // removeIndex = max(min(500, 700), 0) = 500. The first 500 are removed,
                        // leaving 1000 with the instance at 700. At index 300, min gives -200 and
                        // max gives 0, so only the tail is cut.
                        removeIndex = Math.Max(Math.Min(instances.Count - maxNavigationInstances, currentIndex - (maxNavigationInstances / 2)), 0);
                    }
                }

                if (removeIndex > 0)
                    instances.RemoveRange(0, removeIndex);

                // Also covers a missing or Empty instance id, where removeIndex stays 0 and only
                // the first 1000 are kept.
                if (instances.Count > maxNavigationInstances)
                    instances.RemoveRange(maxNavigationInstances, instances.Count - maxNavigationInstances);

                result = true;
            }

            if (result)
            {
                if (instances.Count == 0)
                {
                    this.m_navigationInstances = TypeInstanceIdCollection.Empty;
                }
                else
                {
                    this.m_navigationInstances = new TypeInstanceIdCollection(instances);
                }
            }

            return result;
        }

        internal TypeInstanceDetailsViewModel ViewModel
        {
            get { return viewModel; }
        }

        public SP::TypeInstance SelectedInstance
        {
            get { return m_selectedInstance; }
            set
            {
                // Setting the property clears the navigation list, because null is passed for it.
                SetSelectedInstance(value, null);

            }
        }

        public SP::TypeInstanceId SelectedInstanceId
        {
            get
            {
                return m_selectedInstance != null ? m_selectedInstance.InstanceId : TypeInstanceId.Empty;
            }
        }

        /// <summary>
        /// Selects an instance, or with null clears it while keeping a matching type, and replaces
        /// the navigation list. Nothing happens when both the instance id and the navigation list
        /// contents are unchanged. A non-null instance is resolved again through the comparison,
        /// and ArgumentException is thrown if it is not there. The type follows the instance.
        /// Events are raised in order: BeforeStateKeyChange before anything changes, then type
        /// changed, then instance changed.
        /// </summary>
        public void SetSelectedInstance(SP::TypeInstance instance, TypeInstanceIdCollection navigationInstances)
        {
            // oldInstanceId holds the id of the argument and newInstanceId the current selection's
            // id.
            SP::TypeInstanceId oldInstanceId = instance != null ? instance.InstanceId : TypeInstanceId.Empty;
            SP::TypeInstanceId newInstanceId = this.SelectedInstanceId;

            if (oldInstanceId != newInstanceId)
            {
                this.BeforeStateKeyChange?.Invoke(this, EventArgs.Empty);
            }

            bool navigationStateChanged = false;
            int newNavigationInstanceCount = navigationInstances?.Count ?? 0;
            int oldNavigationInstanceCount = this.m_navigationInstances?.Count ?? 0;
            // Lists are compared by reference, then by count, then element by element. For
            // example, two lists of 3 ids that differ only at index 2 count as changed. A null
            // argument and an Empty field differ by reference but both count 0, so they compare as
            // equal.
            if (!ReferenceEquals(navigationInstances, this.m_navigationInstances))
            {
                if (newNavigationInstanceCount == oldNavigationInstanceCount)
                {
                    for (int index = 0; index < oldNavigationInstanceCount; index++)
                    {
                        if (navigationInstances[index] != this.m_navigationInstances[index])
                        {
                            navigationStateChanged = true;
                        }
                    }
                }
                else
                {
                    navigationStateChanged = true;
                }
            }

            if (oldInstanceId != newInstanceId || navigationStateChanged)
            {
                bool typeChanged = false;
                if (instance != null)
                {
                    instance = this.Comparison.GetTypeInstance(instance.InstanceId);
                    if (instance == null)
                    {
                        throw new ArgumentException("The specified type instance does not exists in the current model.", "value");
                    }

                    if (instance.ManagedType != this.m_selectedType)
                    {
                        this.m_selectedType = instance.ManagedType;
                        typeChanged = true;
                    }
                }
                else if (this.m_selectedType != null)
                {
                    // Without a process there is no cache to match against, so the type is
                    // cleared.
                    ManagedType matchingType = this.Process != null ? this.Comparison.TypeNameCache.GetMatchingType(this.m_selectedType, true) : null;
                    if (matchingType != this.m_selectedType)
                    {
                        typeChanged = true;
                    }

                    this.m_selectedType = matchingType;
                }

                this.m_selectedInstance = instance;

                if (navigationStateChanged)
                {
                    if (navigationInstances != null && navigationInstances.Count > 0)
                        this.m_navigationInstances = navigationInstances;
                    else
                        this.m_navigationInstances = TypeInstanceIdCollection.Empty;

                    // Trimming is centred on oldInstanceId, which here is the id of the instance
                    // being selected. Any removal of stale or excess ids is reported as a
                    // navigation change.
                    if (ValidateNavigationInstances(oldInstanceId))
                    {
                        navigationStateChanged = true;
                    }
                }

                UpdateSelectedInstance();
                if (typeChanged)
                    OnSelectedTypeChanged(EventArgs.Empty);
                OnSelectedInstanceChanged(new NavigationSelectionChangedEventArgs(navigationStateChanged));
            }
        }

        public TypeInstanceIdCollection NavigationInstances
        {
            get { return this.m_navigationInstances; }
        }

        public ManagedType SelectedType
        {
            get { return m_selectedType; }
            // Selecting a type always clears the instance and the navigation list.
            // ArgumentException is thrown for a type the current process does not know by
            // identity. Assigning the current type is a no-op.
            set
            {
                if (value != m_selectedType)
                {
                    if (value != null)
                    {
                        if (this.Process == null || Comparison.TypeNameCache.GetMatchingType(value, true) != value)
                        {
                            throw new ArgumentException("The specified type does not exist in the current process.");
                        }
                    }

                    // Both flags are taken before the fields are reset. The instance event is
                    // raised only if an instance was selected, and it reports whether a non-empty
                    // navigation list was dropped.
                    bool instanceChanged = this.m_selectedInstance != null;
                    bool navigationInstancesChanged = this.m_navigationInstances.Count != 0;
                    m_selectedType = value;
                    m_selectedInstance = null;
                    this.m_navigationInstances = TypeInstanceIdCollection.Empty;

                    UpdateSelectedInstance();
                    this.OnSelectedTypeChanged(EventArgs.Empty);
                    if (instanceChanged)
                    {
                        this.OnSelectedInstanceChanged(new NavigationSelectionChangedEventArgs(navigationInstancesChanged));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the size summary from the instance and whichever of held size and reachable size
        /// are known so far. It is called again as each calculation completes.
        /// </summary>
        private void UpdateInfoText()
        {
            SP::TypeInstance instance = this.m_selectedInstance;
            if (instance != null)
            {
                InfoText infoText =
                    PresentersCommon.GetInstanceInfoText(
                        instance,
                        this.m_heldSize,
                        this.m_sizeWithChildren,
                        this.Comparison);
                this.viewModel.IssuesAndInfo.HeaderText = infoText.HeaderText;
                this.viewModel.IssuesAndInfo.ContentsText = infoText.ContentsText;
            }
            else
            {
                // Placeholder shown when no instance is selected.
                this.viewModel.IssuesAndInfo.HeaderText = "Instance bytes: ?; Held bytes: ?; Reachable bytes: ?";
                this.viewModel.IssuesAndInfo.ContentsText = "Held instances: ?; Reachable instances: ?";
            }
        }

        /// <summary>
        /// Disposes the child presenters and cancels or disposes the size calculations. It then
        /// writes the two stopwatch totals to the performance logger before disposing the base.
        /// </summary>
        public override void Dispose()
        {
            this.m_fieldsPresenter.Dispose();
            this.m_callStackPresenter.Dispose();

            this.m_instanceGraphPresenter?.Dispose();
            this.m_referencesPresenter.Dispose();
            this.m_referersPresenter.Dispose();

            this.CancelHeldInstancesCalculation();

            sw.Report(perfLogger);
            sw2.Report(perfLogger);
            base.Dispose();
        }
    }
}
