/*
 * Keeps a small set of values in ascending order without duplicates, backed by a List<T> while it
 * may change and by a plain array once frozen. Each member first checks which form _collection
 * holds, and lookups rely on that order for binary search. A set is built with Add, Set, Remove,
 * Retain or Clear; MakeImmutable then yields an array-backed set, and any mutator called on that
 * set throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Represents a set of comparable sorted objects.
    /// </summary>
    /// <remarks>
    /// The implementation is optimized for small sets. An immutable set only holds the array of its element values;
    /// additions and removals are only possible before the set is made immutable.
    /// </remarks>
    internal partial class SortedSet<T> : IEquatable<SortedSet<T>> where T : IComparable<T>, IEquatable<T>
    {
        public static readonly SortedSet<T> Empty = new SortedSet<T>(ArrayUtilities<T>.Empty);
        
        /// <summary>
        /// Holds either a List&lt;T&gt; (mutable) or a T[] (immutable). Its runtime type alone
        /// decides whether the mutating members may run, and those members keep it in ascending
        /// order.
        /// </summary>
        private object _collection;

        /// <summary>
        /// Changed only by AddRef and Release; it starts at zero, so one AddRef followed by one
        /// Release makes Release report true.
        /// </summary>
        private int _refCount;

        public SortedSet()
        {
            _collection = new List<T>();
        }

        private SortedSet(T[] array)
        {
            _collection = array;
        }

        /// <summary>
        /// Casting to IList&lt;T&gt; works whether the other set holds an array or a list, and the
        /// copy is always a new mutable list.
        /// </summary>
        public SortedSet(SortedSet<T> other)
        {
            _collection = new List<T>((IList<T>)other._collection);
        }

        /// <summary>
        /// Returns this when already array-backed; otherwise snapshots the list into a new
        /// array-backed set, leaving this set mutable and independent of the copy.
        /// </summary>
        public SortedSet<T> MakeImmutable()
        {
            if (_collection is T[])
                return this;

            return new SortedSet<T>(((List<T>)_collection).ToArray());
        }

        internal void AddRef()
        {
            _refCount++;
        }

        internal bool Release()
        {
            _refCount--;
            return _refCount == 0;
        }

        public int Count
        {
            get
            {
                if (_collection is T[] array)
                    return array.Length;
                else
                    return ((List<T>)_collection).Count;
            }
        }

        public T this[int index]
        {
            get
            {
                if (_collection is T[] array)
                    return array[index];
                else
                    return ((List<T>)_collection)[index];
            }
        }

        public void Add(T elem)
        {
            if (_collection is List<T> list)
            {
                // BinarySearch returns the index when elem is present, so a duplicate is ignored;
                // otherwise it returns the complement of the insertion point. For [2,5,9] and 7 it
                // returns ~2 = -3, and ~(-3) = 2 inserts 7 before 9, giving [2,5,7,9].
                var insertPos = list.BinarySearch(elem);
                if (insertPos < 0)
                {
                    list.Insert(~insertPos, elem);
                }
            }
            else
                throw new InvalidOperationException("set is immutable.");
        }

        internal void Set(SortedSet<T> other)
        {
            if (_collection is List<T> list)
            {
                list.Clear();
                list.AddRange((IList<T>)other._collection);
            }
            else
                throw new InvalidOperationException("set is immutable.");
        }

        /// <summary>
        /// Rebuilds this set as baseSet plus newElem in one ordered pass. The first base element
        /// that compares greater than or equal to newElem causes newElem to be added before it, and
        /// an equal element is skipped via continue so no duplicate appears; if none qualifies,
        /// newElem is appended after the loop. For base [1,4,6]: 5 gives [1,4,5,6], 4 gives
        /// [1,4,6], and 9 gives [1,4,6,9].
        /// </summary>
        internal void Set(SortedSet<T> baseSet, T newElem)
        {
            if (_collection is List<T> list)
            {
                list.Clear();

                if (baseSet._collection is T[] array)
                {
                    bool added = false;
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (!added)
                        {
                            int res = array[i].CompareTo(newElem);
                            if (res >= 0)
                            {
                                list.Add(newElem);
                                added = true;

                                if (res == 0)
                                    continue;
                            }
                        }

                        list.Add(array[i]);
                    }

                    if (!added)
                        list.Add(newElem);
                }
                else
                {
                    List<T> baseList = baseSet._collection as List<T>;
                    if(baseList!=null)
                    { 
                        bool added = false;
                        int baseCount = baseList.Count;
                        for (int i = 0; i < baseCount; i++)
                        {
                            T baseElem = baseList[i];
                            if (!added)
                            {
                                int res = baseElem.CompareTo(newElem);
                                if (res >= 0)
                                {
                                    list.Add(newElem);
                                    added = true;

                                    if (res == 0)
                                        continue;
                                }
                            }

                            list.Add(baseElem);
                        }

                        if (!added)
                            list.Add(newElem);
                    }
                }
            }
            else
                throw new InvalidOperationException("set is immutable.");
        }

        public void Remove(T elem)
        {
            if (_collection is List<T> list)
            {
                // A missing element yields a negative result and nothing is removed, so removing
                // an absent value is a no-op.
                var insertPos = list.BinarySearch(elem);
                if (insertPos >= 0)
                {
                    list.RemoveAt(insertPos);
                }
            }
            else
                throw new InvalidOperationException("set is immutable.");

        }

        public void Clear()
        {
            if (_collection is List<T> list)
                list.Clear();
            else
                throw new InvalidOperationException("set is immutable.");
        }

        public bool Contains(T elem)
        {
            if (_collection is T[] array)
            {
                // Lengths zero and one are answered without a binary search; the single-element
                // case uses Equals rather than CompareTo.
                if (array.Length == 0)
                    return false;
                else if (array.Length == 1)
                    return array[0].Equals(elem);

                return Array.BinarySearch(array, elem) >= 0;
            }
            else
            {
                return ((List<T>)_collection).BinarySearch(elem) >= 0;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (_collection is List<T> list)
                return list.GetEnumerator();
            else
                return ((IList<T>)_collection).GetEnumerator();
        }

        /// <summary>
        /// The hash is the count plus the sum of the element hashes, computed the same way for both
        /// forms so that equal sets hash alike. For two elements hashing to 3 and 4, the result is
        /// 2 + 3 + 4 = 9.
        /// </summary>
        public override int GetHashCode()
        {
            int result;
            if (_collection is T[] array)
            {
                result = array.Length;
                for (int i = 0; i < array.Length; i++)
                {
                    result += array[i].GetHashCode();
                }
            }
            else
            {
                var list = (List<T>)_collection;
                result = list.Count;
                for (int i = 0; i < list.Count; i++)
                {
                    result += list[i].GetHashCode();
                }
            }

            return result;
        }

        /// <summary>
        /// Sets are equal when they hold equal elements, whether mutable or immutable.
        /// </summary>
        public bool Equals(SortedSet<T> other)
        {
            // Checks the counts first, then compares elements pairwise by index with Equals, which
            // is enough because both sides keep sorted order. A null argument returns false.
            if (other == null || other.Count != Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(other[i]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SortedSet<T>);
        }

        public void Retain(SortedSet<T> set)
        {
            if (_collection is List<T> list)
            {
                int count = list.Count;
                if (count == 0)
                    return;
                // Walking down from the last index means each RemoveAt shifts only elements
                // already checked, so none is skipped.
                for (int i = count - 1; i >= 0; i--)
                {
                    if (!set.Contains(list[i]))
                        list.RemoveAt(i);
                }
            }
            else
                throw new InvalidOperationException("set is immutable.");
        }
    }
}
