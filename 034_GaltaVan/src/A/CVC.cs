/*
 * Immutable pair of an object and a flag, compared by object identity plus flag value.
 */
using System;

namespace A {
    struct CVC : IEquatable<CVC> {
        internal readonly object C;
        internal readonly bool L;

        internal CVC(object C, bool L) {
            this.C = C;
            this.L = L;
        }

        public bool Equals(CVC other) {
            // Because C is typed object, == compares references, so two distinct objects that are
            // equal by value still make unequal pairs.
            return other.C == C && other.L == L;
        }

        public override bool Equals(object obj) {
            return obj is CVC && Equals((CVC) obj);
        }

        public override int GetHashCode() {
            return C.GetHashCode() + L.GetHashCode();
        }
    }
}
