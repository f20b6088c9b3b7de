using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Helpers for the collections of the program.
    /// </summary>
    public static class CollectionUtils
    {
        /// <summary>
        /// The distinct items as a set of their own, so that the source may change while the set is
        /// gone through.
        /// </summary>
        public static HashSet<T> AsSet<T>(IEnumerable<T> items)
        {
            return new HashSet<T>(items);
        }

        public static T[] ToArray<T>(IEnumerable<T> items)
        {
            return new List<T>(items).ToArray();
        }

        /// <summary>
        /// A read-only view of the list; null for a null list.
        /// </summary>
        public static ReadOnlyCollection<T> ToReadOnly<T>(IList<T> items)
        {
            return items != null ? new ReadOnlyCollection<T>(items) : null;
        }
    }
}
