/*
 * Pairs an object with a boolean in a value type whose equality checks object identity and the
 * flag.
 */
using System;

namespace Shared
{
    struct ObjectFlagPair : IEquatable<ObjectFlagPair>
    {
        internal readonly object Instance;
        internal readonly bool Flag;

        internal ObjectFlagPair(object instance, bool flag)
        {
            this.Instance = instance;
            this.Flag = flag;
        }

        public bool Equals(ObjectFlagPair other)
        {
            // Both operands are typed object, so == compares references, and distinct instances
            // with equal values give unequal pairs.
            return other.Instance == this.Instance && other.Flag == this.Flag;
        }

        public override bool Equals(object obj)
        {
            return (obj is ObjectFlagPair) && Equals((ObjectFlagPair)obj);
        }

        public override int GetHashCode()
        {
            // Sums both hashes, so the same instance with true and with false usually hashes
            // differently.
            return this.Instance.GetHashCode() + this.Flag.GetHashCode();
        }
    }
}
