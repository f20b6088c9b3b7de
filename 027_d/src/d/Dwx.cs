namespace d
{
    /// <summary>
    /// Holds the result of a step.
    /// </summary>
    public class Dwx
    {
        /// <summary>
        /// This identifier is stored as a double, not an integer.
        /// </summary>
        private double parId;
        private int nextActiveIndex;
        private bool handled;
        private bool finished;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="nextActiveIndex"></param>
        /// <param name="parId"></param>
        /// <param name="handled"></param>
        /// <param name="finished"></param>
        public Dwx(int nextActiveIndex, double parId, bool handled, bool finished)
        {
            // All values are fixed at construction and the class exposes them read-only, so a
            // different result needs a new instance.
            this.nextActiveIndex = nextActiveIndex;
            this.parId = parId;
            this.handled = handled;
            this.finished = finished;
        }


        /// <summary>
        /// Gets the parameter id.
        /// </summary>
        public double ParId
        {
            get { return this.parId; }
        }

        /// <summary>
        /// Gets the next active index.
        /// </summary>
        public int NextActiveIndex
        {
            get { return this.nextActiveIndex; }
        }

        /// <summary>
        /// Gets whether the step was handled.
        /// </summary>
        public bool Handled
        {
            get { return this.handled; }
        }

        /// <summary>
        /// Gets whether the step is finished.
        /// </summary>
        public bool Finished
        {
            get { return this.finished; }
        }
    }
}
