/*
 * Wraps a root referrer in a value type whose equality defers to the referrer's Matches method.
 */
using System;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Memory.Explorer.Reports
{
    internal struct RCS : IEquatable<RCS>
    {
        RootReferrer referrer;

        internal RCS(RootReferrer referrer)
        {
            this.referrer = referrer;
        }

        public bool Equals(RCS other)
        {
            // Null equals only null; otherwise other's referrer, possibly null, goes to Matches.
            if (referrer == null)
                return other.referrer == null;
            return referrer.Matches(other.referrer);
        }

        public override bool Equals(object obj)
        {
            return obj is RCS && Equals((RCS)obj);
        }

        public override int GetHashCode()
        {
            // Null hashes to 0, consistent with null equaling null in Equals.
            if (referrer == null)
                return 0;
            else
                return referrer.GetHashCode();
        }
    }
}
