using System;
using System.Collections.Generic;

namespace GaltaVan.Internal.Collections
{
    /// <summary>
    /// Helpers for small arrays used as compact list storage: each change makes a new array.
    /// </summary>
    internal static class ArrayUtilities
    {
        internal static T[] GetArray<T>(IList<T> data)
        {
            T[] array = new T[data.Count];
            data.CopyTo(array, 0);
            return array;
        }

        internal static T[] ToArray<T>(IEnumerable<T> items)
        {
            return new List<T>(items).ToArray();
        }

        /// <summary>
        /// Returns a new array holding the items of <paramref name="array"/> followed by
        /// <paramref name="item"/>.
        /// </summary>
        internal static T[] Merge<T>(T[] array, T item)
        {
            T[] merged = new T[array.Length + 1];
            Array.Copy(array, merged, array.Length);
            merged[array.Length] = item;
            return merged;
        }

        internal static void RemoveAt<T>(ref T[] array, int index)
        {
            if (index < 0 || index >= array.Length)
                throw new ArgumentOutOfRangeException(nameof(index));

            T[] result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            array = result;
        }

        /// <summary>
        /// Removes the first item equal to <paramref name="item"/>; returns false, leaving the
        /// array as it is, when there is none.
        /// </summary>
        internal static bool RemoveItem<T>(ref T[] array, T item)
        {
            int index = Array.IndexOf(array, item);
            if (index < 0)
                return false;

            RemoveAt(ref array, index);
            return true;
        }
    }
}
