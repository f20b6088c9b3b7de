/*
 * Wraps an arbitrary IList of row objects so that data-binding sees a read-only list with a fixed
 * set of named, typed columns. The columns come either from explicit Property entries or, through
 * reflection, from the public properties of an item type. Each column becomes a
 * ListPropertyDescriptor that calls back into GetValue and SetValue on the owning list. New rows
 * arrive through the UpdateList overloads or are reordered by Sort, and each such call raises
 * CollectionChanged so bound views refresh. Only the first nEntries items of the current data
 * count as rows, and GridList<T> adds typed access over the same storage.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Class to handle lists of objects as lists with an identifiable type and properties instead
    /// of List of Object or DataSet with an undetermined type.
    /// </summary>
    public class GridList : ITypedList, IList, ICollection, IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// EmptyData is the zero-element data source.
        /// </summary>
        private static IList EmptyData = new object[0];
        /// <summary>
        /// The data may hold more items than nEntries; Count, the enumerator and CopyTo work on
        /// nEntries items, but the indexer works on all of data.
        /// </summary>
        private IList data;
        /// <summary>
        /// Number of leading items of data that are exposed as rows. UpdateList(IList, int) stores
        /// it as given without comparing it to data.Count, so Count can be larger than what
        /// enumeration yields: nEntries 5 over a 3-item list gives Count 5 but only 3 enumerated
        /// items.
        /// </summary>
        private int nEntries;
        /// <summary>
        /// Column set handed to binding clients by ITypedList.GetItemProperties; it is built once
        /// in a constructor and never replaced.
        /// </summary>
        private PropertyDescriptorCollection propDescrCollection;

        /// <summary>
        /// Protected constructor to handle the supplied properties (field name, property type and read-only flag).
        /// </summary>
        /// <param name="properties">The properties exposed by the list.</param>
        protected GridList(Property[] properties)
        {
            // setup the simpleton array of references
            data = EmptyData;

            // One descriptor per supplied Property, in the same order, so the column order follows
            // the array.
            ListPropertyDescriptor[] descriptors = new ListPropertyDescriptor[properties.Length];

            for (int i = 0; i < properties.Length; i++)
            {
                Property property = properties[i];
                descriptors[i] = new ListPropertyDescriptor(this , property.Field, property.PropertyType, property.IsReadOnly);
            }

            this.propDescrCollection = new PropertyDescriptorCollection(descriptors);
        }

        /// <summary>
        /// Set only by the reflection constructor; SetValue refuses to write while it is null,
        /// which is the case after the Property[] constructor.
        /// </summary>
        private Type itemType;
        /// <summary>
        /// Maps each property name to its public getter; the reflection constructor fills it and
        /// GetValue reads it.
        /// </summary>
        private Hashtable getMethods;

        internal GridList(Type type)
        {
            itemType = type;
            data = EmptyData;

            // Type.GetProperties without binding flags returns the public properties, and each one
            // becomes a column.
            PropertyInfo[] properties = type.GetProperties();
            ListPropertyDescriptor[] descriptors = new ListPropertyDescriptor[properties.Length];

            getMethods = new Hashtable(properties.Length);
            for (int i = 0; i < properties.Length; i++)
            {
                MethodInfo mi = properties[i].GetGetMethod();

                // A property with only a public setter cannot be displayed, so the whole type is
                // rejected rather than that one column being skipped.
                if (mi == null)
                {
                    throw new ArgumentException("The supplied type contains public properties without a public get method.", "type");
                }
                // A column is editable only when its property also has a public setter.
                bool isReadOnly = properties[i].GetSetMethod() == null;
                descriptors[i] = new ListPropertyDescriptor(this, properties[i].Name, properties[i].PropertyType, isReadOnly);

                // Keyed by name so that GetValue can turn a descriptor's field string into the
                // getter without another reflection lookup.
                getMethods[properties[i].Name] = mi;
            }

            propDescrCollection = new PropertyDescriptorCollection(descriptors);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Tells bound views that the current rows changed in place, without supplying new data.
        /// </summary>
        internal void UpdateList()
        {
            RaiseListReset();
        }

        void RaiseListReset()
        {
            // Nothing is raised until a listener subscribes; a Reset makes listeners re-read the
            // whole list.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Reorders only the first nEntries items with the given comparer, then raises Reset.
        /// </summary>
        internal void Sort(IComparer comparer)
        {
            // Arrays and ArrayLists are sorted in place, so the collection the caller passed to
            // UpdateList is reordered as well.
            if (data is Array)
            {
                Array.Sort((Array)data, 0, nEntries, comparer);
            }
            else if (data is ArrayList)
            {
                ((ArrayList)data).Sort(0, nEntries, comparer);
            }
            else
            {
                // Any other IList is first copied into a new object array and data switches to
                // that copy, so the caller's list keeps its order and later sorts act on the copy.
                // All data.Count items are copied, but only the first nEntries are sorted.
                object[] sortedData = new object[data.Count];
                data.CopyTo(sortedData, 0);
                data = sortedData;
                Array.Sort((Array)data, 0, nEntries, comparer); 
            }

            RaiseListReset();
        }

        /// <summary>
        /// Replaces the rows with every item of data; null falls back to the shared empty list with
        /// zero rows.
        /// </summary>
        internal void UpdateList(IList data)
        {
            if (data != null)
            {
                this.data = data;
                nEntries = data.Count;
            }
            else
            {
                this.data = EmptyData;
                nEntries = 0;
            }

            RaiseListReset();
        }

        /// <summary>
        /// Like the overload above, except that only the first nEntries items of data are exposed
        /// as rows.
        /// </summary>
        internal void UpdateList(IList data, int nEntries)
        {
            if (data != null)
            {
                this.data = data;
                this.nEntries = nEntries;
            }
            else
            {
                this.data = EmptyData;
                this.nEntries = 0;
            }

            RaiseListReset();
        }

        internal void UpdateList(IList data, ICollection<int> modifiedRows)
        {
            if (data != null)
            {
                this.data = data;
            }
            else
            {
                this.data = EmptyData;
            }

            // Keeps the previous row count before nEntries takes the new data.Count, so the two
            // sizes can be compared.
            int oldSize = nEntries;
            nEntries = this.data.Count;

            if (CollectionChanged != null)
            {
                // A changed size, or no list of modified rows, forces a Reset because per-row
                // notices cannot describe added or removed rows. For example, 10 rows before and
                // 12 after gives a Reset even when modifiedRows is supplied.
                if (modifiedRows == null || oldSize != nEntries)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                else
                {
                    foreach (var rowPos in modifiedRows)
                    {
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, rowPos));
                    }
                }
            }
        }

        /// <summary>
        /// Reads a cell by invoking the cached public getter for field on component, and an unknown
        /// field name throws ArgumentException. An exception thrown inside the getter reaches the
        /// caller wrapped in a TargetInvocationException by MethodInfo.Invoke.
        /// </summary>
        public virtual object GetValue(object component, string field)
        {
            MethodInfo mi = (MethodInfo)getMethods[field];

            if (mi == null)
            {
                throw new ArgumentException("Invalid field specified");
            }

            return mi.Invoke(component, null);
        }

        /// <summary>
        /// Writes a cell by looking up the public property on itemType at every call. A missing
        /// property throws ArgumentException, and a property without a public setter throws
        /// InvalidOperationException.
        /// </summary>
        protected virtual void SetValue(object component, string field, object value)
        {
            if (itemType == null)
            {
                throw new InvalidOperationException("Cannot set a field value without an assigned Type.");
            }

            PropertyInfo property = itemType.GetProperty(field);
            if (property == null)
            {
                throw new ArgumentException("No field with the name '" + field + "' exists.", "field");
            }
            MethodInfo mi = property.GetSetMethod();
            if (mi == null)
            {
                throw new InvalidOperationException("The field '" + field + "' is readonly.");
            }

            mi.Invoke(component, new object[] { value });
        }

        /// <summary>
        /// Shared by every mutating IList member; it always throws, so none of those members
        /// returns normally.
        /// </summary>
        private static void ReadOnlyError()
        {
            throw new InvalidOperationException("The GridList is readonly");
        }

        /// <summary>
        /// Column descriptor for binding, named after its field. It stores no values and hands
        /// reads and writes to the owning GridList by field name.
        /// </summary>
        private sealed class ListPropertyDescriptor : PropertyDescriptor
        {
            GridList owner;
            private string field;
            private Type propertyType;
            private bool isReadOnly;

            internal ListPropertyDescriptor(GridList owner, string field, Type propertyType, bool isReadOnly)
                : base(field, new Attribute[0])
            {
                this.owner = owner;
                this.field = field;
                this.propertyType = propertyType;
                this.isReadOnly = isReadOnly;
            }

            public override Type ComponentType
            {
                get
                {
                    return this.GetType();
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return isReadOnly;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return propertyType;
                }
            }

            /// <summary>
            /// Reset is not supported, and ResetValue below does nothing to match.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return owner.GetValue(component, field);
            }

            public override void ResetValue(object component)
            {
                // nothing to do
            }

            public override void SetValue(object component, object value)
            {
                owner.SetValue(component, field, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }

        //implementation of interface ITypedList
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // listAccessors is ignored, so every binding path sees the same top-level columns.
            return propDescrCollection;
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return "GridList";
        }

        bool IList.IsReadOnly
        {
            // Read-only and fixed-size are reported to binding clients to match the mutators,
            // which throw.
            get { return true; }
        }

        /// <summary>
        /// Gets a value of the specified index.
        /// </summary>
        /// <value></value>
        /// <remarks>SetValue is not supported, would throw an exception. </remarks>
        public Object this[int index]
        {
            get
            {
                return data[index];
            }
            set
            {
                ReadOnlyError();
            }
        }

        void IList.RemoveAt(int index)
        {
            ReadOnlyError();
        }

        void IList.Insert(int index, Object value)
        {
            ReadOnlyError();
        }

        void IList.Remove(Object value)
        {
            ReadOnlyError();
        }

        bool IList.Contains(Object value)
        {
            // No lookup is done: Contains always returns false and IndexOf always returns -1,
            // whatever data holds.
            return false;
        }

        void IList.Clear()
        {
            ReadOnlyError();
        }

        int IList.IndexOf(Object value)
        {
            return -1;
        }

        int IList.Add(Object value)
        {
            ReadOnlyError();
            return 0;
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        //end of implementation of interface IList

        //Implementation of ICollection
        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        public int Count
        {
            get
            {
                return nEntries;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
            // Items pass through a temporary array so that only the first nEntries are copied,
            // even when data holds more.
            data.Cast<object>().Take(nEntries).ToArray().CopyTo(array, index);
        }

        Object ICollection.SyncRoot
        {
            // The list itself is the object exposed as SyncRoot; no code in this class locks on
            // it.
            get { return this; }
        }

        public IEnumerator GetEnumerator()
        {
            // Take stops at nEntries or at the end of data, whichever comes first.
            return data.Cast<object>().Take(nEntries).GetEnumerator();
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        /// <summary>
        /// Defines mapping between bound data source properties and properties.
        /// </summary>
        protected sealed class Property
        {
            string field;
            Type propertyType;
            bool m_isReadOnly;

            /// <summary>
            /// The two-argument form makes the column read-only.
            /// </summary>
            public Property(string field, Type propertyType)
            {
                this.field = field;
                this.propertyType = propertyType;
                m_isReadOnly = true;
            }

            public Property(string field, Type propertyType, bool isReadOnly)
            {
                this.field = field;
                this.propertyType = propertyType;
                m_isReadOnly = isReadOnly;
            }

            public string Field
            {
                get
                {
                    return field;
                }
            }

            public Type PropertyType
            {
                get
                {
                    return propertyType;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return m_isReadOnly;
                }
            }
        }
    }

    /// <summary>
    /// Typed view over the same rows, with the columns taken by reflection from T. Each
    /// IList&lt;T&gt; member forwards to the non-generic members, so the mutators throw here too.
    /// </summary>
    public class GridList<T> : GridList, IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable
    {
        internal GridList()
            : base(typeof(T))
        {
           
        }

        public int IndexOf(T item)
        {
            return ((IList)this).IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            ((IList)this).Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            ((IList)this).RemoveAt(index);
        }

        public new T this[int index]
        {
            get
            {
                // The cast throws InvalidCastException when an item in data is not a T.
                return (T)base[index];
            }
            set
            {
                // Setting goes to the base indexer, which always throws.
                base[index] = value;
            }
        }

        public void Add(T item)
        {
            ((IList)this).Add(item);
        }

        public void Clear()
        {
            ((IList)this).Clear();
        }

        public bool Contains(T item)
        {
            return ((IList)this).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // This copies the first Count items in data, so the target array must be long enough
            // for them.
            base.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get
            {
                return ((IList)this).IsReadOnly;
            }
        }

        public bool Remove(T item)
        {
            if (Contains(item))
            {
                ((IList)this).Remove(item);
                return true;
            }

            return false;
        }

        public new IEnumerator<T> GetEnumerator()
        {
            // Going through the non-generic enumerator goes over the first Count items of the
            // underlying data.
            foreach (var item in (IEnumerable)this)
                yield return (T)item;
        }
    }
}
