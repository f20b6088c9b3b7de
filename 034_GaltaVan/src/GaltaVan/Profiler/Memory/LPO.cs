/*
 * Wraps a RootReferrer in a value type for equality and hashing: two wrappers are equal when both
 * referrers are null or the first one's Matches accepts the second.
 */
using System;

using Microsoft.Win32;

using GaltaVan.Profiler.Memory;
using System.Diagnostics.Contracts;

namespace GaltaVan.Profiler.Memory
{
    internal struct LPO : IEquatable<LPO>
    {
        private RootReferrer rootReferrer;
        internal LPO( RootReferrer rootReferrer )
        {
            this.rootReferrer = rootReferrer;
        }

        #region IEquatable<LPO> Members

        public bool Equals( LPO other )
        {
            // A default LPO holds a null referrer, and Matches can't be called on null, so
            // equality falls back to both being null.
            if( this.rootReferrer == null || other.rootReferrer == null )
                return object.ReferenceEquals( this.rootReferrer, other.rootReferrer );
            return this.rootReferrer.Matches( other.rootReferrer );
        }

        #endregion

        public override bool Equals( object obj )
        {
            return obj is LPO && this.Equals( (LPO)obj );
        }

        public override int GetHashCode()
        {
            // A null referrer hashes to 0, in line with the null-equals-null case in Equals.
            if( this.rootReferrer == null )
                return 0;
            else
                return this.rootReferrer.GetHashCode();
        }
    }
}
