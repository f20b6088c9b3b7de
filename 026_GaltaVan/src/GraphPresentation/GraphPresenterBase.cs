/*
 * Drives a graph shown on two canvases, a normal canvas and an overview canvas that must share one
 * animation controller. A layout engine computes node positions either synchronously or as an
 * asynchronous operation, and the result is pushed through two wd wrappers: one at full detail,
 * and one for the overview whose detail level is chosen from the zoom needed to fit all content.
 * Updates are grouped by a nesting batch counter that notifies SQ controllers on the canvas only
 * at the outermost begin and end, and viewport changes are ignored while a batch is open.
 * ShowNewData opens a batch and registers OnAnimationCompleted, which commits the layout result
 * and closes that batch. Static type registries feed the layout and display factory methods.
 */
namespace GraphPresentation {
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using GaltaVan.UI;
    using GaltaVan.Diagnostics;
    using GaltaVan.Threading;

    /// <summary>
    /// Base class for presenters that show a graph on a normal canvas and an overview canvas.
    /// </summary>
    public abstract partial class GraphPresenterBase : no {

        static readonly Logger Log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenter");

        static readonly StopwatchEx PerformIncrementalLayoutWatch = new StopwatchEx("PerformIncrementalLayout");

        /// <summary>
        /// Static, so every presenter shares them; filled by RegisterLayoutType and
        /// RegisterDisplayType and read by CreateLayouts and CreateDisplays.
        /// </summary>
        static readonly D.YL<Type> OutputInputStateFactories = new D.YL<Type>();
        static readonly D.YL<Type> SummaryFactories = new D.YL<Type>();

        #region Private Fields
        /// <summary>
        /// Recomputed from the overview zoom in InitializeData and ShowNewData, then reused by
        /// CompleteLayout so the overview keeps the same detail level after the result is
        /// committed.
        /// </summary>
        wZ overviewDetailLevel = wZ.Default;

        readonly UpdatingState updatingState = new UpdatingState();

        readonly Dictionary<v.OS, TimeSpan> itemDurations = new Dictionary<v.OS, TimeSpan>();

        Color highlightColor = Color.FromArgb(51, 153, 255);
        double highlightWidth = 3;

        Color overviewColor = Color.FromArgb(191, 205, 255);
        double overviewWidth = 3;

        readonly v.Oc view;

        readonly XM graphHost;

        readonly v.XT canvas;

        readonly v.XT overviewCanvas;

        readonly v.aX animationController;

        readonly v.Og layoutEngine;

        readonly wd canvasLayout;

        readonly wd overviewLayout;

        readonly GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings settings;

        readonly wd[] allLayouts;

        readonly MG normalMotion;

        readonly MG overviewMotion;

        v.OJ layout;

        v.Of focusedItem;

        v.ON highlight;

        bool isUpdating;

        /// <summary>
        /// Set by BeginBatchWithLayout(true) and cleared only by ClearLayoutRequest; while set,
        /// viewport changes and ApplyTargetView fit target bounds instead of centering on the
        /// selection.
        /// </summary>
        bool layoutRequested;

        /// <summary>
        /// Nesting depth of BeginBatch/EndBatch pairs; IsSuspended is true while it is above zero.
        /// </summary>
        int batchCount;

        /// <summary>
        /// The current asynchronous layout, or null when none is running; its completion handler
        /// compares itself against this field so that replaced or cancelled operations are ignored.
        /// </summary>
        AsyncOp<v.OL> pendingLayout;

        /// <summary>
        /// When non-null, node and item bounds are read from this result instead of from the nodes;
        /// CompleteLayout applies it to the layout state and clears it.
        /// </summary>
        v.OL layoutResult;
        #endregion
        #region Constructor(s)

