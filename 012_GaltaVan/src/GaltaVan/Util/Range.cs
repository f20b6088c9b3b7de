using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// Range that specifies an interval in one dimension
    /// </summary>
    public struct Range
    {
        /// <summary>
        /// Validity is tracked as a bit mask in valid: bit 1 for From, bit 2 for To. A
        /// default-constructed Range has valid == 0, so both ends start out unset.
        /// </summary>
        private const int ValidFrom = 1;
        private const int ValidTo = 2;

        private double from;
        private double to;
        private int valid;

        /// <summary>
        /// Undefined Range (neither start nor end is valid)
        /// </summary>
        public static readonly Range Undefined = new Range();

        /// <summary>
        /// Start of range (Test for IsValid first)
        /// </summary>
        public double From
        {
            get
            {
                // The stored value is returned only if its own bit is set. Reading a field that
                // was never assigned throws rather than returning 0.
                if ((valid & ValidFrom) != 0)
                    return from;
                throw new InvalidOperationException("Cannot retrieve Range.From from uninitialized range");
            }
            set
            {
                from = value;
                // Assigning one end marks only that end valid. The range becomes IsValid only
                // after both ends have been set.
                valid |= ValidFrom;
            }
        }

        /// <summary>
        /// End of range (test for IsValid first).
        /// </summary>
        public double To
        {
            get
            {
                if ((valid & ValidTo) != 0)
                    return to;
                throw new InvalidOperationException("Cannot retrieve Range.To from uninitialized range");
            }
            set
            {
                to = value;
                valid |= ValidTo;
            }
        }

        /// <summary>
        /// Flag that indicates if start of range is valid
        /// </summary>
        public bool IsFromValid
        {
            get { return (valid & ValidFrom) != 0; }
        }

        /// <summary>
        /// Flag that indicates if end of range is valid
        /// </summary>
        public bool IsToValid
        {
            get { return (valid & ValidTo) != 0; }
        }

        /// <summary>
        /// Start (or minimum if start is greater than end) of range
        /// </summary>
        public double Min
        {
            get
            {
                // From may exceed To, so Min picks the smaller end. For example, from 5 and to 2
                // gives Min 2 and Max 5.
                if (IsValid)
                    return from < to ? from : to;
                throw new InvalidOperationException("Cannot retrieve range minimum from uninitialized range");
            }
        }

        /// <summary>
        /// End (or maximum if start is greater than end) of range
        /// </summary>
        public double Max
        {
            get
            {
                if (IsValid)
                    return from > to ? from : to;
                throw new InvalidOperationException("Cannot retrieve range maximum from uninitialized range");
            }
        }

        /// <summary>
        /// Flag that indicated if range has been initialized ie From and To has been assigned to
        /// </summary>
        public bool IsValid
        {
            // Both bits must be set; a range with only From or only To assigned is not valid.
            get { return (valid & (ValidFrom | ValidTo)) == (ValidFrom | ValidTo); }
        }

        /// <summary>
        /// Length of the range, size of the interval
        /// </summary>
        public double Length
        {
            get
            {
                // Length is never negative whatever the order of the ends: from 5 and to 2 gives
                // 3.
                if (IsValid)
                    return to > from ? to - from : from - to;
                throw new InvalidOperationException("Cannot retrieve length from uninitialized range");
            }
        }

        /// <summary>
        /// Sets the start and end values of the range, sets Range to valid state
        /// </summary>
        /// <param name="from">start of Range</param>
        /// <param name="to">end of Range</param>
        public void SetRange(double from, double to)
        {
            this.from = from;
            this.to = to;
            valid = ValidFrom | ValidTo;
        }

        /// <summary>
        /// Invalidates the range, no longer contains valid values
        /// </summary>
        public void Invalidate()
        {
            valid = 0;
        }

        /// <summary>
        /// Copies start, end and validity from another Range
        /// </summary>
        /// <param name="range">source</param>
        public void SetRange(Range range)
        {
            // This reads through the From and To getters, so it throws if the source has either
            // end unset, even though valid is copied afterwards.
            this.from = range.From;
            this.to = range.To;
            valid = range.valid;
        }

        /// <summary>
        /// Constructs a valid range from a bounds
        /// </summary>
        /// <param name="bounds"></param>
        public Range(Bounds bounds)
        {
            this.from = bounds.Min;
            this.to = bounds.Max;
            // Bounds supplies its ends as Min and Max, so the new range always has From <= To when
            // it is valid.
            valid = bounds.Valid ? ValidFrom | ValidTo : 0;
        }

        /// <summary>
        /// Creates a copy of a Range
        /// </summary>
        /// <param name="range">source</param>
        public Range(Range range)
        {
            // As with SetRange(Range), copying a range with an unset end throws at the getter.
            this.from = range.From;
            this.to = range.To;
            valid = range.valid;
        }

        /// <summary>
        /// Sets the start and end values of the range, sets Range to valid state
        /// </summary>
        /// <param name="from">start of Range</param>
        /// <param name="to">end of Range</param>
        public Range(double from, double to)
        {
            this.from = from;
            this.to = to;
            valid = ValidFrom | ValidTo;
        }

        // test for equal
        /// <summary>
        /// Equality test for our Range, correctly handles testing of uninitialized values 
        /// </summary>
        /// <param name="x">first Range</param>
        /// <param name="y">second Range</param>
        /// <returns>true if all valid values are equal</returns>
        public static bool operator ==(Range x, Range y)
        {
            // An end matches when both sides have it valid with equal values, or when both sides
            // have it unset. A valid end never equals an unset one. Undefined == Undefined is
            // true.
            bool matches = false;
            if ((x.valid & ValidFrom) != 0)
            {
                if ((y.valid & ValidFrom) != 0)
                    matches = x.from == y.from;
            }
            else if ((y.valid & ValidFrom) == 0)
                matches = true;
            if (matches)
            {
                if ((x.valid & ValidTo) != 0)
                {
                    if ((y.valid & ValidTo) != 0)
                        return x.to == y.to;
                }
                else if ((y.valid & ValidTo) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Inequality test for our Range, correctly handles testing of uninitialized values 
        /// </summary>
        /// <param name="x">first Range</param>
        /// <param name="y">second Range</param>
        /// <returns>true if any two valid values are different</returns>
        public static bool operator !=(Range x, Range y)
        {
            // This is the exact negation of ==, kept in step by hand. Any change to one operator
            // must be mirrored in the other.
            bool matches = false;
            if ((x.valid & ValidFrom) != 0)
            {
                if ((y.valid & ValidFrom) != 0)
                    matches = x.from == y.from;
            }
            else if ((y.valid & ValidFrom) == 0)
                matches = true;
            if (matches)
            {
                if ((x.valid & ValidTo) != 0)
                {
                    if ((y.valid & ValidTo) != 0)
                        return x.to != y.to;
                }
                else if ((y.valid & ValidTo) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Test of equality, correctly handles testing of uninitialized values 
        /// </summary>
        /// <param name="obj">test value</param>
        /// <returns>true if all valid values are equal</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Range))
                return false;
            Range param = (Range) obj;
            return param == this;
        }

        /// <summary>
        /// Generates a pseudo random hash value for this instance.
        /// </summary>
        /// <returns>integer representation of unique value</returns>
        public override int GetHashCode()
        {
            // Unset ends add nothing, so equal ranges (including those with matching unset ends)
            // hash alike. Since it is a sum, (1,2) and (2,1) also collide.
            int ret = 0;

            if ((valid & ValidFrom) != 0)
                ret += from.GetHashCode();
            if ((valid & ValidTo) != 0)
                ret += to.GetHashCode();
            return ret;
        }
    }
}
