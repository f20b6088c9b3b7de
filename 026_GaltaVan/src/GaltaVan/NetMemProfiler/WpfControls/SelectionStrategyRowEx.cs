/*
 * Caps row selection in a GridControlEx at its MaxSelectedItems limit. Select-all picks a window
 * of rows around the current viewport instead of every row. Range selection adds rows alternately
 * from both ends until the limit is reached. Both run inside the base DoSelectionAction. When the
 * grid is not a GridControlEx, or its data row count is within the limit, the base behavior runs
 * unchanged.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    internal class SelectionStrategyRowEx : SelectionStrategyRow
    {
        /// <summary>
        /// Kept as TableViewEx so TopRowIndex, BottomRowIndex and DataControl can be read without
        /// casts.
        /// </summary>
        private TableViewEx view;

        internal SelectionStrategyRowEx(TableViewEx view) : base(view)
        {
            this.view = view;
        }

        protected override void SelectAllRows()
        {
            GridControlEx grid = view.DataControl as GridControlEx;

            // The cap applies only when there are more data rows than the limit; otherwise every
            // row can be selected by the base.
            if (grid != null && this.DataRowCount > grid.MaxSelectedItems)
            {
                int nSelectRows = grid.MaxSelectedItems;
                if (base.DataProviderBase.Selection != null)
                {
                    base.DoSelectionAction(new Action(() =>
                    {
                        int topRowIndex = this.view.TopRowIndex;
                        int bottomIndex = this.view.BottomRowIndex;
                        int visibleRowCount = grid.VisibleRowCount;

                        // Count of rows currently on screen, including a partially shown bottom
                        // row.
                        int visibleRowCountAligned = bottomIndex - topRowIndex + 1;

                        int nExtraRows = grid.MaxSelectedItems - visibleRowCountAligned;
                        if (nExtraRows > 0)
                        {
                            // The window is widened by half the spare count above the viewport,
                            // then extended downward to the full limit. Example: top 100, bottom
                            // 119 and limit 100 give 80 extra rows, so top becomes 60 and bottom
                            // 159. With 150 visible rows the window is clamped to 50–149. When the
                            // viewport alone holds at least the limit, only the viewport rows are
                            // used.
                            topRowIndex = Math.Max(0, topRowIndex - nExtraRows / 2);
                            bottomIndex = topRowIndex + nSelectRows - 1;
                            if (bottomIndex >= visibleRowCount)
                            {
                                bottomIndex = visibleRowCount - 1;
                                topRowIndex = Math.Max(0, visibleRowCount - nSelectRows );
                            }
                        }

                        // The old selection is dropped first, so the result is exactly the chosen
                        // window.
                        this.ClearSelection();

                        for (int visibleIndex = topRowIndex;  visibleIndex <= bottomIndex; visibleIndex++)
                        {
                            int rowHandle = grid.GetRowHandleByVisibleIndex(visibleIndex);

                            // Negative handles (group rows) are skipped, so fewer rows than the
                            // window size may end up selected.
                            if (rowHandle >= 0)
                                this.SelectRow(rowHandle);
                        }
                    }));
                }
            }
            else
                base.SelectAllRows();
        }

        public override void SelectOnlyThisRange(int startRowHandle, int endRowHandle)
        {
            base.SelectOnlyThisRange(startRowHandle, endRowHandle);
        }

        /// <summary>
        /// The same cap as select-all applies, but only for two data-row handles; group handles
        /// (negative) go to the base.
        /// </summary>
        public override void SelectRange(int startRowHandle, int endRowHandle)
        {
            GridControlEx grid = view.DataControl as GridControlEx;

            if (grid != null && this.DataRowCount > grid.MaxSelectedItems && startRowHandle >= 0 && endRowHandle >= 0)
            {
                int nMaxSelected = grid.MaxSelectedItems;
                var sc = base.DataProviderBase.Selection;
                
                if (sc != null)
                {
                    // Counting starts from what is already selected, because this path adds to the
                    // selection without clearing it.
                    int nSelected = sc.Count;
                    if (startRowHandle > endRowHandle)
                    {
                        // Make sure start handle comes before end handle.
                        int tmp = endRowHandle;
                        endRowHandle = startRowHandle;
                        startRowHandle = tmp;
                    }

                    base.DoSelectionAction(new Action(() =>
                    {
                        // Rows are taken from both ends toward the middle. Example: range 10–20,
                        // limit 5, nothing selected: rows 10, 20, 11, 19 and 12 are chosen, then
                        // the loop stops.
                        while (nSelected < nMaxSelected && startRowHandle <= endRowHandle)
                        {
                            this.SelectRow(startRowHandle);
                            nSelected++;

                            // The inner check stops the end row from being added when it would
                            // exceed the limit, or when both ends meet on the same row.
                            if (nSelected < nMaxSelected && startRowHandle < endRowHandle)
                            {
                                this.SelectRow(endRowHandle);
                                nSelected++;
                            }

                            startRowHandle++;
                            endRowHandle--;
                        }
                    }));
                }


            }
            else
            base.SelectRange(startRowHandle, endRowHandle);
        }
    }


}
