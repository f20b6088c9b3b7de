/*
 * Exposes an IList, or just its first few items, to Windows Forms data binding as a read-only
 * list. Its columns come either from a type's public properties or from explicit
 * PropertyDefinition entries. Each column becomes a ListPropertyDescriptor that sends reads back
 * to GetValue, which invokes cached getters, and writes to SetFieldValue, which finds setters by
 * reflection on the item type. Owners swap or reorder the backing data through SetList,
 * SetListWithCount, SortList and NotifyListChanges, and each of these raises ListChanged so bound
 * controls refresh. The IList and IBindingList members that would change the list either throw
 * InvalidOperationException or do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ProfilerUi
{
    /// <summary>
    /// A read-only list that exposes its items to data binding through property descriptors.
    /// </summary>
    internal class ReadOnlyBindingList :
        ITypedList, IBindingList, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// Builds one descriptor per definition, in order, and enables editing as soon as any
        /// definition is writable. No getter table or item type is set on this path, so the base
        /// SetFieldValue throws InvalidOperationException for lists built this way.
        /// </summary>
        protected ReadOnlyBindingList( PropertyDefinition[] definitions )
        {
            // Starts on the shared empty array so members that read _list work before any data is
            // assigned.
            _list = EmptyList;
            ListPropertyDescriptor[] descriptors = new ListPropertyDescriptor[definitions.Length];
            for ( int i = 0; i < definitions.Length; i++ )
            {
                PropertyDefinition definition = definitions[i];
                descriptors[i] = new ListPropertyDescriptor( this, definition.Name, definition.PropertyType, definition.IsReadOnly );
                if ( !definition.IsReadOnly )
                    _allowEdit = true;
            }

            _properties = new PropertyDescriptorCollection( descriptors );
        }

        /// <summary>
        /// Derives the columns from every public property of the given type and caches each getter
        /// by property name for GetValue. A property counts as writable when it has a public
        /// setter, and one writable property is enough to turn on AllowEdit.
        /// </summary>
        internal ReadOnlyBindingList( Type type )
        {
            _itemType = type;
            _list = EmptyList;
            PropertyInfo[] properties = type.GetProperties();
            ListPropertyDescriptor[] descriptors = new ListPropertyDescriptor[properties.Length];
            _getters = new Hashtable( properties.Length );
            for ( int i = 0; i < properties.Length; i++ )
            {
                MethodInfo getMethod = properties[i].GetGetMethod();
                // A property with no public getter leaves nothing to cache for GetValue, so
                // construction fails with ArgumentException on the first one found.
                if ( getMethod == null )
                    throw new ArgumentException( "The supplied type contains public properties without a public get method.", "type" );

                bool isReadOnly = properties[i].GetSetMethod() == null;
                descriptors[i] = new ListPropertyDescriptor( this, properties[i].Name, properties[i].PropertyType, isReadOnly );
                _getters[properties[i].Name] = getMethod;
                if ( !isReadOnly )
                    _allowEdit = true;
            }

            _properties = new PropertyDescriptorCollection( descriptors );
        }

        internal void RaiseListReset()
        {
            if ( ListChanged != null )
                ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, -1 ) );
        }

        /// <summary>
        /// Sorts the first _count items in place when the backing list is an array or an ArrayList.
        /// Any other IList is copied into a new object array, which then replaces _list, so the
        /// caller's own list keeps its order. Listeners get a single Reset.
        /// </summary>
        internal void SortList( IComparer comparer )
        {
            if ( _list is Array )
            {
                Array.Sort( (Array) _list, 0, _count, comparer );
            }
            else if ( _list is ArrayList )
            {
                ( (ArrayList) _list ).Sort( 0, _count, comparer );
            }
            else
            {
                object[] items = new object[_list.Count];
                _list.CopyTo( items, 0 );
                _list = items;
                Array.Sort( items, 0, _count, comparer );
            }

            if ( ListChanged != null )
                ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, 0, _count ) );
        }

        /// <summary>
        /// Replaces the backing list and exposes its full Count; null falls back to the empty array
        /// with a count of zero.
        /// </summary>
        internal void SetList( IList list )
        {
            if ( list != null )
            {
                _list = list;
                _count = list.Count;
            }
            else
            {
                _list = EmptyList;
                _count = 0;
            }

            if ( ListChanged != null )
                ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, 0, _count ) );
        }

        /// <summary>
        /// Works like SetList, but only the first count items are exposed through Count, CopyTo and
        /// enumeration. For example, a list of 100 items with count 40 shows 40 rows.
        /// </summary>
        internal void SetListWithCount( IList list, int count )
        {
            if ( list != null )
            {
                _list = list;
                _count = count;
            }
            else
            {
                _list = EmptyList;
                _count = 0;
            }

            if ( ListChanged != null )
                ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, 0, count ) );
        }

        /// <summary>
        /// Swaps in the new list and reports the difference as separate events: ItemAdded for each
        /// new tail index in ascending order, ItemDeleted for each removed tail index from the
        /// highest down, then ItemChanged for each supplied index. Going from 3 to 5 items raises
        /// ItemAdded 3 and 4; going from 5 to 3 raises ItemDeleted 4, then 3.
        /// </summary>
        internal void NotifyListChanges( IList list, ICollection<int> changedIndices )
        {
            if ( list != null )
                _list = list;
            else
                _list = EmptyList;

            int oldCount = _count;
            // Unlike SetListWithCount, the count here always follows the new list's own Count.
            _count = _list.Count;
            if ( ListChanged != null )
            {
                // A null index set means the changes are unknown, so listeners get one Reset and
                // no per-item events.
                if ( changedIndices == null )
                {
                    ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, -1 ) );
                    return;
                }

                for ( int i = oldCount; i < _count; i++ )
                    ListChanged( this, new ListChangedEventArgs( ListChangedType.ItemAdded, i ) );

                for ( int i = oldCount - 1; i >= _count; i-- )
                    ListChanged( this, new ListChangedEventArgs( ListChangedType.ItemDeleted, i ) );

                foreach ( int index in changedIndices )
                    ListChanged( this, new ListChangedEventArgs( ListChangedType.ItemChanged, index ) );
            }
        }

        /// <summary>
        /// Looks up the cached getter by property name; Hashtable returns null for an unknown name,
        /// and that null becomes an ArgumentException. The getter is invoked on item with no
        /// arguments.
        /// </summary>
        public virtual object GetValue( object item, string field )
        {
            MethodInfo getMethod = (MethodInfo) _getters[field];
            if ( getMethod == null )
                throw new ArgumentException( "Invalid field specified" );

            return getMethod.Invoke( item, null );
        }

        /// <summary>
        /// Resolves the setter by reflection on every call rather than caching it. Unknown and
        /// read-only properties are rejected with different exceptions before the setter is invoked
        /// with the single value.
        /// </summary>
        protected virtual void SetFieldValue( object item, string field, object value )
        {
            if ( _itemType == null )
                throw new InvalidOperationException( "Cannot set a field value without an assigned Type." );

            PropertyInfo property = _itemType.GetProperty( field );
            if ( property == null )
                throw new ArgumentException( "No field with the name '" + field + "' exists.", "field" );

            MethodInfo setMethod = property.GetSetMethod();
            if ( setMethod == null )
                throw new InvalidOperationException( "The field '" + field + "' is readonly." );

            setMethod.Invoke( item, new object[] { value } );
        }

        private static void ThrowReadOnly()
        {
            throw new InvalidOperationException( "The GridList is readonly" );
        }

        /// <summary>
        /// Ignores listAccessors and always returns the one descriptor collection built in the
        /// constructor.
        /// </summary>
        PropertyDescriptorCollection ITypedList.GetItemProperties( PropertyDescriptor[] listAccessors )
        {
            return _properties;
        }

        string ITypedList.GetListName( PropertyDescriptor[] listAccessors )
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Reads go straight to the backing list; assigning always throws through ThrowReadOnly.
        /// </summary>
        public object this[int index]
        {
            get { return _list[index]; }
            set { ThrowReadOnly(); }
        }

        void IList.RemoveAt( int index )
        {
            ThrowReadOnly();
        }

        void IList.Insert( int index, object value )
        {
            ThrowReadOnly();
        }

        void IList.Remove( object value )
        {
            ThrowReadOnly();
        }

        /// <summary>
        /// Contains and IndexOf report no match for any value and never search the list.
        /// </summary>
        bool IList.Contains( object value )
        {
            return false;
        }

        void IList.Clear()
        {
            ThrowReadOnly();
        }

        int IList.IndexOf( object value )
        {
            return -1;
        }

        /// <summary>
        /// ThrowReadOnly always throws, so the return only satisfies the signature.
        /// </summary>
        int IList.Add( object value )
        {
            ThrowReadOnly();
            return 0;
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Count comes from _count, not the list; CopyTo and GetEnumerator expose the same first
        /// _count items after SetListWithCount.
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Copies only the first _count items, first into a temporary array and then into array
        /// starting at index.
        /// </summary>
        public void CopyTo( Array array, int index )
        {
            _list.Cast<object>().Take( _count ).ToArray().CopyTo( array, index );
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Enumerates the same first _count items that Count and CopyTo expose.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.Cast<object>().Take( _count ).GetEnumerator();
        }

        /// <summary>
        /// Sorting, searching and index requests from binding are accepted and do nothing; the
        /// capability properties below report them as unsupported.
        /// </summary>
        void IBindingList.AddIndex( PropertyDescriptor property )
        {
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        void IBindingList.ApplySort( PropertyDescriptor property, ListSortDirection direction )
        {
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { return null; }
        }

        int IBindingList.Find( PropertyDescriptor property, object key )
        {
            return -1;
        }

        bool IBindingList.SupportsSorting
        {
            get { return false; }
        }

        bool IBindingList.IsSorted
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return false; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { return ListSortDirection.Descending; }
        }

        public event ListChangedEventHandler ListChanged;

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        void IBindingList.RemoveSort()
        {
        }

        object IBindingList.AddNew()
        {
            ThrowReadOnly();
            return null;
        }

        /// <summary>
        /// True when at least one column is writable; edits then flow through
        /// ListPropertyDescriptor.SetValue to SetFieldValue.
        /// </summary>
        bool IBindingList.AllowEdit
        {
            get { return _allowEdit; }
        }

        void IBindingList.RemoveIndex( PropertyDescriptor property )
        {
        }

        /// <summary>
        /// Describes a property exposed by the list.
        /// </summary>
        protected sealed class PropertyDefinition
        {
            /// <summary>
            /// This overload makes the column read-only by default.
            /// </summary>
            public PropertyDefinition( string name, Type propertyType )
            {
                _name = name;
                _propertyType = propertyType;
                _isReadOnly = true;
            }

            public PropertyDefinition( string name, Type propertyType, bool isReadOnly )
            {
                _name = name;
                _propertyType = propertyType;
                _isReadOnly = isReadOnly;
            }

            public string Name
            {
                get { return _name; }
            }

            public Type PropertyType
            {
                get { return _propertyType; }
            }

            public bool IsReadOnly
            {
                get { return _isReadOnly; }
            }

            private string _name;
            private Type _propertyType;
            private bool _isReadOnly;
        }

        /// <summary>
        /// Binds one named column to its owning list. Reads and writes go to the list by name
        /// through GetValue and SetFieldValue, both virtual, so subclasses can change how values
        /// are fetched or stored.
        /// </summary>
        private sealed class ListPropertyDescriptor :
            PropertyDescriptor
        {
            internal ListPropertyDescriptor( ReadOnlyBindingList list, string name, Type propertyType, bool isReadOnly ) :
                base( name, new Attribute[0] )
            {
                _list = list;
                _name = name;
                _propertyType = propertyType;
                _isReadOnly = isReadOnly;
            }

            public override Type ComponentType
            {
                get { return GetType(); }
            }

            public override bool IsReadOnly
            {
                get { return _isReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _propertyType; }
            }

            public override bool CanResetValue( object component )
            {
                return false;
            }

            public override object GetValue( object component )
            {
                return _list.GetValue( component, _name );
            }

            /// <summary>
            /// Resetting is not supported: CanResetValue returns false and this method does
            /// nothing.
            /// </summary>
            public override void ResetValue( object component )
            {
            }

            public override void SetValue( object component, object value )
            {
                _list.SetFieldValue( component, _name, value );
            }

            public override bool ShouldSerializeValue( object component )
            {
                return false;
            }

            private ReadOnlyBindingList _list;
            private string _name;
            private Type _propertyType;
            private bool _isReadOnly;
        }

        /// <summary>
        /// Shared zero-length placeholder used whenever no list is assigned, so _list is never
        /// null.
        /// </summary>
        private static readonly object[] EmptyList = new object[0];

        private IList _list;
        /// <summary>
        /// Number of leading items exposed; after SetListWithCount it can be smaller than the
        /// backing list's Count.
        /// </summary>
        private int _count;
        private Hashtable _getters;
        private Type _itemType;
        private PropertyDescriptorCollection _properties;
        private bool _allowEdit;
    }
}
