/*
 * Presents either one object or the elements of an array as a read-only, fixed-size list for data
 * binding. Items are held in an object array typed by m_type, whose public properties are reported
 * as the list's columns through ITypedList. Each item that raises PropertyChanged is hooked so its
 * change surfaces as an ItemChanged ListChanged event. Replacing DataSource copies the new items,
 * hooks them and raises a Reset. Structural changes through IList throw InvalidOperationException,
 * and sorting, searching, indexes and new rows are not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace GaltaVan.NetMemProfiler
{
    // Simple binding source to support simple binding.
    public class SimpleBindingSource : IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        /// <summary>
        /// Element type of the list: the runtime type of a single object, or the declared element
        /// type of an array.
        /// </summary>
        Type m_type;
        /// <summary>
        /// Always an array, so indexing and Count work: it holds one element for a single object,
        /// the copied elements for an array and nothing for null.
        /// </summary>
        Object[] m_data;
        bool m_sourceIsArray;
        ListChangedEventHandler m_listChanged;

        /// <summary>
        /// Starts empty; data can be bound later through DataSource, using values assignable to
        /// type.
        /// </summary>
        public SimpleBindingSource(Type type)
        {
            m_type = type;
            DataSource = null;
        }

        public SimpleBindingSource(Object value)
        {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            m_type = value is Array ? value.GetType().GetElementType() : value.GetType();
            DataSource = value;
        }

        public Object DataSource
        {
            get
            {
                if (m_sourceIsArray) {
                    return m_data;
                }
                // A single object comes back as itself; an array source returns the internal copy,
                // not the array that was set.
                return m_data[0];
            }
            set
            {
                if (value != null) {
                    Array array = value as Array;

                    if (array != null) {
                        // Array
                        Int32 length = array.Length;
                        // The elements are copied into a new array of m_type, so replacing
                        // elements in the caller's array later does not change this list, and
                        // SetValue throws if an element does not fit m_type. The cast to Object[]
                        // works through array covariance only for reference element types; an
                        // int[] source makes it throw InvalidCastException.
                        Array newArray = Array.CreateInstance(m_type, length);

                        for (Int32 index = 0; index < length; index++) {
                            Object item = array.GetValue(index);
                            newArray.SetValue(item, index);
                        }

                        m_sourceIsArray = true;
                        m_data = (Object[])(object)newArray;
                    } else {
                        // Object
                        if (!m_type.IsAssignableFrom(value.GetType())) {
                            throw new ArgumentException("value");
                        }

                        m_data = new Object[] { value };
                        m_sourceIsArray = false;
                    }
                } else {
                    m_data = new Object[0];
                    m_sourceIsArray = true;
                }

                foreach (object item in m_data) {
                    INotifyPropertyChanged notifyItem = item as INotifyPropertyChanged;

                    if (notifyItem != null) {
                        notifyItem.PropertyChanged += new PropertyChangedEventHandler(notifyItem_PropertyChanged);
                    }
                }

                if (m_listChanged != null) {
                    // Reset tells bound controls to reread the whole list; -1 marks no particular
                    // row.
                    m_listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1, -1));
                }
            }
        }

        void IBindingList.AddIndex(PropertyDescriptor property) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Edits go to the items' own properties through their descriptors, so editing is allowed
        /// while the list itself cannot change.
        /// </summary>
        bool IBindingList.AllowEdit {
            get {
                return true;
            }
        }

        bool IBindingList.AllowNew {
            get {
                return false;
            }
        }

        bool IBindingList.SupportsSorting {
            get {
                return false;
            }
        }

        bool IBindingList.IsSorted {
            get {
                return false;
            }
        }

        bool IBindingList.AllowRemove {
            get {
                return false;
            }
        }

        bool IBindingList.SupportsSearching {
            get {
                return false;
            }
        }

        void IBindingList.RemoveSort() {
        }

        ListSortDirection IBindingList.SortDirection {
            get {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Backed by m_listChanged, which is raised on a Reset and on item property changes.
        /// </summary>
        bool IBindingList.SupportsChangeNotification {
            get {
                return true;
            }
        }

        bool IList.IsReadOnly {
            get {
                return true;
            }
        }

        bool IList.IsFixedSize {
            get {
                return true;
            }
        }

        bool ICollection.IsSynchronized {
            get {
                return false;
            }
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) {
            throw new NotImplementedException();
        }

        PropertyDescriptor IBindingList.SortProperty {
            get {
                throw new NotImplementedException();
            }
        }

        object IBindingList.AddNew() {
            throw new NotImplementedException();
        }

        event ListChangedEventHandler IBindingList.ListChanged {
            add {
                m_listChanged += value;
            }
            remove {
                m_listChanged -= value;
            }
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property) {
            throw new NotImplementedException();
        }

        int IBindingList.Find(PropertyDescriptor property, object key) {
            throw new NotImplementedException();
        }

        object IList.this[int index] {
            get {
                return m_data[index];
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

        int ICollection.Count {
            get {
                return m_data.Length;
            }
        }

        void ICollection.CopyTo(Array array, int index) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The instance itself serves as the lock object for callers that synchronize on SyncRoot.
        /// </summary>
        object ICollection.SyncRoot {
            get {
                return this;
            }
        }

        int IList.IndexOf(object value) {
            throw new NotImplementedException();
        }

        int IList.Add(object value) {
            throw new InvalidOperationException();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return m_data.GetEnumerator();
        }

        /// <summary>
        /// Columns are the properties of m_type, whatever listAccessors asks for.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            return TypeDescriptor.GetProperties(m_type);
        }

        public string GetListName(PropertyDescriptor[] listAccessors) {
            throw new NotImplementedException();
        }

        private void notifyItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (m_listChanged != null) {
                // An item change is reported at the row of the item that raised it, or as row 0
                // when that item is no longer in the list.
                int index = Math.Max(Array.IndexOf(m_data, sender), 0);
                m_listChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index, index));
            }
        }
    }
}
