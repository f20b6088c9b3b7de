/*
 * Stores the list in one object field whose runtime type gives the layout: null for no items, the
 * bare item for one non-null item, a T[], or a List<T>. Add and AddToNew move an array that
 * already holds MaxArrayBackingCount items into a List<T>. Most members first ask IsSingleItem,
 * then try a List<T> cast and fall back to the array, so those checks must stay in step with what
 * the constructor, Add and the indexer setter store. Because the type is a struct, copies share
 * the same array or List<T> object until one of them replaces theData.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// A list of objects that uses the minimum amount of memory for small lists (much like List{T}).
    /// A CompactList with zero items doesn't allocate any memory and a single item is stored without an array.
    /// </summary>
    public struct CompactList<T> : IList<T>
    {
        /// <summary>
        /// The default value: theData is null, so Count is 0 and nothing is allocated.
        /// </summary>
        public static readonly CompactList<T> Empty;

        /// <summary>
        /// An array that already holds this many items moves into a List&lt;T&gt; on the next Add
        /// or AddToNew; for example a 4-item array plus one item becomes a List&lt;T&gt; of 5.
        /// </summary>
        private const int MaxArrayBackingCount = 4;

        /// <remarks>
        /// Either an array of T[] for a few items, a List{T} for larger numbers of items, T for a single item, or null when no items.
        /// </remarks>
        private object theData;

        /// <summary>
        /// True when theData is one bare item. Arrays and List&lt;T&gt; are ruled out by type, because
        /// for T = object (or an interface they implement) "is T" is true for them as well.
        /// </summary>
        private bool IsSingleItem
        {
            get { return theData != null && !(theData is T[]) && !(theData is List<T>); }
        }

        /// <summary>
        /// A one-item source is stored bare unless the item is null. Any other source goes through
        /// ArrayUtilities.GetArray, and a null source gives an empty list.
        /// </summary>
        public CompactList(IList<T> data)
        {
            // A null source leaves the same state as Empty.
            if (data != null)
            {
                // A single null item can't be stored bare, since a null theData reads as an empty
                // list, so it takes the array path like any other count.
                if( data.Count == 1 && data[0] != null)
                {
                    theData = data[0];
                } else {
                    theData = GaltaVan.Internal.Collections.ArrayUtilities.GetArray<T>(data);
                }
            } else
            {
                theData = null;
            }

        }

        /// <summary>
        /// Returns the backing array or List&lt;T&gt; itself when there is one, so writes through
        /// the returned list change this CompactList's storage; the single-item case hands out a
        /// fresh one-element array instead, so writes to it are lost.
        /// </summary>
        public IList<T> List
        {
            get
            {
                // A null item is never stored bare, so IsSingleItem is false for null. This check
                // must come before the IList cast, since a lone item is stored unwrapped.
                if (IsSingleItem)
                {
                    return new T[] { (T)theData };
                }
                else if (theData != null)
                {
                    return (IList<T>)theData;
                }
                else
                {
                    // An empty list gets the shared ArrayUtilities<T>.Empty instance rather than a
                    // new array.
                    return ArrayUtilities<T>.Empty;
                }
            }
        }

        #region IList Members

        public int IndexOf(T item)
        {
            if (theData != null)
            {
                if (IsSingleItem)
                {
                    // Compares with the stored object's own Equals, whereas Remove uses
                    // EqualityComparer<T>.Default.
                    if (theData.Equals(item))
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    List<T> l = theData as List<T>;
                    if (l != null)
                        return l.IndexOf(item);
                    else
                        return Array.IndexOf((T[])theData, item);
                }
            }
            else
            {
                return -1;
            }
        }

        public void Insert(int index, T item)
        {
            if (item == null)
                throw new NotSupportedException("Cannot add null items");

            throw new NotSupportedException();

        }

        public void RemoveAt(int index)
        {
            if (theData != null)
            {
                if (IsSingleItem)
                {
                    if (index == 0)
                        theData = null;
                }
                else
                {
                    // A List<T> backing stays a List<T> however small removals make it; only the
                    // Add paths move storage between layouts.
                    List<T> l = theData as List<T>;
                    if (l != null)
                        l.RemoveAt(index);
                    else
                    {
                        T[] a = (T[])theData;
                        // RemoveAt takes the array by ref and may hand back a different array, so
                        // the result is written back into theData.
                        GaltaVan.Internal.Collections.ArrayUtilities.RemoveAt<T>(ref a, index);
                        theData = a;
                    }
                }
            }
        }

        public T this[int index]
        {
            get
            {
                // For a bare item only index 0 succeeds, and for an array any index at or past its
                // length falls through to the ArgumentOutOfRangeException at the end.
                if (theData != null)
                {
                    if (IsSingleItem)
                    {
                        if (index == 0)
                            return (T)theData;
                    }
                    else
                    {
                        List<T> l = theData as List<T>;
                        if (l != null)
                            return l[index];
                        else
                        {
                            T[] a = (T[])theData;
                            if (index < a.Length)
                                return a[index];
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
            set
            {
                if (theData != null)
                {
                    if (IsSingleItem)
                    {
                        if (index == 0)
                        {
                            // Setting the lone item to null switches to a one-element array, since
                            // a bare null would make the list read as empty.
                            if (value != null)
                            {
                                theData = value;
                            }
                            else
                            {
                                theData = new T[] { value };
                            }
                            return;
                        }
                    }
                    else
                    {
                        List<T> l = theData as List<T>;
                        if (l != null)
                        {
                            l[index] = value;
                            return;
                        }
                        else
                        {
                            T[] a = (T[])theData;
                            if (index < a.Length)
                            {
                                a[index] = value;
                                return;
                            }
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            if (theData == null)
            {
                // Currently no data
                if (item != null)
                {
                    // Insert single item without extra allocation
                    theData = item;
                }
                else
                {
                    // Null requires allocation to distinguish from no data
                    theData = new T[] { item };
                }
            }
            else if (IsSingleItem)
            {
                // A second item moves storage to a two-element array holding the old item first.
                theData = new T[] { (T)theData, item };
            }
            else
            {
                List<T> l = theData as List<T>;
                if (l != null)
                {
                    // The item goes into the shared List<T>, so other copies of this struct
                    // holding the same List<T> see it too.
                    l.Add(item);
                }
                else
                {
                    T[] a = (T[])theData;

                    if (a.Length >= MaxArrayBackingCount)
                    {
                        List<T> newList = new List<T>(a);
                        newList.Add(item);
                        theData = newList;
                    } else
                    {
                        theData = GaltaVan.Internal.Collections.ArrayUtilities.Merge<T>(a, item);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same layout steps as Add but puts the result in a new CompactList; for
        /// example, a list holding X bare returns a list backed by {X, item} while this list still
        /// holds X bare.
        /// </summary>
        public CompactList<T> AddToNew(T item)
        {
            if (theData == null)
            {
                // Currently no data
                if (item != null)
                {
                    // Insert single item without extra allocation
                    return new CompactList<T>() { theData = item };
                }
                else
                {
                    // Null requires allocation to distinguish from no data
                    return new CompactList<T>() { theData = new T[] { item } };
                }
            }
            else if (IsSingleItem)
            {
                return new CompactList<T>() { theData = new T[] { (T)theData, item } };
            }
            else 
            {
                List<T> l = theData as List<T>;
                if (l != null)
                    {

                    // The List<T> is copied so the new list can grow without adding to the
                    // receiver's List<T>.
                    List<T> newList = new List<T>(l);
                    newList.Add(item);

                    return new CompactList<T>() { theData = newList };
                }
                else
                {
                    T[] a = (T[])theData;

                    if (a.Length >= MaxArrayBackingCount)
                    {
                        List<T> newList = new List<T>(a);
                        newList.Add(item);
                        return new CompactList<T>() { theData = newList };
                    }
                    else
                    {
                        return new CompactList<T>() { theData = GaltaVan.Internal.Collections.ArrayUtilities.Merge<T>(a, item)};
                    }
                }
            }
        }

        /// <summary>
        /// Drops the reference only; an array or List&lt;T&gt; shared with copies of this struct is
        /// left as it was.
        /// </summary>
        public void Clear()
        {
            theData = null;
        }

        public bool Contains(T item)
        {
            if (theData != null)
            {
                if (IsSingleItem)
                {
                    return theData.Equals(item);
                }
                else
                {
                    List<T> l = theData as List<T>;
                    if (l != null)
                        return l.Contains(item);
                    else
                        return Array.IndexOf((T[])theData, item) >= 0;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies nothing when empty; bounds checks are left to the array write and the copy calls.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (theData != null)
            {
                if (IsSingleItem)
                {
                    array[arrayIndex] = (T)theData;
                }
                else
                {
                    List<T> l = theData as List<T>;
                    if (l != null)
                        l.CopyTo(array, arrayIndex);
                    else
                        Array.Copy((T[])theData, 0, array, arrayIndex, ((T[])theData).Length);
                }
            }
        }

        /// <summary>
        /// Derived from the layout on each call: 0 for null, 1 for a bare item, otherwise the
        /// List&lt;T&gt; count or array length.
        /// </summary>
        public int Count
        {
            get
            {
                if (theData != null)
                {
                    if (IsSingleItem)
                        return 1;
                    else
                    {
                        List<T> l = theData as List<T>;
                        if (l != null)
                            return l.Count;
                        else
                            return ((T[])theData).Length;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            if (theData != null)
            {
                if (IsSingleItem)
                {
                    // Removing the lone item returns to the null, no-allocation state.
                    if (EqualityComparer<T>.Default.Equals((T)theData, item))
                    {
                        theData = null;
                        return true;
                    }
                }
                else
                {
                    List<T> l = theData as List<T>;
                    if (l != null)
                        return l.Remove(item);
                    else
                    {
                        T[] a = (T[])theData;
                        // RemoveItem reports whether item was found and may replace the array
                        // through the ref parameter, which is then stored back.
                        bool retVal = GaltaVan.Internal.Collections.ArrayUtilities.RemoveItem<T>(ref a, item);
                        theData = a;

                        return retVal;
                    }
                }
            }

            // Reached for an empty list and for a single item that doesn't match.
            return false;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// A bare item is walked by SingleItemEnumerator, an array through its IList&lt;T&gt;
        /// enumerator, and an empty list enumerates the shared empty array.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (theData != null)
            {
                if (IsSingleItem)
                    return new SingleItemEnumerator((T)theData);
                else
                {
                    List<T> l = theData as List<T>;
                    if (l != null)
                        return l.GetEnumerator();
                    else
                    {
                        return ((IList<T>)theData).GetEnumerator();
                    }
                }
            }
            else
            {
                return ((IList<T>)ArrayUtilities<T>.Empty).GetEnumerator();
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Yields its one value once: state is -1 before the first MoveNext, which sets it to 0 and
        /// returns true, and later calls return false until Reset restores -1. Current throws while
        /// state is -1. Returned through IEnumerator&lt;T&gt;, this struct is boxed, so the
        /// caller's enumerator keeps its state across calls.
        /// </summary>
        private struct SingleItemEnumerator : IEnumerator<T>
        {
            private int state;
            private T data;

            internal SingleItemEnumerator(T data)
            {
                this.data = data;
                state = -1;
            }

            public T Current
            {
                get
                {
                    if (state != 0)
                        throw new InvalidOperationException();
                    return data;
                }
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (state == -1)
                {
                    state = 0;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                state = -1;
            }
        }
    }
}
