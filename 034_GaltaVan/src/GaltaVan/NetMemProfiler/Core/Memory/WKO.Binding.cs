/*
 * Wraps a RootReferrer as a value-type key whose equality uses RootReferrer.Matches, so it can
 * serve as a hash or dictionary key.
 */
namespace GaltaVan.NetMemProfiler.Core.Memory
{
    using GaltaVan.Profiler.Memory;

    internal struct RootReferrerKey: System.IEquatable<RootReferrerKey>
    {
        private RootReferrer referrer;

        internal RootReferrerKey(RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A key with a null referrer equals only another null-referrer key, and Matches is
            // called only when this side is non-null.
            if (this.referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            return (obj is RootReferrerKey && Equals((RootReferrerKey)obj));
        }

        public override int GetHashCode()
        {
            // Null referrers hash to 0, in line with the null case in Equals.
            if (this.referrer == null)
                return 0;
            else
                return this.referrer.GetHashCode();
        }
    }
}
