/*
 * Stores values in a sparse array addressed by non-negative int indexes, with a parallel bit array
 * that marks which slots hold a value, so a stored default(T) is told apart from an empty slot.
 * Writes through the indexers grow the backing arrays on demand and keep a running count. When
 * tracking is enabled at construction, writes and removals also record which slots changed since
 * BeginTrackingChanges took its snapshot, and AddedChangeIndexes, AddedChanges,
 * RemovedChangeIndexes and IsNewIndex read that record. Enumeration, ToArray, CopyTo and the index
 * enumerators walk slots in ascending index order and skip unset ones, while ICollection<T>.Add
 * and ICollection<T>.Remove throw. A small struct pairs a value with a removed flag.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Spring32
{
    /// <summary>
    /// A collection of elements w/ 32bit indexes
    /// </summary>
    internal class ResultSet<T> : ICollection<T>
    {
        /// <summary>
        /// Backing storage; slot i is meaningful only while _isSet[i] is true, and the array is
        /// null whenever Capacity is 0.
        /// </summary>
        volatile T[] _elts;
        /// <summary>
        /// One flag per slot; after growth its length is rounded up to a multiple of 32, so it can
        /// be longer than _elts, e.g. capacity 10 gives 32 flags.
        /// </summary>
        System.Collections.BitArray _isSet;
        /// <summary>
        /// Number of set flags within Capacity, kept in step by the indexer setter, Remove,
        /// RemoveAt, Clear and a shrinking Capacity.
        /// </summary>
        volatile int _count;

        // For change tracking
        bool _trackChanges;
        HashSet<int> _addedElts;		// Elements set at indexes <= _trackedCount after BeginTrackingChanges
        HashSet<int> _removedElts;		// Elements removed at indexes <= _trackedCount after BeginTrackingChanges
        int _trackedCount;              // Highest set index when change tracking began
        int _addedEltCount;			    // Elements added in range > _trackedCount

        /// <summary>
        ///  Precreate a collection with a given maximum size
        /// </summary>
        public ResultSet(int maxSize, bool trackChanges)
            : this(trackChanges)
        {
            Capacity = maxSize;
        }

        /// <summary>
        /// Highest index ever written through the indexer, -1 before any write and again after
        /// Clear; removals never lower it, and BeginTrackingChanges copies it as the snapshot
        /// boundary.
        /// </summary>
        int _capacity = -1;

        public ResultSet(bool trackChanges)
        {
            _trackChanges = trackChanges;

            if (_trackChanges)
            {
                _addedElts = new HashSet<int>();
                _removedElts = new HashSet<int>();
                // Starting at -1 means that, before BeginTrackingChanges is called, every newly
                // set index lies above the snapshot and is only tallied in _addedEltCount.
                _trackedCount = -1;
            }
        }

        /// <summary>
        /// Capacity is the length of _elts, not the number of stored values; setting it replaces
        /// both arrays and keeps the values and flags below the smaller of the old and new sizes.
        /// </summary>
        public int Capacity
        {
            get
            {
                return _elts == null ? 0 : _elts.Length;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                var oldSize = Capacity;
                if (value != oldSize)
                {
                    // A size of 0 releases the storage entirely instead of allocating an empty
                    // array.
                    var newSet = value == 0 ? null : new T[value];
                    if (newSet != null)
                    {
                        if (_elts != null)
                        {
                            // Copying only the shorter length means shrinking drops values at
                            // positions at or above the new size.
                            Array.Copy(_elts, 0, newSet, 0, Math.Min(_elts.Length, newSet.Length));  // copy over the matching bits...
                        }
                    }

                    _elts = newSet;

                    if (value > oldSize)
                    {
                        // Growth packs flags into 32-bit words, e.g. value 10 gives (10+31)/32 = 1
                        // word and value 33 gives 2 words; the old flags are copied in first so
                        // set positions survive, and _count stays as it was because no flags are
                        // lost.
                        int[] sis = new int[(value + 31) / 32];
                        if (_isSet != null)
                        {
                            _isSet.CopyTo(sis, 0);
                        }

                        _isSet = new BitArray(sis);
                    }
                    else if (value != 0)
                    {
                        // Shrinking rebuilds the flags bit by bit; flags at positions >= value are
                        // dropped, and _count is recomputed from the flags that are kept.
                        BitArray ns = new BitArray(value);
                        int kept = 0;
                        for (int i = 0; i < value; i++)
                        {
                            ns[i] = _isSet[i]; // copy over the matching bits...
                            if (ns[i])
                                ++kept;
                        }

                        _isSet = ns;
                        _count = kept;
                    }
                    else
                    {
                        _isSet = null;
                        _count = 0;
                    }

                    // With tracking on, a shrink to a size at or below the highest written index
                    // throws; while nothing has been written _capacity is -1, so any size passes
                    // this check.
                    if (value <= _capacity && _trackChanges)
                        throw new NotImplementedException("Cannot track changes if capacity decreases");
                }
            }
        }


        [System.Runtime.CompilerServices.IndexerName("V")]
        public T this[int index]
        {
            get
            {
                // _elts is read once into a local so the bounds check and the element read use the
                // same array even if a Capacity change swaps it in between; out-of-range or empty
                // reads return default(T).
                var arr = _elts;
                return arr != null && index >= 0 && index < arr.Length ? arr[index] : default(T);
            }
            set{
                // Writing past the end grows to max(10, index*2): index 0 on an empty set gives
                // 10, and index 12 with capacity 10 gives 24, leaving room for later writes.
                if (index >= Capacity)
                    Capacity = Math.Max(10, index * 2); 
                
                _elts[index] = value;
                // Overwriting a slot that is already set leaves _count unchanged.
                bool wasSet = _isSet[index];
                if (!wasSet)
                {
                    _isSet[index] = true;
                    ++_count;
                }

                if (_trackChanges)
                {
                    // Slots inside the snapshot are tracked one by one, so rewriting one cancels
                    // an earlier removal and marks it added; slots above the snapshot are only
                    // counted, and only when they go from unset to set, so overwrites are not
                    // counted twice.
                    if (index <= _trackedCount)
                    {
                        _removedElts.Remove(index);
                        _addedElts.Add(index);
                    }
                    else if (!wasSet)
                    {
                        // This is a new one after tracking began
                        ++_addedEltCount;
                    }
                }

                // Raising _capacity here is what moves the boundary used by a later
                // BeginTrackingChanges and by the shrink check in Capacity.
                if (index > _capacity)
                    _capacity = index;
            }
        }


        [System.Runtime.CompilerServices.IndexerName("V")]
        public T this[uint index]
        {
            get
            {
                var arr = _elts;
                // A uint cannot be negative, so only the upper bound needs checking before the
                // read.
                return arr != null && index < arr.Length ? arr[index] : default(T);
            }
            set
            {
                // Values above int.MaxValue would turn negative in the cast, so they are rejected
                // before reaching the int indexer.
                if (index > int.MaxValue)
                    throw new ArgumentOutOfRangeException("index");

                this[(int)index] = value;
            }
        }

        public bool HasIndex(int index)
        {
            // Flags beyond Capacity in a rounded-up BitArray are never consulted because of the
            // bounds check.
            return (index < 0 || index >= Capacity) ? false : _isSet[index];
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }

        public IEnumerable<int> Indexes
        {
            get
            {
                // Each enumeration builds a fresh enumerator that reads the collection's live
                // state, so it reflects writes made after this property was read.
                return new DenseIntSetIndexEnumerable(this);
            }
        }

        public ICollection<T> AsReadOnlyCollection
        {
            get
            {
                // The same instance is returned, not a copy; the explicit ICollection<T> Add and
                // Remove throw, but indexer writes still show through it.
                return this;
            }
        }

        public int[] ToIndexArray()
        {
            // Example: flags set at 2 and 5 with _count 2 give [2, 5], and the loop stops at index
            // 5 without scanning the rest.
            var res = new int[_count];
            int size = Capacity;
            int j = 0;
            for (int i = 0; i < size; ++i)
            {
                if (_isSet[i])
                    res[j++] = i;

                if (j >= _count)
                    break;
            }

            return res;
        }

        /// <summary>
        /// Scans slots in index order and clears only the first set slot whose value equals elt
        /// under the default comparer; returns false when nothing matches or no storage exists.
        /// </summary>
        public bool Remove(T elt)
        {
            if (_elts != null)
            {
                var eqc = EqualityComparer<T>.Default;
                for (int i = 0; i < _elts.Length; i++)
                {
                    if (_isSet[i] && eqc.Equals(_elts[i], elt))
                    {
                        --_count;
                        _elts[i] = default(T);
                        _isSet[i] = false;

                        if (_trackChanges)
                        {
                            // A removal inside the snapshot is recorded in the removed set and
                            // drops any pending add mark; above the snapshot it only undoes the
                            // count made when that slot was set.
                            if (i <= _trackedCount)
                            {
                                _addedElts.Remove(i);
                                _removedElts.Add(i);
                            }
                            else
                            {
                                --_addedEltCount;
                            }
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            // An out-of-range, negative or unset index makes this a no-op, so _count and the
            // tracking data cannot be decremented twice for one slot.
            if (_elts != null && index >= 0 && index < _elts.Length && _isSet[index])
            {
                _elts[index] = default(T);
                _isSet[index] = false;
                --_count;

                if (_trackChanges)
                {
                    if (index <= _trackedCount)
                    {
                        _addedElts.Remove(index);
                        _removedElts.Add(index);
                    }
                    else
                    {
                        --_addedEltCount;
                    }
                }
            }
        }

        internal void BeginTrackingChanges()
        {
            // Save tracking state...
            if (_trackChanges)
            {
                // The snapshot is the highest index ever written, so later writes above it count
                // as new slots, and writes at or below it go into the per-index sets.
                _trackedCount = _capacity;
                _addedElts.Clear();
                _removedElts.Clear();
                _addedEltCount = 0;
            }
        }

        /// <summary>
        /// Sums rewritten slots inside the snapshot with newly set slots above it; it reads
        /// _addedElts, which exists only when tracking was enabled.
        /// </summary>
        internal int TrackingChangeCount
        {
            get
            {
                return _addedElts.Count + _addedEltCount;
            }
        }

        // Returns the indexes of all elements added since change tracking began.
        internal IEnumerable<int> AddedChangeIndexes
        {
            get
            {
                // Lazy iterator: with a snapshot at 4, writing index 2 and then index 7 yields 2
                // from the set and then 7 from the scan above the snapshot.
                foreach (var idx in _addedElts)
                    yield return idx;

                int size = Capacity - 1;
                for (int i = _trackedCount + 1; i <= size; ++i)
                {
                    if (_isSet[i])
                        yield return i;
                }
            }
        }

        // Returns the values of all elements added since change tracking began.
        internal IEnumerable<T> AddedChanges
        {
            get
            {
                // Same order as AddedChangeIndexes, but yields each slot's current value rather
                // than its index.
                foreach (var idx in _addedElts)
                    yield return _elts[idx];

                int size = Capacity - 1;
                for (int i = _trackedCount + 1; i <= size; ++i)
                {
                    if (_isSet[i])
                        yield return _elts[i];
                }
            }
        }

        // Returns the index of all removed elements in the collection.
        internal ICollection<int> RemovedChangeIndexes
        {
            get
            {
                // Hands out the live set itself, so its contents keep changing as elements are
                // written or removed.
                return _removedElts;
            }
        }

        internal bool IsNewIndex(int index)
        {
            // A slot counts as new when tracking is off, when it lies above the snapshot, or when
            // it was rewritten inside the snapshot since tracking began.
            return !_trackChanges || index > _trackedCount || _addedElts.Contains(index);
        }

        #region ICollection methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new NCEnumerator(this);
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }


        public void CopyTo(System.Array array, int index)
        {
            // The cast requires an object[] target; other array types make it throw
            // InvalidCastException.
            object[] oarr = (object[])array;
            int size = Capacity;
            int j = 0;
            for (int i = 0; i < size; ++i)
            {
                if (_isSet[i])
                {
                    // Set values are packed contiguously from index, so a slot gap in the
                    // collection leaves no gap in the target.
                    oarr[index + j++] = _elts[i];
                    if (j >= _count)
                        break;
                }
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region ICollection<T> methods

        void ICollection<T>.Add(T item)
        {
            // Values have no natural position, so items enter only through the indexers.
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            var eqc = EqualityComparer<T>.Default;
            int size = Capacity;
            for (int i = 0; i < size; ++i)
            {
                if (_isSet[i] && eqc.Equals(_elts[i], item))
                    return true;
            }

            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            int j = 0;
            int size = Capacity;
            for (int i = 0; i < size; ++i)
            {
                if (_isSet[i])
                {
                    array[arrayIndex + j++] = _elts[i];
                    if (j >= _count)
                        break;
                }
            }
        }

        public T[] ToArray()
        {
            // The array is sized from Count, so CopyTo fills it exactly with no trailing defaults.
            T[] res = new T[this.Count]; // Assume that this will go reasonably fast...
            CopyTo(res, 0);
            return res;
        }

        public void Clear()
        {
            // Storage is zeroed but kept, so Capacity is unchanged after Clear.
            if (_isSet != null)
                _isSet.SetAll(false);

            if (_elts != null)
                Array.Clear(_elts, 0, _elts.Length);

            _count = 0;
            _capacity = -1;
            _trackedCount = 0;
            _addedEltCount = 0;

            if (_addedElts != null)
                _addedElts.Clear();
        }

        bool ICollection<T>.IsReadOnly
        {
            get
            {
                // Reported as read-only through ICollection<T>, matching Add and Remove on that
                // interface throwing.
                return true;
            }
        }


        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion
        #region IEnumerable<T>

        System.Collections.Generic.IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new NCEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Live cursor over the collection's slots; it keeps no copy, so writes during enumeration
        /// are visible to it.
        /// </summary>
        class NCEnumerator : IEnumerator<T>
        {
            ResultSet<T> _col;
            int _i = -1;

            internal NCEnumerator(ResultSet<T> s)
            {
                _col = s;
            }

            public void Reset()
            {
                _i = -1;
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return _col._elts[_i];
                }
            }

            public bool MoveNext()
            {
                // Steps past unset slots; at the end _i equals or passes Capacity and MoveNext
                // returns false.
                do
                {
                    _i++;
                }
                while (_i < _col.Capacity && !_col._isSet[_i]);

                return (_i < _col.Capacity);
            }

            T IEnumerator<T>.Current
            {
                get
                {
                    return _col._elts[_i];
                }
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Same slot walk as NCEnumerator, but Current yields the index instead of the value.
        /// </summary>
        class DenseIntSetIndexEnumerator : IEnumerator<int>
        {
            ResultSet<T> _col;
            int _i = -1;
            internal DenseIntSetIndexEnumerator(ResultSet<T> s)
            {
                _col = s;
            }

            public void Reset()
            {
                _i = -1;
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return _i;
                }
            }

            public bool MoveNext()
            {
                do
                {
                    _i++;
                }
                while (_i < _col.Capacity && !_col._isSet[_i]);

                return (_i < _col.Capacity);
            }

            int IEnumerator<int>.Current
            {
                get
                {
                    return _i;
                }
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Lets Indexes be used in foreach, handing each caller its own enumerator.
        /// </summary>
        class DenseIntSetIndexEnumerable : IEnumerable<int>
        {
            ResultSet<T> _s;
            internal DenseIntSetIndexEnumerable(ResultSet<T> s)
            {
                _s = s;
            }

            public IEnumerator<int> GetEnumerator()
            {
                return new DenseIntSetIndexEnumerator(_s);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return new DenseIntSetIndexEnumerator(_s);
            }
        }

    }

    /// <summary>
    ///  Wrapper for values that should be removed
    /// </summary>
    struct MaybeRemoved<T>
    {
        /// <summary>
        /// Holds a value together with a flag saying it should be removed; the struct has no logic
        /// beyond its two properties.
        /// </summary>
        T _item;
        bool _removed;

        internal T Item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
            }
        }

        internal bool Removed
        {
            get
            {
                return _removed;
            }
            set
            {
                _removed = value;
            }
        }
    }

}
