/*
 * Exposes an ICollection<T> through IReadOnlyCollection<T> without copying it: Count, Contains and
 * both enumerators read the inner collection directly, so later changes to it show through the
 * adapter.
 */
using System.Collections;
using System.Collections.Generic;
namespace GaltaVan.Collections {
    public class ReadOnlyCollectionAdapter<T> : IReadOnlyCollection<T> {
        readonly System.Collections.Generic.ICollection<T> innerCollection;

        public ReadOnlyCollectionAdapter( System.Collections.Generic.ICollection<T> innerCollection ) {
            this.innerCollection = innerCollection;
        }

        /// <summary>
        /// Not part of IReadOnlyCollection&lt;T&gt;; it uses the inner collection's own equality
        /// rules.
        /// </summary>
        public bool Contains( T item ) {
            return innerCollection.Contains( item );
        }

        public int Count {
            get { return innerCollection.Count; }
        }

        public IEnumerator<T> GetEnumerator() {
            return innerCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return ( ( IEnumerable )innerCollection ).GetEnumerator();
        }
    }
}
