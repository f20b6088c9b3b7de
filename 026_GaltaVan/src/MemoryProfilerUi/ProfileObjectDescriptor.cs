/*
 * Exposes profile rows (EZ) as twelve bindable columns, reading each value through the row's D
 * method, and lets only the Collect column be written. Setting Collect stores the value on the
 * row. Then, for an Om row its B, or for an OW row its u, goes to one of two e methods chosen by
 * the new boolean.
 */
using System;

namespace MemoryProfilerUi
{

	internal sealed partial class ProfileObjectDescriptor : PropertyBindingList
	{
	    static ProfileObjectDescriptor()
		{
		    PropertyDescriptors = new ColumnInfo[12];
		    PropertyDescriptors[0] = new ColumnInfo("IsResource", typeof(bool));
            // The only column built with a third argument, false. Collect is also the only field
            // SetValue2 accepts.
            PropertyDescriptors[1] = new ColumnInfo("Collect", typeof(bool), false);
			PropertyDescriptors[2] = new ColumnInfo("Namespace", typeof(string));
			PropertyDescriptors[3] = new ColumnInfo("Name", typeof(string));
			PropertyDescriptors[4] = new ColumnInfo("TotalInstancesCount", typeof(int));
			PropertyDescriptors[5] = new ColumnInfo("LiveInstancesCount", typeof(int));
			PropertyDescriptors[6] = new ColumnInfo("TotalBytesCount", typeof(long));
			PropertyDescriptors[7] = new ColumnInfo("LiveBytesCount", typeof(long));
			PropertyDescriptors[8] = new ColumnInfo("AllocsPerSec", typeof(System.Double));
			PropertyDescriptors[9] = new ColumnInfo("BytesPerSec", typeof(System.Double));
			PropertyDescriptors[10] = new ColumnInfo("DisposedInstancesCount", typeof(int));
			PropertyDescriptors[11] = new ColumnInfo("UndisposedInstancesCount", typeof(int));
		}

		public override object GetValue(object item, string fieldName)
		{
		    EZ row = (EZ) item;
		    return row.D(fieldName, true, l.MV());
		}
		/// <summary>
		/// For Om and OW rows, value must be a boxed bool, since it is unboxed to choose the call.
		/// Any field other than Collect throws InvalidOperationException naming the field.
		/// </summary>
		protected override void SetValue2(object item, string fieldName, object value)
		{
		    switch (fieldName)
		    {
                case "Collect":
		            EZ row = (EZ) item;
		            row.t = value;
		            if (row is Om)
		            {
		                if ((bool) value)
		                {
		                    e.vJ(((Om) row).B);
		                }
		                else
		                {
		                    e.vc(((Om) row).B);
		                }
		            }
		            else if (row is OW)
		            {
		                if ((bool)value)
		                {
		                    e.vi(((OW) row).u);
		                }
                        else
                        {
                            e.vW(((OW)row).u);
                        }
		            }
                    break;
		        default:
                    throw new InvalidOperationException("The field '" + fieldName + "' is readonly.");
		    }
		}
	}
}
