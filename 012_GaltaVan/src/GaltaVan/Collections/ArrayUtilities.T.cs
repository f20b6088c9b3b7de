using System.Collections.ObjectModel;

namespace GaltaVan.Collections
{
    /// <summary>
    /// One shared empty array and read-only collection per element type, so that empty results
    /// need no allocation.
    /// </summary>
    public static class ArrayUtilities<T>
    {
        public static readonly T[] Empty = new T[0];

        public static readonly ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(Empty);
    }
}
