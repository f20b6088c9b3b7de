/*
 * Caches one shared empty array and read-only collection for each element type T.
 */
using System.Collections.ObjectModel;

namespace GaltaVan.Internal.Collections
{
    static class ArrayUtilities<T>
    {
        public static readonly T[] Empty = new T[0];

        /// <summary>
        /// Wraps the same Empty array instance rather than a new one.
        /// </summary>
        public static readonly ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(Empty);
    }
}
