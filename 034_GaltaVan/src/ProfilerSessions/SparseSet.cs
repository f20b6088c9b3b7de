/*
 * Stores values at non-negative integer indices with gaps allowed: values holds the items and the
 * present bit array marks which indices are occupied, so a default value still counts as stored.
 * The indexer grows the arrays on demand and RemoveIndex clears a slot; both keep count and, when
 * tracking is on, the change records. With tracking, ResetTracking marks a baseline at the current
 * highest index, after which AddedIndices, AddedValues, AddedCount, RemovedIndices and IsCurrent
 * report what was set or removed since. The collection interfaces are read-only, and enumeration
 * walks occupied indices in ascending order.
 */
namespace ProfilerSessions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    internal class SparseSet<Z> : ICollection<Z>, IEnumerable<Z>, IEnumerable
    {
        /// <summary>
        /// Slot storage whose Length is Capacity; removed or never-set slots hold default(Z).
        /// </summary>
        private Z[] values;
        /// <summary>
        /// Occupancy flags, one per index. On growth the length is rounded up to a multiple of 32
        /// bits, so it can be longer than values; bounds checks therefore use Capacity.
        /// </summary>
        private System.Collections.BitArray present;
        private int count;
        /// <summary>
        /// Highest index ever set, or -1 when empty. RemoveIndex does not lower it; only shrinking
        /// Capacity or Clear does.
        /// </summary>
        private int maxIndex;
        private bool trackChanges;
        /// <summary>
        /// Indices at or below trackedMaxIndex that were set, overwrites included, since the last
        /// ResetTracking.
        /// </summary>
        private System.Collections.Generic.HashSet<int> changedSet;
        /// <summary>
        /// Indices at or below trackedMaxIndex removed since the last ResetTracking; the indexer
        /// and RemoveIndex move an index between this set and changedSet, so it is never in both.
        /// </summary>
        private System.Collections.Generic.HashSet<int> removedSet;
        /// <summary>
        /// Value of maxIndex at the last ResetTracking; indices above it count as new.
        /// </summary>
        private int trackedMaxIndex;
        /// <summary>
        /// Net number of indices above trackedMaxIndex that became present since the last
        /// ResetTracking; RemoveIndex decrements it for those indices.
        /// </summary>
        private int addedBeyondTracked;

        /// <summary>
        /// capacity is the initial capacity and trackChanges turns change tracking on.
        /// </summary>
        public SparseSet(int capacity, bool trackChanges) : this(trackChanges)
        {
            this.Capacity = capacity;
        }
        public SparseSet(bool trackChanges)
        {
            // -1 means no index has been set yet.
            this.maxIndex = -1;
            this.trackChanges = trackChanges;
            if (trackChanges)
            {
                this.changedSet = new System.Collections.Generic.HashSet<int>();
                this.removedSet = new System.Collections.Generic.HashSet<int>();
                this.trackedMaxIndex = -1;
            }
        }
        public int Capacity
        {
            get
            {
                if (this.values == null)
                {
                    return 0;
                }
                return this.values.Length;
            }
            set
            {
                if (value < 0)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                // Saved before any change so the tracking check below compares against the highest
                // index as it was before the resize.
                int oldCapacity = this.Capacity;
                int oldMaxIndex = this.maxIndex;
                if (value != oldCapacity)
                {
                    // A capacity of 0 releases the array; on growth Array.Copy carries over every
                    // old slot, on shrink only the first value slots.
                    Z[] newValues = value != 0 ? new Z[value] : null;
                    if (newValues != null && this.values != null)
                    {
                        System.Array.Copy(this.values, 0, newValues, 0, System.Math.Min(this.values.Length, newValues.Length));
                    }
                    this.values = newValues;
                    if (value > oldCapacity)
                    {
                        // Rounds up to whole 32-bit words, e.g. value 40 gives 2 words, 64 bits;
                        // CopyTo fills the leading words from the old flags so existing occupancy
                        // is kept.
                        int[] bits = new int[(value + 31) / 32];
                        if (this.present != null)
                        {
                            this.present.CopyTo(bits, 0);
                        }
                        this.present = new System.Collections.BitArray(bits);
                    }
                    else if (value != 0)
                    {
                        // When shrinking, only the first value bits are kept, so entries at or
                        // above the new capacity are lost. count is lowered to the kept entries.
                        System.Collections.BitArray newPresent = new System.Collections.BitArray(value);
                        int kept = 0;
                        for (int p = 0; p < value; p++)
                        {
                            newPresent[p] = this.present[p];
                            if (newPresent[p])
                            {
                                kept++;
                            }
                        }
                        this.present = newPresent;
                        this.count = kept;
                        if (this.maxIndex >= value)
                        {
                            this.maxIndex = value - 1;
                        }
                    }
                    else
                    {
                        this.present = null;
                        this.count = 0;
                        this.maxIndex = -1;
                    }
                    // When tracking is on, a new capacity at or below the old highest index
                    // throws, and the resize above has already taken effect by then. Growing an
                    // empty set never throws here because oldMaxIndex is -1.
                    if (value <= oldMaxIndex && this.trackChanges)
                    {
                        throw new System.NotImplementedException("Cannot track changes if capacity decreases");
                    }
                }
            }
        }
        public Z this[int index]
        {
            get
            {
                Z[] values = this.values;
                // Reads outside the array, including when no array exists yet, yield default(Z)
                // rather than throwing; absent slots inside it also read as default(Z).
                if (values == null || index < 0 || index >= values.Length)
                {
                    return default(Z);
                }
                return values[index];
            }
            set
            {
                // Grows to at least twice the index, e.g. index 0 on an empty set gives 10 slots
                // and index 12 gives 24, so repeated appends resize only now and then.
                if (index >= this.Capacity)
                {
                    this.Capacity = System.Math.Max(10, index * 2);
                }
                this.values[index] = value;
                // Read before setting so count rises only for newly occupied indices, not for
                // overwrites.
                bool wasPresent = this.present[index];
                if (!wasPresent)
                {
                    this.present[index] = true;
                    this.count++;
                }
                if (this.trackChanges)
                {
                    // At or below the baseline, any set, even an overwrite, counts as a change and
                    // cancels an earlier removal of that index. Above it, only a newly occupied
                    // index raises addedBeyondTracked, so overwriting it again is not counted
                    // twice.
                    if (index <= this.trackedMaxIndex)
                    {
                        this.removedSet.Remove(index);
                        this.changedSet.Add(index);
                    }
                    else if (!wasPresent)
                    {
                        this.addedBeyondTracked++;
                    }
                }
                if (index > this.maxIndex)
                {
                    this.maxIndex = index;
                }
            }
        }
        public bool HasIndex(int index)
        {
            // Bounded by Capacity rather than the bit array's length, because the bit array may
            // hold extra rounded-up bits.
            if (index < 0 || index >= this.Capacity)
            {
                return false;
            }
            return this.present[index];
        }
        public int Count
        {
            get
            {
                return this.count;
            }
        }
        public IEnumerable<int> Indices
        {
            get
            {
                return new SparseSet<Z>.IndexEnumerable(this);
            }
        }
        public ICollection<Z> AsCollection
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Returns occupied indices in ascending order, stopping once count have been found so
        /// trailing empty slots are not scanned.
        /// </summary>
        public int[] GetIndices()
        {
            int[] indices = new int[this.count];
            int capacity = this.Capacity;
            int found = 0;
            for (int m = 0; m < capacity; m++)
            {
                if (present[m])
                {
                    indices[found++] = m;
                }
                if (found >= count)
                {
                    break;
                }
            }
            return indices;
        }
        public void RemoveIndex(int index)
        {
            // Absent or out-of-range indices are ignored, so removing twice has no effect. The
            // slot is reset to default(Z) so the getter reads it as empty; maxIndex is left as is.
            if (this.values != null && index >= 0 && index < this.values.Length && present[index])
            {
                this.values[index] = default(Z);
                this.present[index] = false;
                this.count--;
                if (trackChanges)
                {
                    // At or below the baseline the index moves from changed to removed; above it
                    // the earlier increment of addedBeyondTracked is undone, so adding then
                    // removing a new index nets to zero.
                    if (index <= this.trackedMaxIndex)
                    {
                        this.changedSet.Remove(index);
                        this.removedSet.Add(index);
                    }
                    else
                    {
                        this.addedBeyondTracked--;
                    }
                }
            }
        }
        /// <summary>
        /// Makes the current state the baseline: indices up to the present maxIndex now count as
        /// old. Valid only for a set built with trackChanges true, since the two sets are created
        /// only then.
        /// </summary>
        internal void ResetTracking()
        {
            this.trackedMaxIndex = this.maxIndex;
            this.changedSet.Clear();
            this.removedSet.Clear();
            this.addedBeyondTracked = 0;
        }
        internal int AddedCount
        {
            get
            {
                // E.g. after a reset with maxIndex 5, overwriting index 2 and adding indices 8 and
                // 9 gives 1 + 2 = 3.
                return this.changedSet.Count + this.addedBeyondTracked;
            }
        }
        internal IEnumerable<int> AddedIndices
        {
            get
            {
                // Changed indices come first, in the HashSet's unspecified order, then new indices
                // above the baseline in ascending order; present is checked because removed new
                // indices leave gaps up to maxIndex.
                foreach (int index in this.changedSet)
                {
                    yield return index;
                }
                for (int index = this.trackedMaxIndex + 1; index <= this.maxIndex; index++)
                {
                    if (this.present[index])
                    {
                        yield return index;
                    }
                }
            }
        }
        internal IEnumerable<Z> AddedValues
        {
            get
            {
                // Same order as AddedIndices, so the two sequences line up item for item.
                foreach (int index in this.changedSet)
                {
                    yield return this.values[index];
                }
                for (int index = this.trackedMaxIndex + 1; index <= this.maxIndex; index++)
                {
                    if (this.present[index])
                    {
                        yield return this.values[index];
                    }
                }
            }
        }
        internal ICollection<int> RemovedIndices
        {
            get
            {
                // Returns the field itself, so it changes with later RemoveIndex, indexer and
                // ResetTracking calls.
                return this.removedSet;
            }
        }
        internal bool IsCurrent(int index)
        {
            // True when tracking is off, when the index lies above the baseline whether or not it
            // is present, or when it was set since the last reset.
            return !this.trackChanges || (index > this.trackedMaxIndex || this.changedSet.Contains(index));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SparseSet<Z>.ValueEnumerator(this);
        }
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }
        public void CopyTo2(System.Array array, int index)
        {
            // The array must be castable to object[], or InvalidCastException is thrown; copying
            // is in index order and stops after count items.
            object[] objects = (object[])(object)array;
            int copied = 0;
            for (int p = Capacity, q = 0; q < p; q++)
            {
                if (this.present[q])
                {
                    objects[index + copied++] = (object)this.values[q];
                    if (copied >= this.count)
                    {
                        return;
                    }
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
        void System.Collections.Generic.ICollection<Z>.Add(Z item)
        {
            throw new System.NotSupportedException();
        }
        public bool Contains(Z item)
        {
            // Matches when Comparer<Z>.Default returns 0, so Z must be comparable through that
            // comparer; the scan is linear over the whole capacity.
            System.Collections.Generic.Comparer<Z> comparer = System.Collections.Generic.Comparer<Z>.Default;
            for (int k = this.Capacity, m = 0; m < k; m++)
            {
                if (this.present[m] && comparer.Compare(this.values[m], item) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Values are copied in index order. The target array must have room for Count items
        /// starting at arrayIndex.
        /// </summary>
        public void CopyTo(Z[] array, int arrayIndex)
        {
            int copied = 0;
            // The break after count items skips scanning the empty tail of the capacity.
            for (int m = this.Capacity, p = 0; p < m; p++)
            {
                if (this.present[p])
                {
                    array[arrayIndex + copied++] = this.values[p];
                    if (copied >= this.count)
                    {
                        break;
                    }
                }
            }
        }
        public Z[] ToArray()
        {
            Z[] array = new Z[this.Count];
            this.CopyTo(array, 0);
            return array;
        }
        public void Clear()
        {
            // Keeps the current Capacity: flags and slots are zeroed in place, not released.
            if (this.present != null)
            {
                this.present.SetAll(false);
            }
            if (this.values != null)
            {
                System.Array.Clear(this.values, 0, this.values.Length);
            }
            this.count = 0;
            this.maxIndex = -1;
            this.trackedMaxIndex = 0;
            this.addedBeyondTracked = 0;
            if (this.changedSet != null)
            {
                this.changedSet.Clear();
            }
        }
        bool ICollection<Z>.IsReadOnly
        {
            get
            {
                // Reported read-only because the ICollection Add and Remove throw; contents change
                // only through the indexer, RemoveIndex, Capacity and Clear.
                return true;
            }
        }
        bool ICollection<Z>.Remove(Z item)
        {
            throw new NotSupportedException();
        }
        IEnumerator<Z> IEnumerable<Z>.GetEnumerator()
        {
            return new SparseSet<Z>.ValueEnumerator(this);
        }

        /// <summary>
        /// Reads the owner live rather than from a snapshot, so sets and removals during
        /// enumeration are seen; position starts at -1 and MoveNext skips unoccupied slots up to
        /// Capacity.
        /// </summary>
        private class ValueEnumerator : IEnumerator<Z>, IDisposable, IEnumerator
        {
            private int position;
            private SparseSet<Z> owner;

            internal ValueEnumerator(SparseSet<Z> owner)
            {
                this.position = -1;
                this.owner = owner;
            }
            public void Reset()
            {
                this.position = -1;
            }
            object IEnumerator.Current
            {
                get
                {
                    return (object)this.owner.values[this.position];
                }
            }
            public bool MoveNext()
            {
                do
                {
                    this.position++;
                }
                while (this.position < this.owner.Capacity && !this.owner.present[this.position]);
                return this.position < this.owner.Capacity;
            }
            Z IEnumerator<Z>.Current
            {
                get
                {
                    return this.owner.values[this.position];
                }
            }
            public void Dispose()
            {
            }
        }

        private class IndexEnumerable : IEnumerable<int>, IEnumerable
        {
            private SparseSet<Z> owner;

            internal IndexEnumerable(SparseSet<Z> owner)
            {
                this.owner = owner;
            }
            public IEnumerator<int> GetEnumerator()
            {
                return new SparseSet<Z>.IndexEnumerator(this.owner);
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return new SparseSet<Z>.IndexEnumerator(this.owner);
            }
        }

        /// <summary>
        /// Works like ValueEnumerator, but Current is the occupied index itself rather than the
        /// stored value.
        /// </summary>
        private class IndexEnumerator : IEnumerator<int>, IDisposable, IEnumerator
        {
            private int position;
            private SparseSet<Z> owner;

            internal IndexEnumerator(SparseSet<Z> owner)
            {
                this.position = -1;
                this.owner = owner;
            }
            public void Reset()
            {
                this.position = -1;
            }
            object IEnumerator.Current
            {
                get
                {
                    return (object)this.position;
                }
            }
            public bool MoveNext()
            {
                do
                {
                    position++;
                }
                while (position < owner.Capacity && !owner.present[position]);
                return position < owner.Capacity;
            }
            int IEnumerator<int>.Current
            {
                get
                {
                    return this.position;
                }
            }
            public void Dispose()
            {
            }
        }
    }
}
