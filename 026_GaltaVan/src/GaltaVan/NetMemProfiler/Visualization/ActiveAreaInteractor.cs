/*
 * Links two canvases: the canvas this interactor is started on draws an active-area rectangle that
 * mirrors the visible bounds of a separate full canvas. Start seeds the rectangle from the full
 * canvas and subscribes to change events on both canvases, and Stop removes those subscriptions.
 * FullCanvas must therefore be set before Start, and Stop must only follow a Start. The
 * m_updatingActiveArea flag stops the two handlers from re-entering each other while one writes
 * into the other canvas. A left-button press inside the rectangle gives mouse capture to a nested
 * drag handler, which moves the rectangle and brackets the drag with PanStarted and PanEnded.
 */
using System;
using System.Windows.Input;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class ActiveAreaInteractor : CanvasInteractor
    {
        /// <summary>
        /// Canvas whose VisibleBounds the active area follows; it can only be replaced through
        /// FullCanvas while the interactor is not started.
        /// </summary>
        AnimatedCanvas m_fullCanvas;
        /// <summary>
        /// Set while one handler writes to the other canvas, so the change event that this write
        /// raises returns at once instead of writing back again.
        /// </summary>
        bool m_updatingActiveArea;

        public ActiveAreaInteractor(
            AnimatedCanvas fullCanvas)
        {
            m_fullCanvas = fullCanvas;
        }

        public event EventHandler PanStarted;

        public event EventHandler PanEnded;

        public AnimatedCanvas FullCanvas
        {
            get { return this.m_fullCanvas; }
            set
            {
                // Assigning the same canvas does nothing, even while started. A different canvas
                // throws while Canvas is non-null, because Stop unsubscribes from whatever
                // m_fullCanvas holds at that time.
                if (this.m_fullCanvas != value)
                {
                    if (this.Canvas != null)
                    {
                        throw new InvalidOperationException("Cannot change FullCanvas when ActiveAreaInteractor is in use.");
                    }
                    this.m_fullCanvas = value;
                }
            }
        }

        public override void Start(AnimatedCanvas canvas)
        {
            base.Start(canvas);

            if (this.m_fullCanvas == null)
            {
                throw new InvalidOperationException("Cannot start ActiveAreaInteractor without a FullCanvas");
            }

            // The area is seeded before the handlers are attached, so this first assignment cannot
            // feed back through canvas_ActiveAreaChanged.
            canvas.ActiveArea = this.m_fullCanvas.TargetVisibleBounds;

            this.m_fullCanvas.TransformChanged += this.fullCanvas_TransformChanged;
            canvas.ActiveAreaChanged += this.canvas_ActiveAreaChanged;
        }

        public override void Stop()
        {
            // Unsubscribes before base.Stop, using this.Canvas as it stood after Start.
            this.m_fullCanvas.TransformChanged -= this.fullCanvas_TransformChanged;
            this.Canvas.ActiveAreaChanged -= this.canvas_ActiveAreaChanged;
            base.Stop();
        }

        /// <summary>
        /// Pushes the user's rectangle to the full canvas, then reads the full canvas's
        /// VisibleBounds back into the rectangle. The rectangle then matches what the full canvas
        /// reports after the assignment, even if that differs from the request. The flag covers
        /// both writes, so neither write re-enters this handler or fullCanvas_TransformChanged. A
        /// null ActiveArea is ignored.
        /// </summary>
        void canvas_ActiveAreaChanged(object sender, EventArgs e)
        {
            if (this.m_updatingActiveArea) { return; }

            if (this.Canvas.ActiveArea != null)
            {
                this.m_updatingActiveArea = true;
                this.m_fullCanvas.VisibleBounds = this.Canvas.ActiveArea.Value;
                this.Canvas.ActiveArea = this.m_fullCanvas.VisibleBounds;
                this.m_updatingActiveArea = false;
            }
        }

        /// <summary>
        /// Opposite direction: when the full canvas's transform changes, its VisibleBounds are
        /// copied into the active area. This is skipped while canvas_ActiveAreaChanged is already
        /// writing.
        /// </summary>
        void fullCanvas_TransformChanged(object sender, EventArgs e)
        {
            if (this.m_updatingActiveArea) { return; }
            this.m_updatingActiveArea = true;
            var bounds = this.m_fullCanvas.VisibleBounds;
            this.Canvas.ActiveArea = bounds;
            this.m_updatingActiveArea = false;
        }
        private void OnPanStarted(EventArgs e)
        {
            this.PanStarted?.Invoke(this, e);
        }

        private void OnPanEnded(EventArgs e)
        {
            this.PanEnded?.Invoke(this, e);
        }

        public override Cursor GetMouseCursor(
            CanvasMouseEventArgs e)
        {
            var fullVisibleBounds = this.m_fullCanvas.TargetVisibleBounds;
            PointD p = new PointD(e.X, e.Y);
            // The open hand shows only over the full canvas's target bounds, which is the area a
            // press can grab; everywhere else this returns null.
            if (fullVisibleBounds.Contains(p))
            {
                return WpfResources.OpenHandCursor;
            }
            return null;
        }

        public override void MouseDown(CanvasMouseButtonEventArgs e)
        {
            base.MouseDown(e);

            if (e.Button == CanvasMouseButton.Left)
            {
                var fullVisibleBounds = this.m_fullCanvas.TargetVisibleBounds;

                PointD p = new PointD(e.X, e.Y);
                if (fullVisibleBounds.Contains(p))
                {
                    this.OnPanStarted(EventArgs.Empty);
                    // Save the relative pos
                    double offsetX = p.X - fullVisibleBounds.X;
                    double offsetY = p.Y - fullVisibleBounds.Y;
                    // The offsets keep the grab point fixed inside the rectangle while it moves.
                    // Example: a press at (130, 80) on an area at (100, 50) gives offsets (30,
                    // 30), so a later move to (200, 150) places the area at (170, 120). PanStarted
                    // is raised before capture begins.
                    this.Canvas.CaptureMouse(new ActiveAreaDragHandler(this, offsetX, offsetY));
                }
            }
        }

        /// <summary>
        /// Holds mouse capture for a single drag, working through its owner's Canvas and raising
        /// the owner's PanEnded.
        /// </summary>
        class ActiveAreaDragHandler : CanvasMouseHandler
        {
            private ActiveAreaInteractor m_owner;
            private double m_offsetX;
            private double m_offsetY;

            internal ActiveAreaDragHandler(
                ActiveAreaInteractor owner,
                double offsetX,
                double offsetY)
            {
                this.m_owner = owner;
                this.m_offsetX = offsetX;
                this.m_offsetY = offsetY;
            }

            public override void MouseMove(CanvasMouseEventArgs e)
            {
                // Position view port
                var activeBounds = this.m_owner.Canvas.ActiveArea.Value;
                // Keeps the size and moves only the origin. Assigning ActiveArea raises
                // ActiveAreaChanged, which reaches canvas_ActiveAreaChanged and pans the full
                // canvas. Reading .Value relies on ActiveArea having been set, as Start does.
                this.m_owner.Canvas.ActiveArea = new RectangleD(
                    e.X - this.m_offsetX,
                    e.Y - this.m_offsetY,
                    activeBounds.Width,
                    activeBounds.Height);
            }

            public override void MouseUp(CanvasMouseButtonEventArgs e)
            {
                // Only a left-button release ends the drag; releases of other buttons keep
                // capture. Capture is released before PanEnded is raised.
                if (e.Button == CanvasMouseButton.Left)
                {
                    this.m_owner.Canvas.ReleaseCapture();
                    this.m_owner.OnPanEnded(EventArgs.Empty);
                }
            }

            public override Cursor GetMouseCursor(
                CanvasMouseEventArgs e)
            {
                // The closed hand shows for the whole drag, wherever the pointer is.
                return WpfResources.ClosedHandCursor;
            }
        }

    }
}
