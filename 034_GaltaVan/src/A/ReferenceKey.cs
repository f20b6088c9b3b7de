/*
 * Pairs an object with a flag as a value key, where two keys match only if they hold the same
 * object instance and equal flags.
 */
using System;

namespace A
{
    internal struct ReferenceKey : IEquatable<ReferenceKey>
    {
        internal readonly object Target;
        internal readonly bool Flag;

        internal ReferenceKey(object Target, bool Flag)
        {
            this.Target = Target;
            this.Flag = Flag;
        }

        public bool Equals(ReferenceKey other)
        {
            // Object == compares references, so two distinct but equal objects give different
            // keys.
            return other.Target == this.Target && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ReferenceKey && Equals((ReferenceKey)obj);
        }

        public override int GetHashCode()
        {
            // The same instance and flag always give the same sum, which keeps this consistent
            // with Equals.
            return this.Target.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
