/*
 * Wraps a root referrer as a value-type key whose equality goes through the referrer's Matches
 * method rather than by reference.
 */
using System;

using GaltaVan.Diagnostics;

using SP = GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory
{
	internal struct RootReferrerKey : IEquatable<RootReferrerKey>
	{
		private SP.RootReferrer rootReferrer;

		internal RootReferrerKey( SP.RootReferrer rootReferrer )
		{
			this.rootReferrer = rootReferrer;
		}

		public bool Equals( RootReferrerKey other )
		{
			// A key holding no referrer equals only another empty key, and hashes to 0.
			if ( this.rootReferrer == null )
				return other.rootReferrer == null;
			return this.rootReferrer.Matches( other.rootReferrer );
		}

		public override bool Equals( object obj )
		{
			return obj is RootReferrerKey && this.Equals( (RootReferrerKey)obj );
		}

		public override int GetHashCode()
		{
			if ( this.rootReferrer == null )
				return 0;
			else
				return this.rootReferrer.GetHashCode();
		}
	}
}
