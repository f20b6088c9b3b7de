/*
 * Gives a ReadOnlyBindingList created for typeof(T) a strongly typed IList<T> face. Each typed
 * member calls the non-generic IList or ICollection implementation and casts results back to T. So
 * whether an insert, add or remove succeeds is decided by the base list's own IList behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Util;

namespace ProfilerUi
{
    /// <summary>
    /// A strongly typed list on top of a read-only binding list.
    /// </summary>
    /// <typeparam name="T">The type of element in the list.</typeparam>
    internal sealed class TypedList<T> : ReadOnlyBindingList, IList<T>
    {
        internal TypedList()
            : base(typeof(T))
        {
        }

        public Int32 IndexOf(T item)
        {
            // Value-type items are boxed before the non-generic lookup.
            return ((IList)this).IndexOf((Object)item);
        }

        public void Insert(Int32 index, T item)
        {
            ((IList)this).Insert(index, (Object)item);
        }

        public void RemoveAt(Int32 index)
        {
            ((IList)this).RemoveAt(index);
        }

        public new T this[Int32 index]
        {
            get
            {
                // The cast throws if the stored element is not a T.
                return (T)base[index];
            }
            set
            {
                base[index] = value;
            }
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

        public void CopyTo(T[] array, Int32 arrayIndex)
        {
            ((ICollection)this).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Hides the base member and reports the non-generic IList value.
        /// </summary>
        public new bool IsReadOnly
        {
            get
            {
                return ((IList)this).IsReadOnly;
            }
        }

        public bool Remove(T item)
        {
            // The non-generic Remove returns nothing, so a Contains check supplies the bool
            // result; a missing item returns false and leaves the list unchanged.
            if (Contains(item))
            {
                ((IList)this).Remove(item);
                return true;
            }
            return false;
        }

        public new IEnumerator<T> GetEnumerator()
        {
            // Each element is cast to T as it is enumerated; because this is a new member, callers
            // that hold the list as its base type get the base enumerator instead.
            foreach (T obj in (IEnumerable)this)
            {
                yield return obj;
            }
        }

    }
}
