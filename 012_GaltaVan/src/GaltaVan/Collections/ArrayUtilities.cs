using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Read-only snapshots of collections, so that later changes to the source do not show.
    /// </summary>
    public static class ArrayUtilities
    {
        public static ReadOnlyCollection<T> AsReadOnlyCopy<T>(this ICollection<T> items)
        {
            return AsReadOnlyCopy(items, true);
        }

        /// <summary>
        /// Without copyReadOnly, a collection that already is a ReadOnlyCollection is returned as
        /// it is; any other collection is copied. An empty result is the shared empty collection.
        /// </summary>
        public static ReadOnlyCollection<T> AsReadOnlyCopy<T>(ICollection<T> items, bool copyReadOnly)
        {
            if (!copyReadOnly && items is ReadOnlyCollection<T> readOnly)
                return readOnly;
            if (items.Count == 0)
                return ArrayUtilities<T>.EmptyCollection;
            T[] copy = new T[items.Count];
            items.CopyTo(copy, 0);
            return new ReadOnlyCollection<T>(copy);
        }
    }
}
