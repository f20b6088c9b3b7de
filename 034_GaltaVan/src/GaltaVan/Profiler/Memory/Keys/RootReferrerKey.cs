/*
 * Wraps a RootReferrer as a value-type key whose equality comes from the referrer's Matches
 * method, with null referrers equal to each other and hashed to zero.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Keys
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        RootReferrer referrer;

        internal RootReferrerKey(RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null key equals only another null key; for a non-null referrer, Matches decides
            // equality rather than reference identity.
            if (this.referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }


        public override bool Equals(object obj)
        {
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }


        public override int GetHashCode()
        {
            if (this.referrer == null)
                return 0;
            else
                return this.referrer.GetHashCode();
        }

    
    }

}
