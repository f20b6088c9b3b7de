// Stand-in for DevExpress WPF Grid: the default look of a view, built in code. A ListView whose GridView columns are the control's
// visible columns (header; the row's field as the view's display text, or the column's CellTemplate) and whose rows are the
// control's rows sorted by its SortInfo, or a tree list's visible nodes (siblings sorted so) with an indent and an expander in
// the first column. The list's selection and the control's selection, selected item and focused row follow each other; a
// double-click raises the view's RowDoubleClick, a header click sorts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Utils;

namespace DevExpress.Xpf.Grid
{
    internal sealed class GridViewPresenter : Border
    {
        readonly DataViewBase view;
        readonly ListView list = new ListView();
        readonly Dictionary<GridViewColumn, ColumnBase> columnsOfHeaders = new Dictionary<GridViewColumn, ColumnBase>();
        DataControlBase control;
        ListCollectionView rows;
        IList rowsSource;
        bool syncing;
        bool treeRebuildPending;

        public GridViewPresenter(DataViewBase view)
        {
            this.view = view;
            Child = list;
            list.View = new GridView();
            list.SelectionChanged += OnListSelectionChanged;
            list.MouseDoubleClick += OnListDoubleClick;
            list.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnHeaderClick));
            if (Tree != null)
            {
                Tree.NodeExpanded += OnNodeExpandedChanged;
                Tree.NodeCollapsed += OnNodeExpandedChanged;
            }
        }

        TreeListView Tree => view as TreeListView;

        public void Attach(DataControlBase newControl)
        {
            if (control == newControl)
                return;
            if (control != null)
            {
                control.RowsRefreshed -= OnRowsRefreshed;
                control.ColumnsLayoutChanged -= OnColumnsChanged;
                control.Columns.CollectionChanged -= OnColumnsChanged;
                control.SortInfo.CollectionChanged -= OnSortChanged;
                control.DataController.Selection.SelectionChanged -= OnControlSelectionChanged;
                control.CurrentItemChanged -= OnControlCurrentItemChanged;
            }
            control = newControl;
            if (control != null)
            {
                control.RowsRefreshed += OnRowsRefreshed;
                control.ColumnsLayoutChanged += OnColumnsChanged;
                control.Columns.CollectionChanged += OnColumnsChanged;
                control.SortInfo.CollectionChanged += OnSortChanged;
                control.DataController.Selection.SelectionChanged += OnControlSelectionChanged;
                control.CurrentItemChanged += OnControlCurrentItemChanged;
            }
            RebuildColumns();
            OnRowsRefreshed(this, EventArgs.Empty);
        }

        // What a list item is to the control: a tree list's items are its nodes, a grid's its rows.
        object RowOf(object item)
        {
            return Tree != null ? (item as TreeListNode)?.Content : item;
        }

        int HandleOf(object item)
        {
            if (item == null || control == null)
                return DataControlBase.InvalidRowHandle;
            return Tree != null ? Tree.GetRowHandleByNode((TreeListNode)item) : control.FindRow(item);
        }

        object ItemOf(int rowHandle)
        {
            return Tree != null ? Tree.GetNodeByRowHandle(rowHandle) : control.GetRow(rowHandle);
        }

        void OnColumnsChanged(object sender, EventArgs e)
        {
            RebuildColumns();
        }

        void RebuildColumns()
        {
            var gridView = (GridView)list.View;
            gridView.Columns.Clear();
            columnsOfHeaders.Clear();
            if (control == null)
                return;
            List<ColumnBase> shown = control.Columns.Cast<ColumnBase>().Concat(control.Bands.SelectMany(b => b.Columns)).Distinct()
                .Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ToList();
            if (shown.Count == 0)
                gridView.Columns.Add(CreateColumn(null, true));
            foreach (ColumnBase c in shown)
            {
                GridViewColumn column = CreateColumn(c, gridView.Columns.Count == 0);
                columnsOfHeaders[column] = c;
                gridView.Columns.Add(column);
            }
        }

        GridViewColumn CreateColumn(ColumnBase c, bool first)
        {
            string field = string.IsNullOrEmpty(c?.FieldName) ? null : c.FieldName;
            string path = Tree != null ? (field == null ? "Content" : "Content." + field) : field ?? ".";
            var text = new Binding(path)
            {
                Mode = BindingMode.OneWay,
                Converter = new FuncConverter(v => c == null ? v?.ToString() : view.GetColumnDisplayText(v, c))
            };
            var column = new GridViewColumn { Header = c == null ? null : c.Header ?? c.FieldName };
            if (c != null && !double.IsNaN(c.Width))
                column.Width = c.Width;
            if (Tree != null && first)
                column.CellTemplate = CreateTreeCellTemplate(text);
            else if (c?.CellTemplate != null && Tree != null)
            {
                // A tree list's cell shows its node's row through the column's template.
                var cell = new FrameworkElementFactory(typeof(ContentPresenter));
                cell.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
                cell.SetValue(ContentPresenter.ContentTemplateProperty, c.CellTemplate);
                column.CellTemplate = new DataTemplate { VisualTree = cell };
            }
            else if (c?.CellTemplate != null)
                column.CellTemplate = c.CellTemplate;
            else
                column.DisplayMemberBinding = text;
            return column;
        }

        // The first cell of a tree list row: indented by the node's level, with a +/- button that expands or collapses it.
        static DataTemplate CreateTreeCellTemplate(Binding text)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetBinding(MarginProperty, new Binding("Level") { Converter = new FuncConverter(l => new Thickness((int)l * 16, 0, 0, 0)) });
            var expander = new FrameworkElementFactory(typeof(ToggleButton));
            expander.SetValue(WidthProperty, 16.0);
            expander.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay });
            expander.SetBinding(ContentControl.ContentProperty, new Binding("IsExpanded") { Converter = new FuncConverter(x => (bool)x ? "-" : "+") });
            expander.SetBinding(VisibilityProperty, new Binding
            {
                Converter = new FuncConverter(n =>
                {
                    var node = (TreeListNode)n;
                    bool visible = node.IsExpandButtonVisible == DefaultBoolean.Default ? node.HasChildren : node.IsExpandButtonVisible == DefaultBoolean.True;
                    return visible ? Visibility.Visible : Visibility.Hidden;
                })
            });
            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetValue(MarginProperty, new Thickness(4, 0, 0, 0));
            label.SetBinding(TextBlock.TextProperty, text);
            panel.AppendChild(expander);
            panel.AppendChild(label);
            return new DataTemplate { VisualTree = panel };
        }

        void OnRowsRefreshed(object sender, EventArgs e)
        {
            if (Tree != null)
            {
                RebuildTreeRows();
                return;
            }
            IList source = control?.DataController.ListSource;
            if (rows != null && ReferenceEquals(rowsSource, source))
            {
                syncing = true;
                rows.Refresh();
                syncing = false;
            }
            else
            {
                // The view reads the list through a wrapper that raises no changes (range changes would throw in a
                // collection view): the control tells of each change (RowsRefreshed), and the view is refreshed then.
                rowsSource = source;
                rows = source == null ? null : new ListCollectionView(ArrayList.ReadOnly(source));
                ApplySort();
                syncing = true;
                list.ItemsSource = rows;
                syncing = false;
            }
            SyncFromControl();
        }

        void OnSortChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplySort();
        }

        RowComparer CreateComparer()
        {
            // Rows are only ordered by SortInfo and no group rows are ever shown, unlike
            // DevExpress, where grouped columns gather rows under group rows.
            List<GridSortInfo> sorting = control?.SortInfo.Where(s => !string.IsNullOrEmpty(s.FieldName)).ToList();
            return sorting == null || sorting.Count == 0 ? null : new RowComparer(sorting);
        }

        void ApplySort()
        {
            if (Tree != null)
                RebuildTreeRows();
            else if (rows != null)
                rows.CustomSort = CreateComparer();
        }

        /// <summary>Orders rows by the sorted fields in turn; values that can't be compared are compared by their text.</summary>
        sealed class RowComparer : IComparer, IComparer<object>
        {
            readonly List<GridSortInfo> sorting;

            public RowComparer(List<GridSortInfo> sorting)
            {
                this.sorting = sorting;
            }

            public int Compare(object x, object y)
            {
                foreach (GridSortInfo s in sorting)
                {
                    object a = Value(x, s.FieldName), b = Value(y, s.FieldName);
                    int result = a == null || b == null ? (a == null ? 0 : 1) - (b == null ? 0 : 1)
                        : a is IComparable ca && a.GetType() == b.GetType() ? ca.CompareTo(b)
                        : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
                    if (result != 0)
                        return s.SortOrder == ListSortDirection.Ascending ? result : -result;
                }
                return 0;
            }

            static object Value(object row, string field)
            {
                return row == null ? null : TypeDescriptor.GetProperties(row)[field]?.GetValue(row);
            }
        }

        void OnNodeExpandedChanged(object sender, TreeListNodeEventArgs e)
        {
            // Many nodes may change at once (expand all): the rows are rebuilt once, after them.
            if (treeRebuildPending)
                return;
            treeRebuildPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                treeRebuildPending = false;
                RebuildTreeRows();
            }));
        }

        void RebuildTreeRows()
        {
            List<object> selected = list.SelectedItems.Cast<object>().ToList();
            List<TreeListNode> nodes = control == null ? new List<TreeListNode>() : SortedVisibleNodes(Tree.Nodes, CreateComparer()).ToList();
            syncing = true;
            list.ItemsSource = nodes;
            syncing = false;
            // The nodes still shown stay selected; their row handles have moved, so the control is told again.
            List<object> kept = selected.Where(n => nodes.Contains(n)).ToList();
            if (kept.Count > 0)
            {
                if (list.SelectionMode == SelectionMode.Single)
                    list.SelectedItem = kept[0];
                else
                    foreach (object n in kept)
                        list.SelectedItems.Add(n);
            }
            else
                SyncFromControl();
        }

        /// <summary>The visible nodes, each node's children sorted by the control's sorting.</summary>
        static IEnumerable<TreeListNode> SortedVisibleNodes(IEnumerable<TreeListNode> nodes, RowComparer comparer)
        {
            foreach (TreeListNode node in comparer == null ? nodes : nodes.OrderBy(n => n.Content, comparer))
            {
                yield return node;
                if (node.IsExpanded)
                    foreach (TreeListNode child in SortedVisibleNodes(node.Nodes, comparer))
                        yield return child;
            }
        }

        void OnControlSelectionChanged(object sender, EventArgs e)
        {
            SyncFromControl();
        }

        /// <summary>Shows the control's selected rows as the list's selection.</summary>
        void SyncFromControl()
        {
            if (control == null || syncing)
                return;
            syncing = true;
            try
            {
                list.SelectionMode = control.SelectionMode == MultiSelectMode.None ? SelectionMode.Single : SelectionMode.Extended;
                // Row handles are the control's; only rows the list shows can be selected in it.
                var shown = new HashSet<object>(list.Items.Cast<object>());
                List<object> items = control.GetSelectedRowHandles().Select(ItemOf).Where(i => i != null && shown.Contains(i)).ToList();
                if (list.SelectionMode == SelectionMode.Single)
                    list.SelectedItem = items.FirstOrDefault();
                else
                {
                    list.SelectedItems.Clear();
                    foreach (object item in items)
                        list.SelectedItems.Add(item);
                }
            }
            finally
            {
                syncing = false;
            }
        }

        void OnControlCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (control == null || syncing)
                return;
            object item = ItemOf(control.FindRow(e.NewItem));
            if (item == null)
                return;
            // With single selection the current row is the selected one.
            if (list.SelectionMode == SelectionMode.Single && list.SelectedItem != item)
                list.SelectedItem = item;
            list.ScrollIntoView(item);
        }

        /// <summary>Puts the list's selection into the control: its selected rows, selected item and focused row.</summary>
        void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (control == null || syncing)
                return;
            syncing = true;
            try
            {
                object focused = e.AddedItems.Count > 0 ? e.AddedItems[e.AddedItems.Count - 1] : list.SelectedItem;
                if (control.SelectionMode != MultiSelectMode.None)
                {
                    control.BeginSelection();
                    try
                    {
                        control.DataController.Selection.Clear();
                        foreach (object item in list.SelectedItems)
                            control.SelectItem(HandleOf(item));
                    }
                    finally
                    {
                        control.EndSelection();
                    }
                }
                control.SelectedItem = RowOf(list.SelectedItem);
                if (focused != null)
                    view.FocusedRowHandle = HandleOf(focused);
            }
            finally
            {
                syncing = false;
            }
        }

        void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            for (DependencyObject d = source; d != null && d != list; d = d is Visual ? VisualTreeHelper.GetParent(d) : null)
                if (d is ButtonBase)
                    return;
            var container = source == null ? null : ItemsControl.ContainerFromElement(list, source) as ListViewItem;
            if (container == null || control == null)
                return;
            int rowHandle = HandleOf(list.ItemContainerGenerator.ItemFromContainer(container));
            if (rowHandle != DataControlBase.InvalidRowHandle)
                view.RaiseRowDoubleClick(rowHandle, e.ChangedButton);
        }

        void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            ColumnBase column;
            if (e.OriginalSource is GridViewColumnHeader header && header.Column != null && columnsOfHeaders.TryGetValue(header.Column, out column))
                view.ClickColumnHeader(column, (Keyboard.Modifiers & ModifierKeys.Shift) != 0, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
        }

        sealed class FuncConverter : IValueConverter
        {
            readonly Func<object, object> convert;

            public FuncConverter(Func<object, object> convert)
            {
                this.convert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return convert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
