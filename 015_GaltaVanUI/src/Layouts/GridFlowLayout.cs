/*
 * Arranges a container's child controls into a grid of equal-length lines, and picks how many
 * controls sit side by side so the widest line fits the display width. Each property setter stores
 * its value and, when a target is attached, calls PerformLayout on it so the new value takes
 * effect. doHorizontalLayout copies the children and measures a width for each position and a
 * height for each line. It shrinks the line length until the block fits, aligns the block and each
 * child in its cell, and stretches fill cells. On a new layout it can also resize the target and
 * run one more positioning pass. GridRow holds per-line settings, and its converter lets designers
 * emit code through its two-argument constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GaltaVan.UI;
using GaltaVan.Util;

namespace GaltaVan.UI.Layouts {
    /// <summary>
    /// Layout manager for a grid of controls. Similar to the
    /// RowLayouter, but less strict and with more layout options.
    /// </summary>
    public class GridFlowLayout : FlowLayout {
        private bool m_FixedHeight;
        private bool m_FixedWidth;
        private int m_MaxColumns;
        private int m_MaxRows;
        private bool m_FillRows;
        private bool m_FillColumns;
        /// <summary>
        /// These start empty rather than null so Columns and Rows never return null. The setters
        /// keep that rule by replacing null with an empty array.
        /// </summary>
        private GridColumn[] m_Columns = new GridColumn[0];
        private GridRow[] m_Rows = new GridRow[0];
        /// <summary>
        /// This is the lower bound on how many controls a line may hold. The width-fitting loop in
        /// doHorizontalLayout stops shrinking lines at this count, and the setter refuses values
        /// below 1.
        /// </summary>
        private int m_MinColumns = 1;
        private int m_MinRows = 1;
        /// <summary>
        /// getGridColumn and getGridRow return these when no settings exist, so layout code can
        /// read Alignment and FillRow without checking for null.
        /// </summary>
        private GridColumn defaultColumn = new GridColumn();
        private GridRow defaultRow = new GridRow();

        public GridFlowLayout() {
        }

        /// <summary>
        /// Gets or sets the column settings to use.
        /// </summary>
        public GridColumn[] Columns {
            get { return m_Columns; }
            // The setter keeps the caller's array itself, not a copy, so later edits to its
            // elements take effect at the next layout. A null value is stored as an empty array.
            set {
                if (value == null) {
                    m_Columns = new GridColumn[0];
                } else {
                    m_Columns = value;
                }

                // Without an attached target there is nothing to lay out, so the value is only
                // stored until a target exists.
                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets the row settings to use.
        /// </summary>
        public GridRow[] Rows {
            get { return m_Rows; }
            set {
                if (value == null) {
                    m_Rows = new GridRow[0];
                } else {
                    m_Rows = value;
                }

                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        public int getRowCount() {
            if (m_Rows != null) {
                return m_Rows.Length;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Unlike getGridRow, this method has no fallback. An index outside the array throws
        /// IndexOutOfRangeException from the array access.
        /// </summary>
        public GridRow getRow(int index) {
            if (m_Rows == null) {
                throw new IndexOutOfRangeException("There are no rows in this GridFlowLayout");
            } else {
                return m_Rows[index];
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the height of each
        /// control will be fixed to the size of the maximum, as opposed
        /// to the size of the maximum height in each row.
        /// </summary>
        public bool FixedHeight {
            get { return this.m_FixedHeight; }
            set {
                m_FixedHeight = value;
                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the width of each control
        /// will be fixed to the size of the maximum, as opposed to the size
        /// of the maximum width in each column.
        /// </summary>
        public bool FixedWidth {
            get { return m_FixedWidth; }
            set {
                m_FixedWidth = value;
                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of columns. The default of 0
        /// means no limit.
        /// </summary>
        public int MaxColumns {
            get { return m_MaxColumns; }
            // This value only seeds doHorizontalLayout. The first guess of lines is the control
            // count divided by this value, rounded up: 10 controls with a value of 4 give 3 lines
            // of up to 4 controls.
            set {
                m_MaxColumns = value;
                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Returns or sets the maximum of rows. The default of 0 means no
        /// limit.
        /// </summary>
        public int MaxRows {
            get { return m_MaxRows; }
            set {
                this.m_MaxRows = value;
                if (target != null) {
                    target.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of columns. Must be at least 1.
        /// </summary>
        public int MinColumns {
            get { return m_MinColumns; }
            set {
                // Values below 1 are ignored silently, so the old value stays and no layout is
                // triggered.
                if (value >= 1) {
                    m_MinColumns = value;
                    if (target != null) {
                        target.PerformLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of rows.
        /// </summary>
        public int MinRows {
            get { return m_MinRows; }
            set {
                // As with MinColumns, a value below 1 is dropped without a layout.
                if (value >= 1) {
                    m_MinRows = value;
                    if (target != null) {
                        target.PerformLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the total width of the row is always filled.
        /// For this setting to be used, AutoResizeTarget must be set to
        /// VERTICAL or NONE. The maximum width of all rows is used as
        /// the width of the target.
        /// </summary>
        public bool FillRows {
            get { return m_FillRows; }
            set {
                // The setter acts only on a real change. Turning it on strips the horizontal part
                // of AutoResizeTarget (BOTH becomes VERTICAL, HORIZONTAL becomes NONE), so the
                // layout does not set the target's width while rows stretch across it. Turning it
                // off does not restore the earlier setting.
                if (value != m_FillRows) {
                    m_FillRows = value;
                    if (m_FillRows) {
                        if (AutoResizeTarget == AutoResize.BOTH) {
                            AutoResizeTarget = AutoResize.VERTICAL;
                        } else if (AutoResizeTarget == AutoResize.HORIZONTAL) {
                            AutoResizeTarget = AutoResize.NONE;
                        }
                    }

                    if (target != null) {
                        target.PerformLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the total height of the column is always filled.
        /// For this setting to be used, AutoResizeTarget must be set to
        /// HORIZONTAL or NONE. The maximum heights of all columns is used
        /// as the height of the target.
        /// </summary>
        public bool FillColumns {
            get { return m_FillColumns; }
            set {
                // This mirrors FillRows. Turning it on strips the vertical part of
                // AutoResizeTarget, and turning it off leaves that setting as it is.
                if (value != m_FillColumns) {
                    m_FillColumns = value;
                    if (m_FillColumns) {
                        if (AutoResizeTarget == AutoResize.BOTH) {
                            AutoResizeTarget = AutoResize.HORIZONTAL;
                        } else if (AutoResizeTarget == AutoResize.VERTICAL) {
                            AutoResizeTarget = AutoResize.NONE;
                        }
                    }

                    if (target != null) {
                        target.PerformLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Array.Resize allocates a new, longer array and copies the old rows into it. An array
        /// obtained earlier from Rows, or passed to its setter, therefore no longer matches the
        /// list after this call.
        /// </summary>
        public void addRow(GridRow row) {
            if (m_Rows == null) {
                m_Rows = new GridRow[1];
            } else {
                Array.Resize(ref m_Rows, m_Rows.Length + 1);
            }

            m_Rows[m_Rows.Length - 1] = row;

            if (target != null) {
                target.PerformLayout();
            }
        }

        /// <summary>
        /// An index past the end reuses the last configured column, so one entry can style every
        /// position. With no entries the shared defaultColumn is returned. For example, with two
        /// columns, index 5 returns Columns[1].
        /// </summary>
        public GridColumn getGridColumn(int index) {
            if (m_Columns != null) {
                if (index < m_Columns.Length) {
                    return m_Columns[index];
                } else {
                    if (m_Columns.Length > 0) {
                        return m_Columns[m_Columns.Length - 1];
                    } else {
                        return defaultColumn;
                    }
                }
            }
            return defaultColumn;
        }

        /// <summary>
        /// The same fallback rule as getGridColumn, applied to per-line settings: the last row is
        /// reused past the end, and defaultRow is used when the list is empty.
        /// </summary>
        public GridRow getGridRow(int index) {
            if (m_Rows != null) {
                if (index < m_Rows.Length) {
                    return m_Rows[index];
                } else {
                    if (m_Rows.Length > 0) {
                        return m_Rows[m_Rows.Length - 1];
                    } else {
                        return defaultRow;
                    }
                }
            }
            return defaultRow;
        }

        /// <summary>
        /// The largest width and the largest height are taken independently, so they may come from
        /// different controls: sizes 30x50 and 80x20 give (80, 50). Point serves only as a
        /// width/height pair, and count must not exceed controls.Length.
        /// </summary>
        protected Point getMaxChildSize(Control[] controls, int count) {
            Point ret = new Point(0, 0);
            for (int i = 0; i < count; i++) {
                Rectangle bounds = controls[i].Bounds;
                if (bounds.Width > ret.X) {
                    ret.X = bounds.Width;
                }
                if (bounds.Height > ret.Y) {
                    ret.Y = bounds.Height;
                }
            }
            return ret;
        }

        protected override void doVerticalLayout(bool newLayout) {
        }

        /// <summary>
        /// When newLayout is true the method may also resize the target. Its own follow-up pass
        /// passes false, so that pass only repositions children.
        /// </summary>
        protected override void doHorizontalLayout(bool newLayout) {
            Rectangle displayRect = target.DisplayRectangle;
            Rectangle clientRect = target.ClientRectangle;
            // These are the usable sizes inside the margins. The display sizes drive fitting and
            // alignment, while the client width is what FillRows stretches the block to.
            int displayWidth = displayRect.Width - 2 * HorizontalMargin;
            int displayHeight = displayRect.Height - TopMargin - BottomMargin;
            int clientWidth = clientRect.Width - 2 * HorizontalMargin;
            Control.ControlCollection targetControls = target.Controls;
            Control[] controls = new Control[targetControls.Count];
            int nControls = 0;
            // The children are copied into a plain array that the passes below index directly;
            // nControls ends equal to Controls.Count.
            for (int i = 0; i < controls.Length; i++) {
                Control ctrl = targetControls[i];
                controls[nControls++] = ctrl;
            }

            // With no children there is nothing to measure, and the target keeps its current size.
            if (nControls == 0) {
                return;
            }

            // Trimming runs before any measuring, so all widths and heights below use the trimmed
            // bounds.
            if (TrimChildren) {
                trimChildren(controls, nControls);
            }

            // nColumns counts the lines of controls, and nRows is how many consecutive children
            // are placed side by side in each line.
            int nColumns = 1, nRows = 1;

            // With a MaxColumns limit, the starting line count is the control count divided by
            // that limit, rounded up. For 7 controls and a limit of 3, 7/3 = 2, and since 2*3 < 7
            // it becomes 3.
            if (m_MaxColumns > 0) {
                nColumns = nControls / m_MaxColumns;

                if (nColumns * m_MaxColumns < nControls) {
                    nColumns++;
                }
            }

            // Both arrays are sized by the control count, the most positions or lines there can
            // be. columnWidths is indexed by position within a line, and rowHeights by line
            // number.
            int[] columnWidths = new int[nControls];
            int[] rowHeights = new int[nControls];

            // Fixed sizes are written once here and kept through the loop below, which resets and
            // measures only the entries that are not fixed.
            if (m_FixedHeight || m_FixedWidth) {
                Point maxSize = getMaxChildSize(controls, nControls);

                for (int i = 0; i < nControls; i++) {
                    if (m_FixedWidth) {
                        columnWidths[i] = maxSize.X;
                    }

                    if (m_FixedHeight) {
                        rowHeights[i] = maxSize.Y;
                    }
                }
            }

            int totalWidth, totalHeight;
            int index, col, row, c, r;
            Control child;
            Rectangle childBounds;
            // Each pass derives the line length from the current line count and measures. If the
            // widest line is wider than the display, it adds a line, so 6 controls go 6, then 3,
            // then 2 per line. The loop stops once the block fits or the line length is no longer
            // above MinColumns, so the result can still overflow.
            do {
                for (c = 0; c < nControls; c++) {
                    if (!m_FixedWidth) {
                        columnWidths[c] = 0;
                    }

                    if (!m_FixedHeight) {
                        rowHeights[c] = 0;
                    }

                }

                // The line length is the control count divided by the line count, rounded up, so
                // the last line may be shorter.
                nRows = (nControls) / nColumns;

                if (nRows * nColumns < nControls) {
                    nRows++;
                }

                col = 0;
                totalHeight = 0;
                r = 0;

                // col walks each control once. Each inner loop consumes one line of up to nRows
                // controls, widening the entry for each position and raising the height for line
                // r.
                while (col < nControls) {
                    for (row = 0; row < nRows && col < nControls; col++, row++) {
                        child = controls[col];
                        childBounds = child.Bounds;

                        if (childBounds.Width > columnWidths[row]) {
                            columnWidths[row] = childBounds.Width;
                        }

                        if (childBounds.Height > rowHeights[r]) {
                            rowHeights[r] = childBounds.Height;
                        }
                    }

                    // Heights are summed with a gap after each line, and the final gap is removed
                    // below: lines of 20 and 30 with a gap of 5 give 20 + 5 + 30 = 55.
                    totalHeight += rowHeights[r] + VerticalGap;
                    r++;
                }

                totalHeight -= VerticalGap;

                totalWidth = 0;

                // Sums the first nRows entries with the same trailing-gap handling as the
                // height, e.g. widths 40 and 60 with gap 4 give 40 + 4 + 60 = 104.
                for (c = 0; c < nRows && c < nControls; c++) {
                    totalWidth += columnWidths[c] + HorizontalGap;
                }

                totalWidth -= HorizontalGap;

                if (totalWidth > displayWidth && nRows > m_MinColumns) {
                    nColumns++;
                }
            } while (totalWidth > displayWidth && nRows > m_MinColumns);

            // With FillRows, the block counts as spanning the whole client width, both when
            // aligning it and when sizing the target.
            if (m_FillRows) {
                totalWidth = clientWidth;
            }

            int startX = HorizontalMargin;

            // Left alignment keeps only the margin. Center adds half of the free width and Right
            // adds all of it, so a display of 300 and a block of 200 shift by 50 or 100. A block
            // wider than the display gives a negative shift.
            switch (HorizontalAlignment) {
                case GaltaVan.UI.HorizontalAlignment.Center:
                    startX += (displayWidth - totalWidth) / 2;
                    break;
                case GaltaVan.UI.HorizontalAlignment.Right:
                    startX += displayWidth - totalWidth;
                    break;
            }

            int startY = TopMargin;

            // The block is placed vertically by the same rule, using the display height and the
            // summed line heights.
            switch (VerticalAlignment) {
                case GaltaVan.UI.VerticalAlignment.Center:
                    startY += (displayHeight - totalHeight) / 2;
                    break;
                case GaltaVan.UI.VerticalAlignment.Bottom:
                    startY += displayHeight - totalHeight;
                    break;
            }

            col = 0;

            int y = startY;
            r = 0;
            // This placement pass groups the children exactly as the measuring loop did, so line r
            // and position row index the sizes measured there.
            while (col < nControls) {
                int x = startX;

                for (row = 0; row < nRows && col < nControls; row++) {
                    child = controls[col];
                    childBounds = child.Bounds;
                    int childX = x;

                    // Each child is aligned within its position's width using that position's
                    // GridColumn. A narrower child is offset by the difference, or by half of it
                    // when centered.
                    switch (getGridColumn(row).Alignment) {
                        case GaltaVan.UI.HorizontalAlignment.Center:
                            childX += (columnWidths[row] - childBounds.Width) / 2;
                            break;
                        case GaltaVan.UI.HorizontalAlignment.Right:
                            childX += columnWidths[row] - childBounds.Width;
                            break;
                    }

                    int childY = y;
                    // gridRow is fetched once here for its FillRow flag, and the switch below
                    // reads the same setting again through getGridRow.
                    GridRow gridRow = getGridRow(r);

                    switch (getGridRow(r).Alignment) {
                        case GaltaVan.UI.VerticalAlignment.Center:
                            childY += (rowHeights[r] - childBounds.Height) / 2;
                            break;
                        case GaltaVan.UI.VerticalAlignment.Bottom:
                            childY += rowHeights[r] - childBounds.Height;
                            break;
                    }

                    int width = childBounds.Width;
                    int height = childBounds.Height;

                    // Only the control at the last position of a full-length line is stretched, to
                    // the client's right edge less HorizontalMargin. A shorter final line has no
                    // control at position nRows - 1, so its controls keep their widths.
                    if (m_FillRows || gridRow.FillRow) {
                        if (row == nRows - 1) {
                            width = clientRect.Width - childX - HorizontalMargin;
                        }
                    }

                    // With FillColumns, controls on line index nColumns - 1 are stretched down to
                    // the client bottom, less HorizontalMargin.
                    if (m_FillColumns && r == nColumns - 1) {
                        height = clientRect.Height - childY - HorizontalMargin;
                    }

                    // Bounds are set only when something changed, which avoids needless move and
                    // resize events on children already in place.
                    if (childBounds.X != childX || childBounds.Y != childY ||
                        childBounds.Width != width || childBounds.Height != height) {
                        child.SetBounds(childX, childY, width, height);
                    }

                    col++;
                    // x advances by the position's measured width rather than the child's own
                    // width, so positions line up across lines.
                    x += columnWidths[row] + HorizontalGap;
                }

                y += rowHeights[r] + VerticalGap;
                r++;
            }

            // Auto-resizing happens only on a new layout. When the block is not aligned to the top
            // or left, the offsets above were computed for the old size. One more pass with
            // newLayout false then repositions the children without resizing again, which also
            // ends the recursion.
            if (newLayout) {
                bool needsPosAdjustment = false;

                if ((AutoResizeTarget & AutoResize.VERTICAL) != 0) {
                    target.Height = totalHeight + TopMargin + BottomMargin;
                    if (VerticalAlignment != GaltaVan.UI.VerticalAlignment.Top) {
                        needsPosAdjustment = true;
                    }
                }

                if ((AutoResizeTarget & AutoResize.HORIZONTAL) != 0) {
                    target.Width = totalWidth + 2 * HorizontalMargin;
                    if (HorizontalAlignment != GaltaVan.UI.HorizontalAlignment.Left) {
                        needsPosAdjustment = true;
                    }
                }

                if (needsPosAdjustment) {
                    doHorizontalLayout(false);
                }
            }
        }
    }

    /// <summary>
    /// These per-line settings are read by GridFlowLayout. Alignment places a child vertically
    /// within its line's height, and FillRow stretches the last control of a full line. The
    /// attribute makes designers use GridRowConverter for display and code generation.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(GridRow.GridRowConverter))]
    public class GridRow {
        VerticalAlignment alignment;
        bool fillRow;
        /// <summary>
        /// The properties that expose these two values are hidden from the property browser and
        /// from designer serialization, so they are set only from code and are not passed to the
        /// generated constructor call.
        /// </summary>
        IntEx minColumns;
        IntEx maxColumns;

        public VerticalAlignment Alignment {
            get { return alignment; }
            set { alignment = value; }
        }

        /// <summary>
        /// Gets or sets whether the row should fill the whole width of
        /// the target.
        /// </summary>
        public bool FillRow {
            get { return fillRow; }
            set { fillRow = value; }
        }

        /// <summary>
        /// Gets or sets the minimum number of columns in the row. This
        /// value is a strict requirement - if the row cannot be put in one
        /// row it will be moved to the next row.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
             System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public IntEx MinColumns {
            get { return minColumns; }
            set { minColumns = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of columns in the row. This
        /// value is a strict requirement - if the row cannot be laid out so
        /// that it will fit in the number of columns, it will be moved
        /// to the next row.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        public IntEx MaxColumns {
            get { return maxColumns; }
            set { maxColumns = value; }
        }

        /// <summary>
        /// Only the alignment name is shown, so rows that differ in other settings look alike in a
        /// list.
        /// </summary>
        public override string ToString() {
            return alignment.ToString();
        }

        public GridRow(VerticalAlignment alignment) {
            this.alignment = alignment;
        }

        /// <summary>
        /// GridRowConverter targets this two-argument constructor when it generates designer code.
        /// </summary>
        public GridRow(VerticalAlignment alignment, bool fillRow) {
            this.alignment = alignment;
            this.fillRow = fillRow;
        }

        public GridRow() {
            alignment = VerticalAlignment.Top;
        }

        internal sealed class GridRowConverter : System.ComponentModel.ExpandableObjectConverter {
            public override bool CanConvertFrom(
                   System.ComponentModel.ITypeDescriptorContext context,
                   Type t) {
                // Conversion from other types is left entirely to the base converter.
                return base.CanConvertFrom(context, t);
            }

            public override object ConvertFrom(
                   System.ComponentModel.ITypeDescriptorContext context,
                   System.Globalization.CultureInfo info,
                   object value) {
                return base.ConvertFrom(context, info, value);
            }

            public override bool CanConvertTo(
                   System.ComponentModel.ITypeDescriptorContext context,
                   Type destinationType) {
                // String and InstanceDescriptor are added to the types the base converter
                // supports; any other type defers to the base.
                if (destinationType == typeof(string) ||
                    destinationType == typeof(System.
                       ComponentModel.Design.Serialization.InstanceDescriptor)) {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(
                   System.ComponentModel.ITypeDescriptorContext context,
                   System.Globalization.CultureInfo culture,
                   object value,
                   Type destinationType) {
                if (destinationType == typeof(string)) {
                    // This is a fixed label, so the property grid shows the same text for every
                    // row whatever its settings.
                    return "(GridRow)";
                } else if (destinationType == typeof(System.
                   ComponentModel.Design.Serialization.InstanceDescriptor)) {
                    // The row is described as a call to the (VerticalAlignment, bool) constructor
                    // with its Alignment and FillRow. MinColumns and MaxColumns are not carried
                    // into that call.
                    GridRow row = (GridRow)value;
                    Type[] paramTypes = new Type[] { typeof(VerticalAlignment),
                                                     typeof(bool) };
                    System.Reflection.MemberInfo
                       ci = typeof(GridRow).GetConstructor(paramTypes);
                    return new System.ComponentModel.
                       Design.Serialization.InstanceDescriptor(
                                  ci, new Object[] {
                                                      row.Alignment,
                                                      row.FillRow }
                        );
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
