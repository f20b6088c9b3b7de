// Stand-in for DevExpress WPF Grid: what a row and a cell of a view bind to (the row handle, the row object), and the row element.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    /// <summary>A row handle, or none (a null Value) for rows that have no handle.</summary>
    public class RowHandle
    {
        public RowHandle(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class RowData : DependencyObject
    {
        public RowData(DataViewBase view, int rowHandle)
        {
            View = view;
            RowHandle = new RowHandle(rowHandle);
        }

        public DataViewBase View { get; }
        public RowHandle RowHandle { get; }

        /// <summary>The row object of the handle.</summary>
        public object Row => View?.DataControl?.GetRow(RowHandle.Value);

        public object DataContext => Row;
    }

    /// <summary>What a cell editor binds to: its row and column.</summary>
    public class EditGridCellData : DependencyObject
    {
        public EditGridCellData(RowData rowData, ColumnBase column)
        {
            RowData = rowData;
            Column = column;
        }

        public RowData RowData { get; }
        public ColumnBase Column { get; }
    }

    /// <summary>The element of a row; its DataContext is the row's data.</summary>
    public class RowControl : Control
    {
    }

    /// <summary>What a group row's value binds to: the row data, column and value.</summary>
    public class GridGroupValueData : DependencyObject
    {
        public GridGroupValueData(RowData rowData, ColumnBase column, object value)
        {
            RowData = rowData;
            Column = column;
            Value = value;
        }

        public RowData RowData { get; }
        public ColumnBase Column { get; }
        public object Value { get; }
    }
}
