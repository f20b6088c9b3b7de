/*
 * Supplies a PropertyDescriptor, nested in BindableTypeList, that holds only a name, a type and a
 * read-only flag. GetValue and SetValue pass the component and the stored name to the owning
 * list's GetValue and SetPropertyValue, so the list itself decides how each item yields or takes
 * that property. The descriptor is created with an empty attribute array, and it reports that
 * values can neither be reset nor need serializing.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace App.Views
{
    internal partial class BindableTypeList : ITypedList, IBindingList, IList, ICollection, IEnumerable
    {
        private sealed class DelegatingPropertyDescriptor : PropertyDescriptor
        {
            private BindableTypeList m_owner;
            private string m_name;
            private Type m_propertyType;
            private bool m_isReadOnly;

            /// <summary>
            /// The owner must be non-null for GetValue and SetValue to work. The name is both the
            /// descriptor's name and the key handed back to the owner on every read and write.
            /// </summary>
            internal DelegatingPropertyDescriptor(BindableTypeList owner, string name, Type propertyType, bool isReadOnly)
                : base(name, new Attribute[0])
            {
                m_owner = owner;
                m_name = name;
                m_propertyType = propertyType;
                m_isReadOnly = isReadOnly;
            }

            public override Type ComponentType
            {
                get { return GetType(); }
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
                return m_owner.GetValue(component, m_name);
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                m_owner.SetPropertyValue(component, m_name, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
