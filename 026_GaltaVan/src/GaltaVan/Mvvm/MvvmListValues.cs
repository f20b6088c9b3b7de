/*
 * Provides a read-only, lazily built IList whose items come from a subclass's CreateItems or
 * CreateItemsAsync, plus extensions that prefer the list's ExpectedCount over Count. Every read
 * (indexer, Contains, IndexOf, CopyTo, Count, enumeration) goes through InitItems, which returns
 * the cached array if it is still alive and otherwise builds one synchronously. Built arrays are
 * cached only through a WeakReference, so they can be collected and rebuilt later. InitItemsAsync
 * shares one in-flight creation task between concurrent callers. The invalid flag, set by
 * Invalidate, lets holders detect replacement through CheckValid or CheckCancelled.
 */
using GaltaVan.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaltaVan.Mvvm
{
    public static class MvvmListExtensions
    {
        /// <summary>
        /// For an MvvmList this asks ExpectedCount, which subclasses can override to answer without
        /// building the items; any other list gives false when null or empty.
        /// </summary>
        public static bool HasAnyItem(this IList list)
        {
            if (list is MvvmList mvvmList)
                return mvvmList.ExpectedCount > 0;

            return list != null && list.Count > 0;
        }

        public static int GetExpectedCount(this IList list)
        {
            if (list is MvvmList mvvmList)
                return mvvmList.ExpectedCount;

            return list == null ? 0 : list.Count;
        }
    }

    /// <summary>
    /// Every mutating member throws NotSupportedException, in line with IsReadOnly and IsFixedSize
    /// being true.
    /// </summary>
    public abstract class MvvmList : IList
    {
        /// <summary>
        /// Guards wrItems and createItemsTask; the public SyncRoot returns this instead, so outside
        /// locking on SyncRoot does not coordinate with it.
        /// </summary>
        private readonly object syncRoot = new object();

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            return Array.IndexOf(InitItems(), value) >= 0;
        }

        public int IndexOf(object value)
        {
            return Array.IndexOf(InitItems(), value);
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize { get { return true; } }

        public bool IsReadOnly { get { return true; } }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public object this[int index]
        {
            get { return this.InitItems()[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns the items and sets allAvailable to false when some could not be produced yet;
        /// InitItems treats a null return as empty.
        /// </summary>
        protected abstract object[] CreateItems(out bool allAvailable);

        /// <summary>
        /// The default async path runs the synchronous CreateItems and works only when it reports
        /// every item available, so subclasses whose CreateItems can report missing items must
        /// override this.
        /// </summary>
        protected virtual Task<object[]> CreateItemsAsync()
        {
            bool allAvailable;
            var items = CreateItems(out allAvailable);

            if (!allAvailable)
                throw new InvalidOperationException("If CreateItems may have unavailable items, then CreateItemsAsync must be implemented.");

            return Task.FromResult(items);
        }

        /// <summary>
        /// Creation task shared by concurrent InitItemsAsync callers; null when none is in flight.
        /// </summary>
        private Task<object[]> createItemsTask;
        private System.WeakReference wrItems;

        /// <summary>
        /// The fast path returns the cached array under the lock. Otherwise CreateItems runs
        /// outside the lock, so two threads may both build; the result is cached only when
        /// allAvailable is true and no other thread cached one meanwhile, yet this caller still
        /// returns its own array. An incomplete array is returned uncached, so the next access
        /// builds again.
        /// </summary>
        private object[] InitItems()
        {
            lock (this.syncRoot)
            {
                if (this.wrItems != null && this.wrItems.Target is object[] items)
                    return items;
            }

            var items2 = this.CreateItems(out bool allAvailable) ?? ArrayUtilities<object>.Empty;
            lock (this.syncRoot)
            {
                var items = wrItems != null ? wrItems.Target as object[] : null;
                if (allAvailable && items == null)
                    wrItems = new System.WeakReference(items2);
            } 

            return items2;
        }

        public async Task<object[]> GetItemsAsync()
        {
            var items = await InitItemsAsync();

            return items;
        }

        public object[] GetItems()
        {
            return InitItems();
        }

        /// <summary>
        /// Task.Yield returns control to InitItemsAsync before CreateItemsAsync starts, so a
        /// synchronous CreateItems never runs while syncRoot is held.
        /// </summary>
        private async Task<object[]> CreateItemsAsync2()
        {
            await Task.Yield();
            var items = await this.CreateItemsAsync();
            return items;
        }
        /// <summary>
        /// After the shared task completes, an array cached meanwhile wins over the task's result,
        /// so concurrent callers get the same instance; unlike InitItems, the async result is
        /// cached without an availability check.
        /// </summary>
        public async Task<object[]> InitItemsAsync()
        {
            Task<object[]> tsk = null;
            lock (this.syncRoot)
            {
                var items = this.wrItems != null ? this.wrItems.Target as object[] : null;
                if (items != null)
                    return items;
                if (this.createItemsTask == null)
                    createItemsTask = CreateItemsAsync2();

                tsk = createItemsTask;
            }

            try
            {
                // A task result of null is treated as an empty array.
                var items = await tsk ?? ArrayUtilities<object>.Empty;

                lock (this.syncRoot)
                {
                    var items2 = this.wrItems != null ? this.wrItems.Target as object[] : null;
                    if (items2 == null)
                    {
                        items2 = items;
                        wrItems = new System.WeakReference(items2);
                    }

                    return items2;
                }
            }
            finally
            {
                // Clears the shared task whether it succeeded or faulted, so a failure is not kept
                // and the next call retries; the identity check leaves alone a newer task started
                // by a later caller.
                lock (this.syncRoot)
                {
                    if (tsk == createItemsTask)
                        createItemsTask = null;
                }
            }
        }

        public void CopyTo(Array array, int index)
        {
            InitItems().CopyTo(array, index);
        }

        /// <summary>
        /// Copies into a typed array, which throws if an item is not a T.
        /// </summary>
        public async Task<T[]> GetItemsAsync<T>()
        {
            var items = await InitItemsAsync();
            var result = new T[items.Length];
            items.CopyTo(result, 0);

            return result;
        }

        private bool invalid;

        public bool IsInvalid
        {
            get { return this.invalid; }
        }

        public void CheckValid()
        {
            if (this.invalid)
                throw new InvalidOperationException("This selection has been replaced by a new selection.");
        }

        public void CheckCancelled()
        {
            if (this.invalid)
                throw new OperationCanceledException("This selection has been replaced by a new selection.");
        }

        protected internal void Invalidate()
        {
            this.invalid = true;
        }

        public virtual int ExpectedCount
        {
            get { return this.Count; }
        }

        public virtual int Count
        {
            get { return this.InitItems().Length; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// The array is fetched on the first MoveNext, and enumeration walks that array even if the
        /// weak cache is dropped meanwhile.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var item in InitItems())
                yield return item;
        }
    }
}
