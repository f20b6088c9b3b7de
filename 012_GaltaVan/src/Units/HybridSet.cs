/*
 * HybridSet<T> is a set of distinct items held in the single field u. Add moves u from null to a
 * bare item, then to a T[], and, once a sixth item arrives with no null present, to a
 * Dictionary<T, bool> whose keys are the items. Add checks the current shape for an equal item
 * before storing, and Contains, Remove, CopyTo, Count and GetEnumerator each branch on the same
 * shapes. UnionWith repeats Add for each item. Null items are kept only in array form because
 * Dictionary keys cannot be null, and the comparer in o handles the bare-item case.
 */
using System;
using GaltaVan.Collections;

namespace Units
{
    public partial struct HybridSet<T> : System.Collections.Generic.ICollection<T>
    {
        /// <summary>
        /// Storage in u has three shapes: null when empty, the bare item when there is one non-null
        /// item, a T[] for up to five items or for any set holding null, and a Dictionary&lt;T, bool&gt; beyond that.
        /// </summary>
        public void Add(T item)
        {
            // lookup is filled by the type test in the else-if below, so it is set only when u
            // holds a dictionary.
            System.Collections.Generic.Dictionary<T, bool> lookup;
            if (u == null)
            {
                if ((object)item != null)
                {
                    u = (object)item;
                }
                else
                {
                    u = new T[1] { item };
                }
            }
            else if ((lookup = u as System.Collections.Generic.Dictionary<T, bool>) != null)
            {
                if ((object)item != null)
                {
                    lookup[item] = true;
                }
                else
                {
                    // A null item cannot be a dictionary key, so the keys are copied into an array
                    // and the set goes back to array form with the null added by cS.B. Later Adds
                    // stay in array form while the null remains.
                    T[] keys = new T[lookup.Count];
                    lookup.Keys.CopyTo(keys, 0);
                    u = cS.B(keys, item);
                }
            }
            else
            {
                T[] array = u as T[];
                if (array != null)
                {
                    // An array that already holds five items is moved into a dictionary, so the
                    // sixth distinct item makes the set hash-based, unless null is involved.
                    if (array.Length >= 5 && (object)item != null && !System.Array.Exists(array, x => (object)x == null))
                    {
                        // Dictionary.Add relies on the array holding distinct items, which the
                        // IndexOf check below keeps, since a repeated key would throw
                        // ArgumentException.
                        System.Collections.Generic.Dictionary<T, bool> dictionary = new System.Collections.Generic.Dictionary<T, bool>(5);
                        T[] array2 = array;
                        foreach (T key in array2)
                        {
                            dictionary.Add(key, true);
                        }
                        // Unlike Add, the indexer accepts an item already present. Adding c to {a,
                        // b, c, d, e} still converts the set, giving a dictionary of the same five
                        // keys.
                        dictionary[item] = true;
                        u = dictionary;
                    }
                    else if (System.Array.IndexOf((T[])u, item) < 0)
                    {
                        u = cS.B(array, item);
                    }
                }
                else if (!HybridSet<T>.o.Equals((T)u, item))
                {
                    u = new T[2] { (T)u, item };
                }
            }
        }

        /// <summary>
        /// Clear drops the storage in one step, and the next Add starts again from a bare item.
        /// </summary>
        public void Clear()
        {
            u = null;
        }

