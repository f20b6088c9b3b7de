/*
 * Presents a list of reference-type items that either owns a private mutable list or mirrors an
 * external items source, and reports every change through CollectionChanged and PropertyChanged.
 * Mutating members work only in the owned-list mode; once a non-null source is set they throw, and
 * reads go to the source instead. Each change bumps a revision counter, gives derived classes a
 * hook, raises "Item[]" and, when the size can change, "Count", and then fires CollectionChanged.
 * Changes in an observable source arrive through a weak CollectionChangedEventManager subscription
 * and are forwarded the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Specialized;
using System.Collections;
namespace DevExpress.Xpf.WindowsUI.Internal {
    public abstract class ObservableCollectionView<T> : BindableBase, IList<T>, IList, ISupportItemsSource, ISupportRevision, INotifyCollectionChanged, IWeakEventListener
        where T: class {
        const string Error_CannotUseItemsSource = "Cannot use ItemsSource. Collection has items.";
        const string Error_ItemsSourceIsUsed = "Collection cannot be modified because ItemsSource is used.";
        IList<T> innerItems;
        IEnumerable<T> itemsSource;
        bool isUsingItemsSource;
        long revision;
        /// <summary>
        /// Exposed only through ISupportRevision; the value changes on every mutation, reset or
        /// forwarded source change.
        /// </summary>
        long ISupportRevision.Revision {
            get {
                return revision;
            }
        }
        /// <summary>
        /// Picks the backing sequence for all reads: the owned list until a source is in use, then
        /// the converted source.
        /// </summary>
        IEnumerable<T> ActualItems {
            get {
                if(!isUsingItemsSource)
                    return innerItems;
                return itemsSource;
            }
        }
        public ObservableCollectionView() {
            this.innerItems = new List<T>();
        }
        /// <summary>
        /// Starts in owned-list mode with an empty list and then attaches the source, so the
        /// non-empty check in SetItemsSource cannot fail here.
        /// </summary>
        public ObservableCollectionView(IEnumerable<T> itemsSource)
            : this() {
            ((ISupportItemsSource)this).SetItemsSource(itemsSource);
        }
        /// <summary>
        /// Sends a Reset and a Count notification without touching any items.
        /// </summary>
        public virtual void Refresh() {
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            RaiseCollectionChanged(eventArgs, true);
        }
        /// <summary>
        /// Wraps to zero on reaching long.MaxValue, so the checked addition never overflows:
        /// MaxValue - 1 plus 1 gives MaxValue, which is replaced by 0 before the next call.
        /// </summary>
        protected void IncrementRevision() {
            this.revision = checked(this.revision + 1);
            if(this.revision == long.MaxValue)
                this.revision = 0;
        }
        void ISupportItemsSource.SetItemsSource(object source) {
            // A source may replace an earlier source or an empty owned list, but never owned
            // items; passing null is always allowed and returns to owned-list mode.
            if(!isUsingItemsSource && innerItems.Count() > 0 && source != null)
                throw new InvalidOperationException(Error_CannotUseItemsSource);
            IncrementRevision();
            SetItemsSourceCore(source);
        }
        /// <summary>
        /// Detaches from the old source first, so no change from it is forwarded after the switch.
        /// Derived classes then get the clear hook, and the new source is converted and watched.
        /// The mode flag comes from the converted result, so a source that converts to null leaves
        /// the view in owned-list mode.
        /// </summary>
        protected virtual void SetItemsSourceCore(object source) {
            MayBe.Do(this.itemsSource as INotifyCollectionChanged, x => CollectionChangedEventManager.RemoveListener(x, this));
            OnItemsChangedOverride(null, true);
            this.itemsSource = ConvertSource(source);
            MayBe.Do(this.itemsSource as INotifyCollectionChanged, x => CollectionChangedEventManager.AddListener(x, this));
            this.isUsingItemsSource = this.itemsSource != null;
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), true);
        }
        /// <summary>
        /// A generic sequence is used as it is; a non-generic one is filtered lazily with OfType,
        /// dropping elements that are not T; a lone T becomes a one-element list; anything else
        /// yields null.
        /// </summary>
        protected virtual IEnumerable<T> ConvertSource(object source) {
            if(source == null)
                return null;
            IEnumerable<T> result = null;
            if(source is IEnumerable<T>)
                result = (IEnumerable<T>)source;
            else
                result = (source as IEnumerable).With(x => x.OfType<T>());
            if(result != null)
                return result;
            if(!(source is T))
                return null;
            result = new List<T>();
            ((List<T>)result).Add((T)source);
            return result;
        }
        #region IList<T>
        public T this[int index] {
            get {
                // ElementAt indexes directly when the backing sequence is an IList<T>; otherwise
                // it walks the sequence.
                return ActualItems.ElementAt(index);
            }
            set {
                SetItem(index, value);
            }
        }
        public int IndexOf(T item) {
            // A list source uses its own IndexOf; the fallback loop below matches by reference
            // only.
            var list = ActualItems as IList<T>;
            if(list != null)
                return list.IndexOf(item);
            int index = 0;
            foreach(var element in ActualItems) {
                if(object.ReferenceEquals(item, element))
                    return index;
                index++;
            }
            return -1;
        }
        public void Add(T item) {
            // Appends by inserting at the current Count, so the Add event reports the last index.
            InsertItem(this.Count, item);
        }
        public void Insert(int index, T item) {
            InsertItem(index, item);
        }
        public void RemoveAt(int index) {
            RemoveItem(index);
        }
        public bool Remove(T item) {
            int index = IndexOf(item);
            if(index < 0)
                return false;
            RemoveItem(index);
            return true;
        }
        public void Move(int oldIndex, int newIndex) {
            MoveItem(oldIndex, newIndex);
        }
        public void Clear() {
            ClearItems();
        }
        #endregion
        #region ICollection<T>
        public bool Contains(T item) {
            return ActualItems.Contains(item);
        }
        /// <summary>
        /// Falls back to element-by-element copying when the source is not an ICollection&lt;T&gt;;
        /// no bounds check is done first.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) {
            if(array == null)
                throw new ArgumentNullException("array");
            var list = ActualItems as ICollection<T>;
            if(list != null)
                list.CopyTo(array, arrayIndex);
            else {
                foreach(var element in ActualItems) {
                    array[arrayIndex++] = element;
                }
            }
        }
        public int Count {
            get {
                // Enumerable.Count reads ICollection counts directly and enumerates any other
                // sequence.
                return ActualItems.Count();
            }
        }
        public bool IsReadOnly {
            get {
                return false;
            }
        }
        #endregion
        #region IEnumerable<T>
        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return ActualItems.GetEnumerator();
        }
        #endregion
        #region IEnumerable
        IEnumerator IEnumerable.GetEnumerator() {
            return ActualItems.GetEnumerator();
        }
        #endregion
        #region Protected members
        /// <summary>
        /// Example: [a, b, c] with Move(0, 2) becomes [b, c] and then [b, c, a], and the event
        /// reports a moving from 0 to 2. Count is not raised because the size is unchanged.
        /// </summary>
        protected virtual void MoveItem(int oldIndex, int newIndex) {
            CheckIsUsingInnerItems();
            var item = this[oldIndex];
            innerItems.RemoveAt(oldIndex);
            innerItems.Insert(newIndex, item);
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
            RaiseCollectionChanged(eventArgs, false);
        }
        protected virtual void RemoveItem(int index) {
            CheckIsUsingInnerItems();
            var item = innerItems[index];
            innerItems.RemoveAt(index);
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
            RaiseCollectionChanged(eventArgs, true);
        }
        /// <summary>
        /// Passing index equal to Count appends; the List&lt;T&gt; rejects larger indexes before
        /// any notification.
        /// </summary>
        protected virtual void InsertItem(int index, T item) {
            CheckIsUsingInnerItems();
            innerItems.Insert(index, item);
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
            RaiseCollectionChanged(eventArgs, true);
        }
        /// <summary>
        /// Replace keeps the size, so only "Item[]" and CollectionChanged are raised.
        /// </summary>
        protected virtual void SetItem(int index, T item) {
            CheckIsUsingInnerItems();
            var oldItem = innerItems[index];
            innerItems[index] = item;
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index);
            RaiseCollectionChanged(eventArgs, false);
        }
        protected virtual void ClearItems() {
            CheckIsUsingInnerItems();
            // The clear hook runs while the items are still present, before the list is emptied
            // and the Reset is sent.
            OnItemsChangedOverride(null, true);
            innerItems.Clear();
            IncrementRevision();
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            RaiseCollectionChanged(eventArgs, true);
        }
        /// <summary>
        /// Called with (null, true) before the contents are cleared or the source is swapped, and
        /// with the change arguments and false before every notification.
        /// </summary>
        protected virtual void OnItemsChangedOverride(NotifyCollectionChangedEventArgs e, bool clearCollection) {
        }
        #endregion
        #region Private members
        void CheckIsUsingInnerItems() {
            if(this.isUsingItemsSource)
                throw new InvalidOperationException(Error_ItemsSourceIsUsed);
        }
        /// <summary>
        /// The derived hook runs first, then "Item[]" (the name WPF uses for indexer bindings),
        /// then "Count" if requested, and CollectionChanged last.
        /// </summary>
        void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args, bool raiseCountChanged) {
            OnItemsChangedOverride(args, false);
            RaisePropertyChanged("Item[]");
            if(raiseCountChanged)
                RaisePropertyChanged("Count");
            MayBe.Do(CollectionChanged, x => x.Invoke(this, args));
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion
        #region IList
        bool IList.IsFixedSize {
            get {
                return false;
            }
        }
        bool ICollection.IsSynchronized {
            get {
                return true;
            }
        }
        object ICollection.SyncRoot {
            get {
                return null;
            }
        }
        /// <summary>
        /// Returns the Count taken before the add, which is the new item's index; the cast throws
        /// for non-null values that are not T.
        /// </summary>
        int IList.Add(object value) {
            int index = this.Count;
            Add((T)value);
            return index;
        }
        bool IList.Contains(object value) {
            return Contains((T)value);
        }
        int IList.IndexOf(object value) {
            return IndexOf((T)value);
        }
        void IList.Insert(int index, object value) {
            Insert(index, (T)value);
        }
        void IList.Remove(object value) {
            Remove((T)value);
        }
        object IList.this[int index] {
            get {
                return this[index];
            }
            set {
                this[index] = (T)value;
            }
        }
        /// <summary>
        /// Copies one element at a time with Array.SetValue, so the array type must accept T
        /// values.
        /// </summary>
        void ICollection.CopyTo(Array array, int index) {
            if(array == null)
                throw new ArgumentNullException("array");
            foreach(var element in ActualItems) {
                array.SetValue(element, index++);
            }
        }
        #endregion
        #region IWeakEventListener
        /// <summary>
        /// Only CollectionChangedEventManager deliveries are handled; any other manager gets false.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
            if(managerType != typeof(CollectionChangedEventManager))
                return false;
            var eventArgs = (NotifyCollectionChangedEventArgs)e;
            ReceiveWeakEventCore(sender, eventArgs);
            return true;
        }
        protected virtual void ReceiveWeakEventCore(object sender, NotifyCollectionChangedEventArgs eventArgs) {
            if(eventArgs == null)
                return;
            // Events are forwarded only from the current source; Count is raised for every action
            // except Replace and Move.
            if(sender == this.itemsSource) {
                IncrementRevision();
                RaiseCollectionChanged(eventArgs, eventArgs.Action != NotifyCollectionChangedAction.Replace && eventArgs.Action != NotifyCollectionChangedAction.Move);
            }
        }
        #endregion
    }
}
