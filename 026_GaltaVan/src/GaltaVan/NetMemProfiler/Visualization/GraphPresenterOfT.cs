using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Visualization.ViewModels;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Graph presenter for a root graph of items of type <typeparamref name="T"/>: the root graph of
    /// the <see cref="OriginItem"/> is retrieved, collapsed and shown as a laid out visual graph.
    /// </summary>
    /// <typeparam name="T">The type of keys for the object instances.</typeparam>
    public abstract class GraphPresenter<T> : GraphPresenterBase, IGraphPresenter<T> where T : IEquatable<T>
    {
        private static readonly SizeD MinNodeSize = new SizeD(80, 24);

        /// <summary>
        /// Root paths are shown up to this distance from the origin before they are expanded.
        /// </summary>
        private const int InitialCollapsedHeight = 3;

        private readonly RootPathHighlighter<T> rootPathHighlighter;
        private readonly List<int> undoLevels = new List<int>();
        private int undoIndex;
        private int navigationLayer = -1;
        private int navigationIndex;

        private T originItem;
        private RootGraph<T> fullRootGraph;
        private CollapsedRootGraph<T> collapsedRootGraph;
        private int collapsedLevel;
        private ICanvasInteractor[] interactors;
        private MagnifierInteractor magnifier;

        public event EventHandler<GraphContentsEventArgs> GraphContentsChanged;

        public event EventHandler<RootGraphEventArgs<T>> RootGraphRetrieved;

        internal GraphPresenter(ProfilerMainPresenter mainPresenter, DualGraphViewModel viewModel)
            : base(mainPresenter, viewModel)
        {
            this.rootPathHighlighter = new RootPathHighlighter<T>(this);
            // Keeps the view model's origin navigator (count and position) in step with the origin nodes.
            new GraphOriginNavigator<T>(this, viewModel.OriginNavigator);
            // The view hands its themed appearance on to the presenter through the view model.
            viewModel.AppearanceProvider = this.AppearanceProvider;
            viewModel.UndoExpandCommand = new DevExpress.Mvvm.DelegateCommand(this.UndoExpand, () => this.CanUndoExpand);
            viewModel.RedoExpandCommand = new DevExpress.Mvvm.DelegateCommand(this.RedoExpand, () => this.CanRedoExpand);
            viewModel.ClearHighlightCommand = new DevExpress.Mvvm.DelegateCommand(this.ClearHighLights, () => this.rootPathHighlighter.HasHighLight);
            viewModel.ResetLayoutCommand = new DevExpress.Mvvm.DelegateCommand(this.ResetCollapsedNodes);
            viewModel.RefreshLayoutCommand = new DevExpress.Mvvm.DelegateCommand(
                () => this.PerformLayout(GraphAnimation.All, this.FindStableNode(this.VisualGraph, null, this.FullSelection), null),
                () => this.VisualGraph != null && this.AllowLayout);
            // Aligning groups the highlighted root paths and centers the view on them.
            viewModel.AlignPathCommand = new DevExpress.Mvvm.DelegateCommand(() => this.rootPathHighlighter.GroupRootPaths(null, null), () => this.rootPathHighlighter.HasHighLight);
            viewModel.ExpandHighlightedCommand = new DevExpress.Mvvm.DelegateCommand(
                () => this.ExpandNodes(this.rootPathHighlighter.RootPathsGraph?.Nodes, false), () => this.rootPathHighlighter.HasHighLight);
            viewModel.LayerButtonClick = new DevExpress.Mvvm.DelegateCommand<LayerButtonArgs>(args => this.NavigateLayer(args.LayerIndex, args.Direction));

            viewModel.MagnifierCommandData = CreateOption(() => this.ToggleMagnifier(MagnifierStyle.MagnifyingGlass), () => this.IsMagnifierShown(MagnifierStyle.MagnifyingGlass));
            viewModel.BalloonMagnifierCommandData = CreateOption(() => this.ToggleMagnifier(MagnifierStyle.Balloon), () => this.IsMagnifierShown(MagnifierStyle.Balloon));
            viewModel.HeldInstancesCommandData = CreateOption(() => this.Settings.IncludeGraphContents ^= GraphElementType.Held, () => (this.Settings.IncludeGraphContents & GraphElementType.Held) != 0);
            viewModel.ReachableInstancesCommandData = CreateOption(() => this.Settings.IncludeGraphContents ^= GraphElementType.Reachable, () => (this.Settings.IncludeGraphContents & GraphElementType.Reachable) != 0);
            viewModel.ReferrerInstancesCommandData = CreateOption(() => this.Settings.IncludeGraphContents ^= GraphElementType.Referrer, () => (this.Settings.IncludeGraphContents & GraphElementType.Referrer) != 0);
            viewModel.NoFieldNamesCommandData = CreateOption(() => this.Settings.IncludeFieldNames = GraphFieldNames.None, () => this.Settings.IncludeFieldNames == GraphFieldNames.None);
            viewModel.NodeFieldNamesCommandData = CreateOption(() => this.Settings.IncludeFieldNames = GraphFieldNames.InNode, () => this.Settings.IncludeFieldNames == GraphFieldNames.InNode);
            viewModel.EdgeFieldNamesCommandData = CreateOption(() => this.Settings.IncludeFieldNames = GraphFieldNames.AtEdge, () => this.Settings.IncludeFieldNames == GraphFieldNames.AtEdge);
            viewModel.ReduceEdgesCommandData = CreateOption(() => this.Settings.ReduceGraph = !this.Settings.ReduceGraph, () => this.Settings.ReduceGraph);
            // Level 0 leaves out the non-shortest root paths; int.MaxValue includes all of them.
            viewModel.NonShortestCommands = new[] { 0, 1, 2, 3, 4, 5, int.MaxValue }
                .Select(level => new NonShortestCommandData(level, cmd => this.Settings.IncludeLevel = cmd.Level, cmd => { cmd.IsChecked = this.Settings.IncludeLevel == cmd.Level; return true; }))
                .ToArray();
        }

        /// <summary>
        /// The option's command flips or sets the option; querying the command reads the state
        /// back into IsChecked.
        /// </summary>
        private static CheckCommandData CreateOption(Action execute, Func<bool> isChecked)
        {
            return new CheckCommandData(cmd => execute(), cmd => { cmd.IsChecked = isChecked(); return true; });
        }

        /// <summary>
        /// Setting the origin item retrieves and shows the root graph of the new item; an empty item
        /// clears the graph.
        /// </summary>
        public T OriginItem
        {
            get { return this.originItem; }
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this.originItem, value))
                {
                    this.originItem = value;
                    this.RetrieveOriginGraph();
                }
            }
        }

        /// <summary>
        /// Retrieves and shows the root graph of the origin anew, from the first collapsed level.
        /// </summary>
        protected void RetrieveOriginGraph()
        {
            this.navigationLayer = -1;
            this.undoLevels.Clear();
            this.undoIndex = 0;
            this.collapsedLevel = InitialCollapsedHeight;
            this.RetrieveGraph(true);
        }

        public RootGraph<T> FullRootGraph => this.fullRootGraph;

        public CollapsedRootGraph<T> CollapsedRootGraph => this.collapsedRootGraph;

        internal RootPathHighlighter<T> RootPathHighlighter => this.rootPathHighlighter;

        public bool CanUndoExpand => this.undoIndex > 0;

        public bool CanRedoExpand => this.undoIndex < this.undoLevels.Count;

        public override IVisualGraphAppearanceProvider AppearanceProvider => (IVisualGraphAppearanceProvider)this;

        /// <summary>
        /// The presenter's interactors (panning, element panels and magnifier) move with the canvas
        /// that the view hands on.
        /// </summary>
        protected override void OnCanvasChanged(AnimatedCanvas canvas, AnimatedCanvas oldCanvas)
        {
            if (oldCanvas != null)
            {
                foreach (ICanvasInteractor interactor in this.interactors)
                    oldCanvas.RemoveInteractor(interactor);
            }

            if (canvas != null)
            {
                if (this.interactors == null)
                {
                    this.interactors = new ICanvasInteractor[]
                    {
                        new GraphElementInteractor<T>(this, this.ElementPanel),
                        this.magnifier = new MagnifierInteractor(this, new MagnifierSettings()),
                        new PanInteractor(),
                    };
                }

                foreach (ICanvasInteractor interactor in this.interactors)
                    canvas.AddInteractor(interactor);
            }
        }

        private bool IsMagnifierShown(MagnifierStyle style)
        {
            return this.Canvas != null && this.Canvas.GetInteractors().Contains(this.magnifier) && this.magnifier.MagnifierStyle == style;
        }

        /// <summary>
        /// Choosing the shown magnifier hides it; choosing the other style, or a hidden magnifier,
        /// shows the magnifier in that style.
        /// </summary>
        private void ToggleMagnifier(MagnifierStyle style)
        {
            if (this.Canvas == null)
            {
                return;
            }

            bool shown = this.Canvas.GetInteractors().Contains(this.magnifier);
            if (shown && this.magnifier.MagnifierStyle == style)
            {
                this.Canvas.RemoveInteractor(this.magnifier);
            }
            else
            {
                this.magnifier.MagnifierStyle = style;
                if (!shown)
                {
                    this.Canvas.AddInteractor(this.magnifier);
                }
            }
        }

        /// <summary>
        /// Other included roots need a new root graph; another level or other contents only a new
        /// collapsed graph.
        /// </summary>
        protected override void OnSettingsChanged(PropertyChangedEventArgs e)
        {
            if (this.fullRootGraph == null)
            {
                return;
            }

            if (e.PropertyName == nameof(InstanceGraphSettings.IncludedRoots))
            {
                this.RetrieveGraph(true);
            }
            else if (e.PropertyName == nameof(InstanceGraphSettings.IncludeLevel) || e.PropertyName == nameof(InstanceGraphSettings.IncludeGraphContents))
            {
                this.RetrieveGraph(false);
            }
            else if (e.PropertyName == nameof(InstanceGraphSettings.IncludeFieldNames) && this.VisualGraph != null)
            {
                // Only the labels change: the graph is drawn again.
                this.UpdateChanges(GraphAnimation.None, null);
            }
        }

        /// <summary>
        /// The highlighter draws the highlight that it keeps for the shown visual graph.
        /// </summary>
        protected override void OnVisualGraphChanged()
        {
            if (this.VisualGraph != null)
            {
                this.rootPathHighlighter.VisualGraphChanged();
            }
        }

        protected abstract bool IsEmptyItem(T item);

        /// <summary>
        /// Builds the full root graph of the origin item (on a worker thread).
        /// </summary>
        protected abstract RootGraph<T> CreateRootGraph(T originItem, OpInfoToken opInfo);

        /// <summary>
        /// Collapses the full root graph, so that the parts of the root paths farther than
        /// <paramref name="level"/> from the origin are combined.
        /// </summary>
        protected abstract CollapsedRootGraph<T> CreateCollapsedGraph(RootGraph<T> rootGraph, int level);

        /// <summary>
        /// Returns the size of the visual node that shows <paramref name="node"/>.
        /// </summary>
        protected virtual SizeD GetNodeSize(GraphNode<T> node)
        {
            return MinNodeSize;
        }

        public bool IsSelected(GraphNode<T> node)
        {
            return node != null && this.FullSelection.IsSelected(node.Id);
        }

        /// <summary>
        /// A node is included when the shown collapsed graph has a node for it, itself or the
        /// collapsed node that holds it.
        /// </summary>
        public bool IsNodeIncluded(GraphNode<T> node)
        {
            return this.collapsedRootGraph?.GetCollapsedGraphNode(node) != null;
        }

        public VisualNode GetVisualNode(GraphNode<T> node, bool strictIds)
        {
            return GetVisualNode(this.VisualGraph, node, strictIds);
        }

        /// <summary>
        /// Returns the visual node of <paramref name="node"/>; unless <paramref name="strictIds"/> is set,
        /// a node without a visual node of its own is looked up by the node data it holds.
        /// </summary>
        public static VisualNode GetVisualNode(VisualGraph visualGraph, GraphNode<T> node, bool strictIds)
        {
            if (visualGraph == null || node == null)
            {
                return null;
            }

            VisualNode visualNode = visualGraph.GetVisualNode(node.Id);
            if (visualNode == null && !strictIds)
            {
                visualNode = visualGraph.Nodes.FirstOrDefault(vn => (vn.Data as GraphNode<T>)?.NodeKey?.Equals(node.NodeKey) == true);
            }
            return visualNode;
        }

        public static VisualNode GetVisualNode(VisualGraph visualGraph, GraphNodeId nodeId, bool strictIds)
        {
            return visualGraph?.GetVisualNode(nodeId);
        }

        /// <summary>
        /// The node that should keep its place in a new layout: the first selected node that has a
        /// visual node, else the origin node.
        /// </summary>
        internal VisualNode FindStableNode(VisualGraph visualGraph, VisualGraphChanges graphChanges, GraphSelection selection)
        {
            if (visualGraph == null)
            {
                return null;
            }

            if (selection != null)
            {
                foreach (GraphNodeId nodeId in selection.Primary)
                {
                    VisualNode selectedNode = visualGraph.GetVisualNode(nodeId);
                    if (selectedNode != null && (graphChanges == null || !graphChanges.FadeOutNodes.Contains(selectedNode)))
                    {
                        return selectedNode;
                    }
                }
            }

            var origin = this.collapsedRootGraph?.OriginItem;
            return origin != null ? visualGraph.GetVisualNode(origin.Id) : null;
        }

        public void SetVisibleSelection(GraphSelection selection)
        {
            this.FullSelection = selection;
            this.UpdateLayoutTransform(this.GetAnimationDuration(this.ChangesAnimationDuration));
        }

        public void SetVisibleSelection(GraphNode<T>[] nodes, GraphNode<T>[] secondaryNodes, BoundsAlignment alignment)
        {
            this.SetVisibleSelection(new GraphSelection(
                nodes?.Select(n => n.Id) ?? Enumerable.Empty<GraphNodeId>(),
                secondaryNodes?.Select(n => n.Id) ?? Enumerable.Empty<GraphNodeId>(),
                alignment));
        }

        /// <summary>
        /// The bounds of the selected nodes (where <paramref name="finalLayout"/> puts them, when
        /// given) are scrolled into view; null when no selected node is shown.
        /// </summary>
        protected override VisibleBounds GetWantedVisibleBounds(VisualGraphLayout finalLayout)
        {
            GraphSelection selection = this.FullSelection;
            RectangleD bounds = RectangleD.Empty;
            foreach (GraphNodeId nodeId in selection.Primary)
            {
                VisualNode node = this.VisualGraph?.GetVisualNode(nodeId);
                if (node != null)
                    bounds.Union(finalLayout?.GetNodeBounds(node) ?? node.Bounds);
            }
            return bounds.IsEmpty ? null : new VisibleBounds(bounds, selection.Alignment);
        }

        public void ClearHighLights()
        {
            this.rootPathHighlighter.RemoveHighLights();
        }

        public void ResetCollapsedNodes()
        {
            this.SetCollapsedLevel(InitialCollapsedHeight, true);
        }

        /// <summary>
        /// Expands the collapsed graph so that the given nodes are shown by themselves: the collapsed
        /// height is raised past the deepest of them (or set back to the initial height when
        /// <paramref name="collapseExpandedNodes"/> is set).
        /// </summary>
        public void ExpandNodes(ICollection<GraphNode<T>> expandedNodes, bool collapseExpandedNodes)
        {
            if (expandedNodes == null || expandedNodes.Count == 0)
            {
                return;
            }

            int level = collapseExpandedNodes
                ? InitialCollapsedHeight
                : Math.Max(this.collapsedLevel, expandedNodes.Max(n => n.ShortestDistance) + 1);
            this.SetCollapsedLevel(level, true);
        }

        public void UndoExpand()
        {
            if (this.CanUndoExpand)
            {
                this.undoIndex--;
                int level = this.undoLevels[this.undoIndex];
                this.undoLevels[this.undoIndex] = this.collapsedLevel;
                this.SetCollapsedLevel(level, false);
            }
        }

        public void RedoExpand()
        {
            if (this.CanRedoExpand)
            {
                int level = this.undoLevels[this.undoIndex];
                this.undoLevels[this.undoIndex] = this.collapsedLevel;
                this.undoIndex++;
                this.SetCollapsedLevel(level, false);
            }
        }

        /// <summary>
        /// Highlights the root paths of the sub graph that <paramref name="getPathGraph"/> returns; the
        /// <paramref name="fixedLayers"/> keep their node order when the paths are grouped.
        /// </summary>
        public AsyncOp HighLightRootPathAsync(Func<OpInfoToken, SubRootGraph<T>> getPathGraph, GraphNode<T> stableItem = null, bool[] fixedLayers = null)
        {
            return this.ExecuteInteractiveTask(async opInfo =>
            {
                SubRootGraph<T> pathGraph = await Task.Run(() => getPathGraph(opInfo));
                opInfo.CheckCancelled();
                this.BeginModify(false);
                try
                {
                    await this.rootPathHighlighter.GroupAndHighlightRootPaths(pathGraph, stableItem, fixedLayers, opInfo);
                }
                finally
                {
                    this.EndModify();
                }
            });
        }

        /// <summary>
        /// Each layer of more than one node gets a pair of buttons at the height of its nodes.
        /// </summary>
        protected override void OnLayoutChanged(EventArgs e)
        {
            base.OnLayoutChanged(e);
            this.UpdateLayerButtons();
        }

        private void UpdateLayerButtons()
        {
            var states = new List<NavigationButtonState>();
            NodeLayer[] layers = this.VisualGraph != null ? this.GetNodeLayers(this.VisualGraph) : new NodeLayer[0];
            for (int layer = 0; layer < layers.Length; layer++)
            {
                VisualNode[] nodes = this.GetOrderedNodes(layers[layer]);
                if (nodes.Length > 1)
                {
                    int index = layer == this.navigationLayer ? this.navigationIndex : -1;
                    RectangleD bounds = this.GetTargetNodeBounds(nodes[0]) ?? nodes[0].Bounds;
                    states.Add(new NavigationButtonState(layer, bounds.CenterPoint.Y, index != 0, index < nodes.Length - 1));
                }
            }
            this.ViewModel.LayerButtonState = states.ToArray();
        }

        private VisualNode[] GetOrderedNodes(NodeLayer layer)
        {
            return layer.Nodes.OrderBy(n => (this.GetTargetNodeBounds(n) ?? n.Bounds).X).ToArray();
        }

        /// <summary>
        /// Steps to the node left or right of the last one navigated to in the layer (a first step
        /// starts at the layer's far end) and highlights the root paths through it, keeping the
        /// layer's node order.
        /// </summary>
        private void NavigateLayer(int layer, LayerButtonDirection direction)
        {
            NodeLayer[] layers = this.VisualGraph != null ? this.GetNodeLayers(this.VisualGraph) : new NodeLayer[0];
            VisualNode[] nodes = layer < layers.Length ? this.GetOrderedNodes(layers[layer]) : new VisualNode[0];
            int step = direction == LayerButtonDirection.Left ? -1 : 1;
            int index = layer == this.navigationLayer ? this.navigationIndex + step : (step < 0 ? nodes.Length - 1 : 0);
            RootGraph<T> fullGraph = this.fullRootGraph;
            if (index < 0 || index >= nodes.Length || !(nodes[index].Data is GraphNode<T> node) || fullGraph == null)
                return;

            this.navigationLayer = layer;
            this.navigationIndex = index;
            var fixedLayers = new bool[layers.Length];
            fixedLayers[layer] = true;
            this.HighLightRootPathAsync(opInfo => fullGraph.GetRootPathInstances(fullGraph.GetMatchingNode(node)), node, fixedLayers);
            this.UpdateLayerButtons();
        }

        private void SetCollapsedLevel(int level, bool addUndo)
        {
            if (level == this.collapsedLevel || this.fullRootGraph == null)
            {
                return;
            }

            if (addUndo)
            {
                this.undoLevels.RemoveRange(this.undoIndex, this.undoLevels.Count - this.undoIndex);
                this.undoLevels.Add(this.collapsedLevel);
                this.undoIndex = this.undoLevels.Count;
            }

            this.collapsedLevel = level;
            this.RetrieveGraph(false);
        }

        /// <summary>
        /// Retrieves the root graph of the origin item (unless only the collapsing changed), collapses
        /// it, and builds and lays out its visual graph.
        /// </summary>
        private void RetrieveGraph(bool newRootGraph)
        {
            T item = this.originItem;
            if (this.IsEmptyItem(item))
            {
                // A graph still being built for the previous origin is not shown.
                this.CancelLayout();
                this.fullRootGraph = null;
                this.collapsedRootGraph = null;
                this.VisualGraph = null;
                this.FullSelection = GraphSelection.Empty;
                return;
            }

            int level = this.collapsedLevel;
            RootGraph<T> rootGraph = newRootGraph ? null : this.fullRootGraph;
            this.ExecuteLayoutTask(true, async opInfo =>
            {
                if (rootGraph == null)
                {
                    rootGraph = await Task.Run(() => this.CreateRootGraph(item, opInfo));
                    opInfo.CheckCancelled();
                    this.fullRootGraph = rootGraph;
                    this.RootGraphRetrieved?.Invoke(this, new RootGraphEventArgs<T>(rootGraph));
                }

                CollapsedRootGraph<T> collapsedGraph = await Task.Run(() => this.CreateCollapsedGraph(rootGraph, level));
                opInfo.CheckCancelled();

                var graphChanges = new VisualGraphChanges();
                VisualGraph visualGraph = this.BuildVisualGraph(collapsedGraph, graphChanges);
                if (!newRootGraph)
                {
                    // The highlighted root paths of the same root graph carry over to the rebuilt graph.
                    await this.rootPathHighlighter.UpdateStateAsync(visualGraph, graphChanges, opInfo);
                }
                this.collapsedRootGraph = collapsedGraph;

                VisualNode originNode = collapsedGraph.OriginItem != null ? visualGraph.GetVisualNode(collapsedGraph.OriginItem.Id) : null;
                GraphSelection selection = originNode != null
                    ? new GraphSelection(new[] { collapsedGraph.OriginItem.Id }, BoundsAlignment.TopCenter)
                    : GraphSelection.Empty;
                await this.PerformLayoutAsync(visualGraph, originNode, GraphAnimation.All, graphChanges, null, null, selection, opInfo);

                this.GraphContentsChanged?.Invoke(this, new GraphContentsEventArgs(rootGraph.Contents));
            });
        }

        /// <summary>
        /// Adds a visual node for each node of the collapsed graph and a visual edge for each of its
        /// references.
        /// </summary>
        private VisualGraph BuildVisualGraph(CollapsedRootGraph<T> collapsedGraph, VisualGraphChanges graphChanges)
        {
            VisualGraph visualGraph = this.CreateVisualGraph(collapsedGraph);
            foreach (GraphNode<T> node in collapsedGraph.AllNodes)
            {
                VisualNode visualNode = visualGraph.AddVisualNode(node.Id, node, null, this.GetNodeSize(node));
                graphChanges.FadeInNodes.Add(visualNode);
            }

            foreach (GraphNode<T> node in collapsedGraph.AllNodes)
            {
                VisualNode toNode = visualGraph.GetVisualNode(node.Id);
                foreach (GraphEdge<T> edge in collapsedGraph.GetReferrers(node))
                {
                    VisualNode fromNode = visualGraph.GetVisualNode(edge.FromNode.Id);
                    if (fromNode != null && toNode != null && visualGraph.GetVisualEdge(fromNode, toNode) == null)
                    {
                        graphChanges.FadeInEdges.Add(visualGraph.AddVisualEdge(fromNode, toNode, edge.Data, SizeD.Empty));
                    }
                }
            }
            return visualGraph;
        }

        /// <summary>
        /// One layer per shortest distance from the origin, the origin's layer first.
        /// </summary>
        protected override NodeLayer[] GetNodeLayers(VisualGraph visualGraph)
        {
            return visualGraph.Nodes
                .GroupBy(vn => (vn.Data as GraphNode<T>)?.ShortestDistance ?? 0)
                .OrderBy(g => g.Key)
                .Select(g => new NodeLayer(g.ToList()))
                .ToArray();
        }

        protected override ICollection<VisualNode> GetTopVisualOriginNodes()
        {
            VisualNode originNode = this.VisualOriginNode;
            return originNode != null ? new[] { originNode } : new VisualNode[0];
        }

        protected override VisualNode VisualOriginNode
        {
            get
            {
                var origin = this.collapsedRootGraph?.OriginItem;
                return origin != null ? this.VisualGraph?.GetVisualNode(origin.Id) : null;
            }
        }
    }
}
