/*
 * Wraps a RootReferrer so it can act as a value-type key, with equality decided by its Matches
 * method instead of by reference.
 */
using GaltaVan.Profiler.Memory;
using System;

namespace GaltaVan.NetMemProfiler.Core.Internal
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private RootReferrer rootReferrer;

        internal RootReferrerKey(RootReferrer rootReferrer)
        {
            this.rootReferrer = rootReferrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // Two null wrappers are equal, while a null one and a non-null one never are; this
            // guard also keeps Matches from being called on null.
            if (this.rootReferrer == null || other.rootReferrer == null)
            {
                return this.rootReferrer == null && other.rootReferrer == null;
            }

            return this.rootReferrer.Matches(other.rootReferrer);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a RootReferrerKey, including null, compares unequal.
            return obj is RootReferrerKey && this.Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            if (this.rootReferrer == null)
            {
                return 0;
            }

            return this.rootReferrer.GetHashCode();
        }
    }
}
