/*
 * Wraps a RootReferrer as a value key for hashed collections, comparing through the referrer's
 * Matches; a null referrer equals only another null one.
 */
using System;

using GaltaVan.Profiler.Memory;

namespace RootReferrers
{

    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private RootReferrer referrer;

        internal RootReferrerKey(RootReferrer referrer )
        {
            this.referrer = referrer;
        }


        public bool Equals(RootReferrerKey other)
        {
            if (referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }


        public override bool Equals(object obj)
        {
            return (obj is RootReferrerKey && this.Equals((RootReferrerKey)obj));
        }


        /// <summary>
        /// Equal keys need equal hashes, so RootReferrer's GetHashCode must agree with Matches;
        /// null hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (referrer == null)
                return 0;

            return referrer.GetHashCode();
        }
    }

}
