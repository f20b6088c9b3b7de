// Stand-in for DevExpress WPF Grid: columns, bands, sort infos and summary items, as dependency objects that the grid and its layout code read;
// a column's sort order is kept in its grid's SortInfo, which the view sorts its rows by.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using DevExpress.Data;
using DevExpress.Xpf.Core.Serialization;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Marks a column or band property that the grid's UI can change (and a layout saves).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GridUIPropertyAttribute : Attribute
    {
    }

    /// <summary>What columns and bands share: owner grid, visibility, header, layout callbacks.</summary>
    public abstract class BaseColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(BaseColumn), new PropertyMetadata(true, (d, e) => ((BaseColumn)d).OnVisibleChanged()));
        public static readonly DependencyProperty VisibleIndexProperty =
            DependencyProperty.Register("VisibleIndex", typeof(int), typeof(BaseColumn), new PropertyMetadata(-1));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(BaseColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(BaseColumn), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ShowInColumnChooserProperty =
            DependencyProperty.Register("ShowInColumnChooser", typeof(bool), typeof(BaseColumn), new PropertyMetadata(true));

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public int VisibleIndex
        {
            get { return (int)GetValue(VisibleIndexProperty); }
            set { SetValue(VisibleIndexProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public bool ShowInColumnChooser
        {
            get { return (bool)GetValue(ShowInColumnChooserProperty); }
            set { SetValue(ShowInColumnChooserProperty, value); }
        }

        /// <summary>The band this column or band sits in (null at the top level).</summary>
        public BandBase ParentBand { get; internal set; }

        /// <summary>The grid whose columns or bands hold this one.</summary>
        public DataControlBase DataControl { get; internal set; }

        public DataViewBase View => DataControl?.View;

        protected virtual void OnVisibleChanged()
        {
            DataControl?.NotifyColumnLayout();
        }

        protected internal virtual bool OnDeserializeAllowProperty(AllowPropertyEventArgs e)
        {
            return e.Allow;
        }
    }

    public abstract class ColumnBase : BaseColumn
    {
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SortOrderProperty =
            DependencyProperty.Register("SortOrder", typeof(ColumnSortOrder), typeof(ColumnBase),
                new PropertyMetadata(ColumnSortOrder.None, (d, e) => ((ColumnBase)d).OnSortOrderChanged()));
        public static readonly DependencyProperty AllowSortingProperty =
            DependencyProperty.Register("AllowSorting", typeof(DevExpress.Utils.DefaultBoolean), typeof(ColumnBase), new PropertyMetadata(DevExpress.Utils.DefaultBoolean.Default));
        public static readonly DependencyProperty ColumnFilterModeProperty =
            DependencyProperty.Register("ColumnFilterMode", typeof(ColumnFilterMode), typeof(ColumnBase), new PropertyMetadata(ColumnFilterMode.Value));

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(ColumnBase), new PropertyMetadata(null));

        /// <summary>The template of the column's cells, in place of the field's text; a cell's DataContext is its row.</summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public ColumnSortOrder SortOrder
        {
            get { return (ColumnSortOrder)GetValue(SortOrderProperty); }
            set { SetValue(SortOrderProperty, value); }
        }

        public DevExpress.Utils.DefaultBoolean AllowSorting
        {
            get { return (DevExpress.Utils.DefaultBoolean)GetValue(AllowSortingProperty); }
            set { SetValue(AllowSortingProperty, value); }
        }

        /// <summary>A column's sort order is its entry in the grid's SortInfo: set, changed (in place) or removed with it.</summary>
        void OnSortOrderChanged()
        {
            GridSortInfoCollection sortInfo = DataControl?.SortInfo;
            if (sortInfo == null || string.IsNullOrEmpty(FieldName))
                return;
            GridSortInfo existing = sortInfo.FirstOrDefault(s => s.FieldName == FieldName);
            if (SortOrder == ColumnSortOrder.None)
            {
                if (existing != null)
                    sortInfo.Remove(existing);
                return;
            }
            var direction = SortOrder == ColumnSortOrder.Ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
            if (existing == null)
                sortInfo.Add(new GridSortInfo(FieldName, direction));
            else if (existing.SortOrder != direction)
                sortInfo[sortInfo.IndexOf(existing)] = new GridSortInfo(FieldName, direction);
        }

        /// <summary>Sorting is allowed unless the column says False.</summary>
        public bool ActualAllowSorting => AllowSorting != DevExpress.Utils.DefaultBoolean.False;

        public ColumnFilterMode ColumnFilterMode
        {
            get { return (ColumnFilterMode)GetValue(ColumnFilterModeProperty); }
            set { SetValue(ColumnFilterModeProperty, value); }
        }

        /// <summary>The header caption shown in the column chooser: the header, else the field name.</summary>
        public object ActualColumnChooserHeaderCaption => Header ?? FieldName;

        /// <summary>The type of the bound field, when the grid can tell it from its rows.</summary>
        public Type FieldType => DataControl?.GetFieldType(FieldName);
    }

    public enum ColumnFilterMode { Value, DisplayText }

    public class GridColumn : ColumnBase
    {
        /// <summary>The binding of the tool tip of the column's cells.</summary>
        public System.Windows.Data.BindingBase CellToolTipBinding { get; set; }
    }

    public abstract class BandBase : BaseColumn
    {
        readonly ObservableCollection<GridColumn> columns = new ObservableCollection<GridColumn>();

        protected BandBase()
        {
            columns.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (BaseColumn c in e.NewItems)
                    {
                        c.ParentBand = this;
                        c.DataControl = DataControl;
                    }
            };
        }

        public ObservableCollection<GridColumn> Columns => columns;
    }

    public class GridControlBand : BandBase
    {
    }

    /// <summary>Columns, found by field name; BeginUpdate/EndUpdate batch changes into one notification.</summary>
    public class ColumnCollectionBase<T> : ObservableCollection<T>, DevExpress.Mvvm.ILockable where T : ColumnBase
    {
        int lockCount;
        bool changedWhileLocked;

        public T this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);

        public int IndexOf(ColumnBase column)
        {
            return column is T t ? IndexOf(t) : -1;
        }

        public void BeginUpdate()
        {
            lockCount++;
        }

        public void EndUpdate()
        {
            if (lockCount > 0 && --lockCount == 0 && changedWhileLocked)
            {
                changedWhileLocked = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (lockCount > 0)
                changedWhileLocked = true;
            else
                base.OnCollectionChanged(e);
        }
    }

    public class GridColumnCollection : ColumnCollectionBase<GridColumn>
    {
    }

    public class GridControlBandCollection : ObservableCollection<GridControlBand>
    {
    }

    public class GridSortInfo : DependencyObject
    {
        public GridSortInfo() { }

        public GridSortInfo(string fieldName, System.ComponentModel.ListSortDirection sortOrder)
        {
            FieldName = fieldName;
            SortOrder = sortOrder;
        }

        public string FieldName { get; set; }
        public System.ComponentModel.ListSortDirection SortOrder { get; set; }
    }

    /// <summary>Sortings; BeginUpdate/EndUpdate batch changes into one notification.</summary>
    public class SortInfoCollectionBase : ObservableCollection<GridSortInfo>
    {
        int lockCount;
        bool changedWhileLocked;

        public void BeginUpdate()
        {
            lockCount++;
        }

        public void EndUpdate()
        {
            if (lockCount > 0 && --lockCount == 0 && changedWhileLocked)
            {
                changedWhileLocked = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (lockCount > 0)
                changedWhileLocked = true;
            else
                base.OnCollectionChanged(e);
        }
    }

    public class GridSortInfoCollection : SortInfoCollectionBase
    {
        public void ClearSorting()
        {
            Clear();
        }
    }

    /// <summary>A summary shown for a column (total or group): which field, which aggregate, and how to show it.</summary>
    public class GridSummaryItem : DependencyObject
    {
        public string FieldName { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }
        public object Tag { get; set; }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
        public GridSummaryItem Add(SummaryItemType summaryType, string fieldName)
        {
            var item = new GridSummaryItem { SummaryType = summaryType, FieldName = fieldName };
            Add(item);
            return item;
        }
    }

    /// <summary>A total summary as a view shows it: the item and its computed value.</summary>
    public class GridTotalSummaryData
    {
        public GridTotalSummaryData(GridSummaryItem item, object value, ColumnBase column)
        {
            Item = item;
            Value = value;
            Column = column;
        }

        public GridSummaryItem Item { get; }
        public object Value { get; }
        public ColumnBase Column { get; }
    }

    public class GridGroupSummarySortInfo
    {
        public GridGroupSummarySortInfo(GridSummaryItem summaryItem, string fieldName, System.ComponentModel.ListSortDirection sortOrder)
        {
            SummaryItem = summaryItem;
            FieldName = fieldName;
            SortOrder = sortOrder;
        }

        public GridSummaryItem SummaryItem { get; }
        public string FieldName { get; }
        public System.ComponentModel.ListSortDirection SortOrder { get; }
    }

    public class GridGroupSummarySortInfoCollection : ObservableCollection<GridGroupSummarySortInfo>
    {
        public void AddRange(GridGroupSummarySortInfo[] items)
        {
            foreach (GridGroupSummarySortInfo item in items)
                Add(item);
        }
    }

    /// <summary>A conditional format of a view (the appearance rule itself is not drawn here).</summary>
    public abstract class FormatConditionBase : DependencyObject
    {
        public string FieldName { get; set; }
        public string Expression { get; set; }
    }

    /// <summary>Draws a bar in the cell, scaled between MinValue and MaxValue (computed from the column when null).</summary>
    public class DataBarFormatCondition : FormatConditionBase
    {
        public object MinValue { get; set; }
        public object MaxValue { get; set; }
    }

    public class FormatConditionCollection : ObservableCollection<FormatConditionBase>
    {
    }
}
