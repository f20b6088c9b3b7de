/*
 * Keeps the subset of a splitter's items whose GetItemCollectionIndex equals this collection's
 * index, in splitter order, and turns the splitter's change notifications into notifications with
 * local positions. A reset rebuilds the subset from the splitter unless it comes from Refresh. Add
 * and move positions are worked out by counting matching splitter items before the given splitter
 * index. Remove and replace positions are looked up in the local list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.WindowsUI.Internal;
namespace DevExpress.Xpf.WindowsUI.Internal {
    public class SplitCollection<TItem> : VirtualCollectionBase<TItem> where TItem : class {
        private readonly List<object> source;
        private readonly int collectionIndex;
        private readonly ICollectionSplitter splitter;
        /// <summary>
        /// Set only while Refresh runs, to make RaiseReset notify without rebuilding the list.
        /// </summary>
        private bool skipRegenerateCollection;
        public override int Count {
            get { return source.Count; }
        }
        public int CollectionIndex {
            get { return collectionIndex; }
        }
        public ICollectionSplitter Splitter {
            get { return splitter; }
        }
        public SplitCollection(ICollectionSplitter splitter, int collectionIndex) {
            this.source = new List<object>();
            this.splitter = splitter;
            this.collectionIndex = collectionIndex;            
        }
        /// <summary>
        /// Casts each stored object to TItem while enumerating.
        /// </summary>
        protected override IEnumerator<TItem> GetEnumerator() {
            foreach(TItem item in source)
                yield return item;
        }
        protected virtual void FillSource() {
            foreach(object item in Splitter) {
                if(CollectionIndex == item.GetItemCollectionIndex())
                    this.source.Add(item);                
            }
        }
        protected internal virtual void ClearSource() {
            source.Clear();
        }
        public override int IndexOf(object item) {
            return source.IndexOf(item);
        }
        protected override TItem GetItemByIndex(int index) {
            return (TItem)source[index];
        }
        public override bool Contains(object value) {
            return source.Contains(value);
        }
        /// <summary>
        /// Converts a splitter index to a local index. Example: splitter items with collection
        /// indexes [0, 1, 0, 0], this collection 0 and splitterIndex 3 give 2, because positions 0
        /// and 2 match.
        /// </summary>
        private int GetSplitItemIndex(int splitterIndex) {
            int index = 0;
            for(int i = 0; i < splitterIndex; i++) {
                if(Splitter[i].GetItemCollectionIndex() == CollectionIndex)
                    index ++;
            }
            return index;
        }
        protected internal void Refresh() {
            skipRegenerateCollection = true;
            RaiseReset();
            skipRegenerateCollection = false;
        }
        protected internal override void RaiseReset() {
            if(!skipRegenerateCollection) {                
                ClearSource();
                FillSource();
            }
            base.RaiseReset();
        }
        protected internal override void RaiseMove(int newStartingIndex, int oldStartingIndex, object newItem) {
            // The old position is looked up before any change; if the computed target equals it,
            // no event is raised.
            int oldIndex = source.IndexOf(newItem);
            int index = GetSplitItemIndex(newStartingIndex);
            if(index == oldIndex)
                return;
            source.RemoveAt(oldIndex);
            source.Insert(index, newItem);
            base.RaiseMove(index, oldIndex, newItem);
        }
        protected internal override void RaiseAdd(int newStartingIndex, object newItem) {
            int index;
            // An item at the splitter's last index is appended; other positions are found by
            // counting matching items before them.
            if(newStartingIndex == Splitter.Count - 1)
                index = Count;
            else
                index = GetSplitItemIndex(newStartingIndex);
            source.Insert(index, newItem);
            base.RaiseAdd(index, newItem);
        }
        protected internal override void RaiseRemove(int oldStartingIndex, object oldItem) {
            // The local index is taken before removal so that the event reports where the item
            // was.
            int index = source.IndexOf(oldItem);
            source.Remove(oldItem);
            base.RaiseRemove(index, oldItem);
        }
        protected internal override void RaiseReplace(int newStartingIndex, object oldItem, object newItem) {
            // Replacement happens in place, at the local position of the old item.
            int index = source.IndexOf(oldItem);
            source[index] = newItem;
            base.RaiseReplace(index, oldItem, newItem);
        }        
    }
}
