/*
 * Turns any items source into an observable list of TItem containers, much as an ItemsControl
 * builds containers for its items. A source that already yields TItem values goes straight to the
 * base view. Any other source is kept as the mediate source. Each of its non-null items gets a
 * container: the item itself, an element built from a template, or one from a generator delegate.
 * The generated list then becomes the base source. Two dictionaries map items to containers and
 * back through weak references, with a count for items linked more than once. Changes in the
 * mediate source are replayed onto the generated list, and changes to that list drive styling and,
 * in subclasses, owner assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class TemplatedCollectionBase<TItem> : ObservableCollectionView<TItem>, ISupportItemTemplate where TItem : class {
		/// <summary>
		/// Pairs an item with its generated container through weak references, so the dictionaries
		/// do not keep either one alive.
		/// </summary>
		private class GeneratedContainerInfo {
			WeakReference itemRef;
			WeakReference containerRef;
			public object Item {
				get { return itemRef.Target; }
				set { itemRef = new WeakReference(value); }
			}
			public TItem Container {
				get { return (TItem)containerRef.Target; }
				set { containerRef = new WeakReference(value); }
			}
			/// <summary>
			/// Set to 1 on creation and raised by LinkItemToContainer when the same item is linked
			/// again; UnlinkItemFromContainer removes the item entry only when the count is 1 and
			/// otherwise decrements it.
			/// </summary>
			public int RefCount { get; set; }
			public GeneratedContainerInfo(object item, TItem container) {
				Item = item;
				Container = container;
				RefCount = 1;
			}
		}
		const string Error_ItemCannotBeNull = "Item cannot be null.";
		const string Error_InvalidItemType = "Invalid item type. Expected: {0}. Actual: {1}";
		/// <summary>
		/// Containers built from the mediate source; when generation is in use, this list is what
		/// the base view receives as its source.
		/// </summary>
		ObservableCollectionCore<TItem> generatedItems;
		/// <summary>
		/// Non-null only while the current source needed containers; a single object that is not
		/// enumerable is wrapped in a one-element list.
		/// </summary>
		IEnumerable mediateSource;
		Style itemStyle;
		StyleSelector itemStyleSelector;
		DataTemplate itemTemplate;
		DataTemplateSelector itemTemplateSelector;
		/// <summary>
		/// Keyed by source item. Together with the container-keyed map, it resolves non-TItem items
		/// in both directions; items that are their own containers never enter either map.
		/// </summary>
		IDictionary<object, GeneratedContainerInfo> containerFromItemDict;
		IDictionary<TItem, GeneratedContainerInfo> itemFromContainerDict;
		protected abstract object GetContainerForItemOverride(object item);
		protected DataTemplate ItemTemplate { get { return itemTemplate; } }
		protected DataTemplateSelector ItemTemplateSelector { get { return itemTemplateSelector; } }
		internal Style ItemStyle {
			get { return itemStyle; }
			set { SetPropertyHelper.Set(ref itemStyle, value, OnItemStyleChanged); }
		}
		internal StyleSelector ItemStyleSelector {
			get { return itemStyleSelector; }
			set { SetPropertyHelper.Set(ref itemStyleSelector, value, OnItemStyleSelectorChanged); }
		}
		DataTemplate ISupportItemTemplate.ItemTemplate {
			get { return itemTemplate; }
			set { SetPropertyHelper.Set(ref itemTemplate, value, OnItemTemplateChanged); }
		}
		DataTemplateSelector ISupportItemTemplate.ItemTemplateSelector {
			get { return itemTemplateSelector; }
			set { SetPropertyHelper.Set(ref itemTemplateSelector, value, OnItemTemplateSelectorChanged); }
		}
		/// <summary>
		/// Generation needs a mediate source; TemplatedCollection also needs a template, a template
		/// selector or a default generator.
		/// </summary>
		protected virtual bool CanGenerateItems { get { return mediateSource != null; } }
		public TemplatedCollectionBase() {
			generatedItems = new ObservableCollectionCore<TItem>();
			containerFromItemDict = new Dictionary<object, GeneratedContainerInfo>();
			itemFromContainerDict = new Dictionary<TItem, GeneratedContainerInfo>();
		}
		/// <summary>
		/// Without generation, the generated containers are cleaned up and the base view refreshes
		/// the plain source; otherwise the whole container list is rebuilt from the mediate source.
		/// </summary>
		public override void Refresh() {
			if(!CanGenerateItems) {
				ClearGeneratedItems();
				base.Refresh();
				return;
			}
			GenerateItems();
		}
		/// <summary>
		/// A TItem item counts as its own container and is returned only if this collection holds
		/// it; any other non-null item is resolved through the item map.
		/// </summary>
		public TItem ContainerFromItem(object item) {
			TItem finalContainer = null;
			if(IsItemItsOwnContainerOverride(item)) {
				TItem container = (TItem)item;
				if(Contains(container)) {
					finalContainer = container;
				}
			} else if(item != null) {
				GeneratedContainerInfo info;
				containerFromItemDict.TryGetValue(item, out info);
				finalContainer = info.With(x => x.Container);
			}
			return finalContainer;
		}
		/// <summary>
		/// Lookup order: null for a container not in the collection, then the item stored on the
		/// container by SetContainerItem, then the container map while generating, and otherwise
		/// the container stands for itself.
		/// </summary>
		public object ItemFromContainer(TItem container) {
			if(!Contains(container) || container == null)
				return null;
			object finalItem = container.GetContainerItem();
			if(finalItem != null)
				return finalItem;
			if(CanGenerateItems) {
				GeneratedContainerInfo info;
				itemFromContainerDict.TryGetValue(container, out info);
				finalItem = info.With(x => x.Item);
				return finalItem;
			}
			return container;
		}
		/// <summary>
		/// Recomputes one container's style. Only a style that this class set (tracked by the
		/// IsStyleSet flag) or an unset local Style may be replaced, so a Style assigned by other
		/// code stays. Example: an element with a foreign local Style has both flags false and is
		/// left unchanged. A null result clears only a style this class set.
		/// </summary>
		protected void ApplyContainerStyle(TItem container) {
			System.Windows.FrameworkElement element = container as System.Windows.FrameworkElement;
			if (element == null)
				return;
			object item = ItemFromContainer(container);
			Style finalContainerStyle = GetContainerStyleOverride(container, item);
			bool isOwnStyle = element.GetIsStyleSet();
			bool hasNoLocalStyleValue = element.ReadLocalValue(FrameworkElement.StyleProperty) == DependencyProperty.UnsetValue;
			if (finalContainerStyle == null && isOwnStyle) {
				element.ClearValue(FrameworkElement.StyleProperty);
				element.SetIsStyleSet(false);
			}
			if (finalContainerStyle != null && (hasNoLocalStyleValue || isOwnStyle)) {
				// A style whose TargetType is not assignable from the element's type throws
				// instead of being applied.
				if (!finalContainerStyle.TargetType.IsAssignableFrom(element.GetType()))
					throw new InvalidOperationException(string.Format("Style target type {0} mismatch with element type {1}", finalContainerStyle.TargetType, element.GetType()));
				element.Style = finalContainerStyle;
				element.SetIsStyleSet(true);
			}
		}
		/// <summary>
		/// Detaches from the previous mediate source first, so only the current one reports changes
		/// here.
		/// </summary>
		protected override void SetItemsSourceCore(object source) {
			(mediateSource as INotifyCollectionChanged).Do(x => CollectionChangedEventManager.RemoveListener(x, this));
			// A null source, or one that ConvertSource accepts as TItem values, needs no
			// containers and is passed straight to the base view.
			if(source == null || ConvertSource(source) != null) {
				mediateSource = null;
				ClearGeneratedItems();
				base.SetItemsSourceCore(source);
				return;
			}
			// The new source is subscribed through CollectionChangedEventManager, then containers
			// are generated and the generated list becomes the base source.
			mediateSource = source as IEnumerable ?? new List<object>() { source };
			(mediateSource as INotifyCollectionChanged).Do(x => CollectionChangedEventManager.AddListener(x, this));
			GenerateItems();
			base.SetItemsSourceCore(generatedItems);
		}
		/// <summary>
		/// Accepts an IEnumerable&lt;TItem&gt; as is or wraps a single TItem in a one-element list;
		/// anything else gives null, which SetItemsSourceCore reads as needing containers.
		/// </summary>
		protected override IEnumerable<TItem> ConvertSource(object source) {
			if(source == null) return null;
			IEnumerable<TItem> converted = source as IEnumerable<TItem> ?? (source is TItem ? new List<TItem>() { (TItem)source } : null);
			return converted;
		}
		protected virtual void OnItemTemplateChanged(DataTemplate oldValue, DataTemplate value) { }
		protected virtual void OnItemTemplateSelectorChanged(DataTemplateSelector oldValue, DataTemplateSelector value) { }
		/// <summary>
		/// Uses ItemStyleSelector when one is set, passing the item and the container, and
		/// otherwise falls back to ItemStyle.
		/// </summary>
		protected virtual Style GetContainerStyleOverride(TItem finalContainer, object item) {
			Func<StyleSelector, Style> fromItemStyleSelector = x => x.SelectStyle(item, finalContainer as DependencyObject);
			Func<Style> fromItemStyle = () => ItemStyle;
			return ItemStyleSelector.Return(fromItemStyleSelector, fromItemStyle);
		}
		/// <summary>
		/// A change to either the style or the style selector re-applies styling to every container
		/// currently in the collection.
		/// </summary>
		protected virtual void OnItemStyleChanged(Style oldValue, Style value) {
			UpdateContainersStyle();
		}
		protected virtual void OnItemStyleSelectorChanged(StyleSelector oldValue, StyleSelector value) {
			UpdateContainersStyle();
		}
		void UpdateContainersStyle() {
			foreach(TItem container in this)
				ApplyContainerStyle(container);
		}
		/// <summary>
		/// A container distinct from its item gets the item as DataContext; an item acting as its
		/// own container is left untouched.
		/// </summary>
		protected virtual void PrepareContainerForItemOverride(TItem container, object item) {
			if (container != item)
				(container as FrameworkElement).Do(x => x.DataContext = item);
		}
		protected virtual void ClearContainerForItemOverride(TItem container, object item) {
			if (container != item)
				(container as FrameworkElement).Do(x => x.DataContext = null);
		}
		protected virtual bool IsItemItsOwnContainerOverride(object item) {
			return item is TItem;
		}
		/// <summary>
		/// Handles changes to this collection of containers, not to the mediate source. The
		/// clearCollection flag runs the pre-reset pass over the current containers. Replace and
		/// Move use only the first element of each list.
		/// </summary>
		protected override void OnItemsChangedOverride(NotifyCollectionChangedEventArgs e, bool clearCollection) {
			if(clearCollection) {
				BeforeCollectionReset();
				return;
			}
			switch(e.Action) {
				case NotifyCollectionChangedAction.Add:
					foreach(object removedItem in e.NewItems)
						OnItemAdded((TItem)removedItem);
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach(object removedItem in e.OldItems)
						OnItemRemoved((TItem)removedItem);
					break;
				case NotifyCollectionChangedAction.Replace:
					OnItemReplaced(e.NewStartingIndex, (TItem)e.NewItems[0], (TItem)e.OldItems[0]);
					break;
				case NotifyCollectionChangedAction.Move:
					OnItemMoved(e.NewStartingIndex, e.OldStartingIndex, (TItem)e.NewItems[0]);
					break;
				case NotifyCollectionChangedAction.Reset:
					OnCollectionReset();
					break;
				default:
					break;
			}
		}
		protected virtual void OnItemReplaced(int newStartingIndex, TItem newItem, TItem oldItem) {
			ApplyContainerStyle(newItem);
		}
		protected virtual void OnItemRemoved(TItem item) {
		}
		protected virtual void OnItemAdded(TItem item) {
			ApplyContainerStyle(item);
		}
		/// <summary>
		/// The flag is false in the pass before a reset and true in the pass after it, so styles
		/// are applied only to containers that are present after the reset.
		/// </summary>
		protected virtual void OnItemReset(TItem item, bool isAdded) {
			if (isAdded)
				ApplyContainerStyle(item);
		}
		protected virtual void OnItemMoved(int newStartingIndex, int oldStartingIndex, TItem newItem) {
		}
		protected virtual void BeforeCollectionReset() {
			foreach (TItem item in this)
				OnItemReset(item, false);
		}
		protected virtual void OnCollectionReset() {
			foreach (TItem item in this)
				OnItemReset(item, true);
		}
		/// <summary>
		/// Base handling runs first; only events coming from the mediate source are mirrored onto
		/// the generated list.
		/// </summary>
		protected override void ReceiveWeakEventCore(object sender, NotifyCollectionChangedEventArgs eventArgs) {
			base.ReceiveWeakEventCore(sender, eventArgs);
			if(sender == mediateSource)
				OnMediateSourceChanged(eventArgs);
		}
		/// <summary>
		/// Add inserts at consecutive positions starting at NewStartingIndex. Remove skips nulls,
		/// which never received containers. Replace writes the new container into the slot, then
		/// unlinks the old item without removing anything from the list. Move shifts by the raw
		/// source indices. Reset regenerates the whole list.
		/// </summary>
		void OnMediateSourceChanged(NotifyCollectionChangedEventArgs e) {
			if(!CanGenerateItems)
				return;
			switch(e.Action) {
				case NotifyCollectionChangedAction.Add:
					int insertionIndex = e.NewStartingIndex;
					foreach (object newItem in e.NewItems) {
						InsertItem(insertionIndex, newItem, false);
						insertionIndex++;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach(object oldItem in e.OldItems)
						if (oldItem != null)
							RemoveItem(oldItem, true);
					break;
				case NotifyCollectionChangedAction.Replace:
					object oldElement = e.OldItems[0];
					object newElement = e.NewItems[0];
					InsertItem(e.NewStartingIndex, newElement, true);
					RemoveItem(oldElement, false);
					break;
				case NotifyCollectionChangedAction.Move:
					generatedItems.Move(e.OldStartingIndex, e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Reset:
					GenerateItems();
					break;
			}
		}
		/// <summary>
		/// A non-negative source index is first translated to a generated index. With useSet, the
		/// container overwrites that slot. Otherwise it is inserted there, or appended when the
		/// index is negative or not below Count.
		/// </summary>
		void InsertItem(int index, object item, bool useSet) {
			TItem container = CreateContainerForItem(item);
			if (index > -1)
				index = GetGeneratedIndex(index);
			bool canInsert = index < Count && index > -1;
			if (useSet)
				generatedItems[index] = container;
			else if (canInsert)
				generatedItems.Insert(index, container);
			else
				generatedItems.Add(container);
		}
		/// <summary>
		/// Counts the non-null items among the first sourceIndex source items. Example: for source
		/// [a, null, b] and sourceIndex 2, a is counted, null is skipped and the loop stops at b,
		/// giving 1.
		/// </summary>
		int GetGeneratedIndex(int sourceIndex) {
			int generatedIndex = 0;
			int i = 0;
			foreach (object sourceItem in mediateSource) {
				if (i++ >= sourceIndex)
					break;
				if (sourceItem != null)
					generatedIndex++;
			}
			return generatedIndex;
		}
		/// <summary>
		/// Unlinks the item and clears the container's DataContext. Passing false, as Replace does,
		/// keeps the list untouched because that slot already holds the new container.
		/// </summary>
		void RemoveItem(object item, bool removeFromSource) {
			TItem container = ContainerFromItem(item);
			UnlinkItemFromContainer(container, item);
			ClearContainerForItemOverride(container, item);
			if(removeFromSource) generatedItems.Remove(container);
		}
		/// <summary>
		/// Clears and refills between BeginUpdate and EndUpdate of the generated list; null source
		/// items are skipped and get no container.
		/// </summary>
		void GenerateItems() {
			if(!CanGenerateItems) {
				ClearGeneratedItems();
				return;
			}
			generatedItems.BeginUpdate();
			ClearGeneratedItems();
			foreach (var item in mediateSource) {
				if (item != null)
					generatedItems.Add(CreateContainerForItem(item));
			}
			generatedItems.EndUpdate();
		}
		/// <summary>
		/// Runs the pre-reset pass, detaches every container from its item, then empties the list
		/// and both maps.
		/// </summary>
		void ClearGeneratedItems() {
			BeforeCollectionReset();
			foreach(TItem container in generatedItems) {
				ClearContainerForItemOverride(container, ItemFromContainer(container));
				container.SetContainerItem(null);
			}
			generatedItems.Clear();
			containerFromItemDict.Clear();
			itemFromContainerDict.Clear();
		}
		/// <summary>
		/// Order matters: DataContext first, then linking, then styling, because
		/// ApplyContainerStyle reads the item back through ItemFromContainer. A result that is not
		/// a TItem throws, with a separate message for null.
		/// </summary>
		TItem CreateContainerForItem(object item) {
			object container = null;
			if(IsItemItsOwnContainerOverride(item)) {
				container = item;
			} else {
				container = GetContainerForItemOverride(item);
			}
			TItem finalContainer = container as TItem;
			if(finalContainer != null) {
				PrepareContainerForItemOverride(finalContainer, item);
				LinkItemToContainer(finalContainer, item);
				ApplyContainerStyle(finalContainer);
				return finalContainer;
			}
			if(container == null)
				throw new InvalidOperationException(Error_ItemCannotBeNull);
			throw new InvalidOperationException(string.Format(Error_InvalidItemType, typeof(TItem).Name, container.GetType().Name));
		}
		/// <summary>
		/// Every container stores its item; only separately generated containers enter the maps.
		/// When an item is linked again, the entry keeps its first container and only RefCount
		/// grows.
		/// </summary>
		void LinkItemToContainer(TItem container, object item) {
			container.SetContainerItem(item);
			if(IsItemItsOwnContainerOverride(item) || container == item)
				return;
			GeneratedContainerInfo info;
			containerFromItemDict.TryGetValue(item, out info);
			if(info != null) {
				info.RefCount++;
				return;
			}
			info = new GeneratedContainerInfo(item, container);
			containerFromItemDict.Add(item, info);
			itemFromContainerDict.Add(container, info);
		}
		/// <summary>
		/// Finds the entry by container first, then by item. The container-map entry is removed at
		/// once, while the item entry stays until its last link goes.
		/// </summary>
		void UnlinkItemFromContainer(TItem container, object item) {
			if(IsItemItsOwnContainerOverride(item) || container == item) {
				container.SetContainerItem(null);
				return;
			}
			GeneratedContainerInfo info = null;
			if (container != null)
				itemFromContainerDict.TryGetValue(container, out info);
			if (info == null && item != null)
				containerFromItemDict.TryGetValue(item, out info);
			if (info == null)
				return;
			info.Container.SetContainerItem(null);
			itemFromContainerDict.Remove(info.Container);
			if(info.RefCount == 1) {
				containerFromItemDict.Remove(info.Item);
			} else {
				info.RefCount--;
			}
		}
	}

	/// <summary>
	/// Adds template-based container creation; changing the template or the template selector runs
	/// a full Refresh.
	/// </summary>
	public class TemplatedCollection<TItem> : TemplatedCollectionBase<TItem> where TItem : class {
		protected override bool CanGenerateItems { 
			get { return base.CanGenerateItems && (ItemTemplate != null || ItemTemplateSelector != null || defaultItemContainerGenerator != null); } 
		}
		Func<object, TItem> defaultItemContainerGenerator;
		public TemplatedCollection(Func<object, TItem> defaultItemContainerGenerator) {
			this.defaultItemContainerGenerator = defaultItemContainerGenerator;
		}
		/// <summary>
		/// An element built from a template wins; the default generator runs only when no template
		/// applies, and the result may still be null.
		/// </summary>
		protected override object GetContainerForItemOverride(object item) {
			object res = CreateContainerFromTemplate(item);
			if (res == null && defaultItemContainerGenerator != null) {
				res = defaultItemContainerGenerator(item);
			}
			return res;
		}
		/// <summary>
		/// Applies the template to a presenter, takes its root element as the container and records
		/// the presenter on it through SetItemContainer.
		/// </summary>
		protected object CreateContainerFromTemplate(object item) {
			DataTemplate template = GetItemTemplateOverride(item);
			object container = null;
			if (template != null) {
				TemplatedCollectionItemPresenter presenter = new TemplatedCollectionItemPresenter(template, item);
				presenter.ApplyTemplate();
				container = presenter.RootElement;
				container.SetItemContainer(presenter);
			}
			return container;
		}
		/// <summary>
		/// Asks ItemTemplateSelector first, with a null container argument, and falls back to
		/// ItemTemplate.
		/// </summary>
		protected virtual DataTemplate GetItemTemplateOverride(object item) {
			Func<DataTemplateSelector, DataTemplate> fromItemTemplateSelector = x => x.SelectTemplate(item, null);
			Func<DataTemplate> fromItemTemplate = () => ItemTemplate;
			return ItemTemplateSelector.Return(fromItemTemplateSelector, fromItemTemplate);
		}
		protected override void OnItemTemplateChanged(DataTemplate oldValue, DataTemplate value) {
			Refresh();
		}
		protected override void OnItemTemplateSelectorChanged(DataTemplateSelector oldValue, DataTemplateSelector value) {
			Refresh();
		}
	}

	/// <summary>
	/// Keeps the owner through a weak reference, so Owner returns null once the owner has been
	/// collected.
	/// </summary>
	public class TemplatedCollectionWithOwner<TItem, TOwner> : TemplatedCollection<TItem> where TItem : class where TOwner : class {
		readonly WeakReference owner;
		TOwner Owner { get { return (TOwner)owner.Target; } }

		public TemplatedCollectionWithOwner(TOwner owner, Func<object, TItem> defaultItemContainerGenerator) : base (defaultItemContainerGenerator) {
			this.owner = new WeakReference(owner);
		}
		/// <summary>
		/// When no explicit template exists, looks for an implicit template keyed by the item's
		/// runtime type in the resources of a FrameworkElement owner.
		/// </summary>
		protected override DataTemplate GetItemTemplateOverride(object item) {
			DataTemplate template = base.GetItemTemplateOverride(item);
			if(template == null && item != null && Owner is FrameworkElement) {
				var owner = Owner as FrameworkElement;
				DataTemplateKey key = new DataTemplateKey(item.GetType());
				template = FindResourceByKeyFromOwner(owner, key);
			}
			return template;
		}

		/// <summary>
		/// If the lookup fails while the owner is neither loaded nor parented, the search continues
		/// from GetOwner's result, recursing until a resource is found or no owner remains. A
		/// resource that is not a DataTemplate gives null.
		/// </summary>
		static DataTemplate FindResourceByKeyFromOwner(FrameworkElement owner, object key) {
			if(owner == null) {
				return null;
			}
			object template = owner.TryFindResource(key);
			if(template == null && !owner.IsLoaded && owner.Parent == null) {
				owner = owner.GetOwner<FrameworkElement>();
				template = FindResourceByKeyFromOwner(owner, key);
			}
			return template as DataTemplate;
		}
		/// <summary>
		/// Containers that enter the collection receive the current Owner, and those that leave get
		/// null; this applies only to containers that implement ISupportOwner&lt;TOwner&gt;.
		/// </summary>
		protected override void OnItemAdded(TItem item) {
			base.OnItemAdded(item);
			AssignOwner(item, Owner);
		}
		protected override void OnItemRemoved(TItem item) {
			base.OnItemRemoved(item);
			AssignOwner(item, null);
		}
		protected override void OnItemReplaced(int newStartingIndex, TItem newItem, TItem oldItem) {
			base.OnItemReplaced(newStartingIndex, newItem, oldItem);
			AssignOwner(oldItem, null);
			AssignOwner(newItem, Owner);
		}
		protected override void OnItemReset(TItem item, bool isAdded) {
			base.OnItemReset(item, isAdded);
			AssignOwner(item, isAdded ? Owner : null);
		}
		static void AssignOwner(TItem item, TOwner owner) {
			(item as ISupportOwner<TOwner>).Do(x => x.Owner = owner);
		}
	}
}
