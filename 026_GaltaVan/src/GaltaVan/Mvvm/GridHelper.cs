/*
 * Builds a Grid's RowDefinitions and ColumnDefinitions from attached properties, so a layout can
 * declare its rows and columns either as a list or as a count. Rows, RowCount and DefaultRowHeight
 * all call RowsChanged, which rebuilds the rows. Columns, ColumnCount and DefaultColumnWidth all
 * call ColumnCountChanged, which rebuilds the columns. An explicit list takes precedence over the
 * count and the default size. Each rebuild clears the existing definitions first, so definitions
 * declared directly on the grid are replaced.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Provides Attached Properties for <see cref="System.Windows.Controls.Grid" />.
    /// </summary>
    public static class GridHelper
    {
        /// <summary>
        /// Changing the contents of a list already assigned here raises no change callback; only
        /// assigning a new list rebuilds the rows.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.RegisterAttached("Rows", typeof(IList<GridLength>), typeof(GridHelper),
            new PropertyMetadata(null, RowsChanged));

        // Using a DependencyProperty as the backing store for DefaultRowHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultRowHeightProperty =
            DependencyProperty.RegisterAttached("DefaultRowHeight", typeof(GridLength), typeof(GridHelper), new PropertyMetadata(GridLength.Auto, RowsChanged));

        // Using a DependencyProperty as the backing store for RowCount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RowCountProperty =
            DependencyProperty.RegisterAttached("RowCount", typeof(int), typeof(GridHelper), new PropertyMetadata(0, RowsChanged));

        // Using a DependencyProperty as the backing store for ColumnCount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ColumnCountProperty =
            DependencyProperty.RegisterAttached("ColumnCount", typeof(int), typeof(GridHelper), new PropertyMetadata(0, ColumnCountChanged));

        /// <summary>
        /// Registered with the column callback, so assigning a list rebuilds the columns just as
        /// changing ColumnCount does.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns", typeof(IList<GridLength>), typeof(GridHelper),
            new PropertyMetadata(null, ColumnCountChanged));

        public static readonly DependencyProperty DefaultColumnWidthProperty =
            DependencyProperty.RegisterAttached("DefaultColumnWidth", typeof(GridLength), typeof(GridHelper),
            new PropertyMetadata(GridLength.Auto, ColumnCountChanged));


        /// <summary>
        /// Get the default Height for the Grid Rows.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static GridLength GetDefaultRowHeight(DependencyObject obj)
        {
            return (GridLength)obj.GetValue(DefaultRowHeightProperty);
        }

        /// <summary>
        /// Set the default Height for the Grid Rows.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetDefaultRowHeight(DependencyObject obj, GridLength value)
        {
            obj.SetValue(DefaultRowHeightProperty, value);
        }

        public static IList<GridLength> GetRows(DependencyObject obj)
        {
            return (IList<GridLength>)obj.GetValue(RowsProperty);
        }

        public static void SetRows(DependencyObject obj, IList<GridLength> value)
        {
            obj.SetValue(RowsProperty, value);
        }

        public static int GetRowCount(DependencyObject obj)
        {
            return (int)obj.GetValue(RowCountProperty);
        }

        public static void SetRowCount(DependencyObject obj, int value)
        {
            obj.SetValue(RowCountProperty, value);
        }

        /// <summary>
        /// Targets that are not a Grid are ignored, so setting these properties on other elements
        /// only stores the value.
        /// </summary>
        public static void RowsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var grid = obj as Grid;
            if (grid != null)
            {
                UpdateRows(grid);
            }
        }

        private static void UpdateRows(Grid grid)
        {
            // For example, Rows = [Auto, *] gives two rows even when RowCount is 5; with Rows
            // null, RowCount 3 and DefaultRowHeight 40 give three 40-pixel rows.
            IList<GridLength> rows = GetRows(grid);
            if (rows != null)
            {
                // ReSharper disable once ForCanBeConvertedToForeach
                grid.RowDefinitions.Clear();
                // An empty list clears every row and does not fall back to RowCount.
                for (int i = 0; i < rows.Count; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = rows[i] });
                }
            }
            else
            {
                // A zero or negative count leaves the grid with no row definitions, which WPF lays
                // out as one implicit row.
                int count = GetRowCount(grid);
                grid.RowDefinitions.Clear();
                GridLength defWidth = GetDefaultRowHeight(grid);
                for (int i = 0; i < count; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = defWidth });
                }
            }
        }

        public static GridLength GetDefaultColumnWidth(DependencyObject obj)
        {
            return (GridLength)obj.GetValue(DefaultColumnWidthProperty);
        }

        public static void SetDefaultColumnWidth(DependencyObject obj, GridLength value)
        {
            obj.SetValue(DefaultColumnWidthProperty, value);
        }

        public static int GetColumnCount(DependencyObject obj)
        {
            return (int)obj.GetValue(ColumnCountProperty);
        }

        public static void SetColumnCount(DependencyObject obj, int value)
        {
            obj.SetValue(ColumnCountProperty, value);
        }

        public static IList<GridLength> GetColumns(DependencyObject obj)
        {
            return (IList<GridLength>)obj.GetValue(ColumnsProperty);
        }

        public static void SetColumns(DependencyObject obj, IList<GridLength> value)
        {
            obj.SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// Uses the same rule as RowsChanged: targets that are not a Grid are ignored.
        /// </summary>
        public static void ColumnCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var grid = obj as Grid;
            if (grid != null)
            {
                UpdateColumns(grid);
            }
        }

        private static void UpdateColumns(Grid grid)
        {
            // With Columns null, ColumnCount 2 and DefaultColumnWidth *, the grid gets two equal
            // star columns; a non-null Columns list overrides both settings.
            IList<GridLength> columns = GetColumns(grid);
            if (columns != null)
            {
                // ReSharper disable once ForCanBeConvertedToForeach
                grid.ColumnDefinitions.Clear();
                // An empty list clears every column and does not fall back to ColumnCount.
                for (int i = 0; i < columns.Count; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = columns[i] });
                }
            }
            else
            {
                int count = GetColumnCount(grid);
                grid.ColumnDefinitions.Clear();
                GridLength defWidth = GetDefaultColumnWidth(grid);
                for (int i = 0; i < count; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = defWidth });
                }
            }
        }
    }
}
