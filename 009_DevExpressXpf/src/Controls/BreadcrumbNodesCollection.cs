/*
 * A lazy, read-only list of child nodes that mirrors a source list. Any read through Count, the
 * indexer or enumeration first builds the nodes from ChildSelector. The same read hooks
 * IBindingList.ListChanged on the list extracted from those items. Afterwards, list changes are
 * applied to the node list by index and re-raised as INotifyCollectionChanged events. Each change
 * that can alter the count also makes the parent recompute HasChildNodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Controls.Internal;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbNodesCollection : IReadOnlyList<BreadcrumbNode>, System.Collections.Specialized.INotifyCollectionChanged {
		private System.Func<IEnumerable<object>> ChildSelector { get; }
		private Func<object, BreadcrumbNode> NodesFactory { get; }
		private BreadcrumbNode Parent { get; }
		private IBindingList ChildrenList { get; set; }
		private List<BreadcrumbNode> ChildNodesCollection { get; set; }
		public bool IsChildNodesCreated { get; private set; }
		/// <summary>
		/// Property-descriptor changes alter the list's schema, not its items, so they produce no
		/// node changes.
		/// </summary>
		private static ListChangedType[] IgnoredChangedTypes = new ListChangedType[] { ListChangedType.PropertyDescriptorAdded, ListChangedType.PropertyDescriptorDeleted, ListChangedType.PropertyDescriptorChanged };
		internal BreadcrumbNodesCollection(BreadcrumbNode parent, System.Func<IEnumerable<object>> childSelector, Func<object, BreadcrumbNode> nodesFactory) {
			Parent = parent;
			ChildSelector = childSelector;
			NodesFactory = nodesFactory;
			ChildNodesCollection = new List<BreadcrumbNode>();
		}
		/// <summary>
		/// Runs at most once per collection instance. IsChildNodesCreated must be set before the
		/// parent is notified. The parent's HasChildNodes check enumerates this collection, and
		/// that read re-enters here, so it must return early.
		/// </summary>
		private void CreateChildNodes() {
			if(IsChildNodesCreated)
				return;
			IEnumerable<object> items = ChildSelector();
			ChildNodesCollection.AddRange(items.Select(NodesFactory));
			// Index-based mirroring below relies on ChildNodesCollection holding nodes in the same
			// order as this list.
			ChildrenList = BreadcrumbDataController.ExtractListSource(items);
			ChildrenList.ListChanged += OnChildrenListChanged;
			IsChildNodesCreated = true;
			UpdateParentCollectionProperty();
		}
		/// <summary>
		/// Called by the owning node before it swaps in a new collection.
		/// </summary>
		internal void DetachFromChildrenList() {
			if(ChildrenList != null)
				ChildrenList.ListChanged -= OnChildrenListChanged;
		}
		private void UpdateParentCollectionProperty() {
			Parent?.UpdateProperty(BreadcrumbDataController.UpdateNodeProperty.HasChildren);
		}

		public int Count { get { return GetFromChildNodes(() => ChildNodesCollection.Count); } }
		public BreadcrumbNode this[int index] { get { return GetFromChildNodes(() => ChildNodesCollection[index]); } }
		/// <summary>
		/// The enumerator is obtained only after creation, so a first enumeration already sees the
		/// built nodes.
		/// </summary>
		public IEnumerator<BreadcrumbNode> GetEnumerator() { return GetFromChildNodes(ChildNodesCollection.GetEnumerator); }
		IEnumerator IEnumerable.GetEnumerator() { return GetFromChildNodes(ChildNodesCollection.GetEnumerator); }
		T GetFromChildNodes<T>(Func<T> getFunc) {
			CreateChildNodes();
			return getFunc();
		}
		private void OnChildrenListChanged(object sender, ListChangedEventArgs e) {
			// These three types also fall through the switch's default case.
			if(IgnoredChangedTypes.Contains(e.ListChangedType))
				return;
			switch(e.ListChangedType) {
				case ListChangedType.Reset: {
					// Reset clears nodes; the collection stays marked created, so nodes are
					// rebuilt from the source list.
					ChildNodesCollection.Clear();
					ChildNodesCollection.AddRange(ChildrenList.Cast<object>().Select(NodesFactory));
					// The count may have changed, so the parent recomputes HasChildNodes.
					UpdateParentCollectionProperty();
					RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
					break;
				}
				case ListChangedType.ItemAdded: {
					// The new item is read from the source list at NewIndex. For example,
					// inserting x into [a,b] at 1 reports NewIndex 1 and yields nodes [A,X,B].
					var node = NodesFactory(ChildrenList[e.NewIndex]);
					ChildNodesCollection.Insert(e.NewIndex, node);
					UpdateParentCollectionProperty();
					RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, node, e.NewIndex));
					break;
				}
				case ListChangedType.ItemDeleted: {
					// For ItemDeleted, ListChangedEventArgs reports the removed position in
					// NewIndex. The node is captured before removal so the Remove event can carry
					// it.
					var addedNode = ChildNodesCollection[e.NewIndex];
					ChildNodesCollection.RemoveAt(e.NewIndex);
					UpdateParentCollectionProperty();
					RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, addedNode, e.NewIndex));
					break;
				}
				case ListChangedType.ItemMoved: {
					// A move keeps the count the same, so the parent is not notified.
					var node = ChildNodesCollection[e.OldIndex];
					ChildNodesCollection.RemoveAt(e.OldIndex);
					ChildNodesCollection.Insert(e.NewIndex, node);
					RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Move, node, e.NewIndex, e.OldIndex));
					break;
				}
				case ListChangedType.ItemChanged: {
					// The changed item gets a freshly created node rather than an update, so the
					// old node and its materialized subtree are discarded.
					var newNode = NodesFactory(ChildrenList[e.NewIndex]);
					var oldNode = ChildNodesCollection[e.NewIndex];
					ChildNodesCollection.RemoveAt(e.NewIndex);
					ChildNodesCollection.Insert(e.NewIndex, newNode);
					RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, newNode, oldNode, e.NewIndex));
					break;
				}
				default: break;
			}
		}
		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
		private void RaiseCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
			CollectionChanged?.Invoke(this, args);
		}
	}
}
