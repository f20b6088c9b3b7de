/*
 * Pairs an object with a flag so the pair can act as a value-equality key, for example in a
 * dictionary.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    using System;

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
            // Object == compares references, so only the same Target instance matches, never an
            // equal copy.
            return other.Target == this.Target && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectFlagKey && Equals((ObjectFlagKey)obj);
        }

        public override int GetHashCode()
        {
            // bool hashes to 1 or 0, so the two flags of one Target differ by one.
            return this.Target.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
