using System;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    /// <summary>
    /// Wraps a DraggedCursor. Each drag first pulls it slightly back towards the mouse, then
    /// returns a point offset from it by a rubber-band amount.
    /// </summary>
    public class RubberyCursor
    {
        public RubberyCursor(double radius, double rubberFactor, double centering)
        {
            m_draggedCursor = new DraggedCursor(radius);
            m_rubberFactor = rubberFactor;
            m_centering = centering;
        }

        public double Radius
        {
            get { return m_draggedCursor.Radius; }
            set { m_draggedCursor.Radius = value; }
        }

        public double PixelSize
        {
            get { return m_pixelSize; }
            set { m_pixelSize = value; }
        }

        public bool OnlyCenterOnMove
        {
            get { return m_onlyCenterOnMove; }
            set { m_onlyCenterOnMove = value; }
        }

        public void Set(PointD pt)
        {
            m_draggedCursor.Set(pt);
        }

        /// <summary>
        /// With OnlyCenterOnMove, a repeated target is ignored so a still mouse does not keep
        /// pulling the cursor.
        /// </summary>
        void CenterTowards(PointD pt)
        {
            if (m_onlyCenterOnMove && pt == m_lastCenterTargetPt)
                return;
            m_lastCenterTargetPt = pt;

            PointD cursorCenter = m_draggedCursor.Position;
            // Calculate delta away from Cursor.Position normally.
            double deltaX = pt.X - cursorCenter.X;
            double deltaY = pt.Y - cursorCenter.Y;
            double r = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            // Also guards the 1/r division below.
            if (r == 0)
                return;

            // OK, we know how far we're away, now scale this to the
            // zoom factor and centering force.
            double rNorm = r / m_draggedCursor.Radius;
            // The pull grows linearly with distance. Example: radius 10, centering 0.5, pixel size
            // 2, r 5 gives rNorm 0.5 and a nudge of 0.5 towards pt.
            double scaledDistance = m_centering * rNorm * m_pixelSize;

            double rr = 1.0 / r;
            double nx = deltaX * rr;
            double ny = deltaY * rr;
            PointD delta = new PointD(nx * scaledDistance, ny * scaledDistance);
            m_draggedCursor.Nudge(delta);
        }

        /// <summary>
        /// Centering runs before the drag so the radius clamp still applies to the nudged position.
        /// The returned point is never stored; only the centering and the drag change the cursor.
        /// </summary>
        public PointD DragTo(PointD pt)
        {
            CenterTowards(pt);
            PointD cursorCenter = m_draggedCursor.DragTo(pt);

            // Calculate delta away from Cursor.Position normally.
            double deltaX = pt.X - cursorCenter.X;
            double deltaY = pt.Y - cursorCenter.Y;
            double r = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            if (r == 0)
                return cursorCenter;
            
            // OK, we know how far we're away, now scale this to the
            // zoom factor and elasticity. Note that we apply a 1/2
            // elasticity factor for a classic rubber band and square
            // it as the displacement can be relativley small for small
            // mouse motion, so we just can't afford to scale it linearly.
            // We also factor in the radius of the cursor.
            double rNorm = r / m_draggedCursor.Radius;
            // After the drag r is at most Radius, so h stays within 0.5 * rubberFactor * Radius.
            // Example: radius 10, factor 1: r 10 gives h 5, r 5 gives h 1.25.
            double h = rNorm * rNorm * 0.5 * m_rubberFactor * m_draggedCursor.Radius;

            double rr = 1.0 / r;
            double nx = deltaX * rr;
            double ny = deltaY * rr;
            double gx = cursorCenter.X + (nx * h);
            double gy = cursorCenter.Y + (ny * h);

            return new PointD(gx, gy);
        }

        readonly DraggedCursor m_draggedCursor;
        readonly double m_rubberFactor;
        readonly double m_centering;

        // Cached for performance when m_onlyCenterOnMove
        PointD m_lastCenterTargetPt = new PointD(); 

        double m_pixelSize = 1.0;
        bool m_onlyCenterOnMove = true;
    }
}
