/*
 * Pairs an object with a boolean so the pair can act as an equality key, matching only the same
 * object reference with the same flag.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    internal struct ValueWithFlag : IEquatable<ValueWithFlag>
    {
        internal readonly object Value;
        internal readonly bool Flag;

        internal ValueWithFlag(object value, bool flag)
        {
            this.Value = value;
            this.Flag = flag;
        }

        public bool Equals(ValueWithFlag other)
        {
            // On object operands == compares references, so two separately boxed 5s do not match.
            return other.Value == this.Value && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ValueWithFlag && Equals((ValueWithFlag)obj);
        }

        public override int GetHashCode()
        {
            return (this.Value != null ? this.Value.GetHashCode() : 0) + this.Flag.GetHashCode();
        }
    }
}
