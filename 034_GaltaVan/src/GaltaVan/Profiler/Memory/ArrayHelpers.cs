using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Array operations of the filter definitions and analysis results: comparing two arrays item by
    /// item, and removing an item from an array kept in a field.
    /// </summary>
    internal static class ArrayHelpers
    {
        /// <summary>
        /// True when both arrays are null, or both have the same length and equal items at each
        /// index.
        /// </summary>
        internal static bool ArrayEquals<T>(T[] array1, T[] array2)
        {
            if (ReferenceEquals(array1, array2))
                return true;
            if (array1 == null || array2 == null || array1.Length != array2.Length)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < array1.Length; i++)
            {
                if (!comparer.Equals(array1[i], array2[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces <paramref name="array"/> by a copy without the item at <paramref name="index"/>.
        /// </summary>
        internal static void RemoveAt<T>(ref T[] array, int index)
        {
            if (index < 0 || index >= array.Length)
                throw new ArgumentOutOfRangeException("index");

            T[] newArray = new T[array.Length - 1];
            Array.Copy(array, 0, newArray, 0, index);
            Array.Copy(array, index + 1, newArray, index, array.Length - index - 1);
            array = newArray;
        }
    }
}
