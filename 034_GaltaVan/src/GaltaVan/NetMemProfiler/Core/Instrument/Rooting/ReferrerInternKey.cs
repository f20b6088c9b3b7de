/*
 * Wraps a RootReferrer as an equatable value so it can key a dictionary or set, with equality
 * decided by the referrer's Matches method.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core.Instrument.Rooting
{
    struct ReferrerInternKey : IEquatable<ReferrerInternKey>
    {
        GaltaVan.Profiler.Memory.RootReferrer referrer;

        internal ReferrerInternKey(GaltaVan.Profiler.Memory.RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(ReferrerInternKey other)
        {
            // A null key equals only another null key; otherwise Matches decides, even when
            // other.referrer is null.
            if (referrer == null)
            {
                return other.referrer == null;
            }

            return referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            return obj is ReferrerInternKey && Equals((ReferrerInternKey)obj);
        }

        public override int GetHashCode()
        {
            // A null referrer hashes to 0.
            return referrer == null ? 0 : referrer.GetHashCode();
        }
    }
}
