/*
 * Immutable pair of an object and a flag, usable as a hash key; two pairs are equal when they hold
 * the same object instance and the same flag.
 */
using System;

namespace A
{
    struct HLT : IEquatable<HLT>
    {
        internal readonly object F;
        internal readonly bool T;
        internal HLT(object F,bool T)
        {
            this.F = F;
            this.T = T;
        }

        public bool Equals(HLT other)
        {
            // == on object compares references, so distinct but Equals-equal objects give unequal
            // pairs.
            return other.F == this.F && other.T == this.T;
        }

        public override bool Equals(object obj)
        {
            return obj is HLT && Equals((HLT)obj);
        }

        public override int GetHashCode()
        {
            return this.F.GetHashCode() + this.T.GetHashCode();
        }
    }
}
