using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// A three-state boolean type.
    /// Replacement for BooleanEx and Boolean when null values are needed,
    /// but the methods of the nullable types aren't needed.
    /// </summary>
    public class CBoolean
    {
        private bool val;

        /// <summary>
        /// TRUE value.
        /// </summary>
        public static readonly CBoolean TRUE = new CBoolean(true);

        /// <summary>
        /// FALSE value.
        /// </summary>
        public static readonly CBoolean FALSE = new CBoolean(false);

        /// <summary>
        /// Creates a new CBoolean.
        /// </summary>
        public CBoolean(bool val) 
        {
            this.val = val; 
        }

        /// <summary>
        /// The current value.
        /// </summary>
        public bool booleanValue()
        {
            return val;
        }

        /// <summary>
        /// The current value.
        /// </summary>
        public bool Value
        {
            get { return val; }
        }

        /// <summary>
        /// Creates a Boolean ex from a CBoolean.
        /// </summary>
        public static BooleanEx ToBooleanEx(CBoolean val)
        {
            // A null CBoolean stands for the unset state and maps to BooleanEx.Undefined.
            if (val == null)
                return BooleanEx.Undefined;
            return new BooleanEx( val.booleanValue());
        }

        /// <summary>
        /// Creates a CBoolean from a BooleanEx.
        /// </summary>
        public static CBoolean FromBooleanEx(BooleanEx val)
        {
            // Only a Valid BooleanEx yields an instance; otherwise the result is null.
            if( val.HasValue )
                return new CBoolean( val.Value );
            return null;
        }

        /// <summary>
        /// Creates a new CBoolean from a nullable bool.
        /// </summary>
        public static CBoolean FromNullable(bool? val)
        {
            // A missing value maps to null rather than to an instance, so null is the third state.
            if(!val.HasValue)
                return null;
            // Returns the shared TRUE and FALSE instances instead of allocating new ones.
            if (val.Value)
                return CBoolean.TRUE;
            return CBoolean.FALSE;
        }

        /// <summary>
        /// Creates a new nullable bool from a CBoolean.
        /// </summary>
        public static bool? ToNullable(CBoolean val)
        {
            if (val == null)
                return null;
            return new bool?( val.booleanValue() );
        }

        /// <summary>
        /// States "True" or "False".
        /// </summary>
        public override string ToString()
        {
            return val.ToString();
        }

        /// <summary>
        /// True if both values are (TRUE or FALSE), or equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Compares by value, so separately created instances holding the same bool are equal.
            if (!(obj is CBoolean))
                return false;
            CBoolean other = (CBoolean)obj;
            return (this.val == other.val );
        }

        /// <summary>
        /// Gets a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes only val, so instances that are equal by value share a hash code.
            return this.val.GetHashCode();
        }
    }
}
