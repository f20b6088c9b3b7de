using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// Represents a value that has been associated with a unit <see cref="Prefix"/>.
    /// </summary>
    public struct PrefixedValue : IEquatable<PrefixedValue>
    {
        /// <summary>
        /// Nullable so that "no value" can travel with a prefix and stay distinct from zero.
        /// </summary>
        private readonly double? value;
        private readonly Prefix prefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefixedValue"/> class.
        /// </summary>
        /// <param name="value">The value to be associated with the prefix.</param>
        /// <param name="wantedPrefix">The prefix.</param>
        public PrefixedValue(double? value, Prefix wantedPrefix)
        {
            this.value = value;
            this.prefix = wantedPrefix;
        }

        /// <summary>
        /// Returns the value without prefix.
        /// </summary>
        /// <value>The value without prefix.</value>
        public double? Value
        {
            get
            {
                return this.value;
            }
        }

        /// <summary>
        /// Returns the scaled value, i.e. the value multiplied by the prefix multiplier.</summary>
        /// <value>The scaled value.</value>
        public double? ScaledValue
        {
            get
            {
                // Null stays null instead of becoming 0, so an unset value never turns into a real
                // scaled number. With a prefix whose multiplier is 1000, a value of 2.5 gives
                // 2500.
                double? s = this.value;
                double m = this.prefix.Multiplier;
                return s == null ? (double?)null : s.Value * m;
            }
        }

        /// <summary>Returns the prefix.</summary>
        /// <value>The prefix.</value>
        public Prefix Prefix
        {
            get
            {
                return this.prefix;
            }
        }

        /// <summary>
        /// Calculates a prefixed value based on the specified value and default value.
        /// </summary>
        /// <param name="value">The value from which the prefix should be calculated.</param>
        /// <param name="defaultPrefix">The default prefix.</param>
        /// <returns>An value and prefix.</returns>
        public static PrefixedValue Calculate(double? value, Prefix defaultPrefix)
        {
            // A null value is passed to CalcPrefix as 0 only to choose a prefix; the stored value
            // itself stays null.
            return new PrefixedValue(value, GaltaVan.Util.Prefix.CalcPrefix(value.GetValueOrDefault(), defaultPrefix));
        }

        /// <summary>
        /// Calculates a prefixed value based on the specified value and default value.
        /// </summary>
        /// <param name="value">The value from which the prefix should be calculated.</param>
        /// <returns>An value and prefix.</returns>
        public static PrefixedValue Calculate(double? value)
        {
            return new PrefixedValue(value, GaltaVan.Util.Prefix.CalcPrefix(value.GetValueOrDefault()));
        }

        /// <summary>
        /// Determines whether the specified prefixed value is equal to another prefixed value.
        /// </summary>
        /// <param name="other">The prefixed value to compare with.</param>
        /// <returns>True if the values are equal, otherwise false.</returns>
        public bool Equals(PrefixedValue other)
        {
            double? s = this.value;
            double? s2 = other.value;
            // HasValue is compared as well, because GetValueOrDefault alone would make null equal
            // to 0. The prefix must match too, so 1 with one prefix never equals 1 with another,
            // even if the scaled values agree.
            return ((s.GetValueOrDefault() == s2.GetValueOrDefault()) && (s.HasValue == s2.HasValue)) && (this.prefix == other.prefix);
        }

        /// <summary>
        /// Determines whether the specified object is a prefixed value with the same value as the current one.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>True if the object is a prefixed value with the same value as the current one, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            return ((obj is PrefixedValue) && this.Equals((PrefixedValue)obj));
        }

        /// <summary>
        /// Returns the hash code for this value.
        /// </summary>
        /// <returns>The hash code for this value.</returns>
        public override int GetHashCode()
        {
            // Only the value is hashed, which still agrees with Equals: values that compare equal
            // always share a value and therefore a hash.
            return this.value.GetHashCode();
        }

        /// <summary>
        /// Returns whether the two prefixed values are equal.
        /// </summary>
        /// <param name="op1">The first prefixed value to compare.</param>
        /// <param name="op2">The second prefixed value to compare.</param>
        /// <returns>True if op1 equals op2, otherwise false.</returns>
        public static bool operator ==(PrefixedValue op1, PrefixedValue op2)
        {
            return op1.Equals(op2);
        }

        /// <summary>
        /// Returns whether the specified prefixed values are is not equal.
        /// </summary>
        /// <param name="op1">The first prefixed value to compare.</param>
        /// <param name="op2">The second prefixed value to compare.</param>
        /// <returns>True if op1 and op2 are not equal, otherwise false.</returns>
        public static bool operator !=(PrefixedValue op1, PrefixedValue op2)
        {
            return !op1.Equals(op2);
        }

        /// <summary>
        /// Assigns the prefixed value source to the prefixed value destination. If destination
        /// has a defined prefixed it is taken into account by handling the prefix correctly.
        /// </summary>
        /// <param name="destination">The destination prefixed value to which source is assigned.</param>
        /// <param name="source">The source prefixed value.</param>
        public static void Assign(ref PrefixedValue destination, PrefixedValue source)
        {
            // A source without a prefix is read as an unscaled amount, so it must be fitted to the
            // destination's prefix instead of overwriting it.
            if (source.Prefix == GaltaVan.Util.Prefix.Undefined)
            {
                // If neither side has a prefix there is nothing to convert, so the raw value is
                // copied as it is.
                if (destination.Prefix == GaltaVan.Util.Prefix.Undefined)
                    destination = new PrefixedValue(source.value, GaltaVan.Util.Prefix.Undefined);
                else
                    destination = PrefixedValue.Calculate(source.value / destination.prefix.Multiplier, destination.prefix);
            }
            else
            {
                // A source that has its own prefix already carries its scale, so it replaces the
                // destination whole, prefix included.
                destination = source;
            }
        }
    }
}
