/*
 * A canvas for graph drawings that keeps numbered points, layered elements and mouse interactors,
 * and leaves the drawing surface, coordinate mapping and transform to subclasses. Points go
 * through AddPoint or SetPoint, which record a source and a target, and then AnimatePoints, which
 * measures the target bounds and moves each point between the two on an animation clock, redrawing
 * every tick. The zoom and pan setters pass through AdjustVisibleBounds, which applies
 * MinZoomFactor, the wanted area, the alignments and clipping. SetTransform and the point
 * animations run inside nested BeginAnimations/EndAnimations batches. Mouse events from subclasses
 * go through DispatchMouse to the capturing handler or to the interactors in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaltaVan.Mvvm;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// A zoomable canvas of elements placed on numbered points. A canvas point p is shown in the
    /// container at (p - Origin) * ZoomFactor, relative to the effective container bounds. The
    /// Target* members give where the view is heading while an animation runs.
    /// </summary>
    public abstract class AnimatedCanvas
    {
        public static readonly string DefaultFontName = SystemFonts.DialogFont.FontFamily.Name;

        // Size in points converted to pixels, 90%
        public static readonly float DefaultFontSize = SystemFonts.DialogFont.SizeInPoints / 72 * 96 * 0.9f;

        public static readonly Color DefaultTextColor = Color.Black;

        public static readonly Color DefaultPenColor = Color.Black;

        private readonly ICanvasContainer m_container;
        private AnimationController m_animationController;
        /// <summary>
        /// A fresh object is assigned whenever the contents or points change, so a reference
        /// comparison tells an element whether it is out of date.
        /// </summary>
        private object m_version = new object();
        /// <summary>
        /// The positions as drawn now, indexed by point id. Each changes from m_sourcePoints toward
        /// m_targetPoints as the animation runs; all three lists always have the same length.
        /// </summary>
        private List<PointD> m_points = new List<PointD>();
        private readonly List<PointD> m_sourcePoints = new List<PointD>();
        private readonly List<PointD> m_targetPoints = new List<PointD>();
        /// <summary>
        /// The clock of the running point animation, or null when none runs. Clock handlers compare
        /// against it so that a replaced or cleared animation stops moving points.
        /// </summary>
        private IGraphAnimationClock m_pointsClock;
        /// <summary>
        /// One list per CanvasLayer value, indexed by the enum cast to int.
        /// </summary>
        private readonly List<CanvasElement>[] m_elements = { new List<CanvasElement>(), new List<CanvasElement>(), new List<CanvasElement>(), new List<CanvasElement>() };
        private readonly List<ICanvasInteractor> m_interactors = new List<ICanvasInteractor>();
        private ICanvasMouseHandler m_captureHandler;
        private ICanvasMouseFilter m_mouseFilter;
        private CanvasMagnifier m_activeMagnifier;
        private CanvasDefaultAppearance m_defaultAppearance = new CanvasDefaultAppearance();
        private SizeD m_margins = new SizeD(20, 20);
        private TimeSpan m_hoverTime = TimeSpan.FromMilliseconds(400);
        private SizeD m_hoverSize = new SizeD(4, 4);
        private TimeSpan m_mouseEnterAnimationDuration = TimeSpan.FromMilliseconds(150);
        private double m_minZoomFactor = 0.05;
        private bool m_clipVisible = true;
        private HorizontalAlignment m_horizontalAlignment = HorizontalAlignment.Center;
        private VerticalAlignment m_verticalAlignment = VerticalAlignment.Top;
        private RectangleD? m_activeArea;
        private RectangleD m_targetBounds = RectangleD.Empty;
        private TimeSpan? m_pendingUpdateAnimationDuration;
        /// <summary>
        /// Depth of the BeginAnimations calls; only the outermost Begin and End reach the animation
        /// controller.
        /// </summary>
        private int m_nestedAnimations;
        /// <summary>
        /// Callbacks gathered during a batch and handed to the controller when the outermost
        /// EndAnimations runs.
        /// </summary>
        private AnimationFinishedCallback m_animationFinishedCallback;
        /// <summary>
        /// The button of the last MouseDown, reset on MouseUp; OnMouseUp uses it to decide whether
        /// a release is a click.
        /// </summary>
        private CanvasMouseButton m_pressedButton;

        protected AnimatedCanvas(ICanvasContainer container, AnimationController animationController)
        {
            this.m_container = container;
            // CreateAnimationController is virtual and is called here before any derived
            // constructor body has run, so an override must not depend on fields that body sets.
            this.m_animationController = animationController ?? this.CreateAnimationController();
        }

        public event EventHandler TransformChanged;

        public event EventHandler TargetZoomFactorChanged;

        public event EventHandler TargetBoundsChanged;

        public event EventHandler CanvasChanged;

        public event EventHandler ActiveAreaChanged;

        public ICanvasContainer Container
        {
            get { return this.m_container; }
        }

        public AnimationController AnimationController
        {
            get { return this.m_animationController; }
            // A null value is replaced by a new controller from the subclass, so the property
            // never holds null.
            set { this.m_animationController = value ?? this.CreateAnimationController(); }
        }

        /// <summary>
        /// A new object after each change of the contents; elements compare it by reference.
        /// </summary>
        public object Version
        {
            get { return this.m_version; }
        }

        public abstract double ZoomFactor { get; set; }

        public abstract double TargetZoomFactor { get; }

        /// <summary>
        /// The canvas point shown at the top-left of the effective container bounds, as targeted.
        /// </summary>
        public abstract PointD Origin { get; }

        public abstract PointD CanvasMousePosition { get; }

        public abstract bool IsMouseOver { get; }

        public abstract MagnifierStyle PreferredMagnifier { get; }

        /// <summary>
        /// The lower bound used by Zoom and AdjustVisibleBounds; the setter does not check the
        /// value.
        /// </summary>
        public double MinZoomFactor
        {
            get { return this.m_minZoomFactor; }
            set { this.m_minZoomFactor = value; }
        }

        /// <summary>
        /// Space kept around the contents when AdjustVisibleBounds aligns or clips the view.
        /// </summary>
        public SizeD Margins
        {
            get { return this.m_margins; }
            set { this.m_margins = value; }
        }

        public TimeSpan HoverTime
        {
            get { return this.m_hoverTime; }
            set { this.m_hoverTime = value; }
        }

        public SizeD HoverSize
        {
            get { return this.m_hoverSize; }
            set { this.m_hoverSize = value; }
        }

        public TimeSpan MouseEnterAnimationDuration
        {
            get { return this.m_mouseEnterAnimationDuration; }
            set { this.m_mouseEnterAnimationDuration = value; }
        }

        /// <summary>
        /// When set, the view may not be moved past the contents plus margins.
        /// </summary>
        public bool ClipVisible
        {
            get { return this.m_clipVisible; }
            set { this.m_clipVisible = value; }
        }

        /// <summary>
        /// Where contents smaller than the view are placed.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return this.m_horizontalAlignment; }
            set { this.m_horizontalAlignment = value; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return this.m_verticalAlignment; }
            set { this.m_verticalAlignment = value; }
        }

        public CanvasDefaultAppearance DefaultAppearance
        {
            get { return this.m_defaultAppearance; }
            set
            {
                if (this.m_defaultAppearance != value)
                {
                    // A null value falls back to a default appearance, and everything is redrawn.
                    this.m_defaultAppearance = value ?? new CanvasDefaultAppearance();
                    this.Refresh();
                }
            }
        }

        public ICanvasMouseFilter MouseFilter
        {
            get { return this.m_mouseFilter; }
            set { this.m_mouseFilter = value; }
        }

        public CanvasMagnifier ActiveMagnifier
        {
            get { return this.m_activeMagnifier; }
            set { this.m_activeMagnifier = value; }
        }

        /// <summary>
        /// The marked area of the canvas (e.g. the main view shown on an overview), or null.
        /// </summary>
        public RectangleD? ActiveArea
        {
            get { return this.m_activeArea; }
            set
            {
                // ActiveAreaChanged fires only when the value really changes; a null value counts
                // as a change too.
                if (this.m_activeArea != value)
                {
                    this.m_activeArea = value;
                    this.ActiveAreaChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The animation duration of the update in progress, or null when no update is pending.
        /// </summary>
        public TimeSpan? PendingUpdateAnimationDuration
        {
            // Set by ApplyAnimationDuration and cleared by ClearAnimationCaches.
            get { return this.m_pendingUpdateAnimationDuration; }
        }

        /// <summary>
        /// The union of the element bounds, as they are drawn now.
        /// </summary>
        public RectangleD Bounds
        {
            get
            {
                RectangleD bounds = RectangleD.Empty;
                // All four layers count, including the layers that RenderAll does not draw.
                foreach (List<CanvasElement> layer in this.m_elements)
                {
                    foreach (CanvasElement element in layer)
                    {
                        bounds.Union(element.Bounds);
                    }
                }
                return bounds;
            }
        }

        /// <summary>
        /// The bounds of the contents once running animations have finished.
        /// </summary>
        public RectangleD TargetBounds
        {
            get { return this.m_targetBounds; }
        }

        public RectangleD VisibleBounds
        {
            get { return this.ToCanvas(this.m_container.EffectiveContainerBounds); }
            set
            {
                SizeD size = this.m_container.TargetEffectiveContainerBounds.Size;
                // Nothing happens for an empty rectangle or a container with no area, which also
                // avoids a division by zero.
                if (value.IsEmpty || size.Width <= 0 || size.Height <= 0)
                    return;

                // The whole rectangle fits; the unused extent is split evenly around it.
                double zoomFactor = Math.Min(size.Width / value.Width, size.Height / value.Height);
                // Example: container 800x600 and value (0,0,400,200) give zoom min(2, 3) = 2 and a
                // view of 400x300 canvas units, so the origin is (0, -50) and the 100 spare units
                // are split 50 above and 50 below.
                PointD origin = new PointD(value.X - (size.Width / zoomFactor - value.Width) / 2, value.Y - (size.Height / zoomFactor - value.Height) / 2);
                this.SetTransform(zoomFactor, origin, true, TimeSpan.Zero);
            }
        }

        public RectangleD TargetVisibleBounds
        {
            get
            {
                SizeD size = this.m_container.TargetEffectiveContainerBounds.Size;
                // Uses the target zoom and origin, so during an animation this is where the view
                // ends up, not what is shown now.
                double zoomFactor = this.TargetZoomFactor;
                PointD origin = this.Origin;
                return new RectangleD(origin.X, origin.Y, size.Width / zoomFactor, size.Height / zoomFactor);
            }
        }

        public static LineDirection GetLineDirection(PointD start, PointD end)
        {
            // Points within 0.1 on both axes give Unknown, because no direction can be determined.
            if (EqualsDelta(start.X, end.X))
                return EqualsDelta(start.Y, end.Y) ? LineDirection.Unknown : LineDirection.Vertical;
            return EqualsDelta(start.Y, end.Y) ? LineDirection.Horizontal : LineDirection.NonOrthogonal;
        }

        /// <summary>
        /// Points closer than 0.1 in both coordinates count as the same point.
        /// </summary>
        public static bool EqualsDelta(PointD p1, PointD p2)
        {
            return EqualsDelta(p1.X, p2.X) && EqualsDelta(p1.Y, p2.Y);
        }

        private static bool EqualsDelta(double d1, double d2)
        {
            return Math.Abs(d1 - d2) < 0.1;
        }

        public PointD GetPoint(int pointId)
        {
            // pointId is the value AddPoint returned; an id from before the last Clear is out of
            // range.
            return this.m_points[pointId];
        }

        /// <summary>
        /// Adds a point that AnimatePoints moves from "from" to "to"; returns its id.
        /// </summary>
        public int AddPoint(PointD from, PointD to)
        {
            this.m_points.Add(from);
            this.m_sourcePoints.Add(from);
            this.m_targetPoints.Add(to);
            // The id is the point's index in all three point lists, and ids stay valid until
            // Clear.
            return this.m_points.Count - 1;
        }

        public void SetPoint(int pointId, PointD from, PointD to)
        {
            this.m_sourcePoints[pointId] = from;
            this.m_targetPoints[pointId] = to;
            // With no animation running, the point jumps to its target at once; otherwise the
            // running animation picks up the new source and target on its next tick.
            if (this.m_pointsClock == null)
                this.m_points[pointId] = to;
        }

        public void AddElement(CanvasLayer layer, CanvasElement element)
        {
            // A null element is silently ignored.
            if (element != null)
                this.m_elements[(int)layer].Add(element);
        }

        /// <summary>
        /// Removes every point and element; a running point animation is dropped.
        /// </summary>
        public void Clear()
        {
            // Dropping the clock makes the running animation's handlers do nothing. Clear neither
            // redraws nor resets TargetBounds; that happens on the next AnimatePoints.
            this.m_pointsClock = null;
            this.m_points.Clear();
            this.m_sourcePoints.Clear();
            this.m_targetPoints.Clear();
            foreach (List<CanvasElement> layer in this.m_elements)
                layer.Clear();
        }

        /// <summary>
        /// Moves the points from their sources to their targets over the duration, as part of the
        /// current animation batch; without a duration they are placed at once. The target bounds
        /// are updated first.
        /// </summary>
        public void AnimatePoints(TimeSpan? duration)
        {
            // Target bounds are measured before anything moves, so listeners can plan the view for
            // the final layout while the animation runs.
            this.UpdateTargetBounds();
            if (duration == null || duration.Value <= TimeSpan.Zero)
            {
                this.m_pointsClock = null;
                // Progress 1 places every point on its target and redraws.
                this.InterpolatePoints(1);
                return;
            }

            IGraphAnimationClock clock = this.m_animationController.CreateAnimationClock(duration.Value);
            // Storing the clock replaces any earlier animation, whose handlers then fail the
            // identity checks below.
            this.m_pointsClock = clock;
            clock.ProgressChanged += (s, e) =>
            {
                // A null progress is treated as 0, the start position.
                if (this.m_pointsClock == clock)
                    this.InterpolatePoints(clock.CurrentProgress ?? 0);
            };
            clock.Completed += (s, e) =>
            {
                if (this.m_pointsClock == clock)
                {
                    this.m_pointsClock = null;
                    // The final step is exact at the target, whatever progress the last tick
                    // reported.
                    this.InterpolatePoints(1);
                }
            };
            // Points are shown at their sources immediately rather than wherever an earlier
            // animation left them.
            this.InterpolatePoints(0);
        }

        private void InterpolatePoints(double progress)
        {
            for (int i = 0; i < this.m_points.Count; i++)
            {
                PointD from = this.m_sourcePoints[i];
                PointD to = this.m_targetPoints[i];
                // Linear interpolation. Example: from (0,0) to (100,40) at progress 0.25 gives
                // (25,10).
                this.m_points[i] = new PointD(from.X + (to.X - from.X) * progress, from.Y + (to.Y - from.Y) * progress);
            }
            // Redraws on every tick, so each step of the animation is drawn.
            this.Refresh();
        }

        /// <summary>
        /// The element bounds are measured with every point at its target.
        /// </summary>
        private void UpdateTargetBounds()
        {
            List<PointD> current = this.m_points;
            // Swaps in the target list so that Bounds measures every element at its final
            // position, then restores the list. Each swap gets a new Version so that elements see
            // the change of points.
            this.m_points = this.m_targetPoints;
            this.m_version = new object();
            RectangleD bounds = this.Bounds;
            this.m_points = current;
            this.m_version = new object();
            // TargetBoundsChanged fires only when the measured bounds differ from the last ones.
            if (bounds != this.m_targetBounds)
            {
                this.m_targetBounds = bounds;
                this.TargetBoundsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IList<ICanvasInteractor> GetInteractors()
        {
            // A read-only view of the live list, not a copy.
            return this.m_interactors.AsReadOnly();
        }

        /// <summary>
        /// Adds an interactor and starts it on this canvas; the interactors get the mouse input in the
        /// order they were added.
        /// </summary>
        public void AddInteractor(ICanvasInteractor interactor)
        {
            this.m_interactors.Add(interactor);
            // Adding the same interactor twice lists it and starts it twice.
            interactor.Start(this);
        }

        public void RemoveInteractor(ICanvasInteractor interactor)
        {
            // Stop is called only for an interactor that was actually in the list.
            if (this.m_interactors.Remove(interactor))
                interactor.Stop();
        }

        public abstract CanvasElement HitTest(PointD point);

        public abstract PointD ToContainer(PointD canvasPoint);

        public abstract RectangleD ToContainer(RectangleD canvasRect);

        public abstract PointD ToCanvas(PointD containerPoint);

        public abstract RectangleD ToCanvas(RectangleD containerRect);

        public abstract SizeD MeasureText(string text, TextAppearance style);

        public abstract SizeD MeasureImage(CanvasImage image);

        protected internal abstract TextElement CreateTextElement(string text, TextAppearance style, int index, PointD offset, ElementAnimation mode);

        protected internal abstract BoxTextElement CreateLabelElement(string text, TextAppearance style, int index, PointD offset, ElementAnimation mode);

        protected internal abstract ImageElement CreateImageElement(CanvasImage image, int index, PointD offset, ElementAnimation mode);

        protected internal abstract ArrowPolylineElement CreatePolylineElement(LineAppearance line, int[] indices, ElementAnimation mode);

        protected internal abstract PolylineElement CreatePolylineOutline(PenAppearance stroke, int[] indices, ElementAnimation mode);

        protected internal abstract ArrowElement CreatePolygonElement(ArrowAppearance arrow, FillAppearance fill, int headIndex, int directionIndex, ElementAnimation mode);

        protected internal abstract ShapeElement CreateShapeElement(CanvasShapeType shapeType, PenAppearance stroke, FillAppearance fill, SizeD size, int centerIndex, ElementAnimation mode);

        protected internal abstract ShapeElement CreateShapeElementAt(CanvasShapeType shapeType, PenAppearance stroke, FillAppearance fill, int topLeftIndex, int bottomRightIndex, ElementAnimation mode);

        public abstract ICanvasTimer CreateTimer(TimeSpan interval, EventHandler handler);

        public abstract CanvasMagnifier CreateMagnifier(MagnifierStyle style);

        public abstract void ToClipBoard(bool allContents);

        public abstract void NotifyContainerSizeChanged();

        protected abstract AnimationController CreateAnimationController();

        /// <summary>
        /// Moves the view to the zoom factor and origin, over the duration; with adjust set, both
        /// are first kept within the limits (see AdjustVisibleBounds).
        /// </summary>
        public void SetTransform(double zoomFactor, PointD origin, bool adjust, TimeSpan duration)
        {
            // try/finally keeps the nesting count balanced even if the core throws.
            this.BeginAnimations();
            try
            {
                this.SetTransformCore(zoomFactor, origin, adjust, duration);
            }
            finally
            {
                this.EndAnimations();
            }
        }

        protected abstract void SetTransformCore(double zoomFactor, PointD origin, bool adjust, TimeSpan duration);

        /// <summary>
        /// Zooms by factor and keeps the canvas point under location where it is on screen.
        /// </summary>
        public void Zoom(double factor, PointD location)
        {
            // Worked from the target zoom, so repeated wheel steps during an animation build on
            // each other. The result never goes below MinZoomFactor.
            double zoomFactor = Math.Max(this.TargetZoomFactor * factor, this.m_minZoomFactor);
            double scale = this.TargetZoomFactor / zoomFactor;
            PointD origin = this.Origin;
            // Example: target zoom 1, origin (0,0), factor 2, location (100,100) give zoom 2,
            // scale 0.5 and origin (50,50), so canvas point 100 shows at (100 - 50) * 2 = 100, as
            // before. Scale comes from the clamped zoom, so the point stays put even when clamped.
            this.SetTransform(zoomFactor, new PointD(location.X - (location.X - origin.X) * scale, location.Y - (location.Y - origin.Y) * scale), true, TimeSpan.Zero);
        }

        public void AdjustVisibleBounds(RectangleD wantedVisibleBounds, ref PointD origin)
        {
            double zoomFactor = this.TargetZoomFactor;
            this.AdjustVisibleBounds(ref zoomFactor, wantedVisibleBounds, ref origin);
        }

        /// <summary>
        /// Keeps the zoom factor at MinZoomFactor or above, moves the origin so that the wanted
        /// bounds (unless empty) are visible, then places contents smaller than the view by the
        /// alignments and, with ClipVisible, keeps the view within the contents plus margins.
        /// </summary>
        public void AdjustVisibleBounds(ref double zoomFactor, RectangleD wantedVisibleBounds, ref PointD origin)
        {
            if (zoomFactor < this.m_minZoomFactor)
                zoomFactor = this.m_minZoomFactor;

            SizeD size = this.m_container.TargetEffectiveContainerBounds.Size;
            // The view's extent in canvas units at the zoom being set.
            double viewWidth = size.Width / zoomFactor;
            double viewHeight = size.Height / zoomFactor;
            double x = origin.X;
            double y = origin.Y;

            if (!wantedVisibleBounds.IsEmpty)
            {
                // Min is applied last, so when the wanted area is larger than the view, its left
                // and top edges win over its right and bottom edges.
                x = Math.Min(Math.Max(x, wantedVisibleBounds.Right - viewWidth), wantedVisibleBounds.X);
                y = Math.Min(Math.Max(y, wantedVisibleBounds.Bottom - viewHeight), wantedVisibleBounds.Y);
            }

            RectangleD contents = this.m_targetBounds;
            if (!contents.IsEmpty)
            {
                // Contents are grown with Inflate by twice each margin before aligning and
                // clipping.
                contents.Inflate(this.m_margins.Width * 2, this.m_margins.Height * 2);
                x = AdjustOrigin(x, viewWidth, contents.X, contents.Width, (int)this.m_horizontalAlignment);
                y = AdjustOrigin(y, viewHeight, contents.Y, contents.Height, (int)this.m_verticalAlignment);
            }

            origin = new PointD(x, y);
        }

        /// <summary>
        /// alignment: 0 near, 1 centre, 2 far.
        /// </summary>
        private double AdjustOrigin(double origin, double viewExtent, double start, double extent, int alignment)
        {
            if (extent <= viewExtent)
                return start - (viewExtent - extent) * alignment / 2;
            if (this.m_clipVisible)
                return Math.Min(Math.Max(origin, start), start + extent - viewExtent);
            return origin;
        }

        public void ValidateVisibleBounds(RectangleD? wantedVisibleBounds)
        {
            this.ValidateVisibleBounds(wantedVisibleBounds, null);
        }

        public void ValidateVisibleBounds(RectangleD? wantedVisibleBounds, TimeSpan? animationDuration)
        {
            double zoomFactor = this.TargetZoomFactor;
            PointD origin = this.Origin;
            this.AdjustVisibleBounds(ref zoomFactor, wantedVisibleBounds ?? RectangleD.Empty, ref origin);
            // SetTransform is called only on a real change, with adjust false because the values
            // are already adjusted.
            if (zoomFactor != this.TargetZoomFactor || origin != this.Origin)
                this.SetTransform(zoomFactor, origin, false, animationDuration ?? TimeSpan.Zero);
        }

        public RectangleD? ToMagnifiedCanvas(RectangleD canvasRect)
        {
            // Without a visible magnifier, the input is returned unchanged.
            if (this.m_activeMagnifier != null && this.m_activeMagnifier.Visible)
                return this.m_activeMagnifier.ToMagnifiedCanvas(canvasRect);
            return canvasRect;
        }

        public PointD? ToMagnifiedCanvas(PointD canvasPoint)
        {
            if (this.m_activeMagnifier != null && this.m_activeMagnifier.Visible)
                return this.m_activeMagnifier.ToMagnifiedCanvas(canvasPoint);
            return canvasPoint;
        }

        /// <summary>
        /// Animations started until the matching EndAnimations run together. Calls nest.
        /// </summary>
        public void BeginAnimations()
        {
            // Only the outermost call opens a controller batch.
            if (this.m_nestedAnimations++ == 0)
                this.m_animationController.BeginAnimations();
        }

        public void EndAnimations()
        {
            if (--this.m_nestedAnimations == 0)
            {
                AnimationFinishedCallback callback = this.m_animationFinishedCallback;
                // The gathered callbacks are taken and cleared before being handed over, so the
                // next batch starts with none.
                this.m_animationFinishedCallback = null;
                this.m_animationController.EndAnimations(callback);
            }
        }

        /// <summary>
        /// Runs the callback once the animations of the current batch have finished.
        /// </summary>
        protected void AddAnimationFinishedCallback(AnimationFinishedCallback callback)
        {
            // The delegate is multicast, so every callback added during the batch runs.
            this.m_animationFinishedCallback += callback;
        }

        public virtual void ApplyAnimationDuration(TimeSpan? duration)
        {
            this.m_pendingUpdateAnimationDuration = duration;
        }

        public virtual void ClearAnimationCaches()
        {
            this.m_pendingUpdateAnimationDuration = null;
        }

        /// <summary>
        /// Marks the contents as changed (a new Version) and draws the background and contents
        /// layers again on the container.
        /// </summary>
        protected virtual void Refresh()
        {
            this.m_version = new object();
            if (this.m_container != null)
                this.RenderAll(this.m_container);
            // CanvasChanged fires even when there is no container to draw on.
            this.CanvasChanged?.Invoke(this, EventArgs.Empty);
        }

        protected IList<CanvasElement> GetElements(CanvasLayer layer)
        {
            // Returns the live list, so changes made through it change the canvas.
            return this.m_elements[(int)layer];
        }

        public void RenderVisible(CanvasLayer layer, object drawingContext, RectangleD visibleRect)
        {
            foreach (CanvasElement element in this.m_elements[(int)layer])
            {
                // Only elements that report themselves visible in the rectangle are drawn.
                if (element.IsVisible(visibleRect))
                    element.Render(drawingContext);
            }
        }

        /// <summary>
        /// Draws the background and contents layers whole onto the provider.
        /// </summary>
        protected void RenderAll(ICanvasLayerProvider provider)
        {
            foreach (CanvasLayer layer in new[] { CanvasLayer.Background, CanvasLayer.Contents })
            {
                // The last argument tells the provider whether it is this canvas's own container.
                object drawingContext = provider.BeginLayerDrawing(layer, CanvasRenderContents.All, provider == this.m_container);
                foreach (CanvasElement element in this.m_elements[(int)layer])
                    element.Render(drawingContext);
                provider.EndLayerDrawing(layer, drawingContext);
            }
        }

        public IList<NewCommandData> GetContextMenuCommands(PointD mousePt)
        {
            // Commands from all interactors, in interactor order; interactors that return null are
            // skipped, and the result is empty when none give any.
            List<NewCommandData> commands = new List<NewCommandData>();
            foreach (ICanvasInteractor interactor in this.m_interactors)
            {
                IList<NewCommandData> interactorCommands = interactor.GetContextMenuCommands(mousePt);
                if (interactorCommands != null)
                    commands.AddRange(interactorCommands);
            }
            return commands;
        }

        /// <summary>
        /// Mouse input goes only to the capturing handler until ReleaseCapture.
        /// </summary>
        public void CaptureMouse(ICanvasMouseHandler handler)
        {
            this.m_captureHandler = handler;
            // Replaces any earlier capturing handler; mouse input then goes to the new one alone.
            this.m_container.CaptureMouse();
        }

        public void ReleaseCapture()
        {
            this.m_captureHandler = null;
            this.m_container.ReleaseCapture();
        }

        protected virtual void OnTransformChanged(EventArgs e)
        {
            this.TransformChanged?.Invoke(this, e);
        }

        protected virtual void OnTargetZoomFactorChanged(EventArgs e)
        {
            this.TargetZoomFactorChanged?.Invoke(this, e);
        }

        protected void OnMouseMove(CanvasMouseEventArgs e)
        {
            this.DispatchMouse(handler => handler.MouseMove(e), e);
        }

        protected void OnMouseEnter(CanvasMouseEventArgs e)
        {
            this.DispatchMouse(handler => handler.MouseEnter(e), e);
        }

        protected void OnMouseLeave(CanvasMouseEventArgs e)
        {
            this.DispatchMouse(handler => handler.MouseLeave(e), e);
        }

        protected void OnMouseDown(CanvasMouseButtonEventArgs e)
        {
            this.m_pressedButton = e.Button;
            this.DispatchMouse(handler => handler.MouseDown(e), e);
        }

        /// <summary>
        /// A release of the button that was pressed last, with no capture, is also a click.
        /// </summary>
        protected void OnMouseUp(CanvasMouseButtonEventArgs e)
        {
            // Decided before the MouseUp handlers run, so a handler that captures or releases the
            // mouse during MouseUp does not change whether this counts as a click.
            bool click = this.m_captureHandler == null && this.m_pressedButton == e.Button;
            // Reset so that a second release without a new press is not a click.
            this.m_pressedButton = CanvasMouseButton.None;
            this.DispatchMouse(handler => handler.MouseUp(e), e);
            if (click)
                this.DispatchMouse(handler => handler.MouseClick(e), e);
        }

        protected void OnMouseWheel(CanvasMouseWheelEventArgs e)
        {
            this.DispatchMouse(handler => handler.MouseWheel(e), e);
        }

        /// <summary>
        /// The capturing handler gets the event alone; otherwise the interactors get it in order
        /// until one marks it handled.
        /// </summary>
        private void DispatchMouse(Action<ICanvasMouseHandler> dispatch, CanvasMouseEventArgs e)
        {
            if (this.m_captureHandler != null)
            {
                // The capturing handler gets the event whether or not it marks it handled.
                dispatch(this.m_captureHandler);
                return;
            }

            // Iterates over a copy, so handlers may add or remove interactors during dispatch.
            // Interactors without a mouse handler are skipped.
            foreach (ICanvasInteractor interactor in this.m_interactors.ToArray())
            {
                ICanvasMouseHandler handler = interactor.MouseHandler;
                if (handler != null)
                {
                    dispatch(handler);
                    if (e.Handled)
                        break;
                }
            }
        }
    }
}
