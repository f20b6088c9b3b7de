/*
 * Event argument types passed to canvas mouse handlers. The base carries the pointer's X and Y and
 * a settable Handled flag. Button events add the button and a click count, and wheel events add a
 * wheel delta. Everything except Handled is fixed at construction.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class CanvasMouseEventArgs : EventArgs
    {
        private bool m_handled;
        private double m_x;
        private double m_y;

        public CanvasMouseEventArgs(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }

        /// <summary>
        /// The only mutable member. It starts false and is left for handlers to set.
        /// </summary>
        public bool Handled
        {
            get { return m_handled; }
            set { m_handled = value; }
        }
    }

    public class CanvasMouseButtonEventArgs : CanvasMouseEventArgs
    {
        private CanvasMouseButton m_button;
        /// <summary>
        /// Stored exactly as given, with no range enforced.
        /// </summary>
        private int m_clickCount;

        public CanvasMouseButtonEventArgs(double x, double y, CanvasMouseButton button, int clickCount) : base(x, y)
        {
            m_button = button;
            m_clickCount = clickCount;
        }

        public CanvasMouseButton Button
        {
            get { return m_button; }
        }

        public int ClickCount
        {
            get { return m_clickCount; }
        }
    }

    public class CanvasMouseWheelEventArgs : CanvasMouseEventArgs
    {
        /// <summary>
        /// Sign and scale are whatever the creator passes in; nothing here normalises them.
        /// </summary>
        private double m_delta;

        public CanvasMouseWheelEventArgs(double x, double y, double delta) : base(x, y)
        {
            m_delta = delta;
        }

        public double Delta
        {
            get { return m_delta; }
        }
    }
}