        /// <summary>
        /// The view is cast to v.Or to obtain both canvases, the layout engine and the motion
        /// sources; a missing canvas, or canvases with different animation controllers, throws
        /// InvalidOperationException.
        /// </summary>
        internal GraphPresenterBase(EEB host, v.Oc view, XM graphHost, Q.kL animationControlGroup) : base(host, animationControlGroup) {
            this.view = view;
            this.graphHost = graphHost;
            canvas = ((v.Or)view).HU();
            overviewCanvas = ((v.Or)view).HO();
            if (canvas == null || overviewCanvas == null)
                throw new InvalidOperationException("IDualGraphView must provide both a normal canvas and an overview canvas");

            animationController = canvas.ss();
            animationController.HV(new EventHandler(AnimationController_AnimationCycleCompleted));

            if (animationController != overviewCanvas.ss())
                throw new InvalidOperationException("Canvas and an OverviewCanvas must use the same AnimationController");

            layoutEngine = ((v.Or)view).HG();
            canvasLayout = new wd(((v.Or)view).HU(), UpdateDetailLevel);
            overviewLayout = new wd(overviewCanvas, UpdateDetailLevel);
            this.settings = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings(base.n.CV("Graph"));
            allLayouts = new wd[] { canvasLayout, overviewLayout };

            canvas.sc().HB(new EventHandler(Canvas_ViewPortChanged));
            overviewCanvas.sc().HB(new EventHandler(OverviewCanvas_ViewPortChanged));

            normalMotion = new MG(((v.Or)view).Hj(), true);
            overviewMotion = new MG(((v.Or)view).HW(), true);

            // Subscribed after every readonly field is assigned, so OnPropertyChanged overrides
            // only ever run on a fully built presenter.
            this.settings.PropertyChanged += Settings_PropertyChanged;
            CanvasDetailsChanged();
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Hook for subclasses; receives every settings PropertyChanged notification through
        /// Settings_PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs settings) {
        }

        /// <inheritdoc />
        protected internal override void PreferencesChanged() {
            base.PreferencesChanged();
            // Running CanvasDetailsChanged here as well as in the constructor refreshes the canvas
            // details at creation and again on each preference change.
            CanvasDetailsChanged();
        }

        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            OnPropertyChanged(e);
        }


        #region IDisposable Members

        /// <inheritdoc />
        public override void Dispose() {
            base.Dispose();
            canvas.sc().Hf(new EventHandler(Canvas_ViewPortChanged));
        }

        #endregion
        /// <summary>
        /// Ignored while a batch is open. Without a layout request it recenters on the selection at
        /// once with no required bounds; with a request it passes an empty rectangle to Canvas.Af.
        /// </summary>
        void Canvas_ViewPortChanged(object sender, EventArgs e) {
            if (!IsSuspended) {
                if (!LayoutRequested) {
                    CenterOnSelection(GetTargetBounds(null), TimeSpan.Zero);
                } else {
                    Canvas.Af(RectangleD.Empty);
                }
            }
        }

        #endregion
        #region Public Properties

        /// <summary>Gets the current layout.</summary>
        public v.OJ Layout {
            get { return layout; }
        }

        public wd CanvasLayout {
            get { return canvasLayout; }
        }

        public wd OverviewLayout {
            get { return overviewLayout; }
        }

        /// <summary>Gets the content canvas.</summary>
        /// <value>The canvas.</value>
        public v.XT Canvas {
            get { return canvas; }
        }

        /// <summary>Gets the overview canvas.</summary>
        /// <value>The canvas.</value>
        public v.XT OverviewCanvas {
            get { return overviewCanvas; }
        }

        /// <summary>Gets the animation controller.</summary>
        /// <value>The animation controller.</value>
        public v.aX AnimationController {
            get { return animationController; }
        }

        public v.Oc View {
            get { return view; }
        }

        public XM GraphHost {
            get { return graphHost; }
        }

        public bool IsSuspended {
            get { return batchCount > 0; }
        }

        public v.Of FocusedItem {
            get { return focusedItem; }
            set { focusedItem = value; }
        }

        /// <summary>
        /// The object cast forces a reference comparison, so any overloaded equality on v.ON is
        /// bypassed and assigning the same instance does nothing.
        /// </summary>
        public v.ON Highlight {
            get { return highlight; }
            set {
                if ((object)highlight != value) {
                    highlight = value;
                }
            }
        }

        public GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings GraphSettings {
            get { return settings; }
        }

        /// <summary>
        /// Fixed durations: 0.8 seconds for zooming and 0.6 seconds for panning.
        /// </summary>
        public TimeSpan ZoomDuration {
            get { return TimeSpan.FromSeconds(0.8); }
        }

        public TimeSpan PanDuration {
            get { return TimeSpan.FromSeconds(0.6); }
        }

        public bool IsUpdating {
            get { return isUpdating; }
            private set { isUpdating = value; }
        }

        /// <summary>Gets or sets the highlight color.</summary>
        /// <value>The color.</value>
        public Color HighlightColor {
            get { return highlightColor; }
            set { highlightColor = value; }
        }

        public double HighlightWidth {
            get { return highlightWidth; }
            set { highlightWidth = value; }
        }

