/*
 * Wraps a RootReferrer in a value type whose equality goes through the referrer's Matches method,
 * so it can serve as a key in hashed collections.
 */
namespace ProfilerCore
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
            // A default key holds no referrer; it equals only another empty key, and Matches is
            // never called on null.
            if (this.rootReferrer == null)
            {
                return other.rootReferrer == null;
            }

            return this.rootReferrer.Matches(other.rootReferrer);
        }

        public override bool Equals(object obj)
        {
            return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
        }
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
