using System;
using System.Collections;
using System.Collections.Generic;

namespace Units 
{
    /// <summary>
    /// Represents a set collection of distinct values.
    /// </summary>
    /// <typeparam name="T">The type of the element stored in this set.</typeparam>
    public partial class UniqueSet<T> : ICollection<T>, IEnumerable<T>, IEnumerable
    {
        private Dictionary<T, bool> _dict;
        private IEqualityComparer<T> _comparer;
        private bool _hasNull;

        /// <summary>
        /// Initializes a new instance of the UniqueSet{T} class.
        /// </summary>
        public UniqueSet()
        {
            // A null key cannot be stored in a Dictionary, so null is tracked separately in
            // _hasNull.
            _dict = new Dictionary<T, bool>();

            _dict = new Dictionary<T, bool>();
        }


        /// <summary>
        /// Initializes a new instance of the UniqueSet{T} class with the specified comparer.
        /// </summary>
        public UniqueSet(IEqualityComparer<T> comparer)
        {
            _dict = new Dictionary<T, bool>();

            // The earlier dictionary is replaced so that the set uses the caller's comparer.
            _dict = new Dictionary<T, bool>(comparer);
            _comparer = comparer;
        }

        /// <summary>Adds the specified value to this set.</summary>
        /// <param name="item">The value to add to the set. The value can be null for reference types.</param>
        /// <returns>true if the value is added to the set; false
        ///          if the value is already in the set.</returns>
        public bool AddItem(T item)
        {
            // For value types this is never true; for reference types null is counted once through
            // the flag.
            if (item == null)
            {
                if (!_hasNull)
                {
                    _hasNull = true;
                    return true;
                }
                return false;
            }
            if (!_dict.ContainsKey(item))
            {
                _dict.Add(item, true);
                return true;
            }
            return false;
        }

        /// <summary>Removes the specified value from this set.</summary>
        /// <param name="item">The value to remove from the set. The value can be null for reference types.</param>
        /// <returns>true if the value is removed from the set; false
        ///          if the value is not in the set.</returns>
        public bool Remove(T item)
        {
            if (item == null)
            {
                if (_hasNull)
                {
                    _hasNull = false;
                    return true;
                }
                return false;
            }
            return _dict.Remove(item);
        }

        /// <summary>Removes all elements from the set.</summary>
        public void Clear()
        {
            _dict.Clear();
            _hasNull = false;
        }

        /// <summary>Returns true if the set contains the specified element.</summary>
        /// <param name="item">The value to search for. The value can be null for reference types.</param>
        /// <returns>Returns true if the set contains the specifed value.</returns>
        public bool Contains(T item)
        {
            if (item == null) return _hasNull;

            return _dict.ContainsKey(item);
        }

        /// <summary>Adds the elements of another collection to the current set, 
        /// if they are not already present.</summary>
        /// <param name="other">An object that enumerates elements to add to the current set.</param>
        public void UnionWith(IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            foreach (T item in other)
            {
                this.AddItem(item);
            }
        }

        /// <summary>Modifies the current set so that it contains 
        /// only elements that are present in that set and in the specified collection.</summary>
        /// <param name="other">An object that enumerates elements to add to the current set.</param>
        public void IntersectWith(IEnumerable<T> other)
        {
            UniqueSet<T> otherAsSet = other as UniqueSet<T>;
            Dictionary<T, bool> otherDict;
            // Reuses the other set's dictionary only when both sets use the same comparer;
            // otherwise membership could disagree. The comparer references are compared, not their
            // behaviour.
            bool otherHasNull = false;
            if (otherAsSet == null || otherAsSet._comparer != this._comparer)
            {
                otherDict = new Dictionary<T, bool>(_comparer);
                foreach (T item in other)
                {
                    // The indexer is used so that duplicates in other are harmless. A null item in
                    // other is tracked in otherHasNull.
                    if (item == null)
                        otherHasNull = true;
                    else
                        otherDict[item] = true;
                }
            }
            else
            {
                otherDict = otherAsSet._dict;
                otherHasNull = otherAsSet._hasNull;
            }

            // Removals are collected first, because removing keys while enumerating the dictionary
            // would throw.
            List<T> toRemove = new List<T>();
            foreach (T item in _dict.Keys)
            {
                if (!otherDict.ContainsKey(item))
                {
                    toRemove.Add(item);
                }
            }

            foreach (T item in toRemove)
            {
                _dict.Remove(item);
            }

            // A null member survives only if the other collection also contains null.
            if (!otherHasNull)
                _hasNull = false;
        }


        /// <summary>
        /// Return the count of elements in the set.
        /// </summary>
        public int Count
        {
            get
            {
                int count = _dict.Count;
                // Null is counted in addition to the dictionary keys.
                if (_hasNull) count++;
                return count;
            }
        }

        /// <summary>
        /// Return an enumerator that iterates through the Set.
        /// </summary>
        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // A stored null is yielded first, and the dictionary keys follow it.
            if (_hasNull)
                yield return default(T);

            foreach (T key in _dict.Keys)
                yield return key;
        }

        #endregion

        /// <summary>
        /// Return an enumerator that iterates through the Set.
        /// </summary>
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<T> Members

        void ICollection<T>.Add(T item)
        {
            this.AddItem(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // When null is present it is written first, and the keys follow it.
            if (_hasNull)
                array[arrayIndex++] = default(T);

            _dict.Keys.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void TrimExcess()
        {
        }

        #endregion
    }
}
