using System;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A path of references from a root (a static field, a GC handle, ...) through the heap.
    /// </summary>
    public class RootPath<T> : ReferencesPath<T>
    {
        private readonly RootReferrer rootReferrer;

        public RootPath(RootPathEntry<T>[] entries, RootReferrer rootReferrer)
            : base(entries)
        {
            this.rootReferrer = rootReferrer;
        }

        public RootPath(ReadOnlyCollection<RootPathEntry<T>> entries, RootReferrer rootReferrer)
            : base(entries)
        {
            this.rootReferrer = rootReferrer;
        }

        public RootReferrer RootReferrer
        {
            get { return this.rootReferrer; }
        }

        /// <summary>
        /// Root paths are equal when their entries are equal and their roots match.
        /// </summary>
        public override bool Equals(ReferencesPath<T> other, bool ignoreFields)
        {
            RootPath<T> otherPath = other as RootPath<T>;
            if (otherPath == null)
                return false;
            bool rootsMatch = this.rootReferrer == null ? otherPath.rootReferrer == null : this.rootReferrer.Matches(otherPath.rootReferrer);
            return rootsMatch && base.Equals(other, ignoreFields);
        }

        public override int GetHashCode(bool ignoreFields)
        {
            return base.GetHashCode(ignoreFields) + (this.rootReferrer != null ? this.rootReferrer.GetMatchHashCode() : 0);
        }
    }
}
