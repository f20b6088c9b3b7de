using System.Collections.Generic;
using System.Collections.Immutable;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Extension methods for lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// The items as an immutable array; an immutable array is returned as it is.
        /// </summary>
        public static ImmutableArray<T> AsImmutableArray<T>(this IEnumerable<T> items)
        {
            if (items is ImmutableArray<T>)
                return (ImmutableArray<T>)items;
            return ImmutableArray.CreateRange(items);
        }

        /// <summary>
        /// The index of the first item that matches <paramref name="match"/>; -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, System.Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                    return i;
            }
            return -1;
        }
    }
}
