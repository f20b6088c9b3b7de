/*
 * Swaps the tree list's column-header press state for a subclass that decides how a header click
 * changes sorting. The handler's CreateState returns SortColumnPressedState for ColumnPressed and
 * leaves every other state to the base handler. SetSortOrder picks the new order first. It then
 * applies the order inside a BeginUpdate/BeginSort pair, clearing other sorted columns unless
 * Shift or Control is held. After the update ends, it asks the DockLayoutStore to refresh unbound
 * column data if no column is left sorted.
 */
namespace ProfilerUi
{
	using System.Windows.Forms;

	using DevExpress.Data;
	using DevExpress.XtraTreeList;
	using DevExpress.XtraTreeList.Columns;
	using DevExpress.XtraTreeList.Handler;

    /// <summary>
    /// Custom tree list state handler.
    /// </summary>
    internal sealed class ProfilerTreeHandler : TreeListHandler {
        internal ProfilerTreeHandler (DockLayoutStore owner) : base(owner) { }
        /// <summary>
        /// Make sure that clicking on a column header is handled
        /// by a specialized subclass.
        /// </summary>
        protected override TreeListControlState CreateState(TreeListState state) {
            if (state == TreeListState.ColumnPressed) {
                return new SortColumnPressedState (this);
            }
            return base.CreateState(state);
        }

        /// <summary>
        /// Custom state for handling how a click on a column header
        /// changes the sort order.
        /// </summary>
        /// <remarks>
        /// Modifies the base implementation so that the first click
        /// on an unsorted column uses the column's preferred sort order.
        /// </remarks>
        private sealed class SortColumnPressedState :
            ColumnPressedState
        {
            internal SortColumnPressedState (ProfilerTreeHandler handler) :
                base(handler) { }

            protected override void SetSortOrder (TreeListColumn column) {
                if (!column.OptionsColumn.AllowSort)
                    return;

                // With Control held the switch below is skipped, so the order stays None and the
                // clicked column's sorting is removed.
                SortOrder sortOrder = SortOrder.None;

                TreeList.BeginUpdate();
                try {
                    if (!IsControl) {
                        switch (column.SortOrder) {
                            case SortOrder.None:
                                // An unsorted column takes the store's preferred order for its
                                // field on the first click, and a None preference means Ascending.
                                // For example, a preferred Descending gives Descending on the
                                // first click and Ascending on the next.
                                switch (((DockLayoutStore)column.TreeList).GetPreferredSortOrder(
                                    column.FieldName))
                                {
                                    case ColumnSortOrder.None:
                                    case ColumnSortOrder.Ascending:
                                        sortOrder = SortOrder.Ascending;
                                        break;
                                    case ColumnSortOrder.Descending:
                                        sortOrder = SortOrder.Descending;
                                        break;
                                    default:
                                        // Any value other than the three handled members throws
                                        // here, before BeginSort is called, so the outer finally
                                        // still ends the update.
                                        throw new System.InvalidOperationException ("Invalid sort order");
                                }
                                break;
                            // A column that is already sorted simply flips direction.
                            case SortOrder.Descending:
                                sortOrder = SortOrder.Ascending;
                                break;
                            case SortOrder.Ascending:
                                sortOrder = SortOrder.Descending;
                                break;
                        }
                    }

                    TreeList.BeginSort();
                    try {
                        // A plain click makes the clicked column the only sort key. Shift keeps
                        // the existing sort keys, so the column is added to a multi-column sort.
                        if (!IsShift && !IsControl)
                            TreeList.ClearSorting();
                        if (column != null)
                            column.SortOrder = sortOrder;
                    } finally {
                        // EndSort and EndUpdate sit in finally blocks so the batches are closed
                        // even if setting SortOrder throws.
                        TreeList.EndSort();
                    }
                } finally {
                    TreeList.EndUpdate();
                }

                // Runs after EndUpdate, for example when a Ctrl+click removes the only sorted
                // column, and asks the store for its unbound column data again.
                if (TreeList.SortedColumnCount == 0)
                    ((DockLayoutStore)TreeList).CallCustomUnboundColumnData();
            }
        }
    }
}
