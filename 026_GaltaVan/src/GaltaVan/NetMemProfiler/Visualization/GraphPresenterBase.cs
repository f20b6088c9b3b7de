/*
 * Presents an instance graph on a main canvas and an overview canvas, turning computed layouts
 * into rendered or animated views. Layout work runs as async ops started through ExecuteLayoutTask
 * or ExecuteInteractiveTask, and a finished layout goes through FinishLayout. FinishLayout either
 * applies the layout at once or keeps it in pendingLayout until the completion callback of
 * AnimateGraphs calls AnimationEnded. BeginModify and EndModify form a nesting counter around
 * every render and animation, and while it is raised the main container's resize handler leaves
 * the view alone. Until the user zooms or scrolls, the viewport origin is recomputed from the top
 * origin nodes; after that only visible bounds are validated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Visualization.ViewModels;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class GraphPresenterBase : DetailsPresenterBase
    {
        /// <summary>
        /// Registered command provider types, shared by every presenter instance;
        /// CreateElementCommandProviders builds a fresh instance of each type on every call.
        /// </summary>
        private static readonly HashSet<Type> CmdProviderTypes = new HashSet<Type>();
        /// <summary>
        /// Registered element panel factory types, shared across all instances and instantiated on
        /// demand by CreateElementPanelFactories.
        /// </summary>
        private static readonly HashSet<Type> FactoryTypes = new HashSet<Type>();
        private static readonly StopwatchEx IncLayoutSw = new StopwatchEx("PerformIncrementalLayout");
        private static readonly Logger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.Visualization.GraphPresenterBase");
        /// <summary>
        /// Elements whose appearance must be refreshed, each with its animation duration;
        /// animationController_AnimationStarting pushes every entry to both renderers and then
        /// clears the dictionary, so queuing an element twice keeps only the last duration.
        /// </summary>
        private readonly Dictionary<VisualGraphElement, TimeSpan> modifiedElements = new Dictionary<VisualGraphElement, TimeSpan>();
        private readonly IVisualGraphProvider graphProvider;
        private readonly ProgressPresenter interactiveProgressPresenter;
        private readonly GraphRenderer overviewRenderer;
        private readonly ProgressPresenter progressPresenter;
        private readonly GraphRenderer renderer;
        /// <summary>
        /// Both renderers in one array, so appearance changes can be applied to the main and
        /// overview views in a single loop.
        /// </summary>
        private readonly GraphRenderer[] renderers;
        private readonly DualGraphViewModel viewModel;
        private AnimationController animationController;
        private AnimatedCanvas canvas;
        private VisualGroup contentsGroup;
        private bool graphUserModified;
        private AsyncOp interactiveAsyncOp;
        private AsyncOp layoutOp;
        /// <summary>
        /// Nesting depth of BeginModify/EndModify; interactors are only told about the outermost
        /// begin and end.
        /// </summary>
        private int modifyCount;
        private AnimatedCanvas overviewCanvas;
        /// <summary>
        /// Layout that has been computed but not yet written into the graph model while an
        /// animation runs toward it; when non-null, node positions in the model are still the old
        /// ones, so target positions must be read from here.
        /// </summary>
        private VisualGraphLayout pendingLayout;
        /// <summary>
        /// Stored frozen so the shared default cannot be mutated after handing it out.
        /// </summary>
        private GraphPresenterAppearance defaultAppearance = (GraphPresenterAppearance)new GraphPresenterAppearance().Freeze();
        private Color nodeSecondarySelectionColor = Color.FromArgb(191, 205, 255);
        private double nodeSecondarySelectionWidth = 3.0;
        private Color nodeSelectionColor = Color.FromArgb(51, 153, 255);
        private double nodeSelectionWidth = 3.0;
        /// <summary>
        /// Level of detail currently used by the overview renderer; it is recalculated from the
        /// overview zoom whenever the overview transform is updated.
        /// </summary>
        private GraphDetails overviewDetails = GraphDetails.All;
        /// <summary>
        /// Cache for GetNodeLayers(); null means it must be recomputed, which the VisualGraph
        /// setter forces.
        /// </summary>
        private NodeLayer[] nodeLayers = ArrayUtilities<NodeLayer>.Empty;
        private GraphSelection selection = new GraphSelection();
        private InstanceGraphSettings settings;
        private VisualGraph visualGraph;

        /// <summary>
        /// Creates the renderers before the Settings assignment and RetrieveViewModelProperties,
        /// because the latter assigns the renderers' canvases. The renderers array is built
        /// afterwards from the same two instances.
        /// </summary>
        internal GraphPresenterBase(
            ProfilerMainPresenter mainPresenter,
            DualGraphViewModel viewModel)
            : base(mainPresenter, viewModel)
        {
            this.viewModel = viewModel;
            // Any view model property change, whatever its name, re-reads the canvases through
            // RetrieveViewModelProperties.
            this.viewModel.PropertyChanged += this.viewModel_PropertyChanged;

            this.graphProvider = new YFilesGraphProvider();
            this.renderer = new GraphRenderer(this.AppearanceProvider);
            this.overviewRenderer = new GraphRenderer(this.AppearanceProvider);

            // Starts with a settings object so Settings is non-null and the setter subscribes to
            // it and pushes it into the view model.
            this.Settings = new InstanceGraphSettings(null);

            this.RetrieveViewModelProperties();

            this.renderers = new GraphRenderer[] { this.renderer, this.overviewRenderer };

            // The main presenter shows non-cancellable layout work; the interactive one shows
            // cancellable operations (see ExecuteLayoutTask).
            this.progressPresenter = new ProgressPresenter(viewModel.Progress, true);
            this.interactiveProgressPresenter = new ProgressPresenter(viewModel.InteractiveProgress, true);
            // Reads the animation preference once here; PreferencesChanged refreshes it later.
            this.UpdateAnimationEnabled();
        }

        /// <summary>
        /// Raised after FullSelection changes, following OnSelectedNodesChanged.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised only when the modification counter goes from zero to one, not on nested
        /// BeginModify calls.
        /// </summary>
        public event EventHandler GraphModificationStarted;

        /// <summary>
        /// Raised when neither an interactive op nor a layout op remains active.
        /// </summary>
        public event EventHandler InteractiveAsyncOpCompleted;

        /// <summary>
        /// Raised when a new layout becomes pending or is applied, before rendering starts.
        /// </summary>
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Raised when the tracked layout op ends; an op removed by CancelLayout never raises it,
        /// since EndLayoutOp no longer matches it.
        /// </summary>
        public event EventHandler LayoutFinished;

        public GraphPresenterAppearance DefaultAppearance
        {
            get { return this.defaultAppearance; }
            set
            {
                if (this.defaultAppearance != value)
                {
                    // A null value is replaced by a new default appearance; subclasses react
                    // through UpdateAppearance.
                    this.defaultAppearance = (GraphPresenterAppearance)(value ?? new GraphPresenterAppearance()).AsFrozen();
                    this.UpdateAppearance();
                }
            }
        }

        public abstract IVisualGraphAppearanceProvider AppearanceProvider { get; }

        protected virtual void UpdateAppearance() {}

        protected virtual void OnCanvasChanged(AnimatedCanvas canvas, AnimatedCanvas oldCanvas) { }

        protected virtual void OnOverviewCanvasChanged(AnimatedCanvas canvas, AnimatedCanvas oldCanvas) { }

        protected virtual void OnAnimationControllerChanged(AnimationController animationController, AnimationController oldAnimationController) { }

        /// <summary>
        /// Syncs the main canvas, overview canvas and animation controller with the view model.
        /// Each is compared by reference, so repeated calls change nothing; when one changes, its
        /// handler moves from the old object to the new one, which keeps a single subscription. The
        /// animation controller is taken from the main canvas, so it is updated after the canvas.
        /// </summary>
        private void RetrieveViewModelProperties()
        {
            var canvas = viewModel.Canvas;
            if (canvas != this.canvas)
            {
                if (this.canvas != null)
                {
                    this.canvas.Container.ContainerBoundsChanged -= this.Container_ContainerBoundsChanged;
                }

                var oldCanvas = this.canvas;
                this.canvas = canvas;
                if (this.canvas != null)
                {
                    this.canvas.Container.ContainerBoundsChanged += this.Container_ContainerBoundsChanged;
                    // Appearance is refreshed only when a canvas is attached, not when it is
                    // removed.
                    this.UpdateAppearance();
                }

                // The renderer gets the canvas even when it is null, so it stops drawing to a
                // canvas the view model no longer holds.
                this.renderer.Canvas = this.canvas;
                OnCanvasChanged(canvas, oldCanvas);
            }

            var overviewCanvas = viewModel.OverviewCanvas;
            if (overviewCanvas != this.overviewCanvas)
            {
                if (this.overviewCanvas != null)
                {
                    this.overviewCanvas.Container.ContainerBoundsChanged -= this.OverviewContainer_ContainerBoundsChanged;
                }

                var oldCanvas = this.overviewCanvas;
                this.overviewCanvas = overviewCanvas;
                if (this.overviewCanvas != null)
                {
                    this.overviewCanvas.Container.ContainerBoundsChanged += this.OverviewContainer_ContainerBoundsChanged;
                }
                this.overviewRenderer.Canvas = this.overviewCanvas;
                OnOverviewCanvasChanged(overviewCanvas, oldCanvas);
            }

            // A null main canvas yields a null controller, which detaches the AnimationStarting
            // handler from the previous one.
            AnimationController animationController = this.canvas?.AnimationController;
            if (animationController != this.animationController)
            {
                if (this.animationController != null)
                {
                    this.animationController.AnimationStarting -= this.animationController_AnimationStarting;
                }

                var oldAnimationController = this.animationController;
                this.animationController = animationController;

                if (this.animationController != null)
                {
                    this.animationController.AnimationStarting += this.animationController_AnimationStarting;
                }

                OnAnimationControllerChanged(animationController, oldAnimationController);
            }
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RetrieveViewModelProperties();
        }

        public virtual bool AllowLayout {
            get {
                // Layout requests are refused while a layout op is tracked; CancelLayout clears
                // it.
                return this.layoutOp == null;
            }
        }

        public AnimationController AnimationController => this.animationController;

        public bool AnimationEnabled { get; private set; }

        public AnimatedCanvas Canvas => this.canvas;

        /// <summary>
        /// Duration for animating graph changes without a new layout; callers pass it through
        /// GetAnimationDuration so it becomes zero when animation is disabled.
        /// </summary>
        public TimeSpan ChangesAnimationDuration => TimeSpan.FromSeconds(0.6);

        public VisualGroup ContentsGroup {
            get { return this.contentsGroup; }
            set
            {
                if (this.contentsGroup != value)
                {
                    this.contentsGroup = value;
                }
            }
        }

        public GraphElementPanelViewModel ElementPanel => this.viewModel.ElementPanel;

        /// <summary>
        /// The base check accepts any non-null graph; FinishLayout and AnimationEnded skip all work
        /// for a graph rejected here.
        /// </summary>
        public virtual bool IsGraphValid(VisualGraph visualGraph)
        {
            return visualGraph != null;
        }

        public bool IsCurrentGraphValid => this.IsGraphValid(this.visualGraph);

        public bool IsModifying => this.modifyCount > 0;

        /// <summary>
        /// Duration for animating toward a new layout, used in place of ChangesAnimationDuration
        /// whenever layout animation is requested.
        /// </summary>
        public TimeSpan LayoutAnimationDuration => TimeSpan.FromSeconds(0.8);

        public Color NodeSecondarySelectionColor
        {
            get { return this.nodeSecondarySelectionColor; }
            set { this.nodeSecondarySelectionColor = value; }
        }

        public double NodeSecondarySelectionWidth
        {
            get { return this.nodeSecondarySelectionWidth; }
            set { this.nodeSecondarySelectionWidth = value; }
        }

        public Color NodeSelectionColor
        {
            get { return this.nodeSelectionColor; }
            set { this.nodeSelectionColor = value; }
        }

        public double NodeSelectionWidth
        {
            get { return this.nodeSelectionWidth; }
            set { this.nodeSelectionWidth = value; }
        }

        public AnimatedCanvas OverviewCanvas => this.overviewCanvas;

        public GraphRenderer OverviewRenderer => this.overviewRenderer;

        public GraphRenderer Renderer => this.renderer;

        public InstanceGraphSettings Settings
        {
            get { return this.settings; }
            // Moves the PropertyChanged subscription to the new object, mirrors the value into the
            // view model and then notifies subclasses with a null property name, meaning every
            // setting may have changed.
            set
            {
                if (this.settings != value)
                {
                    if (this.settings != null)
                    {
                        this.settings.PropertyChanged -= this.settings_PropertyChanged;
                    }

                    this.settings = value;
                    this.viewModel.Settings = value;

                    if (settings != null)
                    {
                        this.settings.PropertyChanged += this.settings_PropertyChanged;
                    }

                    this.OnSettingsChanged(new PropertyChangedEventArgs(null));
                }
            }
        }

        public DualGraphViewModel ViewModel => this.viewModel;

        public VisualGraph VisualGraph
        {
            get { return this.visualGraph; }
            internal set
            {
                // A new graph drops the cached node layers so the next GetNodeLayers() recomputes
                // them for this graph.
                if (this.visualGraph != value)
                {
                    this.visualGraph = value;
                    this.nodeLayers = null;
                    this.OnVisualGraphChanged();
                }
            }
        }

        protected virtual void OnVisualGraphChanged() { }

        internal ProgressPresenter InteractiveProgressPresenter => this.interactiveProgressPresenter;

        internal ProgressPresenter ProgressPresenter => this.progressPresenter;

        internal GraphSelection FullSelection
        {
            get { return this.selection; }
            // Null is stored as GraphSelection.Empty. The changed nodes are computed against the
            // old selection before it is replaced, so subclasses can update both newly selected
            // and deselected nodes before SelectionChanged is raised.
            set
            {
                GraphSelection newSelection = value ?? GraphSelection.Empty;
                if (newSelection != this.selection)
                {
                    var changedNodes = this.selection.GetChangedNodes(newSelection);
                    this.selection = newSelection;
                    this.OnSelectedNodesChanged(changedNodes);
                    this.OnSelectionChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnSelectionChanged(EventArgs eventArgs) {
            this.SelectionChanged?.Invoke(this, eventArgs);
        }

        protected virtual void OnSelectedNodesChanged(HashSet<GraphNodeId> changedNodes) { }

        /// <summary>
        /// Gets a value indicating whether the user has modified the graph, by for
        /// example zooming or scrolling. If the graph hasn't been modified by the user
        /// all automatic operation will revert to a default behavior, for example reset
        /// origin when the window is resized.
        /// </summary>
        protected bool IsGraphUserModified => this.graphUserModified;

        /// <summary>
        /// True from ExecuteLayoutTask until EndLayoutOp or CancelLayout clears the op.
        /// </summary>
        protected bool PerformingLayout => this.layoutOp != null;

        /// <summary>
        /// Records a type whose parameterless constructor CreateElementCommandProviders will
        /// invoke. The constructor is checked here so that the later call cannot fail for lack of
        /// it; registering a type twice has no effect because the set ignores duplicates.
        /// </summary>
        public static void RegisterGraphElementCommandProvider(Type factoryType)
        {
            ArgumentChecker.NotNull(factoryType, nameof(factoryType));

            if (factoryType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new ArgumentException($"Type has no default constructor", nameof(factoryType));
            }

            CmdProviderTypes.Add(factoryType);
        }

        /// <summary>
        /// Same contract as RegisterGraphElementCommandProvider, for panel factories created by
        /// CreateElementPanelFactories.
        /// </summary>
        public static void RegisterGraphElementPanelFactory(Type factoryType)
        {
            ArgumentChecker.NotNull(factoryType, nameof(factoryType));

            if (factoryType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new ArgumentException($"Type has no default constructor", nameof(factoryType));
            }

            FactoryTypes.Add(factoryType);
        }

        /// <summary>
        /// Opens a modification that must be closed by exactly one EndModify. A user-initiated
        /// begin sets the sticky user-modified flag, which only ClearUserModified resets; after
        /// that, resize and layout handlers keep the user's view instead of resetting the origin.
        /// Two nested begins raise the count to 2 but notify interactors and raise
        /// GraphModificationStarted only once.
        /// </summary>
        public void BeginModify(bool userInitiated)
        {
            this.modifyCount++;
            if (userInitiated)
            {
                this.graphUserModified = true;
            }

            if (this.modifyCount == 1)
            {
                if (this.canvas != null)
                {
                    foreach (ICanvasInteractor interactor in this.canvas.GetInteractors())
                    {
                        if (interactor is GraphInteractor graphInteractor)
                        {
                            graphInteractor.BeginModifyGraph();
                        }
                    }
                }

                this.OnGraphModificationStarted(EventArgs.Empty);
            }
        }

        public void BeginModify() {
            this.BeginModify(false);
        }

        /// <summary>
        /// Moves the view so the group's horizontal center is in the middle of the target visible
        /// bounds, using the pending layout's bounds when an animation is heading there. Vertically
        /// it moves only to keep stableNode at least one margin height from the edge. With visible
        /// top 0, bottom 500 and margin 20, a node bottom of 490 leaves 10, so deltaY is 10; a node
        /// top of 5 gives deltaY of -15. Zoom is kept. A group with no bounds leaves the view
        /// unchanged.
        /// </summary>
        public void CenterGroup(VisualGroup group, VisualNode stableNode, TimeSpan animationDuration)
        {
            RectangleD? groupBounds;
            if (this.pendingLayout != null)
            {
                groupBounds = this.pendingLayout.GetGroupBounds(group);
            }
            else
            {
                groupBounds = group.Bounds;
            }

            if( groupBounds != null)
            {
                var canvas = this.Canvas;
                var boundsCenter = groupBounds.Value.CenterPoint;
                var targetVisibleBounds = canvas.TargetVisibleBounds;
                var visibleCenter = targetVisibleBounds.CenterPoint;
                double deltaX = boundsCenter.X - visibleCenter.X;

                double deltaY = 0;
                if (stableNode != null)
                {
                    var nodeBounds = stableNode.Bounds;
                    if (this.pendingLayout != null)
                    {
                        // A node missing from the pending layout falls back to its current bounds.
                        RectangleD? targetNodeBounds = this.pendingLayout.GetNodeBounds(stableNode);
                        nodeBounds = targetNodeBounds ?? nodeBounds;
                    }
                    var distanceToBottom = targetVisibleBounds.Bottom - nodeBounds.Bottom;
                    if (distanceToBottom < this.canvas.Margins.Height)
                    {
                        deltaY = this.canvas.Margins.Height - distanceToBottom;
                    }
                    else
                    {
                        var distanceToTop = nodeBounds.Top - targetVisibleBounds.Top;
                        if (distanceToTop < this.canvas.Margins.Height)
                        {
                            deltaY = distanceToTop - this.canvas.Margins.Height;
                        }
                    }
                }

                var newOrigin = new PointD(canvas.Origin.X + deltaX, canvas.Origin.Y + deltaY);
                Canvas.SetTransform(Canvas.ZoomFactor, newOrigin, true, animationDuration );
            }
        }

        /// <summary>
        /// Creates a new provider of every registered type per call and binds it to this presenter,
        /// so each presenter owns its own provider instances. The order follows the set's
        /// enumeration, which is not defined.
        /// </summary>
        public IGraphElementCommandProvider[] CreateElementCommandProviders()
        {
            List<IGraphElementCommandProvider> commandProviders = new List<IGraphElementCommandProvider>();
            foreach (var providerType in CmdProviderTypes)
            {
                IGraphElementCommandProvider provider = (IGraphElementCommandProvider)providerType.GetConstructor(Type.EmptyTypes).Invoke(null);
                provider.GraphPresenter = this;
                commandProviders.Add(provider);
            }
            return commandProviders.ToArray();
        }

        /// <summary>
        /// Same pattern as CreateElementCommandProviders: new factory instances per call, each
        /// bound to this presenter.
        /// </summary>
        public IGraphElementPanelFactory[] CreateElementPanelFactories()
        {
            var factories = new List<IGraphElementPanelFactory>();
            foreach (var factoryType in FactoryTypes)
            {
                var factory = (IGraphElementPanelFactory)factoryType.GetConstructor(Type.EmptyTypes).Invoke(null);
                factory.GraphPresenter = this;
                factories.Add(factory);
            }
            return factories.ToArray();
        }

        public VisualGraph CreateVisualGraph(object data)
        {
            return this.graphProvider.CreateVisualGraph(data);
        }

        /// <summary>
        /// Detaches the main container's resize handler. Assigning a fresh settings object makes
        /// the Settings setter unsubscribe from the current one.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.canvas != null)
            {
                this.canvas.Container.ContainerBoundsChanged -= this.Container_ContainerBoundsChanged;
            }

            this.Settings = new InstanceGraphSettings(null);
        }

        /// <summary>
        /// Closes one BeginModify. Only when the count returns to zero are graph interactors told
        /// that modification ended; no event is raised here.
        /// </summary>
        public void EndModify()
        {
            modifyCount--;

            if (modifyCount == 0 && this.canvas != null)
            {
                foreach (ICanvasInteractor interactor in this.canvas.GetInteractors())
                {
                    if (interactor is GraphInteractor graphInteractor)
                    {
                        graphInteractor.EndModifyGraph();
                    }
                }
            }
        }

        /// <summary>
        /// Collapses any duration to zero when animation is disabled by preference, so callers can
        /// always ask for their default duration.
        /// </summary>
        public TimeSpan GetAnimationDuration(TimeSpan defaultDuration)
        {
            if (this.AnimationEnabled)
            {
                return defaultDuration;
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Only nodes have container bounds here: node bounds are converted to magnified canvas
        /// coordinates and then to container coordinates. Any other element yields
        /// RectangleD.Empty.
        /// </summary>
        public RectangleD GetElementContainerBounds(VisualGraphElement graphElement)
        {
            RectangleD? bounds = null;
            if (graphElement is VisualNode node)
            {
                bounds = this.Canvas.ToMagnifiedCanvas(node.Bounds);
            }
            
            if (bounds != null)
            {
                return this.Canvas.ToContainer(bounds.Value);
            }
            else
            {
                return RectangleD.Empty;
            }
        }

        /// <summary>
        /// Bounds as the renderer currently holds them, as opposed to GetTargetNodeBounds, which
        /// reports where a pending layout will place the node.
        /// </summary>
        public RectangleD? GetNodeBounds(VisualNode node)
        {
            return renderer.GetNodeBounds(node);
        }

        /// <summary>
        /// While a layout is pending, the model's bounds are outdated, so the pending layout is
        /// consulted; it may return null for a node it does not contain.
        /// </summary>
        public RectangleD? GetTargetNodeBounds(VisualNode node)
        {
            if (this.pendingLayout != null)
            {
                return this.pendingLayout.GetNodeBounds(node);
            }
            else
            {
                return node.Bounds;
            }
        }

        /// <summary>
        /// Bounds that the view should keep visible after a layout; the base returns null, meaning
        /// no constraint, and both origin calculation and validation accept null.
        /// </summary>
        protected virtual VisibleBounds GetWantedVisibleBounds(VisualGraphLayout finalLayout)
        {
            return null;
        }

        /// <summary>
        /// Runs a full layout of the current graph as a non-cancellable layout op. The layout call
        /// is awaited synchronously with an empty op token, so it cannot be cancelled from inside,
        /// and the result goes straight to FinishLayout with the current selection.
        /// </summary>
        public void PerformLayout(GraphAnimation animation, VisualNode stableNode, VisualGraphChanges graphChanges, bool[] fixedLayers = null)
        {
            this.ExecuteLayoutTask(
                false,
                opInfo =>
                    {
                        var nodeLayers = this.GetNodeLayers();
                        var layout = this.graphProvider.PerformLayoutAsync(this.VisualGraph, nodeLayers, stableNode,  null, fixedLayers, OpInfoToken.Empty).Result;
                        this.FinishLayout(this.VisualGraph, animation, graphChanges, layout, this.FullSelection);
                        return Task.FromResult(true);
                    });
        }

        /// <summary>
        /// Lays out a given graph and hands the result to FinishLayout with the supplied selection.
        /// The await does not return to the caller's context, so FinishLayout may run on another
        /// thread. CheckCancelled between the two steps keeps a cancelled op from applying its
        /// layout.
        /// </summary>
        internal async Task<VisualGraphLayout> PerformLayoutAsync(VisualGraph visualGraph, VisualNode stableNode, GraphAnimation animation, VisualGraphChanges graphChanges, ICollection<GraphNodeId[]> nodeOrders, bool[] fixedLayers, GraphSelection newSelection, OpInfoToken opInfo)
        {
            var nodeLayers = this.GetNodeLayers(visualGraph);

            VisualGraphLayout layout = await this.graphProvider.PerformLayoutAsync(visualGraph, nodeLayers, stableNode, nodeOrders, fixedLayers, opInfo).ConfigureAwait(false);
            opInfo.CheckCancelled();
            this.FinishLayout(visualGraph, animation, graphChanges, layout, newSelection);
            return layout;
        }

        /// <summary>
        /// Centers the whole graph at the current zoom. When the graph is shorter than the visible
        /// height, it is top-aligned with a 20-unit gap instead. For a graph at (0,100) sized
        /// 400x200 in an 800x600 container at zoom 1, the center is (200,200) and the origin
        /// becomes (-200,-100); since 200 &lt; 600, originY is replaced by 80.
        /// </summary>
        public void ShowAll(bool animate)
        {
            // Bracketed by BeginModify so the container resize handler does not reset the origin
            // in the middle of this change.
            this.BeginModify();
            try
            {
                var containerBounds = this.Canvas.Container.TargetEffectiveContainerBounds;
                var boundingBox = this.canvas.TargetBounds;

                var zoomFactor = this.Canvas.ZoomFactor;

                double graphCenterX = boundingBox.X + boundingBox.Width / 2.0;
                double graphCenterY = boundingBox.Y + boundingBox.Height / 2.0;

                double canvasOriginX = graphCenterX - containerBounds.Width / 2.0 / zoomFactor;
                double canvasOriginY = graphCenterY - containerBounds.Height / 2.0 / zoomFactor;

                if(boundingBox.Height < containerBounds.Height / zoomFactor)
                {
                    canvasOriginY = boundingBox.Y - 20;
                }

                this.canvas.SetTransform(
                    zoomFactor,
                    new PointD(canvasOriginX, canvasOriginY),
                    true,
                    animate ? TimeSpan.FromSeconds(0.5) : TimeSpan.Zero);
            }
            finally
            {
                this.EndModify();
            }
        }

        /// <summary>
        /// Renders graph changes without a new layout (null layout). The modification opened here
        /// stays open until the animation completion callback runs, or closes at once on the
        /// non-animated path, so resize handling stays suppressed while nodes fade.
        /// </summary>
        public void UpdateChanges(GraphAnimation animation, VisualGraphChanges graphChanges)
        {
            this.BeginModify();
            // Stops any running animation first, so its completion does not interleave with this
            // one.
            this.StopAnimation();
            if (this.AnimationEnabled && animation != GraphAnimation.None)
            {
                this.animationController.BeginAnimations();

                this.renderer.AnimateGraph(this.visualGraph, null, graphChanges, GraphDetails.All, this.GetAnimationDuration(this.ChangesAnimationDuration));
                this.overviewRenderer.AnimateGraph(this.visualGraph, null, graphChanges, this.overviewDetails, this.GetAnimationDuration(this.ChangesAnimationDuration));
                this.animationController.EndAnimations(() =>
                    {
                        this.AnimationEnded();
                        this.EndModify();
                    });
            }
            else
            {
                this.renderer.RenderGraph(this.visualGraph, GraphDetails.All);
                this.overviewRenderer.RenderGraph(this.visualGraph, this.overviewDetails);
                this.EndModify();
            }
        }

        /// <summary>
        /// Computes the origin for an unmodified view from the top origin nodes, using their
        /// pending-layout bounds when available. Their average center is placed in the horizontal
        /// middle of the container; vertically the top of the higher of the canvas bounds and the
        /// nodes is placed one margin below the top. For node centers at x 100 and 300, a container
        /// width of 800 and zoom 2, originX is 200 - 200 = 0. Returns false with no nodes, so
        /// callers fall back to validation.
        /// </summary>
        internal bool CalculateOrigin(VisibleBounds wantedVisibleBounds, out PointD origin, out double zoomFactor)
        {
            origin = PointD.Empty;
            zoomFactor = 1;
            var importantNodes = this.GetTopVisualOriginNodes();
            if (importantNodes != null && importantNodes.Count > 0)
            {
                double visualCenterX = 0;
                double visualCenterY = 0;
                double minY = double.MaxValue;
                foreach (var node in importantNodes)
                {
                    RectangleD nodeBounds = node.Bounds;
                    RectangleD? targetBounds = this.GetTargetNodeBounds(node);
                    if ( targetBounds != null )
                    {
                        nodeBounds = targetBounds.Value;
                    }

                    visualCenterX += nodeBounds.X + nodeBounds.Width / 2;
                    visualCenterY += nodeBounds.Y + nodeBounds.Height / 2;
                    minY = Math.Min(minY, nodeBounds.Y);
                }

                // The division is safe because this branch requires at least one node.
                double originCenterX = visualCenterX / importantNodes.Count;
                double originCenterY = visualCenterY / importantNodes.Count;

                zoomFactor = this.Canvas.ZoomFactor;
                var containerBounds = this.Canvas.Container.TargetEffectiveContainerBounds;
                origin =
                    new PointD(
                        originCenterX - containerBounds.Width / 2 / zoomFactor,
                        Math.Min(this.canvas.TargetBounds.Y, minY)-this.Canvas.Margins.Height);

                // Wanted bounds are applied to the origin first, then the zoom-aware overload
                // adjusts both zoom and origin; null wanted bounds become RectangleD.Empty for
                // that overload.
                if(wantedVisibleBounds != null)
                { 
                    this.Canvas.AdjustVisibleBounds(wantedVisibleBounds.Bounds, ref origin);
                }
                this.Canvas.AdjustVisibleBounds(ref zoomFactor, wantedVisibleBounds?.Bounds ?? RectangleD.Empty, ref origin);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues an element for an appearance refresh. During an animation the entry is deferred,
        /// and only the first deferred entry subscribes to AnimationFinished, so there is a single
        /// subscription. Otherwise the entry is recorded inside a canvas animation bracket.
        /// </summary>
        internal void UpdateElementAppearance(VisualGraphElement element, TimeSpan animationDuration)
        {
            if (this.AnimationController.IsAnimating)
            {
                if (modifiedElements.Count == 0)
                {
                    this.AnimationController.AnimationFinished += this.animationController_AnimationFinished;
                }
                this.modifiedElements[element] = animationDuration;
            }
            else
            {
                this.Canvas.BeginAnimations();
                try
                {
                    this.modifiedElements[element] = animationDuration;
                }
                finally
                {
                    this.Canvas.EndAnimations();
                }
            }
        }

        /// <summary>
        /// Runs once per batch of deferred entries; it unsubscribes itself and opens and closes an
        /// animation bracket. The queued entries are only consumed by
        /// animationController_AnimationStarting.
        /// </summary>
        private void animationController_AnimationFinished(object sender, EventArgs e)
        {
            this.AnimationController.AnimationFinished -= this.animationController_AnimationFinished;
            this.Canvas.BeginAnimations();
            this.Canvas.EndAnimations();
        }

        /// <summary>
        /// Wraps all elements in one outer bracket so the nested brackets in
        /// UpdateElementAppearance join a single batch instead of one per element.
        /// </summary>
        internal void UpdateElementAppearances(IEnumerable<VisualGraphElement> elements, TimeSpan animationDuration)
        {
            this.Canvas.BeginAnimations();
            try
            {
                foreach (var element in elements)
                {
                    this.UpdateElementAppearance(element, animationDuration);
                }
            }
            finally
            {
                this.Canvas.EndAnimations();
            }
        }

        /// <summary>
        /// Keeps the view automatic until the user zooms or scrolls; after that the user's viewport
        /// is kept and only adjusted so the wanted bounds stay valid.
        /// </summary>
        internal void UpdateLayoutTransform(VisibleBounds wantedVisibleBounds,  TimeSpan animationDuration)
        {
            if (!this.IsGraphUserModified)
            {
                this.ResetOrigin(wantedVisibleBounds, animationDuration);
            }
            else
            {
                this.Canvas.ValidateVisibleBounds(wantedVisibleBounds?.Bounds, animationDuration);
            }
        }

        /// <summary>
        /// Uses the pending layout, if any, so the wanted bounds describe where the graph is
        /// heading, not where it is now.
        /// </summary>
        internal void UpdateLayoutTransform(TimeSpan animationDuration)
        {
            var visibleBounds = this.GetWantedVisibleBounds(this.pendingLayout);
            this.UpdateLayoutTransform(visibleBounds, animationDuration);
        }

        protected virtual void OnGraphModificationStarted(EventArgs e)
        {
            this.GraphModificationStarted?.Invoke(this, e);
        }

        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();

            // Animation may be toggled by the user preference, so AnimationEnabled is re-read.
            this.UpdateAnimationEnabled();
        }

        /// <summary>
        /// Replaces any running layout op and, because CancelLayout clears layoutOp first,
        /// CancelInteractiveOp then really cancels an interactive op. An op that already has a
        /// result ends at once and is never shown in a progress presenter. Otherwise cancellable
        /// ops go to the interactive presenter, others to the main one, and EndLayoutOp runs when
        /// the result arrives.
        /// </summary>
        protected AsyncOp ExecuteLayoutTask(bool allowCancel, TaskMethodInvoker method)
        {
            this.CancelLayout();
            this.CancelInteractiveOp();
            var asyncOp = this.Comparison.ExecuteReadTask(method);
            this.layoutOp = asyncOp;

            if (!asyncOp.HasResult)
            {
                if (allowCancel)
                {
                    this.InteractiveProgressPresenter.AllowCancel = true;
                    this.InteractiveProgressPresenter.ActiveOperation = asyncOp;
                }
                else
                {
                    this.ProgressPresenter.AllowCancel = false;
                    this.ProgressPresenter.ActiveOperation = asyncOp;
                }

                asyncOp.GetResult(res => this.EndLayoutOp(asyncOp));
            }
            else
            {
                this.EndLayoutOp(asyncOp);
            }
            return asyncOp;
        }

        public bool HasInteractiveOperation => this.interactiveAsyncOp != null || this.PerformingLayout;

        public bool CanStartInteractiveOperation => !this.PerformingLayout;

        /// <summary>
        /// Starts an interactive op, refused with an exception while a layout runs. A previous
        /// interactive op is cancelled and then overwritten, so when its end handler fires later it
        /// no longer matches interactiveAsyncOp and changes no state.
        /// </summary>
        protected AsyncOp ExecuteInteractiveTask(TaskMethodInvoker method)
        {
            DbgLogger.Warn("ExecuteInteractiveTask begin");
            if (this.PerformingLayout)
            {
                DbgLogger.Warn("An async graph operation is already being executed");
                throw new GraphOperationException("An async graph operation is already being executed");
            }
            this.CancelInteractiveOp();

            DbgLogger.Warn("Calling ExecuteReadTask");
            var asyncOp = this.Comparison.ExecuteReadTask(method);
            this.interactiveAsyncOp = asyncOp;
            
            this.InteractiveProgressPresenter.ActiveOperation = this.interactiveAsyncOp;
            this.InteractiveProgressPresenter.AllowCancel = true;

            this.interactiveAsyncOp.GetResult(res => this.EndInteractiveAsyncOp(asyncOp));

            return asyncOp;
        }

        /// <summary>
        /// Called from the result callback and, for cancelled ops, also from a task continuation.
        /// The identity check makes only the first call for the active op clear it; later or stale
        /// calls only log.
        /// </summary>
        private void EndInteractiveAsyncOp(AsyncOp op)
        {
            DbgLogger.Info("EndInteractiveAsyncOp begin");
            if (op.IsCancelled)
            {
                DbgLogger.Warn("InteractiveAsyncOp cancelled");
            } else if (op.AsyncResult.Error != null)
            {
                DbgLogger.Warn("InteractiveAsyncOp error, " + op.AsyncResult.Error.Message);
            }

            if ( this.interactiveAsyncOp!=null && op == this.interactiveAsyncOp)
            {
                this.interactiveAsyncOp = null;
                this.CheckOperationsFinished();
            } else {
                DbgLogger.Warn("End op is not active interactive async op");
            }
        }

        /// <summary>
        /// Stale ops, including ones removed by CancelLayout, are ignored, so LayoutFinished is
        /// raised only for the tracked op.
        /// </summary>
        private void EndLayoutOp(AsyncOp op)
        {
            if (this.layoutOp != null && op == this.layoutOp)
            {
                this.layoutOp = null;
                this.OnLayoutFinished(EventArgs.Empty);
                this.CheckOperationsFinished();
            }
        }

        private void CheckOperationsFinished()
        {
            if (this.interactiveAsyncOp == null && !this.PerformingLayout)
            {
                this.InteractiveAsyncOpCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears layoutOp immediately instead of waiting for the op to end, so PerformingLayout
        /// turns false at once and no LayoutFinished follows.
        /// </summary>
        protected void CancelLayout()
        {
            if (this.layoutOp != null)
            {
                this.layoutOp.Cancel();
                this.layoutOp = null;
            }
        }

        /// <summary>
        /// Returns false without cancelling while a layout runs. Otherwise any active op is
        /// cancelled but stays in interactiveAsyncOp until EndInteractiveAsyncOp runs from the
        /// continuation, so HasInteractiveOperation stays true until then.
        /// </summary>
        protected bool CancelInteractiveOp()
        {
            if (this.PerformingLayout)
            {
                return false;
            }
            else
            {
                if (this.interactiveAsyncOp != null)
                {
                    var op = this.interactiveAsyncOp;
                    op.Cancel();
                    op.Task.ContinueWith(t => this.EndInteractiveAsyncOp(op));
                }
                return true;
            }
        }

        protected void ClearUserModified()
        {
            this.graphUserModified = false;
        }

        /// <summary>
        /// Returns the cached layers, computing them on first use after the graph changed; with no
        /// graph, an empty array is returned and nothing is cached.
        /// </summary>
        protected NodeLayer[] GetNodeLayers()
        {
            if (this.nodeLayers == null && this.VisualGraph != null)
            {
                this.nodeLayers = this.GetNodeLayers(this.VisualGraph);
            }
            return this.nodeLayers ?? ArrayUtilities<NodeLayer>.Empty;
        }

        protected abstract NodeLayer[] GetNodeLayers(VisualGraph visualGraph);

        protected abstract System.Collections.Generic.ICollection<VisualNode> GetTopVisualOriginNodes();

        protected abstract VisualNode VisualOriginNode { get; }

        protected virtual void OnLayoutChanged(EventArgs e)
        {
            this.LayoutChanged?.Invoke(this, e);
        }

        protected virtual void OnLayoutFinished(EventArgs e)
        {
            this.LayoutFinished?.Invoke(this, e);
        }

        protected virtual void OnSettingsChanged(PropertyChangedEventArgs e) { }

        /// <summary>
        /// These helpers do nothing when no canvas, and so no controller, is attached.
        /// </summary>
        protected void BeginAnimations()
        {
            if (this.animationController != null)
            {
                this.animationController.BeginAnimations();
            }
        }

        protected void EndAnimations()
        {
            if (this.animationController != null)
            {
                this.animationController.EndAnimations(null);
            }
        }

        protected void StopAnimation()
        {
            if (this.animationController != null)
            {
                this.animationController.StopAnimation();
            }
        }

        protected bool IsAnimating => this.animationController != null ? this.animationController.IsAnimating : false;

        /// <summary>
        /// Applies a layout outside FinishLayout. With animation, the layout stays pending and is
        /// written to the model when the animation ends; without it, the layout is applied before
        /// rendering. The fade handler is attached only for the length of this call, so only
        /// target-bounds updates raised by this render shift the fade-out points.
        /// </summary>
        protected void ApplyVisualLayout(VisualGraphLayout pendingLayout, VisualGraphChanges graphChanges)
        {
            EventHandler adjustHandler = null;
            if (graphChanges != null)
            {
                if (graphChanges.FadeOutNodes.Count > 0
                    || graphChanges.FadeOutEdges.Count > 0
                    || graphChanges.FadeInNodes.Count > 0
                    || graphChanges.FadeInEdges.Count > 0)
                {
                    adjustHandler = (s, e) => this.AdjustFadeElements(graphChanges, true);
                    this.renderer.TargetBoundsUpdated += adjustHandler;
                }
            }

            if (this.AnimationEnabled)
            {
                this.pendingLayout = pendingLayout;
                this.OnLayoutChanged(EventArgs.Empty);
                this.AnimateGraphs(GraphAnimation.All, graphChanges, this.GetAnimationDuration(this.LayoutAnimationDuration));
            }
            else
            {
                pendingLayout.ApplyLayout(this.visualGraph);
                this.OnLayoutChanged(EventArgs.Empty);
                this.RenderGraphs();
            }

            if (adjustHandler != null)
            {
                this.renderer.TargetBoundsUpdated -= adjustHandler;
            }
        }

        /// <summary>
        /// Only computes the incremental layout; callers must still pass the result to FinishLayout
        /// or ApplyVisualLayout to show it.
        /// </summary>
        protected async Task<VisualGraphLayout> PerformIncrementalLayoutAsync(VisualGraph visualGraph, VisualGraphChanges graphChanges, NodeLayer[] nodeLayers, VisualNode stableNode, OpInfoToken opInfo)
        {
            return await this.graphProvider.PerformIncrementalLayoutAsync(visualGraph, nodeLayers, stableNode, graphChanges, opInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Falls back to validating the current view when CalculateOrigin finds no top origin
        /// nodes.
        /// </summary>
        protected void ResetOrigin(VisibleBounds wantedVisibleBounds, TimeSpan animationDuration)
        {
            double zoomFactor;
            PointD origin;
            if (this.CalculateOrigin(wantedVisibleBounds, out origin, out zoomFactor))
            {
                this.Canvas.SetTransform(zoomFactor, origin, true, animationDuration);
            }
            else
            {
                this.Canvas.ValidateVisibleBounds(null, animationDuration);
            }
        }

        /// <summary>
        /// Maps overview zoom to detail level: 0.4 gives FullText with ComplexFill, 0.2 gives
        /// Minimum, and zero, which UpdateOverviewTransform returns for empty bounds, gives None.
        /// </summary>
        private static GraphDetails GetOverviewDetails(double overviewZoomFactor)
        {
            if (overviewZoomFactor >= 0.5)
            {
                return GraphDetails.All;
            }
            else if (overviewZoomFactor >= 0.3)
            {
                return GraphDetails.FullText | GraphDetails.ComplexFill;
            }
            else if (overviewZoomFactor > 0)
            {
                return GraphDetails.Minimum;
            }
            else
            {
                return GraphDetails.None;
            }
        }

        /// <summary>
        /// Computes how far the origin will move and passes that delta to the renderer: fade-out
        /// points get the delta, fade-in points the opposite. With origin (0,0) and target
        /// (50,-10), fade-out is shifted by (50,-10) and fade-in by (-50,10). A user-modified view
        /// keeps its origin, adjusted only for the wanted bounds. When no target origin can be
        /// computed, nothing is set.
        /// </summary>
        private void AdjustFadeElements(VisualGraphChanges graphChanges, bool onlyFadeOut)
        {
            VisibleBounds wantedVisibleBounds = this.GetWantedVisibleBounds(this.pendingLayout);

            PointD targetOrigin;
            double targetZoomFactor;
            bool hasWantedOrigin = true;
            if (this.IsGraphUserModified)
            {
                targetOrigin = this.Canvas.Origin;
                this.Canvas.AdjustVisibleBounds(wantedVisibleBounds?.Bounds ?? RectangleD.Empty, ref targetOrigin);
            }
            else
            {
                hasWantedOrigin = this.CalculateOrigin(wantedVisibleBounds, out targetOrigin, out targetZoomFactor);
            }

            if (hasWantedOrigin)
            {
                var origin = this.Canvas.Origin;
                double deltaX = targetOrigin.X - origin.X;
                double deltaY = targetOrigin.Y - origin.Y;

                if (!onlyFadeOut)
                {
                    this.renderer.FadeInPointsAdjust = new PointD(-deltaX, -deltaY);
                }
                this.renderer.FadeOutPointsAdjust = new PointD(deltaX, deltaY);
            }
        }

        /// <summary>
        /// Animated counterpart of RenderGraphs. The modification and the animation batch both stay
        /// open until the completion callback, which applies the pending layout and then closes the
        /// modification. The overview transform reads the main canvas's target bounds, so it is
        /// computed after the main renderer has been handed the layout. Without a canvas, nothing
        /// happens.
        /// </summary>
        private void AnimateGraphs(
            GraphAnimation animation,
            VisualGraphChanges graphChanges,
            TimeSpan animationDuration)
        {
            if (this.Canvas != null)
            {
                this.BeginModify();
                this.animationController.BeginAnimations();

                this.renderer.AnimateGraph(this.visualGraph, this.pendingLayout, graphChanges, GraphDetails.All, animationDuration);
                var overviewZoomFactor = this.UpdateOverviewTransform(animationDuration);

                this.overviewDetails = GetOverviewDetails(overviewZoomFactor);
                this.overviewRenderer.AnimateGraph(this.visualGraph, this.pendingLayout, graphChanges, this.overviewDetails, animationDuration);

                // The main viewport moves with animation only when the Transform flag was
                // requested; otherwise it jumps.
                this.UpdateLayoutTransform((animation & GraphAnimation.Transform) != 0 ? animationDuration : TimeSpan.Zero);
                this.animationController.EndAnimations(() =>
                    {
                        this.AnimationEnded();
                        this.EndModify();
                    });
            }
        }

        /// <summary>
        /// Writes the pending layout into the model once the animation reaches it and re-renders
        /// both views without animation, so renderer state and model agree. An invalid graph leaves
        /// everything, including pendingLayout, untouched.
        /// </summary>
        private void AnimationEnded()
        {
            if (!this.IsCurrentGraphValid)
            {
                return;
            }

            var bounds = this.canvas.TargetBounds;
            if (this.pendingLayout != null)
            {
                this.pendingLayout.ApplyLayout(this.visualGraph);
                this.pendingLayout = null;
            }

            this.renderer.RenderGraph(this.visualGraph, GraphDetails.All);
            this.overviewRenderer.RenderGraph(this.visualGraph, this.overviewDetails);
        }

        /// <summary>
        /// Fits the canvas bounds plus a margin on each side into the overview, never magnifying
        /// beyond 1, then centers any slack. For bounds 1000x400 with margins 10, the total is
        /// 1020x420; a 510x300 container gives zoom min(0.5, 0.714) = 0.5 and origin (-10,-10). The
        /// clip height of 600 exceeds 420, so origin.Y moves by 90 to -100.
        /// </summary>
        private void CalculateOverviewTransform(RectangleD canvasBounds, SizeD containerSize, out double zoomFactor, out PointD origin)
        {
            double totalWidth = canvasBounds.Width + this.overviewCanvas.Margins.Width * 2;
            double totalHeight = canvasBounds.Height + this.overviewCanvas.Margins.Height * 2;
            double horzZoomFactor = containerSize.Width / totalWidth;
            double vertZoomFactor = containerSize.Height / totalHeight;
            origin = new PointD(canvasBounds.X - this.overviewCanvas.Margins.Width, canvasBounds.Y - this.overviewCanvas.Margins.Height);
            zoomFactor = Math.Min(horzZoomFactor, vertZoomFactor);

            zoomFactor = Math.Min(1, zoomFactor);

            // Adjust bounds for zoomfactor (ResetClip width should be same as container width)
            double clipWidth = containerSize.Width / zoomFactor;
            if (clipWidth > totalWidth)
            {
                origin.X = origin.X - (clipWidth - totalWidth) / 2;
            }
            double clipHeight = containerSize.Height / zoomFactor;
            if (clipHeight > totalHeight)
            {
                origin.Y = origin.Y - (clipHeight - totalHeight) / 2;
            }
        }

        /// <summary>
        /// Reacts to main container resizes unless a modification is running. An unmodified view
        /// gets a fresh origin with no layout passed for wanted bounds; a user-modified view is
        /// only validated.
        /// </summary>
        private void Container_ContainerBoundsChanged(object sender, EventArgs e)
        {
            if (!this.IsModifying)
            {
                if (!this.IsGraphUserModified)
                {
                    var wantedBounds = this.GetWantedVisibleBounds(null);
                    this.ResetOrigin(wantedBounds, TimeSpan.Zero);
                }
                else
                {
                    this.Canvas.ValidateVisibleBounds(null);
                }
            }
        }

        /// <summary>
        /// Takes a finished layout and shows it. If animation is disabled the request becomes None;
        /// without assigned start positions the viewport does not animate. When layout animation is
        /// not requested, the layout is applied at once and only changes may animate. Durations:
        /// with layout animation 0.8s; changes only 0.6s; any other requested animation falls back
        /// to 0.6s. A rejected graph causes no change at all, not even BeginModify.
        /// </summary>
        internal void FinishLayout(VisualGraph visualGraph, GraphAnimation animation, VisualGraphChanges graphChanges, VisualGraphLayout newLayout, GraphSelection newSelection)
        {
            if(!this.IsGraphValid(visualGraph))
            {
                return;
            }

            this.BeginModify();
            this.StopAnimation();

            this.VisualGraph = visualGraph;
            this.FullSelection = newSelection;
            
            this.pendingLayout = newLayout;
            this.OnLayoutChanged(EventArgs.Empty);

            TimeSpan animationDuration = TimeSpan.Zero;
            if (!this.AnimationEnabled)
            {
                animation = GraphAnimation.None;
            }

            EventHandler adjustHandler = null;
            if (newLayout != null)
            {
                if (newLayout.AssignedStartPositions == LayoutStartPositions.None)
                {
                    animation &= ~GraphAnimation.Transform;
                }
            
                if (graphChanges != null)
                {
                    if (graphChanges.FadeOutNodes.Count > 0 
                        || graphChanges.FadeOutEdges.Count > 0 
                        || graphChanges.FadeInNodes.Count > 0 
                        || graphChanges.FadeInEdges.Count > 0)
                    {
                        // Fade-in points are adjusted only when the layout itself animates;
                        // otherwise only fade-out points are shifted.
                        adjustHandler = (s, e) => this.AdjustFadeElements(graphChanges,(animation&GraphAnimation.Layout) == 0);
                        this.renderer.TargetBoundsUpdated += adjustHandler;
                    }
                }
                
                // Applying the layout here leaves pendingLayout null, so later rendering and
                // origin calculation use the model's new positions.
                if ((animation & GraphAnimation.Layout) == 0)
                {
                    this.pendingLayout.ApplyLayout(this.visualGraph);
                    this.pendingLayout = null;
                }
                else
                {
                    animationDuration = this.GetAnimationDuration(this.LayoutAnimationDuration);
                }
            }

            if ((animation & GraphAnimation.Changes) != 0 && animationDuration == TimeSpan.Zero)
            {
                animationDuration = this.GetAnimationDuration(this.ChangesAnimationDuration);
            }

            if(animationDuration == TimeSpan.Zero && (animation & GraphAnimation.Layout) != 0)
            {
                animationDuration = this.GetAnimationDuration(this.LayoutAnimationDuration);
            }

            if (animation != GraphAnimation.None)
            {
                if(animationDuration == TimeSpan.Zero)
                {
                    animationDuration = this.GetAnimationDuration(this.ChangesAnimationDuration);
                }
                this.AnimateGraphs(animation, graphChanges, animationDuration);
            }
            else
            {
                this.RenderGraphs();
            }

            if ( adjustHandler != null )
            {
                this.renderer.TargetBoundsUpdated -= adjustHandler;
            }

            this.EndModify();
        }

        /// <summary>
        /// Re-derives the overview detail level from the width ratio and re-renders the overview
        /// only when that level changes; 300 over 1000 gives 0.3 and so FullText with ComplexFill.
        /// Resizes are skipped while the comparison is being modified or a main canvas update
        /// animation is pending.
        /// </summary>
        private void OverviewContainer_ContainerBoundsChanged(object sender, EventArgs e)
        {
            if (this.Comparison.IsModifying || this.Canvas.PendingUpdateAnimationDuration != null)
            {
                return;
            }

            var bounds = this.canvas.TargetBounds;
            var overviewBounds = this.overviewCanvas.Container.TargetEffectiveContainerBounds;

            GraphDetails newOverviewDetails = GetOverviewDetails(overviewBounds.Width / bounds.Width);
            if (newOverviewDetails != this.overviewDetails)
            {
                this.overviewDetails = newOverviewDetails;
                if (this.visualGraph != null)
                {
                    this.overviewRenderer.RenderGraph(this.visualGraph, this.overviewDetails);
                }
            }

            this.UpdateOverviewTransform(TimeSpan.Zero);
        }

        /// <summary>
        /// Immediate counterpart of AnimateGraphs: renders both views, fits the overview and sets
        /// the main viewport, all inside one modification. Without a canvas, nothing happens.
        /// </summary>
        private void RenderGraphs()
        {
            if (this.Canvas != null)
            {
                this.BeginModify();

                this.renderer.RenderGraph(this.visualGraph, GraphDetails.All);

                var overviewZoomFactor = this.UpdateOverviewTransform(TimeSpan.Zero);
                this.overviewDetails = GetOverviewDetails(overviewZoomFactor);
                this.overviewRenderer.RenderGraph(this.visualGraph, this.overviewDetails);

                this.UpdateLayoutTransform(TimeSpan.Zero);

                this.EndModify();
            }
        }

        /// <summary>
        /// DisabledInRemote turns animation off in a terminal server session; any other preference
        /// value leaves the current setting unchanged.
        /// </summary>
        private void UpdateAnimationEnabled()
        {
            switch (this.Application.Preferences.InstanceGraphAnimation)
            {
                case InstanceGraphAnimation.Enabled:
                    this.AnimationEnabled = true;
                    break;
                case InstanceGraphAnimation.DisabledInRemote:
                    this.AnimationEnabled = !SystemInformation.TerminalServerSession;
                    break;
                case InstanceGraphAnimation.Disabled:
                    this.AnimationEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Fits the overview to the main canvas's target bounds and returns the zoom used, or 0
        /// when either area is empty, leaving the overview transform unchanged. Animation is used
        /// only when a duration is given and the current bounds also have area; otherwise the
        /// transform is set at once.
        /// </summary>
        private double UpdateOverviewTransform(TimeSpan animationDuration)
        {
            var curBounds = this.canvas.TargetBounds;
            var overviewBounds = this.overviewCanvas.Container.TargetEffectiveContainerBounds;
            if (curBounds.Width > 0 && curBounds.Height > 0 && overviewBounds.Width > 0 && overviewBounds.Height > 0)
            {
                double zoomFactor;
                PointD newOrigin;
                this.CalculateOverviewTransform(curBounds, overviewBounds.Size, out zoomFactor, out newOrigin);

                if (animationDuration.Ticks > 0)
                {
                    var curBounds2 = this.canvas.Bounds;
                    var overviewBounds2 = this.overviewCanvas.Container.EffectiveContainerBounds;
                    if (curBounds2.Width > 0 && curBounds2.Height > 0 && overviewBounds2.Width > 0 && overviewBounds2.Height > 0)
                    {
                        double zoomFactor2 = overviewBounds2.Width / curBounds2.Width;
                        PointD o;
                        this.CalculateOverviewTransform(curBounds2, overviewBounds2.Size, out zoomFactor2, out o);

                        this.overviewCanvas.SetTransform(zoomFactor, newOrigin, false, animationDuration);
                        return zoomFactor;
                    }
                }

                this.overviewCanvas.SetTransform(zoomFactor, newOrigin, false, TimeSpan.Zero);
                return zoomFactor;
            }
            return 0;
        }

        private void ValidateBounds(RectangleD layoutBounds, RectangleD canvasBounds) { }

        /// <summary>
        /// Applies all queued appearance changes to both renderers as the next animation starts.
        /// When animation is disabled the duration is null, so the changes take effect without
        /// animation. Entries that are neither edges nor nodes are dropped with the rest when the
        /// queue is cleared.
        /// </summary>
        private void animationController_AnimationStarting(object sender, EventArgs e)
        {
            foreach (var renderer in this.renderers)
            {
                foreach (var modified in this.modifiedElements)
                {
                    if (modified.Key is VisualEdge)
                    {
                        var edge = (VisualEdge)modified.Key;
                        var edgeAppearance = this.AppearanceProvider.GetEdgeApperance(edge);
                        renderer.ChangeEdgeAppearance(edge, edgeAppearance, !this.AnimationEnabled ? (TimeSpan?)null : modified.Value);
                    }
                    else if (modified.Key is VisualNode)
                    {
                        var node = (VisualNode)modified.Key;
                        var nodeAppearance = this.AppearanceProvider.GetNodeApperance(node);
                        renderer.ChangeNodeAppearance(node, nodeAppearance, !this.AnimationEnabled ? (TimeSpan?)null : modified.Value);
                    }
                }
            }
            this.modifiedElements.Clear();
        }

        /// <summary>
        /// Forwards individual setting changes to subclasses with the original property name.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnSettingsChanged(e);
        }
    }
}
