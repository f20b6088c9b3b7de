// Stand-in for DevExpress WPF Grid: the data controls (grid, tree list). Rows are the items of ItemsSource, row handles their
// indexes (a tree list's: its visible nodes); selection, current item, sorting info, summaries and layout callbacks are kept as the
// callers use them. The control shows its view, which shows the rows (see GridViewPresenter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.Serialization;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, MultipleRow, Cell }

    public interface IBandsOwner
    {
        IList BandsCore { get; }
    }

    public abstract class DataControlBase : Control, IBandsOwner
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControlBase),
                new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DataControlBase)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(object), typeof(DataControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DataControlBase)d).OnCurrentItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(MultiSelectMode), typeof(DataControlBase), new PropertyMetadata(MultiSelectMode.None));
        public static readonly DependencyProperty FilterCriteriaProperty =
            DependencyProperty.Register("FilterCriteria", typeof(CriteriaOperator), typeof(DataControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DataControlBase)d).FilterChanged?.Invoke(d, new RoutedEventArgs())));
        public static readonly DependencyProperty FilterStringProperty =
            DependencyProperty.Register("FilterString", typeof(string), typeof(DataControlBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsFilterEnabledProperty =
            DependencyProperty.Register("IsFilterEnabled", typeof(bool), typeof(DataControlBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(DataViewBase), typeof(DataControlBase),
                new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue)));

        readonly DataController dataController = new DataController();
        readonly GridColumnCollection columns = new GridColumnCollection();
        readonly GridControlBandCollection bands = new GridControlBandCollection();
        readonly GridSortInfoCollection sortInfo = new GridSortInfoCollection();
        readonly GridSummaryItemCollection totalSummary = new GridSummaryItemCollection();
        readonly List<object> mruFilters = new List<object>();
        int dataUpdateLock;

        protected DataControlBase()
        {
            dataController.Selection.SelectionChanged += (s, e) =>
                OnSelectionChanged(new GridSelectionChangedEventArgs(InvalidRowHandle, System.ComponentModel.CollectionChangeAction.Refresh));
            columns.CollectionChanged += (s, e) => AttachColumns(e.NewItems, null);
            bands.CollectionChanged += (s, e) => AttachColumns(e.NewItems, null);
        }

        void AttachColumns(IList items, BandBase band)
        {
            if (items == null)
                return;
            foreach (BaseColumn c in items)
            {
                c.DataControl = this;
                if (c is BandBase b)
                    foreach (GridColumn bc in b.Columns)
                        bc.DataControl = this;
            }
            NotifyColumnLayout();
        }

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;
        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event CurrentItemChangedEventHandler CurrentItemChanged;
        public event GridSelectionChangedEventHandler SelectionChanged;
        public event RoutedEventHandler FilterChanged;
        public event RoutedEventHandler EndSorting;
        public event RoutedEventHandler AsyncOperationStarted;
        public event RoutedEventHandler AsyncOperationCompleted;

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        public MultiSelectMode SelectionMode
        {
            get { return (MultiSelectMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public string FilterString
        {
            get { return (string)GetValue(FilterStringProperty); }
            set { SetValue(FilterStringProperty, value); }
        }

        public bool IsFilterEnabled
        {
            get { return (bool)GetValue(IsFilterEnabledProperty); }
            set { SetValue(IsFilterEnabledProperty, value); }
        }

        /// <summary>The filters used recently (most recent first).</summary>
        public IList<object> MRUFilters => mruFilters;

        public void ClearMRUFilter()
        {
            mruFilters.Clear();
        }

        /// <summary>True until the control has been loaded.</summary>
        protected bool IsLoading => !IsLoaded;

        public DataViewBase View
        {
            get
            {
                var view = (DataViewBase)GetValue(ViewProperty);
                if (view == null)
                    SetValue(ViewProperty, view = CreateDefaultView());
                return view;
            }
            set { SetValue(ViewProperty, value); }
        }

        public DataController DataController => dataController;

        public GridColumnCollection Columns => columns;

        public GridControlBandCollection Bands => bands;

        IList IBandsOwner.BandsCore => bands;

        public GridSortInfoCollection SortInfo => sortInfo;

        public GridSummaryItemCollection TotalSummary => totalSummary;

        /// <summary>The selected items, in the order of their row handles.</summary>
        public IList SelectedItems => dataController.Selection.GetSelectedRows().Select(GetRow).ToList();

        public int VisibleRowCount => VisibleRowCountCore;

        /// <summary>
        /// Counts every row of the list source: this stub applies neither FilterCriteria nor
        /// SortInfo, unlike DevExpress, whose visible rows are the filtered and sorted ones.
        /// </summary>
        internal virtual int VisibleRowCountCore => dataController.VisibleCount;

        /// <summary>Raised when the rows are read anew (new ItemsSource, RefreshData).</summary>
        internal event EventHandler RowsRefreshed;

        /// <summary>Raised when columns are added, removed, shown or hidden.</summary>
        internal event EventHandler ColumnsLayoutChanged;

        internal void NotifyColumnLayout()
        {
            ColumnsLayoutChanged?.Invoke(this, EventArgs.Empty);
            OnColumnLayoutChanged();
        }

        // The view is the control's only visual child: it shows the rows.
        protected override int VisualChildrenCount => GetValue(ViewProperty) != null ? 1 : 0;

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return (DataViewBase)GetValue(ViewProperty);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            DataViewBase view = View;
            view.Measure(constraint);
            return view.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            View.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public bool IsAsyncOperationInProgress { get; private set; }

        protected abstract DataViewBase CreateDefaultView();

        void OnViewChanged(DataViewBase oldView, DataViewBase newView)
        {
            if (oldView != null)
            {
                oldView.DataControl = null;
                RemoveVisualChild(oldView);
            }
            if (newView != null)
            {
                newView.DataControl = this;
                AddVisualChild(newView);
            }
            InvalidateMeasure();
        }

        protected virtual void OnItemsSourceChanged(object oldValue, object newValue)
        {
            IList list = newValue as IList ?? (newValue as IEnumerable)?.Cast<object>().ToList();
            if (oldValue is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += OnSourceCollectionChanged;
            dataController.ListSource = list;
            dataController.Selection.Clear();
            RowsRefreshed?.Invoke(this, EventArgs.Empty);
            ItemsSourceChanged?.Invoke(this, new ItemsSourceChangedEventArgs(oldValue, newValue));
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshData();
        }

        /// <summary>Rereads the list source (a plain enumerable is copied again).</summary>
        public void RefreshData()
        {
            object source = ItemsSource;
            if (!(source is IList) && source is IEnumerable enumerable)
                dataController.ListSource = enumerable.Cast<object>().ToList();
            foreach (int h in dataController.Selection.GetSelectedRows())
                if (!IsValidRowHandle(h))
                    dataController.Selection.SetSelected(h, false);
            RowsRefreshed?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object oldValue, object newValue)
        {
            if (SelectionMode == MultiSelectMode.None)
            {
                BeginSelection();
                dataController.Selection.Clear();
                int handle = FindRow(newValue);
                if (handle != InvalidRowHandle)
                    dataController.Selection.SetSelected(handle, true);
                EndSelection();
            }
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(oldValue, newValue));
        }

        void OnCurrentItemChanged(object oldValue, object newValue)
        {
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(oldValue, newValue));
        }

        public object GetRow(int rowHandle)
        {
            return GetRowCore(rowHandle);
        }

        internal virtual object GetRowCore(int rowHandle)
        {
            return dataController.GetRow(rowHandle);
        }

        /// <summary>The row, once loaded; list sources here are loaded whole, so it is at once.</summary>
        public System.Threading.Tasks.Task<object> GetRowAsync(int rowHandle)
        {
            return System.Threading.Tasks.Task.FromResult(GetRow(rowHandle));
        }

        public bool IsValidRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < VisibleRowCount;
        }

        /// <summary>Group rows have negative handles; rows here are never grouped.</summary>
        public bool IsGroupRowHandle(int rowHandle)
        {
            return rowHandle < 0 && rowHandle != InvalidRowHandle;
        }

        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            // Visible index and row handle are one number here, as rows are never sorted or
            // grouped; in DevExpress they differ once the grid is sorted or grouped.
            return IsValidRowHandle(visibleIndex) ? visibleIndex : InvalidRowHandle;
        }

        public int FindRow(object row)
        {
            return FindRowCore(row);
        }

        internal virtual int FindRowCore(object row)
        {
            IList list = dataController.ListSource;
            int index = list == null || row == null ? -1 : list.IndexOf(row);
            return index < 0 ? InvalidRowHandle : index;
        }

        public int[] GetSelectedRowHandles()
        {
            return dataController.Selection.GetSelectedRows();
        }

        public void SelectItem(int rowHandle)
        {
            if (IsValidRowHandle(rowHandle))
                dataController.Selection.SetSelected(rowHandle, true);
        }

        public void UnselectItem(int rowHandle)
        {
            dataController.Selection.SetSelected(rowHandle, false);
        }

        /// <summary>Selection changes until EndSelection raise one SelectionChanged.</summary>
        public void BeginSelection()
        {
            dataController.Selection.BeginSelection();
        }

        public void EndSelection()
        {
            dataController.Selection.EndSelection();
        }

        /// <summary>Copies the display text of the rows in the range, one line a row, tab between cells.</summary>
        public void CopyRangeToClipboard(int startRowHandle, int endRowHandle)
        {
            var columns = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            var text = new System.Text.StringBuilder();
            for (int h = Math.Max(0, startRowHandle); h <= endRowHandle && IsValidRowHandle(h); h++)
                text.AppendLine(string.Join("\t", columns.Select(c => View.GetColumnDisplayText(GetCellValue(h, c.FieldName), c))));
            Clipboard.SetText(text.ToString());
        }

        /// <summary>The value of a row's field (a property of the row object).</summary>
        internal object GetCellValue(int rowHandle, string fieldName)
        {
            object row = GetRow(rowHandle);
            return row == null || fieldName == null ? null : System.ComponentModel.TypeDescriptor.GetProperties(row)[fieldName]?.GetValue(row);
        }

        public string GetCellDisplayText(int rowHandle, GridColumn column)
        {
            return View.GetColumnDisplayText(GetCellValue(rowHandle, column.FieldName), column);
        }

        protected virtual void OnSelectionChanged(GridSelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>Holds off refreshing until the matching EndDataUpdate.</summary>
        public void BeginDataUpdate()
        {
            dataUpdateLock++;
        }

        public void EndDataUpdate()
        {
            if (dataUpdateLock > 0 && --dataUpdateLock == 0)
                RefreshData();
        }

        protected internal virtual void OnColumnLayoutChanged()
        {
        }

        protected void RaiseEndSorting()
        {
            EndSorting?.Invoke(this, new RoutedEventArgs());
        }

        protected void RaiseAsyncOperation(bool started)
        {
            IsAsyncOperationInProgress = started;
            (started ? AsyncOperationStarted : AsyncOperationCompleted)?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>The type of a field, read from the first row that has it.</summary>
        internal Type GetFieldType(string fieldName)
        {
            object row = GetRow(0);
            return fieldName == null || row == null ? null : row.GetType().GetProperty(fieldName)?.PropertyType;
        }

        protected virtual void OnCustomShouldSerializeProperty(CustomShouldSerializePropertyEventArgs e)
        {
        }

        protected virtual bool OnDeserializeAllowProperty(AllowPropertyEventArgs e)
        {
            return e.Allow;
        }

        protected virtual void OnDeserializeStart(StartDeserializingEventArgs e)
        {
        }

        protected virtual void OnDeserializeEnd(EndDeserializingEventArgs e)
        {
        }

        /// <summary>Writes the layout (sorting and column visibility, width and order) as XML.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            GridLayoutSerializer.Save(this, stream);
        }

        public void SaveLayoutToXml(string path)
        {
            using (var s = File.Create(path))
                SaveLayoutToStream(s);
        }

        public void RestoreLayoutFromStream(Stream stream)
        {
            OnDeserializeStart(new StartDeserializingEventArgs());
            GridLayoutSerializer.Restore(this, stream, (name, dp) => OnDeserializeAllowProperty(new AllowPropertyEventArgs(name, dp)));
            OnDeserializeEnd(new EndDeserializingEventArgs());
            NotifyColumnLayout();
        }

        public void RestoreLayoutFromXml(string path)
        {
            using (var s = File.OpenRead(path))
                RestoreLayoutFromStream(s);
        }
    }

    public class GridControl : DataControlBase
    {
        readonly GridSummaryItemCollection groupSummary = new GridSummaryItemCollection();
        readonly GridGroupSummarySortInfoCollection groupSummarySortInfo = new GridGroupSummarySortInfoCollection();

        public event RowAllowEventHandler MasterRowExpanding;
        public event RowEventHandler MasterRowExpanded;
        public event RowAllowEventHandler MasterRowCollapsing;
        public event RowEventHandler MasterRowCollapsed;
        /// <summary>Raised by the real grid while it totals a Custom summary item; the stand-in draws no totals.</summary>
        public event CustomSummaryEventHandler CustomSummary;

        public GridControl() { }

        /// <summary>A detail grid, made from the element it is cloned from.</summary>
        public GridControl(Native.IDataControlOriginationElement originationElement)
        {
        }

        public GridSummaryItemCollection GroupSummary => groupSummary;

        public GridGroupSummarySortInfoCollection GroupSummarySortInfo => groupSummarySortInfo;

        /// <summary>The detail (master-detail) description; none unless set.</summary>
        public DataControlDetailDescriptor DetailDescriptor { get; set; }

        /// <summary>Set on a detail grid: the descriptor of its master row.</summary>
        public DataControlDetailDescriptor OwnerDetailDescriptor { get; internal set; }

        protected override DataViewBase CreateDefaultView()
        {
            return new TableView();
        }

        protected virtual BandsLayoutBase CreateBandsLayout()
        {
            return new GridControlBandsLayout();
        }

        protected virtual DevExpress.Xpf.Data.DataProviderBase CreateDataProvider()
        {
            return new DevExpress.Xpf.Data.DataProviderBase();
        }

        protected virtual void OnDefaultSortingChanged()
        {
        }

        public bool ExpandMasterRow(int rowHandle, DataControlDetailDescriptor descriptor = null)
        {
            if (DetailDescriptor == null || !IsValidRowHandle(rowHandle))
                return false;
            var allow = new RowAllowEventArgs(rowHandle, GetRow(rowHandle));
            MasterRowExpanding?.Invoke(this, allow);
            if (!allow.Allow)
                return false;
            expandedMasterRows.Add(rowHandle);
            MasterRowExpanded?.Invoke(this, new RowEventArgs(rowHandle, GetRow(rowHandle)));
            return true;
        }

        public bool CollapseMasterRow(int rowHandle, DataControlDetailDescriptor descriptor = null)
        {
            if (DetailDescriptor == null || !IsValidRowHandle(rowHandle))
                return false;
            var allow = new RowAllowEventArgs(rowHandle, GetRow(rowHandle));
            MasterRowCollapsing?.Invoke(this, allow);
            if (!allow.Allow)
                return false;
            expandedMasterRows.Remove(rowHandle);
            MasterRowCollapsed?.Invoke(this, new RowEventArgs(rowHandle, GetRow(rowHandle)));
            return true;
        }

        readonly HashSet<int> expandedMasterRows = new HashSet<int>();

        public bool IsMasterRowExpanded(int rowHandle, DataControlDetailDescriptor descriptor = null)
        {
            return expandedMasterRows.Contains(rowHandle);
        }

        /// <summary>Expands or collapses a master row, through the cancellable Expanding/Collapsing events.</summary>
        public void SetMasterRowExpanded(int rowHandle, bool expand, DataControlDetailDescriptor descriptor = null)
        {
            if (expand)
                ExpandMasterRow(rowHandle, descriptor);
            else
                CollapseMasterRow(rowHandle, descriptor);
        }

        /// <summary>The detail grid of an expanded master row: the grid of the detail descriptor.</summary>
        public DataControlBase GetDetail(int rowHandle, DataControlDetailDescriptor descriptor = null)
        {
            // Every expanded master row gives the same grid here, the descriptor's own, whereas
            // DevExpress makes a separate detail grid for each expanded master row.
            return IsMasterRowExpanded(rowHandle) ? (descriptor ?? DetailDescriptor)?.DataControl : null;
        }

        /// <summary>The grid whose detail this grid is (itself at the top).</summary>
        public DataControlBase GetMasterGrid()
        {
            return OwnerDetailDescriptor?.MasterControl ?? this;
        }

        /// <summary>Rows are not grouped here: a group row handle stands for no data row.</summary>
        public int GetDataRowHandleByGroupRowHandle(int groupRowHandle)
        {
            return IsGroupRowHandle(groupRowHandle) ? InvalidRowHandle : groupRowHandle;
        }

        /// <summary>The grouping level of a row: 0, as rows are not grouped here.</summary>
        public int GetRowLevelByRowHandle(int rowHandle)
        {
            return 0;
        }

        /// <summary>Rows are not grouped here, so there is no group row to expand or collapse.</summary>
        public bool ExpandGroupRow(int rowHandle)
        {
            return false;
        }

        public bool CollapseGroupRow(int rowHandle)
        {
            return false;
        }

        public void ExpandAllGroups()
        {
        }

        public void ClearColumnFilter(ColumnBase column)
        {
            // This stub clears the whole filter, not only this column's conditions as DevExpress
            // does, so the other columns' filters go too.
            FilterCriteria = null;
        }
    }

    public class TreeListControl : DataControlBase
    {
        public new TreeListView View
        {
            get { return base.View as TreeListView; }
            set { base.View = value; }
        }

        protected override DataViewBase CreateDefaultView()
        {
            return new TreeListView();
        }

        // Row handles of a tree list number its visible (expanded) nodes; a row is a node's content.
        internal override int VisibleRowCountCore => View?.VisibleNodes().Count() ?? 0;

        internal override object GetRowCore(int rowHandle)
        {
            return View?.GetNodeByRowHandle(rowHandle)?.Content;
        }

        internal override int FindRowCore(object row)
        {
            return row == null ? InvalidRowHandle : View?.GetNodeByContent(row)?.RowHandle ?? InvalidRowHandle;
        }
    }

    /// <summary>The master-detail description of a grid (its detail grid).</summary>
    public class DataControlDetailDescriptor : DependencyObject
    {
        public DataControlBase DataControl { get; set; }

        /// <summary>The grid whose rows this descriptor details.</summary>
        public DataControlBase MasterControl { get; set; }
    }

    public abstract class BandsLayoutBase
    {
        protected virtual void MoveColumnTo(BaseColumn source, BaseColumn target, Native.BandedViewDropPlace dropPlace, HeaderPresenterType moveFrom, bool useLegacyColumnVisibleIndexes)
        {
            // Ignores dropPlace and moveFrom and takes the target's visible index whatever the
            // side; in DevExpress the drop place decides where the column lands beside the target.
            if (target != null)
                source.VisibleIndex = target.VisibleIndex;
        }

        protected virtual void MoveBandTo(BandBase source, BandBase target, Native.BandedViewDropPlace dropPlace, HeaderPresenterType moveFrom, bool useLegacyColumnVisibleIndexes)
        {
            if (target != null)
                source.VisibleIndex = target.VisibleIndex;
        }
    }

    public class GridControlBandsLayout : BandsLayoutBase
    {
    }

    public enum HeaderPresenterType { Headers, ColumnChooser, GroupPanel }
}

namespace DevExpress.Xpf.Grid.Native
{
    public enum BandedViewDropPlace { None, Left, Right, Top, Bottom }
}
