using System.Collections.Generic;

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
    }
}
