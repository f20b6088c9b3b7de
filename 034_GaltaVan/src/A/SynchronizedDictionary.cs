/*
 * Wraps an IDictionary so that every member takes a lock before touching it, making each single
 * call atomic with respect to the others. The lock object is the wrapped dictionary itself, so
 * code that locks that dictionary directly shares the same lock. A sequence such as TryGetValue
 * followed by Add is not covered by one lock. Two threads can both miss, and the second Add then
 * throws on the duplicate key, so such sequences need lock(SyncRoot) around them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A
{
    internal class SynchronizedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private object syncRoot;
        private IDictionary<TKey, TValue> inner;
        public SynchronizedDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // A null dictionary is rejected because it would also serve as the lock object.
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            this.inner = dictionary;
            this.syncRoot = dictionary;
        }

        /// <summary>
        /// Exposed so that callers can hold the lock across several calls or while enumerating.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this.syncRoot;
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (this.syncRoot)
            {
                this.inner.Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (this.syncRoot)
            {
                return this.inner.ContainsKey(key);
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                lock (this.syncRoot)
                {
                    // The lock covers only fetching the collection. It comes straight from the
                    // inner dictionary, so iterating it while other threads write needs SyncRoot
                    // held; the same applies to Values.
                    return this.inner.Keys;
                }
            }
        }

        public bool Remove(TKey key)
        {
            lock (this.syncRoot)
            {
                return this.inner.Remove(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this.syncRoot)
            {
                return this.inner.TryGetValue(key, out value);
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.inner.Values;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.inner[key];
                }
            }
            set
            {
                lock (this.syncRoot)
                {
                    this.inner[key] = value;
                }
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            lock (this.syncRoot)
            {
                ((ICollection<KeyValuePair<TKey, TValue>>)this.inner).Add(item);
            }
        }

        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.inner.Clear();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (this.syncRoot)
            {
                return this.inner.Contains(item);
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (this.syncRoot)
            {
                this.inner.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.inner.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.inner.IsReadOnly;
                }
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (this.syncRoot)
            {
                return ((ICollection<KeyValuePair<TKey, TValue>>)this.inner).Remove(item);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (this.syncRoot)
            {
                // The lock is released as soon as the enumerator is returned. The enumeration
                // itself runs unlocked unless the caller holds SyncRoot.
                return this.inner.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (this.syncRoot)
            {
                return this.inner.GetEnumerator();
            }
        }
    }
}
