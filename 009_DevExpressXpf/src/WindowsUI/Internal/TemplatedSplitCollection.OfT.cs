/*
 * Adds to the owner-aware templated collection a fixed number of SplitCollection views that
 * partition its containers. Each container reports its partition through GetItemCollectionIndex.
 * Every add, remove, replace, move or reset of the main collection is forwarded as the matching
 * Raise call on the affected partitions. Containers are tied to this splitter by
 * AssignItemSplitter. A partition change reported through OnCollectionIndexChanged moves a
 * container from one view to another, and the optional delegate supplies the index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public class TemplatedSplitCollection<TItem, TOwner> : TemplatedCollectionWithOwner<TItem, TOwner>, ICollectionSplitter  where TItem : class where TOwner : class {

		/// <summary>
		/// Fixed at construction, which creates one SplitCollection for each index from 0 to the
		/// count minus one.
		/// </summary>
		readonly int splitCollectionCount;
		readonly ReadOnlyCollection<SplitCollection<TItem>> splitCollections;
		Func<TItem, int> GetElementCollectionIndexDelegate;
		/// <summary>
		/// While true, OnCollectionIndexChanged does nothing. It is set only during the post-reset
		/// pass, after which every partition is rebuilt by Refresh.
		/// </summary>
		bool ignoreCollectionIndexChanged;

		public int SplitCollectionCount { get { return splitCollectionCount; } }
		public ReadOnlyCollection<SplitCollection<TItem>> SplitCollections { get { return splitCollections; } }

		public TemplatedSplitCollection(TOwner owner, int splitCollectionCount, Func<object, TItem> defaultContainerGenerator) : this(owner, splitCollectionCount, defaultContainerGenerator, null) { }

		public TemplatedSplitCollection(TOwner owner, int splitCollectionCount, Func<object, TItem> defaultContainerGenerator,
				Func<TItem, int> getElementCollectionIndexDelegate) : base(owner, defaultContainerGenerator) {
			this.GetElementCollectionIndexDelegate = getElementCollectionIndexDelegate;
			this.splitCollectionCount = splitCollectionCount;
			List<SplitCollection<TItem>> list = new List<SplitCollection<TItem>>();
			for(int i = 0; i < SplitCollectionCount; i++) {
				list.Add(new SplitCollection<TItem>(this, i));
			}
			this.splitCollections = new ReadOnlyCollection<SplitCollection<TItem>>(list);
		}

		/// <summary>
		/// The partition index is computed against this splitter. The add is raised at the
		/// container's position in the whole collection, and only then is the container tied to
		/// this splitter.
		/// </summary>
		protected override void OnItemAdded(TItem item) {
			base.OnItemAdded(item);
			int collectionIndex = item.GetItemCollectionIndex(this);
			this.SplitCollections[collectionIndex].RaiseAdd(IndexOf(item), item);
			item.AssignItemSplitter(this);
		}

		/// <summary>
		/// Reads the partition index before the splitter link is cleared, then raises the removal
		/// with index -1.
		/// </summary>
		protected override void OnItemRemoved(TItem item) {
			base.OnItemRemoved(item);
			int collectionIndex = item.GetItemCollectionIndex();
			item.AssignItemSplitter(null);
			this.SplitCollections[collectionIndex].RaiseRemove(-1, item);
		}

		/// <summary>
		/// When both containers fall in the same partition, one Replace is raised; otherwise the
		/// old one is removed from its partition and the new one added to its own, both at
		/// newStartingIndex.
		/// </summary>
		protected override void OnItemReplaced(int newStartingIndex, TItem newItem, TItem oldItem) {
			base.OnItemReplaced(newStartingIndex, newItem, oldItem);
			int newIndex = newItem.GetItemCollectionIndex(this);
			int oldIndex = oldItem.GetItemCollectionIndex();
			oldItem.AssignItemSplitter(null);
			newItem.AssignItemSplitter(this);
			if(newIndex == oldIndex)
				this.SplitCollections[newIndex].RaiseReplace(newStartingIndex, oldItem, newItem);
			else {
				this.SplitCollections[oldIndex].RaiseRemove(newStartingIndex, oldItem);
				this.SplitCollections[newIndex].RaiseAdd(newStartingIndex, newItem);
			}
		}

		protected override void OnItemMoved(int newStartingIndex, int oldStartingIndex, TItem newItem) {
			base.OnItemMoved(newStartingIndex, oldStartingIndex, newItem);
			int collectionIndex = newItem.GetItemCollectionIndex();
			this.SplitCollections[collectionIndex].RaiseMove(newStartingIndex, oldStartingIndex, newItem);
		}

		/// <summary>
		/// Every partition enters update mode and is emptied. Containers are then re-added at each
		/// partition's end with index-change handling suppressed. Finally each partition is
		/// refreshed and its update ended.
		/// </summary>
		protected override void OnCollectionReset() {
			this.SplitCollections.ForEach(x => {
				x.BeginUpdate();
				x.ClearSource();
			});
			ignoreCollectionIndexChanged = true;
			base.OnCollectionReset();
			ignoreCollectionIndexChanged = false;
			this.SplitCollections.ForEach(x => {
				x.Refresh();
				x.EndUpdate();
			});
		}

		protected override void OnItemReset(TItem item, bool isAdded) {
			base.OnItemReset(item, isAdded);
			if(isAdded) {
				int collectionIndex = item.GetItemCollectionIndex(this);
				SplitCollection<TItem> subCollection = this.SplitCollections[collectionIndex];
				item.AssignItemSplitter(this);
				subCollection.RaiseAdd(subCollection.Count, item);
			} else {
				item.AssignItemSplitter(null);
			}
		}

		/// <summary>
		/// Moves the item between partitions, using its position in the whole collection for both
		/// the remove and the add notification.
		/// </summary>
		public void OnCollectionIndexChanged(object item, int newIndex, int oldIndex) {
			if(ignoreCollectionIndexChanged)
				return;
			int index = this.IndexOf((TItem)item);
			this.SplitCollections[oldIndex].RaiseRemove(index, item);
			this.SplitCollections[newIndex].RaiseAdd(index, item);
		}

		/// <summary>
		/// Returns -1 when the item is null or no delegate was given.
		/// </summary>
		int ICollectionSplitter.CalculateActualItemCollectionIndex(object item) {
			if(item == null || GetElementCollectionIndexDelegate == null) {
				return -1;
			}
			TItem element = (TItem)item;
			return GetElementCollectionIndexDelegate.Invoke(element);
		}
	}
}
