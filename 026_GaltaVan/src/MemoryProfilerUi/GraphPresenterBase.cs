/*
 * Coordinates a main graph canvas and an overview canvas that share one animation controller,
 * turning layout results from the memory analysis into animated or immediate updates of both
 * views. Layout requests come in through ApplyLayout, ScheduleLayout or UpdateTarget. UpdateTarget
 * either applies the layout at once or hands it to AnimateLayout, whose completion callback runs
 * FinishLayout to apply the stored layout and resync both views. A nesting counter driven by
 * BeginUpdate and EndUpdate brackets every update, and some EndUpdate calls happen only in
 * animation-completion callbacks. Pending async work is tracked so that newer requests cancel or
 * defer older ones, and element style changes that arrive mid-animation are queued and flushed on
 * the animator's next step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.UI;

using GaltaVan.Profiler.Memory.Graph;

using GaltaVan.NetMemProfiler.Visualization;

using G;
using i;
using s;

namespace MemoryProfilerUi
{
	public abstract partial class GraphPresenterBase : PresenterBase
	{
		/// <summary>
		/// Shared by every presenter instance. RegisterLayoutPlugin admits a type only if it has a
		/// public parameterless constructor, which lets CreateLayoutPlugins invoke that constructor
		/// without a null check.
		/// </summary>
		private static readonly InstanceSet2<Type> _layoutPluginTypes;
		private static readonly InstanceSet2<Type> _behaviorTypes;
		private static readonly StopwatchEx _layoutStopwatch;
		private static readonly Logger Log;

		/// <summary>
		/// Elements whose style must be pushed again to both views, each with the duration to
		/// animate it over. Because the dictionary is keyed by element, a repeat request overwrites
		/// the earlier duration instead of adding an entry. Animator_UpdateStep drains it.
		/// </summary>
		private readonly Dictionary<GraphElement, TimeSpan> _delayedNodeChanges = new Dictionary<GraphElement, TimeSpan>();
		private LayoutState _state = new LayoutState();
		private System.Drawing.Color _objectNodeColor = System.Drawing.Color.FromArgb(191, 205, 255);
		private double _objectNodeBorderThicknessFactor = 3d;
		private System.Drawing.Color _graphNodeColor = System.Drawing.Color.FromArgb(51, 153, 255);
		private double _graphNodeBorderThicknessFactor = 3d;
		/// <summary>
		/// Detail level used whenever the overview is updated or animated; MapGraphToOverviewScale
		/// recomputes it from the overview zoom.
		/// </summary>
		private DetailLevel _overViewDefaultScale = DetailLevel.CurrentScale;
		private readonly UpdatingState _updatingState = new UpdatingState();
		/// <summary>
		/// Cached anchors for the current target. Null marks the cache as stale; GetNodeAnchors
		/// rebuilds it lazily, and the CurrentTarget setter resets it to null.
		/// </summary>
		private IGraphAnchor[] _objectNodeIds = ArrayUtilities<IGraphAnchor>.Empty;

		private readonly IGraphViewHost _view;
		private readonly IDetailsPresenter _visProvider;
		private readonly GraphCanvas _graph0;
		private readonly GraphCanvas _graphOverview;
		private readonly IAnimationController _animator;
		private readonly IMemoryAnalysis _memoryAnalysis;
		private readonly GraphCanvasView _allGraphs;
		private readonly GraphCanvasView _overview;
		private readonly GraphCanvasView[] _visibleGraphs;
		private readonly NodeAnimator _ageIntervals;
		private readonly NodeAnimator _gcIntervals;

		private InstanceGraphSettings _graphSettings;
		private IGraphElementView _elementView;
		private IGraphTarget _currentGraphNode;
		private IGraphLayoutResult _layout;
		private AsyncOp<IGraphLayoutResult> _asyncRefresh;
		private AsyncOp _asyncAttach;
		/// <summary>
		/// The newest ScheduleLayout call that arrived while _asyncAttach was running. Only one is
		/// kept, so a later request replaces an earlier one. It is replayed when that operation
		/// completes with a result.
		/// </summary>
		private PendingScheduledLayout updateRequest;
		/// <summary>
		/// Nesting depth of BeginUpdate/EndUpdate; any value above zero means updates are
		/// suspended.
		/// </summary>
		private int _busyCount;
		/// <summary>
		/// Set by BeginUpdate(true) and cleared only by ClearSilentFlag, so it outlives the update
		/// bracket that set it. It is exposed as IsForced.
		/// </summary>
		private bool _fullLayoutRequested;
		private bool _isActive;

		static GraphPresenterBase()
		{
			_layoutPluginTypes = new InstanceSet2<Type>();
			_behaviorTypes = new InstanceSet2<Type>();
			_layoutStopwatch = new StopwatchEx("PerformIncrementalLayout");
			Log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenterBase");
		}

		/// <summary>
		/// The view must also implement IAnalysisSession, or the casts throw. Both canvases must
		/// exist and share one animator, because each animation here resets and completes a single
		/// timeline that drives both views together.
		/// </summary>
		internal GraphPresenterBase( ParentPresenter parent, IGraphViewHost view, IDetailsPresenter detailsPresenter, ControlLoadArgs loadArgs)
			: base( parent, loadArgs)
        {
			_view = view;
			_visProvider = detailsPresenter;
            _graph0 = ((IAnalysisSession)view).GetCanvas();
            _graphOverview = ((IAnalysisSession)view).GetOverviewCanvas();
            if( _graph0 == null || _graphOverview == null )
                throw new InvalidOperationException("IDualGraphView must provide both a normal canvas and an overview canvas");

			_animator = _graph0.GetAnimator();
			// Each animation step flushes queued element style changes into both views.
			_animator.AddUpdateStepHandler(new EventHandler(Animator_UpdateStep));
			if( _animator != _graphOverview.GetAnimator() )
				throw new InvalidOperationException("Canvas and an OverviewCanvas must use the same AnimationController");

			_memoryAnalysis = ((IAnalysisSession)view).GetMemoryAnalysis();

			_allGraphs = new GraphCanvasView(((IAnalysisSession)view).GetCanvas(), StyleProvider);
            _overview = new GraphCanvasView(_graphOverview, StyleProvider);
            // Assigned through the property rather than the field, so the PropertyChanged
            // subscription is wired up and a change notification is raised.
            GraphSettings = new InstanceGraphSettings(null);

			// Animator_UpdateStep walks this array, so queued changes reach the main view first
			// and then the overview.
			_visibleGraphs = new GraphCanvasView[] { _allGraphs, _overview };
			
			_graph0.GetView().AddFrameUpdatedHandler(new EventHandler(_graph0_FrameUpdated));
			_graphOverview.GetView().AddFrameUpdatedHandler(new EventHandler(_overview_FrameUpdated));
			_ageIntervals = new NodeAnimator( ((IAnalysisSession)view).GetGraphIntervals(), true );
			_gcIntervals = new NodeAnimator( ((IAnalysisSession)view).GetGcIntervals(), true );
			UpdateIntervals();
		}

		/// <summary>
		/// Considers only the async refresh; a pending attach operation does not make the presenter
		/// busy.
		/// </summary>
		public virtual bool IsIdle => _asyncRefresh == null;

		public IAnimationController AnimationController
		{
			get
			{
				return _animator;
			}
		}

		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			private set
			{
				_isActive = value;
			}
		}

		public GraphCanvas Canvas => _graph0;

        /// <summary>
        /// Used for change animations and for refreshes. GetAnimationDuration reduces it to zero
        /// while the presenter is inactive.
        /// </summary>
        public TimeSpan ShortDuration => TimeSpan.FromSeconds(0.6);

        public IGraphElementView ElementView
		{
			get
			{
				return _elementView;
			}
			set
			{
			    if (_elementView != value)
			    {
			        _elementView = value;
			    }
			}
		}

		public IDetailsPresenter CommandSink => _visProvider;

        /// <summary>
        /// Subclasses may narrow this check. UpdateTarget returns without any effect for an invalid
        /// target, and FinishLayout does nothing while the current target is invalid.
        /// </summary>
        public virtual bool IsValidTarget(IGraphTarget target) => target != null;

        public bool HasCurrentTarget => IsValidTarget(_currentGraphNode);

        public bool IsSuspended => _busyCount > 0;

        /// <summary>
        /// Used for layout animations, and also subject to GetAnimationDuration.
        /// </summary>
        public TimeSpan LongDuration => TimeSpan.FromSeconds(0.8);

        public System.Drawing.Color NodeColor
		{
			get
			{
				return _objectNodeColor;
			}
			set
			{
				_objectNodeColor = value;
			}
		}

		public double NodeScale
		{
			get
			{
				return _objectNodeBorderThicknessFactor;
			}
			set
			{
				_objectNodeBorderThicknessFactor = value;
			}
		}

		public System.Drawing.Color EdgeColor
		{
			get
			{
				return _graphNodeColor;
			}
			set
			{
				_graphNodeColor = value;
			}
		}

		public double EdgeScale
		{
			get
			{
				return _graphNodeBorderThicknessFactor;
			}
			set
			{
				_graphNodeBorderThicknessFactor = value;
			}
		}

		public GraphCanvas OverviewCanvas => _graphOverview;

        public GraphCanvasView GraphPresentation => _overview;

        public GraphCanvasView MainView => _allGraphs;

        /// <summary>
        /// The handler is moved from the old settings object to the new one, so only the current
        /// settings forward their changes. Null event arguments signal that all properties may have
        /// changed.
        /// </summary>
        public InstanceGraphSettings GraphSettings
		{
			get
			{
				return _graphSettings;
			}
			set
			{
				if (_graphSettings != value)
				{
					if (_graphSettings != null) _graphSettings.PropertyChanged -= _snapMemSettings_PropertyChanged;
					_graphSettings = value;
					if (_graphSettings != null) _graphSettings.PropertyChanged += _snapMemSettings_PropertyChanged;
					RaisePropertyChanged(new PropertyChangedEventArgs(null));
				}
			}
		}

		public IGraphViewHost View => _view;

        /// <summary>
        /// A real change clears the anchor cache, so the next GetNodeAnchors call recomputes
        /// anchors for the new target. Only then is OnTargetChanged called.
        /// </summary>
        public IGraphTarget CurrentTarget
		{
			get
			{
				return _currentGraphNode;
			}
			internal set
			{
				if (_currentGraphNode != value)
				{
					_currentGraphNode = value;
					_objectNodeIds = null;
					OnTargetChanged();
				}
			}
		}

		protected virtual void OnTargetChanged()
		{
		}

        internal NodeAnimator GcIntervals => _gcIntervals;

        internal NodeAnimator AgeIntervals => _ageIntervals;

        internal LayoutState State
		{
			get
			{
				return _state;
			}
			set
			{
				// Null is replaced with a fresh instance, so State is never null.
				_state = value ?? new LayoutState();
			}
		}

        protected bool IsForced => _fullLayoutRequested;

        protected bool HasPendingWork => (_asyncRefresh != null || _asyncAttach != null);

		/// <summary>
		/// The constructor check happens here, at registration. The type is stored statically, so
		/// it affects any later CreateLayoutPlugins call on any presenter.
		/// </summary>
		public static void RegisterLayoutPlugin(Type factoryType)
		{
			ArgumentCheck.NotNull(factoryType, "factoryType");

			ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
			if (constructor == null)
				throw new ArgumentException("Type has no default constructor", "factoryType");

            _layoutPluginTypes.Add(factoryType);
		}

		public static void RegisterBehavior(Type factoryType)
		{
			ArgumentCheck.NotNull(factoryType, "factoryType");

			ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
			if (constructor == null)
				throw new ArgumentException("Type has no default constructor", "factoryType");

            _behaviorTypes.Add(factoryType);
		}

		/// <summary>
		/// Calls nest. Layers that derive from GraphToolBase are told they are busy only on the
		/// first entry, when the count goes from 0 to 1. For example, BeginUpdate, BeginUpdate,
		/// EndUpdate leaves the count at 1, so the layers stay busy. Passing force=true sets a flag
		/// that EndUpdate does not clear.
		/// </summary>
		public void BeginUpdate(bool force)
		{
			_busyCount++;
			if (force)
				_fullLayoutRequested = true;
			if (_busyCount == 1)
			{
				foreach (IGraphLayer layer in _graph0.GetLayers())
				{
					GraphToolBase presenterLayer = layer as GraphToolBase;
					if (presenterLayer != null)
						presenterLayer.BeginBusy();
				}
			}
		}

        /// <summary>
        /// Opens an update level without requesting a forced layout.
        /// </summary>
        public void BeginSilentUpdate() => BeginUpdate(false);

		/// <summary>
		/// Pans the main canvas so the element is centered horizontally, using the pending layout's
		/// rect when one exists, because that is where the element will end up. Vertically it pans
		/// only when the anchor sits within the canvas margin of the bottom or top edge. Example:
		/// visible bottom 500, anchor bottom 480, margin height 40 gives belowGraph 20, so yOffset
		/// is 20 and the anchor ends 40 from the bottom. If instead aboveGraph is 10, yOffset is
		/// -30. The zoom stays unchanged.
		/// </summary>
		public void PositionOverlay(IGraphElementView element, IGraphVertex anchor, TimeSpan animationDelay)
		{
			RectangleD? graphNodeRect;
			if (_layout != null)
				graphNodeRect = _layout.GetElementRect(element);
			else
				graphNodeRect = element.GetBounds();
			if (graphNodeRect.HasValue)
			{
				GraphCanvas graph = Canvas;
				PointD graphNodeCenter = graphNodeRect.Value.CenterPoint;
				RectangleD graphRect = graph.GetVisibleRect();
				PointD graphCenter = graphRect.CenterPoint;

				double xOffset = graphNodeCenter.X - graphCenter.X;
				double yOffset = 0;
				if (anchor != null)
				{
					RectangleD entryNodeRect = anchor.GetBounds();
					if (_layout != null)
					{
						RectangleD? scaledEntryNodeRect = _layout.GetNodeRect(anchor);
						entryNodeRect = scaledEntryNodeRect ?? entryNodeRect;
					}
					double belowGraph = graphRect.Bottom - entryNodeRect.Bottom;
					if (belowGraph < _graph0.GetMargin().Height)
					{
						SizeD graphSize = _graph0.GetMargin();
						yOffset = graphSize.Height - belowGraph;
					}
					else
					{
						double aboveGraph = entryNodeRect.Top - graphRect.Top;
						if (aboveGraph < _graph0.GetMargin().Height)
							yOffset = aboveGraph - _graph0.GetMargin().Height;
					}
				}

				PointD graphOrigin = graph.GetOrigin();
				PointD newGraphOrigin = new PointD(graphOrigin.X + xOffset, graph.GetOrigin().Y + yOffset);
				Canvas.BeginAnimateTransform(Canvas.GetZoom(), newGraphOrigin, true, animationDelay);
			}
		}

		/// <summary>
		/// Each call builds fresh instances of every registered type and binds each one to this
		/// presenter.
		/// </summary>
		public LayoutPlugin[] CreateLayoutPlugins()
		{
			List<LayoutPlugin> factories = new List<LayoutPlugin>();
			foreach (Type mapFactoryType in _layoutPluginTypes)
			{
				ConstructorInfo constructor = mapFactoryType.GetConstructor(Type.EmptyTypes);
                LayoutPlugin factory = (LayoutPlugin)constructor.Invoke(null);
				factory.Presenter = this;
				factories.Add(factory);
			}
			return factories.ToArray();
		}

        /// <summary>
        /// Works like CreateLayoutPlugins, but for the behavior registry.
        /// </summary>
        public ViewBehavior[] CreateBehaviors()
        {
            List<ViewBehavior> factories = new List<ViewBehavior>();
            foreach (Type factoryType in _behaviorTypes)
            {
                ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
                ViewBehavior factory = (ViewBehavior)constructor.Invoke(null);
                factory.Presenter = this;
                factories.Add(factory);
            }
            return factories.ToArray();
        }

        public IGraphTarget ResolveTarget(object instanceId)
		{
			return _memoryAnalysis.ResolveTarget(instanceId);
		}

		public override void Dispose()
		{
			base.Dispose();
			_graph0.GetView().RemoveFrameUpdatedHandler(new EventHandler(_graph0_FrameUpdated));
			GraphSettings = new InstanceGraphSettings(null); // Ensure that settings lister is removed;
		}

		/// <summary>
		/// Must balance an earlier BeginUpdate or BeginSilentUpdate. When the count returns to
		/// zero, the GraphToolBase layers get EndBusy.
		/// </summary>
		public void EndUpdate()
		{
			_busyCount--;
			if (_busyCount == 0)
			{
				foreach (IGraphLayer layer in _graph0.GetLayers())
				{
					GraphToolBase presenterLayer = layer as GraphToolBase;
					if (presenterLayer != null)
						presenterLayer.EndBusy();
				}
			}
		}

        /// <summary>
        /// An inactive presenter uses zero durations, so all updates snap into place instead of
        /// animating.
        /// </summary>
        public TimeSpan GetAnimationDuration(TimeSpan animationDelay)
        {
            if( IsActive )
                return animationDelay;
            else
                return TimeSpan.Zero;
        }

		/// <summary>
		/// Only a vertex that has a persistent rect yields bounds; any other element gives
		/// RectangleD.Empty.
		/// </summary>
		public RectangleD GetElementBounds(GraphElement node)
		{
            RectangleD? entryNodeRect = null;
            IGraphVertex entry = node as IGraphVertex;
            if (entry != null)
                entryNodeRect = Canvas.GetPersistentRect(entry.GetBounds());
            if (entryNodeRect.HasValue)
            {
                return Canvas.GetOutlineRect(entryNodeRect.Value);
            }
            else
            {
                return RectangleD.Empty;
            }
		}

		/// <summary>
		/// Where the main view currently shows the node, as opposed to GetNodeLayoutBounds, which
		/// prefers the rect from a pending layout.
		/// </summary>
		public RectangleD? GetNodeBounds(IGraphVertex node)
		{
			return _allGraphs.GetNodeRect(node);
		}

		/// <summary>
		/// Prefers the pending layout's target rect and falls back to the node's own bounds when no
		/// layout is stored.
		/// </summary>
		public RectangleD? GetNodeLayoutBounds(IGraphVertex node)
		{
			if (_layout != null)
				return _layout.GetNodeRect(node);
			else
				return node.GetBounds();
		}

		/// <summary>
		/// The base class returns Empty. Callers treat Empty as "no bounds": TryGetCenteredPosition
		/// skips ConstrainLocation when it receives Empty.
		/// </summary>
		public virtual RectangleD GetLayoutBounds( IGraphLayoutResult layout )
		{
            return RectangleD.Empty;
		}

		/// <summary>
		/// Cancels any async work, computes a layout synchronously from the cached anchors and the
		/// current target, then passes it to UpdateTarget along with the current State.
		/// </summary>
		public void ApplyLayout(UpdateOptions updateOptions, IGraphVertex entryNode, ILayoutOptions layoutOptions, bool[] showLevelFacades)
		{
			CancelPendingWork();
            IGraphAnchor[] snapshottedNodeIds = GetNodeAnchors();
            IGraphLayoutResult layout = _memoryAnalysis.Layout(CurrentTarget, snapshottedNodeIds, entryNode, showLevelFacades);
            UpdateTarget(CurrentTarget, updateOptions, layoutOptions, layout, State);
		}

		/// <summary>
		/// Replacing a running operation cancels it and drops any deferred layout request. Passing
		/// null just clears the slot.
		/// </summary>
		internal void SetPendingOperation( AsyncOp op )
		{
			if( _asyncAttach != null )
			{
				_asyncAttach.Cancel();
				updateRequest = null;
			}
			_asyncAttach = op;

			if( _asyncAttach != null )
			{
				_asyncAttach.Completed += new OperationCompletedEventHandler( PendingOperation_Completed );
			}
		}

		/// <summary>
		/// A completion from an operation that has since been replaced or cancelled no longer
		/// matches _asyncAttach and is ignored. The fields are cleared before the replay, so
		/// ScheduleLayout runs the layout at once instead of deferring it again.
		/// </summary>
		private void PendingOperation_Completed( object sender, OperationCompletedEventArgs e )
		{
			if( sender == _asyncAttach )
			{
				AsyncOp asyncOp = _asyncAttach;
				PendingScheduledLayout request = updateRequest;
				_asyncAttach = null;
				updateRequest = null;
				if( asyncOp.HasResult && request != null )
				{
					ScheduleLayout( request.Target, request.EntryNode, request.UpdateOptions, request.LayoutOptions, request.NodeIds, request.ShowLevelFacades, request.ForceLayout, request.State );
				}
			}
		}

		/// <summary>
		/// While an attach operation is pending, the arguments are parked and the method returns;
		/// otherwise PerformLayout runs immediately.
		/// </summary>
		internal void ScheduleLayout(IGraphTarget target, IGraphVertex entryNode, UpdateOptions updateOptions, ILayoutOptions layoutOptions, ICollection<GraphNodeId[]> nodeIds, bool[] showLevelFacades, bool forceLayout, LayoutState state)
		{
            if (_asyncAttach != null)
            {
                updateRequest = new PendingScheduledLayout() { 
                    Target = target, 
                    EntryNode = entryNode, 
                    UpdateOptions = updateOptions,  
                    LayoutOptions = layoutOptions,
                    NodeIds = nodeIds,
                    ShowLevelFacades = showLevelFacades,
                    ForceLayout = forceLayout,
                    State = state
                };
                return;
            }
            PerformLayout(target, entryNode, updateOptions, layoutOptions, nodeIds, showLevelFacades, forceLayout, state);
		}

		/// <summary>
		/// Keeps the current zoom and centers the graph rect in the view. If the graph is shorter
		/// than the view, its top is placed 20 units below the view top instead. Example: view
		/// 800x600 at zoom 2 shows 400x300 graph units. A graph rect of (100,50,200,100) has center
		/// (200,100), so originX = 200 - 200 = 0, and since 100 &lt; 300, originY = 50 - 20 = 30.
		/// </summary>
		public void FitToContent(bool animate)
		{
			BeginSilentUpdate();
			try
			{
				RectangleD viewRect = Canvas.GetView().GetBounds();
				RectangleD graphRect = _graph0.GetGraphRect();
				double zoom = Canvas.GetZoom();
				double centerX = graphRect.X + graphRect.Width / 2d;
				double centerY = graphRect.Y + graphRect.Height / 2d;
				double originX = centerX - viewRect.Width / 2d / zoom;
				double originY = centerY - viewRect.Height / 2d / zoom;
				if (graphRect.Height < viewRect.Height / zoom)
					originY = graphRect.Y - 20d;
				_graph0.BeginAnimateTransform(zoom, new PointD(originX, originY), true, animate ? TimeSpan.FromSeconds(0.5) : TimeSpan.Zero);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// Running animations are completed first. On the animated path the method returns while
		/// its update level is still open; OnRefreshAnimationCompleted later calls FinishLayout and
		/// EndUpdate to balance it. Inactive presenters, or a zero updateOptions, update both views
		/// directly instead.
		/// </summary>
		public void RefreshView(UpdateOptions updateOptions, ILayoutOptions layoutOptions)
		{
			BeginSilentUpdate();
			_animator.CompleteAll();
			if (IsActive && updateOptions != 0)
			{
				_animator.ResetTimeline();
				_allGraphs.Animate(_currentGraphNode, null, layoutOptions, DetailLevel.CurrentScale, GetAnimationDuration(ShortDuration), null);
				_overview.Animate(_currentGraphNode, null, layoutOptions, _overViewDefaultScale, GetAnimationDuration(ShortDuration), null);
				_animator.OnCompleted(new AnimationCompletion(OnRefreshAnimationCompleted));
				return;
			}
			_allGraphs.Update(_currentGraphNode, DetailLevel.CurrentScale);
			_overview.Update(_currentGraphNode, _overViewDefaultScale);
			EndUpdate();
		}

		/// <summary>
		/// Averages the centers of the nodes returned by FindAnyGraphNode, using layout rects where
		/// available, and keeps the current zoom. X puts that average at the horizontal middle of
		/// the view. Y puts the higher of the graph top and the topmost node one margin below the
		/// view top. Example: centers at x 100 and 300 average 200; with view width 800 and zoom 2,
		/// x = 200 - 200 = 0. Returns false with Empty and zoom 1 when there are no nodes.
		/// </summary>
		internal bool TryGetCenteredPosition(RectangleD bounds, out PointD graphToOverviewLocation, out double graphToOverviewZoom)
		{
			graphToOverviewLocation = PointD.Empty;
			graphToOverviewZoom = 1;

			ICollection<IGraphVertex> children = FindAnyGraphNode();
			if (children != null && children.Count > 0)
			{
				double childCenterX = 0;
				double childCenterY = 0;
				double top = double.MaxValue;
				foreach (IGraphVertex node in children)
				{
					RectangleD childRect = node.GetBounds();
					RectangleD? scaledChildRect = GetNodeLayoutBounds(node);
					if (scaledChildRect.HasValue)
						childRect = scaledChildRect.Value;
					childCenterX += childRect.X + childRect.Width / 2;
					childCenterY += childRect.Y + childRect.Height / 2;
					top = Math.Min(top, childRect.Y);
				}
				double curRectCenterX = childCenterX / children.Count;
				double curRectCenterY = childCenterY / children.Count;

				graphToOverviewZoom = Canvas.GetZoom();

                RectangleD viewRect = Canvas.GetView().GetBounds();
				graphToOverviewLocation = new PointD(
					curRectCenterX - viewRect.Width / 2 / graphToOverviewZoom,
					Math.Min(Canvas.GetGraphRect().Y, top) - Canvas.GetMargin().Height);
				if (!bounds.IsEmpty)
					Canvas.ConstrainLocation(bounds, ref graphToOverviewLocation);
				Canvas.BoundLocation( ref graphToOverviewZoom, bounds, ref graphToOverviewLocation);
				return true;
			}
			return false;
		}

		/// <summary>
		/// During an animation, the follow-up callback is registered only when the queue goes from
		/// empty to non-empty, so it runs once per batch. Outside an animation, the entry is added
		/// inside a modify bracket on the canvas. Either way the entry is drained only by
		/// Animator_UpdateStep.
		/// </summary>
		internal void QueueElementAnimation(GraphElement element, TimeSpan animationDelay)
		{
			if (AnimationController.IsAnimating())
			{
				if (_delayedNodeChanges.Count == 0)
					AnimationController.InvokeAfterStep(new EventHandler(OnDelayedChangesPending));
				_delayedNodeChanges[element] = animationDelay;
				return;
			}
			Canvas.BeginModify();
			try
			{
				_delayedNodeChanges[element] = animationDelay;
			}
			finally
			{
				Canvas.EndModify(null);
			}
		}

		/// <summary>
		/// One modify bracket surrounds the whole batch; each element still goes through
		/// QueueElementAnimation, which may open an inner bracket.
		/// </summary>
		internal void QueueElementsAnimation(IEnumerable<GraphElement> elements, TimeSpan animationDelay)
		{
			Canvas.BeginModify();
			try
			{
				foreach (GraphElement element in elements)
					QueueElementAnimation(element, animationDelay);
			}
			finally
			{
				Canvas.EndModify(null);
			}
		}

		/// <summary>
		/// A non-forced layout is scrolled so its nodes are centered, while a forced layout
		/// animates to the whole layout rect.
		/// </summary>
		internal void ScrollToLayout(TimeSpan animationDelay)
		{
			RectangleD layoutRect = GetLayoutBounds(_layout);
			if (!IsForced)
			{
				ScrollIntoView(layoutRect, animationDelay);
				return;
			}
			Canvas.AnimateToRect(layoutRect, animationDelay);
		}

		protected internal override void PreferencesChanged()
		{
			base.PreferencesChanged();
			UpdateIntervals();
		}

		/// <summary>
		/// Also drops the deferred layout. The cancelled operation's later completion event no
		/// longer matches _asyncAttach, so nothing is replayed.
		/// </summary>
		protected void CancelPendingWork()
		{
			if (_asyncAttach != null)
			{
				_asyncAttach.Cancel();
				_asyncAttach = null;
				updateRequest = null;
			}
			if (_asyncRefresh != null)
			{
				_asyncRefresh.Cancel();
				_asyncRefresh = null;
			}
		}

		/// <summary>
		/// The only place the forced-layout flag is reset.
		/// </summary>
		protected void ClearSilentFlag()
		{
			_fullLayoutRequested = false;
		}

		/// <summary>
		/// Anchors are built lazily for the current target. With no target, Empty is returned and
		/// the cache stays null, so anchors are recomputed once a target is set.
		/// </summary>
		protected IGraphAnchor[] GetNodeAnchors()
		{
			if (_objectNodeIds == null && CurrentTarget != null)
			{
				_objectNodeIds = GetGraphNodes(CurrentTarget);
			}
			return _objectNodeIds ?? ArrayUtilities<IGraphAnchor>.Empty;
		}

		protected virtual void OnBeforeLayout()
		{
		}

		protected virtual void OnAfterLayout()
		{
		}

		/// <summary>
		/// No-op in the base class; it receives forwarded GraphSettings changes.
		/// </summary>
		protected virtual void RaisePropertyChanged( PropertyChangedEventArgs e )
		{
		}

		/// <summary>
		/// When the options add or remove nodes or edges, a temporary Rendering handler keeps the
		/// main view's animation offsets in step with the overview for any render during this call.
		/// An active presenter animates the layout, and its update level is closed by
		/// OnLayoutAnimationCompleted. An inactive presenter applies the layout to the target and
		/// updates both views at once.
		/// </summary>
		protected void ApplyLayoutResult( IGraphLayoutResult layout, ILayoutOptions layoutOptions )
		{
			EventHandler renderHandler = null;
			if (layoutOptions != null)
			{
				if (layoutOptions.GetAddedNodes().Count > 0 || layoutOptions.GetRemovedNodes().Count > 0 || layoutOptions.GetAddedEdges().Count > 0 || layoutOptions.GetRemovedEdges().Count > 0)
				{
					renderHandler = (sender, e) => UpdateOverviewAnimMap(layoutOptions, true);
					_allGraphs.Rendering += renderHandler;
				}
			}
			if (IsActive)
			{
				_layout = layout;
				AnimateLayout(UpdateOptions.All, layoutOptions, GetAnimationDuration(LongDuration));
			}
			else
			{
				layout.Apply(_currentGraphNode);
				ApplyImmediately();
			}
			if (renderHandler != null)
				_allGraphs.Rendering -= renderHandler;
		}

		protected IGraphLayoutResult CreateLayout( IGraphTarget target, ILayoutOptions layoutOptions, IGraphAnchor[] anchors, IGraphVertex entryNode )
		{
			IGraphLayoutResult layout = _memoryAnalysis.CreateLayout(target, anchors, entryNode, layoutOptions);
			return layout;
		}

		/// <summary>
		/// If there are no nodes to center on, the method falls back to animating to an empty rect.
		/// </summary>
		protected void ScrollIntoView( RectangleD graphRect, TimeSpan animationDelay )
		{
			PointD graphToOverviewLocation;
			double graphToOverviewScale;
			if( TryGetCenteredPosition( graphRect, out graphToOverviewLocation, out graphToOverviewScale ) )
			{
				Canvas.BeginAnimateTransform( graphToOverviewScale, graphToOverviewLocation, true, animationDelay );
				return;
			}
			Canvas.AnimateToRect( RectangleD.Empty, animationDelay );
		}

		/// <summary>
		/// Thresholds: 0.5 and above gives CurrentScale, 0.3 up to 0.5 gives Half|Quarter, above 0
		/// gives Constant, and 0 or below gives Invisible. Example: 0.4 gives Half|Quarter.
		/// UpdateOverviewTransform returns 0 when a size is degenerate, which makes the overview
		/// Invisible.
		/// </summary>
		private static DetailLevel MapGraphToOverviewScale(double scaleFactor)
		{
			if (scaleFactor >= 0.5)
			{
				return DetailLevel.CurrentScale;
			}
			else if (scaleFactor >= 0.3)
			{
				return DetailLevel.HalfScale | DetailLevel.QuarterScale;
			}
			else if (scaleFactor > 0)
			{
				return DetailLevel.Constant;
			}
			else
			{
				return DetailLevel.Invisible;
			}
		}

		/// <summary>
		/// Computes where the main canvas origin should go: for a forced layout, the current origin
		/// constrained to the layout bounds; otherwise the centered position. It stores the
		/// difference as animation offsets on the main view. Example: current origin (10,20) and
		/// target (40,5) give an origin offset of (30,-15) and, unless keepDestination is set, a
		/// destination offset of (-30,15).
		/// </summary>
		private void UpdateOverviewAnimMap(ILayoutOptions layoutOptions, bool keepDestination)
		{
			RectangleD graphRect = GetLayoutBounds(_layout);
			PointD graphToOverviewLocation;
			double graphToOverviewScale;
			bool found = true;
			if (IsForced)
			{
				graphToOverviewLocation = Canvas.GetOrigin();
				Canvas.ConstrainLocation(graphRect, ref graphToOverviewLocation);
			}
			else
				found = TryGetCenteredPosition(graphRect, out graphToOverviewLocation, out graphToOverviewScale);

			if (found)
			{
				PointD curOverviewOrigin = Canvas.GetOrigin();
				double xOffset = graphToOverviewLocation.X - curOverviewOrigin.X;
				double yOffset = graphToOverviewLocation.Y - curOverviewOrigin.Y;
				if (!keepDestination)
					_allGraphs.AnimationDestinationOffset = new PointD(-xOffset, -yOffset);
				_allGraphs.AnimationOriginOffset = new PointD(xOffset, yOffset);
			}
		}

		/// <summary>
		/// Leaves one update level open until OnLayoutAnimationCompleted. The zoom from
		/// UpdateOverviewTransform selects the overview detail level, so it must be computed before
		/// _overview.Animate. The scroll is animated only when AnimateScroll is set.
		/// </summary>
		private void AnimateLayout(UpdateOptions updateOptions, ILayoutOptions layoutOptions, TimeSpan animationDelay)
		{
			BeginSilentUpdate();
			_animator.ResetTimeline();
			_allGraphs.Animate(_currentGraphNode, _layout, layoutOptions, DetailLevel.CurrentScale, animationDelay, null);
			double scaleFactor = UpdateOverviewTransform(animationDelay);
			_overViewDefaultScale = MapGraphToOverviewScale(scaleFactor);
			_overview.Animate(_currentGraphNode, _layout, layoutOptions, _overViewDefaultScale, animationDelay, null);
			ScrollToLayout((updateOptions & UpdateOptions.AnimateScroll) != 0 ? animationDelay : TimeSpan.Zero);
			_animator.OnCompleted(new AnimationCompletion(OnLayoutAnimationCompleted));
		}

		/// <summary>
		/// Applies the stored layout to the target and clears it so it is never applied twice, then
		/// brings both views to their final state.
		/// </summary>
		private void FinishLayout()
		{
			if (!HasCurrentTarget)
				return;
			_graph0.GetGraphRect();
			if (_layout != null)
			{
				_layout.Apply(_currentGraphNode);
				_layout = null;
			}
			_allGraphs.Update(_currentGraphNode, DetailLevel.CurrentScale);
			_overview.Update(_currentGraphNode, _overViewDefaultScale);
		}

		/// <summary>
		/// Fits the graph rect, padded by the overview margin on each side, into the view without
		/// ever zooming above 1, then centers any leftover space. Example: a 400x200 graph with a
		/// 20x20 margin pads to 440x240. In a 220x240 view, xZoom is 0.5 and yZoom is 1, so zoom is
		/// 0.5. The visible height of 480 exceeds 240, so origin.Y moves up by 120.
		/// </summary>
		private void CalculateOverviewTransform(RectangleD graphRect, SizeD viewSize, out double zoom, out PointD origin)
		{
			double paddedWidth = graphRect.Width + _graphOverview.GetMargin().Width * 2d;
			double paddedHeight = graphRect.Height + _graphOverview.GetMargin().Height * 2d;
			double xZoom = viewSize.Width / paddedWidth;
			double yZoom = viewSize.Height / paddedHeight;
			origin = new PointD(graphRect.X - _graphOverview.GetMargin().Width, graphRect.Y - _graphOverview.GetMargin().Height);
			zoom = Math.Min(xZoom, yZoom);
			zoom = Math.Min(1d, zoom);
			double viewWidth = viewSize.Width / zoom;
			if (viewWidth > paddedWidth)
				origin.X -= (viewWidth - paddedWidth) / 2d;
			double viewHeight = viewSize.Height / zoom;
			if (viewHeight > paddedHeight)
				origin.Y -= (viewHeight - paddedHeight) / 2d;
		}

		/// <summary>
		/// Ignored while updates are suspended. Otherwise a non-forced layout re-centers without
		/// animation, while a forced layout only refreshes the scroll rect.
		/// </summary>
		private void _graph0_FrameUpdated( object sender, EventArgs e )
		{
			if( !IsSuspended )
			{
				if (!IsForced)
				{
					ScrollIntoView(GetLayoutBounds(null), TimeSpan.Zero);
					return;
				}
				Canvas.UpdateScrollRect(RectangleD.Empty);
			}
		}

		/// <summary>
		/// An invalid target returns before any update level is opened. The BeginSilentUpdate here
		/// is balanced by the EndUpdate at the end; AnimateLayout opens its own level, which closes
		/// on completion. The target is set before the layout is stored, which also resets the
		/// anchor cache.
		/// </summary>
		internal void UpdateTarget(IGraphTarget target, UpdateOptions updateOptions, ILayoutOptions layoutOptions, IGraphLayoutResult layout, LayoutState state)
		{
			if (!IsValidTarget(target))
				return;
			BeginSilentUpdate();
			_animator.CompleteAll();
			State = state;
			CurrentTarget = target;
			_layout = layout;
			OnBeforeLayout();
			TimeSpan animationDelay = TimeSpan.Zero;
			if (!IsActive)
				updateOptions = UpdateOptions.Immediate;
			EventHandler renderHandler = null;
			if (layout != null)
			{
				// A layout reporting no flags has the option bits in mask 6 cleared before the
				// delay is chosen.
				if (layout.GetFlags() == 0)
					updateOptions &= ~(UpdateOptions)6;
				if (layoutOptions != null)
				{
					if (layoutOptions.GetAddedNodes().Count > 0 || layoutOptions.GetRemovedNodes().Count > 0 || layoutOptions.GetAddedEdges().Count > 0 || layoutOptions.GetRemovedEdges().Count > 0)
					{
						// keepDestination is true when the layout is not animated, so only the
						// origin offset is adjusted.
						renderHandler = (sender, e) => UpdateOverviewAnimMap(layoutOptions, (updateOptions & UpdateOptions.AnimateLayout) == 0);
						_allGraphs.Rendering += renderHandler;
					}
				}
				// Without AnimateLayout, the layout is applied to the target now and cleared, so
				// FinishLayout will not apply it again.
				if ((updateOptions & UpdateOptions.AnimateLayout) == 0)
				{
					_layout.Apply(_currentGraphNode);
					_layout = null;
				}
				else
				{
					animationDelay = GetAnimationDuration(LongDuration);
				}
			}
			// Delay choice: AnimateChanges uses the short duration, AnimateLayout the long one,
			// and any other non-zero option the short one. All of these are zero when the
			// presenter is inactive.
			if ((updateOptions & UpdateOptions.AnimateChanges) != 0 && animationDelay == TimeSpan.Zero)
				animationDelay = GetAnimationDuration(ShortDuration);
			if (animationDelay == TimeSpan.Zero && (updateOptions & UpdateOptions.AnimateLayout) != 0)
				animationDelay = GetAnimationDuration(LongDuration);
			if (updateOptions != 0)
			{
				if (animationDelay == TimeSpan.Zero)
					animationDelay = GetAnimationDuration(ShortDuration);
				AnimateLayout(updateOptions, layoutOptions, animationDelay);
			}
			else
			{
				ApplyImmediately();
			}
			if (renderHandler != null)
				_allGraphs.Rendering -= renderHandler;
			EndUpdate();
			OnAfterLayout();
		}

		/// <summary>
		/// Skipped while the model is modifying or the main canvas has a transform pending.
		/// Example: an overview 300 wide over a graph 1000 wide gives 0.3, which maps to
		/// Half|Quarter. The overview is re-rendered only when the detail level changes, but its
		/// transform is refitted on every frame.
		/// </summary>
		private void _overview_FrameUpdated( object sender, EventArgs e )
		{
			if( Model.IsModifying || Canvas.GetPendingTransform().HasValue )
				return;

            RectangleD graphRect = _graph0.GetGraphRect();
            RectangleD overviewRect = _graphOverview.GetView().GetBounds();

            double scaleFactor = overviewRect.Width / graphRect.Width;

            DetailLevel newSetting = MapGraphToOverviewScale(scaleFactor);
			if (newSetting != _overViewDefaultScale)
			{
				_overViewDefaultScale = newSetting;
				if (_currentGraphNode != null)
					_overview.Update( _currentGraphNode, _overViewDefaultScale );
			}
			UpdateOverviewTransform(TimeSpan.Zero);
		}

		/// <summary>
		/// The same sequence as AnimateLayout but with zero durations, and its update level is
		/// opened and closed inside the method.
		/// </summary>
		private void ApplyImmediately()
		{
			BeginSilentUpdate();
			_allGraphs.Update(_currentGraphNode, DetailLevel.CurrentScale);
			double scaleFactor = UpdateOverviewTransform(TimeSpan.Zero);
			_overViewDefaultScale = MapGraphToOverviewScale(scaleFactor);
			_overview.Update(_currentGraphNode, _overViewDefaultScale);
			ScrollToLayout(TimeSpan.Zero);
			EndUpdate();
		}

		/// <summary>
		/// Returns the applied zoom, or 0 when either rect has a non-positive size. A delayed
		/// transition is animated only when the target graph rect and target view bounds are also
		/// valid; otherwise the transform snaps immediately.
		/// </summary>
		private double UpdateOverviewTransform(TimeSpan animationDelay)
		{
			RectangleD graphRect = _graph0.GetGraphRect();
			RectangleD viewRect = _graphOverview.GetView().GetBounds();
			if (graphRect.Width > 0d && graphRect.Height > 0d && viewRect.Width > 0d && viewRect.Height > 0d)
			{
				double zoom;
				PointD origin;
				CalculateOverviewTransform(graphRect, viewRect.Size, out zoom, out origin);
				if (animationDelay.Ticks > 0L)
				{
					RectangleD targetGraphRect = _graph0.GetTargetGraphRect();
					RectangleD targetViewRect = _graphOverview.GetView().GetTargetBounds();
					if (targetGraphRect.Width > 0d && targetGraphRect.Height > 0d && targetViewRect.Width > 0d && targetViewRect.Height > 0d)
					{
						double targetZoom = targetViewRect.Width / targetGraphRect.Width;
						PointD targetOrigin;
						CalculateOverviewTransform(targetGraphRect, targetViewRect.Size, out targetZoom, out targetOrigin);
						_graphOverview.BeginAnimateTransform(zoom, origin, false, animationDelay);
						return zoom;
					}
				}
				_graphOverview.BeginAnimateTransform(zoom, origin, false, TimeSpan.Zero);
				return zoom;
			}
			return 0d;
		}

		/// <summary>
		/// Edges receive their edge style and vertices their node style; any other element is
		/// skipped but still removed. An inactive presenter passes no duration. The queue is
		/// cleared once, after both views have been updated.
		/// </summary>
		private void Animator_UpdateStep(object sender, EventArgs e)
		{
			foreach (GraphCanvasView vis in _visibleGraphs)
			{
				foreach (KeyValuePair<GraphElement, TimeSpan> entry in _delayedNodeChanges)
				{
					if( entry.Key is GraphObject )
					{
						GraphObject graphObject = (GraphObject)entry.Key;
						EdgeStyle edgeStyle = StyleProvider.GetEdgeStyle( graphObject );
						vis.UpdateEdge(graphObject, edgeStyle, IsActive ? entry.Value : (TimeSpan?)null);
					}
					else if( entry.Key is IGraphVertex )
					{
						IGraphVertex vertex = (IGraphVertex)entry.Key;
						NodeStyle nodeStyle = StyleProvider.GetNodeStyle( vertex );
						vis.UpdateNode(vertex, nodeStyle, IsActive ? entry.Value : (TimeSpan?)null);
					}
				}
			}
			_delayedNodeChanges.Clear();
		}

		private void _snapMemSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged( e );
		}

		/// <summary>
		/// Balances the update level that RefreshView left open on its animated path.
		/// </summary>
		private void OnRefreshAnimationCompleted()
		{
			FinishLayout();
			EndUpdate();
		}

		/// <summary>
		/// Runs once after the animator step and opens and closes an empty modify bracket on the
		/// canvas.
		/// </summary>
		private void OnDelayedChangesPending(object sender, EventArgs e)
		{
			Canvas.BeginModify();
			Canvas.EndModify(null);
		}

		/// <summary>
		/// Balances the update level opened by AnimateLayout.
		/// </summary>
		private void OnLayoutAnimationCompleted()
		{
			FinishLayout();
			EndUpdate();
		}

		/// <summary>
		/// Holds the arguments of one deferred ScheduleLayout call until the pending attach
		/// operation completes.
		/// </summary>
		private sealed class PendingScheduledLayout
		{
			public IGraphTarget Target;
			public IGraphVertex EntryNode;
			public UpdateOptions UpdateOptions;
			public ILayoutOptions LayoutOptions;
			public ICollection<GraphNodeId[]> NodeIds;
			public bool[] ShowLevelFacades;
			public bool ForceLayout;
			public LayoutState State;
		}
	}
}
