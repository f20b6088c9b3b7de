// Stand-in for DevExpress WPF Grid: the arguments and handlers of the grid and view events that the project handles.
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data;

namespace DevExpress.Xpf.Grid
{
    public class ItemsSourceChangedEventArgs : EventArgs
    {
        public ItemsSourceChangedEventArgs(object oldItemsSource, object newItemsSource)
        {
            OldItemsSource = oldItemsSource;
            NewItemsSource = newItemsSource;
        }

        public object OldItemsSource { get; }
        public object NewItemsSource { get; }
    }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public CurrentItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(int controllerRow, System.ComponentModel.CollectionChangeAction action)
        {
            ControllerRow = controllerRow;
            Action = action;
        }

        public int ControllerRow { get; }
        public System.ComponentModel.CollectionChangeAction Action { get; }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
    }

    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public class RowAllowEventArgs : RowEventArgs
    {
        public RowAllowEventArgs(int rowHandle, object row) : base(rowHandle, row)
        {
            Allow = true;
        }

        public bool Allow { get; set; }
    }

    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);

    /// <summary>What a mouse press on a view hit: a row (handle), a column, or nothing.</summary>
    public class GridViewHitInfoBase
    {
        public GridViewHitInfoBase(int rowHandle, ColumnBase column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public ColumnBase Column { get; }
        public bool InRow => RowHandle != DataControlBase.InvalidRowHandle;
    }

    public class TableViewHitInfo : GridViewHitInfoBase
    {
        public TableViewHitInfo(int rowHandle, ColumnBase column) : base(rowHandle, column) { }
    }

    public class TreeListViewHitInfo : GridViewHitInfoBase
    {
        public TreeListViewHitInfo(int rowHandle, ColumnBase column) : base(rowHandle, column) { }
    }

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public RowDoubleClickEventArgs(GridViewHitInfoBase hitInfo, MouseButton changedButton)
        {
            HitInfo = hitInfo;
            ChangedButton = changedButton;
        }

        public GridViewHitInfoBase HitInfo { get; }
        public MouseButton ChangedButton { get; }

        /// <summary>The view that raised the event.</summary>
        public new DataViewBase Source => base.Source as DataViewBase ?? View;

        internal DataViewBase View { get; set; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public enum GridMenuType { Column, RowCell, TotalSummary, GroupPanel, GroupFooter, FixedTotalSummary }

    /// <summary>The menu about to open for a view, and where.</summary>
    public class GridMenuInfo
    {
        public GridMenuInfo(GridMenuType menuType, DevExpress.Xpf.Bars.BarPopupBase menu, DataControlBase dataControl)
        {
            MenuType = menuType;
            Menu = menu;
            DataControl = dataControl;
        }

        public GridMenuType MenuType { get; }
        public DevExpress.Xpf.Bars.BarPopupBase Menu { get; }
        public DataControlBase DataControl { get; }
    }

    /// <summary>The menu of a cell: its row and column.</summary>
    public class GridCellMenuInfo : GridMenuInfo
    {
        public GridCellMenuInfo(DevExpress.Xpf.Bars.BarPopupBase menu, DataControlBase dataControl, RowData row, ColumnBase column)
            : base(GridMenuType.RowCell, menu, dataControl)
        {
            Row = row;
            Column = column;
        }

        public RowData Row { get; }
        public ColumnBase Column { get; }
    }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuEventArgs(GridMenuInfo menuInfo)
        {
            MenuInfo = menuInfo;
        }

        public GridMenuInfo MenuInfo { get; }
        public GridMenuType MenuType => MenuInfo.MenuType;
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class FocusedViewChangedEventArgs : RoutedEventArgs
    {
        public FocusedViewChangedEventArgs(DataViewBase oldView, DataViewBase newView)
        {
            OldView = oldView;
            NewView = newView;
        }

        public DataViewBase OldView { get; }
        public DataViewBase NewView { get; }
    }

    public delegate void FocusedViewChangedEventHandler(object sender, FocusedViewChangedEventArgs e);

    public class CustomFilterDisplayTextEventArgs : RoutedEventArgs
    {
        public CustomFilterDisplayTextEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public delegate void CustomFilterDisplayTextEventHandler(object sender, CustomFilterDisplayTextEventArgs e);

    public class CustomBestFitEventArgs : RoutedEventArgs
    {
        public CustomBestFitEventArgs(ColumnBase column)
        {
            Column = column;
        }

        public ColumnBase Column { get; }
    }

    public delegate void CustomBestFitEventHandler(object sender, CustomBestFitEventArgs e);
}
