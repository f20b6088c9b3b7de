using System;

namespace GaltaVan.UI
{
    /// <summary>
    /// Defines a <see cref="double"/> size.
    /// </summary>
    public struct SizeD : IEquatable<SizeD>
    {
        private double m_width;
        private double m_height;

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeD"/>
        /// structure to the specified size.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public SizeD(double width, double height)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Empty is marked by negative infinity in both fields, a value the Width and Height
        /// setters can never store because they reject anything below zero.
        /// </summary>
        private static SizeD s_empty = CreateEmpty();

        private static SizeD CreateEmpty()
        {
            // A struct constructor cannot be told to produce the sentinel, so the fields are set
            // directly here.
            SizeD b = new SizeD();
            b.m_width = Double.NegativeInfinity;
            b.m_height = Double.NegativeInfinity;
            return b;
        }

        /// <summary>
        /// Gets an Empty static size.
        /// </summary>
        public static SizeD Empty
        {
            get
            {
                return s_empty;
            }
        }

        /// <summary>
        /// Checkes for Empty size
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Only width is tested: a size is empty when its width is negative, which in
                // practice means the negative infinity sentinel, since the setters refuse negative
                // values.
                return this.m_width < 0f;
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public double Width
        {
            get
            {
                return this.m_width;
            }
            set
            {
                // An empty size cannot be given a width, so it stays recognisable as Empty until
                // it is replaced as a whole.
                if (this.IsEmpty)
                {
                    throw new InvalidOperationException();
                }
                if (value < 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.m_width = value;
            }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public double Height
        {
            get
            {
                return this.m_height;
            }
            set
            {
                // Same rule as Width: an empty size stays empty.
                if (this.IsEmpty)
                {
                    throw new InvalidOperationException();
                }
                if (value < 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.m_height = value;
            }
        }

        /// <summary>
        /// Checks two <see cref="SizeD"/> objects for equality.
        /// </summary>
        public static bool operator ==(SizeD obj1, SizeD obj2)
        {
            // Comparison is exact on both fields; Empty equals only another size that has negative
            // infinity in both fields.
            return obj1.m_width == obj2.m_width &&
                   obj1.m_height == obj2.m_height;
        }

        /// <summary>
        /// Checks two <see cref="SizeD"/> objects for inequality.
        /// </summary>
        public static bool operator !=(SizeD obj1, SizeD obj2)
        {
            return obj1.m_width != obj2.m_width ||
                   !(obj1.m_height == obj2.m_height);
        }

        /// <summary>
        /// Check if the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">Object to check equality.</param>
        /// <returns>True or False.</returns>
        public bool Equals(SizeD other)
        {
            return other == this;
        }

        /// <summary>
        /// Calculates the hash code for the current object.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // The sum is truncated to an integer, so sizes with equal sums share a hash. For
            // example, 2.4 by 3.5 and 3.9 by 2.0 both hash to 5.
            return (int)(m_width + m_height);
        }

        /// <summary>
        /// Check if the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object to check equality.</param>
        /// <returns>True or False.</returns>
        public override bool Equals(Object obj)
        {
            // A boxed value of another type is never equal, even if it has the same numbers.
            return (obj is SizeD) && ((SizeD)obj == this);
        }

        /// <summary>
        /// Convert the <see cref="SizeD"/> object to equivalent string representation.
        /// </summary>
        /// <returns>A string object.</returns>
        public override string ToString()
        {
            return String.Format("Width: {0} Height: {1}", m_width, m_height);
        }
    }
}
