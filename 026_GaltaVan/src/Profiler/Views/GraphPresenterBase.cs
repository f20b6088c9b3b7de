/*
 * Drives a graph view with a normal canvas and an overview canvas that share one animation
 * controller, each drawn by its own renderer. An update counter (BeginUpdate/Suspend versus
 * EndUpdate) brackets every change, and every GraphComponent on the canvas is notified when the
 * counter leaves or returns to zero. SetModel, ShowLayout and UpdateVisuals either start an
 * animated transition or apply the model at once. An animated transition keeps one Suspend open
 * until the controller's completion callback calls EndUpdate. A running load operation holds back
 * layout requests: QueueLayout stores the latest request and the load's completion replays it.
 * Interaction and overlay factory types are registered in static sets shared by all presenters and
 * instantiated per presenter by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views {
	public abstract partial class GraphPresenterBase : PresenterBase {
		/// <summary>
		/// Factory types shared by every presenter; each presenter creates its own instances in
		/// CreateInteractions and CreateOverlays.
		/// </summary>
		private static CollectionHelpers.NodeSet<Type> s_interactionFactories = new CollectionHelpers.NodeSet<Type>();
		private static CollectionHelpers.NodeSet<Type> s_overlayFactories = new CollectionHelpers.NodeSet<Type>();
		private static StopwatchEx s_layoutStopwatch = new StopwatchEx("PerformIncrementalLayout");
		private static Logger m_logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenterBase");

		/// <summary>
		/// Replayed to both renderers and then cleared whenever the animation controller raises its
		/// animating-changed event.
		/// </summary>
		private Dictionary<K.GraphEdge2, TimeSpan> m_pendingStyleChanges;
		private RenderOptions m_displayOptions;
		private Color m_fillColor;
		private double m_highlightWidth;
		private Color m_accentColor;
		private double m_accentWidth;
		private RenderQuality m_overviewQuality;
		private UpdatingState m_updatingState;
		/// <summary>
		/// Cached node keys; null means they are recomputed from Model on the next GetNodeKeys
		/// call.
		/// </summary>
		private K.GraphNodeKey[] m_currentNodes;
		private K.GraphViewContext m_graphView;
		private GraphHost m_host;
		private K.GraphCanvas m_canvas;
		private K.GraphCanvas m_overviewCanvas;
		private K.AnimationController m_animationController;
		private GraphRenderer m_normalRenderer;
		private GraphRenderer m_overviewRenderer;
		private GraphRenderer[] m_renderers;
		private CanvasLayer m_normalLayer;
		private CanvasLayer m_overviewLayer;
		private GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings m_settings;
		private K.GraphViewState m_viewState;
		private K.GraphModel m_model;
		private K.GraphLayout m_currentLayout;
		private bool m_refreshPending;
		private AsyncOp m_layoutOperation;
		/// <summary>
		/// Nesting depth of BeginUpdate/Suspend calls; IsSuspended is true while it is above zero.
		/// </summary>
		private int m_updateLevel;
		private bool m_animationEnabled;
		private AsyncOp m_loadOperation;
		/// <summary>
		/// Latest layout request queued while a load operation runs; a newer request overwrites it.
		/// </summary>
		private PendingLayoutState m_pendingLayout;

		internal GraphPresenterBase(MainPresenter owner, K.GraphViewContext graphView, GraphHost host, g.ViewContext context) : base(owner, context) {
			this.m_pendingStyleChanges = new Dictionary<K.GraphEdge2, TimeSpan>();
			this.m_displayOptions = new RenderOptions();
			this.m_fillColor = Color.FromArgb(191, 205, 255);
			this.m_highlightWidth = 3;
			this.m_accentColor = Color.FromArgb(51, 153, 255);
			this.m_accentWidth = 3;
			this.m_overviewQuality = RenderQuality.r;
			m_updatingState = new UpdatingState();
			this.m_currentNodes = ArrayUtilities<K.GraphNodeKey>.Empty;

			this.m_graphView = graphView;
			this.m_host = host;
			this.m_canvas = ((K.IDualGraphView)graphView).KN();
			this.m_overviewCanvas = ((K.IDualGraphView)graphView).Kb();
			// Both canvases are required because every render and transition below drives the two
			// renderers together.
			if (m_canvas == null || m_overviewCanvas == null) {
				throw new InvalidOperationException("IDualGraphView must provide both a normal canvas and an overview canvas");
			}
			m_animationController = m_canvas.iB();
			m_animationController.Ua(new EventHandler(m_animationController_AnimatingChanged));
			// Only the normal canvas's controller is subscribed to and given completion callbacks,
			// so both canvases must share that controller.
			if (this.m_animationController != m_overviewCanvas.iB()) {
				throw new InvalidOperationException("Canvas and an OverviewCanvas must use the same AnimationController");
			}
			abn = ((K.IDualGraphView)graphView).bt();

			m_normalRenderer = new GraphRenderer(((K.IDualGraphView)graphView).KN(), E);
			m_overviewRenderer = new GraphRenderer(m_overviewCanvas, E);
			// The setter subscribes to the new settings' PropertyChanged and raises
			// OnPropertyChanged.
			this.GraphSettings = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings(null);
			m_renderers = new GraphRenderer[] { this.m_normalRenderer, this.m_overviewRenderer };
			this.m_canvas.iY().KX(new EventHandler(rB));
			this.m_overviewCanvas.iY().KX(new EventHandler(ru));
			this.m_normalLayer = new CanvasLayer(((K.IDualGraphView)graphView).KM(), true);
			this.m_overviewLayer = new CanvasLayer(((K.IDualGraphView)graphView).Ke(), true);

			UpdateAnimationEnabled();
		}

		public virtual bool IsIdle {
			get { return m_layoutOperation == null; }
		}

		public K.AnimationController Animation {
			get { return m_animationController; }
		}

		public bool AnimationEnabled {
			get { return m_animationEnabled; }
			private set { m_animationEnabled = value; }
		}

		public K.GraphCanvas Canvas {
			get { return m_canvas; }
		}

		public TimeSpan ShortTransitionTime {
			get { return TimeSpan.FromSeconds(0.6); }
		}

		public K.GraphViewState ViewState {
			get { return m_viewState; }
			set {
				if (m_viewState != value) {
					m_viewState = value;
				}
			}
		}

		public GraphHost Host {
			get { return m_host; }
		}

		public virtual bool HasModel(K.GraphModel model) {
			return !(model == null);
		}

		public bool HasCurrentModel {
			get { return HasModel(m_model); }
		}

		public bool IsSuspended {
			get { return m_updateLevel > 0; }
		}

		public TimeSpan LongTransitionTime {
			get { return TimeSpan.FromSeconds(0.8); }
		}

		public System.Drawing.Color FillColor {
			get { return m_fillColor; }
			set { m_fillColor = value; }
		}

		public double HighlightWidth {
			get { return m_highlightWidth; }
			set { m_highlightWidth = value; }
		}

		public System.Drawing.Color AccentColor {
			get { return m_accentColor; }
			set { m_accentColor = value; }
		}

		public double AccentWidth {
			get { return m_accentWidth; }
			set { m_accentWidth = value; }
		}

		public K.GraphCanvas OverviewCanvas {
			get { return m_overviewCanvas; }
		}

		public GraphRenderer OverviewRenderer {
			get { return m_overviewRenderer; }
		}

		public GraphRenderer NormalRenderer {
			get { return m_normalRenderer; }
		}

		public GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings GraphSettings {
			get {
				return m_settings;
			}
			set {
				if (this.m_settings != value) {
					if (this.m_settings != null) {
						m_settings.PropertyChanged -= m_settings_PropertyChanged;
					}
					this.m_settings = value;
					if (this.m_settings != null) {
						m_settings.PropertyChanged += m_settings_PropertyChanged;
					}
					// A null property name signals that every property may have changed.
					OnPropertyChanged(new PropertyChangedEventArgs(null));
				}
			}
		}

		public K.GraphViewContext View {
			get { return m_graphView; }
		}

		public K.GraphModel Model {
			get { return m_model; }
			internal set {
				if (m_model != value) {
					m_model = value;
					// Cleared here so that GetNodeKeys rebuilds the keys for the new model.
					m_currentNodes = null;
					OnCurrentModelChanged();
				}
			}
		}

		protected virtual void OnCurrentModelChanged() {
		}

		internal CanvasLayer OverviewLayer {
			get { return m_overviewLayer; }
		}

		internal CanvasLayer NormalLayer {
			get { return m_normalLayer; }
		}

		internal RenderOptions DisplayOptions {
			get { return m_displayOptions; }
			// Null is replaced by default options, so this property is never null.
			set { m_displayOptions = value ?? new RenderOptions(); }
		}

		protected bool IsRefreshPending {
			get { return m_refreshPending; }
		}

		protected bool IsBusy {
			get {
				// Unlike IsIdle, this also counts a running load operation.
				return m_layoutOperation != null || m_loadOperation != null;
			}
		}

		public static void RegisterInteraction(Type factoryType) {
			ArgumentGuard.SL(factoryType, "factoryType");
			// The public parameterless constructor is checked at registration so that
			// CreateInteractions can invoke it without checking again.
			ConstructorInfo ctor = factoryType.GetConstructor(Type.EmptyTypes);
			if (ctor == null) {
				throw new ArgumentException("Type has no default constructor", "factoryType");
			}

			s_interactionFactories.Yu(factoryType);
		}

		public static void RegisterOverlay(Type factoryType) {
			ArgumentGuard.SL(factoryType, "factoryType");
			ConstructorInfo ctor = factoryType.GetConstructor(Type.EmptyTypes);
			if (ctor == null) {
				throw new ArgumentException("Type has no default constructor", "factoryType");
			}

			s_overlayFactories.Yu(factoryType);
		}

		/// <summary>
		/// Only the outermost call (level 0 to 1) activates components; for GraphInteraction that
		/// drops the pending grab and releases the grabbed element. An animated call also marks a
		/// refresh as pending until ClearRefreshPending.
		/// </summary>
		public void BeginUpdate(bool animated) {
			m_updateLevel++;
			if (animated) {
				m_refreshPending = true;
			}
			if (m_updateLevel == 1) {
				foreach (K.CanvasItem item in m_canvas.XM()) {
					GraphComponent component = item as GraphComponent;
					if (component != null) {
						component.Activate();
					}
				}
			}
		}

		public void Suspend() {
			BeginUpdate(false);
		}

		public GraphInteractionFactory[] CreateInteractions() {
			List<GraphInteractionFactory> list = new List<GraphInteractionFactory>();
			foreach (Type type in s_interactionFactories) {
				ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
				// A new instance per call; the cast throws InvalidCastException if a registered
				// type is not a GraphInteractionFactory.
				GraphInteractionFactory factory = (GraphInteractionFactory)ctor.Invoke(null);
				factory.C = this;
				list.Add(factory);
			}
			return list.ToArray();
		}

		public GraphOverlayFactory[] CreateOverlays() {
			List<GraphOverlayFactory> list = new List<GraphOverlayFactory>();
			foreach (Type type in s_overlayFactories) {
				ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
				GraphOverlayFactory factory = (GraphOverlayFactory)ctor.Invoke(null);
				factory.C = this;
				list.Add(factory);
			}
			return list.ToArray();
		}

		public K.GraphModel FindModel(object target) {
			return abn.KV(target);
		}

		public override void Dispose() {
			base.Dispose();
			this.m_canvas.iY().KI(new EventHandler(rB));

			// Assigning new settings detaches the handler from the previous settings object.
			GraphSettings = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings(null);
		}

		/// <summary>
		/// Must pair with an earlier BeginUpdate or Suspend; components are told (NQ) only when the
		/// level returns to zero.
		/// </summary>
		public void EndUpdate() {
			m_updateLevel--;
			if (m_updateLevel == 0) {
				foreach (K.CanvasItem item in m_canvas.XM()) {
					GraphComponent component = item as GraphComponent;
					if (component != null) {
						component.NQ();
					}
				}
			}
		}

		/// <summary>
		/// Zero when animation is off; the duration checks below treat zero as no animation.
		/// </summary>
		public TimeSpan GetAnimationTime(TimeSpan animationLength) {
			if (AnimationEnabled) {
				return animationLength;
			}
			return TimeSpan.Zero;
		}

		public RectangleD? GetNodeBounds(K.GraphNode2 node) {
			return m_normalRenderer.ks(node);
		}

		/// <summary>
		/// While a transition is pending, bounds come from its target layout rather than from the
		/// node.
		/// </summary>
		public RectangleD? GetVisibleBounds(K.GraphNode2 node) {
			if (m_currentLayout != null) {
				return m_currentLayout.rP(node);
			}
			return new RectangleD?(node.Ku());
		}

		public virtual RectangleD GetDefaultBounds(K.GraphLayout layout) {
			return RectangleD.Empty;
		}

		/// <summary>
		/// Replacing a load cancels the old one and drops the layout that was waiting for it.
		/// </summary>
		internal void TrackLoadOperation(AsyncOp newOp) {
			if (m_loadOperation != null) {
				m_loadOperation.Cancel();
				m_pendingLayout = null;
			}
			m_loadOperation = newOp;
			if (m_loadOperation != null) {
				m_loadOperation.Completed += loadOperation_Completed;
			}
		}

		private void loadOperation_Completed(object sender, OperationCompletedEventArgs e) {
			// The sender check ignores a completion from a load that has already been replaced or
			// cancelled.
			if (sender == (object)m_loadOperation) {
				AsyncOp op = m_loadOperation;
				PendingLayoutState pending = m_pendingLayout;
				// State is cleared before QueueLayout runs, so the replayed request goes straight
				// to N instead of being queued again.
				m_loadOperation = null;
				m_pendingLayout = null;
				if (op.HasResult && pending != null) {
					// We have completed, let's start the pending layout
					this.QueueLayout(pending.Model, pending.BaseNode, pending.Flags, pending.Selection, pending.IntermediateNodes, pending.ShownNodes, pending.PreventAnimation, pending.Options);
				}
			}
		}

		internal void QueueLayout(K.GraphModel model, K.GraphNode2 baseNode, RenderFlags flags, K.GraphSelection selection, ICollection<GraphNodeId[]> intermediateNodes, bool[] shownNodes, bool preventAnimation, RenderOptions options) {
			if (m_loadOperation != null) {
				m_pendingLayout = new PendingLayoutState() { Model = model, BaseNode = baseNode, Flags = flags, Selection = selection, IntermediateNodes = intermediateNodes, ShownNodes = shownNodes, PreventAnimation = preventAnimation, Options = options };
				return;
			}
			N(model, baseNode, flags, selection, intermediateNodes, shownNodes, preventAnimation, options);
		}

		/// <summary>
		/// With animation on and non-zero flags, the Suspend stays open until
		/// OnVisualsAnimationCompleted; otherwise both renderers update at once and EndUpdate
		/// follows.
		/// </summary>
		public void UpdateVisuals(RenderFlags flags, K.GraphSelection selection) {
			Suspend();
			m_animationController.bo();
			if (AnimationEnabled && flags != 0) {
				m_animationController.bu();
				m_normalRenderer.u(m_model, null, selection, RenderQuality.r, GetAnimationTime(ShortTransitionTime), null);
				m_overviewRenderer.u(m_model, null, selection, m_overviewQuality, GetAnimationTime(ShortTransitionTime), null);
				m_animationController.KQ(new K.AnimationCallback(OnVisualsAnimationCompleted));
				return;
			}
			m_normalRenderer.Pk(m_model, RenderQuality.r);
			m_overviewRenderer.Pk(m_model, m_overviewQuality);
			EndUpdate();
		}

		protected internal override void PreferencesChanged() {
			base.PreferencesChanged();
			UpdateAnimationEnabled();
		}

		protected void CancelPendingOperations() {
			if (m_loadOperation != null) {
				m_loadOperation.Cancel();
				m_loadOperation = null;
				m_pendingLayout = null;
			}
			if (m_layoutOperation != null) {
				((AsyncOp)m_layoutOperation).Cancel();
				m_layoutOperation = null;
			}
		}

		protected void ClearRefreshPending() {
			m_refreshPending = false;
		}

		/// <summary>
		/// Built lazily on first use after a model change; an empty array is returned when there is
		/// no model.
		/// </summary>
		protected K.GraphNodeKey[] GetNodeKeys() {
			if ((m_currentNodes == null) && (Model != null)) {
				m_currentNodes = xM(Model);
			}
			return m_currentNodes ?? ArrayUtilities<K.GraphNodeKey>.Empty;
		}

		protected virtual void OnModelChanging() {
		}

		protected virtual void OnModelChanged() {
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
		}

		/// <summary>
		/// The renderer X handler is attached only while the layout is being started. It is used
		/// only when the selection has an item in at least one of its four collections.
		/// </summary>
		protected void ShowLayout(K.GraphLayout layout, K.GraphSelection selection) {
			EventHandler handler = null;
			ViewportChangeHandler state = new ViewportChangeHandler();
			state.Selection = selection;
			state.Presenter = this;
			if (state.Selection != null) {
				if (state.Selection.TN().Count > 0 || state.Selection.Tr().Count > 0 || state.Selection.To().Count > 0 || state.Selection.Tc().Count > 0) {
					handler = new EventHandler(state.OnRefreshRequested);
					m_normalRenderer.X += handler;
				}
			}
			// When animated, the layout is kept in m_currentLayout and applied by
			// CompleteTransition; otherwise rG applies it at once.
			if (AnimationEnabled) {
				m_currentLayout = layout;
				StartTransition(RenderFlags.L, state.Selection, GetAnimationTime(LongTransitionTime));
			} else {
				layout.rG(m_model);
				ApplyModelWithoutAnimation();
			}
			if (handler != null) {
				m_normalRenderer.X -= handler;
			}
		}

		protected K.GraphLayout CreateLayout(K.GraphModel model, K.GraphSelection selection, K.GraphNodeKey[] nodeKeys, K.GraphNode2 baseNode) {
			K.GraphLayout layout = abn.K(model, nodeKeys, baseNode, selection);
			return layout;
		}

		/// <summary>
		/// Maps the fit zoom to an overview quality, e.g. 0.6 gives r, 0.4 gives D|F, 0.1 gives y,
		/// and 0 (returned when a view is empty) gives j.
		/// </summary>
		private static RenderQuality GetOverviewQuality(double zoom) {
			if (zoom >= 0.5) {
				return RenderQuality.r;
			}
			if (zoom >= 0.3) {
				return RenderQuality.D | RenderQuality.F;
			}
			if (zoom > 0d) {
				return RenderQuality.y;
			}
			return RenderQuality.j;
		}

		/// <summary>
		/// The overview zoom is computed before the overview renderer so that its quality matches
		/// the new zoom. lY gets the duration only when flags include c. The Suspend here is ended
		/// by OnTransitionCompleted.
		/// </summary>
		private void StartTransition(RenderFlags flags, K.GraphSelection selection, TimeSpan duration) {
			Suspend();
			m_animationController.bu();
			m_normalRenderer.u(m_model, m_currentLayout, selection, RenderQuality.r, duration, null);
			double zoom = PerformIncrementalLayout(duration);
			m_overviewQuality = GetOverviewQuality(zoom);
			m_overviewRenderer.u(m_model, m_currentLayout, selection, m_overviewQuality, duration, null);
			lY((flags & RenderFlags.c) != 0 ? duration : TimeSpan.Zero);
			m_animationController.KQ(new K.AnimationCallback(OnTransitionCompleted));
		}

		private void CompleteTransition() {
			if (!HasCurrentModel) {
				return;
			}
			m_canvas.XX();
			// The layout is applied and then dropped, so GetVisibleBounds goes back to node
			// bounds.
			if (m_currentLayout != null) {
				m_currentLayout.rG(m_model);
				m_currentLayout = null;
			}
			m_normalRenderer.Pk(m_model, RenderQuality.r);
			m_overviewRenderer.Pk(m_model, m_overviewQuality);
		}

		/// <summary>
		/// Fits bounds plus an iG() margin on each side into viewSize. The zoom is capped at 1, and
		/// spare space is split evenly. Example: bounds 200x100 at origin, margin 10, view 110x120
		/// gives zoom min(0.5, 1) = 0.5 and viewPoint (-10,-10). The height 240 exceeds 120, so Y
		/// moves up by 60 to -70.
		/// </summary>
		private void AdjustViewParameters(RectangleD bounds, SizeD viewSize, out double zoom, out PointD viewPoint) {
			double width = bounds.Width + m_overviewCanvas.iG().Width * 2d;
			double height = bounds.Height + m_overviewCanvas.iG().Height * 2d;
			double zoomX = viewSize.Width / width;
			double zoomY = viewSize.Height / height;
			viewPoint = new PointD(bounds.X - m_overviewCanvas.iG().Width, bounds.Y - m_overviewCanvas.iG().Height);
			zoom = Math.Min(zoomX, zoomY);
			zoom = Math.Min(1d, zoom);
			double viewWidth = viewSize.Width / zoom;
			if (viewWidth > width) {
				viewPoint.X -= (viewWidth - width) / 2d;
			}
			double viewHeight = viewSize.Height / zoom;
			if (viewHeight > height) {
				viewPoint.Y -= (viewHeight - height) / 2d;
			}
		}

		/// <summary>
		/// Returns before suspending when HasModel rejects the model. Otherwise the open Suspend is
		/// closed by EndUpdate at the end, and an animated transition's own Suspend is closed on
		/// completion.
		/// </summary>
		internal void SetModel(K.GraphModel model, RenderFlags flags, K.GraphSelection selection, K.GraphLayout layout, RenderOptions options) {
			TimeSpan duration;
			EventHandler handler;
			RenderRefreshHandler state = new RenderRefreshHandler();
			state.Flags = flags;
			state.Selection = selection;
			state.Presenter = this;
			if (!HasModel(model)) {
				return;
			}
			Suspend();
			m_animationController.bo();
			DisplayOptions = options;
			Model = model;
			m_currentLayout = layout;
			this.OnModelChanging();
			duration = TimeSpan.Zero;
			if (!AnimationEnabled) {
				// Without animation the flags are forced to RenderFlags.r.
				state.Flags = RenderFlags.r;
			}
			handler = null;
			if (layout != null) {
				// When xC() is 0, the bits of 6 are cleared from the flags.
				if (layout.xC() == 0) {
					state.Flags &= ~(RenderFlags)6;
				}
				if (state.Selection != null) {
					if (state.Selection.TN().Count > 0 || state.Selection.Tr().Count > 0 || state.Selection.To().Count > 0 || state.Selection.Tc().Count > 0) {
						handler = new EventHandler(state.OnFlagRefreshRequested);
						m_normalRenderer.X += handler;
					}
				}
				// Without flag v the layout is applied at once and dropped; with v it is kept for
				// the transition and given the long duration.
				if ((state.Flags & RenderFlags.v) == 0) {
					m_currentLayout.rG(m_model);
					m_currentLayout = null;
				} else {
					duration = GetAnimationTime(LongTransitionTime);
				}
			}
			if ((state.Flags & RenderFlags.w) != 0 && duration == TimeSpan.Zero) {
				duration = GetAnimationTime(ShortTransitionTime);
			}
			if (duration == TimeSpan.Zero && (state.Flags & RenderFlags.v) != 0) {
				duration = GetAnimationTime(LongTransitionTime);
			}
			// Any remaining flags with no duration yet get the short one; this stays zero if
			// animation is off.
			if (state.Flags != 0) {
				if (duration == TimeSpan.Zero) {
					duration = GetAnimationTime(ShortTransitionTime);
				}
				StartTransition(state.Flags, state.Selection, duration);
			} else {
				ApplyModelWithoutAnimation();
			}
			if (handler != null) {
				m_normalRenderer.X -= handler;
			}
			EndUpdate();
			OnModelChanged();
		}

		/// <summary>
		/// The zero-duration path, with its own balanced Suspend/EndUpdate pair.
		/// </summary>
		private void ApplyModelWithoutAnimation() {
			Suspend();
			m_normalRenderer.Pk(m_model, RenderQuality.r);
			double zoom = PerformIncrementalLayout(TimeSpan.Zero);
			m_overviewQuality = GetOverviewQuality(zoom);
			m_overviewRenderer.Pk(m_model, m_overviewQuality);
			lY(TimeSpan.Zero);
			EndUpdate();
		}

		private void UpdateAnimationEnabled() {
			switch (base.K.InstanceGraphAnimation) {
				case g.AnimationMode.Always:
					AnimationEnabled = true;
					return;
				case g.AnimationMode.Default:
					// The Default mode turns animation off in a remote desktop session; unknown
					// modes leave the current setting unchanged.
					AnimationEnabled = !System.Windows.Forms.SystemInformation.TerminalServerSession;
					return;
				case g.AnimationMode.Never:
					AnimationEnabled = false;
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Returns the overview zoom, or 0 when the canvas clip bounds or the overview's visible
		/// area is empty. An animated move also needs non-empty content bounds on both canvases;
		/// otherwise the overview jumps at once.
		/// </summary>
		private double PerformIncrementalLayout(TimeSpan animationDuration) {
			RectangleD canvasClipBounds = m_canvas.XX();
			RectangleD overViewVisible = m_overviewCanvas.iY().j();
			if (canvasClipBounds.Width > 0 && canvasClipBounds.Height > 0 && overViewVisible.Width > 0 && overViewVisible.Height > 0) {
				double zoom;
				PointD viewPoint;
				AdjustViewParameters(canvasClipBounds, overViewVisible.Size, out zoom, out viewPoint);
				if (animationDuration.Ticks > 0) {
					RectangleD bounds = m_canvas.iW();
					RectangleD overviewContentBounds = m_overviewCanvas.iY().s();
					if (bounds.Width > 0 && bounds.Height > 0 && overviewContentBounds.Width > 0 && overviewContentBounds.Height > 0) {
						double fromZoom = overviewContentBounds.Width / bounds.Width;
						PointD fromViewPoint;
						AdjustViewParameters(bounds, overviewContentBounds.Size, out fromZoom, out fromViewPoint);
						m_overviewCanvas.N(zoom, viewPoint, false, animationDuration);
						return zoom;
					}
				}
				m_overviewCanvas.N(zoom, viewPoint, false, TimeSpan.Zero);
				return zoom;
			}
			return 0;
		}

		private void GraphControl_Resize(RectangleD oldRect, RectangleD newRect) {
		}

		private void m_animationController_AnimatingChanged(object sender, EventArgs e) {
			// The list is cleared only after both renderers have been served; each entry's time is
			// used as the duration only when animation is enabled.
			foreach (GraphRenderer renderer in m_renderers) {
				foreach (KeyValuePair<K.GraphEdge2, TimeSpan> pair in m_pendingStyleChanges) {
					if ((object)pair.Key is K.GraphEdge) {
						K.GraphEdge edge = (K.GraphEdge)(object)pair.Key;
						K.ElementRenderInfo renderInfo = E.xe(edge);
						renderer.Qv(edge, renderInfo, AnimationEnabled ? new TimeSpan?(pair.Value) : null);
					} else if ((object)pair.Key is K.GraphNode2) {
						K.GraphNode2 node = (K.GraphNode2)(object)pair.Key;
						K.ElementStyle style = E.xJ(node);
						renderer.QB(node, style, AnimationEnabled ? new TimeSpan?(pair.Value) : null);
					}
				}
			}
			m_pendingStyleChanges.Clear();
		}

		private void m_settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			OnPropertyChanged(e);
		}

		/// <summary>
		/// Ends the Suspend left open by UpdateVisuals.
		/// </summary>
		private void OnVisualsAnimationCompleted() {
			CompleteTransition();
			EndUpdate();
		}

		/// <summary>
		/// Ends the Suspend opened in StartTransition.
		/// </summary>
		private void OnTransitionCompleted() {
			CompleteTransition();
			EndUpdate();
		}

		/// <summary>
		/// Copy of the QueueLayout arguments, replayed when the blocking load completes.
		/// </summary>
		private sealed class PendingLayoutState {
			public K.GraphModel Model;
			public K.GraphNode2 BaseNode;
			public RenderFlags Flags;
			public K.GraphSelection Selection;
			public ICollection<GraphNodeId[]> IntermediateNodes;
			public bool[] ShownNodes;
			public bool PreventAnimation;
			public RenderOptions Options;
		}

		private sealed class LoadCompletionHandler {
			public GraphPresenterBase Presenter;
			public K.GraphModel Model;
			public RenderFlags Flags;
			public K.GraphSelection Selection;
			public RenderOptions Options;

			/// <summary>
			/// The sender check ignores a superseded layout operation; a result is shown through
			/// SetModel.
			/// </summary>
			public void OnLayoutLoaded(object sender, OperationCompletedEventArgs<K.GraphLayout> e) {
				if ((object)Presenter.m_layoutOperation == sender) {
					Presenter.m_layoutOperation = null;
					if (e.HasResult) {
						Presenter.SetModel(Model, Flags, Selection, e.Result, Options);
					}
				}
			}
		}

		private sealed class ViewportChangeHandler {
			public K.GraphSelection Selection;
			public GraphPresenterBase Presenter;

			public void OnRefreshRequested(object sender, EventArgs e) {
				Presenter.rA(Selection, true);
			}
		}

		private sealed class RenderRefreshHandler {
			public RenderFlags Flags;
			public K.GraphSelection Selection;
			public GraphPresenterBase Presenter;

			/// <summary>
			/// Passes true only when flag v is absent, i.e. when SetModel applied the layout at
			/// once.
			/// </summary>
			public void OnFlagRefreshRequested(object sender, EventArgs e) {
				Presenter.rA(Selection, (Flags & RenderFlags.v) == 0);
			}
		}
	}
}
