/*
 * Wraps a RootReferrer so that equality comes from its Matches method rather than reference
 * identity, letting referrers be compared and hashed by matching content.
 */
using System;
using System.Collections.Concurrent;

namespace GaltaVan.Profiler.Memory.Analysis
{
    internal struct RootReferrerEqComp : IEquatable<RootReferrerEqComp>
    {
        private RootReferrer rootReferrer;
        internal RootReferrerEqComp(RootReferrer rr)
        {
            this.rootReferrer = rr;
        }

        public bool Equals(RootReferrerEqComp other)
        {
            // Two wrappers are equal exactly when Matches reports the wrapped referrers match.
            return this.rootReferrer.Matches(other.rootReferrer);
        }

        public override bool Equals(object obj)
        {
            return obj is RootReferrerEqComp && this.Equals((RootReferrerEqComp)obj);
        }

        public override int GetHashCode()
        {
            // A wrapper around no referrer hashes to zero.
            if (this.rootReferrer == null)
                return 0;

            return this.rootReferrer.GetHashCode();
        }
    }
}
