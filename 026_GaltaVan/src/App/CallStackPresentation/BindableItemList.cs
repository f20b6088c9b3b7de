/*
 * Routes value reads and writes for one named column back to the owning list's GetValue and
 * SetValue, so data binding sees each list column as a property. The property type and read-only
 * flag are fixed at construction, values can never be reset, and serialization is never requested.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace App.CallStackPresentation
{
    internal partial class BindableItemList : ITypedList, IBindingList, IList, ICollection, IEnumerable
    {
        private sealed class ListPropertyDescriptor : PropertyDescriptor
        {
            private readonly BindableItemList m_list;
            private readonly string m_name;
            private readonly Type m_propertyType;
            private readonly bool m_isReadOnly;

            internal ListPropertyDescriptor(BindableItemList list, string name, Type propertyType, bool isReadOnly)
                : base(name, new Attribute[0])
            {
                m_list = list;
                m_name = name;
                m_propertyType = propertyType;
                m_isReadOnly = isReadOnly;
            }

            public override Type ComponentType
            {
                get { return this.GetType(); }
            }

            public override bool IsReadOnly
            {
                get { return m_isReadOnly; }
            }

            public override Type PropertyType
            {
                get { return m_propertyType; }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                // Only the column name is passed along, so one descriptor class serves every
                // column and the list decides how the component is read.
                return m_list.GetValue(component, m_name);
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                m_list.SetValue(component, m_name, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
