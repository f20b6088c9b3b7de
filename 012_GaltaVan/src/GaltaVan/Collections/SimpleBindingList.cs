/*
 * A generic collection that raises the IBindingList ListChanged event whenever it changes, so
 * data-binding code can follow it. It allows editing and removal, but not adding new rows,
 * sorting, searching or indexing. Its overrides of the CollectionBase<T> completion hooks each
 * raise one ListChangedEventArgs: clear as Reset, insert as ItemAdded, remove as ItemDeleted and
 * set as ItemChanged, each with the affected index. Subscribers are kept in one delegate field
 * that add and remove combine into.
 */
using System;
using System.ComponentModel;

namespace GaltaVan.Collections
{
	[Serializable]
	public class SimpleBindingList<T> : CollectionBase<T>, IBindingList {
		/// <summary>
		/// Excluded from serialization, so the subscribers are not serialized with the items. A
		/// deserialized list has no handlers here and raises nothing until code subscribes again.
		/// </summary>
		[NonSerialized]
		private ListChangedEventHandler m_listChanged;
		public event ListChangedEventHandler ListChanged{
			add {
				m_listChanged += value;
			}
			remove {
				m_listChanged -= value;
			}
		}

		public virtual bool AllowEdit {
			get { return true; }
		}

		public virtual bool AllowNew {
			get { return false; }
		}

		public virtual bool AllowRemove {
			get { return true; }
		}

		#region IBindingList Members

		public bool SupportsChangeNotification {
			get {return true;}
		}
		

		public bool SupportsSearching {
			get {return false;}
		}

		public bool SupportsSorting {
			get {return false;}
		}

		void System.ComponentModel.IBindingList.AddIndex(PropertyDescriptor property) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// AddNew is unsupported and AllowNew reports false, so binding code does not offer new rows.
		/// </summary>
		object System.ComponentModel.IBindingList.AddNew() {
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) {
			throw new NotSupportedException();
		}

		int System.ComponentModel.IBindingList.Find(PropertyDescriptor property, object key) {
			throw new NotSupportedException();
		}

		bool System.ComponentModel.IBindingList.IsSorted {
			get {return false;}
		}

		void System.ComponentModel.IBindingList.RemoveIndex(PropertyDescriptor property) {
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.RemoveSort() {
			throw new NotSupportedException();
		}

		ListSortDirection System.ComponentModel.IBindingList.SortDirection {
			// Throws rather than returning a value, which matches IsSorted always reporting false.
			get {throw new NotSupportedException();}
		}

		PropertyDescriptor System.ComponentModel.IBindingList.SortProperty {
			get {throw new NotSupportedException();}
		}

		#endregion

		protected virtual void OnListChanged(ListChangedEventArgs e) {
			// The delegate is copied to a local first, so an unsubscribe between the null check
			// and the call cannot leave a null to invoke.
			ListChangedEventHandler handler = m_listChanged;
			if(handler != null) {
				handler(this, e);
			}
		}

		protected override void OnClearComplete() {
			// A clear affects no single position, so the event reports Reset with index -1.
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		protected override void OnInsertComplete(int index, T value) {
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
		}

		protected override void OnRemoveComplete(int index, T value) {
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
		}

		protected override void OnSetComplete(int index, T oldValue, T newValue) {
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
		}
	}
}
