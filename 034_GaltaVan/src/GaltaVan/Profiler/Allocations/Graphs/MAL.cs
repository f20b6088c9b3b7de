/*
 * Pairs an object reference with a flag as a value-equatable key for hashed collections.
 */
using System;


namespace GaltaVan.Profiler.Allocations.Graphs
{
    internal struct MAL : IEquatable<MAL>
    {
        internal readonly object L;
        internal readonly bool D;

        internal MAL(object L, bool D)
        {
            this.L = L;
            this.D = D;
        }

        public bool Equals(MAL other)
        {
            // L is typed object, so == compares references: two values match only for the same
            // instance and the same flag.
            return other.L == L && other.D == D;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MAL))
                return false;

            return Equals((MAL)obj);
        }

        public override int GetHashCode()
        {
            // L must be non-null here.
            return L.GetHashCode() + D.GetHashCode();
        }
    };
}
