/*
 * Pairs an object with a boolean as a value-type key, comparing the object by reference and the
 * flag by value.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core.Utilities
{
    internal struct ObjectFlagKey : IEquatable<ObjectFlagKey>
    {
        internal readonly object Instance;
        internal readonly bool Flag;

        internal ObjectFlagKey(object instance, bool flag)
        {
            this.Instance = instance;
            this.Flag = flag;
        }

        public bool Equals(ObjectFlagKey other)
        {
            // Both operands are typed object, so == compares references: two distinct instances
            // that are equal by value give different keys.
            return other.Instance == this.Instance && other.Flag == this.Flag;
        }

        public override bool Equals(Object obj)
        {
            return obj is ObjectFlagKey && Equals((ObjectFlagKey)obj);
        }

        public override int GetHashCode()
        {
            return this.Instance.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
