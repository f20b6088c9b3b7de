using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Internal.Collections
{
    /// <summary>
    /// Provides static utility methods for arrays.
    /// </summary>
    internal static class ArrayUtilities<T>
    {
        /// <summary>
        /// The empty array.
        /// </summary>
        public static readonly T[] Empty = new T[0];

        /// <summary>
        /// An empty ReadOnlyCollection{T}.
        /// </summary>
        public static readonly ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(Empty);
    }
}
