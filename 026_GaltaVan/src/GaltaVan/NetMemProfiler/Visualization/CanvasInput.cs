/*
 * Turns mouse input on a canvas into panning and zooming. A left press on PanInteractor gives the
 * canvas a PanMouseHandler that remembers the press point. While that handler holds the capture,
 * each move shifts the canvas's visible bounds, and a left release gives the capture back.
 * PanStarted is raised once the handler is installed and PanEnded after capture is released, so
 * listeners see the two events in that order around a drag. The wheel zooms around the pointer.
 */
using System;
using System.Windows;
using System.Windows.Input;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Base for capture handlers: every callback is a no-op, so a subclass overrides only the
    /// events it reacts to.
    /// </summary>
    public abstract class CanvasMouseHandler : ICanvasMouseHandler
    {
        protected CanvasMouseHandler()
        {
        }

        public virtual void MouseMove(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseEnter(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseLeave(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseDown(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseUp(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseClick(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseWheel(CanvasMouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Not virtual, so every handler passes the point through unchanged.
        /// </summary>
        public PointD TranslateMousePosition(PointD mousePt)
        {
            return mousePt;
        }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual Cursor GetMouseCursor(CanvasMouseEventArgs e)
        {
            return null;
        }
    }

    public class PanInteractor : CanvasInteractor
    {
        private class PanMouseHandler : CanvasMouseHandler
        {
            /// <summary>
            /// Position of the left press. Every move is measured against this fixed point, not
            /// against the previous move.
            /// </summary>
            private PointD m_originDelta;
            private PanInteractor m_owner;

            internal PanMouseHandler(PanInteractor owner, PointD originDelta)
            {
                m_owner = owner;
                m_originDelta = originDelta;
            }

            public override Cursor GetMouseCursor(CanvasMouseEventArgs e)
            {
                return WpfResources.ClosedHandCursor;
            }

            /// <summary>
            /// Starts from TargetVisibleBounds and adds the press point minus the current point.
            /// With a press at (100, 50) and the pointer now at (110, 50), X changes by -10 and Y
            /// by 0, so the visible window moves opposite to the drag.
            /// </summary>
            public override void MouseMove(CanvasMouseEventArgs e)
            {
                var visibleBounds = m_owner.Canvas.TargetVisibleBounds;
                visibleBounds.X += m_originDelta.X - e.X;
                visibleBounds.Y += m_originDelta.Y - e.Y;

                m_owner.Canvas.VisibleBounds = visibleBounds;
            }

            public override void MouseUp(CanvasMouseButtonEventArgs e)
            {
                // Only a left release ends the pan; other buttons leave the capture in place.
                if (e.Button == CanvasMouseButton.Left)
                {
                    m_owner.Canvas.ReleaseCapture();
                    m_owner.OnPanEnded(EventArgs.Empty);
                }
            }
        }

        public PanInteractor()
        {
        }

        public event EventHandler PanStarted;

        public event EventHandler PanEnded;

        public override void MouseDown(CanvasMouseButtonEventArgs e)
        {
            if (e.Button == CanvasMouseButton.Left)
            {
                // Capture is set before e.Handled and before PanStarted, so handlers of that event
                // already find the pan handler installed.
                Canvas.CaptureMouse(new PanMouseHandler(this, new PointD(e.X, e.Y)));
                e.Handled = true;

                OnPanStarted(EventArgs.Empty);
            }
        }

        public override Cursor GetMouseCursor(CanvasMouseEventArgs e)
        {
            return WpfResources.OpenHandCursor;
        }

        public override void MouseWheel(CanvasMouseWheelEventArgs e)
        {
            // A zero delta falls into the zoom-out branch. The two factors, 1.2 and 1/1.2, are
            // reciprocal.
            if (e.Delta > 0)
            {
                Canvas.Zoom(1.2, new PointD(e.X, e.Y));
            }
            else
            {
                Canvas.Zoom(1 / 1.2, new PointD(e.X, e.Y));
            }

            e.Handled = true;
        }

        protected virtual void OnPanStarted(EventArgs e)
        {
            if (PanStarted != null)
            {
                PanStarted(this, e);
            }
        }

        protected virtual void OnPanEnded(EventArgs e)
        {
            if (PanEnded != null)
            {
                PanEnded(this, e);
            }
        }
    }
}
