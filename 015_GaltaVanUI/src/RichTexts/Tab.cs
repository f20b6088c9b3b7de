namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Represents a tab.
    /// </summary>
    public struct Tab
    {
        private float pos;
        private Justification justification;

        /// <summary>
        /// Initiates a new instance of the <see cref="Tab"/> class.
        /// </summary>
        /// <param name="pos">The horizontal position of the tab, relative to the left side of the paragraph.</param>
        /// <param name="justication">The alignment of the text following the tab.</param>
        public Tab( float pos, Justification justication )
        {
            this.pos = pos;
            this.justification = justication;
        }

        /// <summary>
        /// Gets the horizontal position of the tab, relative to the left side of the paragraph.
        /// </summary>
        public float Position
        {
            get { return pos; }
        }

        /// <summary>
        /// Gets the alignment of the text following the tab.
        /// </summary>
        public Justification Justification
        {
            get { return this.justification; }
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="other">Another object to compare to. </param>
        /// <returns><see langword="true"/> if the two instances are equal; otherwise <see langword="false"/>.</returns>
        public override bool Equals( object other )
        {
            // The exact type check keeps a boxed value of any other type from reaching the cast,
            // which would throw.
            return other != null && other.GetType() == typeof( Tab ) && (Tab)other == this;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The position is truncated to an int, so tabs at 10.2 and 10.7 with the same
            // justification hash alike. That is allowed, because equal tabs always get equal
            // hashes.
            return (int)pos + (int)justification;
        }

        /// <summary>
        /// Indicates whether two instances of the <see cref="Tab"/> class are equal.
        /// </summary>
        /// <param name="x">The first instance to compare.</param>
        /// <param name="y">The second instance to compare.</param>
        /// <returns><see langword="true"/> if the two instances are equal; otherwise <see langword="false"/>.</returns>
        public static bool operator ==( Tab x, Tab y )
        {
            // An exact float comparison of the positions. A NaN position never equals itself, so
            // such a tab is unequal even to a copy of itself.
            return x.justification == y.justification && x.pos == y.pos;
        }

        /// <summary>
        /// Indicates whether two instances of the <see cref="Tab"/> class are not equal.
        /// </summary>
        /// <param name="x">The first instance to compare.</param>
        /// <param name="y">The second instance to compare.</param>
        /// <returns><see langword="true"/> if the two instances are not equal; otherwise <see langword="false"/>.</returns>
        public static bool operator !=( Tab x, Tab y )
        {
            // Written as the exact negation of ==, so both operators always agree.
            return x.justification != y.justification || x.pos != y.pos;
        }
    }
}
