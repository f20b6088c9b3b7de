/*
 * Keeps a point that trails a target at no more than a fixed distance, the radius. DragTo moves
 * the point only when the target is beyond the radius, pulling it along the straight line to the
 * target. Set and Nudge move it directly, and the position starts at (0,0).
 */
using System;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	public class DraggedCursor
	{
		public DraggedCursor(double radius)
		{
			m_radius = radius;
		}

        public double Radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public PointD Position
        {
            get { return m_position; }
  	        set { m_position = value; }
        }

        public void Set(PointD pt)
        {
            m_position = pt;
        }

        public PointD DragTo(PointD pt)
        {
            double deltaX = pt.X - m_position.X;
            double deltaY = pt.Y - m_position.Y;
            double r = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            // The point moves by the overshoot, so the target ends up exactly one radius away. For
            // example, at (0,0) with radius 5, a target of (10,0) gives r=10 and overshoot 5, so
            // the point goes to (5,0). A target within 5 leaves it unchanged.
            if (r > m_radius)
            {
                double overshoot = r - m_radius;
                double rr = 1.0 / r;
                double normalizedX = deltaX * rr;
                double normalizedY = deltaY * rr;
                double newPosX = m_position.X + (normalizedX * overshoot);
                double newPosY = m_position.Y + (normalizedY * overshoot);
                m_position = new PointD(newPosX, newPosY);
            }

            return m_position;
        }

        public void Nudge(PointD delta)
        {
            m_position = new PointD(m_position.X + delta.X, m_position.Y + delta.Y);
        }

		double m_radius;
		PointD m_position = new PointD(0, 0);
	}
}
