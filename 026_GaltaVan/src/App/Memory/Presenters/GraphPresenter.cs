/*
 * Coordinates a main graph canvas, an overview canvas, node and edge animation states and a
 * pluggable set of layout engines for subclasses that present graph diagrams. Present cancels any
 * outstanding layout operation, then passes the layout filters, the focus node and the options
 * through J.Tp to n. LayoutCompletionHandler accepts a result only from the operation still held
 * in pendingOperation. ApplyLayout and RefreshLayout run the same sequence: node state, overview
 * fit, edge layout kind chosen from the overview scale, edge state, then reveal; ApplyLayout
 * finishes later in a work-queue callback that commits the layout and resumes. A suspend counter
 * tells IStyleOverride tools on the canvas to pause on the first suspend and continue on the last
 * resume, and pendingRefresh decides whether the view is aimed at the focus node or at the whole
 * layout bounds.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using GaltaVan.NetMemProfiler.Visualization;

#endregion

namespace App.Memory.Presenters
{
    /// <summary>
    /// Base for presenters of graph diagrams, hiding types of graph and nodes.
    /// </summary>
    public abstract partial class GraphPresenter : ControllerBase
    {
        static readonly ILogger logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenter");

        static readonly StopwatchEx layoutStopwatch = new StopwatchEx("PerformIncrementalLayout");

        /// <summary>
        /// Registries shared by every GraphPresenter in the process; RegisterEngineType and
        /// RegisterAuxiliaryType fill them, and CreateEngines and CreateAuxiliaries build fresh
        /// instances from them for one presenter.
        /// </summary>
        private static readonly i.NodeSet<Type> engineTypes = new i.NodeSet<Type>();
        private static readonly i.NodeSet<Type> auxiliaryTypes = new i.NodeSet<Type>();

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs arg0)
        {
        }

        /// <summary>
        /// The base class handles the change first, then AnimationsEnabled is recomputed from the
        /// InstanceGraphAnimation value read from R.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            base.PreferencesChanged();
            this.UpdateAnimationSetting();
        }

        private void UpdateAnimationSetting()
        {
            // Always and Never force the flag, and Auto turns it off inside a terminal server
            // (Remote Desktop) session. Any other value leaves the flag as it was.
            switch (base.R.InstanceGraphAnimation)
            {
                case t.InstanceGraphAnimationMode.Always:
                    AnimationsEnabled = true;
                    break;

                case t.InstanceGraphAnimationMode.Auto:
                    AnimationsEnabled = !SystemInformation.TerminalServerSession;
                    break;
                                        
                case t.InstanceGraphAnimationMode.Never:
                    AnimationsEnabled = false;
                    break;
            }         
        }

        void OnSettingsPropertyChanged(object arg0, PropertyChangedEventArgs queueEventArgs)
        {
            OnPropertyChanged(queueEventArgs);
        }

        public override void Dispose()
        {
            base.Dispose();
            mainCanvas.o().Sp(this.OnViewportChanged);
        }

        /// <summary>
        /// Ignored while suspended. With no pending refresh the focus is revealed at once with zero
        /// duration; GetLayoutBounds(null) returns Empty in this class, so RevealFocus skips its
        /// bounds adjustment unless a subclass override returns a rectangle. During a pending
        /// refresh the canvas receives an empty rectangle instead.
        /// </summary>
        private void OnViewportChanged(object arg0, EventArgs queueEventArgs)
        {            
            if (!this.IsSuspended)
            {
                if (!this.PendingRefresh)
                {
                    this.RevealFocus(this.GetLayoutBounds(null), TimeSpan.Zero);
                }
                else
                {
                    Canvas.mR(RectangleD.Empty);
                }
            }
        }

        public X.LayoutScheduler Scheduler
        {
            get
            {
                return scheduler;
            }
        }

        public Animation NodeAnimation
        {
            get
            {
                return nodeAnimationState;
            }
        }

        public Animation EdgeAnimation
        {
            get
            {
                return edgeAnimationState;
            }
        }

        public X.GraphCanvas Canvas
        {
            get
            {
                return mainCanvas;
            }
        }

        public X.GraphCanvas Overview
        {
            get
            {
                return overviewCanvas;
            }
        }


        public X.WorkQueue Dispatcher
        {
            get { return workQueue; }
        }

        public X.HostServices Host
        {
            get
            {
                return hostServices;
            }
        }

        public ControlHost Owner
        {
            get
            {
                return owner;
            }
        }

        public bool IsSuspended
        {
            get
            {
                return suspendCount > 0;
            }
        }

        public X.GraphNode2 Focus
        {
            get
            {
                return focusNode;
            }
            set
            {
                focusNode = value;
            }
        }

        public X.GraphSelection Selection
        {
            get
            {
                return selection;
            }
            set
            {
                if (selection != value)
                {
                    selection = value;
                }
            }
        }

        public GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings GraphSettings
        {
            get { return this.graphSettings; }
        }

        public TimeSpan ShowDelay
        {
            get
            {
                return TimeSpan.FromSeconds(0.8);
            }
        }

        public TimeSpan HideDelay
        {
            get
            {
                return TimeSpan.FromSeconds(0.6);
            }
        }

        /// <summary>
        /// Gets or sets whether to allow for animations.
        /// </summary>
        public bool AnimationsEnabled
        {
            get
            {
                return graphAnimated;
            }
            private set
            {
                graphAnimated = value;
            }
        }

        public Color HighlightColor
        {
            get
            {
                return highlightColor;
            }
            set
            {
                highlightColor = value;
            }
        }

        public double ZoomFactor
        {
            get
            {
                return zoomFactor;
            }
            set
            {
                zoomFactor = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
            }
        }

        public double Padding
        {
            get
            {
                return padding;
            }
            set
            {
                padding = value;
            }
        }

        public virtual bool CanPresent
        {
            get { return true; }
        }

        internal LayoutStore NodeLayout
        {
            get
            {
                return nodeLayoutStore;
            }
        }

        internal LayoutStore EdgeLayout
        {
            get
            {
                return edgeLayoutStore;
            }
        }

        /// <summary>
        /// This is the only place pendingRefresh is cleared; SuspendPresentation(true) sets it, and
        /// Resume leaves it set.
        /// </summary>
        protected void ClearPendingFlag()
        {
            this.pendingRefresh = false;
        }

        /// <summary>
        /// Gets the Boolean value indicating if the current/last operation started graph initialization.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the presenter is/was initializing the graph; otherwise, <c>false</c>.
        /// </value>
        protected bool PendingRefresh
        {
            get
            {
                return pendingRefresh;
            }
        }
        /// <summary>
        /// Nesting counter: only the transition from 0 to 1 calls OnSuspend on the IStyleOverride
        /// tools from mainCanvas.ux(), so nested suspends notify each tool once. For example,
        /// Suspend, Suspend, Resume leaves the count at 1 and IsSuspended true.
        /// </summary>
        public void SuspendPresentation(bool initializing)
        {
            suspendCount++;
            if (initializing)
                this.pendingRefresh = true;

            if (suspendCount == 1)
            {
                foreach (var uiToolBase in mainCanvas.ux())
                {
                    IStyleOverride tool = uiToolBase as IStyleOverride;
                    if (tool != null) {
                        tool.OnSuspend();
                    }
                }
            }
        }

        public void Suspend()
        {
            SuspendPresentation(false);
        }

        /// <summary>
        /// Tools get OnResume only on the call that brings the count to exactly zero, which matches
        /// the single OnSuspend sent by SuspendPresentation.
        /// </summary>
        public void Resume()
        {
            suspendCount--;
            if (suspendCount == 0)
            {
                foreach (var uiToolBase in mainCanvas.ux())
                {
                    IStyleOverride tool = uiToolBase as IStyleOverride;
                    if (tool != null)
                        tool.OnResume();
                }
            }
        }

        /// <summary>
        /// Idle means that no layout operation is outstanding; CancelPendingLayout and
        /// LayoutCompletionHandler both set pendingOperation back to null.
        /// </summary>
        public virtual bool IsIdle
        {
            get
            {
                return pendingOperation == null;
            }
        }

        /// <summary>
        /// Initiates asynchronous refresh.
        /// </summary>
        public void Present(PresentFlags flags, X.PresentationRequest request, bool[] options)
        {
            // Cancelling first also nulls pendingOperation, so a late completion from the old
            // operation no longer matches in LayoutCompletionHandler and its result is dropped.
            CancelPendingLayout();
            // The base GetLayoutFilters returns an empty array; subclasses can supply filters. The
            // current focusNode is the starting point handed to J.Tp.
            X.LayoutFilter[] builders = this.GetLayoutFilters();

            X.GraphNode2 discoveryStart = this.focusNode;
            X.LayoutResult graph = J.Tp(builders, discoveryStart, options);
            this.n(flags, request, graph);
        }

        /// <summary>
        /// Synchronous counterpart of ApplyLayout. It runs the same node, overview, edge and reveal
        /// steps through the s calls with no duration, inside its own Suspend/Resume pair.
        /// </summary>
        internal void RefreshLayout()
        {
            this.Suspend();
            this.nodeAnimationState.s(this.scheduler, LayoutKind.D);
            // FitOverview has to run before the edge step because its returned scale selects
            // finalLayoutKind; when there is nothing to fit, the scale is 0, which yields
            // LayoutKind.F.
            double overviewScale = this.FitOverview(TimeSpan.Zero);
            this.finalLayoutKind = SelectLayoutKind(overviewScale);
            this.edgeAnimationState.s(this.scheduler, this.finalLayoutKind);
            this.RevealLayout(TimeSpan.Zero);
            this.Resume();
        }

        /// <summary>
        /// Suspends without resuming here. The matching Resume comes from
        /// OnLayoutAnimationCompleted, which is handed to the work queue through SQ at the end, so
        /// IsSuspended stays true until that callback runs.
        /// </summary>
        private void ApplyLayout(PresentFlags flags, X.PresentationRequest request, TimeSpan duration)
        {
            this.Suspend();
            this.workQueue.Iz();

            this.nodeAnimationState.d(this.scheduler, this.layoutEngine, request, LayoutKind.D, duration, null);
            double overviewScale = this.FitOverview(duration);
            this.finalLayoutKind = SelectLayoutKind(overviewScale);
            this.edgeAnimationState.d(this.scheduler, this.layoutEngine, request, this.finalLayoutKind, duration, null);
            // The reveal uses the layout duration only when the r bit is set in flags; otherwise
            // RevealLayout gets TimeSpan.Zero.
            this.RevealLayout((flags & PresentFlags.r) != 0 ? duration : TimeSpan.Zero);

            this.workQueue.SQ(this.OnLayoutAnimationCompleted);
        }

        /// <summary>
        /// Thresholds on the overview scale: 0.5 or more gives D, 0.3 or more gives FP, anything
        /// above 0 gives n, and 0 or less gives F. For example, 0.4 gives FP and 0.1 gives n.
        /// CalculateFit caps the scale at 1, so D covers 0.5 to 1.
        /// </summary>
        private static LayoutKind SelectLayoutKind(double arg0)
        {
            if (arg0 >= 0.5)
            {
                return LayoutKind.D;
            }
            else if (arg0 >= 0.3)
            {
                return LayoutKind.FP;
            }
            else if (arg0 > 0)
            {
                return LayoutKind.n;
            }

            return LayoutKind.F;
        }

        /// <summary>
        /// Fits arg0, padded on every side by the overviewCanvas.uI() size, into a view of size
        /// arg1. The smaller axis ratio wins and is capped at 1 so small graphs are never enlarged,
        /// and the origin on the roomier axis moves back by half the spare length to centre it.
        /// Example: arg0 at (10,10) sized 980x480 with padding 10x10 in a 200x200 view pads to
        /// 1000x500, giving ratios 0.2 and 0.4 and scale 0.2 at origin (0,0). The view then spans
        /// 1000 units vertically, 500 more than needed, so Y becomes -250.
        /// </summary>
        private void CalculateFit(RectangleD arg0, SizeD arg1, out double scale, out PointD loc)
        {                        
            double toolWidth = arg0.Width + overviewCanvas.uI().Width*2;
            double toolHeight = arg0.Height + overviewCanvas.uI().Height*2;

            double widthQuotient = arg1.Width/toolWidth;
            double heightQuotient = arg1.Height/toolHeight;

            loc = new PointD(arg0.X - overviewCanvas.uI().Width, arg0.Y - overviewCanvas.uI().Height);
            scale = Math.Min(widthQuotient, heightQuotient);

            scale = Math.Min(1, scale);

            double graphWidth = arg1.Width/scale;
            if (graphWidth > toolWidth)
            {
                loc.X -= (graphWidth - toolWidth)/2;
            }

            double graphHeight = arg1.Height/scale;
            if (graphHeight > toolHeight)
            {
                loc.Y -= (graphHeight - toolHeight)/2;
            }
        }

        /// <summary>
        /// Fits all main-canvas content (uu) into the overview and returns the scale, or 0 when
        /// either rectangle lacks positive width and height. With a positive duration and valid
        /// destination rectangles (uv and o().X()), DW receives that duration; otherwise it gets
        /// zero. Both branches apply the scale and origin computed from the current rectangles.
        /// </summary>
        private double FitOverview(TimeSpan duration)
        {
            RectangleD graphUnitedBounds = this.mainCanvas.uu();
            RectangleD viewBounds = this.overviewCanvas.o().q();
            if (graphUnitedBounds.Width > 0 && graphUnitedBounds.Height > 0 &&
                viewBounds.Width > 0 && viewBounds.Height > 0)
            {
                double heapScale;
                PointD heapLocation;

                this.CalculateFit(graphUnitedBounds, viewBounds.Size, out heapScale, out heapLocation);                
                if (duration.Ticks > 0)
                {
                    RectangleD destGraphUnitedBounds = this.mainCanvas.uv();
                    RectangleD destViewBounds = this.overviewCanvas.o().X();

                    if (destGraphUnitedBounds.Width > 0 && destGraphUnitedBounds.Height > 0 &&
                        destViewBounds.Width > 0 && destViewBounds.Height > 0)
                    {                        
                        double destScale = destViewBounds.Width/destGraphUnitedBounds.Width;
                        PointD destLocation;

                        this.CalculateFit(destGraphUnitedBounds, destViewBounds.Size, out destScale, out destLocation);
                        this.overviewCanvas.DW(heapScale, heapLocation, false, duration);
                        return heapScale;
                    }
                }

                this.overviewCanvas.DW(heapScale,
                                    heapLocation, false, TimeSpan.Zero);

                return heapScale;
            }
            else
            {
                return 0;
            }
        }

        protected virtual void OnLayoutStarting()
        {
        }

        protected virtual void OnLayoutFinished()
        {
        }

        /// <summary>
        /// Gets the most recent bounds of the specified node.
        /// </summary>
        public RectangleD? TryGetFocusBounds(X.GraphNode2 arg0)
        {
            // While a layout engine is set, its bounds for the node take precedence. After
            // CommitLayout clears layoutEngine, the node's own VC() bounds are used.
            if (layoutEngine != null)
            {
                return layoutEngine.NC(arg0);
            }
            else
            {
                return arg0.VC();
            }
        }

        /// <summary>
        /// Gets the most recent bounds of the specified node in the animating drawing.
        /// </summary>
        public RectangleD? GetNodeBounds(X.GraphNode2 arg0)
        {
            return nodeAnimationState.m(arg0);
        }

        /// <summary>
        /// Gets the dimensions of an item for use in selection handling or similar.
        /// </summary>
        public RectangleD GetElementBounds(X.GraphElement arg0)
        {
            // Only GraphNode2 elements produce bounds: their VC() rectangle passes through
            // Canvas.nq and, when that has a value, through Canvas.SV. Any other element, or a
            // null from nq, gives RectangleD.Empty.
            RectangleD? bounds = null;

            X.GraphNode2 capturingNode = arg0 as X.GraphNode2;
            if (capturingNode != null)
            {
                bounds = Canvas.nq(capturingNode.VC());
            }

            if (bounds != null)
            {
                return Canvas.SV(bounds.Value);
            }

            return RectangleD.Empty;
        }

        /// <summary>
        /// Gets the graph layout/bounds.
        /// </summary>
        public virtual RectangleD GetLayoutBounds(X.LayoutResult arg0)
        {
            // The base returns Empty, so RevealFocus skips Canvas.i and RevealLayout passes an
            // empty rectangle to Canvas.n; a subclass override supplies real bounds.
            return RectangleD.Empty;
        }

        /// <summary>
        /// Updates the viewed scale/position.
        /// </summary>
        internal void RevealLayout(TimeSpan arg0)
        {
            // layoutEngine is null outside a layout. Without a pending refresh the focus is
            // revealed; during one, Canvas.n receives the whole layout bounds instead.
            RectangleD graphUnitedBounds = this.GetLayoutBounds(this.layoutEngine);

            if (!PendingRefresh)
            {
                this.RevealFocus(graphUnitedBounds, arg0);
            }
            else
            {
                this.Canvas.n(graphUnitedBounds, arg0);
            }
        }

        /// <summary>
        /// Does nothing when CanPresent is false, and in that case layoutEngine is also kept.
        /// Otherwise it hands the scheduler to the engine's NX and drops the engine, so later
        /// bounds queries fall back to node and selection bounds. It then resets node state with D
        /// and edge state with the finalLayoutKind chosen in ApplyLayout or RefreshLayout.
        /// </summary>
        private void CommitLayout()
        {
            if (!this.CanPresent) {
                return;
            }

            RectangleD uu = this.mainCanvas.uu();
            this.scheduler.o();
            if (this.layoutEngine != null)
            {
                this.layoutEngine.NX(this.scheduler);
                this.layoutEngine = null;
            }

            this.nodeAnimationState.s(this.scheduler, LayoutKind.D);
            this.edgeAnimationState.s(this.scheduler, this.finalLayoutKind);
        }

        private void OnFocusBoundsChanged(RectangleD oldBounds, RectangleD newBounds)
        {
        }

        protected void CancelPendingLayout()
        {
            if (this.pendingOperation != null)
            {
                this.pendingOperation.Cancel();
                this.pendingOperation = null;
            }
        }

        protected bool HasPendingLayout
        {
            get
            {
                return this.pendingOperation != null;
            }
        }

        /// <summary>
        /// Builds a location whose X is the centre of P's bounds minus half the view width in graph
        /// units (view width / IR), and whose Y is the higher of the content top and the node top,
        /// minus uI().Height. Example: a node at X 400 with width 100 centres at 450; a view 800
        /// wide at scale 2 spans 400 units, so X is 250. A non-empty bounds lets Canvas.i adjust
        /// the location first. When P is null, Canvas.n gets an empty rectangle.
        /// </summary>
        protected void RevealFocus(RectangleD bounds, TimeSpan duration)
        {
            bool anyBoundsSet = false;

            X.GraphNode2 emphasizedNode = this.P;
            if (emphasizedNode != null)
            {
                var ownBounds = emphasizedNode.VC();
                RectangleD? actualBounds = this.TryGetFocusBounds(emphasizedNode);
                if (actualBounds != null)
                {
                    ownBounds = actualBounds.Value;
                }

                var ownerCenterX = ownBounds.X + (ownBounds.Width) / 2;

                var imageScale = this.Canvas.IR();
                var graphBounds = this.Canvas.o().q();
                var contentBounds = this.Canvas.uu();
                var location = new PointD(
                    ownerCenterX - (graphBounds.Width / 2 / imageScale),
                    Math.Min(contentBounds.Y, ownBounds.Y) - this.Canvas.uI().Height);
                
                if (!bounds.IsEmpty)
                {
                    this.Canvas.i(bounds, ref location);                    
                }
                
                this.Canvas.DW(imageScale, location, true, duration);
                anyBoundsSet = true;
            }

            if (!anyBoundsSet)
            {
                this.Canvas.n(RectangleD.Empty, duration);
            }
        }

        /// <summary>
        /// The try/finally restores the suspend count even if a canvas call throws. The target is
        /// the focus node's bounds, or all content (uu) when there is no focus or no bounds for it,
        /// centred on both axes. A target shorter than the view (view height / IR) gets y 20 units
        /// above its top instead; for example, a view 600 high at scale 1.5 spans 400 units, so a
        /// 300-high target uses top minus 20. DW gets 0.5 s when animate is true, else zero.
        /// </summary>
        public void CenterOnFocus(bool animate)
        {

            this.Suspend();
            try
            {
                var viewBounds = this.Canvas.o().q();
                RectangleD focusBounds = this.mainCanvas.uu();

                if (focusNode != null)
                {
                    RectangleD? nodeBounds = this.TryGetFocusBounds(focusNode);
                    if (nodeBounds.HasValue)
                    {
                        focusBounds = nodeBounds.Value;
                    }
                }

                var ownerCenterX = focusBounds.X + (focusBounds.Width) / 2;
                var ownerCenterY = focusBounds.Y + (focusBounds.Height) / 2;

                var imageScale = this.Canvas.IR();

                var x = ownerCenterX - (viewBounds.Width / 2 / imageScale);
                var y = ownerCenterY - (viewBounds.Height / 2 / imageScale);

                if (focusBounds.Height < viewBounds.Height / imageScale)
                {
                    y = focusBounds.Y - 20;
                }
                

                this.mainCanvas.DW(imageScale, new PointD(x, y), true,
                                    animate ? TimeSpan.FromSeconds(0.5) : TimeSpan.Zero);
            }
            finally
            {
                this.Resume();
            }
        }

        /// <summary>
        /// Moves horizontally so the selection centre meets the centre of view.uG(), keeping scale
        /// IR. Vertical movement happens only when node is given: if the gap below the node is less
        /// than uI().Height, it shifts down by the shortfall; otherwise a short gap above the node
        /// gives a negative offset. Example: margin height 20 with a bottom gap of 5 gives yOffset
        /// 15. Null selection bounds means no move.
        /// </summary>
        public void ScrollToSelection(X.GraphSelection selection, X.GraphNode2 node, TimeSpan duration)
        {
            RectangleD? bounds;
            if (this.layoutEngine != null)
            {
                bounds = this.layoutEngine.NQ(selection);
            }
            else
            {
                bounds = selection.VG();
            }

            if (bounds != null)
            {
                X.GraphCanvas view = this.Canvas;
                var center = bounds.Value.CenterPoint;
                var graphBounds = view.uG();
                var focusBounds = graphBounds.CenterPoint;

                var deltaX = center.X - focusBounds.X;
                double yOffset = 0;
                RectangleD nodeBounds;
                if (node != null)
                {
                    nodeBounds = node.VC();
                    var unoccupiedToolBottom = graphBounds.Bottom - nodeBounds.Bottom;
                    if (unoccupiedToolBottom < this.Canvas.uI().Height)
                    {
                        var margin = this.Canvas.uI();
                        yOffset = margin.Height - unoccupiedToolBottom;
                    }
                    else
                    {
                        var unoccupiedTop = nodeBounds.Top - graphBounds.Top;

                        if (unoccupiedTop < this.Canvas.uI().Height)
                        {
                            yOffset = unoccupiedTop - this.Canvas.uI().Height;
                        }
                    }
                }

                var newGraphLocation = new PointD(view.IJ().X + deltaX, view.IJ().Y + yOffset);
                this.Canvas.DW(this.Canvas.IR(), newGraphLocation, true, duration);
            }
        }

        protected virtual X.LayoutFilter[] GetLayoutFilters()
        {
            return GaltaVan.Collections.ArrayUtilities<X.LayoutFilter>.Empty;
        }

        protected void InitializeScheduler()
        {
            this.scheduler = J.Vl();
        }

        /// <summary>
        /// Canvas.x() and Canvas.x(null) bracket the Rf calls, and the finally makes the closing
        /// call run even if Rf throws.
        /// </summary>
        internal void ShowElements(IEnumerable<X.GraphElement> elements, TimeSpan duration)
        {
            this.Canvas.x();
            try
            {
                foreach (var node in elements)
                {
                    this.Rf(node, duration);
                }
            }
            finally
            {
                this.Canvas.x(null);
            }
        }

        /// <summary>
        /// Only types with a public parameterless constructor are accepted, because CreateEngines
        /// builds instances through exactly that constructor. Assignability to LayoutEngine is
        /// checked only by the cast in CreateEngines.
        /// </summary>
        public static void RegisterEngineType(Type arg0)
        {
            ArgumentGuard.m(arg0, "factoryType");

            ConstructorInfo constructor = arg0.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
            {
                throw new ArgumentException("Type has no default constructor", "factoryType");
            }

            engineTypes.v(arg0);
        }

        /// <summary>
        /// Same rule as RegisterEngineType, for types that CreateAuxiliaries casts to
        /// AuxiliaryPlugin.
        /// </summary>
        public static void RegisterAuxiliaryType(Type arg0)
        {
            ArgumentGuard.m(arg0, "factoryType");

            ConstructorInfo constructor = arg0.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
            {
                throw new ArgumentException("Type has no default constructor", "factoryType");
            }

            auxiliaryTypes.v(arg0);
        }

        /// <summary>
        /// Each call builds new instances of every registered type and sets their H to this
        /// presenter.
        /// </summary>
        public LayoutEngine[] CreateEngines()
        {
            List<LayoutEngine> layouts = new List<LayoutEngine>();
            foreach (Type layoutType in engineTypes)
            {
                ConstructorInfo constructor = layoutType.GetConstructor(Type.EmptyTypes);
                LayoutEngine engine = (LayoutEngine) constructor.Invoke(null);
                engine.H = this;
                layouts.Add(engine);
            }

            return layouts.ToArray();
        }

        public AuxiliaryPlugin[] CreateAuxiliaries()
        {
            List<AuxiliaryPlugin> layouts = new List<AuxiliaryPlugin>();
            foreach (Type layoutType in auxiliaryTypes)
            {
                ConstructorInfo constructor = layoutType.GetConstructor(Type.EmptyTypes);
                AuxiliaryPlugin plugin = (AuxiliaryPlugin) constructor.Invoke(null);
                plugin.H = this;
                layouts.Add(plugin);
            }

            return layouts.ToArray();
        }

        /// <summary>
        /// Its Resume balances the Suspend made in ApplyLayout, so the callback has to run once for
        /// each ApplyLayout call.
        /// </summary>
        private void OnLayoutAnimationCompleted()
        {
            this.CommitLayout();
            this.Resume();
        }

        private void CompleteLayout()
        {
            this.CommitLayout();
            this.Resume();
        }

        void OnRedrawRequested(object arg0, EventArgs queueEventArgs)
        {
            this.Canvas.x();
            this.Canvas.x(null);
        }

        private sealed partial class LayoutCompletionHandler
        {
            public LayoutCompletionHandler()
            {
            }

            /// <summary>
            /// Acts only when the sender is still the pendingOperation reached through a, so a
            /// cancelled or superseded operation is ignored. A match clears pendingOperation, which
            /// makes IsIdle true, and forwards the result to n only when HasResult is set.
            /// </summary>
            public void OnLayoutCompleted(object arg0, OperationCompletedEventArgs<X.LayoutResult> queueEventArgs)
            {
                if (this.a.pendingOperation == arg0)
                {
                    this.a.pendingOperation = null;
                    if (queueEventArgs.HasResult)
                    {
                        this.a.n(this.W, this.y, queueEventArgs.Result);
                    }
                }
            }
        }
    }
}