        /// <summary>Gets or sets the overview color.</summary>
        /// <value>The color.</value>
        public Color OverviewColor {
            get { return overviewColor; }
            set { overviewColor = value; }
        }

        public double OverviewWidth {
            get { return overviewWidth; }
            set { overviewWidth = value; }
        }

        /// <summary>
        /// When an override returns false, CompleteLayout returns at once and leaves the layout
        /// state and both wrappers untouched.
        /// </summary>
        public virtual bool SupportsLayout {
            get { return true; }
        }

        internal MG NormalMotion {
            get { return normalMotion; }
        }

        internal MG OverviewMotion {
            get { return overviewMotion; }
        }
        #endregion
        #region Protected Properties
        protected void ClearLayoutRequest() {
            layoutRequested = false;
        }

        protected bool LayoutRequested {
            get { return layoutRequested; }
        }
        #endregion

        #region Internal Methods

        /// <summary>Begins a batch of updates.</summary>
        /// <param name="requestLayout">if set to <c>true</c> a layout is requested.</param>
        public void BeginBatchWithLayout(bool requestLayout) {
            // The counter is raised before the check, so only the 0→1 transition calls yV on SQ
            // controllers. For Begin, Begin, End, End, yV runs once at the first call and yE once
            // at the last; nested calls can still mark a layout request.
            ++batchCount;
            if (requestLayout) {
                layoutRequested = true;
            }

            if (batchCount == 1) {
                foreach (v.XO controller in canvas.qc()) {
                    SQ batchController = controller as SQ;
                    if (batchController != null) {
                        batchController.yV();
                    }
                }
            }
        }

        public void BeginBatch() {
            BeginBatchWithLayout(false);
        }

        /// <summary>
        /// Only the 1→0 transition calls yE; each call has to pair with an earlier begin, which
        /// CenterOnFocus guarantees with try/finally.
        /// </summary>
        public void EndBatch() {
            --batchCount;
            if (batchCount == 0) {
                foreach (v.XO controller in canvas.qc()) {
                    SQ batchController = controller as SQ;
                    if (batchController != null) {
                        batchController.yE();
                    }
                }
            }
        }
        #endregion

        public virtual bool IsIdle {
            get { return pendingLayout == null; }
        }

        /// <summary>
        /// Cancelling first prevents an earlier asynchronous layout from completing later and
        /// replacing the result shown here.
        /// </summary>
        public void LayoutSynchronously(wc options, v.OB anchor, bool[] isHighlighted) {
            CancelPendingLayout();
            v.Ow[] items = GetLayoutItems();
            v.Of focus = focusedItem;
            v.OL result = layoutEngine.A(items, focus, isHighlighted);
            ShowLayoutResult(options, anchor, result);
        }

        public AsyncOp<v.OL> LayoutAsync(wc options, v.OB anchor, bool[] isHighlighted) {
            CancelPendingLayout();
            v.Ow[] items = GetLayoutItems();
            v.Of focus = focusedItem;
            pendingLayout = layoutEngine.d(items, focus, isHighlighted);
            // Captures options and anchor. If a later LayoutAsync or CancelPendingLayout has
            // replaced pendingLayout, the sender no longer matches and the stale completion is
            // dropped; a matching one clears the field and shows the result only when one exists.
            pendingLayout.Completed += delegate(object sender, OperationCompletedEventArgs<v.OL> e) {
                if ((object)pendingLayout == sender) {
                    pendingLayout = null;
                    if (((OperationCompletedEventArgs)e).HasResult)
                        ShowLayoutResult(options, anchor, e.Result);
                }
            };

            NormalMotion.B = pendingLayout;
            return pendingLayout;
        }

        /// <summary>
        /// The overview zoom is computed before the overview wrapper is filled, because its detail
        /// level depends on that zoom; no step animates, and the batch keeps viewport handlers
        /// quiet throughout.
        /// </summary>
        void InitializeData() {
            BeginBatch();
            canvasLayout.F(layout, wZ.Default);
            double zoomLevel = Zoom(TimeSpan.Zero);
            overviewDetailLevel = GetDetailLevelFromZoom(zoomLevel);
            overviewLayout.F(layout, overviewDetailLevel);

            ApplyTargetView(TimeSpan.Zero);
            EndBatch();
        }

