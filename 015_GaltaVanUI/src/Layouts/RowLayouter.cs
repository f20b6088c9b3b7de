using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

namespace GaltaVan.UI.Layouts {
    /// <summary>
    /// Layout manager that layouts the contained controls in a matrix specified
    /// by a set of rows. The manager uses its own layout rows so it must know
    /// about all controls within its target after which they cannot manipulated
    /// separately. Typically, you would create some controls (within a Panel)
    /// and set their <code>Visible</code> property to false. After creating the
    /// layout rows, use the Visible property to added the controls to the
    /// row layouter.
    /// </summary>
    public class RowLayouter {
        private readonly ArrayList targets = new ArrayList();
        private readonly ArrayList rows = new ArrayList();
        private LayoutColumn[] columns;
        private bool trimChildren;
        private bool autoResizeTarget;
        private Margins margins =
            new Margins(AutoLayoutGuidelines.DefaultHorizontalBorderMargin,
                        AutoLayoutGuidelines.DefaultHorizontalBorderMargin,
                        AutoLayoutGuidelines.DefaultVerticalBorderMargin,
                        AutoLayoutGuidelines.DefaultVerticalBorderMargin);
        private int horizontalGap = AutoLayoutGuidelines.DefaultHorizontalControlGap;
        private int verticalGap = AutoLayoutGuidelines.DefaultVerticalControlGap;

        public RowLayouter() {
        }