        public bool Contains(T item)
        {
            if (u != null)
            {
                System.Collections.Generic.Dictionary<T, bool> dictionary = u as System.Collections.Generic.Dictionary<T, bool>;
                if (dictionary != null)
                {
                    // The null test comes first because Dictionary.ContainsKey throws on a null
                    // key, and a dictionary-shaped set never holds null.
                    return (object)item != null && dictionary.ContainsKey(item);
                }
                T[] array = u as T[];
                if (array != null)
                {
                    return System.Array.IndexOf(array, item) >= 0;
                }
                return HybridSet<T>.o.Equals((T)u, item);
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            if (u != null)
            {
                System.Collections.Generic.Dictionary<T, bool> dictionary = u as System.Collections.Generic.Dictionary<T, bool>;
                if (dictionary != null)
                {
                    // Keys are copied in the dictionary's own enumeration order, which need not be
                    // the order in which items were added.
                    System.Collections.Generic.Dictionary<T, bool>.KeyCollection keys = dictionary.Keys;
                    keys.CopyTo(array, arrayIndex);
                    return;
                }
                T[] items = u as T[];
                if (items != null)
                {
                    System.Array.Copy((System.Array)items, 0, (System.Array)array, arrayIndex, ((T[])u).Length);
                }
                else
                {
                    array[arrayIndex] = (T)u;
                }
            }
        }

        /// <summary>
        /// Count is 0 when empty and 1 for a bare item; otherwise it is the array length or the
        /// dictionary count.
        /// </summary>
        public int Count
        {
            get
            {
                if (u != null)
                {
                    System.Collections.Generic.Dictionary<T, bool> dictionary = u as System.Collections.Generic.Dictionary<T, bool>;
                    if (dictionary != null)
                    {
                        return dictionary.Count;
                    }
                    T[] array = u as T[];
                    if (array != null)
                    {
                        return array.Length;
                    }
                    return 1;
                }
                return 0;
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Remove returns whether an item was removed. For a dictionary a null item is reported
        /// absent, because Dictionary.Remove throws on null, and removing never turns a dictionary
        /// back into an array.
        /// </summary>
        public bool Remove(T item)
        {
            if (u != null)
            {
                System.Collections.Generic.Dictionary<T, bool> dictionary = u as System.Collections.Generic.Dictionary<T, bool>;
                if (dictionary != null)
                {
                    return (object)item != null && dictionary.Remove(item);
                }
                T[] array = u as T[];
                if (array != null)
                {
                    // The array is passed by ref to cS.v and stored back, so u holds whatever
                    // array results.
                    bool result = cS.v(ref array, item);
                    u = array;
                    return result;
                }
                if (HybridSet<T>.o.Equals((T)u, item))
                {
                    u = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GetEnumerator boxes the dictionary's key enumerator, uses the array's IList&lt;T&gt;
        /// enumerator, or makes a SingleSetEnumerator for a bare item. An empty set enumerates
        /// ArrayUtilities&lt;T&gt;.Empty.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            if (u != null)
            {
                System.Collections.Generic.Dictionary<T, bool> dictionary = u as System.Collections.Generic.Dictionary<T, bool>;
                if (dictionary != null)
                {
                    System.Collections.Generic.Dictionary<T, bool>.KeyCollection.Enumerator enumerator = dictionary.Keys.GetEnumerator();
                    return enumerator;
                }
                T[] array = u as T[];
                if (array != null)
                {
                    System.Collections.Generic.IList<T> list = array;
                    return list.GetEnumerator();
                }
                return new SingleSetEnumerator((T)u);
            }
            System.Collections.Generic.IList<T> list2 = ArrayUtilities<T>.Empty;
            return list2.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// UnionWith rejects a null sequence, then adds each item. Duplicates in other are
        /// therefore dropped, and shape changes happen as items arrive.
        /// </summary>
        public void UnionWith(System.Collections.Generic.IEnumerable<T> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            System.Collections.Generic.IEnumerable<T> enumerable = other;
            foreach (T item in enumerable)
            {
                Add(item);
            }
        }

        /// <summary>
        /// o is the default comparer and is used only for bare-item comparisons; the array and
        /// dictionary shapes use their own default equality.
        /// </summary>
        static HybridSet()
        {
            HybridSet<T>.o = System.Collections.Generic.EqualityComparer<T>.Default;
        }

        private partial struct SingleSetEnumerator : System.Collections.Generic.IEnumerator<T>, IDisposable, System.Collections.IEnumerator
        {
            public T Current
            {
                get
                {
                    if (r != 0)
                    {
                        throw new System.InvalidOperationException();
                    }
                    return v;
                }
            }

            /// <summary>
            /// r is -1 before the first MoveNext and 0 after it. Current throws while r is -1, and
            /// a second MoveNext returns false without changing r.
            /// </summary>
            internal SingleSetEnumerator(T value)
            {
                v = value;
                r = -1;
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (r == -1)
                {
                    r = 0;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                r = -1;
            }
        }
    }
}
