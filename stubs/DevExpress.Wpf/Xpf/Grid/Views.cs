// Stand-in for DevExpress WPF Grid: the views of a data control (table view, tree list view), holding focus, scrolling position,
// sorting on header clicks, conditional formats and the hooks (behaviors, selection strategy, data provider) the project overrides.
// A view is its control's visual child and shows the rows in a plain list (GridViewPresenter), raising RowDoubleClick from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid.Native;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty =
            DependencyProperty.Register("FocusedRowHandle", typeof(int), typeof(DataViewBase),
                new PropertyMetadata(DataControlBase.InvalidRowHandle, (d, e) => ((DataViewBase)d).OnFocusedRowHandleChangedCore((int)e.OldValue)));
        public static readonly DependencyProperty TopRowIndexProperty =
            DependencyProperty.Register("TopRowIndex", typeof(int), typeof(DataViewBase), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnChooserStateProperty =
            DependencyProperty.Register("ColumnChooserState", typeof(object), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SearchStringProperty =
            DependencyProperty.Register("SearchString", typeof(string), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty AutoScrollOnSortingProperty =
            DependencyProperty.Register("AutoScrollOnSorting", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSearchPanelNavigationButtonsProperty =
            DependencyProperty.Register("ShowSearchPanelNavigationButtons", typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsColumnChooserVisibleProperty =
            DependencyProperty.Register("IsColumnChooserVisible", typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));

        DataControlBase dataControl;
        DataViewBehavior viewBehavior;
        SelectionStrategyBase selectionStrategy;
        DataProviderBase dataProvider;
        GridViewPresenter presenter;

        public event RowDoubleClickEventHandler RowDoubleClick;
        public event GridMenuEventHandler ShowGridMenu;
        public event CustomFilterDisplayTextEventHandler CustomFilterDisplayText;
        public event FocusedViewChangedEventHandler FocusedViewChanged;

        public DataControlBase DataControl
        {
            get { return dataControl; }
            internal set
            {
                dataControl = value;
                dataProvider = null;
                presenter?.Attach(value);
            }
        }

        // The presenter showing the rows is the view's only visual child, made when first measured.
        protected override int VisualChildrenCount => presenter != null ? 1 : 0;

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (presenter == null)
            {
                presenter = new GridViewPresenter(this);
                AddVisualChild(presenter);
                presenter.Attach(dataControl);
            }
            presenter.Measure(constraint);
            return presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            presenter?.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        internal void ClickColumnHeader(ColumnBase column, bool isShift, bool isCtrl)
        {
            OnColumnHeaderClick(column, isShift, isCtrl);
        }

        /// <summary>Raises RowDoubleClick for a double-click on the row of the handle.</summary>
        internal void RaiseRowDoubleClick(int rowHandle, System.Windows.Input.MouseButton button)
        {
            GridViewHitInfoBase hitInfo = this is TreeListView ? new TreeListViewHitInfo(rowHandle, null) : (GridViewHitInfoBase)new TableViewHitInfo(rowHandle, null);
            RaiseRowDoubleClick(new RowDoubleClickEventArgs(hitInfo, button) { View = this });
        }

        public int FocusedRowHandle
        {
            get { return (int)GetValue(FocusedRowHandleProperty); }
            set { SetValue(FocusedRowHandleProperty, value); }
        }

        public int TopRowIndex
        {
            get { return (int)GetValue(TopRowIndexProperty); }
            set { SetValue(TopRowIndexProperty, value); }
        }

        /// <summary>The last visible row: as many rows below the top one as the view shows (all, here).</summary>
        public int BottomRowIndex => Math.Max(TopRowIndex, (dataControl?.VisibleRowCount ?? 0) - 1);

        public object ColumnChooserState
        {
            get { return GetValue(ColumnChooserStateProperty); }
            set { SetValue(ColumnChooserStateProperty, value); }
        }

        public string SearchString
        {
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }

        public bool AutoScrollOnSorting
        {
            get { return (bool)GetValue(AutoScrollOnSortingProperty); }
            set { SetValue(AutoScrollOnSortingProperty, value); }
        }

        public bool ShowSearchPanelNavigationButtons
        {
            get { return (bool)GetValue(ShowSearchPanelNavigationButtonsProperty); }
            set { SetValue(ShowSearchPanelNavigationButtonsProperty, value); }
        }

        /// <summary>The view that has the focus: this one (detail views are not kept here).</summary>
        public DataViewBase FocusedView => this;

        public GridSortInfoCollection SortInfo => dataControl?.SortInfo;

        protected DataViewBehavior ViewBehavior => viewBehavior ?? (viewBehavior = CreateViewBehavior());

        protected SelectionStrategyBase SelectionStrategy => selectionStrategy ?? (selectionStrategy = CreateSelectionStrategy());

        protected internal DataProviderBase DataProviderBase => dataProvider ?? (dataProvider = CreateDataProviderCore());

        internal virtual DataProviderBase CreateDataProviderCore()
        {
            return new DataProviderBase(this);
        }

        protected abstract DataViewBehavior CreateViewBehavior();

        protected virtual SelectionStrategyBase CreateSelectionStrategy()
        {
            return new SelectionStrategyRow(this);
        }

        public void ShowColumnChooser()
        {
            SetValue(IsColumnChooserVisibleProperty, true);
        }

        protected virtual void OnFocusedRowHandleChangedCore(int oldRowHandle)
        {
            if (dataControl != null && dataControl.IsValidRowHandle(FocusedRowHandle))
                dataControl.CurrentItem = dataControl.GetRow(FocusedRowHandle);
        }

        /// <summary>
        /// A header click sorts by the column: ascending first, then flipping; without Shift or Ctrl
        /// the other sortings are dropped, with Ctrl the column's sorting is removed.
        /// </summary>
        protected virtual void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
        {
            if (!column.ActualAllowSorting || dataControl == null)
                return;
            GridSortInfoCollection sortInfo = dataControl.SortInfo;
            GridSortInfo existing = sortInfo.FirstOrDefault(s => s.FieldName == column.FieldName);
            if (isCtrl)
            {
                if (existing != null)
                    sortInfo.Remove(existing);
                column.SortOrder = ColumnSortOrder.None;
                return;
            }
            ListSortDirection direction = existing != null && existing.SortOrder == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            if (!isShift)
            {
                foreach (ColumnBase other in dataControl.Columns)
                    if (other != column)
                        other.SortOrder = ColumnSortOrder.None;
                sortInfo.Clear();
            }
            else if (existing != null)
                sortInfo.Remove(existing);
            sortInfo.Add(new GridSortInfo(column.FieldName, direction));
            column.SortOrder = direction == ListSortDirection.Ascending ? ColumnSortOrder.Ascending : ColumnSortOrder.Descending;
        }

        protected virtual void SetVisibleColumns(IList<ColumnBase> visibleColumns)
        {
            for (int i = 0; i < visibleColumns.Count; i++)
                visibleColumns[i].VisibleIndex = i;
        }

        protected virtual bool OnVisibleColumnsAssigned(bool changed)
        {
            return changed;
        }

        protected virtual void OnSelectionChanged(DevExpress.Data.SelectionChangedEventArgs e)
        {
        }

        protected virtual void OnDataReset()
        {
        }

        protected virtual bool OnDeserializeAllowProperty(AllowPropertyEventArgs e)
        {
            return e.Allow;
        }

        /// <summary>The columns of the view's control.</summary>
        public IList<ColumnBase> Columns => DataControl == null ? new List<ColumnBase>() : DataControl.Columns.Cast<ColumnBase>().ToList();

        /// <summary>The scrolling state of the rows' panel; none while nothing is shown.</summary>
        public System.Windows.Controls.Primitives.IScrollInfo GetScrollInfo()
        {
            return null;
        }

        public string GetColumnDisplayText(object value, ColumnBase column)
        {
            return GetColumnDisplayText(value, column, null);
        }

        /// <summary>The text of a cell value: the value formatted with the current culture.</summary>
        protected virtual string GetColumnDisplayText(object value, ColumnBase column, int? rowHandle)
        {
            // This stub ignores the column and the row handle. In DevExpress, the column's edit
            // settings and display format shape this text.
            return value is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.CurrentCulture) : value?.ToString() ?? string.Empty;
        }

        /// <summary>The value an auto filter row shows for a criteria: the compared value.</summary>
        protected virtual object GetAutoFilterValue(ColumnBase column, CriteriaOperator op)
        {
            return ((op as BinaryOperator)?.RightOperand as OperandValue)?.Value;
        }

        protected void RaiseRowDoubleClick(RowDoubleClickEventArgs e)
        {
            RowDoubleClick?.Invoke(this, e);
        }

        protected void RaiseShowGridMenu(GridMenuEventArgs e)
        {
            ShowGridMenu?.Invoke(this, e);
        }

        protected string RaiseCustomFilterDisplayText(object value)
        {
            var e = new CustomFilterDisplayTextEventArgs(value);
            CustomFilterDisplayText?.Invoke(this, e);
            return e.Value?.ToString();
        }
    }

    public abstract class GridViewBase : DataViewBase
    {
        readonly FormatConditionCollection formatConditions = new FormatConditionCollection();

        public GridControl Grid => DataControl as GridControl;

        public FormatConditionCollection FormatConditions => formatConditions;

        /// <summary>The columns rows are grouped by: none, as rows are not grouped here.</summary>
        public IList<GridColumn> GroupedColumns => new List<GridColumn>();
    }

    public enum GridViewNavigationStyle { Row, Cell, None }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty NavigationStyleProperty =
            DependencyProperty.Register("NavigationStyle", typeof(GridViewNavigationStyle), typeof(TableView), new PropertyMetadata(GridViewNavigationStyle.Cell));
        public static readonly DependencyProperty AutoWidthProperty =
            DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TableView), new PropertyMetadata(false));

        public TableView() { }

        /// <summary>A detail view of a master row.</summary>
        public TableView(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem, DataControlDetailDescriptor detailDescriptor)
        {
            DetailDescriptor = detailDescriptor;
        }

        internal DataControlDetailDescriptor DetailDescriptor { get; }

        public GridViewNavigationStyle NavigationStyle
        {
            get { return (GridViewNavigationStyle)GetValue(NavigationStyleProperty); }
            set { SetValue(NavigationStyleProperty, value); }
        }

        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        protected override DataViewBehavior CreateViewBehavior()
        {
            return new GridTableViewBehavior(this);
        }

        public static readonly DependencyProperty IsConditionalFormattingManagerVisibleProperty =
            DependencyProperty.Register("IsConditionalFormattingManagerVisible", typeof(bool), typeof(TableView), new PropertyMetadata(false));

        /// <summary>Opens the manager of the view's conditional formats (a flag here, as nothing is shown).</summary>
        public void ShowConditionalFormattingManager(ColumnBase column = null)
        {
            SetValue(IsConditionalFormattingManagerVisibleProperty, true);
        }

        /// <summary>The hit of an element inside the view: the row of its data context, if any.</summary>
        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            object row = (element as FrameworkElement)?.DataContext ?? (element as FrameworkContentElement)?.DataContext;
            // This stub always leaves the column null and finds the row only through the data
            // context. In DevExpress, the hit info also names the column and the kind of element
            // that was hit.
            return new TableViewHitInfo(DataControl?.FindRow(row) ?? DataControlBase.InvalidRowHandle, null);
        }
    }
}
