namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Represents a memory snap shot collected by the profiler.
    /// </summary>
    public struct MemSnapShot
    {
        /// <summary>
        /// Both default(MemSnapShot) and new MemSnapShot() are Empty, with hasGcCount false;
        /// gcCount is then ignored.
        /// </summary>
        private int gcCount;
        private bool hasGcCount;

        /// <summary>
        /// An empty snap shot, used if no snap shot could be collected by the profiler.
        /// </summary>
        public static readonly MemSnapShot Empty = new MemSnapShot();

        /// <summary>
        /// Any value, 0 included, makes a non-empty snap shot.
        /// </summary>
        internal MemSnapShot(int gcCount)
        {
            this.gcCount = gcCount;
            this.hasGcCount = true;
        }

        internal bool HasGcCount
        {
            get { return this.hasGcCount; }
        }

        internal int GcCount
        {
            get { return gcCount; }
        }

        /// <summary>
        /// Defines whether two snap shots are equal.
        /// </summary>
        /// <param name="x">Left side operand.</param>
        /// <param name="y">Right side operand.</param>
        /// <returns><b>true</b> if the two snap shots are equal, otherwise <b>false</b>.</returns>
        public static bool operator ==(MemSnapShot x, MemSnapShot y)
        {
            // Empty equals only Empty; otherwise the numbers decide, so MemSnapShot(0) != Empty.
            if (x.hasGcCount)
            {
                return y.hasGcCount && x.gcCount == y.gcCount;
            }
            else
            {
                return !y.hasGcCount;
            }
        }

        /// <summary>
        /// Defines whether two snap shots are different.
        /// </summary>
        /// <param name="x">Left side operand.</param>
        /// <param name="y">Right side operand.</param>
        /// <returns><b>true</b> if the two snap shots are different, otherwise <b>false</b>.</returns>
        public static bool operator !=(MemSnapShot x, MemSnapShot y)
        {
            // Exact negation of ==; change both together.
            if (x.hasGcCount)
            {
                return !y.hasGcCount || !(x.gcCount == y.gcCount);
            }
            else
            {
                return y.hasGcCount;
            }
        }

        /// <summary>
        /// Defines whether this snap shot is equal to another object instance.
        /// </summary>
        /// <param name="obj">The object that should be compared to this snap shot.</param>
        /// <returns><b>true</b> if the two snap shots are equal, otherwise <b>false</b>.</returns>
        public override bool Equals(object obj)
        {
            // Boxed values of any other type are never equal.
            return obj is MemSnapShot && (MemSnapShot)obj == this;
        }

        /// <summary>
        /// Gets a hashcode for this snap shot.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
            // Empty hashes to 0 like MemSnapShot(0); they are unequal, which is allowed for hash
            // codes.
            return hasGcCount ? gcCount : 0;
        }
    }
}
