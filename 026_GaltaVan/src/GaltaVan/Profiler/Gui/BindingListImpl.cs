/*
 * Wraps either one object or a copied array of objects so that Windows Forms data binding can show
 * them as a fixed-size list of _ItemType rows. Assigning Value rebuilds the item array, subscribes
 * to each item's PropertyChanged and raises a Reset. From then on, OnItemPropertyChanged turns
 * item edits into ItemChanged notifications. Column metadata always comes from _ItemType through
 * TypeDescriptor, so columns are known even when the list is empty. Adding, removing and replacing
 * items through IList throws.
 */
#region using

using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
#endregion

namespace GaltaVan.Profiler.Gui
{
	public class BindingListImpl : IBindingList, ITypedList {
		/// <summary>
		/// Element type of the list; it drives both the column descriptors and the runtime type of
		/// the array built in the Value setter.
		/// </summary>
		private Type _ItemType;
		/// <summary>
		/// Every constructor path goes through the Value setter, which always assigns this, so it
		/// is never null afterwards; a null Value leaves it as an empty array.
		/// </summary>
		private object[] _Items;
		/// <summary>
		/// Decides whether the Value getter hands back the whole array or only its single element.
		/// </summary>
		private bool _IsArray;
		/// <summary>
		/// Private backing delegate for the explicitly implemented IBindingList.ListChanged event.
		/// </summary>
		private ListChangedEventHandler ListChanged;

		#region Constructor and Destructor

		/// <summary>
		/// Starts with an empty list (Value = null gives zero items), yet GetItemProperties can
		/// already report the columns of type.
		/// </summary>
		public BindingListImpl(Type type) {
			this._ItemType = type;
			this.Value = null;
		}

		/// <summary>
		/// With an array argument _ItemType is the array's element type, so Array.CreateInstance in
		/// Value builds an array of that element type.
		/// </summary>
		public BindingListImpl(object value) {
			if (value == null)
				throw new ArgumentNullException("value");

			Type type = value.GetType();
			// For a string[] argument the list holds strings; for a single object of class T,
			// _ItemType is T and the list has one row.
			this._ItemType = type.IsArray ? type.GetElementType() : type;

			this.Value = value;
		}

		#endregion //Constructor and Destructor

		#region Properties

		/// <summary>
		/// The getter returns the internal array itself, not a copy, so edits made through it raise
		/// no ListChanged.
		/// </summary>
		public object Value {
			get {
				if (this._IsArray) {
					return this._Items;
				} else {
					return this._Items[0];
				}
			}

