using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// A set that is small in memory while it holds few items: it is empty (null), a single boxed
    /// item, an array form (<see cref="CompactSetArray"/>, starting as a <see cref="BinarySet"/>),
    /// and becomes a <see cref="HashSet{T}"/> once the array form is full.
    /// </summary>
    public struct CompactSet<T> : IEnumerable<T>
    {
        /// <summary>Largest number of items kept in the array form.</summary>
        internal const int MaxArrayCount = 8;

        private static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

        private object set;

        public bool Add(T item)
        {
            if (this.set == null)
            {
                this.set = item;
                return true;
            }
            if (this.set is CompactSetArray arraySet)
            {
                if (!arraySet.Add(item, out object newSet))
                    return false;
                this.set = newSet;
                return true;
            }
            if (this.set is HashSet<T> hashSet)
                return hashSet.Add(item);

            T single = (T)this.set;
            if (Comparer.Equals(single, item))
                return false;
            this.set = new BinarySet() { A = single, B = item };
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (this.set == null)
                return ((IEnumerable<T>)ArrayUtilities<T>.Empty).GetEnumerator();
            if (this.set is CompactSetArray arraySet)
                return arraySet.GetEnumerator();
            if (this.set is HashSet<T> hashSet)
                return hashSet.GetEnumerator();
            return ((IEnumerable<T>)new[] { (T)this.set }).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The array form of a set of two or more items. Add and Remove hand back the form that
        /// holds the result (this object, another array form, a <see cref="HashSet{T}"/>, or the
        /// single remaining item), which the owner stores in place of this one.
        /// </summary>
        internal abstract class CompactSetArray : IEnumerable<T>
        {
            internal abstract int Count { get; }

            internal abstract T this[int index] { get; }

            internal bool Contains(T item)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (Comparer.Equals(this[i], item))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Returns false, leaving newSet null, when the item is already present.
            /// </summary>
            internal bool Add(T item, out object newSet)
            {
                if (Contains(item))
                {
                    newSet = null;
                    return false;
                }
                int count = Count;
                if (count >= MaxArrayCount)
                {
                    var hashSet = new HashSet<T>(this, Comparer);
                    hashSet.Add(item);
                    newSet = hashSet;
                    return true;
                }
                T[] items = new T[count + 1];
                CopyTo(items, 0);
                items[count] = item;
                newSet = new ArraySet(items);
                return true;
            }

            /// <summary>
            /// Returns false, leaving newSet null, when the item is not present. Removing from two
            /// items leaves the other item as the single-item form.
            /// </summary>
            internal bool Remove(T item, out object newSet)
            {
                int count = Count;
                int index = -1;
                for (int i = 0; i < count && index < 0; i++)
                {
                    if (Comparer.Equals(this[i], item))
                        index = i;
                }
                if (index < 0)
                {
                    newSet = null;
                    return false;
                }
                if (count == 2)
                {
                    newSet = this[1 - index];
                    return true;
                }
                T[] items = new T[count - 1];
                for (int i = 0, j = 0; i < count; i++)
                {
                    if (i != index)
                        items[j++] = this[i];
                }
                newSet = items.Length == 2 ? (object)new BinarySet() { A = items[0], B = items[1] } : new ArraySet(items);
                return true;
            }

            internal void CopyTo(T[] array, int arrayIndex)
            {
                for (int i = 0; i < Count; i++)
                    array[arrayIndex + i] = this[i];
            }

            public IEnumerator<T> GetEnumerator()
            {
                for (int i = 0; i < Count; i++)
                    yield return this[i];
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// The array form for exactly two items, kept in two fields.
        /// </summary>
        internal sealed class BinarySet : CompactSetArray
        {
            public T A;
            public T B;

            internal override int Count
            {
                get { return 2; }
            }

            internal override T this[int index]
            {
                get { return index == 0 ? A : B; }
            }
        }

        /// <summary>
        /// The array form for three to <see cref="MaxArrayCount"/> items.
        /// </summary>
        private sealed class ArraySet : CompactSetArray
        {
            private readonly T[] items;

            internal ArraySet(T[] items)
            {
                this.items = items;
            }

            internal override int Count
            {
                get { return items.Length; }
            }

            internal override T this[int index]
            {
                get { return items[index]; }
            }
        }
    }
}
