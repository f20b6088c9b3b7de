/*
 * Wraps a RootReferrer in a value type, so that root referrers compare by their Matches method
 * rather than by reference, as when collecting distinct ones; a wrapped null equals only another
 * null and hashes to 0.
 */
using GaltaVan.Memory;
using GaltaVan.Profiler.Memory;
using System;

namespace NetMemProfiler.RemoteAPI
{
    /// <summary>
    /// Support type for collecting and processing distinct root referrers.
    /// </summary> 
    struct DistinctRootReferrer: IEquatable<DistinctRootReferrer>
    {
        private RootReferrer rootReferrer;

        internal DistinctRootReferrer(RootReferrer rootReferrer)
        {
            this.rootReferrer=rootReferrer;
        }

        public bool Equals(DistinctRootReferrer other)
        {
            // A null wrapper cannot call Matches, so it equals only another null wrapper.
            if(rootReferrer == null)
                return other.rootReferrer == null;
            return rootReferrer.Matches(other.rootReferrer);
        }

        public override bool Equals(object obj)
        {
            return obj is DistinctRootReferrer && this.Equals((DistinctRootReferrer)obj);
        }

        public override int GetHashCode()
        {
            if(rootReferrer == null)
                return 0;
            else
                return rootReferrer.GetHashCode();
        }
    }
}
