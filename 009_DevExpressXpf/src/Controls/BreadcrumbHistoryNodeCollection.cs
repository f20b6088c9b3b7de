/*
 * Most-recent-first history of breadcrumb paths with no duplicate paths. The entries live in a
 * private ObservableCollection, and its change notifications are re-raised with this wrapper as
 * the sender. Callers outside the assembly can only enumerate and observe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Xpf.Controls.Internal;

namespace DevExpress.Xpf.Controls {
	public class BreadcrumbHistoryNodeCollection : IEnumerable<BreadcrumbHistoryNode>, System.Collections.Specialized.INotifyCollectionChanged {
		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
		ObservableCollection<BreadcrumbHistoryNode> History { get; }
		public BreadcrumbHistoryNodeCollection() {
			History = new ObservableCollection<BreadcrumbHistoryNode>();
			History.CollectionChanged += OnHistoryChanged;
		}
		/// <summary>
		/// Passes the inner collection's event args through unchanged, so indexes in them match
		/// this wrapper's enumeration order.
		/// </summary>
		private void OnHistoryChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			CollectionChanged?.Invoke(this, e);
		}
		/// <summary>
		/// A path already present is moved to the front and its existing node is kept; the new node
		/// is dropped. For example, with [A,B,C], adding a node whose path matches C runs Move(2,0)
		/// and gives [C,A,B]. Otherwise the node is inserted at index 0.
		/// </summary>
		internal void Add(BreadcrumbHistoryNode node) {
			for(int i = 0; i < History.Count(); i++) {
				if(BreadcrumbDataController.CompareString(History[i].Path, node.Path)) {
					History.Move(i ,0);
					return;
				}
			}
			History.Insert(0, node);
		}
		internal void Clear() {
			History.Clear();
		}
		internal void UpdatePaths(string oldSeparator, string newSeparator) {
			// string.Replace throws on a null or empty old value, so this case leaves the paths
			// untouched.
			if(string.IsNullOrEmpty(oldSeparator))
				return;
			for (int i = 0; i < History.Count; i++) {
				BreadcrumbHistoryNode oldNode = History[i];
				BreadcrumbHistoryNode newNode = oldNode.UpdatePath(oldSeparator, newSeparator);
				// Each assignment raises a Replace notification for that index.
				History[i] = newNode;
			}
		}
		IEnumerator<BreadcrumbHistoryNode> IEnumerable<BreadcrumbHistoryNode>.GetEnumerator() {
			return History.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return History.GetEnumerator();
		}
	}
}
