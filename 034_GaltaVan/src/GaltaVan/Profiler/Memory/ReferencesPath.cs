using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A path of references through the heap, from the first entry to the last.
    /// </summary>
    public class ReferencesPath<T>
    {
        private readonly ReadOnlyCollection<RootPathEntry<T>> entries;

        /// <summary>
        /// The array is wrapped, not copied: later writes to it show in the path.
        /// </summary>
        public ReferencesPath(RootPathEntry<T>[] entries)
            : this(new ReadOnlyCollection<RootPathEntry<T>>(entries))
        {
        }

        public ReferencesPath(ReadOnlyCollection<RootPathEntry<T>> entries)
        {
            if (entries == null)
                throw new ArgumentNullException(nameof(entries));
            this.entries = entries;
        }

        public IReadOnlyList<RootPathEntry<T>> Entries
        {
            get { return this.entries; }
        }

        /// <summary>
        /// Paths are equal when their entries are equal one by one (see RootPathEntry.Equals).
        /// </summary>
        public virtual bool Equals(ReferencesPath<T> other, bool ignoreFields)
        {
            // Paths of different length are never equal.
            if (other == null || other.entries.Count != this.entries.Count)
                return false;
            for (int i = 0; i < this.entries.Count; i++)
            {
                RootPathEntry<T> entry = this.entries[i];
                // A null entry matches only a null entry.
                if (entry == null ? other.entries[i] != null : !entry.Equals(other.entries[i], ignoreFields))
                    return false;
            }
            return true;
        }

        public virtual int GetHashCode(bool ignoreFields)
        {
            int hash = this.entries.Count;
            foreach (RootPathEntry<T> entry in this.entries)
                hash = hash * 31 + (entry != null ? entry.GetHashCode(ignoreFields) : 0);
            return hash;
        }

        public override bool Equals(object obj)
        {
            // The object overrides compare fields too (ignoreFields false), keeping Equals and
            // GetHashCode in step.
            return this.Equals(obj as ReferencesPath<T>, false);
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(false);
        }
    }
}
