/*
 * Wraps a HashSet and reports each real change through CollectionChanged. While an update is open,
 * a change only sets a flag instead. The outermost EndUpdate then turns any flagged changes into
 * one Reset event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A set that reports its changes through <see cref="CollectionChanged"/>. Between
    /// <see cref="BeginUpdate"/> and <see cref="EndUpdate"/> (which nest) changes are gathered and
    /// reported once, as a reset, when the outermost update ends.
    /// </summary>
    public class ObservableHashSet<T> : ICollection<T>, INotifyCollectionChanged
    {
        private readonly HashSet<T> items = new HashSet<T>();
        /// <summary>
        /// Depth of open BeginUpdate calls; changes are reported at once only when it is zero.
        /// </summary>
        private int updateCount;
        /// <summary>
        /// Cleared at the outermost EndUpdate even when notify is false, so changes dropped there
        /// are never reported later.
        /// </summary>
        private bool changedInUpdate;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void BeginUpdate()
        {
            this.updateCount++;
        }

        /// <summary>
        /// Ends one level of update; <paramref name="notify"/> says whether the outermost level reports
        /// the changes gathered in it.
        /// </summary>
        public void EndUpdate(bool notify)
        {
            this.updateCount--;
            // For example, BeginUpdate, BeginUpdate, Add, EndUpdate leaves the depth at 1 and
            // raises nothing; the next EndUpdate brings it to 0 and raises a single Reset.
            if (this.updateCount == 0 && this.changedInUpdate)
            {
                this.changedInUpdate = false;
                if (notify)
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void Add(T item)
        {
            // HashSet.Add returns false for an item already present, so duplicates raise no event.
            if (this.items.Add(item))
                this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public bool Remove(T item)
        {
            if (!this.items.Remove(item))
                return false;
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return true;
        }

        public void Clear()
        {
            // Clearing an empty set is not a change, so it neither raises Reset nor marks an open
            // update as changed.
            if (this.items.Count == 0)
                return;
            this.items.Clear();
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Every mutator funnels through here, so the update depth decides between immediate and
        /// deferred reporting.
        /// </summary>
        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.updateCount > 0)
                this.changedInUpdate = true;
            else
                this.CollectionChanged?.Invoke(this, e);
        }
    }
}
