/*
 * Wraps a RootReferrer as a value-type key whose equality goes through the referrer's Matches
 * method, with two null referrers counting as equal, so referrers can be compared and hashed as
 * keys.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private Profiler.Memory.RootReferrer referrer;
        internal RootReferrerKey(Profiler.Memory.RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null key equals only another null key; otherwise Matches decides.
            if (this.referrer == null)
                return other.referrer == null;

            return this.referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {            
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {            
            // A null referrer hashes to 0, in line with the null-equals-null case in Equals.
            if (referrer == null)
                return 0;

            return referrer.GetHashCode();            
        }
    }
}
