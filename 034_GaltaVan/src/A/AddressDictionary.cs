namespace A
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    internal static class EVT
    {
        #region Methods

        /// <summary>
        /// Returns the smallest prime at least value: first from the table, then by trial over odd
        /// numbers. A value of 0 yields 3, which is the initial capacity used by Initialize.
        /// </summary>
        internal static int E(int value)
        {
            for (int i = 0; i < Primes.Length; i++)
            {
                if (Primes[i] >= value)
                    return Primes[i];
            }

            // Starts at the next odd number (value | 1 rounds an even value up by one) since no
            // even number above 2 is prime.
            for (int i = (value | 1); i < int.MaxValue; i += 2)
            {
                if (IsPrime(i))
                    return i;
            }

            throw new System.ArgumentOutOfRangeException("value", "No prime value can be found.");
        }

        /// <summary>
        /// The cast to uint keeps negative hash codes from producing a negative index; for example
        /// -1 becomes 4294967295, and modulo 7 gives 3.
        /// </summary>
        internal static int T(int value, int length)
        {
            return (int)((uint)value % length);
        }

        private static bool IsPrime(int value)
        {
            if (value > 2 && ((value & 1) != 0))
            {
                int j = (int)System.Math.Sqrt(value);
                for (int i = 3; i <= j; i += 2)
                {
                    if ((value % i) == 0)
                        return false;
                }

                return true;
            }

            return (value == 2);
        }

        #endregion

        #region Static Members

        private static readonly int[] Primes = { 3, 7, 13, 23, 41, 73, 131, 233, 409, 719, 1259, 2207, 
			3863, 6761, 11833, 20717, 36263, 63463, 111091, 194413, 340237, 
			595451, 1042043, 1823579, 3191281, 5584751, 9773329, 17103337, 
			29930851, 52379039, 91663321, 160410823, 280718953, 491258171,
            859701809, 1504478191, 2147483647 };

        #endregion
    }

    /// <summary>
    /// A dictionary implementation that weakly keeps references to the keys.
    /// </summary>
    /// <typeparam name="T0">The type of key objects.</typeparam>
    internal class SVT<T0>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SVT{T0}"/> class.
        /// </summary>
        /// <param name="keyFactory">An optional factory used to create the stored keys.</param>
        public SVT(KeyTransform<T0> keyFactory = null)
            : this(null, keyFactory)
        {
        }

        public SVT(System.Collections.Generic.IEqualityComparer<T0> comparer, KeyTransform<T0> keyFactory = null)
        {
            if (comparer == null)
                comparer = System.Collections.Generic.EqualityComparer<T0>.Default;

            this.comparer = comparer;
            this.defaultKeyFactory = keyFactory;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="SVT{T0}"/> is reclaimed by garbage collection.
        /// </summary>
        ~SVT()
        {
            B();
        }

        #endregion

        #region Properties

        [System.Runtime.CompilerServices.IndexerName("N")]
        public T0 this[T0 key]
        {
            get
            {
                return this.K(key, null);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the value to the dictionary and returns it. If the value already exists, the existing value is reused.
        /// </summary>
        /// <param name="value">The value to add.</param>
        /// <param name="factory">An optional factory used to create the stored key.</param>
        /// <returns>The newly added value or any existing value matching <paramref name="value"/>.</returns>
        public T0 K(T0 value, KeyTransform<T0> factory)
        {
            if (this.buckets == null)
                this.Initialize();

            // The hash is computed once and stored in the entry so Resize and J can rechain
            // without calling the comparer again.
            int hashCode = this.comparer.GetHashCode(value);
            int index = EVT.T(hashCode, this.buckets.Length);

            int prev = -1;
            for (int bucket = this.buckets[index] - 1; bucket >= 0; )
            {
                Entry e = this.entries[bucket];
                // Target is read once into a local so the key stays strongly held while it is
                // compared and returned; a second read could see it already collected.
                object key = e.Handle.Target;
                if (key != null)
                {
                    if (e.HashCode == hashCode && this.comparer.Equals((T0)key, value))
                        return (T0)key;

                    prev = bucket;
                }
                else
                {
                    this.entries[bucket].Handle.Free();
                    this.entries[bucket].Next = this.firstFree;
                    this.firstFree = bucket;

                    // prev only advances past live entries, so after an unlink it still names the
                    // last entry left in the chain.
                    if (prev >= 0)
                    {
                        this.entries[prev].Next = e.Next;
                    }
                    else
                    {
                        this.buckets[index] = e.Next + 1;
                    }
                }

                // Uses the copy e taken before the entry's Next was overwritten for the free list;
                // reading entries[bucket].Next here would follow the free list instead of the
                // chain.
                bucket = e.Next;
            }

            int newIndex;
            if (this.firstFree >= 0)
            {
                newIndex = this.firstFree;
                this.firstFree = this.entries[this.firstFree].Next;
            }
            else
            {
                // Only when no freed slot exists and the array is full; the bucket index must be
                // recomputed because Resize changes the bucket count.
                if (this.lastIndex >= this.entries.Length)
                {
                    this.Resize();

                    index = EVT.T(hashCode, this.buckets.Length);
                }

                newIndex = this.lastIndex;
                this.lastIndex++;
            }

            T0 keyOrValue;
            // The per-call factory takes precedence over the one given to the constructor.
            KeyTransform<T0> keyFactory = factory ?? this.defaultKeyFactory;
            if (keyFactory != null)
            {
                keyOrValue = keyFactory(value);
                // The stored copy must be equal and share the hash, otherwise it would sit in the
                // wrong chain and later lookups of value would miss it.
                if (this.comparer.GetHashCode(keyOrValue) != hashCode
                    || !this.comparer.Equals(keyOrValue, value))
                    throw new System.InvalidOperationException("Created key must be equal to value and have the same hash code.");
            }
            else
            {
                keyOrValue = value;
            }

            this.entries[newIndex].HashCode = hashCode;
            this.entries[newIndex].Handle = System.Runtime.InteropServices.GCHandle.Alloc(keyOrValue, System.Runtime.InteropServices.GCHandleType.Weak);
            // Buckets hold index plus one so that the zero a new array starts with means an empty
            // chain.
            this.entries[newIndex].Next = (this.buckets[index] - 1);
            this.buckets[index] = (newIndex + 1);
            // The caller receives the stored copy, so equal values added later resolve to this
            // same instance while it is alive.
            return keyOrValue;
        }

        /// <summary>
        /// Frees every allocated handle below lastIndex; GCHandle slots are not released by the
        /// garbage collector, so skipping this would leak them. Also run from the finalizer.
        /// </summary>
        public void B()
        {
            for (int i = 0; i < lastIndex; i++)
            {
                if (this.entries[i].Handle.IsAllocated)
                    this.entries[i].Handle.Free();
            }

            this.buckets = null;
            this.entries = null;
            this.lastIndex = 0;
            this.firstFree = -1;
        }

        public void J()
        {
            if (this.buckets == null)
                return;

            int aliveCount = 0;
            for (int i = 0; i < this.buckets.Length; i++)
            {
                for (int f = (this.buckets[i] - 1); f >= 0; f = this.entries[f].Next)
                {
                    if (this.entries[f].Handle.Target != null)
                        aliveCount++;
                }
            }

            if (aliveCount == 0)
            {
                B();
                return;
            }

            // The new capacity fits exactly the live entries, rounded up to a prime; with 5 live
            // entries the size becomes 7.
            int newLength = EVT.E(aliveCount);

            Entry[] destination = new Entry[newLength];
            int[] next = new int[newLength];

            int newLastIndex = 0;
            for (int i = 0; i < this.buckets.Length; i++)
            {
                for (int f = (this.buckets[i] - 1); f >= 0; f = this.entries[f].Next)
                {
                    if (this.entries[f].Handle.Target != null)
                    {
                        // Live entries are packed from index 0 and rechained into the new buckets;
                        // the free list is discarded since no gaps remain.
                        destination[newLastIndex] = this.entries[f];

                        int index = EVT.T(destination[newLastIndex].HashCode, newLength);
                        destination[newLastIndex].Next = (next[index] - 1);
                        next[index] = (newLastIndex + 1);

                        newLastIndex++;
                    }
                    else
                    {
                        // Dead handles are freed here because the entries holding them are not
                        // copied across.
                        this.entries[f].Handle.Free();
                    }
                }
            }

            this.lastIndex = newLastIndex;
            this.buckets = next;
            this.entries = destination;
            this.firstFree = -1;
        }

        [Conditional("DEBUG")]
        internal void H()
        {
            int free = this.firstFree;
            int freeCount = 0;
            for (; free >= 0; free = this.entries[free].Next)
                freeCount++;

            System.Collections.Generic.HashSet<T0> keys = new System.Collections.Generic.HashSet<T0>();
            int aliveCount = 0, deadCount = 0;
            for (int i = 0; i < this.buckets.Length; i++)
            {
                for (int f = (this.buckets[i] - 1); f >= 0; f = this.entries[f].Next)
                {
                    if (this.entries[f].Handle.Target != null)
                        aliveCount++;
                    else
                        deadCount++;
                }
            }
        }

        private void Resize()
        {
            // Doubling past int.MaxValue overflows to a negative number, in which case the largest
            // int is used instead.
            int newLength = this.buckets.Length * 2;
            if (newLength < 0)
                newLength = int.MaxValue;
            else
                newLength = EVT.E(newLength);

            Entry[] objects = new Entry[newLength];
            this.entries.CopyTo(objects, 0);

            int[] next = new int[newLength];
            // Every slot below lastIndex is rechained, including ones on the free list; this
            // relies on free entries being reachable only through firstFree after the rebuild.
            for (int i = 0; i < lastIndex; i++)
            {
                int index = EVT.T(objects[i].HashCode, newLength);
                objects[i].Next = (next[index] - 1);
                next[index] = (i + 1);
            }
            this.entries = objects;
            this.buckets = next;
        }

        private void Initialize()
        {
            int p = EVT.E(0);

            this.buckets = new int[p];
            this.entries = new Entry[p];
            this.lastIndex = 0;
            this.firstFree = -1;
        }

        #endregion

        #region Fields
        /// <summary>
        /// The <see cref="IEqualityComparer{T}"/> implementation used when comparing keys.
        /// </summary>
        private readonly System.Collections.Generic.IEqualityComparer<T0> comparer;

        private readonly KeyTransform<T0> defaultKeyFactory;

        /// <summary>
        /// Stores the indices into the <see cref="entries"/> array.
        /// </summary>
        /// <remarks>
        /// The length of this array is determined by the capacity of the container, and is a prime number.
        /// Each element contains a value one greater than the index of the <see cref="T:Entry"/>
        /// or zero if no entries exist for this index.
        /// </remarks>
        private int[] buckets;


        /// <summary>
        /// Stores the index of the first unused entry or -1 if no unused entries exist.
        /// </summary>
        private int firstFree = (-1);

        /// <summary>
        /// Array of all <see cref="T:Entry"/>  used to store objects and hash codes.
        /// </summary>
        private SVT<T0>.Entry[] entries;

        /// <summary>
        /// Last used index in the <see cref="T:Entry"/> array.
        /// </summary>
        private int lastIndex = 0;

        #endregion

        /// <summary>
        /// Next holds the index of the following entry in the same chain, or -1 at the end; for a
        /// free entry it links the free list instead.
        /// </summary>
        private struct Entry
        {
            #region Fields

            internal int HashCode;

            internal int Next;

            internal System.Runtime.InteropServices.GCHandle Handle;

            #endregion
        }
    }
}
