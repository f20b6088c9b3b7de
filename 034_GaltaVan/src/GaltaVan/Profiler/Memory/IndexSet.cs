using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A set of holder indices, enumerated in ascending order.
    /// </summary>
    internal class IndexSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// A SortedSet gives the ascending enumeration; T needs a default ordering, or comparing
        /// two items throws.
        /// </summary>
        private readonly SortedSet<T> indices = new SortedSet<T>();

        internal int Count
        {
            get { return this.indices.Count; }
        }

        internal bool Add(T index)
        {
            // False when the index is already held.
            return this.indices.Add(index);
        }

        internal bool Remove(T index)
        {
            return this.indices.Remove(index);
        }

        internal void Clear()
        {
            this.indices.Clear();
        }

        /// <summary>
        /// Makes this set hold the same indices as <paramref name="other"/>.
        /// </summary>
        internal void CopyFrom(IndexSet<T> other)
        {
            // Clearing first drops the indices that other does not hold.
            this.indices.Clear();
            this.indices.UnionWith(other.indices);
        }

        internal void IntersectWith(IndexSet<T> other)
        {
            this.indices.IntersectWith(other.indices);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.indices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
