/*
 * Describes one grid column by its horizontal alignment, which defaults to Left. The nested
 * converter lets designers show and serialize a column: a property grid shows it as fixed text
 * that can be expanded, and designer code recreates it with a call to the one-argument
 * constructor.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;

namespace GaltaVan.UI.Layouts
{
	// a 1-dimensional layout
	[TypeConverter(typeof(GridColumn.GridColumnConverter))]
	
	public class GridColumn
	{
		HorizontalAlignment alignment;
	    public HorizontalAlignment Alignment 
	    {
	        get { return alignment; } 
	        set { alignment = value; }
	    }
		
		public GridColumn(HorizontalAlignment alignment)
		{
			this.alignment = alignment;
		}
		public GridColumn()
		{
			alignment = HorizontalAlignment.Left;
		}
        #region typeconvert
		   /// <summary>
        /// Define the properties of a GridColumn in the extended properties 
        /// of a ControlComposition.
        /// Partly inspired by examples from "Component developer's guide -- 
        /// Implementing a Type converter". 
        /// </summary>
        internal sealed class GridColumnConverter : ExpandableObjectConverter
        {
            /// <summary>
            /// Conversion from other types is left entirely to ExpandableObjectConverter.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type t)
            {
                return base.CanConvertFrom(context,t);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo info, object value)
            {
                return base.ConvertFrom(context, info, value);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // Adds string and InstanceDescriptor to the target types the base converter
                // supports; ConvertTo handles both.
                if (destinationType == typeof(string) || 
                    destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) )
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
					   // Every column gets the same text whatever its alignment; the alignment
					   // appears when the property is expanded.
					   return "(GridColumn)";
                }
                else if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) )
                {
                    // value must be a GridColumn, or this cast throws InvalidCastException.
                    GridColumn gd = (GridColumn)value;
				    Type[] args = { typeof(HorizontalAlignment)};
				    // Finds the GridColumn(HorizontalAlignment) constructor, so the serialized
				    // code rebuilds the column with its current alignment, which is its only
				    // state.
				    MemberInfo constructor = typeof(GridColumn).GetConstructor(args);
                
                    return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructor, 
                        new object[] { gd.Alignment,  });
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

        }
		#endregion
		
	}
}
