using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// A double that may be undefined. Both default(DoubleEx) and Undefined have no value.
	/// </summary>
	[Serializable()]
    public struct DoubleEx
    {
        public DoubleEx(double value)
        {
            this.val = value;
            this.valid = true;
        }

        public double Value
        {
            get
            {
                if (valid)
                    return val;
                else
                    throw new InvalidOperationException("Cannot get Value from an uninitialized DoubleEx");
            }
        }

        public bool HasValue
        {
            get
            {
                return valid;
            }
        }

        public bool Valid
        {
            get
            {
                return valid;
            }
        }

        public bool isDefined()
        {
            return valid;
        }

        public static DoubleEx getUndefined()
        {
            return Undefined;
        }

        public static explicit operator double(DoubleEx value)
        {
            return value.Value;
        }

        public static implicit operator DoubleEx(double value)
        {
            return new DoubleEx(value);
        }

        public static bool operator !=(DoubleEx a, DoubleEx b)
        {
            return !(a == b);
        }

        public static bool operator ==(DoubleEx a, DoubleEx b)
        {
            if (a.valid != b.valid)
                return false;

            return !a.valid || (a.val == b.val);
        }

        public override bool Equals(object o)
        {
            if (o == null || o.GetType() != this.GetType())
                return false;

            return this == (DoubleEx)o;
        }

        public override int GetHashCode()
        {
            return val.GetHashCode();
        }

        public override string ToString()
        {
            return valid ? val.ToString() : string.Empty;
        }

        public static DoubleEx Undefined
        {
            get
            {
                return new DoubleEx();
            }
        }

        #region Private Members

        private double val;
        private bool valid;

        #endregion
    }
}
