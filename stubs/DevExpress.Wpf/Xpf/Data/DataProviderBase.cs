// Stand-in for DevExpress WPF Data: the data provider of a view: the selection of its data controller and the descriptions of the row fields.
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Selection;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Data
{
    /// <summary>A field of the rows, and the descriptor that reads it.</summary>
    public class DataColumnInfo
    {
        public DataColumnInfo(PropertyDescriptor propertyDescriptor)
        {
            PropertyDescriptor = propertyDescriptor;
        }

        public string Name => PropertyDescriptor.Name;
        public PropertyDescriptor PropertyDescriptor { get; }
    }

    public class DataColumnInfoCollection
    {
        readonly PropertyDescriptorCollection properties;

        internal DataColumnInfoCollection(PropertyDescriptorCollection properties)
        {
            this.properties = properties;
        }

        /// <summary>The field of that name, or null.</summary>
        public DataColumnInfo this[string name]
        {
            get
            {
                PropertyDescriptor p = properties?.Find(name, false);
                return p == null ? null : new DataColumnInfo(p);
            }
        }
    }

    public class DataProviderBase
    {
        public DataProviderBase() { }

        public DataProviderBase(DataViewBase view)
        {
            View = view;
        }

        public DataViewBase View { get; }

        /// <summary>The selected row handles (those of the data controller of the view's control).</summary>
        public SelectionController Selection => View?.DataControl?.DataController.Selection;

        /// <summary>The fields of the rows, read from the first row.</summary>
        public DataColumnInfoCollection Columns
        {
            get
            {
                IList list = View?.DataControl?.DataController.ListSource;
                object row = list != null && list.Count > 0 ? list[0] : null;
                return new DataColumnInfoCollection(row == null ? null : TypeDescriptor.GetProperties(row));
            }
        }
    }
}
