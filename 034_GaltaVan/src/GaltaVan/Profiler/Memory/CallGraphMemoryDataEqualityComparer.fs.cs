/*
 * Wraps a RootReferrer as a value key whose equality comes from the referrer's Matches method
 * rather than reference identity.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private RootReferrer referrer;

        internal RootReferrerKey(RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null referrer cannot call Matches, so null equals only another null-wrapping key.
            if (this.referrer == null)
            {
                return other.referrer == null;
            }
            return this.referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            // Null or any other boxed type compares unequal.
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            if (this.referrer == null)
            {
                return 0;
            }
            return this.referrer.GetHashCode();
        }
    }
}
