/*
 * Adapts a ProfilerGridControl to IRootGraphPathItemView<T>: grid selection changes and clicks on
 * the two button editors become SelectionChanged and Navigated events. In Consecutive style, any
 * selection is widened to the unbroken range between the lowest and highest selected rows. The
 * m_updatingSelection flag stops that programmatic reselection from re-entering the handler and
 * raising events. SetRootPathItems swaps the data source and can reapply the previous focus,
 * selection and scroll position.
 */
using System;
using System.Collections.Generic;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;

namespace GaltaVan.NetMemProfiler.Controls
{
    internal class StdRootGraphPathItemView<T> : IRootGraphPathItemView<T>
        where T : IEquatable<T>
    {
        private ProfilerGridControl m_rootPathsGrid;
        RootPathItemSelectionStyle m_selectionStyle;
        /// <summary>
        /// True only while UpdateSelection is selecting rows, so rootPathsGrid_SelectionChanged
        /// ignores the selection changes it causes itself.
        /// </summary>
        bool m_updatingSelection;

        public StdRootGraphPathItemView(
            ProfilerGridControl rootPathsGrid,
            RepositoryItemButtonEdit leftButtonItem,
            RepositoryItemButtonEdit rightButtonItem)
        {
            m_rootPathsGrid = rootPathsGrid;

            m_rootPathsGrid.SelectionChanged += new EventHandler(rootPathsGrid_SelectionChanged);
            leftButtonItem.ButtonClick += new ButtonPressedEventHandler(leftButtonItem_ButtonClick);
            rightButtonItem.ButtonClick += new ButtonPressedEventHandler(rightButtonItem_ButtonClick);
        }

        void rightButtonItem_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            OnNavigated(RootPathItemNavigation.Right);
        }

        void leftButtonItem_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            OnNavigated(RootPathItemNavigation.Left);
        }

        private void OnNavigated(RootPathItemNavigation direction)
        {
            // Navigation needs exactly one selected row with a non-negative handle; the event
            // carries that handle and the direction.
            int[] selectedRows = ((GridView)m_rootPathsGrid.MainView).GetSelectedRows();
            if (selectedRows.Length == 1 && selectedRows[0] >= 0)
            {
                if (this.Navigated != null)
                    this.Navigated(this, new RootPathNavigationEventArgs(selectedRows[0], direction));
            }
        }

        public UICommandBindingCollection CommandBindings { get => UICommandManager.GetCommandBindings(m_rootPathsGrid); }

        void rootPathsGrid_SelectionChanged(object sender, EventArgs e)
        {
            // When the change came from outside, the selection is first widened, then listeners
            // are told, so they see the final selection.
            if (!m_updatingSelection)
            {
                this.UpdateSelection();
                if (this.SelectionChanged != null)
                    this.SelectionChanged(this, EventArgs.Empty);
            }
        }

        private void UpdateSelection()
        {
            // Single style leaves the selection as the user made it. Otherwise the gaps are
            // filled: rows 2 and 5 selected gives min 2 and max 5, so rows 2, 3, 4 and 5 end up
            // selected.
            if (m_selectionStyle != RootPathItemSelectionStyle.Single)
            {
                int min = Int32.MaxValue;
                int max = Int32.MinValue;
                foreach (int rowIndex in m_rootPathsGrid.GridView.GetSelectedRows())
                {
                    min = Math.Min(rowIndex, min);
                    max = Math.Max(rowIndex, max);
                }
                // With no selected rows, min stays Int32.MaxValue and max Int32.MinValue, so
                // nothing is changed.
                if (min <= max)
                {
                    m_rootPathsGrid.GridView.BeginSelection();
                    m_updatingSelection = true;
                    try
                    {
                        for (int i = min; i <= max; i++)
                        {
                            m_rootPathsGrid.GridView.SelectRow(i);
                        }
                    }
                    finally
                    {
                        // Cleared in finally so that an exception from SelectRow cannot leave
                        // later selection events suppressed.
                        m_updatingSelection = false;

                        m_rootPathsGrid.GridView.EndSelection();
                    }
                }
            }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler<RootPathNavigationEventArgs> Navigated;

        public RootPathItemSelectionStyle SelectionStyle
        {
            get { return m_selectionStyle; }
            set
            {
                // Assigning the current style does nothing; any other valid style switches the
                // grid mode, normalises the selection and raises SelectionChanged even if no row
                // changed.
                if (value != m_selectionStyle)
                {
                    switch (value)
                    {
                        case RootPathItemSelectionStyle.Single:
                            m_rootPathsGrid.MultiSelect = false;
                            break;
                        case RootPathItemSelectionStyle.Consecutive:
                            m_rootPathsGrid.MultiSelect = true;
                            m_rootPathsGrid.GridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
                            break;
                        default:
                            // Throws before m_selectionStyle is assigned, so the previous style
                            // stays in effect.
                            throw new ArgumentException("Invalid value", "value");
                    }

                    m_selectionStyle = value;
                    UpdateSelection();
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        public void SetRootPathItems(IList<RootGraphPathViewItem<T>> items, bool keepSelectedItems)
        {
            // Top row, focus and selected rows are captured before the data source is replaced so
            // they can be reapplied afterwards. They are plain row positions, so they then point
            // at whatever items occupy those positions in the new list.
            int topRow = m_rootPathsGrid.GridView.TopRowIndex;
            int focusRow = m_rootPathsGrid.GridView.FocusedRowHandle;
            int[] selectedRows = m_rootPathsGrid.GridView.GetSelectedRows();

            // BeginUpdate and EndUpdate bracket the data source swap and the restore steps, so the
            // grid applies them as one update.
            m_rootPathsGrid.BeginUpdate();
            m_rootPathsGrid.DataSource = items;

            if (keepSelectedItems)
            {
                m_rootPathsGrid.GridView.FocusedRowHandle = focusRow;
                // Rows are reselected unless the only selected row is the focused row; restoring
                // focus covers that case.
                if (!(selectedRows.Length == 0 || (selectedRows.Length == 1 && selectedRows[0] == focusRow)))
                {
                    foreach (int rowHandle in selectedRows)
                    {
                        m_rootPathsGrid.GridView.SelectRow(rowHandle);
                    }
                }
                // Set after the rows are reselected, so the grid shows the same scroll position as
                // before.
                m_rootPathsGrid.GridView.TopRowIndex = topRow;
            }

            m_rootPathsGrid.EndUpdate();
        }

        public RootGraphPathViewItem<T> SelectedItem
        {
            // Null when the grid's selected item is not a RootGraphPathViewItem<T>.
            get { return m_rootPathsGrid.SelectedItem as RootGraphPathViewItem<T>; }
        }

        public RootGraphPathViewItem<T>[] GetSelectedItems()
        {
            // Unlike SelectedItem, this uses a direct cast, so an item of any other type throws
            // InvalidCastException.
            return Array.ConvertAll<object, RootGraphPathViewItem<T>>(m_rootPathsGrid.GetSelectedItems(),
                si => (RootGraphPathViewItem<T>)si);
        }
    }
}