        /// <summary>
        /// The batch opened here is left open and closed by OnAnimationCompleted, registered at the
        /// end. The wrappers always receive animationDuration, but the view only moves with
        /// animation when options include wc.Animate.
        /// </summary>
        void ShowNewData(wc options, v.OB anchor, TimeSpan animationDuration) {
            BeginBatch();
            animationController.QK();

            canvasLayout.i(layout, layoutResult, anchor, wZ.Default, animationDuration, null);
            double zoomLevel = Zoom(animationDuration);
            overviewDetailLevel = GetDetailLevelFromZoom(zoomLevel);
            overviewLayout.i(layout, layoutResult, anchor, overviewDetailLevel, animationDuration, null);
            ApplyTargetView((options & wc.Animate) != 0 ? animationDuration : TimeSpan.Zero);
            animationController.HA(new v.aE(this.OnAnimationCompleted));
        }

        /// <summary>
        /// Maps overview zoom to detail: 0.5 or more gives Default, 0.4 gives PlotNoBorders, 0.1
        /// gives LocatorNoBorders, and 0 (what Zoom returns when any bounds are empty) gives
        /// Hidden.
        /// </summary>
        static wZ GetDetailLevelFromZoom(double zoomLevel) {
            if (zoomLevel >= 0.5)
                return wZ.Default;
            if (zoomLevel >= 0.3)
                return wZ.PlotNoBorders;
            if (zoomLevel > 0)
                return wZ.LocatorNoBorders;
            else
                return wZ.Hidden;
        }

        /// <summary>
        /// Pads the source by the sO() size on every side, fits it into destSize without zooming
        /// above 1, and centers the spare room on the looser axis. Example: source 1000x400 at
        /// origin, padding 50x50, dest 200x200 gives padded 1100x500, zoom min(0.1818, 0.4) =
        /// 0.1818, visible height 1100, so Y moves up by 300 and location is (-50, -350).
        /// </summary>
        void ZoomAndCenter(RectangleD sourceBounds, SizeD destSize, out double zoom, out PointD location) {
            double boundsWidth = sourceBounds.Width + overviewCanvas.sO().Width * 2;
            double boundsHeight = sourceBounds.Height + overviewCanvas.sO().Height * 2;
            double boundsZoomX = destSize.Width / boundsWidth;
            double boundsZoomY = destSize.Height / boundsHeight;
            location = new PointD(
                sourceBounds.X - overviewCanvas.sO().Width,
                sourceBounds.Y - overviewCanvas.sO().Height);

            zoom = Math.Min(boundsZoomX, boundsZoomY);
            zoom = Math.Min(1, zoom);

            double visibleWidth = destSize.Width / zoom;

            if (visibleWidth > boundsWidth)
                location.X -= (visibleWidth - boundsWidth) / 2;

            double visibleHeight = destSize.Height / zoom;
            if (visibleHeight > boundsHeight)
                location.Y -= (visibleHeight - boundsHeight) / 2;
        }

        /// <summary>
        /// Returns 0, leaving the overview unchanged, when content or overview bounds are empty.
        /// With a positive tween and non-empty animated bounds, the overview moves to the final
        /// zoom and location over tweenTime; otherwise it jumps at once. Either way the final zoom
        /// is returned.
        /// </summary>
        double Zoom(TimeSpan tweenTime) {
            RectangleD contentBounds = canvas.su();
            RectangleD overviewBounds = overviewCanvas.sc().q();

            if (contentBounds.Width > 0 && contentBounds.Height > 0 && overviewBounds.Width > 0 && overviewBounds.Height > 0) {
                double zoom;
                PointD location;
                ZoomAndCenter(contentBounds, overviewBounds.Size, out zoom, out location);

                if (tweenTime.Ticks > 0) {
                    RectangleD animatedContentBounds = canvas.sX();
                    RectangleD animatedOverviewBounds = overviewCanvas.sc().L();

                    if (animatedContentBounds.Width > 0 && animatedContentBounds.Height > 0 && animatedOverviewBounds.Width > 0 && animatedOverviewBounds.Height > 0) {
                        double animatedZoom = animatedOverviewBounds.Width / animatedContentBounds.Width;

                        PointD animatedLocation;
                        ZoomAndCenter(animatedContentBounds, animatedOverviewBounds.Size, out animatedZoom, out animatedLocation);

                        overviewCanvas.O(zoom, location, false, tweenTime);
                        return zoom;
                    }
                }

                overviewCanvas.O(zoom, location, false, TimeSpan.Zero);

                return zoom;
            }

            return 0;
        }

        /// <summary>Called before a layout is performed.</summary>
        protected virtual void OnBeforeLayout() {
        }

