/*
 * Exposes the named columns of a PropertyBindingList to component-model data binding. Each
 * ColumnPropertyDescriptor holds a column name, its value type and a read-only flag. It forwards
 * reads to the owner's GetValue and writes to the owner's a, both keyed by that name, so row
 * objects need no real properties. Resetting and serialization are turned off.
 */
namespace MemoryProfilerUi
{
    using System;
    using System.Windows.Forms;
    using DevExpress.Data.Filtering;
    using DevExpress.Data.Filtering.Helpers;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.Generic;
	using GaltaVan.Diagnostics;
    internal partial class PropertyBindingList : ITypedList, IBindingList, IList, ICollection, IEnumerable
    {
        private sealed class ColumnPropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyBindingList owner;
            private readonly string propertyName;
            private readonly Type propertyType;
            private readonly bool isReadOnly;

            /// <summary>
            /// The descriptor has no attributes. The name is passed to the base class and also kept
            /// for lookups in the owner.
            /// </summary>
            internal ColumnPropertyDescriptor(PropertyBindingList owner, string name, Type propertyType, bool isReadOnly)
                : base(name, new Attribute[0])
            {
                this.owner = owner;
                this.propertyName = name;
                this.propertyType = propertyType;
                this.isReadOnly = isReadOnly;
            }
            
            public override Type ComponentType
            {
                get
                {
                    // Reports the descriptor's own runtime type, not the type of the row objects
                    // it reads from.
                    return base.GetType();
                }
            }
            
            public override bool IsReadOnly
            {
                get
                {
                    return this.isReadOnly;
                }
            }
            
            public override Type PropertyType
            {
                get
                {
                    return this.propertyType;
                }
            }
            
            /// <summary>
            /// Always false, to match ResetValue doing nothing.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            /// <summary>
            /// The value is found by column name in the owning list, so one descriptor serves every
            /// row.
            /// </summary>
            public override object GetValue(object component)
            {
                return this.owner.GetValue(component, this.propertyName);
            }
            
            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                // Writes go through the owner under the same column name used for reads.
                this.owner.a(component, this.propertyName, value);
            }
            
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
