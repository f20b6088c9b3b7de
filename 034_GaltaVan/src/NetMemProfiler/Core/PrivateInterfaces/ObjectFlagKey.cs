/*
 * Pairs an object with a boolean as a value-type key whose equality matches the object by
 * reference and the flag by value.
 */
using System;

namespace NetMemProfiler.Core.PrivateInterfaces
{
    internal struct ObjectFlagKey : IEquatable<ObjectFlagKey>
    {
        internal readonly object Target;
        internal readonly bool Flag;

        internal ObjectFlagKey(object target, bool flag)
        {
            this.Target = target;
            this.Flag = flag;
        }

        public bool Equals(ObjectFlagKey other)
        {
            // Both operands are typed object, so == compares references, and distinct targets that
            // are Equals-equal give unequal keys.
            return other.Target == this.Target && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectFlagKey && Equals((ObjectFlagKey)obj);
        }

        public override int GetHashCode()
        {
            // A null Target throws NullReferenceException here.
            return this.Target.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