        /// <summary>Called after a layout has been performed.</summary>
        protected virtual void OnAfterLayout() {
        }

        /// <summary>
        /// Prefers bounds from the pending layout result; with no result, falls back to the node's
        /// own HA() bounds.
        /// </summary>
        public RectangleD? GetNodeBounds(v.Of node) {
            if (layoutResult != null)
                return layoutResult.UQ(node);
            else
                return new RectangleD?(node.HA());
        }

        public RectangleD? GetNormalBounds(v.Of node) {
            return canvasLayout.Xr(node);
        }

        /// <summary>
        /// Only v.Of items are measured; other items, or nodes for which Canvas.fS yields no value,
        /// give RectangleD.Empty.
        /// </summary>
        public RectangleD GetItemBounds(v.OS item) {
            RectangleD? layoutBounds = null;

            v.Of node = item as v.Of;
            if (node != null)
                layoutBounds = Canvas.fS(node.HA());

            if (layoutBounds.HasValue)
                return Canvas.HG(layoutBounds.Value);

            return RectangleD.Empty;
        }

        /// <summary>
        /// The base returns Empty, which CenterOnSelection treats as no constraint; subclasses
        /// override to supply target bounds.
        /// </summary>
        public virtual RectangleD GetTargetBounds(v.OL result) {
            return RectangleD.Empty;
        }

        /// <summary>
        /// Without a layout request the selection is centered within the target bounds; with one,
        /// the target bounds are passed to Canvas.T instead.
        /// </summary>
        internal void ApplyTargetView(TimeSpan tweenTime) {
            RectangleD targetBounds = GetTargetBounds(layoutResult);
            if (!LayoutRequested) {
                CenterOnSelection(targetBounds, tweenTime);
                return;
            }

            Canvas.T(targetBounds, tweenTime);
        }

        /// <summary>
        /// The result is applied to the layout state and cleared before both wrappers are
        /// refreshed, so they read committed positions and GetNodeBounds falls back to node bounds
        /// afterwards.
        /// </summary>
        void CompleteLayout() {
            if (!SupportsLayout) return;

            canvas.su();
            layout.pp();
            if (layoutResult != null) {
                layoutResult.UO(layout);
                layoutResult = null;
            }

            canvasLayout.F(layout, wZ.Default);
            overviewLayout.F(layout, overviewDetailLevel);
        }

        void OnLayoutBoundsChanged(RectangleD oldBounds, RectangleD newBounds) {
        }

        /// <summary>
        /// Clearing the field after Cancel makes the completion handler's sender check fail, so
        /// nothing from the cancelled operation is shown.
        /// </summary>
        protected void CancelPendingLayout() {
            if (pendingLayout != null) {
                ((AsyncOp)pendingLayout).Cancel();
                pendingLayout = null;
            }
        }

        protected bool HasPendingLayout {
            get { return pendingLayout != null; }
        }

        /// <summary>
        /// Keeps the current zoom, centers the selected node horizontally and places the top at the
        /// higher of the content top and the node top, less the sO() height. Example: node X=400,
        /// width 200, viewport width 800, zoom 2 gives X = 500 - 200 = 300. Non-empty
        /// requiredBounds let Canvas.w adjust the location; with no selection, Canvas.T receives an
        /// empty rectangle.
        /// </summary>
        protected void CenterOnSelection(RectangleD requiredBounds, TimeSpan animationDuration) {
            v.Of selectedItem = SelectedItem;
            if (selectedItem != null) {
                RectangleD layoutBounds = selectedItem.HA();

                RectangleD? transformedBounds = GetNodeBounds(selectedItem);
                if (transformedBounds.HasValue)
                    layoutBounds = transformedBounds.Value;

                double centerX = layoutBounds.X + layoutBounds.Width / 2d;
                double visitedZoom = Canvas.Qd();
                RectangleD viewPort = Canvas.sc().q();
                PointD newLocation = new PointD(
                    centerX - viewPort.Width / 2d / visitedZoom,
                    Math.Min(Canvas.su().Y, layoutBounds.Y) - Canvas.sO().Height);

                if (!requiredBounds.IsEmpty)
                    Canvas.w(requiredBounds, ref newLocation);
                Canvas.O(visitedZoom, newLocation, true, animationDuration);
                return;
            }
            Canvas.T(RectangleD.Empty, animationDuration);
        }

