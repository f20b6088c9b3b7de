/*
 * Wraps a RootReferrer as a value-type key whose equality comes from the referrer's Matches
 * method, with a null referrer equal only to another null one.
 */
namespace GaltaVan.NetMemProfiler.Core.Collections
{
    internal struct RootReferrerKey : System.IEquatable<RootReferrerKey>
    {
        private GaltaVan.Profiler.Memory.RootReferrer rootReferrer;

        internal RootReferrerKey(GaltaVan.Profiler.Memory.RootReferrer rootReferrer)
        {
            this.rootReferrer = rootReferrer;
        }

        public bool Equals(RootReferrerKey other)
        {
            if (this.rootReferrer == null)
            {
                return other.rootReferrer == null;
            }

            return this.rootReferrer.Matches(other.rootReferrer);
        }

        public override bool Equals(object obj)
        {
            return obj is RootReferrerKey && Equals((RootReferrerKey) obj);
        }

        /// <summary>
        /// Hashing uses the referrer's own GetHashCode, so hash-based lookups find a key only when
        /// referrers judged equal by Matches also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.rootReferrer == null)
            {
                return 0;
            }

            return this.rootReferrer.GetHashCode();
        }
    }
}
