/*
 * Wraps a RootReferrer as a value-type key whose equality uses the referrer's Matches method
 * instead of reference identity.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Database {

	internal struct RootReferrerKey : IEquatable<RootReferrerKey>
	{

		#region Private Fields

		private RootReferrer referrer;
		#endregion

		#region Constructors

		internal RootReferrerKey(RootReferrer referrer) {
			this.referrer = referrer;
		}
		#endregion

		#region Methods

		public bool Equals(RootReferrerKey other) {
			// A null referrer equals only another null; otherwise Matches decides, even when the
			// other referrer is null.
			if(referrer == null) {
				return other.referrer == null;
			}
			return referrer.Matches(other.referrer);
		}

		public override bool Equals(Object obj) {
			return (obj is RootReferrerKey) && Equals((RootReferrerKey) obj);
		}

		public override int GetHashCode() {
			if(referrer == null) {
				// All null-referrer keys share hash 0, in line with Equals treating them as equal.
				return 0;
			}
			return referrer.GetHashCode();
		}

		#endregion
	}
}
