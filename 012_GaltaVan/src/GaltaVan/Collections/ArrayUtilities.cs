using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Read-only snapshots of collections, so that later changes to the source do not show.
    /// </summary>
    public static class ArrayUtilities
    {
        public static ReadOnlyCollection<T> AsReadOnlyCopy<T>(this ICollection<T> items)
        {
            return AsReadOnlyCopy(items, true);
        }

        /// <summary>
        /// Without copyReadOnly, a collection that already is a ReadOnlyCollection is returned as
        /// it is; any other collection is copied. An empty result is the shared empty collection.
        /// </summary>
        public static ReadOnlyCollection<T> AsReadOnlyCopy<T>(ICollection<T> items, bool copyReadOnly)
        {
            if (!copyReadOnly && items is ReadOnlyCollection<T> readOnly)
                return readOnly;
            if (items.Count == 0)
                return ArrayUtilities<T>.EmptyCollection;
            T[] copy = new T[items.Count];
            items.CopyTo(copy, 0);
            return new ReadOnlyCollection<T>(copy);
        }

        /// <summary>
        /// Binary search over the items that getter returns for the indexes index..index+length-1,
        /// which must be sorted. Returns the index of an item equal to value, or the bitwise
        /// complement of the index of the first larger item (as Array.BinarySearch does). A null
        /// comparer uses Comparer&lt;T&gt;.Default.
        /// </summary>
        public static int BinarySearch<T>(System.Func<int, T> getter, int index, int length, T value, IComparer<T> comparer)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            int lo = index;
            int hi = index + length - 1;
            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                int order = comparer.Compare(getter(mid), value);
                if (order == 0)
                    return mid;
                if (order < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }

            return ~lo;
        }

        /// <summary>
        /// A copy of the items as an array, so later changes to the source do not show; null for
        /// a null sequence.
        /// </summary>
        public static T[] ToArray<T>(IEnumerable<T> items)
        {
            return items == null ? null : System.Linq.Enumerable.ToArray(items);
        }

        /// <summary>
        /// Appends the item, replacing the array (null for none) with a copy one item longer.
        /// </summary>
        public static void Add<T>(ref T[] array, T item)
        {
            int length = array == null ? 0 : array.Length;
            System.Array.Resize(ref array, length + 1);
            array[length] = item;
        }

        /// <summary>
        /// Removes the first item equal to the given one, replacing the array with a copy one item
        /// shorter; false, with the array left as it is, when it (null for none) holds no such item.
        /// </summary>
        public static bool Remove<T>(ref T[] array, T item)
        {
            int index = array == null ? -1 : System.Array.IndexOf(array, item);
            if (index < 0)
                return false;
            T[] result = new T[array.Length - 1];
            System.Array.Copy(array, 0, result, 0, index);
            System.Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            array = result;
            return true;
        }

        /// <summary>
        /// As ToArray above, for a sequence whose items are all of type T.
        /// </summary>
        public static T[] ToArray<T>(System.Collections.IEnumerable items)
        {
            return items == null ? null : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<T>(items));
        }

        /// <summary>
        /// True when both lists hold equal items in the same order (or are both null).
        /// </summary>
        public static bool ListEquals<T>(IList<T> x, IList<T> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;

            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < x.Count; i++)
            {
                if (!comparer.Equals(x[i], y[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// As ListEquals, for read-only lists.
        /// </summary>
        public static bool ReadOnlyListEquals<T>(this IReadOnlyList<T> x, IReadOnlyList<T> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;

            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < x.Count; i++)
            {
                if (!comparer.Equals(x[i], y[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when both dictionaries hold the same keys with equal values (or are both null).
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;

            var comparer = EqualityComparer<TValue>.Default;
            foreach (var pair in x)
            {
                if (!y.TryGetValue(pair.Key, out TValue value) || !comparer.Equals(pair.Value, value))
                    return false;
            }
            return true;
        }
    }
}