        /// <summary>
        /// Gets or sets whether the manager should automatically trim the top and
        /// bottom of all contained texts and checkboxes, so that height can be
        /// specified according to the height of the controls including the
        /// texts. Default is false. Setting while a target exists, will
        /// immediately trim (or restore) all contained controls.
        /// </summary>
        public bool TrimChildren {
            get { return trimChildren; }
            set {
                if (trimChildren != value) {
                    trimChildren = value;
                    if (targets.Count > 0) {
                        DoLayout(((TargetEntry)targets[0]).target);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the target's size should be set according
        /// to the layout (so that all rows are shown). Manual resizing of
        /// the target will disable auto resizing. The default is false.
        /// </summary>
        public bool AutoResizeTarget {
            get { return autoResizeTarget; }
            set {
                if (autoResizeTarget != value) {
                    autoResizeTarget = value;
                    if (targets.Count > 0) {
                        DoLayout(((TargetEntry)targets[0]).target);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal gap between controls. The default is
        /// <code>AutoLayoutGuidelines.DefaultHorizontalControlGap</code>.
        /// </summary>
        public int HorizontalGap {
            get { return horizontalGap; }
            set {
                if (horizontalGap != value) {
                    horizontalGap = value;
                    if (targets.Count > 0) {
                        DoLayout(((TargetEntry)targets[0]).target);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical gap between controls. The default is
        /// <code>AutoLayoutGuidelines.DefaultVerticalControlGap</code>.
        /// </summary>
        public int VerticalGap {
            get { return verticalGap; }
            set {
                if (verticalGap != value) {
                    verticalGap = value;
                    if (targets.Count > 0) {
                        DoLayout(((TargetEntry)targets[0]).target);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the borders between the layed out rows and the border of
        /// the container. The defaults are
        /// <code>AutoLayoutGuidelines.DefaultHorizontalBorderMargin</code> and
        /// <code>AutoLayoutGuidelines.DefaultVerticalBorderMargin</code>
        /// </summary>
        public Margins Margins {
            get { return margins; }
            set {
                margins = value;
                if (targets.Count > 0) {
                    DoLayout(((TargetEntry)targets[0]).target);
                }
            }
        }

        private void DoTrimChildren() {
            for (int r = 0; r < rows.Count; r++) {
                LayoutRow row = (LayoutRow)rows[r];
                LayoutCell[] cells = row.InternalGetCells();
                for (int c = 0; c < cells.Length; c++) {
                    if (cells[c].Control != null) {
                        ControlTrimmer.trim(cells[c].Control);
                    }
                }
            }
        }

        /// <summary>
        /// Rows of all targets are kept in one list in target order. The first row index of a
        /// target is the sum of the row counts of the targets before it.
        /// </summary>
        private TargetEntry GetTargetEntry(Control target, out int indexFirstRow) {
            indexFirstRow = 0;
            foreach (TargetEntry entry in targets) {
                if (entry.target == target)
                    return entry;
                indexFirstRow += entry.nRows;
            }
            return null;
        }

        /// <summary>
        /// Registers a new target. Generates a LayoutEvent on the target when
        /// the layout need to be redone, e.g. when a control is moved.
        /// </summary>
        /// <param name="target">The target (i.e. Panel)</param>
        public void AddTarget(Control target) {
            targets.Add(new TargetEntry(target));
            target.Disposed += new EventHandler(target_Disposed);
            target.Layout += new LayoutEventHandler(target_Layout);
        }

        /// <summary>
        /// Removes a target from the layout.
        /// </summary>
        /// <param name="target">The target to remove</param>
        public void RemoveTarget(Control target) {
            int firstRowIndex;
            TargetEntry entry = GetTargetEntry(target, out firstRowIndex);
            if (entry != null) {
                int nRows = entry.nRows;
                for (int i = 0; i < nRows; i++) {
                    LayoutRow row = (LayoutRow)rows[firstRowIndex];
                    row.Disposed -= new EventHandler(row_Disposed);
                    rows.RemoveAt(firstRowIndex);
                }
                targets.Remove(entry);
                target.Disposed -= new EventHandler(target_Disposed);
                target.Layout -= new LayoutEventHandler(target_Layout);
            }
        }

        /// <summary>
        /// The target's child controls are kept in the same order as the cells of its rows. The new
        /// row's controls are inserted after the controls of the preceding rows by rebuilding the
        /// whole collection.
        /// </summary>
        private void AddRowControls(Control target, int firstRowIndex,
                                    int index, LayoutRow row) {
            int controlIndex = 0;
            LayoutCell[] cells;
            // Only cells that hold a control are counted, because empty cells add nothing to the
            // child collection.
            for (int r = 0; r < index; r++) {
                LayoutRow row2 = (LayoutRow)rows[r + firstRowIndex];
                cells = row2.InternalGetCells();
                for (int c = 0; c < cells.Length; c++) {
                    if (cells[c].Control != null)
                        controlIndex++;
                }
            }

            int nControls = 0;
            cells = row.InternalGetCells();
            for (int i = 0; i < cells.Length; i++) {
                if (cells[i].Control != null)
                    nControls++;
            }

            Control[] newControls =
                new Control[target.Controls.Count + nControls];
            int count = 0;

            for (int i = 0; i < controlIndex; i++) {
                newControls[count++] = target.Controls[i];
            }
            for (int i = 0; i < cells.Length; i++) {
                if (cells[i].Control != null) {
                    newControls[count++] = cells[i].Control;
                }
            }
            for (int i = controlIndex; i < target.Controls.Count; i++) {
                newControls[count++] = target.Controls[i];
            }

            // Layout is suspended so that Clear and AddRange trigger one layout pass instead of
            // one per control.
            target.SuspendLayout();
            target.Controls.Clear();
            target.Controls.AddRange(newControls);
            target.ResumeLayout(true);
        }

        /// <summary>
        /// Insert a row at the specified position for the specified target.
        /// The target must already exist.
        /// </summary>
        /// <param name="target">Target to use.</param>
        /// <param name="index">Position at which the insert the row.</param>
        /// <param name="row">Row to insert.</param>
        public void InsertRow(Control target, int index, LayoutRow row) {
            int firstRowIndex;
            TargetEntry entry = GetTargetEntry(target, out firstRowIndex);
            if (entry == null) {
                throw new ArgumentException(
                    "The supplied target has not been added to the row layouter");
            }
            // index may equal the row count, which appends the row.
            if ((index < 0) || (index > entry.nRows)) {
                throw new ArgumentOutOfRangeException(
                    "The supplied index is not valid");
            }
            // The target's row count must be updated before AddRowControls runs, because adding
            // controls can fire a layout that reads these counts.
            rows.Insert(firstRowIndex + index, row);
            entry.nRows++;
            AddRowControls(target, firstRowIndex, index, row);
            row.Disposed += new EventHandler(row_Disposed);
        }

        /// <summary>
        /// Adds a row at the end of the specified target.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="row"></param>
        public void AddRow(Control target, LayoutRow row) {
            int firstRowIndex;
            TargetEntry entry = GetTargetEntry(target, out firstRowIndex);
            if (entry == null) {
                throw new ArgumentException(
                    "The supplied target has not been added to the row layouter");
            }
            rows.Insert(firstRowIndex + entry.nRows, row);
            entry.nRows++;
            AddRowControls(target, firstRowIndex, entry.nRows - 1, row);
            row.Disposed += new EventHandler(row_Disposed);
        }

        /// <summary>
        /// Removes a row from the layouter.
        /// </summary>
        /// <param name="row"></param>
        public void RemoveRow(LayoutRow row) {
            int index = rows.IndexOf(row);
            if (index < 0) {
                return;
            }

            rows.RemoveAt(index);
            int firstRow = 0;
            Control target = null;
            for (int i = 0; i < targets.Count; i++) {
                TargetEntry entry = (TargetEntry)targets[i];
                // Finds the target whose row range contains the removed index, using the row
                // counts from before the decrement.
                if (index < firstRow + entry.nRows) {
                    entry.nRows--;
                    target = entry.target;
                    break;
                }
                firstRow += entry.nRows;
            }
            row.Disposed -= new EventHandler(row_Disposed);

            // Remove the row's controls
            target.SuspendLayout();
            LayoutCell[] cells = row.InternalGetCells();
            for (int i = 0; i < cells.Length; i++) {
                if (cells[i].Control != null) {
                    target.Controls.Remove(cells[i].Control);
                }
            }
            target.ResumeLayout(true);
        }

        /// <summary>
        /// Defines the set of columns to use.
        /// </summary>
        /// <param name="columns"></param>
        public void SetColumns(LayoutColumn[] columns) {
            // The array is copied so that later changes to the caller's array do not affect the
            // layout. The column objects themselves are shared.
            this.columns = (LayoutColumn[])columns.Clone();
        }

        private void DoLayout(Control target) {
            if (rows.Count == 0) {
                return;
            }

            if (trimChildren) {
                DoTrimChildren();
            }

            int[] widths = new int[columns.Length];
            // Fill columns share whatever width is left after the fixed columns, e.g. a width of
            // 300 with fixed widths totalling 180 leaves 120; fill factors 1 and 2 get 40 and 80.
            int totalWidth = target.ClientSize.Width - margins.Horizontal;

            float totalFill = 0;
            int totalUnfilled = 0;
            for (int c = 0; c < columns.Length; c++) {
                LayoutColumn col = columns[c];
                // A fixed column takes the widest run of cells that starts in it across all rows.
                // A run continues through cells with span 0 and ends at a cell with span 1.
                if (col.FillFactor == 0) {
                    // Find maximum control width in this column
                    int maxWidth = -1;
                    bool emptyColumn = false;
                    for (int r = 0; r < rows.Count; r++) {
                        LayoutRow row = (LayoutRow)rows[r];
                        LayoutCell[] cells = row.InternalGetCells();

                        int startIndex = row.FindFirstCellInColumn(c);
                        int width = 0;
                        while ((startIndex >= 0) && (startIndex < cells.Length)) {
                            LayoutCell cell = cells[startIndex];
                            // A fill cell or a multi-column cell gives this row no width for the
                            // column. If such a cell has span 1, the column can still fail to get
                            // a width and then throws below.
                            if ((cell.FillFactor == 0) && (cell.ColumnSpan <= 1)) {
                                Margins m = cell.Margins;
                                width += cell.Control.Width + m.Left + m.Right;
                                if (cell.ColumnSpan == 0) {
                                    startIndex++;
                                } else {
                                    break;
                                }
                            } else {
                                width = -1;
                                if (cell.ColumnSpan == 1) {
                                    emptyColumn = true;
                                }
                                break;
                            }
                        }
                        // Add the gaps after the columns if we got a real width
                        if (width > 0) {
                            if (c < columns.Length - 1) {
                                width += horizontalGap;
                            }
                            maxWidth = Math.Max(maxWidth, width);
                        }
                    }

                    // A column with no measurable cell in any row gets width 0, unless a fill cell
                    // sits there alone, which leaves no way to size it.
                    if (maxWidth < 0) {
                        if (emptyColumn) {
                            throw new InvalidOperationException(
                                "No width can be calculated for layout column " + c);
                        }
                        maxWidth = 0;
                    }
                    widths[c] = maxWidth;
                    totalUnfilled += maxWidth;
                } else {
                    totalFill += col.FillFactor;
                }
            }

            // Calculate the actual widths of the unfilled columns.
            int unusedWidth = totalWidth - totalUnfilled;

            // When the fixed columns already use all the space, fill columns keep width 0.
            if (unusedWidth > 0) {
                for (int c = 0; c < columns.Length; c++) {
                    LayoutColumn col = columns[c];
                    if (col.FillFactor > 0) {
                        // Adding 0.5 before truncating rounds to the nearest pixel, so the fill
                        // widths can add up to one pixel more or less than unusedWidth.
                        widths[c] = (int)((col.FillFactor / totalFill) *
                            unusedWidth + 0.5f);
                    }
                }
            }

            // Start layouting rows
            int entryIndex = 0;
            // The layout always runs over every target's rows starting from the first target,
            // whichever target raised the event.
            TargetEntry entry = (TargetEntry)targets[0];
            int nextTopRow = entry.nRows;
            int top = margins.Top;

            if (entry.target is GroupBox) {
                top += AutoLayoutGuidelines.DefaultGroupBoxTopPad;
            }

            for (int r = 0; r < rows.Count; r++) {
                LayoutRow row = (LayoutRow)rows[r];
                int left = margins.Left;
                int columnIndex = 0;
                int maxRowHeight = 0;

                // At a target boundary the previous target is finished: the trailing gap is
                // replaced by the bottom margin, and the size is set if auto-resizing is on,
                // before moving on to the next target.
                if (r >= nextTopRow) {
                    top += margins.Bottom - verticalGap;
                    if (autoResizeTarget) {
                        Size targetSize = entry.target.ClientSize;
                        if (targetSize.Height != top) {
                            targetSize.Height = top;
                            entry.target.ClientSize = targetSize;
                        }
                    }
                    entryIndex++;
                    entry = (TargetEntry)targets[entryIndex];
                    nextTopRow += entry.nRows;
                    top = margins.Top;
                    if (entry.target is GroupBox) {
                        top += AutoLayoutGuidelines.DefaultGroupBoxTopPad;
                    }
                }

                // Compute max cell height

                LayoutCell[] cells = row.InternalGetCells();
                for (int c = 0; c < cells.Length; c++) {
                    LayoutCell cell = cells[c];
                    if (cell.Control != null) {
                        maxRowHeight = Math.Max(maxRowHeight,
                           cell.Control.Height + cell.Margins.Vertical);
                    }
                }

                for (int c = 0; c < cells.Length; ) {
                    int cellIndex = c;
                    // Compute fixed width in this cell
                    int fixedWidth = 0;
                    float cellFillTotal = 0;
                    // Cells with ColumnSpan 0 share the column of the following cell. This loop
                    // gathers one such group, adding up its fixed widths and its fill factors.
                    do {
                        LayoutCell cell = cells[c];
                        if (cell.FillFactor == 0) {
                            Margins m = cell.Margins;
                            fixedWidth += cell.Control.Width + m.Left + m.Right;
                        } else {
                            cellFillTotal += cell.FillFactor;
                        }
                        c++;
                    } while ((cells[c - 1].ColumnSpan == 0) &&
                             (c < cells.Length));
                    int cellWidth = widths[columnIndex];
                    // The span of the group's last cell decides how many layout columns the group
                    // covers, so their widths are added together.
                    int colOffset = cells[c - 1].ColumnSpan;
                    for (int i = 1; i < colOffset; i++) {
                        cellWidth += widths[columnIndex + i];
                    }

                    // Compute unused width in this cell
                    unusedWidth = cellWidth - fixedWidth;
                    // The column width includes the trailing gap, except in the last column, so
                    // the gap is removed from the free space.
                    if (columnIndex < widths.Length - 1) {
                        unusedWidth -= horizontalGap;
                    }

                    int x = left;
                    if (cellFillTotal == 0) {
                        HorizontalAlignment halign = columns[columnIndex].HasAlignment ?
                            columns[columnIndex].Alignment : HorizontalAlignment.Left;
                        switch (halign) {
                            case HorizontalAlignment.Center:
                                x += (unusedWidth / 2);
                                break;
                            case HorizontalAlignment.Right:
                                x += unusedWidth;
                                break;
                        }
                    }

                    c = cellIndex;
                    do {
                        LayoutCell cell = cells[c];
                        VerticalAlignment valign = row.HasAlignment ?
                            row.Alignment : VerticalAlignment.Center;
                        Size size = cell.Control.Size;
                        Margins m = cell.Margins;
                        size.Height += m.Vertical;
                        size.Width += m.Horizontal;

                        int y = top;
                        switch (valign) {
                            case VerticalAlignment.Center:
                                y += (maxRowHeight - size.Height) / 2;
                                break;
                            case VerticalAlignment.Bottom:
                                y += maxRowHeight - size.Height;
                                break;
                        }

                        if (cell.FillFactor > 0) {
                            size.Width = (int)
                                ((cell.FillFactor / cellFillTotal) * unusedWidth + 0.5f);

                            // A fill cell gets its share of the free space minus its margins. A
                            // fixed cell keeps its size and is only moved.
                            cell.Control.Bounds =
                                new Rectangle(x + m.Left, y + m.Top,
                                              size.Width - m.Horizontal,
                                              size.Height - m.Vertical);
                        } else {
                            cell.Control.Location = new Point(x + m.Left, y + m.Top);
                        }
                        x += size.Width;
                        c++;
                    } while ((cells[c - 1].ColumnSpan == 0) && (c < cells.Length));

                    left += cellWidth;
                    // A group whose last cell has span 0, which happens only at the end of a row,
                    // does not advance the column index.
                    columnIndex += cells[c - 1].ColumnSpan;
                }
                top += maxRowHeight + verticalGap;
            }

            // Done all the rows, need to resize target?
            if (autoResizeTarget) {
                Size targetSize = entry.target.ClientSize;
                // The last gap is replaced by the bottom margin, and the last target is resized to
                // fit.
                top += margins.Bottom - verticalGap;
                if (targetSize.Height != top) {
                    targetSize.Height = top;
                    entry.target.ClientSize = targetSize;
                }
            }
        }

        // The layout row is being disposed
        private void row_Disposed(object source, EventArgs e) {
            RemoveRow((LayoutRow)source);
        }

        // The target is being disposed
        private void target_Disposed(object source, EventArgs e) {
            RemoveTarget((Control)source);
        }

        // The layout event needs to be handled
        private void target_Layout(object source, LayoutEventArgs e) {
            DoLayout((Control)source);
        }

        private sealed class TargetEntry {
            internal Control target;
            internal int nRows;

            internal TargetEntry(Control target) {
                this.target = target;
            }
        }
    }

    /// <summary>
    /// A row in a row layout manager.
    /// </summary>
    public class LayoutRow : IDisposable {
        private LayoutCell[] cells;
        private VerticalAlignment alignment;
        private bool hasAlignment;

        /// <summary>
        /// Gets notification when the row is disposed
        /// </summary>
        public event EventHandler Disposed;

        internal LayoutCell[] InternalGetCells() {
            return cells;
        }

        /// <summary>
        /// Creates a new layout row.
        /// </summary>
        /// <param name="cells">Initial cells in the row.</param>
        public LayoutRow(LayoutCell[] cells) {
            this.cells = (LayoutCell[])cells.Clone();
        }

        /// <summary>
        /// Creates a new layout row.
        /// </summary>
        /// <param name="cells">Initial cells in the row.</param>
        /// <param name="alignment">The alignment of the row.</param>
        public LayoutRow(LayoutCell[] cells, VerticalAlignment alignment) {
            this.cells = (LayoutCell[])cells.Clone();
            this.alignment = alignment;
            this.hasAlignment = true;
        }

        /// <summary>
        /// Gets whether the row has its own alignment.
        /// </summary>
        public bool HasAlignment {
            get { return hasAlignment; }
        }

        /// <summary>
        /// Gets the alignment of the row.
        /// </summary>
        public VerticalAlignment Alignment {
            get { return alignment; }
        }

        /// <summary>
        /// Returns the index of the cell that starts at the given column by adding up spans. It
        /// returns -1 when the spans jump past that column or the row ends first.
        /// </summary>
        internal int FindFirstCellInColumn(int columnIndex) {
            int foundColumn = 0;
            int i = 0;
            while ((foundColumn < columnIndex) && (i < cells.Length)) {
                foundColumn += cells[i].ColumnSpan;
                i++;
            }
            if ((foundColumn == columnIndex) && (i < cells.Length)) {
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Gets the cells in the row.
        /// </summary>
        /// <returns></returns>
        public LayoutCell[] GetCells() {
            return cells;
        }

        private void OnDisposed(EventArgs e) {
            if (Disposed != null)
                Disposed(this, e);
        }

        /// <summary>
        /// Disposes the row and its cells - removing it from its layouter.
        /// </summary>
        public void Dispose() {
            // Listeners are notified before the cells are disposed, so the layouter removes the
            // row while its controls still exist.
            this.OnDisposed(EventArgs.Empty);
            for (int i = 0; i < cells.Length; i++) {
                cells[i].Dispose();
            }
        }
    }

    /// <summary>
    /// A column in a row layouter.
    /// </summary>
    public class LayoutColumn {
        private HorizontalAlignment alignment;
        private bool hasAlignment;
        private float fillFactor;

        /// <summary>
        /// Creates a new column.
        /// </summary>
        /// <param name="fillFactor">The fill factor/weight to give the column.
        /// This factor is only used if the row has cells with fill factors
        /// assigned in this column. The factor must be a non-negative number,
        /// and is either along (a weighting of all columns with fillFactors),
        /// and 0 means the column is only take up the width needed by the cells
        /// in the column.</param>
        /// <param name="alignment">The horizontal alignment of the column.</param>
        public LayoutColumn(float fillFactor, HorizontalAlignment alignment) {
            this.fillFactor = fillFactor;
            this.alignment = alignment;
            this.hasAlignment = true;
        }

        /// <summary>
        /// Creates a new column.
        /// </summary>
        /// <param name="fillFactor">The fill factor/weight to give the column.
        /// This factor is only used if the row has cells with fill factors
        /// assigned in this column. The factor must be a non-negative number,
        /// and is either along (a weighting of all columns with fillFactors),
        /// and 0 means the column is only take up the width needed by the cells
        /// in the column.</param>
        public LayoutColumn(float fillFactor) {
            this.fillFactor = fillFactor;
            this.hasAlignment = false;
        }

        /// <summary>
        /// Creates a new column.
        /// </summary>
        public LayoutColumn() {
            this.fillFactor = 0;
            this.hasAlignment = false;
        }

        /// <summary>
        /// Gets the fill factor/weight of the column.
        /// </summary>
        public float FillFactor {
            get { return fillFactor; }
        }

        /// <summary>
        /// Gets the horizontal alignment of the column.
        /// </summary>
        public HorizontalAlignment Alignment {
            get { return alignment; }
        }

        /// <summary>
        /// Gets whether the column has an alignment.
        /// </summary>
        public bool HasAlignment {
            get { return hasAlignment; }
        }
    }
}
