/*
 * Wraps a RootReferrer as a value-type key whose equality uses the referrer's Matches method, not
 * reference identity.
 */
using System;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler.Memory {
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private RootReferrer referrer;
        internal RootReferrerKey(RootReferrer referrer)
        {
            this.referrer = referrer;
        }
        public bool Equals(RootReferrerKey other)
        {
            // A null key equals only another null key; otherwise Matches decides, and it may
            // receive a null other.referrer.
            if (referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }

        public override bool Equals(Object obj)
        {
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            // Null keys all hash to 0, which agrees with their being equal to each other.
            if (referrer == null)
                return 0;
            return referrer.GetHashCode();
        }
    }

}
