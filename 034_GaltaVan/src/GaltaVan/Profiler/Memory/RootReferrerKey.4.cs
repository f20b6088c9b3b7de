/*
 * Lets root referrers serve as equality keys, sending comparison to the referrer's Matches method
 * and hashing to its own hash code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Wraps a root referrer so that matching referrers compare as equal.
    /// </summary>
    internal struct RootReferrerKey : IEquatable<RootReferrerKey>
    {
        private readonly RootReferrer referrer;

        internal RootReferrerKey(RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            // A default key holds a null referrer, so it equals only another key whose referrer is
            // also null.
            if (referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            // Boxed keys go through the typed overload; null or any other type gives false.
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }

        public override int GetHashCode()
        {
            return referrer == null ? 0 : referrer.GetHashCode();
        }
    }
}
