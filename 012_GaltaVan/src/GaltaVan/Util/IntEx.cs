/*
 * An int that can also be unset, using the same valid flag as BooleanEx: the default instance has
 * no value, and Value or the implicit int conversion throws InvalidOperationException when unset.
 */
using System;

namespace GaltaVan.Util
{
	[Serializable()]
    public struct IntEx
    {
        public IntEx(int value)
        {
            this.val = value;
            this.valid = true;
        }

        public IntEx(IntEx source)
        {
            this.val = source.val;
            this.valid = source.valid;
        }

        public int Value
        {
            get
            {
                if (valid)
                    return val;
                else
                    throw new InvalidOperationException("Cannot get Value from an uninitialized DoubleEx");
            }
            set
            {
                val = value;
                valid = true;
            }
        }

        public bool HasValue
        {
            get
            {
                return valid;
            }
        }

        public void Reset()
        {
            valid = false;
            val = 0;
        }

        public static implicit operator int(IntEx value)
        {
            return value.Value;
        }

        public static implicit operator IntEx(int value)
        {
            return new IntEx(value);
        }

        public static bool operator !=(IntEx a, IntEx b)
        {
            if (a.valid != b.valid)
                return true;

            return (a.valid && a.val != b.val);
        }

        /// <summary>
        /// Unset values are equal to each other and unequal to any set value; new IntEx(0) ==
        /// IntEx.Undefined is false even though both store 0.
        /// </summary>
        public static bool operator ==(IntEx a, IntEx b)
        {
            if (a.HasValue != b.HasValue)
                return false;

            return !a.HasValue || (a.val == b.val); 
        }

        public override bool Equals(object o)
        {
            // GetType compares exact types, so a boxed int is never equal even when the numbers
            // match.
            if (o == null || o.GetType() != this.GetType())
                return false;

            return this == (IntEx)o;
        }

        public override int GetHashCode()
        {
            // Unset values always store 0, from default construction or Reset, so equal unset
            // instances hash alike.
            return val.GetHashCode();
        }

        public static IntEx Undefined
        {
            get
            {
                // Returns a fresh default instance on each read, with valid false and val 0.
                return new IntEx();
            }
        }

        #region Private Members

        private int val;
        private bool valid;

        #endregion
    }
}
