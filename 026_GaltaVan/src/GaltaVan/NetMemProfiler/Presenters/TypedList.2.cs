/*
 * Gives a strongly typed IList<T> view over TypedListBase, which is constructed with typeof(T).
 * Every generic member forwards to the base's non-generic IList or ICollection implementation by
 * casting this to that interface, and values read back are cast to T.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed class TypedList<T> : TypedListBase, IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable
    {
        internal TypedList()
            : base(typeof(T))
        {
        }

        public int IndexOf(T item)
        {
            // The cast to IList selects the base's IndexOf(object); without it the call would bind
            // to this generic method and recurse forever.
            return ((IList)this).IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            ((IList)this).Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            ((IList)this).RemoveAt(index);
        }

        public T this[int index]
        {
            get { return (T)base[index]; }
            set { base[index] = value; }
        }

        public void Add(T item)
        {
            ((IList)this).Add(item);
        }

        public void Clear()
        {
            ((IList)this).Clear();
        }

        public bool Contains(T item)
        {
            return ((IList)this).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection)this).CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return ((IList)this).IsReadOnly; }
        }

        /// <summary>
        /// IList.Remove returns nothing, so Contains is checked first to report whether an item was
        /// removed; this scans the list twice when the item is present.
        /// </summary>
        public bool Remove(T item)
        {
            if (Contains(item))
            {
                ((IList)this).Remove(item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each element from the non-generic enumerator is cast to T as it is yielded, so a bad
        /// cast surfaces only while the caller is iterating.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (object item in (IEnumerable)this)
            {
                yield return (T)item;
            }
        }
    }
}