			set {
				if (value != null) {
					Array a = (value as Array);
					if (a != null) {
						int count = a.Length;

						// Copies into a fresh array so that later changes to the caller's array do
						// not alter the list; Array.SetValue throws InvalidCastException for an
						// element that an _ItemType array cannot hold.
						Array items = Array.CreateInstance(this._ItemType, count);
						for (int i = 0; i < count; i++) {
							object item = a.GetValue(i);
							items.SetValue(item, i);
						}

						this._IsArray = true;

						this._Items = (object[])items;
					} else {
						// With the object constructor this always passes, because _ItemType was
						// taken from the value; it matters for later assignments through Value.
						if (!this._ItemType.IsAssignableFrom(value.GetType())) {
							throw new ArgumentException("value");
						}

						this._Items = new object[1] { value };
						this._IsArray = false;
					}
				} else {
					this._Items = new object[0];
					this._IsArray = true;
				}

				// Only the new items are subscribed here; edits to them arrive in
				// OnItemPropertyChanged.
				foreach (object item in this._Items) {
					INotifyPropertyChanged inpc = item as INotifyPropertyChanged;
					if (inpc != null) {
						inpc.PropertyChanged += new PropertyChangedEventHandler(OnItemPropertyChanged);
					}
				}

				if (this.ListChanged != null) {
					// Reset with index -1 tells bound controls to re-read the whole list, because
					// both the count and the items may have changed.
					this.ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1, -1));
				}
			}
		}

		#endregion

		#region IBindingList Members
		void IBindingList.AddIndex(PropertyDescriptor property) {
			throw new NotImplementedException();
		}

		bool IBindingList.AllowNew {
			get { return false; }
		}

		void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) {
			throw new NotImplementedException();
		}

		PropertyDescriptor IBindingList.SortProperty {
			get { throw new NotImplementedException(); }
		}

		int IBindingList.Find(PropertyDescriptor property, object key) {
			throw new NotImplementedException();
		}

		bool IBindingList.SupportsSorting {
			get { return false; }
		}

		bool IBindingList.IsSorted {
			get { return false; }
		}

		bool IBindingList.AllowRemove {
			get { return false; }
		}

		bool IBindingList.SupportsSearching {
			get { return false; }
		}

		ListSortDirection IBindingList.SortDirection {
			get { throw new NotImplementedException(); }
		}

		event ListChangedEventHandler IBindingList.ListChanged {
			add {
				this.ListChanged += value;
			}
			remove {
				this.ListChanged -= value;
			}
		}

		/// <summary>
		/// True because the class raises Reset and ItemChanged through ListChanged.
		/// </summary>
		bool IBindingList.SupportsChangeNotification {
			get { return true; }
		}

		void IBindingList.RemoveSort() {
			// Probably just ignore
		}

		object IBindingList.AddNew() {
			throw new NotImplementedException();
		}

		bool IBindingList.AllowEdit {
			get { return true; }
		}

		void IBindingList.RemoveIndex(PropertyDescriptor property) {
			throw new NotImplementedException();
		}
		#endregion

		#region IList Members
		/// <summary>
		/// Membership is fixed (read-only and fixed size), while AllowEdit still lets bound
		/// controls edit item properties in place.
		/// </summary>
		bool IList.IsReadOnly {
			get { return true; }
		}

		object IList.this[int index] {
			get {
				return this._Items[index];
			}
			set {
				throw new InvalidOperationException();
			}
		}

		void IList.RemoveAt(int index) {
			throw new InvalidOperationException();
		}

		void IList.Insert(int index, object value) {
			throw new InvalidOperationException();
		}

		void IList.Remove(object value) {
			throw new InvalidOperationException();
		}

		bool IList.Contains(object value) {
			throw new NotImplementedException();
		}

		void IList.Clear() {
			throw new InvalidOperationException();
		}

		int IList.IndexOf(object value) {
			throw new NotImplementedException();
		}

		int IList.Add(object value) {
			throw new InvalidOperationException();
		}

		bool IList.IsFixedSize {
			get { return true; }
		}
		#endregion

		#region ICollection Members
		bool ICollection.IsSynchronized {
			get { return false; }
		}

		int ICollection.Count {
			get { return this._Items.Length; }
		}

		void ICollection.CopyTo(Array array, int index) {
			throw new NotImplementedException();
		}

		object ICollection.SyncRoot {
			get { return this;
			}
		}
		#endregion

		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator() {
			return this._Items.GetEnumerator();
		}

		#endregion

		#region ITypedList Members

		/// <summary>
		/// listAccessors is ignored, so every request gets the top-level properties of _ItemType.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
			return TypeDescriptor.GetProperties(this._ItemType);
		}

		public string GetListName(PropertyDescriptor[] listAccessors) {
			throw new NotImplementedException();
		}

		#endregion

		#region Events
		/// <summary>
		/// An item's change is reported at that item's index, or as index 0 when the item is no
		/// longer in the list.
		/// </summary>
		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (this.ListChanged != null) {
				// Example: a change raised by the item at index 2 is reported as ItemChanged(2,
				// 2).
				int index = Math.Max(Array.IndexOf(this._Items, sender), 0);
				this.ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index, index));
			}
		}
		#endregion // Events
	}
}
