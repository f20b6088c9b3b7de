/*
 * Pairs an object reference with a boolean so the pair can act as a key in hashed collections.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core {
    internal struct ObjectFlagKey : IEquatable<ObjectFlagKey> {
        internal readonly object Target;
        internal readonly bool Flag;

        internal ObjectFlagKey(object Target, bool Flag) {
            this.Target = Target;
            this.Flag = Flag;
        }

        public bool Equals(ObjectFlagKey other) {
            // Both operands are typed object, so == compares references: keys match only when they
            // hold the same instance.
            return other.Target == Target && other.Flag == Flag;
        }

        public override bool Equals(object obj) {
            return obj is ObjectFlagKey && Equals((ObjectFlagKey)obj);
        }

        public override int GetHashCode() {
            // Target must be non-null here, because its GetHashCode is called directly.
            return Target.GetHashCode() + Flag.GetHashCode();
        }
    }
}
