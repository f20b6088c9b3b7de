/*
 * Wraps a RootReferrer so it can be used as an equatable key. Equality is decided by
 * RootReferrer.Matches, and a key holding a null referrer equals only another null key.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Memory
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        RootReferrer rootReferrer;

        internal RootReferrerKey(RootReferrer rootReferrer)
        {
            this.rootReferrer = rootReferrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null referrer cannot call Matches, so it equals only a key that also wraps null.
            if (this.rootReferrer == null)
                return other.rootReferrer == null;
            return rootReferrer.Matches(other.rootReferrer);
        }
        public override bool Equals(object obj)
        {
            return (obj is RootReferrerKey) && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            // Null keys hash to 0, which fits the null-equals-only-null rule in Equals.
            if (this.rootReferrer == null)
                return 0;
            else
                return rootReferrer.GetHashCode();
        }
    }
}
