using System;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Small-array helpers for compact collections: each change builds a new array, and a null
    /// array stands for an empty one.
    /// </summary>
    public static class ArrayHelper
    {
        public static T[] ToArray<T>(ICollection<T> items)
        {
            T[] array = new T[items.Count];
            items.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Returns a new array with <paramref name="item"/> appended; a null array counts as empty.
        /// </summary>
        public static T[] NullAdd<T>(T[] array, T item)
        {
            int length = array != null ? array.Length : 0;
            T[] result = new T[length + 1];
            if (length > 0)
                Array.Copy(array, result, length);
            result[length] = item;
            return result;
        }

        /// <summary>
        /// Removes the first item equal to <paramref name="item"/>; the array becomes null when
        /// its last item goes. Returns false, leaving the array as it is, when there is none.
        /// </summary>
        public static bool NullRemove<T>(ref T[] array, T item)
        {
            if (array == null)
                return false;
            int index = Array.IndexOf(array, item);
            if (index < 0)
                return false;
            if (array.Length == 1)
                array = null;
            else
                RemoveAt(ref array, index);
            return true;
        }

        public static void RemoveAt<T>(ref T[] array, int index)
        {
            RemoveRange(ref array, index, 1);
        }

        public static void RemoveRange<T>(ref T[] array, int index, int count)
        {
            if (index < 0 || count < 0 || index + count > array.Length)
                throw new ArgumentOutOfRangeException(nameof(index));

            T[] result = new T[array.Length - count];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + count, result, index, array.Length - index - count);
            array = result;
        }
    }
}
