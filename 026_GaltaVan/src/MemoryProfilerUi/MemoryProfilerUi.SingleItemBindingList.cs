/*
 * Presents one object, or the elements of an array, as a bindable list so WinForms data bindings
 * can tie controls to that object's properties. The list's shape is fixed: adding, removing,
 * replacing, sorting and searching either throw or report false. AllowEdit still lets bound
 * controls write property values into the items. Assigning DataSource replaces the items, hooks
 * PropertyChanged on any item that implements INotifyPropertyChanged, and raises a Reset
 * ListChanged event. Later property changes arrive as ItemChanged events, so bound controls
 * refresh in both cases.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace MemoryProfilerUi
{
    public class SingleItemBindingList : IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        /// <summary>
        /// True when the items came from an array or from null; DataSource then returns the whole
        /// items array instead of its first element.
        /// </summary>
        private bool isArray;

        /// <summary>
        /// The element type whose properties GetItemProperties reports; a single non-array value
        /// assigned to DataSource must be assignable to it.
        /// </summary>
        private Type itemType;

        private object[] items;

        private ListChangedEventHandler listChanged;


        /// <summary>
        /// Starts with no items, so bindings can be set up against the type's properties before any
        /// object exists; Count stays 0 until DataSource is set.
        /// </summary>
        public SingleItemBindingList(Type t)
        {
            this.itemType = t;
            this.DataSource = null;
        }

        public SingleItemBindingList(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("value");
            }
            // For an array, the item type is its element type, so a string[] gives string.
            this.itemType = (o is Array) ? o.GetType().GetElementType() : o.GetType();
            this.DataSource = o;
        }

        public object DataSource
        {
            get
            {
                // Example: after assigning an object x, items is {x} and x is returned; after
                // assigning null, an empty array is returned.
                if (this.isArray)
                {
                    return this.items;
                }
                return this.items[0];
            }
            set
            {
                if (value != null)
                {
                    Array sourceArray = value as Array;
                    if (sourceArray != null)
                    {
                        // The array is copied into a new array of itemType, so each element must
                        // be castable to itemType or SetValue throws. The cast to object[] also
                        // requires itemType to be a reference type. Later changes to the caller's
                        // array are not seen here.
                        int length = sourceArray.Length;
                        Array itemArray = Array.CreateInstance(this.itemType, length);
                        for (int i = 0; i < length; i++)
                        {
                            itemArray.SetValue(sourceArray.GetValue(i), i);
                        }
                        this.isArray = true;
                        this.items = (object[])itemArray;
                    }
                    else
                    {
                        if (!this.itemType.IsAssignableFrom(value.GetType()))
                        {
                            throw new ArgumentException("value");
                        }
                        this.items = new object[]
						{
							value
						};
                        this.isArray = false;
                    }
                }
                else
                {
                    // Null yields an empty list flagged as an array.
                    this.items = new object[0];
                    this.isArray = true;
                }
                object[] currentItems = this.items;
                for (int j = 0; j < currentItems.Length; j++)
                {
                    object item = currentItems[j];
                    INotifyPropertyChanged notifyPropertyChanged = item as INotifyPropertyChanged;
                    if (notifyPropertyChanged != null)
                    {
                        notifyPropertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.Item_PropertyChanged);
                    }
                }
                // Reset tells bound controls to re-read everything, since both the count and the
                // items may have changed.
                if (this.listChanged != null)
                {
                    this.listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1, -1));
                }
            }
        }

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        bool IBindingList.AllowNew
        {
            get
            {
                return false;
            }
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        bool IBindingList.SupportsSorting
        {
            get
            {
                return false;
            }
        }

        bool IBindingList.IsSorted
        {
            get
            {
                return false;
            }
        }

        bool IBindingList.AllowRemove
        {
            get
            {
                return false;
            }
        }

        bool IBindingList.SupportsSearching
        {
            get
            {
                return false;
            }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        event ListChangedEventHandler IBindingList.ListChanged
        {
            add
            {
                this.listChanged = (ListChangedEventHandler)Delegate.Combine(this.listChanged, value);
            }
            remove
            {
                this.listChanged = (ListChangedEventHandler)Delegate.Remove(this.listChanged, value);
            }
        }

        /// <summary>
        /// Returning true makes binding managers listen to ListChanged, which carries both the
        /// Reset from DataSource and the ItemChanged events from item property changes.
        /// </summary>
        bool IBindingList.SupportsChangeNotification
        {
            get
            {
                return true;
            }
        }

        void IBindingList.RemoveSort()
        {
        }

        object IBindingList.AddNew()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// AllowEdit is true while IList.IsReadOnly is true: the set of items cannot change, but
        /// bound controls may still write properties on an item.
        /// </summary>
        bool IBindingList.AllowEdit
        {
            get
            {
                return true;
            }
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        bool IList.IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads straight from items, so an index outside 0 to Count-1 throws from the array.
        /// </summary>
        object IList.this[int index]
        {
            get
            {
                return this.items[index];
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        void IList.RemoveAt(int index)
        {
            throw new InvalidOperationException();
        }

        void IList.Insert(int index, object value)
        {
            throw new InvalidOperationException();
        }

        void IList.Remove(object value)
        {
            throw new InvalidOperationException();
        }

        bool IList.Contains(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new InvalidOperationException();
        }

        int IList.IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        int IList.Add(object value)
        {
            throw new InvalidOperationException();
        }

        bool IList.IsFixedSize
        {
            get
            {
                return true;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Count is 1 for a single object, 0 after null, or the array's length.
        /// </summary>
        int ICollection.Count
        {
            get
            {
                return this.items.Length;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// The properties come from itemType rather than from an actual item, so they are available
        /// even when the list is empty; listAccessors is ignored.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(this.itemType);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises ItemChanged only when something has subscribed to ListChanged.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.listChanged != null)
            {
                // A property change is reported at the sender's position, or as item 0 when the
                // sender is no longer in the list.
                int index = Array.IndexOf(this.items, sender);
                if (index < 0)
                {
                    index = 0;
                }
                this.listChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index, index));
            }
        }
    }
}
