/*
 * Wraps a RootReferrer as a value-type key for hashed collections, with equality delegated to
 * RootReferrer.Matches and a null referrer equal only to another null.
 */
using GaltaVan.Profiler.Memory;
using System;

namespace GaltaVan.NetMemProfiler.Core.Agent.Data
{
    internal struct RootReferrerKey : IEquatable<RootReferrerKey> {
        private RootReferrer rootReferrer;
        internal RootReferrerKey(RootReferrer rootReferrer) {
            this.rootReferrer = rootReferrer;
        }
        public bool Equals(RootReferrerKey other) {
            if (this.rootReferrer == null) return other.rootReferrer == null;
            return this.rootReferrer.Matches(other.rootReferrer);
        }
        public override bool Equals(object obj) {
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }
        /// <summary>
        /// A null referrer hashes to 0; otherwise lookups work only if referrers that Matches pairs
        /// also share a hash code.
        /// </summary>
        public override int GetHashCode() {
            if (this.rootReferrer == null) return 0;
            return this.rootReferrer.GetHashCode();
        }
    }
}
