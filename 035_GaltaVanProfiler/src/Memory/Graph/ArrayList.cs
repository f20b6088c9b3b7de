using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// A list held by value that allocates its storage only when the first item is added, so the
    /// many graph nodes without links need no list object. The default value is an empty list.
    /// </summary>
    internal struct ArrayList<T> : IEnumerable<T>
    {
        private static readonly T[] Empty = new T[0];

        private List<T> _items;

        /// <summary>
        /// Copies the items, so later changes to either list do not affect the other.
        /// </summary>
        internal ArrayList( IEnumerable<T> items )
        {
            _items = items != null ? new List<T>( items ) : null;
        }

        /// <summary>
        /// Gets the items; while nothing was added this is a shared empty, fixed-size list.
        /// </summary>
        internal IList<T> List
        {
            get { return _items != null ? (IList<T>)_items : Empty; }
        }

        internal void Add( T item )
        {
            if( _items == null )
                _items = new List<T>();
            _items.Add( item );
        }

        internal bool Remove( T item )
        {
            return _items != null && _items.Remove( item );
        }

        public IEnumerator<T> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
