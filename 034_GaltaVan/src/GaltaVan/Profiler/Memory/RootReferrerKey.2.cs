/*
 * Wraps a RootReferrer so it can serve as a hashed key, with equality decided by the referrer's
 * Matches method and hashing by its own GetHashCode.
 */
namespace GaltaVan.Profiler.Memory
{
    using System;

    using global::GaltaVan.Diagnostics;

    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;

    /// <summary>
    /// Key that compares root referrers by matching them.
    /// </summary>
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        readonly RootReferrer referrer;
        internal RootReferrerKey(RootReferrer referrer){
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A null referrer equals only another null one; otherwise Matches decides, including
            // when the other referrer is null.
            if (referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            return (obj is RootReferrerKey) && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            // Null referrers hash to 0, in line with the null case in Equals.
            if (referrer == null)
                return 0;
            return referrer.GetHashCode();
        }
    }
}
