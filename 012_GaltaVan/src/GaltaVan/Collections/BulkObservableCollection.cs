using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Observable collection that can take many changes at once and report them as one reset,
    /// so bound views rebuild once instead of once an item.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        private int suspendCount;
        private bool changedWhileSuspended;

        public BulkObservableCollection()
        {
        }

        public BulkObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public bool IsNotificationSuspended
        {
            get { return this.suspendCount > 0; }
        }

        public void SuspendNotifications()
        {
            this.suspendCount++;
        }

        /// <summary>
        /// Ends a SuspendNotifications; when the last one ends, a single reset is raised if the
        /// collection changed meanwhile (or always, when forceReset is set).
        /// </summary>
        public void ResumeNotifications(bool forceReset = false)
        {
            if (this.suspendCount > 0 && --this.suspendCount == 0)
            {
                bool changed = this.changedWhileSuspended || forceReset;
                this.changedWhileSuspended = false;
                if (changed)
                {
                    RaiseReset();
                }
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            AddRange(items, false);
        }

        /// <summary>
        /// Adds the items (after removing the present ones when clearFirst is set), raising one
        /// reset for the whole change.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool clearFirst)
        {
            SuspendNotifications();
            try
            {
                if (clearFirst)
                {
                    ClearItems();
                }
                if (items != null)
                {
                    foreach (T item in items)
                    {
                        InsertItem(this.Count, item);
                    }
                }
            }
            finally
            {
                ResumeNotifications();
            }
        }

        /// <summary>
        /// Replaces the contents with the items, raising one reset for the whole change.
        /// </summary>
        public void Update(IEnumerable<T> items)
        {
            AddRange(items, true);
        }

        /// <summary>
        /// Raises a reset for changes made inside the items, which the collection doesn't see.
        /// </summary>
        public void NotifyReset()
        {
            if (this.suspendCount > 0)
            {
                this.changedWhileSuspended = true;
                return;
            }
            RaiseReset();
        }

        public void RemoveRange(int index, int count)
        {
            SuspendNotifications();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    RemoveItem(index);
                }
            }
            finally
            {
                ResumeNotifications();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.suspendCount > 0)
            {
                this.changedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.suspendCount > 0)
            {
                this.changedWhileSuspended = true;
                return;
            }
            base.OnPropertyChanged(e);
        }

        private void RaiseReset()
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
