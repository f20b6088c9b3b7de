using System;

namespace d
{
    /// <summary>
    /// Provides data for an event concerning a point.
    /// </summary>
    public class CanvasMouseEventArgs : EventArgs
    {
        private double x;
        private double y;
        /// <summary>
        /// Finished is the only mutable member, so handlers can report completion back to the
        /// raiser through it.
        /// </summary>
        private bool finished;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public CanvasMouseEventArgs(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Gets the X coordinate.
        /// </summary>
        public double X
        {
            get { return this.x; }
        }

        /// <summary>
        /// Gets the Y coordinate.
        /// </summary>
        public double Y
        {
            get { return this.y; }
        }

        /// <summary>
        /// Gets or sets whether the operation is finished.
        /// </summary>
        public bool Finished
        {
            get { return this.finished; }
            set { this.finished = value; }
        }
    }

    /// <summary>
    /// This extends the point event data with the listener and an integer position.
    /// </summary>
    public class CanvasMouseButtonEventArgs: CanvasMouseEventArgs
    {
        private CanvasMouseButton eventHandler;
        private int pos;

        /// <summary>
        /// Initializes a new instance of the CanvasMouseButtonEventArgs class.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="listener"></param>
        /// <param name="pos"></param>
        public CanvasMouseButtonEventArgs(double x, double y, CanvasMouseButton listener, int pos)
            : base(x, y)
        {
            this.eventHandler = listener;
            this.pos = pos;
        }


        /// <summary>
        /// Gets the listener.
        /// </summary>
        public CanvasMouseButton EventHandler
        {
            get { return this.eventHandler; }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public int Pos
        {
            get { return this.pos; }
        }
    }

    
    /// <summary>
    /// This extends the point event data with a fraction value.
    /// </summary>
    public class CanvasMouseWheelEventArgs: CanvasMouseEventArgs
    {
        private double frac;

        /// <summary>
        /// Initializes a new instance of the CanvasMouseWheelEventArgs class.
        /// </summary>
        public CanvasMouseWheelEventArgs(double x, double y, double frac)
            : base(x, y)
        {
            // The fraction is stored as given and is not range-checked.
            this.frac = frac;
        }

        /// <summary>
        /// Gets the fraction.
        /// </summary>
        public double Fraction
        {
            get { return this.frac; }
        }
    }
}
