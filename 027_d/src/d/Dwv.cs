using System;

namespace d
{
    /// <summary>
    /// Provides data for an event concerning a virtual node.
    /// </summary>
    public class Dwv : EventArgs
    {
        /// <summary>
        /// This is the index of the virtual node on the canvas that the event concerns.
        /// </summary>
        private int virtualNodeIndex;
        private Dwk index;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="virtualNodeIndex"></param>
        /// <param name="index"></param>
        public Dwv(int virtualNodeIndex, Dwk index)
        {
            // Both values are stored as given and are not validated against the canvas.
            this.virtualNodeIndex = virtualNodeIndex;
            this.index = index;
        }

        /// <summary>
        /// Gets the virtual node index.
        /// </summary>
        public int VirtualNodeIndex
        {
            get { return this.virtualNodeIndex; }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public Dwk Index
        {
            get { return this.index; }
        }
    }
}
