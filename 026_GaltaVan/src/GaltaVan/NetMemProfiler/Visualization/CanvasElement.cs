/*
 * Base for everything drawn on an AnimatedCanvas. Each element holds its canvas and an animation,
 * which may be null as far as this class is concerned, and derives its bounds from canvas point
 * positions. The bounds and the render preparation are each cached against the canvas's Version
 * object, compared by reference. BoundsCore and PrepareRender therefore rerun only after the
 * canvas exposes a new version. Render runs PrepareRender when needed and then the subclass's
 * RenderCore.
 */
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class CanvasElement
    {
        private ElementAnimation m_animation;
        private RectangleD m_bounds;
        /// <summary>
        /// Canvas version that m_bounds was computed for. It starts null, so the first read of
        /// Bounds normally computes the bounds.
        /// </summary>
        private object m_boundsVersion;
        private AnimatedCanvas m_canvas;
        /// <summary>
        /// Kept separate from m_boundsVersion, so reading Bounds does not suppress PrepareRender,
        /// and rendering does not refresh the cached bounds.
        /// </summary>
        private object m_canvasVersion;

        protected CanvasElement(AnimatedCanvas canvas, ElementAnimation animation)
        {
            ArgumentChecker.NotNull(canvas, nameof(canvas));
            this.m_canvas = canvas;
            this.m_animation = animation;
        }

        public ElementAnimation Animation
        {
            get { return this.m_animation; }
        }

        public RectangleD Bounds
        {
            get
            {
                AnimatedCanvas canvas = this.m_canvas;
                object worldVersion = canvas.Version;
                // Reference comparison on object: any new Version instance invalidates the cache,
                // even one equal by value.
                if (this.m_boundsVersion != worldVersion)
                {
                    this.m_bounds = this.BoundsCore;
                    this.m_boundsVersion = worldVersion;
                }

                return this.m_bounds;
            }
        }

        public AnimatedCanvas Canvas
        {
            get { return this.m_canvas; }
        }

        public virtual void ChangeFillAppearance(FillAppearance fillAppearance, TimeSpan? duration)
        {
        }

        public virtual void ChangePenAppearance(PenAppearance penAppearance, TimeSpan? duration)
        {
        }

        public bool IsVisible(RectangleD viewRect)
        {
            // A plain overlap test on the cached box. An element counts as visible when its
            // bounding box meets the view, even if its drawn outline does not.
            return this.Bounds.IntersectsWith(viewRect);
        }

        protected abstract RectangleD BoundsCore { get; }

        /// <summary>
        /// Classifies a point against a rectangle as a flag set: Left or Right from X, Top or
        /// Bottom from Y, or Inside on its own. Left and Top edges count as inside, Right and
        /// Bottom edges as outside. Example for rect (0,0)-(10,10): (5,5) gives Inside, (-1,5)
        /// gives Left, (5,-1) gives Top, and (10,10) gives Right|Bottom.
        /// </summary>
        internal static PointLocation GetPointLocation(RectangleD rect, PointD point)
        {
            PointLocation l = PointLocation.Undefined;
            if (point.X < rect.Left)
                l |= PointLocation.Left;
            else if (point.X >= rect.Right)
                l |= PointLocation.Right;
            else if (point.Y >= rect.Top && point.Y < rect.Bottom)
                return PointLocation.Inside;

            if (point.Y < rect.Top)
                l |= PointLocation.Top;
            else if (point.Y >= rect.Bottom)
                l |= PointLocation.Bottom;

            return l;
        }

        internal void Render(object renderContext)
        {
            // PrepareRender runs at most once per canvas version and always before RenderCore, so
            // subclasses can cache derived geometry between frames.
            if (this.m_canvas.Version != this.m_canvasVersion)
            {
                this.PrepareRender();
                this.m_canvasVersion = this.m_canvas.Version;
            }
            this.RenderCore(renderContext);
        }

        protected virtual void PrepareRender()
        {
        }

        protected abstract void RenderCore(object renderContext);

        /// <summary>
        /// Bit values, so a point can be both Left or Right and Top or Bottom. GetPointLocation
        /// only ever returns Inside on its own.
        /// </summary>
        internal enum PointLocation
        {
            Undefined = 0,
            Left = 0x01,
            Right = 0x02,
            Top = 0x04,
            Bottom = 0x08,
            Inside = 0x10,
        }
    }
}
