/*
 * Holds one shared empty array and one read-only collection wrapping it for each element type.
 */
using System.Collections.ObjectModel;

namespace GaltaVan.Collections
{
    internal static class ArrayUtilities<T>
    {
        public static readonly T[] Empty = new T[] { };
        public static readonly ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(Empty);
    }
}
