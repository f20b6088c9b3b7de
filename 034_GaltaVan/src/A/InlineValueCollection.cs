/*
 * Stores a small list in one object field whose runtime type selects the layout: null for empty,
 * the item itself for a single non-null item, a T[] for small lists and single null items, and a
 * List<T> once Add outgrows the array. Most members test that field the same way, checking List<T>
 * first, then T[], and otherwise treating the field as one item. Add moves the field from single
 * item to array to List as it grows, while NullAdd returns a new collection instead of reassigning
 * this one's field. Because this is a struct holding a reference, copies of it share any array or
 * List it points to.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;

namespace A
{
    /// <summary>
    /// Inline value type collection similar to ReadOnlyValueCollection, but without overhead
    /// of using array for only one item.
    /// </summary>
    internal struct InlineValueCollection<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Used only as a threshold: Add and NullAdd keep an array while it has fewer than 4 items
        /// and switch to a List&lt;T&gt; when it has 4 or more. For example, adding a fifth item to
        /// a 4-item array builds a List of 5.
        /// </summary>
        private const int InitialCapacity = 4;

        /// <summary>
        /// Holds null, one T, a T[] or a List&lt;T&gt;; the casts in the members below assume
        /// nothing else is stored here.
        /// </summary>
        private object items;

        /// <summary>
        /// A collection of exactly one item is stored inline without an array. Any other count,
        /// including zero, is copied into an array by ArrayHelper.ToArray, and a null argument
        /// gives the empty state.
        /// </summary>
        public InlineValueCollection(ICollection<T> items)
        {
            if (items != null)
            {
                if(items.Count == 1)
                {
                    this.items = null;
                    var enumer = items.GetEnumerator();
                    // Count is exactly 1 here, so MoveNext is not checked. A single null item goes
                    // into a one-element array, because a null field already means empty.
                    enumer.MoveNext();
                    var item = enumer.Current;
                    this.items = item != null ? (object)item : new T[] { item };
                }
                else
                { 
                    this.items = ArrayHelper.ToArray(items);
                }
            }
            else
            {
                this.items = null;
            }
        }

        /// <summary>
        /// Wraps a raw field value as it is, with no check that it is one of the four layouts.
        /// </summary>
        private InlineValueCollection(object items)
        {
            this.items = items;
        }

        /// <summary>
        /// The default struct value, whose null field means empty.
        /// </summary>
        public static readonly InlineValueCollection<T> Empty = new InlineValueCollection<T>();

        /// <summary>
        /// Compares the inline single item; the List and array lookups do their own comparisons.
        /// </summary>
        static readonly EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;

        /// <summary>
        /// The caller must pass a value taken from Unsafe() or one of the four layouts, since
        /// another object can make the (T) casts below throw InvalidCastException.
        /// </summary>
        public static InlineValueCollection<T> UnsafeCreate(object items) { return new InlineValueCollection<T>(items); } 

        /// <summary>
        /// Returns the raw field, so a caller holding it sees later in-place changes to a stored
        /// array or List.
        /// </summary>
        public object Unsafe() { return items; }

        /// <summary>
        /// For an array or List, the stored instance itself is returned, so writes through the
        /// result change this collection. A single item is wrapped in a new one-element array, so
        /// writes to that array do not come back.
        /// </summary>
        public IList<T> AsList()
        {
            if (items == null)
                return ArrayUtilities<T>.Empty;
            else if (this.items is IList<T>)
                return (IList<T>)this.items;
            else
                return new T[] { (T)items };
        }

        /// <summary>
        /// Same layout tests as AsList. Both T[] and List&lt;T&gt; pass the IReadOnlyList&lt;T&gt;
        /// test, so only the inline single item needs a new array.
        /// </summary>
        public IReadOnlyList<T> AsReadOnlyList()
        {
            if (items == null)
                return ArrayUtilities<T>.Empty;
            else if (this.items is IReadOnlyList<T>)
                return (IReadOnlyList<T>)this.items;
            else
                return new T[] { (T)items };
        }

        /// <summary>
        /// Returns 0 when the inline item equals the argument and -1 otherwise, including for an
        /// empty collection.
        /// </summary>
        public int IndexOf(T item)
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    return list.IndexOf(item);
                }

                var array = items as T[];
                if (array != null)
                {
                    return Array.IndexOf(array, item);
                }
                else if (equalityComparer.Equals((T)items, item))
                {
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Both branches throw, so insertion at an index is never supported; only the message tells
        /// a null item apart.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (item == null)
            {
                throw new NotSupportedException("Cannot add null items");
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// On an empty collection this does nothing, and with a single inline item an index other
        /// than 0 is ignored rather than thrown on. In the List and array cases, the index is
        /// passed to List.RemoveAt or ArrayHelper.RemoveAt.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    list.RemoveAt(index);
                    return;
                }

                var array = items as T[];
                if (array != null)
                {
                    // ArrayHelper.RemoveAt takes the array by ref, so the field is set afterwards
                    // from the ref variable to hold whatever array it leaves there.
                    ArrayHelper.RemoveAt(ref array, index);
                    items = array;
                    return;
                }
                else
                {
                    if (index == 0)
                    {
                        // Only one item, and that item is removed, so just set to null
                        items = null;
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Removes count items starting at index. With a single inline item, only index 0 with a
        /// count of 0 or 1 is accepted: count 1 empties the collection, count 0 changes nothing,
        /// and anything else throws ArgumentOutOfRangeException. An empty collection ignores the
        /// call.
        /// </summary>
        internal void RemoveAt(int index, int count)
        {
            if (items != null)
            {
                List<T> list = items as List<T>;
                if (list != null)
                {
                    list.RemoveRange(index, count);
                    return;
                }

                T[] array = items as T[];
                if (array != null)
                {
                    ArrayHelper.RemoveRange(ref array, index, count);
                    items = array;
                    return;
                }
                else if (index == 0 && count <= 1)
                {
                    if (count == 1)
                        items = null;

                    return;
                }

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reading index 0 of an inline item returns that item. Any other index there, or any index
        /// on an empty collection, throws ArgumentOutOfRangeException. The setter cannot add items
        /// either: setting on an empty collection throws.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (items != null)
                {
                    var list = items as List<T>;
                    if (list != null)
                    {
                        return list[index];
                    }

                    var array = items as T[];
                    if (array != null)
                    {
                        return array[index];
                    }
                    else if (index == 0)
                    {
                        return (T)items;
                    }
                }

                throw new ArgumentOutOfRangeException("index");
            }
            set
            {
                if (items != null)
                {
                    var list = items as List<T>;
                    if (list != null)
                    {
                        list[index] = value;
                        return;
                    }

                    var array = items as T[];
                    if (array != null)
                    {
                        array[index] = value;
                        return;
                    }
                    else if (index == 0)
                    {
                        // Only one item, so just replace and return; a null item goes into a
                        // one-element array, as in Add
                        items = value != null ? (object)value : new T[] { value };
                        return;
                    }
                }

                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Grows the layout one step at a time. An empty collection takes the item inline, or as a
        /// one-element array for null; a single item becomes a two-element array; a short array is
        /// extended by ArrayHelper.NullAdd; and an array of 4 or more becomes a List. For example,
        /// Add(a) then Add(b) leaves the field as new[] { a, b }.
        /// </summary>
        public void Add(T item)
        {
            if (items == null)
            {
                if (item != null)
                {
                    items = item;
                    return;
                }
                else 
                {
                    items = new T[] { item };
                    return;
                }
            }

            var list = items as List<T>;
            if (list != null)
            {
                // A List is appended in place, so any struct copy sharing this List sees the new
                // item too.
                list.Add(item);
                return;
            }

            var array = items as T[];
            if (array != null)
            {
                if (array.Length >= InitialCapacity)
                {
                    list = new List<T> (array);
                    list.Add(item);
                    items = list;
                }
                else
                {
                    items = ArrayHelper.NullAdd(array, item);
                }

                return;
            }

            // Reached only for the inline single item, which moves into an array ahead of the new
            // one.
            items = new[] { (T)items, item };
        }

        /// <summary>
        /// Creates a new copy of the list, with the appended item.
        /// </summary>
        public InlineValueCollection<T> NullAdd(T item)
        {
            // Follows the same steps as Add but puts the result into a new collection; this
            // collection's field is never reassigned.
            if (items == null)
            {
                if (item != null)
                {
                    return new InlineValueCollection<T>() { items = item };
                }
                else
                {
                    return new InlineValueCollection<T>() { items = new[] { item } };
                }
            }

            var list = items as List<T>;
            if (list != null)
            {
                // The List is copied before appending, so the original collection's List is left
                // untouched.
                list = new List<T>(list);
                list.Add(item);
                return new InlineValueCollection<T>() { items = list };
            }

            var array = items as T[];
            if (array != null)
            {
                if (array.Length >= InitialCapacity)
                {
                    list = new List<T>(array);
                    list.Add(item);
                    return new InlineValueCollection<T>() { items = list };
                }

                return new InlineValueCollection<T>() { items = ArrayHelper.NullAdd(array, item) };
            }

            return new InlineValueCollection<T>() { items = new[] { (T)items, item } };
        }

        /// <summary>
        /// Drops only the reference; an array or List shared with a struct copy keeps its items
        /// there.
        /// </summary>
        public void Clear()
        {
            items = null;
        }

        /// <summary>
        /// An empty collection returns false; the inline item is checked with the cached default
        /// comparer.
        /// </summary>
        public bool Contains(T item)
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    return list.Contains(item);
                }

                var array = items as T[];
                if (array != null)
                {
                    return Array.IndexOf(array, item) >= 0;
                }
                else
                {
                    return equalityComparer.Equals((T)items, item);
                }
            }
            return false;
        }

        /// <summary>
        /// An inline item fills one slot at arrayIndex, and an empty collection writes nothing.
        /// Destination bounds are checked by Array.Copy, List.CopyTo or the array store itself.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    list.CopyTo(array, arrayIndex);
                    return;
                }

                var itemsArray = items as T[];
                if (itemsArray != null)
                {
                    Array.Copy(itemsArray,0, array, arrayIndex, itemsArray.Length);
                    return;
                }
                else
                {
                    array[arrayIndex] = (T)items;
                    return;
                }
            }            
        }

        /// <summary>
        /// Derived from the layout: 0 for null, 1 for an inline item, and otherwise the array
        /// length or the list count.
        /// </summary>
        public int Count
        {
            get
            {
                if (items != null)
                {
                    var list = items as List<T>;
                    if (list != null)
                    {
                        return list.Count;
                    }

                    var array = items as T[];
                    if (array != null)
                    {
                        return array.Length;
                    }
                    else
                    {
                        return 1;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Reports false although Insert always throws; Add, Remove and the indexer setter do
        /// change the collection.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// An inline item equal to the argument empties the collection. ArrayHelper.NullRemove
        /// reports whether it removed the item, and its ref result is stored back into the field.
        /// </summary>
        public bool Remove(T item)
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    return list.Remove(item);
                }

                var array = items as T[];
                if (array != null)
                {
                    bool result = ArrayHelper.NullRemove(ref array, item);
                    items = array;
                    return result;
                }
                else
                {
                    if (equalityComparer.Equals((T)items, item))
                    {
                        items = null;
                        return true;
                    }
                }
            }            

            return false;
        }

        /// <summary>
        /// Adds one item at a time through Add, so the layout steps from inline to array to List as
        /// needed. The parameter shadows the field, and a null argument makes foreach throw
        /// NullReferenceException.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach(var item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// The single-item enumerator is a struct returned as IEnumerator&lt;T&gt;, so it is boxed
        /// once and its index changes persist between MoveNext calls.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (items != null)
            {
                var list = items as List<T>;
                if (list != null)
                {
                    return list.GetEnumerator();
                }

                var array = items as T[];
                if (array != null)
                {
                    return ((IEnumerable<T>)array).GetEnumerator();
                }
                else
                {
                    return new SingleItemEnumerator((T)items);
                }
            }

            return ((IEnumerable<T>)ArrayUtilities<T>.Empty).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Yields one item: index is -1 before the first MoveNext and 0 after it. MoveNext returns
        /// true only the first time, and Current throws InvalidOperationException before that.
        /// </summary>
        private struct SingleItemEnumerator : IEnumerator<T>
        {
            private T currentItem;

            /// <summary>
            /// Index of the item we're currently at.
            /// </summary>
            private int index;

            internal SingleItemEnumerator(T item)
            {
                currentItem = item;
                index = -1;
            }

            public T Current
            {
                get
                {
                    if (index!=0)
                    {
                        throw new System.InvalidOperationException();
                    }

                    return currentItem;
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
                if (index == -1)
                {
                    this.index = 0;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reset to before the first item
            /// </summary>
            public void Reset()
            {
                // Going back to -1 lets the next MoveNext yield the item again.
                index = -1;
            }
        }
    }

    /// <summary>
    /// Class form of SingleItemEnumerator with the same states: index -1 before the first MoveNext
    /// and 0 after it, with Current throwing while index is not 0.
    /// </summary>
    internal class NullEnumerator<T> : IEnumerator<T>
    {
        private T currentItem;

        /// <summary>
        /// Index of the item we're currently at.
        /// </summary>
        private int index;

        internal NullEnumerator(T item)
        {
            currentItem = item;
            index = -1;
        }

        public T Current
        {
            get
            {
                if (index != 0)
                {
                    throw new System.InvalidOperationException();
                }

                return currentItem;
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
            if (index == -1)
            {
                this.index = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset to before the first item
        /// </summary>
        public void Reset()
        {
            index = -1;
        }
    }
}
