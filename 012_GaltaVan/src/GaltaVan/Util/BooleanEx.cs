/*
 * A bool that can also be unset: a valid flag records whether a value was given, and a default
 * instance such as Undefined has none. Reading Value, or converting to bool, throws
 * InvalidOperationException when unset.
 */
using System;

namespace GaltaVan.Util
{
	[Serializable()]
    public struct BooleanEx
    {
        public static readonly BooleanEx Undefined;

        public BooleanEx(bool value)
        {
            this.val = value;
            this.valid = true;
        }

        public BooleanEx(BooleanEx source)
        {
            this.val = source.val;
            this.valid = source.valid;
        }

        public bool Value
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
            val = false;
        }

        /// <summary>
        /// Implicit, yet it throws for an unset value, so an Undefined instance used in an if
        /// condition fails at run time.
        /// </summary>
        public static implicit operator bool(BooleanEx value)
        {
            return value.Value;
        }

        public static implicit operator BooleanEx(bool value)
        {
            return new BooleanEx(value);
        }

        public static bool operator !=(BooleanEx a, BooleanEx b)
        {
            if (a.valid != b.valid)
                return true;

            return (a.valid && a.val != b.val);
        }

        /// <summary>
        /// Unset values equal each other and differ from any set value: Undefined == False is false
        /// because only one has a value, while Undefined == new BooleanEx() is true.
        /// </summary>
        public static bool operator ==(BooleanEx a, BooleanEx b)
        {
            if (a.HasValue != b.HasValue)
                return false;

            return !a.HasValue || (a.val == b.val);
        }

        public override bool Equals(object o)
        {
            if (o == null || o.GetType() != typeof(BooleanEx))
                return false;

            return this == (BooleanEx)o;
        }

        public override int GetHashCode()
        {
            // Unset instances always hold false here, from default construction or Reset, so equal
            // unset values share a hash.
            return val.GetHashCode();
        }

        public static readonly BooleanEx True = new BooleanEx(true);
        public static readonly BooleanEx False = new BooleanEx(false);

        #region Private Members

        private bool val;
        private bool valid;

        #endregion
    }
}
