// Stand-in for DevExpress WPF Grid internals: a view's behavior (column ordering), its row selection strategy, and the
// master-detail containers a detail view is made with.
using System;
using System.Linq;
using DevExpress.Xpf.Data;

namespace DevExpress.Xpf.Grid.Native
{
    /// <summary>The view-specific rules of a view; here the order of visible columns.</summary>
    public abstract class DataViewBehavior
    {
        protected DataViewBehavior(DataViewBase view)
        {
            View = view;
        }

        public DataViewBase View { get; }

        /// <summary>Orders two columns for display: by VisibleIndex, when both have one.</summary>
        protected virtual int? VisibleComparisonCore(BaseColumn x, BaseColumn y)
        {
            if (x == null || y == null || x.VisibleIndex < 0 || y.VisibleIndex < 0)
                return null;
            return x.VisibleIndex.CompareTo(y.VisibleIndex);
        }
    }

    public class GridTableViewBehavior : DataViewBehavior
    {
        public GridTableViewBehavior(TableView view) : base(view) { }
    }

    /// <summary>How a view selects rows: it adds row handles to its data provider's selection.</summary>
    public abstract class SelectionStrategyBase
    {
        protected SelectionStrategyBase(DataViewBase view)
        {
            View = view;
        }

        protected DataViewBase View { get; }

        protected DataProviderBase DataProviderBase => View.DataProviderBase;

        /// <summary>The number of data rows of the view's control.</summary>
        protected int DataRowCount => View.DataControl?.VisibleRowCount ?? 0;

        /// <summary>Runs a batch of selection changes, then reports the selection once.</summary>
        protected void DoSelectionAction(Action action)
        {
            DataProviderBase.Selection.BeginSelection();
            try
            {
                action();
            }
            finally
            {
                DataProviderBase.Selection.EndSelection();
            }
        }

        protected void ClearSelection()
        {
            DataProviderBase.Selection.Clear();
        }

        protected void SelectRow(int rowHandle)
        {
            DataProviderBase.Selection.SetSelected(rowHandle, true);
        }

        protected virtual void SelectAllRows()
        {
            DoSelectionAction(() =>
            {
                ClearSelection();
                for (int i = 0; i < DataRowCount; i++)
                    SelectRow(i);
            });
        }

        public virtual void SelectRange(int startRowHandle, int endRowHandle)
        {
            DoSelectionAction(() =>
            {
                for (int i = Math.Min(startRowHandle, endRowHandle); i <= Math.Max(startRowHandle, endRowHandle); i++)
                    SelectRow(i);
            });
        }

        public virtual void SelectOnlyThisRange(int startRowHandle, int endRowHandle)
        {
            DoSelectionAction(() =>
            {
                ClearSelection();
                for (int i = Math.Min(startRowHandle, endRowHandle); i <= Math.Max(startRowHandle, endRowHandle); i++)
                    SelectRow(i);
            });
        }
    }

    public class SelectionStrategyRow : SelectionStrategyBase
    {
        public SelectionStrategyRow(DataViewBase view) : base(view) { }
    }

    /// <summary>The element a detail grid is cloned from.</summary>
    public interface IDataControlOriginationElement
    {
    }

    /// <summary>A value offered by the Excel-style column filter; GetComputedValue is what it filters by.</summary>
    public abstract class ExcelColumnFilterServiceValueBase
    {
        protected ExcelColumnFilterServiceValueBase(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }

        public abstract object GetComputedValue();
    }

    /// <summary>The root node of the rows of a master view, that a detail view is made with.</summary>
    public class MasterNodeContainer
    {
    }

    /// <summary>The data item of the rows of a master view, that a detail view is made with.</summary>
    public class MasterRowsContainer
    {
    }
}

namespace DevExpress.Xpf.Grid
{
    public class TreeListViewBehavior : Native.DataViewBehavior
    {
        public TreeListViewBehavior(TreeListView view) : base(view) { }
    }
}
