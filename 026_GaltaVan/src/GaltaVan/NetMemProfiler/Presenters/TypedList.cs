/*
 * Exposes a fixed set of named columns over the items of a bulk observable collection, so that
 * data binding through ITypedList sees virtual properties instead of reflecting over the items'
 * type. A subclass passes Property entries to the protected constructor, which turns each one into
 * a nested descriptor and stores them in a single collection. Each descriptor forwards reads and
 * writes back to the owning list's GetValue and SetValue, along with its field name. One subclass
 * implementation therefore serves every column.
 */
using System;
using System.ComponentModel;

using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Provides typed access to a <see cref="BulkObservableCollection{T}"/>.
    /// </summary>
    /// <typeparam name="T">The item type. It is recommended that
    /// <typeparamref name="T"/> implements <see cref="INotifyPropertyChanged"/> to 
    /// enable updates when properties are modified directly on items.</typeparam>
    public abstract class TypedList<T> : BulkObservableCollection<T>, ITypedList
    {
        /// <summary>
        /// Represents one published column; the descriptor holds no value logic of its own and uses
        /// the field string as the key when calling the owner.
        /// </summary>
        sealed class ListPropertyDescriptor : PropertyDescriptor
        {
            TypedList<T> owner;
            string field;
            Type propertyType;
            bool isReadOnly;

            /// <summary>
            /// The field string becomes the descriptor's Name, and no attributes are attached.
            /// </summary>
            internal ListPropertyDescriptor(TypedList<T> owner,
                string field, Type propertyType, bool isReadOnly)
                : base(field, new Attribute[0])
            {
                this.owner = owner;
                this.field = field;
                this.propertyType = propertyType;
                this.isReadOnly = isReadOnly;
            }

            public override Type ComponentType { get { return typeof(T); } }

            public override bool IsReadOnly { get { return isReadOnly; } }

            public override Type PropertyType { get { return propertyType; } }

            /// <summary>
            /// Values cannot be reset, so ResetValue does nothing; ShouldSerializeValue also always
            /// reports false.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }
            public override object GetValue(object component)
            {
                return owner.GetValue(component, field);
            }

            public override void ResetValue(object component){}

            public override void SetValue(object component, object value)
            {
                owner.SetValue(component, field, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
        /// <summary>
        /// Provides metadata for an objects property that should be published via the ITypedList
        /// </summary>
        protected sealed class Property
        {
            string field;
            Type propertyType;
            bool m_isReadOnly;

            /// <summary>
            /// Columns default to read-only here; for example, new Property("Size", typeof(long))
            /// yields a descriptor whose IsReadOnly is true.
            /// </summary>
            public Property(string field, Type propertyType)
            {
                this.field = field;
                this.propertyType = propertyType;
                this.m_isReadOnly = true;
            }
            public Property(string field, Type propertyType, bool isReadOnly)
            {
                this.field = field;
                this.propertyType = propertyType;
                this.m_isReadOnly = isReadOnly;
            }

            public string Field { get { return field; } }
            public Type PropertyType { get { return propertyType; } }
            public bool IsReadOnly { get { return m_isReadOnly; } }
        }

        readonly PropertyDescriptorCollection propDescrCollection;

        /// <summary>
        /// Called by every descriptor's GetValue with the column's field name; implementations
        /// branch on that string to pick the value from the component.
        /// </summary>
        public abstract object GetValue(object component, string field);

        protected abstract void SetValue(object component, string field, object value);

        /// <summary>
        /// Builds one descriptor per entry in array order, so the i-th column of the binding comes
        /// from properties[i]; an empty array yields an empty collection.
        /// </summary>
        protected TypedList(Property[] properties)
        {
            ListPropertyDescriptor[] propDescr = new ListPropertyDescriptor[properties.Length];
            int i;
            Property property;
            for (i = 0; i < properties.Length; i++)
            {
                property = properties[i];

                propDescr[i] = new ListPropertyDescriptor(this,
                    property.Field, property.PropertyType, property.IsReadOnly);
            }
            this.propDescrCollection = new PropertyDescriptorCollection(propDescr);
        }

        public TypedList()
        {
        }

        #region ITypedList Members

        /// <summary>
        /// listAccessors is ignored, and every call returns the same collection built in the
        /// constructor.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(
            PropertyDescriptor[] listAccessors)
        {
            return this.propDescrCollection;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
