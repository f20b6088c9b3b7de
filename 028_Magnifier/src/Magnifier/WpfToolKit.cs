/*
 * Runs WPF animations in nested batches and draws a 3D lens magnifier from them. AnimationBatch
 * opens a TimelineGroup on the outermost BeginBatch. Clocks made through Schedule add
 * ProgressAnimation timelines to that group. The closing EndBatch turns the group into clocks
 * watched by a ClockCompletionWatcher, whose completion raises the group's changed event and then
 * the batch's ended callbacks. Opening a batch outside FlushPending first forces every running
 * watcher to finish. MagnifierAdorner builds a Viewport3D of lens segments, each textured by a
 * VisualBrush over one DrawingVisual that the renderer refills on each Refresh, and it rebuilds
 * that geometry only when the screen metrics change.
 */
namespace Magnifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using GaltaVan.Collections;
    using GaltaVan.UI;

    /// <summary>
    /// Nested BeginBatch/EndBatch calls share one TimelineGroup, and only the outermost EndBatch
    /// starts it. Each started group is tracked until its clocks finish or FlushPending forces them
    /// to finish.
    /// </summary>
    internal sealed class AnimationBatch : d.AnimationController
    {
        /// <summary>
        /// The group being collected while batchDepth is above zero. It is null between batches, so
        /// Schedule and CurrentGroup only see a group from inside a batch.
        /// </summary>
        TimelineGroup storyboard;

        /// <summary>
        /// One watcher per started group that has not finished yet. Entries remove themselves in
        /// their completion handler.
        /// </summary>
        readonly List<ClockCompletionWatcher> transitions = new List<ClockCompletionWatcher>();

        /// <summary>
        /// Nesting count. The group is created when it goes from 0 to 1 and started when it returns
        /// to 0.
        /// </summary>
        int batchDepth;

        /// <summary>
        /// Callbacks gathered from every EndBatch of the current batch. They are handed to that
        /// batch's watcher at the outermost close.
        /// </summary>
        d.DHH endedCallback;

        /// <summary>
        /// True while FlushPending is forcing watchers to finish. It stops re-entrant flushing and
        /// makes EndBatch run callbacks at once instead of starting clocks.
        /// </summary>
        bool inStop;

        public override void BeginBatch()
        {
            // Any animation still running from earlier batches is completed first, so a new batch
            // never overlaps a previous one.
            if (!this.inStop)
            {
                this.FlushPending();
            }

            if (batchDepth == 0)
            {
                this.storyboard = new TimelineGroup();
            }

            batchDepth++;
        }

        /// <summary>
        /// Every call must pair with an earlier BeginBatch. Callbacks from inner calls are merged
        /// and all run when the outermost batch's animations end.
        /// </summary>
        public override void EndBatch(d.DHH callbackOnEnded)
        {
            if (callbackOnEnded != null)
            {
                this.endedCallback += callbackOnEnded;
            }

            batchDepth--;
            if (batchDepth == 0)
            {
                this.pw(EventArgs.Empty);

                // Group and callbacks are copied to locals and the fields are cleared before any
                // callback runs, because those callbacks may open a new batch that reuses the
                // fields.
                d.DHH endedCallbackEvent = this.endedCallback;
                TimelineGroup sb = this.storyboard;
                this.storyboard = null;
                this.endedCallback = null;

                // During FlushPending no new clocks are started. The group is dropped and its
                // callbacks run at once, in the final else branch.
                if (!this.inStop)
                {
                    EventHandler onTransitionFinished = null;
                    ClockCompletionWatcher transition = null;
                    // Runs when this batch's watcher finishes. It removes the watcher from the
                    // list and runs the callbacks inside a batch of their own. Started by a
                    // natural clock finish (inStop false), that inner BeginBatch also forces any
                    // other pending watchers to finish. pj is raised only once no watcher is left.
                    onTransitionFinished =
                        delegate
                        {
                            // The watcher is captured by reference and assigned after this
                            // delegate is built, hence the null check.
                            if (transition != null)
                            {
                                this.transitions.Remove(transition);
                            }

                            this.BeginBatch();
                            try
                            {
                                if (endedCallbackEvent != null)
                                {
                                    endedCallbackEvent();
                                }

                                if (this.transitions.Count == 0)
                                {
                                    this.pj(EventArgs.Empty);
                                }
                            }
                            finally
                            {
                                this.EndBatch(null);
                            }
                        };

                    // CreateWatcher returns null when no timeline was added to the group. For
                    // example, a batch with no Schedule call ends without any clock.
                    transition = sb.CreateWatcher();

                    if (transition != null)
                    {
                        this.transitions.Add(transition);
                        transition.AddCompletedHandler(onTransitionFinished);
                    }
                    else
                    {
                        // No parent, just call callbacks immediately

                        if (endedCallbackEvent != null)
                        {
                            endedCallbackEvent();
                        }
                    }
                }
                else if (endedCallbackEvent != null)
                {
                    endedCallbackEvent();
                }
            }
        }

        /// <summary>
        /// True while at least one started group has not finished.
        /// </summary>
        public override bool HasPendingGroups
        {
            get
            {
                return this.transitions.Count > 0;
            }
        }

        internal TimelineGroup CurrentGroup
        {
            get
            {
                return this.storyboard;
            }
        }

        /// <summary>
        /// Wraps the work in its own batch. Called outside any batch, the returned clock starts
        /// straight away at the matching EndBatch. Inside a batch, it starts with the outermost
        /// EndBatch.
        /// </summary>
        public override d.IGraphAnimationClock Schedule(TimeSpan duration)
        {
            BeginBatch();
            try
            {
                return new ProgressAnimation(duration, this.storyboard);
            }
            finally
            {
                EndBatch(null);
            }
        }

        /// <summary>
        /// Forces all running watchers to complete synchronously, firing their completion handlers
        /// now.
        /// </summary>
        public override void FlushPending()
        {
            if (this.inStop)
            {
                return;
            }

            this.inStop = true;
            // Iterates backwards because each Complete call removes its watcher from this list
            // through the handler set in EndBatch.
            for (int i = this.transitions.Count - 1; i >= 0; i--)
            {
                this.transitions[i].Complete();
            }

            this.inStop = false;
        }
    }

    /// <summary>
    /// Gathers animation timelines and their target properties. It then turns them into clocks
    /// under one root, so they start and finish together.
    /// </summary>
    internal sealed class TimelineGroup
    {
        /// <summary>
        /// Root timeline: the single added timeline, or a ParallelTimeline holding all of them once
        /// there are two or more.
        /// </summary>
        Timeline parent;

        /// <summary>
        /// Which target property gets which child clock, by index into the clock array from
        /// CreateClocks.
        /// </summary>
        readonly List<TargetedAnimation> propDataList = new List<TargetedAnimation>();

        EventHandler completed;

        /// <summary>
        /// Binds a target and property to the index of its clock among the root's children.
        /// </summary>
        struct TargetedAnimation
        {
            internal readonly IAnimatable Target;

            internal readonly DependencyProperty Property;

            internal readonly int ClockIndex;

            internal TargetedAnimation(IAnimatable target, DependencyProperty targetProperty, int timelineIndex)
            {
                this.Target = target;
                this.Property = targetProperty;
                this.ClockIndex = timelineIndex;
            }
        }

        /// <summary>
        /// Lock-free add: if another thread swaps the delegate between read and write,
        /// CompareExchange returns the newer value and the loop retries with it.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler prev;
            EventHandler cur = this.completed;
            do
            {
                prev = cur;
                EventHandler next = (EventHandler)Delegate.Combine(prev, value);
                cur = Interlocked.CompareExchange(ref this.completed, next, prev);
            } while (!ReferenceEquals(cur, prev));
        }

        /// <summary>
        /// Returns the index that the timeline's clock will have in CreateClocks. For example,
        /// timelines added in order A, B, C get 0 (A stored alone), 1 (A and B wrapped in a new
        /// ParallelTimeline) and 2 (C appended).
        /// </summary>
        internal int AddTimeline(AnimationTimeline timeline)
        {
            if (this.parent == null)
            {
                // Optimize pattern of creating storyboard, adding multiple effects, and then running
                // Just run the first timeline
                this.parent = timeline;
                return 0;
            }

            // If the first timeline added was itself a ParallelTimeline, later ones are appended
            // to its children rather than wrapped.
            if (this.parent is ParallelTimeline)
            {
                ParallelTimeline parentTimeline = (ParallelTimeline)parent;
                int nextIndex = parentTimeline.Children.Count;

                parentTimeline.Children.Add(timeline);
                return nextIndex;
            }

            ParallelTimeline tl = new ParallelTimeline();

            tl.Children.Add(this.parent);
            tl.Children.Add(timeline);
            this.parent = tl;
            return 1;
        }

        /// <summary>
        /// Raised by ClockCompletionWatcher.Complete. ProgressAnimation uses it to learn that the
        /// group has finished.
        /// </summary>
        internal void RaiseChanged()
        {
            if (this.completed != null)
            {
                this.completed(this, EventArgs.Empty);
            }
        }

        internal void AddAnimation(
            IAnimatable target, DependencyProperty targetProperty, AnimationTimeline timeline)
        {
            int index = this.AddTimeline(timeline);
            this.propDataList.Add(new TargetedAnimation(target, targetProperty, index));
        }

        /// <summary>
        /// Returns one AnimationClock per timeline, in AddTimeline index order, and the root clock
        /// in rootClock. For an empty group it returns an empty array and a null root.
        /// </summary>
        AnimationClock[] CreateClocks(out Clock rootClock)
        {
            if (this.parent != null)
            {
                ParallelTimeline gs = this.parent as ParallelTimeline;
                if (gs != null)
                {
                    ClockGroup clock = gs.CreateClock();
                    rootClock = clock;

                    // Each child is cast to AnimationClock, which holds because AddTimeline only
                    // accepts AnimationTimeline children.
                    AnimationClock[] timelineClocks = new AnimationClock[clock.Children.Count];
                    for (int i = 0; i < timelineClocks.Length; i++)
                    {
                        timelineClocks[i] = (AnimationClock)clock.Children[i];
                    }

                    return timelineClocks;
                }
                else
                {
                    // A single timeline is its own root clock, which matches the index 0 that
                    // AddTimeline returned for it.
                    AnimationClock singleClock = (AnimationClock)this.parent.CreateClock();
                    
                    rootClock = singleClock;
                    return new AnimationClock[] { singleClock };

                }
            }

            rootClock = null;
            return ArrayUtilities<AnimationClock>.Empty;
        }

        /// <summary>
        /// Builds the clocks, applies them to their target properties and returns a watcher on the
        /// root clock. It returns null when nothing was added.
        /// </summary>
        internal ClockCompletionWatcher CreateWatcher()
        {
            if (this.parent != null)
            {
                // With acceleration and deceleration each at 0.5, the whole group speeds up over
                // its first half and slows down over its second half.
                this.parent.AccelerationRatio = 0.5;
                this.parent.DecelerationRatio = 0.5;
            }

            Clock parentClock;
            var animClocks = this.CreateClocks(out parentClock);

            if (parentClock != null)
            {
                foreach (TargetedAnimation data in this.propDataList)
                {
                    if (data.Target != null)
                    {
                        // Entries without a target, such as a ProgressAnimation's timeline, get a
                        // clock but are not applied to any property.
                        data.Target.ApplyAnimationClock(data.Property, animClocks[data.ClockIndex]);
                    }
                }
                return new ClockCompletionWatcher(this, parentClock);
            }

            return null;
        }
    }

    /// <summary>
    /// A clock that reports eased progress from 0 to 1 over a duration. It runs inside a
    /// TimelineGroup and is stopped when that group finishes.
    /// </summary>
    internal sealed class ProgressAnimation : d.IGraphAnimationClock
    {
        readonly DoubleAnimation anim;

        private TimelineGroup sb;

        /// <summary>
        /// Null until the first time tick, then the clock's current progress.
        /// </summary>
        private double? latestProgress;

        private readonly TimeSpan duration;

        /// <summary>
        /// Set once the group finishes. After that, progress stops updating and the completed event
        /// does not fire again.
        /// </summary>
        bool isStopped;

        EventHandler stoppedCallBack;
        EventHandler progressCallBack;

        internal ProgressAnimation(TimeSpan duration, TimelineGroup sb)
        {
            this.sb = sb;
            this.duration = duration;
            // A 0-to-1 DoubleAnimation with no target. Its clock is used only to read
            // CurrentProgress.
            this.anim = new DoubleAnimation(0, 1, new Duration(duration));
            this.sb.AddTimeline(this.anim);

            this.sb.AddChangedHandler(OnCompleted);
            // The handler is attached to the timeline, so it fires for the clock made from it
            // later in CreateWatcher. The sender is that clock.
            this.anim.CurrentTimeInvalidated += ProgressCurrentTimeInvalidated;
        }

        public double? Progress
        {
            get
            {
                return this.latestProgress;
            }
        }

        /// <summary>
        /// Explicit interface members d, x and k forward to the completed and progress-changed
        /// handlers and to Progress.
        /// </summary>
        event EventHandler d.IGraphAnimationClock.d
        {
            add { this.AddCompletedHandler(value); }
            remove { this.RemoveCompletedHandler(value); }
        }

        event EventHandler d.IGraphAnimationClock.x
        {
            add { this.AddProgressChangedHandler(value); }
            remove { this.RemoveProgressChangedHandler(value); }
        }

        double? d.IGraphAnimationClock.k
        {
            get { return this.Progress; }
        }

        /// <summary>
        /// Same compare-and-retry add as TimelineGroup.AddChangedHandler. The three accessors below
        /// use the same loop with Delegate.Remove or for the completed list.
        /// </summary>
        public void AddProgressChangedHandler(EventHandler value)
        {
            EventHandler prev;
            EventHandler cur = this.progressCallBack;
            do
            {
                prev = cur;
                EventHandler next = (EventHandler)Delegate.Combine(prev, value);
                cur = Interlocked.CompareExchange(ref this.progressCallBack, next, prev);
            } while (!ReferenceEquals(cur, prev));
        }

        public void RemoveProgressChangedHandler(EventHandler value)
        {
            EventHandler prev;
            EventHandler cur = this.progressCallBack;
            do
            {
                prev = cur;
                EventHandler next = (EventHandler)Delegate.Remove(prev, value);
                cur = Interlocked.CompareExchange(ref this.progressCallBack, next, prev);
            } while (!ReferenceEquals(cur, prev));
        }

        public void AddCompletedHandler(EventHandler value)
        {
            EventHandler prev;
            EventHandler cur = this.stoppedCallBack;
            do
            {
                prev = cur;
                EventHandler next = (EventHandler)Delegate.Combine(prev, value);
                cur = Interlocked.CompareExchange(ref this.stoppedCallBack, next, prev);
            } while (!ReferenceEquals(cur, prev));
        }

        public void RemoveCompletedHandler(EventHandler value)
        {
            EventHandler prev;
            EventHandler cur = this.stoppedCallBack;
            do
            {
                prev = cur;
                EventHandler next = (EventHandler)Delegate.Remove(prev, value);
                cur = Interlocked.CompareExchange(ref this.stoppedCallBack, next, prev);
            } while (!ReferenceEquals(cur, prev));
        }

        /// <summary>
        /// Group finish means this clock is done. The isStopped guard makes the completed handlers
        /// run at most once.
        /// </summary>
        void OnCompleted(object sender, EventArgs e)
        {
            if (!this.isStopped)
            {
                this.isStopped = true;

                if (this.stoppedCallBack != null)
                {
                    this.stoppedCallBack(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Stores the clock's progress and notifies listeners on each time change until the group
        /// finishes.
        /// </summary>
        void ProgressCurrentTimeInvalidated(object sender, EventArgs e)
        {
            if (!this.isStopped)
            {
                AnimationClock ac = (AnimationClock)sender;
                this.latestProgress = ac.CurrentProgress;
                if (this.progressCallBack != null)
                {
                    this.progressCallBack(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Watches a group's root clock and runs completion once, on natural finish or when Complete is
    /// called early.
    /// </summary>
    internal sealed class ClockCompletionWatcher
    {
        TimelineGroup storyboard;

        readonly Clock rootClock;

        bool stopped;

        EventHandler completedCallback;

        /// <summary>
        /// Handlers added after completion run immediately, so a late subscriber is not missed.
        /// </summary>
        internal void AddCompletedHandler(EventHandler value)
        {
            if (this.stopped)
            {
                if (value != null)
                {
                    value(this, EventArgs.Empty);
                }
            }
            else
            {
                this.completedCallback += value;
            }
        }

        internal ClockCompletionWatcher(TimelineGroup storyboard, Clock rootClock)
        {
            this.storyboard = storyboard;
            this.rootClock = rootClock;
            this.rootClock.Completed += OnCompleted;
        }

        void OnCompleted(object sender, EventArgs e)
        {
            this.Complete();
        }

        /// <summary>
        /// Idempotent. Unhooking from Completed first keeps the Stop call below from running this
        /// method a second time through OnCompleted. The group event is raised before this
        /// watcher's own handlers, so ProgressAnimation clocks report completion before the batch
        /// bookkeeping runs.
        /// </summary>
        internal void Complete()
        {
            if (!this.stopped)
            {
                this.stopped = true;
                this.rootClock.Completed -= OnCompleted;
                this.rootClock.Controller.Stop();

                this.storyboard.RaiseChanged();

                if (this.completedCallback != null)
                {
                    this.completedCallback(this, EventArgs.Empty);
                }
            }
        }

    }

    /// <summary>
    /// Shows a 3D lens of stacked segments around a canvas point. Each segment is textured with a
    /// scaled region of the same rendered DrawingVisual.
    /// </summary>
    internal sealed class MagnifierAdorner : d.CanvasMagnifier
    {
        readonly IVisualRenderer renderer;

        readonly Jz view;

        UIElement viewerElement;

        Viewport3D vp;
        LensSegment[] segments;
        OrthographicCamera camera;
        readonly ModelVisual3D lightVisual;

        double prevSize;
        private double prevScreenRHeight;
        private double prevPixelSize;
        private double prevPixelHeight;
        /// <summary>
        /// Values from OutlineSource.f for the current metrics. Refresh divides each by the last
        /// one to scale each segment's viewbox.
        /// </summary>
        double[] prevMetre;

        /// <summary>
        /// Shared source image that every segment's VisualBrush samples, refilled on each Refresh.
        /// </summary>
        DrawingVisual sourceVisual = new DrawingVisual();

        /// <summary>
        /// Throws InvalidOperationException when view.k().S() gives no renderer.
        /// </summary>
        internal MagnifierAdorner(Jz view)
            : base((d.AnimatedCanvas)view)
        {
            this.view = view;
            this.renderer = view.k().S();
            if (this.renderer == null)
            {
                throw new InvalidOperationException("Must have a magnifier view");
            }

            // Orthographic camera at z = 5 looking down -Z, with width 1 centred at (0.5, 0.5), so
            // it frames the unit square in x.
            this.camera = new OrthographicCamera(new Point3D(0.5, 0.5, 5), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 1);

            // A single white ambient light lights every face evenly, so the brush colours show
            // unshaded.
            AmbientLight alight = new AmbientLight(Colors.White);
            this.lightVisual = new ModelVisual3D();
            this.lightVisual.Content = alight;
        }

        /// <summary>
        /// When base.CV() is false, the viewer is torn down. Otherwise the viewer is sized to 2 ×
        /// Cp, its geometry is refreshed if needed, the source visual is re-rendered and each
        /// segment's viewbox is moved to the current point.
        /// </summary>
        public override void Refresh()
        {
            if (base.CV())
            {
                // UpdateBrushes runs before the viewboxes are set, because it may replace segments
                // and the new brushes still hold a placeholder viewbox.
                this.CreateVisuals();
                double finalSize = base.Cp();

                ((Border)this.viewerElement).Width = finalSize * 2;
                ((Border)this.viewerElement).Height = finalSize * 2;

                // Update brush pos
                this.UpdateBrushes();

                // Half-width of the captured region in canvas units, from Cp divided by view.fH().
                double canvasScreenWidth = finalSize / view.fH();
                
                double canvasScreenHeight = canvasScreenWidth * 2;
                double canvasScreenWidth2 = canvasScreenWidth * 2;

                GaltaVan.UI.PointD pt = base.Co();
                GaltaVan.UI.PointD viewScreenPos = view.fH(pt);
                
                // Renders the square of side 2 × canvasScreenWidth centred on pt into
                // sourceVisual, first with None and then with Overlay options.
                this.renderer.ProgressUi(this.sourceVisual, new GaltaVan.UI.RectangleD(pt.X - canvasScreenWidth, pt.Y - canvasScreenWidth, canvasScreenWidth * 2, canvasScreenWidth * 2),
                       d.RenderOptions.None);
                this.renderer.ProgressUi(this.sourceVisual, new GaltaVan.UI.RectangleD(pt.X - canvasScreenWidth, pt.Y - canvasScreenWidth, canvasScreenWidth * 2, canvasScreenWidth * 2),
                       d.RenderOptions.Overlay);

                for (int i = 0; i < this.segments.Length; i++)
                {
                    // Segment i shows the fraction prevMetre[i] / last of the captured square.
                    // This needs prevMetre to have at least as many entries as segments.
                    double ratio = (double)this.prevMetre[i] / this.prevMetre[this.prevMetre.Length - 1];

                    // For example, with canvasScreenWidth 50 and ratio 0.125, the size is
                    // (int)(100 × 0.125) = 12, giving a 12 × 12 viewbox centred on pt. The last
                    // segment (ratio 1) covers the whole 100 × 100 square.
                    var viewSize = new Size((int)(canvasScreenWidth2 * ratio), (int)(canvasScreenHeight * ratio));
                    var viewRect = new Rect(pt.X - viewSize.Width / 2, pt.Y - viewSize.Height / 2, viewSize.Width, viewSize.Height);
                    this.segments[i].brush.Viewbox = viewRect;
                }

                // The viewer is offset by finalSize so the 2 × finalSize square is centred on the
                // point's screen position.
                this.renderer.RenderAt(this.viewerElement, new Point(viewScreenPos.X - finalSize, viewScreenPos.Y - finalSize));
                return;
            }

            this.RemoveVisuals();
        }

        /// <summary>
        /// Rebuilds the viewport's sides, segments and light only when no segments exist or any of
        /// the three screen metrics changed since the last build.
        /// </summary>
        private void UpdateBrushes()
        {

            double screenToPixelFactor = base.Cs().Sf() / view.fH();
            double screenRHeight = base.Cs().Sh();
            double screenPixelSize = base.Cs().SR();
            if (this.segments == null
                || screenRHeight != this.prevScreenRHeight || screenPixelSize != this.prevPixelSize
                || screenToPixelFactor != this.prevPixelHeight)
            {               
                double baseCanvasHeight = 1d;
                // Starts from a canvas height of 1 and converts it with the screen metrics, so
                // basePixelHeight equals screenRHeight / screenToPixelFactor.
                double basePixelHeight = baseCanvasHeight * screenRHeight / screenToPixelFactor;

                this.prevMetre = OutlineSource.f(basePixelHeight, baseCanvasHeight, 4);

                var imageSource = new BumpLookup(1000);
                var ef = new OutlineSource(new ScaleFunction(imageSource.Evaluate), screenRHeight * 0.5, 0.5, this.prevMetre, Jr.NonRotating);

                ModelVisual3D sideVisual = CreateSides(screenPixelSize);

                // Children are cleared and then added in order: sides, segments, light.
                this.vp.Children.Clear();
                this.vp.Children.Add(sideVisual);

                double p = ((d.IVisualHost)this.view.k()).l().Width;

                Visual detVisual = this.sourceVisual;

                // One segment per entry that ef.k() reports. Each gets its own VisualBrush over
                // sourceVisual.
                this.segments = new LensSegment[ef.k()];
                for (int i = 0; i < this.segments.Length; i++)
                {
                    LensSegment m = CreateFrustumDescr(ef, i, p, detVisual, screenPixelSize);

                    this.vp.Children.Add(m.model);
                    this.segments[i] = m;
                }

                this.vp.Children.Add(this.lightVisual);

                this.vp.Camera = this.camera;

                this.prevSize = base.Cp();
                this.prevPixelSize = screenPixelSize;
                this.prevScreenRHeight = screenRHeight;
                this.prevPixelHeight = screenToPixelFactor;
            }
        }

        /// <summary>
        /// Builds a white diffuse mesh through StrokeSegmentBuilder and MeshBuilder.
        /// </summary>
        private static ModelVisual3D CreateSides(double pixelSize)
        {
            StrokeSegmentBuilder quad = new StrokeSegmentBuilder(new Point(0.5, 0.5), new Point(0.5, 0.5), pixelSize);

            MeshData geom = quad.g(0, 0, 0.5, 0.5);
            MeshBuilder dmesh = new MeshBuilder();
            dmesh.k(geom);
            MeshGeometry3D mg = dmesh.q();
            
            var spb = new SolidColorBrush(Colors.White);
            var material = new DiffuseMaterial(spb);
            
            GeometryModel3D mainShape = new GeometryModel3D(mg, material);
            ModelVisual3D model13 = new ModelVisual3D();
            model13.Content = mainShape;

            return model13;
        }

        /// <summary>
        /// Makes one segment mesh from the outline at index and textures it with a VisualBrush over
        /// zoomLayer.
        /// </summary>
        private static LensSegment CreateFrustumDescr(OutlineSource ef, int index, double logicalWidth, Visual zoomLayer, double screenPixelSize)
        {
            OutlineBuilder ecl = new OutlineBuilder(ef, screenPixelSize);

            double halfWidth = logicalWidth * 0.5;

            double ratio = ef.u() / halfWidth;


            MeshData fig = ecl.BuildOutline(index);
            MeshGeometry3D dmesh = MeshBuilder.RR(fig);
            var zoomBrush = new VisualBrush(zoomLayer);
            // Absolute units make the Viewbox a rectangle in zoomLayer's own coordinates, which is
            // what Refresh writes into it.
            zoomBrush.ViewboxUnits = BrushMappingMode.Absolute;
            zoomBrush.ViewportUnits = BrushMappingMode.Absolute;

            // Placeholder only. Refresh replaces the viewbox before the segment is rendered.
            zoomBrush.Viewbox = new Rect(30, 4, 200, 200);

            var material = new DiffuseMaterial(zoomBrush);

            GeometryModel3D dm = new GeometryModel3D(dmesh, material);
            var dmodel = new ModelVisual3D();

            dmodel.Content = dm;
            return new LensSegment(zoomBrush, dmodel);
        }

        /// <summary>
        /// Creates the viewport and its border once. The border is passed to renderer.Render when
        /// created.
        /// </summary>
        private void CreateVisuals()
        {
            if (this.vp == null)
            {
                this.vp = new Viewport3D();
                Border vde = new Border();
                vde.BorderBrush = Brushes.Black;
                vde.BorderThickness = new Thickness(0);
                vde.Child = this.vp;
                this.viewerElement = vde;
                this.renderer.Render(this.viewerElement);
            }
        }

        /// <summary>
        /// Nulling vp and segments makes the next visible Refresh build a new viewport and rebuild
        /// all segments.
        /// </summary>
        private void RemoveVisuals()
        {
            if (this.vp != null)
            {
                this.vp.Children.Clear();
                this.renderer.Attach(this.viewerElement);
                this.segments = null;
                this.vp = null;
            }
        }

        /// <summary>
        /// Scales the offset of the rectangle from base.Co() by Sf() / fH(), and scales its size
        /// too. For example, with centre (100, 100) and factor 2, a rectangle at (110, 100) of
        /// width 5 maps to (120, 100) with width 10. Never returns null.
        /// </summary>
        public override Nullable<RectangleD> MapRectangle(RectangleD screenRect)
        {
            GaltaVan.UI.PointD viewScreenPos = base.Co();

            double offsetX = screenRect.X - viewScreenPos.X;
            double offsetY = screenRect.Y - viewScreenPos.Y;

            double factor = base.Cs().Sf() / view.fH();

            return new RectangleD(viewScreenPos.X + offsetX * factor, viewScreenPos.Y + offsetY * factor, screenRect.Width * factor, screenRect.Height * factor);
        }

        /// <summary>
        /// Same mapping as MapRectangle for a single point.
        /// </summary>
        public override Nullable<PointD> MapPoint(PointD screenPt)
        {
            GaltaVan.UI.PointD viewScreenPos = base.Co();

            double offsetX = screenPt.X - viewScreenPos.X;
            double offsetY = screenPt.Y - viewScreenPos.Y;

            double factor = base.Cs().Sf() / view.fH();

            return new PointD(viewScreenPos.X + offsetX * factor, viewScreenPos.Y + offsetY * factor);
        }

        /// <summary>
        /// Keeps each segment's brush next to its model so Refresh can move the brush viewbox
        /// without searching the viewport.
        /// </summary>
        private sealed class LensSegment
        {
            internal readonly VisualBrush brush;
            internal readonly ModelVisual3D model;

            internal LensSegment(VisualBrush brush, ModelVisual3D model)
            {
                this.brush = brush;
                this.model = model;
            }
        }
    }
}
