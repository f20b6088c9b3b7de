/*
 * Exposes named properties of the items in a BindingItemList to Windows Forms data binding through
 * a PropertyDescriptor that hands each read and write back to the owning list by property name.
 * The descriptor holds no values of its own; the owning list decides how each item's value is
 * fetched and stored.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.UI;

using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Data;

namespace MemoryProfilerPresenters
{
	#region BindingItemList class

	partial class BindingItemList : ITypedList, IBindingList
	{
		#region ItemPropertyDescriptor class
		/// <summary>
		/// This class is needed so you can bind to a named property of 
		/// the class that implements ITypedList.
		/// </summary>
		private sealed class ItemPropertyDescriptor : PropertyDescriptor
		{
			private readonly BindingItemList _outer;
			private readonly string _propName;
			private readonly Type _propType;
			private readonly bool _readOnly;

			/// <summary>
			/// Passes an empty attribute array to the base, so the descriptor carries nothing
			/// beyond its name, type and read-only flag.
			/// </summary>
			internal ItemPropertyDescriptor(BindingItemList outer, string name, Type type, bool readOnly)
				: base(name, new Attribute[]{})
			{
				_outer = outer;
				this._propName = name;
				this._propType = type;
				this._readOnly = readOnly;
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
					return _readOnly;
				}
			}

			public override Type PropertyType
			{
				get
				{
					return this._propType;
				}
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			/// <summary>
			/// The component is passed on unchanged with the stored name, so one descriptor serves
			/// every item.
			/// </summary>
			public override object GetValue(object component)
			{
				return _outer.GetValue(component, _propName);
			}

			/// <summary>
			/// Does nothing, which matches CanResetValue reporting that no value can be reset.
			/// </summary>
			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
				_outer.SetValue(component, _propName, value);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
		#endregion
	}
	#endregion
}
