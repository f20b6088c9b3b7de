namespace ProfilerSessions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    /// <summary>
    /// Sparse map from a non-negative index to a value, with a bit per slot marking which slots
    /// hold an entry. When tracking is on, it records indices set or removed since the last
    /// ResetTracking call.
    /// </summary>
    internal class SparseSet<Z> : ICollection<Z>, IEnumerable<Z>, IEnumerable
    {
        private Z[] values;
        private System.Collections.BitArray present;
        private int count;
        private int maxIndex;
        private bool trackChanges;
        private System.Collections.Generic.HashSet<int> changedSet;
        private System.Collections.Generic.HashSet<int> removedSet;
        private int trackedMaxIndex;
        private int addedBeyondTracked;

        /// <summary>
        /// b is the initial capacity and c turns change tracking on.
        /// </summary>
        public SparseSet(int b, bool c) : this(c)
        {
            this.Capacity = b;
        }
        public SparseSet(bool b)
        {
            // -1 means no index has been set yet, so the scans up to maxIndex do nothing while the
            // set is empty.
            this.maxIndex = -1;
            this.trackChanges = b;
            if (b)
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
                int b = this.Capacity;
                int s = this.maxIndex;
                if (value != b)
                {
                    // A capacity of zero drops the backing array entirely, so every reader checks
                    // values for null first.
                    Z[] c = value != 0 ? new Z[value] : null;
                    if (c != null && this.values != null)
                    {
                        System.Array.Copy(this.values, 0, c, 0, System.Math.Min(this.values.Length, c.Length));
                    }
                    this.values = c;
                    if (value > b)
                    {
                        // BitArray(int[]) takes 32 bits per int, so growing to 40 slots allocates
                        // two ints (64 bits). The old bits are copied in, and the extra bits
                        // beyond the new capacity stay false.
                        int[] k = new int[(value + 31) / 32];
                        if (this.present != null)
                        {
                            this.present.CopyTo(k, 0);
                        }
                        this.present = new System.Collections.BitArray(k);
                    }
                    else if (value != 0)
                    {
                        // When shrinking, only the first value bits are kept, so entries at or
                        // above the new capacity are lost. count is lowered to the kept entries.
                        System.Collections.BitArray m = new System.Collections.BitArray(value);
                        int q = 0;
                        for (int p = 0; p < value; p++)
                        {
                            m[p] = this.present[p];
                            if (m[p])
                            {
                                q++;
                            }
                        }
                        this.present = m;
                        this.count = q;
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
                    // This check runs after the arrays have already been replaced, so the shrink
                    // has taken effect even though the exception is thrown.
                    if (value <= s && this.trackChanges)
                    {
                        throw new System.NotImplementedException("Cannot track changes if capacity decreases");
                    }
                }
            }
        }
        public Z this[int b]
        {
            get
            {
                Z[] c = this.values;
                // Reading an out-of-range or never-set index gives default(Z) rather than
                // throwing, and a stored default value cannot be told apart from an absent one.
                // Use HasIndex for that.
                if (c == null || b < 0 || b >= c.Length)
                {
                    return default(Z);
                }
                return c[b];
            }
            set
            {
                // Grows to double the index, with a minimum of 10. For example, setting index 7 on
                // an empty set gives capacity 14, and setting index 0 gives 10. A negative index
                // is not caught and fails on the array access.
                if (b >= this.Capacity)
                {
                    this.Capacity = System.Math.Max(10, b * 2);
                }
                this.values[b] = value;
                bool c = this.present[b];
                if (!c)
                {
                    this.present[b] = true;
                    this.count++;
                }
                if (this.trackChanges)
                {
                    // Indices at or below the checkpoint are recorded individually. Indices above
                    // it are only counted, because AddedIndices rescans that range from the
                    // presence bits.
                    if (b <= this.trackedMaxIndex)
                    {
                        // Setting an index again after removing it since the checkpoint counts as
                        // a change, not a removal.
                        this.removedSet.Remove(b);
                        this.changedSet.Add(b);
                    }
                    else if (!c)
                    {
                        // Overwriting an index that is already present beyond the checkpoint does
                        // not count it twice.
                        this.addedBeyondTracked++;
                    }
                }
                if (b > this.maxIndex)
                {
                    this.maxIndex = b;
                }
            }
        }
        public bool HasIndex(int b)
        {
            if (b < 0 || b >= this.Capacity)
            {
                return false;
            }
            return this.present[b];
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
        /// Stops as soon as count indices have been found, so the slots after the last entry are
        /// not scanned.
        /// </summary>
        public int[] GetIndices()
        {
            int[] b = new int[this.count];
            int c = this.Capacity;
            int k = 0;
            for (int m = 0; m < c; m++)
            {
                if (present[m])
                {
                    b[k++] = m;
                }
                if (k >= count)
                {
                    break;
                }
            }
            return b;
        }
        public void RemoveIndex(int b)
        {
            if (this.values != null && b >= 0 && b < this.values.Length && present[b])
            {
                Z[] k = this.values;
                int m = b;
                Z c;
                c = default(Z);
                k[m] = c;
                this.present[b] = false;
                this.count--;
                if (trackChanges)
                {
                    if (b <= this.trackedMaxIndex)
                    {
                        this.changedSet.Remove(b);
                        this.removedSet.Add(b);
                    }
                    else
                    {
                        // This undoes the addedBeyondTracked increment made when the index was
                        // set.
                        this.addedBeyondTracked--;
                    }
                }
            }
        }
        /// <summary>
        /// Marks a checkpoint at the current highest index. After this, AddedCount is zero and
        /// RemovedIndices is empty. This must only be called when tracking is on, because the sets
        /// are null otherwise.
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
                return this.changedSet.Count + this.addedBeyondTracked;
            }
        }
        internal IEnumerable<int> AddedIndices
        {
            get
            {
                foreach (int index in this.changedSet)
                {
                    yield return index;
                }
                // Indices above the checkpoint are reported from the presence bits rather than
                // from a stored set. Indices removed since the checkpoint are skipped there.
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
                return this.removedSet;
            }
        }
        /// <summary>
        /// An index counts as current if tracking is off, if it lies beyond the checkpoint, or if
        /// it has been set since the checkpoint.
        /// </summary>
        internal bool IsCurrent(int b)
        {
            return !this.trackChanges || (b > this.trackedMaxIndex || this.changedSet.Contains(b));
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
        public void CopyTo2(System.Array b, int c)
        {
            // Only works when the target is an object[]. Any other array type throws
            // InvalidCastException.
            object[] k = (object[])(object)b;
            int m = 0;
            for (int p = Capacity, q = 0; q < p; q++)
            {
                if (this.present[q])
                {
                    k[c + m++] = (object)this.values[q];
                    if (m >= this.count)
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
        void System.Collections.Generic.ICollection<Z>.Add(Z b)
        {
            throw new System.NotSupportedException();
        }
        public bool Contains(Z b)
        {
            // Matching uses ordering comparison rather than equality, so Z must be comparable
            // through Comparer<Z>.Default.
            System.Collections.Generic.Comparer<Z> c = System.Collections.Generic.Comparer<Z>.Default;
            for (int k = this.Capacity, m = 0; m < k; m++)
            {
                if (this.present[m] && c.Compare(this.values[m], b) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Values are copied in index order. The target array must have room for Count items
        /// starting at c.
        /// </summary>
        public void CopyTo(Z[] b, int c)
        {
            int k = 0;
            for (int m = this.Capacity, p = 0; p < m; p++)
            {
                if (this.present[p])
                {
                    b[c + k++] = this.values[p];
                    if (k >= this.count)
                    {
                        break;
                    }
                }
            }
        }
        public Z[] ToArray()
        {
            Z[] b = new Z[this.Count];
            this.CopyTo(b, 0);
            return b;
        }
        public void Clear()
        {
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
            // The checkpoint is set to 0, not -1, and the removed set is left as it is.
            this.trackedMaxIndex = 0;
            this.addedBeyondTracked = 0;
            if (this.changedSet != null)
            {
                this.changedSet.Clear();
            }
        }
        /// <summary>
        /// Reported as read-only because Add and Remove throw. Values are only changed through the
        /// indexer and RemoveIndex.
        /// </summary>
        bool ICollection<Z>.IsReadOnly
        {
            get
            {
                return true;
            }
        }
        bool ICollection<Z>.Remove(Z b)
        {
            throw new NotSupportedException();
        }
        IEnumerator<Z> IEnumerable<Z>.GetEnumerator()
        {
            return new SparseSet<Z>.ValueEnumerator(this);
        }

        private class ValueEnumerator : IEnumerator<Z>, IDisposable, IEnumerator
        {
            private int position;
            private SparseSet<Z> owner;

            internal ValueEnumerator(SparseSet<Z> b)
            {
                this.position = -1;
                this.owner = b;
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
            /// <summary>
            /// Skips over empty slots. The enumerator reads the owner live, so changes made during
            /// enumeration are not detected.
            /// </summary>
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

            internal IndexEnumerable(SparseSet<Z> b)
            {
                this.owner = b;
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

        private class IndexEnumerator : IEnumerator<int>, IDisposable, IEnumerator
        {
            private int position;
            private SparseSet<Z> owner;

            internal IndexEnumerator(SparseSet<Z> b)
            {
                this.position = -1;
                this.owner = b;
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