        /// <summary>
        /// Falls back to the whole content bounds when there is no focused item or it has no
        /// bounds. When the content fits vertically it is top-aligned with a 20-unit margin: Y=100,
        /// height 50, visible height 600 at zoom 1 gives y = 80.
        /// </summary>
        public void CenterOnFocus(bool animate) {
            BeginBatch();
            try {
                RectangleD visibleArea = Canvas.sc().q();
                RectangleD bounds = canvas.su();
                double zoom = Canvas.Qd();

                if (focusedItem != null) {
                    RectangleD? nodeBounds = GetNodeBounds(focusedItem);
                    if (nodeBounds.HasValue)
                        bounds = nodeBounds.Value;
                }

                double centerX = bounds.X + bounds.Width / 2d;
                double centerY = bounds.Y + bounds.Height / 2d;
                double x = centerX - visibleArea.Width / 2d / zoom;
                double y = centerY - visibleArea.Height / 2d / zoom;

                if (bounds.Height < visibleArea.Height / zoom)
                    y = bounds.Y - 20d;

                canvas.O(zoom, new PointD(x, y), true, animate ? TimeSpan.FromSeconds(0.5) : TimeSpan.Zero);
            } finally {
                EndBatch();
            }
        }

        /// <summary>Scrolls the canvas so that the specified item becomes visible.</summary>
        public void RevealItem(v.ON item, v.Of target, TimeSpan animationTime) {
            // Scrolls horizontally by the distance from the visible center to the item center,
            // keeping zoom. Vertical scrolling happens only with a target: if its bottom is within
            // the sO() height of the visible bottom, it scrolls down until that gap equals the
            // margin (margin 20, gap 10 gives dy 10); otherwise a top closer than the margin
            // scrolls up.
            RectangleD? sourceBounds;
            if (layoutResult != null)
                sourceBounds = layoutResult.UU(item);
            else
                sourceBounds = item.Hl();
            if (sourceBounds.HasValue) {
                v.XT source = Canvas;
                PointD sourceItemCenter = sourceBounds.Value.CenterPoint;

                RectangleD visibleArea = source.sv();
                PointD visibleAreaCenter = visibleArea.CenterPoint;
                double dx = sourceItemCenter.X - visibleAreaCenter.X;
                double dy = 0;

                if (target != null) {
                    RectangleD targetBounds = target.HA();

                    double dbottom = visibleArea.Bottom - targetBounds.Bottom;

                    if (dbottom < canvas.sO().Height) {
                        dy = canvas.sO().Height - dbottom;
                    } else {
                        double dtop = targetBounds.Top - visibleArea.Top;
                        if (dtop < canvas.sO().Height)
                            dy = dtop - canvas.sO().Height;
                    }
                }

                PointD origin = source.Qy();

                PointD newLocation = new PointD(
                    origin.X + dx,
                    source.Qy().Y + dy);

                Canvas.O(Canvas.Qd(), newLocation, true, animationTime);
            }
        }

        /// <summary>
        /// The base returns an empty array; subclasses supply the items the layout engine
        /// positions.
        /// </summary>
        protected virtual v.Ow[] GetLayoutItems() {
            return GaltaVan.Collections.ArrayUtilities<v.Ow>.Empty;
        }

        /// <summary>
        /// layout stays null until this runs, and CompleteLayout and the wrapper refreshes
        /// dereference it.
        /// </summary>
        protected void CreateLayoutState() {
            layout = layoutEngine.HX();
        }

        /// <summary>
        /// The closing Canvas.i call is in finally, so it runs even if ApplyToItem throws part way
        /// through the items.
        /// </summary>
        internal void ApplyToItems(IEnumerable<v.OS> items, TimeSpan animationDuration) {
            Canvas.sW();
            try {
                foreach (v.OS item in items) {
                    ApplyToItem(item, animationDuration);
                }
            } finally {
                Canvas.i((v.aE)null);
            }
        }

        /// <summary>
        /// Runs when the animation registered by ShowNewData finishes; commits the layout and
        /// closes the batch that ShowNewData left open.
        /// </summary>
        void OnAnimationCompleted() {
            CompleteLayout();
            EndBatch();
        }

        void FinishLayout() {
            CompleteLayout();
            EndBatch();
        }

        /// <summary>
        /// Runs the same sW then i(null) pair that ApplyToItems places around its item updates,
        /// here with no items in between.
        /// </summary>
        void Canvas_ItemsChanged(object sender, EventArgs e) {
            Canvas.sW();
            Canvas.i((v.aE)null);
        }
    }
}
