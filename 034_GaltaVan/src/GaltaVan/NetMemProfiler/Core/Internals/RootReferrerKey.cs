/*
 * Wraps a RootReferrer as a value type whose equality uses the referrer's Matches method and whose
 * hash uses the referrer's own hash code.
 */
namespace GaltaVan.NetMemProfiler.Core.Internals
{
    internal struct RootReferrerKey: System.IEquatable<RootReferrerKey>
    {
        private GaltaVan.Profiler.Memory.RootReferrer referrer;

        internal RootReferrerKey(GaltaVan.Profiler.Memory.RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null referrer, as in a default key, equals only another null-holding key.
            if (this.referrer == null) return other.referrer == null;

            return this.referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            // Null keys all hash to 0, in line with Equals treating them as equal.
            if (this.referrer == null) return 0;

            return this.referrer.GetHashCode();
        }
    }
}
