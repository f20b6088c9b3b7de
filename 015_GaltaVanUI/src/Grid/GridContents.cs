/*
 * Stores a grid's styling and data sparsely: a value is kept only where it was assigned, per cell,
 * per whole column, per whole row or for the whole grid, and each record carries bit flags saying
 * which properties it set. Reads go through short-lived accessor objects such as GridCell,
 * GridHeader, GridColumn, GridRow, GridRange and RangeBorder. These build a complete view by
 * layering cell over column over row over whole-grid settings over built-in defaults and styles,
 * and the first layer that set a property wins. Writes go the other way: an accessor creates the
 * stored record it needs and sets a flagged value, and range writes also clear or copy values on
 * other layers so that resolution finds the new value. Each On... raiser advances changeCount, and
 * the accessors compare against it to decide when a cached resolved view must be rebuilt.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Util;

namespace GaltaVan.UI.Grid {
	/// <summary>
	/// The component owns every stored record. All nested accessor classes reach its private tables
	/// through their owner reference, so the tables, the layering order in GetFullCellProperties
	/// and the range-write code must change together.
	/// </summary>
	public class GridContents : Component, IGridContents {
        /// <summary>
        /// Six matches the size of the border arrays allocated in ElementProperties, which are
        /// indexed by the numeric CellBorderSide value and so include the two interior sides. Those
        /// allocations use the literal 6 instead of this constant, so a change must be made in both
        /// places.
        /// </summary>
        internal const int BorderCount = 6;

        /// <summary>
        /// Version stamp advanced by each On... method before it notifies listeners. GridCell,
        /// GridHeader and RangeBase remember the value their cached view was built at and rebuild
        /// when it differs. A setter that raises no event leaves it unchanged.
        /// </summary>
        private int changeCount;
        /// <summary>
        /// Row and column layers keyed by index and created on first write by CreateRowProperties
        /// and CreateColumnProperties. An index with nothing assigned has no entry, and every
        /// lookup here treats that as null.
        /// </summary>
        private IntHashtable rows = new IntHashtable();
        private IntHashtable columns = new IntHashtable();

        /// <summary>
        /// Per-cell layer keyed by CellKey. Only cells that got a direct write, a neighbour border
        /// mirror or a range write that reaches them have an entry.
        /// </summary>
        private Hashtable cells = new Hashtable();
        /// <summary>
        /// Reusable probe key that is re-initialised before each lookup so reads allocate nothing.
        /// It is never inserted into the table, because a stored key that was later changed would
        /// no longer match the bucket it was filed under.
        /// </summary>
        private CellKey workCellKey = new CellKey();

        /// <summary>
        /// Grid size read by GridColumns.Count and GridRows.Count and used by the range border code
        /// to clamp at the last column and row. Changing it stores nothing per column or row.
        /// </summary>
        private int columnCount;
        private int rowCount;
        /// <summary>
        /// Styles that supply HeaderType, colours, alignment, wrap, font and outer borders for any
        /// row or column header that leaves them unset. AddDefaultHeaderProperties applies them.
        /// </summary>
        private HeaderStyle defaultRowHeaderStyle = new HeaderStyle();
        private HeaderStyle defaultColumnHeaderStyle = new HeaderStyle();
        /// <summary>
        /// GetFullRowProperties uses this height for rows that store none. Likewise
        /// GetFullColumnProperties falls back to defaultColumnWidth for columns that store no
        /// width.
        /// </summary>
        private float defaultRowHeight = 17;
        private float defaultColumnWidth = 100;
        /// <summary>
        /// The header band sizes are only stored and returned. Their setters raise no event and do
        /// not move changeCount.
        /// </summary>
        private float columnHeaderHeight = 32;
        private float rowHeaderWidth = 40;

        /// <summary>
        /// AddDefaultCellProperties gives this viewer to every cell whose layers set none, so a
        /// single instance is shared by all such cells.
        /// </summary>
        private IGridCellViewer defaultCellViewer = new DefaultGridCellViewer();
        /// <summary>
        /// Supplies colours, alignment, wrap, font and the four outer borders to cells that leave
        /// them unset on every layer, including the whole-grid layer.
        /// </summary>
        private CellStyle defaultCellStyle = new CellStyle();
        /// <summary>
        /// Whole-grid cell layer, tagged with column and row -1. AddDefaultCellProperties adds it
        /// after the cell, column and row layers, so it outranks only the built-in fallbacks and
        /// the cell style.
        /// </summary>
        private CellProperties allCellsProperties = new CellProperties(-1, -1);

		public GridContents() {
        }

        /// <summary>
        /// The GridCells, ColumnCells and RowCells indexers all build their cell accessors here, so
        /// an override changes the accessor type they all return. Each call makes a new accessor
        /// with an empty cache.
        /// </summary>
        protected virtual IGridCell CreateGridCell(int column, int row, bool readOnly) {
            return new GridCell(this, column, row, readOnly);
        }

        /// <summary>
        /// Returns the live whole-grid record, not a copy. A write through it changes every cell
        /// that does not override that property on a higher-ranked layer.
        /// </summary>
        internal CellProperties AllCellsProperties {
            get {
                return allCellsProperties;
            }
        }

        /// <summary>
        /// Returns the stored record for the cell or null, and never creates one. The shared probe
        /// key is set just before the Hashtable lookup.
        /// </summary>
        CellProperties GetCellProperties(int column, int row) {
            workCellKey.Init(column, row);
            return cells[workCellKey] as CellProperties;
        }

        /// <summary>
        /// Get-or-create. The probe key finds an existing record. Otherwise a new CellKey is stored
        /// with the new record, because the probe is reused by the next lookup. Two calls for (3,
        /// 5) return the same object.
        /// </summary>
        CellProperties CreateCellProperties(int column, int row) {
            workCellKey.Init(column, row);
            CellProperties cellProperties = cells[workCellKey] as CellProperties;
            if(cellProperties == null) {
                cellProperties = new CellProperties(column, row);
                cells[new CellKey(column, row)] = cellProperties;
            }

            return cellProperties;
        }

        /// <summary>
        /// Fills each colour, alignment, wrap, font and outer-border property the record has not
        /// set, taking it from the given style and leaving set values alone. After this runs, the
        /// record defines all of them. CreateFont and CreateBorder also set the Font and Borders
        /// flags, so readers can use GetFont() and GetBorder for Left through Bottom without null
        /// checks.
        /// </summary>
        void AddDefaultElementProperties(ElementProperties cellProperties, CellStyle cellStyle) {
            if(!cellProperties.HasProperty((int)GridElementProperty.BackColor)) {
                cellProperties.BackColor = cellStyle.BackColor;
            }

            if(!cellProperties.HasProperty((int)GridElementProperty.ForeColor)) {
                cellProperties.ForeColor = cellStyle.ForeColor;
            }

            if(!cellProperties.HasProperty((int)GridElementProperty.Alignment)) {
                cellProperties.Alignment = cellStyle.Alignment;
            }

            if(!cellProperties.HasProperty((int)GridElementProperty.WordWrap)) {
                cellProperties.WordWrap = cellStyle.WordWrap;
            }

            // The font record is created if absent and then filled one field at a time. A font
            // that set only Bold keeps it and takes family, size and italic from the style.
            FontProperties font = cellProperties.CreateFont();
            if(!font.HasProperty((int)GridFontProperty.Family)) {
                font.Family = cellStyle.Font.FontFamily;
            }

            if(!font.HasProperty((int)GridFontProperty.Size)) {
                font.Size = cellStyle.Font.SizeInPoints;
            }

            if(!font.HasProperty((int)GridFontProperty.Bold)) {
                font.Bold = cellStyle.Font.Bold;
            }

            if(!font.HasProperty((int)GridFontProperty.Italic)) {
                font.Italic = cellStyle.Font.Italic;
            }

            // Walks CellBorderSide values in numeric order from Left to Bottom, so any value lying
            // in that range gets defaults and any value outside it gets none.
            for(CellBorderSide side = CellBorderSide.Left; side <= CellBorderSide.Bottom; side++) {
                BorderProperties border = cellProperties.CreateBorder(side);
                if(!border.HasProperty((int)CellBorderProperty.Color)) {
                    border.Color = cellStyle.BorderColor;
                }
                if(!border.HasProperty((int)CellBorderProperty.Width)) {
                    border.Width = cellStyle.BorderWidth;
                }
                if(!border.HasProperty((int)CellBorderProperty.Style)) {
                    border.Style = cellStyle.BorderStyle;
                }
            }
        }

        /// <summary>
        /// Completes a cell view in priority order: whole-grid settings, then the fixed fallbacks
        /// below, then the cell style. Each step fills only what is still unset, so a BackColor set
        /// on allCellsProperties beats defaultCellStyle.BackColor.
        /// </summary>
        void AddDefaultCellProperties(CellProperties cellProperties) {
            // This merge must come before the fallbacks. If the fallbacks ran first their flags
            // would already be set, and whole-grid values would never be copied.
            cellProperties.AddProperties(allCellsProperties);

            if(!cellProperties.HasProperty((int)GridElementProperty.Value)) {
                // Assigning null still sets the Value flag, so the resolved view reports Value as
                // defined with a null content.
                cellProperties.Value = null;
            }
            if(!cellProperties.HasProperty((int)GridElementProperty.CellType)) {
                cellProperties.CellType = CellType.Unknown;
            }
            if(!cellProperties.HasProperty((int)GridElementProperty.Viewer)) {
                cellProperties.Viewer = defaultCellViewer;
            }
            if(!cellProperties.HasProperty((int)GridElementProperty.FormatString)) {
                cellProperties.FormatString = "";
            }
            if(!cellProperties.HasProperty((int)GridElementProperty.AllowEdit)) {
                cellProperties.AllowEdit = true;
            }

            AddDefaultElementProperties(cellProperties, defaultCellStyle);
        }

        /// <summary>
        /// Header counterpart of AddDefaultCellProperties. It fills HeaderType from the style when
        /// unset, then applies the shared colour, font and border defaults from the same style
        /// object.
        /// </summary>
        void AddDefaultHeaderProperties(HeaderProperties headerProperties, HeaderStyle headerStyle) {
            if(!headerProperties.HasProperty((int)GridElementProperty.HeaderType)) {
                headerProperties.HeaderType = headerStyle.HeaderType;
            }

            AddDefaultElementProperties(headerProperties, headerStyle);
        }

        /// <summary>
        /// Builds a new resolved record on every call. The result is detached from the store, so
        /// callers may cache it. Layers are added in the order cell, column-wide, row-wide, then
        /// whole grid and defaults, and the first to set a property wins. Example: column 3 sets
        /// BackColor red, row 5 sets blue and cell (3,5) sets nothing. The column layer is added
        /// first, so the cell resolves to red.
        /// </summary>
        CellProperties GetFullCellProperties(int column, int row) {
            CellProperties cellProperties = new CellProperties(column, row);
            workCellKey.Init(column, row);
            CellProperties cell = cells[workCellKey] as CellProperties;
            if(cell != null) {
                // Scalars are copied, and font and border records are cloned because the new
                // record starts without them. Editing the result therefore never reaches the
                // stored cell record.
                cellProperties.AddProperties(cell);
            }

            // A column with no record, or whose record has no whole-column cell layer, contributes
            // nothing here. The same holds for rows below.
            ColumnProperties columnProperties = (ColumnProperties)columns[column];
            if(columnProperties != null && columnProperties.GetCellProperties() != null) {
                cellProperties.AddProperties(columnProperties.GetCellProperties());
            }

            RowProperties rowProperties = (RowProperties)rows[row];
            if(rowProperties != null && rowProperties.GetCellProperties() != null) {
                cellProperties.AddProperties(rowProperties.GetCellProperties());
            }

            AddDefaultCellProperties(cellProperties);

            return cellProperties;
        }

        /// <summary>
        /// Get-or-create for a column record. Repeated calls for the same index return the same
        /// object.
        /// </summary>
        ColumnProperties CreateColumnProperties(int column) {
            ColumnProperties columnProperties = columns[column] as ColumnProperties;
            if(columnProperties == null) {
                columnProperties = new ColumnProperties(column);
                columns[column] = columnProperties;
            }

            return columnProperties;
        }

        /// <summary>
        /// Returns the stored column record, or null when the column has none.
        /// </summary>
        ColumnProperties GetColumnProperties(int column) {
            return columns[column] as ColumnProperties;
        }

        /// <summary>
        /// Resolves a column's own settings: stored width, fixed flag, header text and header
        /// visuals, then fallbacks. Example: column 4 with nothing stored resolves to
        /// defaultColumnWidth (100 unless changed), not fixed, with empty header text. The
        /// whole-column cell layer is not part of this result; GetFullColumnCellsProperties covers
        /// that.
        /// </summary>
        ColumnProperties GetFullColumnProperties(int column) {
            ColumnProperties columnProperties = new ColumnProperties(column);

            ColumnProperties cell = columns[column] as ColumnProperties;
            if(cell != null) {
                columnProperties.AddProperties(cell);
            }

            if(!columnProperties.HasProperty((int)GridColumnProperty.ColumnWidth)) {
                columnProperties.Width = defaultColumnWidth;
            }
            if(!columnProperties.HasProperty((int)GridColumnProperty.FixedWidth)) {
                columnProperties.FixedWidth = false;
            }
            if(!columnProperties.HasProperty((int)GridColumnProperty.ColumnHeaderText)) {
                columnProperties.HeaderText = RichTextString.Empty;
            }

            // CreateHeader guarantees the result has a header record. GridHeader.GetFullProperties
            // reads it without a null check.
            HeaderProperties headerProperties = columnProperties.CreateHeader();
            AddDefaultHeaderProperties(headerProperties, defaultColumnHeaderStyle);

            return columnProperties;
        }

        /// <summary>
        /// What a cell in this column resolves to when it has no own or row-level settings: the
        /// whole-column cell layer, then the whole-grid layer and defaults. GetMergedCellProperties
        /// uses it for areas spanning entire columns, giving one record per column instead of one
        /// per cell.
        /// </summary>
        CellProperties GetFullColumnCellsProperties(int column) {
            CellProperties cellProperties = new CellProperties(column, -1);

            ColumnProperties columnProperties = columns[column] as ColumnProperties;
            if(columnProperties != null) {
                CellProperties properties = columnProperties.GetCellProperties();
                if(properties != null) {
                    cellProperties.AddProperties(properties);
                }
            }

            AddDefaultCellProperties(cellProperties);

            return cellProperties;
        }

        /// <summary>
        /// Get-or-create for a row record, mirroring CreateColumnProperties.
        /// </summary>
        RowProperties CreateRowProperties(int row) {
            RowProperties rowProperties = rows[row] as RowProperties;
            if(rowProperties == null) {
                rowProperties = new RowProperties(row);
                rows[row] = rowProperties;
            }

            return rowProperties;
        }

        /// <summary>
        /// Returns the stored row record, or null when the row has none.
        /// </summary>
        RowProperties GetRowProperties(int row) {
            return rows[row] as RowProperties;
        }

        /// <summary>
        /// Row counterpart of GetFullColumnProperties. The height falls back to defaultRowHeight,
        /// FixedHeight to false, header text to empty, and header visuals to defaultRowHeaderStyle.
        /// </summary>
        RowProperties GetFullRowProperties(int row) {
            RowProperties rowProperties = new RowProperties(row);

            RowProperties cell = rows[row] as RowProperties;
            if(cell != null) {
                rowProperties.AddProperties(cell);
            }

            if(!rowProperties.HasProperty((int)GridRowProperty.RowHeight)) {
                rowProperties.Height = defaultRowHeight;
            }
            if(!rowProperties.HasProperty((int)GridRowProperty.FixedHeight)) {
                rowProperties.FixedHeight = false;
            }
            if(!rowProperties.HasProperty((int)GridRowProperty.RowHeaderText)) {
                rowProperties.HeaderText = RichTextString.Empty;
            }

            HeaderProperties headerProperties = rowProperties.CreateHeader();
            AddDefaultHeaderProperties(headerProperties, defaultRowHeaderStyle);

            return rowProperties;
        }

        /// <summary>
        /// Row counterpart of GetFullColumnCellsProperties, tagged (-1, row). It holds the
        /// whole-row cell layer plus whole-grid settings and defaults.
        /// </summary>
        CellProperties GetFullRowCellsProperties(int row) {
            CellProperties cellProperties = new CellProperties(-1, row);

            RowProperties rowProperties = rows[row] as RowProperties;
            if(rowProperties != null) {
                CellProperties properties = rowProperties.GetCellProperties();
                if(properties != null) {
                    cellProperties.AddProperties(properties);
                }
            }

            AddDefaultCellProperties(cellProperties);

            return cellProperties;
        }


        /// <summary>
        /// changeCount is bumped before listeners run, so a handler that reads through any accessor
        /// gets a rebuilt view instead of a cached one. Every On... method below follows the same
        /// order.
        /// </summary>
        protected virtual void OnGridPropertyChanged(GridPropertyEventArgs e) {
            changeCount++;
            if(GridPropertyChanged != null) {
                GridPropertyChanged(this, e);
            }
        }

        protected virtual void OnCellsChanged(CellRangeEventArgs e) {
            changeCount++;
            if(CellsChanged != null) {
                CellsChanged(this, e);
            }
        }

        /// <summary>
        /// GridCell's Value and CellType setters raise this for the single cell written.
        /// FormatString, AllowEdit and Viewer writes do not come through here.
        /// </summary>
        protected virtual void OnCellValuesChanged(CellRangeEventArgs e) {
            changeCount++;
            if(CellValuesChanged != null) {
                CellValuesChanged(this, e);
            }
        }

        /// <summary>
        /// GridRow.Height raises this only when a row's stored height really changes.
        /// </summary>
        protected virtual void OnRowHeightsChanged(RowRangeEventArgs e) {
            changeCount++;
            if(RowHeightsChanged != null) {
                RowHeightsChanged(this, e);
            }
        }

        /// <summary>
        /// GridColumn.Width raises this only when a column's stored width really changes.
        /// </summary>
        protected virtual void OnColumnWidthsChanged(ColumnRangeEventArgs e) {
            changeCount++;
            if(ColumnWidthsChanged != null) {
                ColumnWidthsChanged(this, e);
            }
        }

        protected virtual void OnColumnHeadersChanged(ColumnRangeEventArgs e) {
            changeCount++;
            if(ColumnHeadersChanged != null) {
                ColumnHeadersChanged(this, e);
            }
        }

        /// <summary>
        /// GridColumn.SetColumnHeaderText raises this when the stored text changes.
        /// GridRow.SetRowHeaderText has no counterpart call.
        /// </summary>
        protected virtual void OnColumnHeaderTextsChanged(ColumnRangeEventArgs e) {
            changeCount++;
            if(ColumnHeaderTextsChanged != null) {
                ColumnHeaderTextsChanged(this, e);
            }
        }

        #region IGridContents Members

        public virtual void BeginUpdate() {
        }

        public virtual void EndUpdate() {
        }


        public virtual void Lock() {
        }

        public virtual void Unlock() {
        }

        /// <summary>
        /// Each read returns a new writable whole-grid range. Keep the returned object if its
        /// merged-value cache or its Rows list should be reused.
        /// </summary>
        public virtual IGridCells Cells {
            get {
                return new GridCells(this, false);
            }
        }

        /// <summary>
        /// Each read returns a new writable collection, and its indexer builds a new GridColumn per
        /// access.
        /// </summary>
        public virtual IGridColumns Columns {
            get {
                return new GridColumns(this, false);
            }
        }

        /// <summary>
        /// Each read returns a new writable collection over all rows, with no row-index list.
        /// </summary>
        public IGridRows Rows {
            get {
                return new GridRows(this, false);
            }
        }

        /// <summary>
        /// The setter raises GridPropertyChanged, and so moves changeCount, only when the value
        /// differs. Assigning the current count does nothing.
        /// </summary>
        public int ColumnCount {
            get {
                return columnCount;
            }
            set {
                if(columnCount != value) {
                    columnCount = value;
                    OnGridPropertyChanged(new GridPropertyEventArgs(GridContentsProperty.ColumnCount));
                }
            }
        }

        /// <summary>
        /// Same rule as ColumnCount. RowCount also sets the last row used by the range border code
        /// for Bottom and HorizontalInterior.
        /// </summary>
        public int RowCount {
            get {
                return rowCount;
            }
            set {
                if(rowCount != value) {
                    rowCount = value;
                    OnGridPropertyChanged(new GridPropertyEventArgs(GridContentsProperty.RowCount));
                }
            }
        }


        /// <summary>
        /// Stored only. No event is raised and changeCount stays where it was.
        /// </summary>
        public float RowHeaderWidth {
            get {
                return rowHeaderWidth;
            }
            set {
                if(rowHeaderWidth != value) {
                    rowHeaderWidth = value;
                }
            }
        }

        public float ColumnHeaderHeight {
            get {
                return columnHeaderHeight;
            }
            set {
                if(columnHeaderHeight != value) {
                    columnHeaderHeight = value;
                }
            }
        }

        public bool ExpandHorizontally {
            get {
                return false;
            }
            set {
            }
        }

        public bool ExpandVertically {
            get {
                return false;
            }
            set {
            }
        }

        public bool CanChange(GridContentsProperty property) {
            return false;
        }

        /// <summary>
        /// Null is refused. The style is read when a view is resolved, so replacing it affects
        /// every cell with no own value. Accessors holding a cached view keep the old result until
        /// changeCount moves.
        /// </summary>
        public CellStyle DefaultCellStyle {
            get {
                return defaultCellStyle;
            }
            set {
                if(value == null) {
                    throw new ArgumentNullException();
                }
                if(defaultCellStyle != value) {
                    defaultCellStyle = value;
                }
            }
        }

        /// <summary>
        /// Null is refused. GetFullRowProperties applies it to every row header that leaves a
        /// property unset.
        /// </summary>
        public HeaderStyle DefaultRowHeaderStyle {
            get {
                return defaultRowHeaderStyle;
            }
            set {
                if(value == null) {
                    throw new ArgumentNullException();
                }
                if(defaultRowHeaderStyle != value) {
                    defaultRowHeaderStyle = value;
                }
            }
        }

        /// <summary>
        /// Null is refused. GetFullColumnProperties applies it to every column header that leaves a
        /// property unset.
        /// </summary>
        public HeaderStyle DefaultColumnHeaderStyle {
            get {
                return defaultColumnHeaderStyle;
            }
            set {
                if(value == null) {
                    throw new ArgumentNullException();
                }
                if(defaultColumnHeaderStyle != value) {
                    defaultColumnHeaderStyle = value;
                }
            }
        }

        /// <summary>
        /// GetFullRowProperties reads this for rows that store no height. Changing it raises no
        /// event.
        /// </summary>
        public float DefaultRowHeight {
            get {
                return defaultRowHeight;
            }
            set {
                if(value != defaultRowHeight) {
                    defaultRowHeight = value;
                }
            }
        }

        /// <summary>
        /// GetFullColumnProperties reads this for columns that store no width. Changing it raises
        /// no event.
        /// </summary>
        public float DefaultColumnWidth {
            get {
                return defaultColumnWidth;
            }
            set {
                if(value != defaultColumnWidth) {
                    defaultColumnWidth = value;
                }
            }
        }

        public event CellRangeEventHandler CellsChanged;

        public event CellRangeEventHandler CellValuesChanged;

        public event RowRangeEventHandler RowHeightsChanged;

        public event ColumnRangeEventHandler ColumnWidthsChanged;

        public event ColumnRangeEventHandler ColumnHeadersChanged;

        public event ColumnRangeEventHandler ColumnHeaderTextsChanged;

        public event GridPropertyEventHandler GridPropertyChanged;

        #endregion

        #region Private properties classes and their methods...

        /// <summary>
        /// Tells a GridHeader whether its index is a column or a row, and so which table holds its
        /// header record.
        /// </summary>
        protected enum _HeaderType {
            Column,
            Row
        }

        /// <summary>
        /// Hashtable key for a (column, row) pair. Equality compares both coordinates, and the hash
        /// row * 29 + column is computed once when the key is set. Example: (column 2, row 1) and
        /// (column 31, row 0) both hash to 31, and Equals tells them apart.
        /// </summary>
        private sealed class CellKey {
            int column;
            int row;
            int hashCode;

            /// <summary>
            /// Leaves the coordinates at zero. Within this class it serves only the reusable probe,
            /// which Init sets before each lookup.
            /// </summary>
            internal CellKey() {
            }

            internal CellKey(int column, int row) {
                this.column = column;
                this.row = row;
                this.hashCode = row * 29 + column;
            }

            internal void Init(int column, int row) {
                this.column = column;
                this.row = row;
                this.hashCode = row * 29 + column;
            }

            public override bool Equals(object other) {
                CellKey o = other as CellKey;
                return o != null && o.row == this.row && o.column == this.column;
            }

            public override int GetHashCode() {
                return hashCode;
            }
        }

        /// <summary>
        /// Root of all property records: a single int of flags in which bit n means property n,
        /// cast from one of the property enums, was set explicitly. Values live in the subclasses,
        /// and the flags decide whether a merge copies them. Property indices must stay in 0..31,
        /// because C# masks an int shift count to five bits and index 32 would land on bit 0.
        /// </summary>
        internal abstract class BaseProperties {
			protected BaseProperties() {
            }

            /// <summary>
            /// Copies only the flags. The subclass copy constructors copy the value fields.
            /// </summary>
            protected BaseProperties(BaseProperties other) {
                flags = other.flags;
            }

            int flags;

            /// <summary>
            /// Unions other's flags into this and returns the bits that were new. Example: this
            /// 0101 and other 0110 give diff 0010, and this becomes 0111. Callers copy values only
            /// for the diff bits, which is what makes the first layer to set a property win.
            /// </summary>
            protected int MergeFlags(BaseProperties other) {
                int diff = other.flags & ~this.flags;
                this.flags |= other.flags;
                return diff;
            }

            /// <summary>
            /// Tests a flag in an arbitrary mask. The merge methods use it on the diff returned by
            /// MergeFlags.
            /// </summary>
            internal static bool HasProperty(int propertyFlags, int property) {
                return (propertyFlags & (1 << property)) != 0;
            }

            internal bool HasProperty(int property) {
                return (flags & (1 << property)) != 0;
            }

            /// <summary>
            /// Becomes true once any flag is set. That includes Font and Borders, which CreateFont
            /// and CreateBorder set merely by creating sub-records.
            /// </summary>
            internal bool HasAnyProperty {
                get {
                    return flags != 0;
                }
            }

            protected void SetHasProperty(int property, bool value) {
                if(value) {
                    flags |= (1 << property);
                } else {
                    flags &= ~(1 << property);
                }
            }

            /// <summary>
            /// Clears the flag only. The field keeps its old value but is no longer copied by
            /// AddProperties, so the next layer or default shows through. The direct getters still
            /// return the old field value.
            /// </summary>
            internal void ResetProperty(int property) {
                SetHasProperty(property, false);
            }

            /// <summary>
            /// Because of Conditional("DEBUG"), calls to this vanish from builds without that
            /// symbol, so the check does not run in such builds.
            /// </summary>
            [Conditional("DEBUG")]
            protected void VerifyHasProperty(int property) {
                if(!HasProperty(property)) {
                    throw new InvalidOperationException("Cannot retrieve an unassigned property.");
                }
            }
		}

		/// <summary>
		/// Visual properties shared by cells and headers: back and fore colour, alignment and word
		/// wrap, plus an optional font record and an optional six-slot border array, both created
		/// on demand. Scalars are flagged in this object, while the font and each border side carry
		/// their own flags.
		/// </summary>
		internal class ElementProperties : BaseProperties {
            Color backColor = Color.Empty;
            Color foreColor = default(Color);
            FontProperties font = null;
            bool wordWrap;
            BorderProperties[] borders = null;
            ContentAlignment alignment;

            /// <summary>
            /// First-set-wins merge of other into this. Scalar fields are copied only for
            /// properties this lacked. Font and each border side are merged by the same rule, or
            /// cloned when this has none, so the two objects never share sub-records. It returns
            /// the newly gained flags so overrides can copy their own fields.
            /// </summary>
            internal virtual int AddProperties(ElementProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridElementProperty.BackColor)) {
                    backColor = other.backColor;
                }
                if(HasProperty(diff, (int)GridElementProperty.ForeColor)) {
                    foreColor = other.foreColor;
                }
                if(HasProperty(diff, (int)GridElementProperty.Alignment)) {
                    alignment = other.alignment;
                }
                if(HasProperty(diff, (int)GridElementProperty.WordWrap)) {
                    wordWrap = other.wordWrap;
                }
                // Cloning instead of sharing keeps a later write to a resolved view from reaching
                // the stored record it was built from.
                if(font == null) {
                    if(other.font != null) {
                        font = other.font.Clone();
                    }
                } else if(other.font != null) {
                    font.AddProperties(other.font);
                }
                // Each of the six slots is handled separately. A side that other lacks is left as
                // it is here.
                if(other.borders != null) {
                    if(borders == null) {
                        borders = new BorderProperties[6];
                    }
                    for(int i = 0; i < borders.Length; i++) {
                        if(other.borders[i] != null) {
                            if(borders[i] != null) {
                                borders[i].AddProperties(other.borders[i]);
                            } else {
                                borders[i] = other.borders[i].Clone();
                            }
                        }
                    }
                }

                return diff;
            }

            /// <summary>
            /// Merge used by GetMergedCellProperties. Flags are unioned, and for a property that
            /// other set and this had not, the flag is cleared again when the two stored values
            /// differ. Border sides are combined with AddProperties, first-set-wins.
            /// </summary>
            internal virtual int MergeProperties(ElementProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridElementProperty.BackColor) && backColor != other.BackColor) {
                    SetHasProperty((int)GridElementProperty.BackColor, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.ForeColor) && foreColor != other.foreColor) {
                    SetHasProperty((int)GridElementProperty.ForeColor, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.Alignment) && alignment != other.alignment) {
                    SetHasProperty((int)GridElementProperty.Alignment, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.WordWrap) && wordWrap != other.wordWrap) {
                    SetHasProperty((int)GridElementProperty.WordWrap, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.Font) && font.MergeProperties(other.font) == 0) {
                    font = null;
                    SetHasProperty((int)GridElementProperty.Font, false);
                }
                if(other.borders != null) {
                    if(borders == null) {
                        borders = new BorderProperties[6];
                    }
                    for(int i = 0; i < borders.Length; i++) {
                        if(other.borders[i] != null) {
                            if(borders[i] != null) {
                                borders[i].AddProperties(other.borders[i]);
                            } else {
                                borders[i] = other.borders[i].Clone();
                            }
                        }
                    }
                }

                return diff;
            }

            /// <summary>
            /// Setting any of these properties also sets its flag, so even assigning the field's
            /// current value marks it as explicitly set.
            /// </summary>
            internal Color BackColor {
                get {
                    return backColor;
                }
                set {
                    SetHasProperty((int)GridElementProperty.BackColor, true);
                    backColor = value;
                }
            }

            internal Color ForeColor {
                get {
                    return foreColor;
                }
                set {
                    SetHasProperty((int)GridElementProperty.ForeColor, true);
                    foreColor = value;
                }
            }

            internal ContentAlignment Alignment {
                get {
                    return alignment;
                }
                set {
                    SetHasProperty((int)GridElementProperty.Alignment, true);
                    alignment = value;
                }
            }

            internal bool WordWrap {
                get {
                    return wordWrap;
                }
                set {
                    SetHasProperty((int)GridElementProperty.WordWrap, true);
                    wordWrap = value;
                }
            }

            /// <summary>
            /// Untyped setter used by the range write path. value is cast to the property's type,
            /// so a value of another type, or null for a Color, ContentAlignment or bool, fails in
            /// the cast. Font and Borders are not handled here and throw ArgumentException; they go
            /// through AssignFontProperty and AssignBorderProperty.
            /// </summary>
            internal virtual void AssignProperty(GridElementProperty property, object value) {
                switch(property) {
                    case GridElementProperty.BackColor:
                        this.BackColor = (Color)value;
                        break;
                    case GridElementProperty.ForeColor:
                        this.ForeColor = (Color)value;
                        break;
                    case GridElementProperty.Alignment:
                        this.Alignment = (ContentAlignment)value;
                        break;
                    case GridElementProperty.WordWrap:
                        this.WordWrap = (bool)value;
                        break;
                    default:
                        throw new ArgumentException("Invalid property supplied to AssignProperty");
                }
            }

            /// <summary>
            /// Null-safe chain: false when there is no border array, no record for that side, or no
            /// flag on it.
            /// </summary>
            internal bool HasBorderProperty(CellBorderSide borderSide, CellBorderProperty property) {
                return borders != null && borders[(int)borderSide] != null && borders[(int)borderSide].HasProperty((int)property);
            }

            internal bool HasBorderProperties(CellBorderSide borderSide) {
                return borders != null && borders[(int)borderSide] != null;
            }

            /// <summary>
            /// Null when no array exists or the side was never created. After
            /// AddDefaultElementProperties, Left through Bottom are always present.
            /// </summary>
            internal BorderProperties GetBorder(CellBorderSide borderSide) {
                if(borders == null) {
                    return null;
                } else {
                    return borders[(int)borderSide];
                }
            }

            /// <summary>
            /// The first call allocates the array and sets the Borders flag, and later calls only
            /// add the requested side. It returns the live side record, so writes to it change this
            /// element.
            /// </summary>
            internal BorderProperties CreateBorder(CellBorderSide borderSide) {
                if(borders == null) {
                    SetHasProperty((int)GridElementProperty.Borders, true);
                    borders = new BorderProperties[6];
                }

                BorderProperties borderProperties = borders[(int)borderSide];
                if(borderProperties == null) {
                    borderProperties = new BorderProperties();
                    borders[(int)borderSide] = borderProperties;
                }

                return borderProperties;
            }

            /// <summary>
            /// Creates the side record when needed, so assigning one border property on a
            /// never-styled cell builds its border array.
            /// </summary>
            internal void AssignBorderProperty(CellBorderSide borderSide, CellBorderProperty property, object value) {
                BorderProperties borderProperties = CreateBorder(borderSide);
                borderProperties.AssignProperty(property, value);
            }

            /// <summary>
            /// Does nothing when the side was never created. Otherwise it clears only that
            /// property's flag.
            /// </summary>
            internal void ResetBorderProperty(CellBorderSide borderSide, CellBorderProperty property) {
                BorderProperties borderProperties = GetBorder(borderSide);
                if(borderProperties != null) {
                    borderProperties.ResetProperty((int)property);
                }
            }

            /// <summary>
            /// False when no font record exists, even if a resolved view would supply one from
            /// defaults.
            /// </summary>
            internal bool HasFontProperty(GridFontProperty property) {
                return font != null && font.HasProperty((int)property);
            }

            internal FontProperties GetFont() {
                return font;
            }

            /// <summary>
            /// The first call creates the record and sets the Font flag. Later calls return the
            /// same live record.
            /// </summary>
            internal FontProperties CreateFont() {
                if(font == null) {
                    SetHasProperty((int)GridElementProperty.Font, true);
                    font = new FontProperties();
                }

                return font;
            }

            /// <summary>
            /// Creates the font record when needed, then assigns through the typed switch in
            /// FontProperties.
            /// </summary>
            internal void AssignFontProperty(GridFontProperty property, object value) {
                FontProperties fp = CreateFont();
                fp.AssignProperty(property, value);
            }

            /// <summary>
            /// Does nothing when no font record exists. Otherwise it clears only the one font flag.
            /// </summary>
            internal void ResetFontProperty(GridFontProperty property) {
                FontProperties fp = GetFont();
                if(fp != null) {
                    fp.ResetProperty((int)property);
                }
            }
		}

        /// <summary>
        /// Adds per-cell data (value, cell type, edit permission, format string, viewer) on top of
        /// the visual properties. It is used for the cell, whole-row, whole-column and whole-grid
        /// cell layers alike.
        /// </summary>
        internal class RangeProperties : ElementProperties {
            object value;
            CellType cellType;
            bool allowEdit;
            string formatString;
            IGridCellViewer viewer = null;

            internal object Value {
                get {
                    return value;
                }
                set {
                    SetHasProperty((int)GridElementProperty.Value, true);
                    this.value = value;
                }
            }

            internal bool AllowEdit {
                get {
                    return allowEdit;
                }
                set {
                    SetHasProperty((int)GridElementProperty.AllowEdit, true);
                    allowEdit = value;
                }
            }

            internal CellType CellType {
                get {
                    return cellType;
                }
                set {
                    SetHasProperty((int)GridElementProperty.CellType, true);
                    cellType = value;
                }
            }

            internal string FormatString {
                get {
                    return formatString;
                }
                set {
                    SetHasProperty((int)GridElementProperty.FormatString, true);
                    formatString = value;
                }
            }

            internal IGridCellViewer Viewer {
                get {
                    return viewer;
                }
                set {
                    SetHasProperty((int)GridElementProperty.Viewer, true);
                    viewer = value;
                }
            }

            /// <summary>
            /// other must be a RangeProperties. Any other ElementProperties fails in the cast after
            /// the base merge has already changed this object.
            /// </summary>
            internal override int AddProperties(ElementProperties other) {
                int diff = base.AddProperties(other);

                RangeProperties o = (RangeProperties)other;

                if(HasProperty(diff, (int)GridElementProperty.Value)) {
                    value = o.value;
                }
                if(HasProperty(diff, (int)GridElementProperty.CellType)) {
                    cellType = o.cellType;
                }
                if(HasProperty(diff, (int)GridElementProperty.AllowEdit)) {
                    allowEdit = o.allowEdit;
                }
                if(HasProperty(diff, (int)GridElementProperty.Viewer)) {
                    viewer = o.viewer;
                }
                if(HasProperty(diff, (int)GridElementProperty.FormatString)) {
                    formatString = o.formatString;
                }

                return diff;
            }

            /// <summary>
            /// Same flag-clearing rule as the base MergeProperties, applied to the data properties.
            /// other must again be a RangeProperties.
            /// </summary>
            internal override int MergeProperties(ElementProperties other) {
                int diff = base.MergeProperties(other);

                RangeProperties o = (RangeProperties)other;

                // Value is compared with Equals, so two equal boxed numbers count as the same.
                if(HasProperty(diff, (int)GridElementProperty.Value) && !object.Equals(value, o.value)) {
                    SetHasProperty((int)GridElementProperty.Value, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.CellType) && cellType != o.cellType) {
                    SetHasProperty((int)GridElementProperty.CellType, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.AllowEdit) && allowEdit != o.allowEdit) {
                    SetHasProperty((int)GridElementProperty.AllowEdit, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.FormatString) && formatString != o.formatString) {
                    SetHasProperty((int)GridElementProperty.FormatString, false);
                }
                if(HasProperty(diff, (int)GridElementProperty.Viewer) && viewer != o.viewer) {
                    SetHasProperty((int)GridElementProperty.Viewer, false);
                }

                return diff;
            }

            /// <summary>
            /// Handles the data properties and passes the rest to the base switch. The Value case
            /// stores any object, including null, without a cast.
            /// </summary>
            internal override void AssignProperty(GridElementProperty property, object value) {
                switch(property) {
                    case GridElementProperty.Value:
                        this.Value = value;
                        break;
                    case GridElementProperty.CellType:
                        this.CellType = (CellType)value;
                        break;
                    case GridElementProperty.AllowEdit:
                        this.AllowEdit = (bool)value;
                        break;
                    case GridElementProperty.Viewer:
                        this.Viewer = (IGridCellViewer)value;
                        break;
                    case GridElementProperty.FormatString:
                        this.FormatString = (string)value;
                        break;
                    default:
                        base.AssignProperty(property, value);
                        break;
                }
            }
        }

        /// <summary>
        /// A cell-level layer tagged with its position. Column -1 marks a whole-row layer, row -1 a
        /// whole-column layer, and both -1 the whole-grid layer. The range code reads Column and
        /// Row to decide which stored cells lie inside an area.
        /// </summary>
        internal sealed class CellProperties : RangeProperties {
            int column;
            int row;

            internal CellProperties(int column, int row) {
                this.column = column;
                this.row = row;
            }

            internal int Column {
                get {
                    return column;
                }
            }

            internal int Row {
                get {
                    return row;
                }
            }
        }

        /// <summary>
        /// Font overrides. Family and size are separate values, while Bold and Italic are bits of
        /// one FontStyle field, each with its own flag.
        /// </summary>
        internal sealed class FontProperties : BaseProperties {
            FontFamily family;
            FontStyle style;
            float size;

            /// <summary>
            /// Used by Clone. It copies the flags through the base constructor plus all three
            /// fields, and the FontFamily reference is shared, not duplicated.
            /// </summary>
            private FontProperties(FontProperties other) : base(other) {
                this.family = other.family;
                this.style = other.style;
                this.size = other.size;
            }

            internal FontProperties() {
            }

            internal FontFamily Family {
                get {
                    return family;
                }
                set {
                    SetHasProperty((int)GridFontProperty.Family, true);
                    family = value;
                }
            }

            internal float Size {
                get {
                    return size;
                }
                set {
                    SetHasProperty((int)GridFontProperty.Size, true);
                    size = value;
                }
            }

            /// <summary>
            /// Only the Bold bit of style is read or written. An Italic bit in the same field is
            /// kept.
            /// </summary>
            internal bool Bold {
                get {
                    return (style & FontStyle.Bold) != 0;
                }
                set {
                    SetHasProperty((int)GridFontProperty.Bold, true);

                    if(value) {
                        style |= FontStyle.Bold;
                    } else {
                        style &= ~FontStyle.Bold;
                    }
                }
            }

            internal bool Italic {
                get {
                    return (style & FontStyle.Italic) != 0;
                }
                set {
                    SetHasProperty((int)GridFontProperty.Italic, true);

                    if(value) {
                        style |= FontStyle.Italic;
                    } else {
                        style &= ~FontStyle.Italic;
                    }
                }
            }

            /// <summary>
            /// Size must be a boxed float. Unboxing a boxed double or int to float throws, so
            /// callers must pass the exact type.
            /// </summary>
            internal void AssignProperty(GridFontProperty property, object value) {
                switch(property) {
                    case GridFontProperty.Family:
                        Family = (FontFamily)value;
                        break;
                    case GridFontProperty.Size:
                        Size = (float)value;
                        break;
                    case GridFontProperty.Bold:
                        Bold = (bool)value;
                        break;
                    case GridFontProperty.Italic:
                        Italic = (bool)value;
                        break;
                    default:
                        throw new ArgumentException("The supplied property is invalid");
                }
            }

            internal FontProperties Clone() {
                return new FontProperties(this);
            }

            internal int MergeProperties(FontProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridFontProperty.Family) && family != other.family) {
                    SetHasProperty((int)GridFontProperty.Family, false);
                }
                if(HasProperty(diff, (int)GridFontProperty.Size) && size != other.size) {
                    SetHasProperty((int)GridFontProperty.Size, false);
                }
                if(HasProperty(diff, (int)GridFontProperty.Bold) && (style & FontStyle.Bold) != (other.style & FontStyle.Bold)) {
                    SetHasProperty((int)GridFontProperty.Bold, false);
                }
                if(HasProperty(diff, (int)GridFontProperty.Italic) && (style & FontStyle.Italic) != (other.style & FontStyle.Italic)) {
                    SetHasProperty((int)GridFontProperty.Italic, false);
                }

                return diff;
            }

            /// <summary>
            /// First-set-wins like the element merge. For Bold and Italic, other's bit is ORed in,
            /// which can add that style but never clears a bit already present in this field.
            /// </summary>
            internal void AddProperties(FontProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridFontProperty.Family)) {
                    family = other.family;
                }
                if(HasProperty(diff, (int)GridFontProperty.Size)) {
                    size = other.size;
                }
                if(HasProperty(diff, (int)GridFontProperty.Bold)) {
                    style |= (other.style & FontStyle.Bold);
                }
                if(HasProperty(diff, (int)GridFontProperty.Italic)) {
                    style |= (other.style & FontStyle.Italic);
                }
            }
        }

        /// <summary>
        /// One side's width, style and colour, each flagged separately so a cell can override only
        /// the width and inherit the colour.
        /// </summary>
        internal sealed class BorderProperties : BaseProperties {
            float width;
            CellBorderStyle style;
            Color color = Color.Empty;
            
            internal BorderProperties() {
            }

            /// <summary>
            /// Used by Clone. It copies flags and all three fields, giving an independent record.
            /// </summary>
            internal BorderProperties(BorderProperties other) : base(other) {
                width = other.width;
                style = other.style;
                color = other.color;
            }

            internal float Width {
                get {
                    return width;
                }
                set {
                    SetHasProperty((int)CellBorderProperty.Width, true);
                    width = value;
                }
            }

            internal CellBorderStyle Style {
                get {
                    return style;
                }
                set {
                    SetHasProperty((int)CellBorderProperty.Style, true);
                    style = value;
                }
            }

            internal Color Color {
                get {
                    return color;
                }
                set {
                    SetHasProperty((int)CellBorderProperty.Color, true);
                    color = value;
                }
            }

            internal BorderProperties Clone() {
                return new BorderProperties(this);
            }

            internal void MergeProperties(BorderProperties other) {
                int diff = MergeFlags(other);

                if(HasProperty(diff, (int)CellBorderProperty.Color) && color != other.color) {
                    SetHasProperty((int)CellBorderProperty.Color, false);
                }
                if(HasProperty(diff, (int)CellBorderProperty.Style) && style != other.style) {
                    SetHasProperty((int)CellBorderProperty.Style, false);
                }
                if(HasProperty(diff, (int)CellBorderProperty.Width) && width != other.width) {
                    SetHasProperty((int)CellBorderProperty.Width, false);
                }
            }

            /// <summary>
            /// First-set-wins merge of the three border values, used for both resolved views and
            /// range merges.
            /// </summary>
            internal void AddProperties(BorderProperties other) {
                int diff = MergeFlags(other);

                if(HasProperty(diff, (int)CellBorderProperty.Width)) {
                    width = other.width;
                }
                if(HasProperty(diff, (int)CellBorderProperty.Color)) {
                    color = other.color;
                }
                if(HasProperty(diff, (int)CellBorderProperty.Style)) {
                    style = other.style;
                }
            }
            /// <summary>
            /// Width must be a boxed float. Unboxing a boxed int or double to float throws.
            /// </summary>
            internal void AssignProperty(CellBorderProperty property, object value) {
                switch(property) {
                    case CellBorderProperty.Color:
                        this.Color = (Color)value;
                        break;
                    case CellBorderProperty.Style:
                        this.Style = (CellBorderStyle)value;
                        break;
                    case CellBorderProperty.Width:
                        this.Width = (float)value;
                        break;
                    default:
                        throw new ArgumentException("The supplied property is not valid");
                }
            }
		}

        /// <summary>
        /// Column layer holding width, fixed-width flag and header text, each flagged. It also
        /// holds two children created on demand: the whole-column cell layer, tagged row -1, and
        /// the header's visual record. Both children carry their own flags, independent of this
        /// object's.
        /// </summary>
        internal sealed class ColumnProperties : BaseProperties {
            int column;
            CellProperties cells;
            HeaderProperties header;

            internal ColumnProperties(int column) {
                this.column = column;
            }

            internal CellProperties GetCellProperties() {
                return cells;
            }

            /// <summary>
            /// Get-or-create for the whole-column cell layer. Both range assignment and column
            /// border writes put values here.
            /// </summary>
            internal CellProperties CreateCellProperties() {
                if(cells == null) {
                    cells = new CellProperties(column, -1);
                }

                return cells;
            }

            internal HeaderProperties GetHeader() {
                return header;
            }

            /// <summary>
            /// Get-or-create for this column's header record. GridHeader and HeaderBorder write
            /// through it.
            /// </summary>
            internal HeaderProperties CreateHeader() {
                if(header == null) {
                    header = new HeaderProperties();
                }

                return header;
            }

            internal int Column {
                get {
                    return column;
                }
            }

            /// <summary>
            /// Merges width, fixed flag, header text and header visuals first-set-wins, so a
            /// resolved column built from this carries no whole-column cell settings. The property
            /// setters re-set flags that MergeFlags has already set.
            /// </summary>
            internal void AddProperties(ColumnProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridColumnProperty.ColumnWidth)) {
                    Width = other.width;
                }
                if(HasProperty(diff, (int)GridColumnProperty.FixedWidth)) {
                    FixedWidth = other.fixedWidth;
                }
                if(HasProperty(diff, (int)GridColumnProperty.ColumnHeaderText)) {
                    HeaderText = other.headerText;
                }

                HeaderProperties headerOther = other.GetHeader();
                if(headerOther != null) {
                    HeaderProperties myHeaderProperties = CreateHeader();
                    myHeaderProperties.AddProperties(headerOther);
                }
            }

            float width;
            internal float Width {
                get {
                    return width;
                }
                set {
                    SetHasProperty((int)GridColumnProperty.ColumnWidth, true);
                    width = value;
                }
            }

            bool fixedWidth;
            internal bool FixedWidth {
                get {
                    return fixedWidth;
                }
                set {
                    SetHasProperty((int)GridColumnProperty.FixedWidth, true);
                    fixedWidth = value;
                }
            }

            RichTextString headerText;
            internal RichTextString HeaderText {
                get {
                    return headerText;
                }
                set {
                    SetHasProperty((int)GridColumnProperty.ColumnHeaderText, true);
                    headerText = value;
                }
            }
        }

        /// <summary>
        /// Row layer, mirroring ColumnProperties: height, fixed-height flag and header text, plus a
        /// whole-row cell layer tagged column -1 and a header record, both created on demand.
        /// </summary>
        internal sealed class RowProperties : BaseProperties {
            int row;
            CellProperties cells;
            HeaderProperties header;

            internal RowProperties(int row) {
                this.row = row;
            }

            internal CellProperties GetCellProperties() {
                return cells;
            }

            /// <summary>
            /// Get-or-create for the whole-row cell layer, used by range assignment and row border
            /// writes.
            /// </summary>
            internal CellProperties CreateCellProperties() {
                if(cells == null) {
                    cells = new CellProperties(-1, row);
                }

                return cells;
            }

            internal HeaderProperties GetHeader() {
                return header;
            }

            internal HeaderProperties CreateHeader() {
                if(header == null) {
                    header = new HeaderProperties();
                }

                return header;
            }

            internal int Row {
                get {
                    return row;
                }
            }

            /// <summary>
            /// Same first-set-wins rule as other AddProperties methods. The header is merged only
            /// when other has one. The whole-row cell record is not copied.
            /// </summary>
            internal void AddProperties(RowProperties other) {
                int diff = MergeFlags(other);
                if(HasProperty(diff, (int)GridRowProperty.RowHeight)) {
                    Height = other.height;
                }
                if(HasProperty(diff, (int)GridRowProperty.FixedHeight)) {
                    FixedHeight = other.fixedHeight;
                }
                if(HasProperty(diff, (int)GridRowProperty.RowHeaderText)) {
                    HeaderText = other.headerText;
                }

                HeaderProperties headerOther = other.GetHeader();
                if(headerOther != null) {
                    HeaderProperties myHeaderProperties = CreateHeader();
                    myHeaderProperties.AddProperties(headerOther);
                }
            }

            float height;
            internal float Height {
                get {
                    return height;
                }
                set {
                    SetHasProperty((int)GridRowProperty.RowHeight, true);
                    height = value;
                }
            }

            bool fixedHeight;
            internal bool FixedHeight {
                get {
                    return fixedHeight;
                }
                set {
                    SetHasProperty((int)GridRowProperty.FixedHeight, true);
                    fixedHeight = value;
                }
            }

            RichTextString headerText;
            internal RichTextString HeaderText {
                get {
                    return headerText;
                }
                set {
                    SetHasProperty((int)GridRowProperty.RowHeaderText, true);
                    headerText = value;
                }
            }
        }

        /// <summary>
        /// Visual settings for a single row or column header, plus its HeaderType.
        /// </summary>
        internal sealed class HeaderProperties : ElementProperties {
            GridHeaderType headerType;
            internal GridHeaderType HeaderType {
                get {
                    return headerType;
                }
                set {
                    SetHasProperty((int)GridElementProperty.HeaderType, true);
                    headerType = value;
                }
            }

            /// <summary>
            /// other must be a HeaderProperties, or the cast fails after the base merge has already
            /// run.
            /// </summary>
            internal override int AddProperties(ElementProperties other) {
                int diff = base.AddProperties(other);
                if(HasProperty(diff, (int)GridElementProperty.HeaderType)) {
                    this.HeaderType = ((HeaderProperties)other).HeaderType;
                }

                return diff;
            }
        }

        /// <summary>
        /// Says which of one cell's own four sides lie on a range border line.
        /// RangeBorder.GetAffectedSides fills it, and the reset and assign loops act on it.
        /// </summary>
        private struct CellSides {
            internal bool left;
            internal bool top;
            internal bool right;
            internal bool bottom;
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Accessor for one cell or one header. Subclasses provide three views of the store:
        /// GetFullProperties, a resolved record for getters; CreateProperties, the stored record
        /// made on demand for setters; and GetProperties, the stored record or null for resets.
        /// Setters write only when the flag is unset or the value differs, and none of the setters
        /// in this class raise an event.
        /// </summary>
        protected abstract class SingleElementBase : IGridElement {
            GridContents owner;
            bool readOnly;

            protected SingleElementBase(GridContents owner, bool readOnly) {
                this.owner = owner;
                this.readOnly = readOnly;
            }

            protected internal GridContents Owner {
                get {
                    return owner;
                }
            }

            public bool ReadOnly {
                get {
                    return readOnly;
                }
            }

            /// <summary>
            /// Throws InvalidOperationException for a read-only accessor or a property CanChange
            /// refuses. Because CanChange itself throws ArgumentException for properties outside
            /// its list, those cases surface as ArgumentException instead.
            /// </summary>
            internal void VerifyCanChange(GridElementProperty property) {
                if(readOnly || !CanChange(property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            /// <summary>
            /// Implementations return a record with every visual property resolved. The getters
            /// here and in the font and border accessors read its font and borders without null
            /// checks.
            /// </summary>
            internal abstract ElementProperties GetFullProperties();
            internal abstract ElementProperties CreateProperties();
            internal abstract ElementProperties GetProperties();

            /// <summary>
            /// The getter reads the resolved view, so it returns an inherited or default colour
            /// when this element stored none.
            /// </summary>
            public virtual System.Drawing.Color BackColor {
                get {
                    ElementProperties cp = GetFullProperties();

                    return cp.BackColor;
                }
                set {
                    VerifyCanChange(GridElementProperty.BackColor);
                    ElementProperties cp = CreateProperties();
                    // Checking the flag first means that an explicit value equal to the inherited
                    // one is still stored. The cell then keeps that colour even if its column, row
                    // or grid setting changes later.
                    if(!cp.HasProperty((int)GridElementProperty.BackColor) || cp.BackColor != value) {
                        cp.BackColor = value;
                    }
                }
            }

            public virtual System.Drawing.Color ForeColor {
                get {
                    ElementProperties cp = GetFullProperties();

                    return cp.ForeColor;
                }
                set {
                    VerifyCanChange(GridElementProperty.ForeColor);

                    // Color.Empty is refused, so ForeColor cannot be cleared by assigning an empty
                    // colour. ResetProperty is the way to drop a stored value.
                    if(value.IsEmpty) {
                        throw new System.NotImplementedException("Cannot set a property to be undefined in the current implementation.");
                    }

                    ElementProperties cp = CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.ForeColor) || cp.ForeColor != value) {
                        cp.ForeColor = value;
                    }
                }
            }

            public virtual ContentAlignment Alignment {
                get {
                    ElementProperties cp = GetFullProperties();

                    return cp.Alignment;
                }
                set {
                    VerifyCanChange(GridElementProperty.Alignment);
                    ElementProperties cp = CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.Alignment) || cp.Alignment != value) {
                        cp.Alignment = value;
                    }
                }
            }

            public virtual bool WordWrap {
                get {
                    ElementProperties cp = GetFullProperties();

                    return cp.WordWrap;
                }
                set {
                    VerifyCanChange(GridElementProperty.WordWrap);
                    ElementProperties cp = CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.WordWrap) || cp.WordWrap != value) {
                        cp.WordWrap = value;
                    }
                }
            }


            public abstract ICellBorders Borders {
                get;
            }

            public abstract IGridFontInfo Font {
                get;
            }

            /// <summary>
            /// Listed properties are allowed, and anything else, such as FormatString or HeaderType
            /// here, throws ArgumentException. GridCell and GridHeader override this to widen the
            /// list.
            /// </summary>
            public virtual bool CanChange(GridElementProperty property) {
                switch(property) {
                    case GridElementProperty.Font:
                    case GridElementProperty.Borders:
                    case GridElementProperty.BackColor:
                    case GridElementProperty.ForeColor:
                    case GridElementProperty.WordWrap:
                    case GridElementProperty.Value:
                    case GridElementProperty.CellType:
                    case GridElementProperty.AllowEdit:
                    case GridElementProperty.Alignment:
                        return true;

                    default:
                        throw new ArgumentException(string.Format("Illegal property supplied to CanChange: {0}", property));
                }
            }

            /// <summary>
            /// Answers from the property kind alone: it returns true for each listed kind whatever
            /// is stored, and throws for unlisted kinds.
            /// </summary>
            public bool HasProperty(GridElementProperty property) {
                switch(property) {
                    case GridElementProperty.Font:
                    case GridElementProperty.Borders:
                    case GridElementProperty.BackColor:
                    case GridElementProperty.ForeColor:
                    case GridElementProperty.WordWrap:
                    case GridElementProperty.Value:
                    case GridElementProperty.CellType:
                    case GridElementProperty.AllowEdit:
                    case GridElementProperty.Alignment:
                        return true;

                    default:
                        throw new ArgumentException(string.Format("Illegal property supplied to HasProperty: {0}", property));
                }
            }

            /// <summary>
            /// Uses GetProperties, so a reset on an element with no stored record creates nothing.
            /// Only the flag is cleared, and the inherited or default value appears the next time
            /// the resolved view is rebuilt.
            /// </summary>
            public virtual void ResetProperty(GridElementProperty property) {
                VerifyCanChange(property);
                
                ElementProperties cp = GetProperties();
                if((cp != null) && cp.HasProperty((int)property)) {
                    cp.ResetProperty((int)property);
                }
            }
        }

        /// <summary>
        /// Font view for one cell or header. Getters read the owner's resolved font, which
        /// AddDefaultElementProperties always creates. Setters write the owner's stored font
        /// record, creating both the record and the font when needed.
        /// </summary>
        protected class SingleFontBase : IGridFontInfo {
            SingleElementBase owner;
            bool readOnly;

            protected internal SingleFontBase(SingleElementBase owner, bool readOnly) {
                this.owner = owner;
                this.readOnly = readOnly;
            }

            protected void VerifyCanChange(GridFontProperty property) {
                if(readOnly || !CanChange(property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            public virtual System.Drawing.FontFamily Family {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetFont().Family;
                }
                set {
                    VerifyCanChange(GridFontProperty.Family);

                    // CreateProperties also drops the owner's cached resolved view, so the next
                    // getter call on that owner rebuilds and sees this write.
                    FontProperties fp = owner.CreateProperties().CreateFont();
                    if(!fp.HasProperty((int)GridFontProperty.Family) || fp.Family != value) {
                        fp.Family = value;
                    }
                }
            }

            public virtual float Size {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetFont().Size;
                }
                set {
                    VerifyCanChange(GridFontProperty.Size);

                    FontProperties fp = owner.CreateProperties().CreateFont();
                    if(!fp.HasProperty((int)GridFontProperty.Size) || fp.Size != value) {
                        fp.Size = value;
                    }
                }
            }

            public virtual bool Bold {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetFont().Bold;
                }
                set {
                    VerifyCanChange(GridFontProperty.Bold);

                    FontProperties fp = owner.CreateProperties().CreateFont();
                    if(!fp.HasProperty((int)GridFontProperty.Bold) || fp.Bold != value) {
                        fp.Bold = value;
                    }
                }
            }

            public virtual bool Italic {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetFont().Italic;
                }
                set {
                    VerifyCanChange(GridFontProperty.Italic);

                    FontProperties fp = owner.CreateProperties().CreateFont();
                    if(!fp.HasProperty((int)GridFontProperty.Italic) || fp.Italic != value) {
                        fp.Italic = value;
                    }
                }
            }

            public virtual bool CanChange(GridFontProperty property) {
                switch(property) {
                    case GridFontProperty.Family:
                    case GridFontProperty.Size:
                    case GridFontProperty.Bold:
                    case GridFontProperty.Italic:
                        return true;

                    default:
                        throw new ArgumentException("Invalid property supplied to CanChange");
                }
            }

            public bool HasProperty(GridFontProperty property) {
                switch(property) {
                    case GridFontProperty.Family:
                    case GridFontProperty.Size:
                    case GridFontProperty.Bold:
                    case GridFontProperty.Italic:
                        return true;

                    default:
                        throw new ArgumentException("Invalid property supplied to HasProperty");
                }
            }

            /// <summary>
            /// An owner with no stored record has no font flags to clear, so nothing happens.
            /// </summary>
            public virtual void ResetProperty(GridFontProperty property) {
                VerifyCanChange(property);
                ElementProperties cp = owner.GetProperties();
                if(cp != null) {
                    cp.ResetFontProperty(property);
                }
            }
        }

        /// <summary>
        /// Border collection for one cell or header. The indexer builds a new border accessor on
        /// each call.
        /// </summary>
        protected abstract class SingleCellBorders : ICellBorders {
            SingleElementBase owner;
            bool readOnly;

            protected internal SingleCellBorders(SingleElementBase owner, bool readOnly) {
                this.owner = owner;
                this.readOnly = readOnly;
            }

            protected internal SingleElementBase Owner {
                get {
                    return owner;
                }
            }

            public bool ReadOnly {
                get {
                    return readOnly;
                }
            }

            #region ICellBorder Members

            /// <summary>
            /// Only the four outer sides are accepted. VerticalInterior and HorizontalInterior
            /// throw ArgumentException here, because a single element has no interior lines.
            /// </summary>
            public virtual ICellBorder this[CellBorderSide side] {
                get {
                    switch(side) {
                        case CellBorderSide.Left:
                        case CellBorderSide.Top:
                        case CellBorderSide.Right:
                        case CellBorderSide.Bottom:
                            return CreateCellBorder(side);

                        default:
                            throw new ArgumentException("Invalid value passed to ICellBorders indexer", "side");
                    }
                }
            }

            protected abstract ICellBorder CreateCellBorder(CellBorderSide side);
            #endregion

            #region ICollection Members

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            public int Count {
                get {
                    return 0;
                }
            }

            public void CopyTo(Array array, int index) {
            }

            public object SyncRoot {
                get {
                    return this;
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                return null;
            }

            #endregion
        }

        /// <summary>
        /// One side of one cell or header. Getters read the owner's resolved border, which exists
        /// for every outer side after defaults. Setters write the owner's stored side and copy the
        /// value onto the opposite side of the neighbour from CreateNeighbourBorderProperties, so
        /// both cells agree on their shared edge.
        /// </summary>
        protected abstract class SingleCellBorder : ICellBorder {
            SingleElementBase owner;
            CellBorderSide side;
            bool readOnly;

            /// <summary>
            /// Returns the neighbour's stored border record for the opposite side, creating the
            /// neighbour's records as needed, or null when there is no neighbour.
            /// </summary>
            internal abstract BorderProperties CreateNeighbourBorderProperties();

            protected internal SingleCellBorder(SingleElementBase owner, CellBorderSide side, bool readOnly) {
                this.owner = owner;
                this.side = side;
                this.readOnly = readOnly;
            }

            protected internal SingleElementBase Owner {
                get {
                    return owner;
                }
            }

            public bool ReadOnly {
                get {
                    return readOnly;
                }
            }

            public CellBorderSide Side {
                get {
                    return side;
                }
            }

            protected void VerifyCanChange(CellBorderProperty property) {
                if(readOnly || !CanChange(property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            public virtual float Width {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetBorder(side).Width;
                }

                set {
                    VerifyCanChange(CellBorderProperty.Width);
                    ElementProperties cp = owner.CreateProperties();
                    BorderProperties bp = cp.CreateBorder(side);
                    if(!bp.HasProperty((int)CellBorderProperty.Width) || bp.Width != value) {
                        bp.Width = value;

                        // Example: setting the Right width to 2 on cell (2,4) also sets the Left
                        // width of cell (3,4) to 2. The neighbour is written only when this side's
                        // value actually changed.
                        BorderProperties neighbour = CreateNeighbourBorderProperties();
                        if(neighbour != null) {
                            neighbour.Width = value;
                        }
                    }
                }
            }

            public virtual Color Color {
                get {
                    ElementProperties cp = owner.GetFullProperties();
                    return cp.GetBorder(side).Color;
                }

                set {
                    VerifyCanChange(CellBorderProperty.Color);
                    ElementProperties cp = owner.CreateProperties();
                    BorderProperties bp = cp.CreateBorder(side);
                    if(!bp.HasProperty((int)CellBorderProperty.Color) || bp.Color != value) {
                        bp.Color = value;

                        BorderProperties neighbour = CreateNeighbourBorderProperties();
                        if(neighbour != null) {
                            neighbour.Color = value;
                        }
                    }
                }
            }

            public virtual CellBorderStyle Style {
                get {
                    ElementProperties cp = owner.GetFullProperties();

                    return cp.GetBorder(side).Style;
                }

                set {
                    VerifyCanChange(CellBorderProperty.Style);
                    ElementProperties cp = owner.CreateProperties();
                    BorderProperties bp = cp.CreateBorder(side);
                    if(!bp.HasProperty((int)CellBorderProperty.Style) || bp.Style != value) {
                        bp.Style = value;

                        BorderProperties neighbour = CreateNeighbourBorderProperties();
                        if(neighbour != null) {
                            neighbour.Style = value;
                        }
                    }
                }
            }


            public virtual bool CanChange(CellBorderProperty property) {
                switch(property) {
                    case CellBorderProperty.Width:
                    case CellBorderProperty.Color:
                    case CellBorderProperty.Style:
                        return true;

                    default:
                        throw new ArgumentException("The supplied property is not legal");
                }
            }

            public bool HasProperty(CellBorderProperty property) {
                switch(property) {
                    case CellBorderProperty.Width:
                    case CellBorderProperty.Color:
                    case CellBorderProperty.Style:
                        return true;

                    default:
                        throw new ArgumentException("The supplied property is not legal");
                }
            }

            public virtual void ResetProperty(CellBorderProperty property) {
                VerifyCanChange(property);

                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Accessor for one cell. It caches the resolved view together with the changeCount it was
        /// built at, and keeps the stored record once found or created. The Value and CellType
        /// setters raise CellValuesChanged; the other setters raise nothing.
        /// </summary>
        protected class GridCell : SingleElementBase, IGridCell {
            /// <summary>
            /// A null here means the next read must rebuild the resolved view.
            /// </summary>
            CellProperties fullCellProperties = null;
            /// <summary>
            /// The stored record. Once found or created it is kept, so later writes through this
            /// accessor go straight to it.
            /// </summary>
            CellProperties cellProperties;

            /// <summary>
            /// The changeCount the cached view was built at, compared on every read.
            /// </summary>
            int fullCellChangeCount;
            int column;
            int row;

            protected internal GridCell(GridContents owner, int column, int row, bool readOnly) : base(owner, readOnly) {
                this.column = column;
                this.row = row;
            }

            /// <summary>
            /// Rebuilds when the model's changeCount has moved since the last build, or when a
            /// write through this accessor has dropped the cached resolved view.
            /// </summary>
            internal override ElementProperties GetFullProperties() {
                if(fullCellProperties == null || fullCellChangeCount != Owner.changeCount) {
                    fullCellProperties = Owner.GetFullCellProperties(column, row);
                    fullCellChangeCount = Owner.changeCount;
                }

                return fullCellProperties;
            }

            /// <summary>
            /// Drops the resolved cache first because the caller is about to write, then gets or
            /// creates the stored record. Only this accessor's cache is dropped; other accessors
            /// for the same cell notice only when changeCount moves.
            /// </summary>
            internal override ElementProperties CreateProperties() {
                fullCellProperties = null;
                if(cellProperties == null) {
                    cellProperties = Owner.CreateCellProperties(column, row);
                }

                return cellProperties;
            }

            /// <summary>
            /// Only a found record is cached. While the cell has none, each call repeats the
            /// lookup, so a record created later by another path is still picked up.
            /// </summary>
            internal override ElementProperties GetProperties() {
                if(cellProperties == null) {
                    cellProperties = Owner.GetCellProperties(column, row);
                }

                return cellProperties;
            }

            #region IGridCell Members

            public virtual IGridRows Rows {
                get {
                    throw new NotImplementedException();
                }
            }

            public virtual IGridColumns Columns {
                get {
                    throw new NotImplementedException();
                }
            }

            public virtual bool Contains(IGridCell cell) {
                return Contains(cell.ColumnIndex, cell.RowIndex);
            }

            /// <summary>
            /// Exact position match, because this accessor covers a single cell.
            /// </summary>
            public virtual bool Contains(int column, int row) {
                return this.column == column && this.row == row;
            }

            public virtual IGridRange Union(IGridRange other) {
                throw new NotImplementedException();
            }

            public virtual object Value {
                get {
                    CellProperties cellProperties = (CellProperties)GetFullProperties();

                    return cellProperties.Value;
                }
                set {
                    VerifyCanChange(GridElementProperty.Value);
                    CellProperties cp = (CellProperties)CreateProperties();
                    // With both sides typed as object, != compares references. Assigning an equal
                    // number in a new box therefore counts as a change: it is stored and
                    // CellValuesChanged is raised.
                    if(!cp.HasProperty((int)GridElementProperty.Value) || cp.Value != value) {
                        cp.Value = value;
                        // Raising the event moves changeCount, which also makes every other cached
                        // accessor rebuild on its next read.
                        Owner.OnCellValuesChanged(new CellRangeEventArgs(column,1, row,1));
                    }
                }
            }

            public virtual CellType CellType {
                get {
                    CellProperties cellProperties = (CellProperties)GetFullProperties();

                    return cellProperties.CellType;
                }
                set {
                    VerifyCanChange(GridElementProperty.CellType);
                    CellProperties cp = (CellProperties)CreateProperties();
                    // A CellType change is reported through CellValuesChanged as well, using the
                    // same one-cell range.
                    if(!cp.HasProperty((int)GridElementProperty.CellType) || cp.CellType != value) {
                        cp.CellType = value;
                        Owner.OnCellValuesChanged(new CellRangeEventArgs(column, 1, row, 1));
                    }
                }
            }

            public virtual string FormatString {
                get {
                    CellProperties cellProperties = (CellProperties)GetFullProperties();

                    return cellProperties.FormatString;
                }
                set {
                    VerifyCanChange(GridElementProperty.FormatString);
                    CellProperties cp = (CellProperties)CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.FormatString) || cp.FormatString != value) {
                        cp.FormatString = value;
                    }
                }
            }

            public virtual bool AllowEdit {
                get {
                    CellProperties cellProperties = (CellProperties)GetFullProperties();

                    return cellProperties.AllowEdit;
                }
                set {
                    VerifyCanChange(GridElementProperty.AllowEdit);
                    CellProperties cp = (CellProperties)CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.AllowEdit) || cp.AllowEdit != value) {
                        cp.AllowEdit = value;
                    }
                }
            }

            public virtual IGridCellViewer Viewer {
                get {
                    CellProperties cellProperties = (CellProperties)GetFullProperties();

                    return cellProperties.Viewer;
                }
                set {
                    VerifyCanChange(GridElementProperty.Viewer);
                    CellProperties cp = (CellProperties)CreateProperties();
                    if(!cp.HasProperty((int)GridElementProperty.Viewer) || cp.Viewer != value) {
                        cp.Viewer = value;
                    }
                }
            }

            public int ColumnIndex {
                get {
                    return column;
                }
            }

            public int RowIndex {
                get {
                    return row;
                }
            }

            public virtual bool BeginEdit() {
                return true;
            }

            public virtual void EndEdit() {
            }

            public virtual void CancelEdit() {
            }

            #endregion

            #region IGridElement Members

            /// <summary>
            /// Each read builds a new wrapper bound to this accessor, so its writes land in this
            /// cell's stored record.
            /// </summary>
            public override ICellBorders Borders {
                get {
                    return new CellBorders(this, !CanChange(GridElementProperty.Borders));
                }
            }

            public override IGridFontInfo Font {
                get {
                    return new CellFont(this, !(CanChange(GridElementProperty.Font)));
                }
            }

            /// <summary>
            /// Adds FormatString and Viewer to the base list: AllowEdit, Value and CellType are
            /// already allowed there.
            /// </summary>
            public override bool CanChange(GridElementProperty property) {
                switch(property) {
                    case GridElementProperty.FormatString:
                    case GridElementProperty.Viewer:
                        return true;
                    case GridElementProperty.AllowEdit:
                        return true;
                    case GridElementProperty.Value:
                        return true;
                    case GridElementProperty.CellType:
                        return true;

                    default:
                        return base.CanChange(property);
                }
            }

            #endregion

            #region ICollection Members

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            public int Count {
                get {
                    return 1;
                }
            }

            public void CopyTo(Array array, int index) {
                throw new NotImplementedException();
            }

            public object SyncRoot {
                get {
                    return Owner;
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                throw new NotImplementedException();
            }

            #endregion
        }

        /// <summary>
        /// A rectangle of cells given as a start and a count on each axis, where a count of -1
        /// means unbounded along that axis. Example: (3, 1, 0, -1) is all of column 3, (0, -1, 2,
        /// 2) is rows 2 and 3 in full, and both counts -1 is the whole grid.
        /// </summary>
        internal class GridRangeArea {
            internal int StartColumn;
            internal int NumColumns;
            internal int StartRow;
            internal int NumRows;

            internal GridRangeArea(int startColumn, int numColumns, int startRow, int numRows) {
                this.StartColumn = startColumn;
                this.NumColumns = numColumns;
                this.StartRow = startRow;
                this.NumRows = numRows;
            }

            /// <summary>
            /// Only the two counts are checked; the start values play no part.
            /// </summary>
            public bool IsFullGrid {
                get {
                    return NumColumns == -1 && NumRows == -1;
                }
            }
        }

        /// <summary>
        /// Common base for range accessors. It holds the areas, a cached merge of the cells they
        /// cover stamped with changeCount, and the write path that places a value on the right
        /// layers. Subclasses decide how a single property is assigned, reset and permitted.
        /// </summary>
        protected abstract class RangeBase {
            GridContents owner;

            CellProperties mergedCellProperties = null;
            int mergedCellChangeCount;

            /// <summary>
            /// The constructor fills exactly one area. AssignRangeProperty, GetMergedCellProperties
            /// and RangeBorder loop to nAreas, while GridRange.Contains and Rows loop to
            /// areas.Length.
            /// </summary>
            internal GridRangeArea[] areas;
            internal int nAreas;

            bool readOnly;

            internal abstract void AssignProperty(ElementProperties baseProperties, int property, object value);
            internal abstract void ResetProperty(ElementProperties baseProperties, int property);
            internal abstract void VerifyCanChange(int property);

            protected RangeBase(GridContents owner, int startColumn, int nColumns, int startRow, int nRows, bool readOnly) {
                this.owner = owner;
                areas = new GridRangeArea[] { new GridRangeArea(startColumn, nColumns, startRow, nRows) };
                nAreas = 1;
                this.readOnly = readOnly;
            }

            protected GridContents Owner {
                get {
                    return owner;
                }
            }

            protected bool ReadOnly {
                get {
                    return readOnly;
                }
            }

            /// <summary>
            /// Rebuilt only when changeCount has moved. Whole-column or whole-row areas merge one
            /// resolved record per column or row instead of one per cell, while a rectangle
            /// resolves every cell, so its cost grows with its size. Example: area (2, 3, 0, -1)
            /// merges the column cell views of columns 2, 3 and 4.
            /// </summary>
            internal CellProperties GetMergedCellProperties() {
                if(mergedCellProperties == null || mergedCellChangeCount != owner.changeCount) {
                    mergedCellProperties = null;
                    for(int i = 0; i < nAreas; i++) {
                        GridRangeArea area = areas[i];
                        if(area.IsFullGrid) {
                            // The full-grid case takes the live whole-grid layer instead of a
                            // resolved copy. Only properties set on the grid as a whole are
                            // defined there, so the GridRange getters throw for the rest.
                            mergedCellProperties = owner.AllCellsProperties;
                        } else if(area.NumRows < 0) {
                            for(int col = area.StartColumn; col < (area.StartColumn + area.NumColumns); col++) {
                                CellProperties cp = owner.GetFullColumnCellsProperties(col);
                                if(mergedCellProperties == null) {
                                    // The first resolved record becomes the accumulator, and later
                                    // ones are merged into it. Each comes from a fresh GetFull...
                                    // call, so this merging does not touch the store.
                                    mergedCellProperties = cp;
                                } else {
                                    mergedCellProperties.MergeProperties(cp);
                                }
                            } 
                        } else if(area.NumColumns < 0) {
                            for(int row = area.StartRow; row < (area.StartRow + area.NumRows); row++) {
                                CellProperties cp = owner.GetFullRowCellsProperties(row);
                                if(mergedCellProperties == null) {
                                    mergedCellProperties = cp;
                                } else {
                                    mergedCellProperties.MergeProperties(cp);
                                }
                            }
                        } else {
                            for(int col = area.StartColumn; col < (area.StartColumn + area.NumColumns); col++) {
                                for(int row = area.StartRow; row < (area.StartRow + area.NumRows); row++) {
                                    CellProperties cp = owner.GetFullCellProperties(col, row);
                                    if(mergedCellProperties == null) {
                                        mergedCellProperties = cp;
                                    } else {
                                        mergedCellProperties.MergeProperties(cp);
                                    }
                                }
                            }
                        }
                    }
                    mergedCellChangeCount = owner.changeCount;
                }

                return mergedCellProperties;
            }

            /// <summary>
            /// Writes one property for every area so that resolution returns the new value, given
            /// that GetFullCellProperties ranks cell over column over row over grid. It raises no
            /// event, so changeCount does not move.
            /// </summary>
            internal void AssignRangeProperty(int property, object value) {
                VerifyCanChange(property);
                for(int i = 0; i < nAreas; i++) {
                    GridRangeArea area = areas[i];
                    if(area.IsFullGrid) {
                        // The value goes on the whole-grid layer, which ranks lowest. The same
                        // property is then reset on every column-wide, row-wide and cell record,
                        // because any of them would otherwise still win.
                        this.AssignProperty(owner.AllCellsProperties, property, value);
                        // Set all selected columns to default
                        foreach(ColumnProperties c in owner.columns.Values) {
                            CellProperties cp = c.GetCellProperties();
                            if(cp != null) {
                                ResetProperty(cp, property);
                            }
                        }
                        // Set all selected rows to default
                        foreach(RowProperties r in owner.rows.Values) {
                            CellProperties cp = r.GetCellProperties();
                            if(cp != null) {
                                ResetProperty(cp, property);
                            }
                        }
                        foreach(CellProperties cp in owner.cells.Values) {
                            ResetProperty(cp, property);
                        }
                    } else if(area.NumRows < 0) {
                        // Set all selected cells to default
                        foreach(CellProperties cp in owner.cells.Values) {
                            int col = cp.Column;
                            if(col >= area.StartColumn && col < area.StartColumn + area.NumColumns) {
                                ResetProperty(cp, property);
                            }
                        }
                        // Each column gets the value on its whole-column layer, and the cell at
                        // every stored row gets it too, so each intersection holds it as an
                        // explicit cell setting. Example: columns 1..2 with rows 4 and 9 stored
                        // writes cells (1,4), (1,9), (2,4) and (2,9).
                        for(int c = area.StartColumn; c < area.StartColumn + area.NumColumns; c++) {
                            ColumnProperties cp = owner.CreateColumnProperties(c);
                            this.AssignProperty(cp.CreateCellProperties(), property, value);
                            foreach(RowProperties r in owner.rows.Values) {
                                CellProperties rowColCP = owner.CreateCellProperties(c, r.Row);
                                this.AssignProperty(rowColCP, property, value);
                            }
                        }
                    } else if(area.NumColumns < 0) {
                        // Set all selected cells to default
                        foreach(CellProperties cp in owner.cells.Values) {
                            int row = cp.Row;
                            if(row >= area.StartRow && row < area.StartRow + area.NumRows) {
                                ResetProperty(cp, property);
                            }
                        }
                        // Row-wide settings rank below column-wide ones, so writing only the row
                        // layer would leave stored column values winning. Writing the cell at each
                        // stored column makes the row value take effect at those intersections.
                        for(int r = area.StartRow; r < area.StartRow + area.NumRows; r++) {
                            RowProperties rp = owner.CreateRowProperties(r);
                            this.AssignProperty(rp.CreateCellProperties(), property, value);
                            foreach(ColumnProperties c in owner.columns.Values) {
                                CellProperties cp = owner.CreateCellProperties(c.Column, r);
                                this.AssignProperty(cp, property, value);
                            }
                        }
                    } else {
                        // Every cell in the rectangle gets an explicit record. No other layer is
                        // touched, because cell settings already outrank all of them.
                        for(int c = area.StartColumn; c < area.StartColumn + area.NumColumns; c++) {
                            for(int r = area.StartRow; r < area.StartRow + area.NumRows; r++) {
                                CellProperties cp = owner.CreateCellProperties(c, r);
                                this.AssignProperty(cp, property, value);
                            }
                        }
                    }
                }
            }

            internal void ResetRangeProperty(int property) {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// General range accessor over a cell's property set. Getters return the value from the
        /// merged view, or throw InvalidOperationException when the merged view does not define it.
        /// Setters go through AssignRangeProperty, and Font and Borders return null.
        /// </summary>
        protected class GridRange : RangeBase, IGridRange {
            IGridRows gridRows;

            protected internal GridRange(GridContents owner, int startColumn, int nColumns, int startRow, int nRows, bool readOnly) : base(owner, startColumn, nColumns, startRow, nRows, readOnly) {
            }


            /// <summary>
            /// The int used by the shared RangeBase path is cast back to GridElementProperty here
            /// and in the two adapters below.
            /// </summary>
            internal override void VerifyCanChange(int property) {
                if(ReadOnly || !CanChange((GridElementProperty)property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            internal override void AssignProperty(ElementProperties baseProperties, int property, object value) {
                baseProperties.AssignProperty((GridElementProperty)property, value);
            }

            internal override void ResetProperty(ElementProperties baseProperties, int property) {
                baseProperties.ResetProperty(property);
            }

            #region IGridRange Members

            /// <summary>
            /// A negative count means unbounded, so its upper check is skipped. Example: with area
            /// (3, 1, 0, -1), cell (3, 7) passes because column 3 is below 3 + 1 and rows are
            /// unbounded. Cell (4, 7) fails the column check, and the method returns false once no
            /// area is left.
            /// </summary>
            public bool Contains(int column, int row) {
                for(int i = 0; i < areas.Length; i++) {
                    GridRangeArea area = areas[i];
                    if(area.IsFullGrid) {
                        return true;
                    } else if(column >= area.StartColumn && row >= area.StartRow) {
                        if(area.NumColumns >= 0) {
                            int nextCol = area.StartColumn + area.NumColumns;
                            if(column >= nextCol) {
                                continue;
                            }
                        }
                        if(area.NumRows >= 0) {
                            int nextRow = area.StartRow + area.NumRows;
                            if(row >= nextRow) {
                                continue;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }

            public bool Contains(IGridCell cell) {
                return false;
            }

            public IGridRange Union(IGridRange other) {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Built on first read and kept for this object's lifetime. An area starting at row 0
            /// with unbounded rows maps to the owner's full row collection; otherwise a GridRows is
            /// built over the listed row numbers. Example: an area over rows 2..4 gives indices {2,
            /// 3, 4}, so Rows[0] is row 2.
            /// </summary>
            public IGridRows Rows {
                get {
                    if(gridRows == null) {
                        IntVector rows = null;
                        for(int i = 0; i < areas.Length; i++) {
                            GridRangeArea area = areas[i];
                            if(area.StartRow == 0 && area.NumRows == -1) {
                                rows = null;
                                break;
                            } else {
                                rows = new IntVector();
                                for(int r = 0; r < area.NumRows; r++) {
                                    rows.Add(area.StartRow + r);
                                }
                            }
                        }
                        if(rows != null) {
                            gridRows = new GridRows(Owner, rows.ToArray(), this.ReadOnly);
                        } else {
                            gridRows = Owner.Rows;
                        }
                    }

                    return gridRows;
                }
            }

            public IGridColumns Columns {
                get {
                    throw new NotImplementedException ();
                }
            }

		    #endregion

            #region IGridElement Members

		    /// <summary>
		    /// Reads the merged view of every covered cell. The value is returned only when the
		    /// Value flag survived the merge; otherwise the getter throws.
		    /// </summary>
		    public object Value {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.Value)) {
                        return cellProperties.Value;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.Value, value);
                }
            }

            public CellType CellType {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.CellType)) {
                        return cellProperties.CellType;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.CellType, value);
                }
            }

            public bool AllowEdit {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.AllowEdit)) {
                        return cellProperties.AllowEdit;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.AllowEdit, value);
                }
            }

            public string FormatString {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.FormatString)) {
                        return cellProperties.FormatString;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.FormatString, value);
                }
            }

            public IGridCellViewer Viewer {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.Viewer)) {
                        return cellProperties.Viewer;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.Viewer, value);
                }
            }

            public System.Drawing.Color BackColor {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.BackColor)) {
                        return cellProperties.BackColor;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.BackColor, value);
                }
            }

            public System.Drawing.Color ForeColor {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.ForeColor)) {
                        return cellProperties.ForeColor;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.ForeColor, value);
                }
            }

            public ContentAlignment Alignment {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.Alignment)) {
                        return cellProperties.Alignment;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.Alignment, value);
                }
            }

            public bool WordWrap {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasProperty((int)GridElementProperty.WordWrap)) {
                        return cellProperties.WordWrap;
                    } else {
                        throw new InvalidOperationException("Cannot retrieve an undefined property value");
                    }
                }
                set {
                    AssignRangeProperty((int)GridElementProperty.WordWrap, value);
                }
            }

            public IGridFontInfo Font {
                get {
                    return null;
                }
            }

            public ICellBorders Borders {
                get {
                    return null;
                }
            }

            /// <summary>
            /// Unlike SingleElementBase, the range list includes FormatString and Viewer, because
            /// the range data setters above go through AssignRangeProperty and VerifyCanChange
            /// checks them here.
            /// </summary>
            public bool CanChange(GridElementProperty property) {
                switch(property) {
                    case GridElementProperty.Font:
                    case GridElementProperty.Borders:
                    case GridElementProperty.BackColor:
                    case GridElementProperty.ForeColor:
                    case GridElementProperty.WordWrap:
                    case GridElementProperty.Value:
                    case GridElementProperty.CellType:
                    case GridElementProperty.AllowEdit:
                    case GridElementProperty.FormatString:
                    case GridElementProperty.Alignment:
                    case GridElementProperty.Viewer:
                        return true;

                    default:
                        throw new ArgumentException(string.Format("Illegal property supplied to CanChange: {0}", property));
                }
            }

            public bool HasProperty(GridElementProperty property) {
                return false;
            }

            public void ResetProperty(GridElementProperty property) {
                ResetRangeProperty((int)property);
            }

            #endregion

            #region ICollection Members

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            public int Count {
                get {
                    return 0;
                }
            }

            public void CopyTo(Array array, int index) {
            }

            public object SyncRoot {
                get {
                    return null;
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Border accessor for one side of a range. Left, Top, Right and Bottom mean the range's
        /// outer edges, while VerticalInterior and HorizontalInterior mean the lines between its
        /// columns or rows. A write sets the matching side on each cell, column, row or grid layer
        /// touching that line, including the neighbouring cell across an outer edge. Where it works
        /// on whole rows, columns or the grid, it clears conflicting cell values first.
        /// </summary>
        protected class RangeBorder : RangeBase, ICellBorder {
            GridContents owner;
            CellBorderSide side;

            protected internal RangeBorder(GridContents owner, int startColumn, int nColumns, int startRow, int nRows, CellBorderSide side, bool readOnly) : base(owner, startColumn, nColumns, startRow, nRows, readOnly) {
                this.owner = owner;
                this.side = side;
            }


            /// <summary>
            /// For one cell, picks the sides lying on the chosen line of the range startCol..endCol
            /// by startRow..endRow. Example with columns 2..4: for Left, column 2 gets its left
            /// side and column 1 its right. For VerticalInterior, column 2 gets right only, column
            /// 3 both, and column 4 left only. Only the axis that matters for the side is tested.
            /// </summary>
            CellSides GetAffectedSides(int startCol, int startRow, int endCol, int endRow, int cellColumn, int cellRow) {
                CellSides cellSides = new CellSides();

                switch(side) {
                    case CellBorderSide.Left:
                        cellSides.left = (cellColumn == startCol);
                        cellSides.right = (cellColumn == (startCol - 1));
                        break;
                    case CellBorderSide.Top:
                        cellSides.top = (cellRow == startRow);
                        cellSides.bottom = (cellRow == (startRow - 1));
                        break;
                    case CellBorderSide.Right:
                        cellSides.left = (cellColumn == (endCol + 1));
                        cellSides.right = (cellColumn == endCol);
                        break;
                    case CellBorderSide.Bottom:
                        cellSides.top = (cellRow == (endRow + 1));
                        cellSides.bottom = (cellRow == endRow);
                        break;

                    case CellBorderSide.VerticalInterior:
                        cellSides.left = (cellColumn > startCol && cellColumn <= endCol);
                        cellSides.right = (cellColumn >= startCol && cellColumn < endCol);
                        break;
                    case CellBorderSide.HorizontalInterior:
                        cellSides.top = (cellRow > startRow && cellRow <= endRow);
                        cellSides.bottom = (cellRow >= startRow && cellRow < endRow);
                        break;

                    default:
                        throw new InvalidOperationException("side not correctly initialized.");
                }

                return cellSides;
            }

            /// <summary>
            /// Borders are written through AssignBorderProperty below. These two overrides throw if
            /// the generic AssignRangeProperty path is used on this type.
            /// </summary>
            internal override void AssignProperty(ElementProperties baseProperties, int property, object value) {
                throw new InvalidOperationException();
            }

            internal override void ResetProperty(ElementProperties baseProperties, int property) {
                throw new InvalidOperationException();
            }

            /// <summary>
            /// Clears the property on each stored cell's sides that GetAffectedSides picks for the
            /// given bounds. Cells without a record are skipped because they hold nothing to clear.
            /// </summary>
            void ResetCellsBorderProperty(CellBorderProperty property, int startCol, int startRow, int endCol, int endRow) {
                foreach(CellProperties cp in owner.cells.Values) {
                    CellSides cellSides = GetAffectedSides(startCol, startRow, endCol, endRow, cp.Column, cp.Row);
                    if(cellSides.left) {
                        cp.ResetBorderProperty(CellBorderSide.Left, property);
                    }
                    if(cellSides.top) {
                        cp.ResetBorderProperty(CellBorderSide.Top, property);
                    }
                    if(cellSides.right) {
                        cp.ResetBorderProperty(CellBorderSide.Right, property);
                    }
                    if(cellSides.bottom) {
                        cp.ResetBorderProperty(CellBorderSide.Bottom, property);
                    }
                }
            }

            /// <summary>
            /// For an outer side, the loop box is widened by one column or row toward the outside
            /// and narrowed to the edge, so the neighbour's opposite side is written too. Example:
            /// columns 2..4, rows 1..3, side Left: columns 1..2 are visited, column 1 cells get
            /// Right and column 2 cells get Left. Interior sides keep the range's own box.
            /// </summary>
            void AssignCellsBorderProperty(int startCol, int startRow, int endCol, int endRow, CellBorderProperty property, object value) {
                int tmpStartCol = startCol;
                int tmpEndCol = endCol;
                int tmpStartRow = startRow;
                int tmpEndRow = endRow;

                switch(side) {
                    case CellBorderSide.Left:
                        tmpStartCol = startCol - 1;
                        tmpEndCol = startCol;
                        break;
                    case CellBorderSide.Top:
                        tmpStartRow = startRow - 1;
                        tmpEndRow = startRow;
                        break;
                    case CellBorderSide.Right:
                        tmpStartCol = endCol;
                        tmpEndCol = endCol + 1;
                        break;
                    case CellBorderSide.Bottom:
                        tmpStartRow = endRow;
                        tmpEndRow = endRow + 1;
                        break;
                }

                // Clamping keeps the widened box inside the grid. With ColumnCount 0 the end
                // becomes -1 and nothing is written.
                if(tmpStartCol < 0) {
                    tmpStartCol = 0;
                }
                if(tmpEndCol >= owner.ColumnCount) {
                    tmpEndCol = owner.ColumnCount - 1;
                }
                if(tmpStartRow < 0) {
                    tmpStartRow = 0;
                }
                if(tmpEndRow >= owner.RowCount) {
                    tmpEndRow = owner.RowCount - 1;
                }

                for(int c = tmpStartCol; c <= tmpEndCol; c++) {
                    for(int r = tmpStartRow; r <= tmpEndRow; r++) {
                        CellSides cellSides = GetAffectedSides(startCol, startRow, endCol, endRow, c, r);
                        if(cellSides.left || cellSides.right || cellSides.top || cellSides.bottom) {
                            // A record is created only for cells that actually have a side on the
                            // line, so the loop leaves other cells without entries.
                            CellProperties cp = owner.CreateCellProperties(c, r);

                            if(cellSides.left) {
                                cp.AssignBorderProperty(CellBorderSide.Left, property, value);
                            }
                            if(cellSides.top) {
                                cp.AssignBorderProperty(CellBorderSide.Top, property, value);
                            }
                            if(cellSides.right) {
                                cp.AssignBorderProperty(CellBorderSide.Right, property, value);
                            }
                            if(cellSides.bottom) {
                                cp.AssignBorderProperty(CellBorderSide.Bottom, property, value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Whole-column border write. It first clears that property on stored cells along the
            /// line across all rows, then writes the column-wide layers and the cells at each
            /// stored row, so neither an old cell value nor the row ranking hides the new one.
            /// </summary>
            void AssignColumnsBorderProperty(int startCol, int endCol, CellBorderProperty property, object value) {
                ResetCellsBorderProperty(property, startCol, 0, endCol, owner.RowCount-1);

                // One column beyond each end is visited, clamped to the grid, so the neighbour
                // sides of the outer edges can be written.
                int tmpEndCol = Math.Min(endCol + 1, owner.ColumnCount - 1);
                int tmpStartCol = Math.Max(0, startCol - 1);

                for(int c = tmpStartCol; c <= tmpEndCol; c++) {
                    bool left = false;
                    bool right = false;
                    bool set = false;
                    switch(side) {
                        case CellBorderSide.Left:
                            left = (c == startCol);
                            right = (c == (startCol - 1));
                            break;
                        case CellBorderSide.Right:
                            left = (c == (endCol+1));
                            right = (c == endCol);
                            break;

                        case CellBorderSide.VerticalInterior:
                            left = (c > startCol && c <= endCol);
                            right = (c >= startCol && c < endCol);
                            break;

                        // Top, Bottom and HorizontalInterior run across the columns, so every
                        // column in range stores that side on its whole-column layer.
                        default:
                            set = (c >= startCol && c <= endCol);
                            break;
                    }

                    if(left || right || set) {
                        ColumnProperties cp = owner.CreateColumnProperties(c);
                        CellProperties cellProperties = cp.CreateCellProperties();

                        if(left) {
                            cellProperties.AssignBorderProperty(CellBorderSide.Left, property, value);
                        }
                        if(right) {
                            cellProperties.AssignBorderProperty(CellBorderSide.Right, property, value);
                        }
                        if(set) {
                            cellProperties.AssignBorderProperty(side, property, value);
                        }

                        // Make sure that all cells in the columns also conform to the column definition
                        foreach(RowProperties r in owner.rows.Values) {
                            CellProperties rcCP = owner.CreateCellProperties(c, r.Row);
                            if(left) {
                                rcCP.AssignBorderProperty(CellBorderSide.Left, property, value);
                            }
                            if(right) {
                                rcCP.AssignBorderProperty(CellBorderSide.Right, property, value);
                            }
                            // For sides that cross the columns, intersection cells are written
                            // only where the line applies: Top on row 0, Bottom on the last row,
                            // HorizontalInterior on inner edges. Example with RowCount 10 and
                            // HorizontalInterior: a stored row 0 gets Bottom only, row 9 gets Top
                            // only, and rows 1..8 get both.
                            if(set) {
                                bool assignTop = false;
                                bool assignBottom = false;
                                switch(side) {
                                    case CellBorderSide.Top:
                                        assignTop = (rcCP.Row == 0);
                                        break;
                                    case CellBorderSide.Bottom:
                                        assignBottom = (rcCP.Row == owner.RowCount-1);
                                        break;
                                    case CellBorderSide.HorizontalInterior:
                                        assignTop = (rcCP.Row > 0);
                                        assignBottom = (rcCP.Row < owner.RowCount-1);
                                        break;
                                }

                                if(assignTop) {
                                    rcCP.AssignBorderProperty(CellBorderSide.Top, property, value);
                                }
                                if(assignBottom) {
                                    rcCP.AssignBorderProperty(CellBorderSide.Bottom, property, value);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Whole-row mirror of AssignColumnsBorderProperty. It clears stored cells along the
            /// line across all columns, then writes the row-wide layers and the cells at each
            /// stored column.
            /// </summary>
            void AssignRowsBorderProperty(int startRow, int endRow, CellBorderProperty property, object value) {
                ResetCellsBorderProperty(property, 0, startRow, owner.ColumnCount - 1, endRow);

                // One row beyond each end is visited, clamped to the grid, for the neighbour sides
                // of the Top and Bottom edges.
                int tmpEndRow = Math.Min(endRow + 1, owner.RowCount - 1);
                int tmpStartRow = Math.Max(0, startRow - 1);

                for(int r = tmpStartRow; r <= tmpEndRow; r++) {
                    bool top = false;
                    bool bottom = false;
                    bool set = false;
                    switch(side) {
                        case CellBorderSide.Top:
                            top = (r == startRow);
                            bottom = (r == (startRow-1));
                            break;
                        case CellBorderSide.Bottom:
                            top = (r == (endRow+1));
                            bottom = (r == endRow);
                            break;

                        case CellBorderSide.HorizontalInterior:
                            top = (r > startRow && r <= endRow);
                            bottom = (r >= startRow && r < endRow);
                            break;

                        default:
                            set = (r >= startRow && r <= endRow);
                            break;
                    }

                    if(top || bottom || set) {
                        RowProperties rp = owner.CreateRowProperties(r);
                        CellProperties cellProperties = rp.CreateCellProperties();

                        if(top) {
                            cellProperties.AssignBorderProperty(CellBorderSide.Top, property, value);
                        }
                        if(bottom) {
                            cellProperties.AssignBorderProperty(CellBorderSide.Bottom, property, value);
                        }
                        if(set) {
                            cellProperties.AssignBorderProperty(side, property, value);
                        }

                        // Make sure that all cells in the row also conform to the row definition
                        foreach(ColumnProperties c in owner.columns.Values) {
                            CellProperties rcCP = owner.CreateCellProperties(c.Column, r);
                            if(top) {
                                rcCP.AssignBorderProperty(CellBorderSide.Top, property, value);
                            }
                            if(bottom) {
                                rcCP.AssignBorderProperty(CellBorderSide.Bottom, property, value);
                            }
                            if(set) {
                                // Sides running along the row reach intersection cells only where
                                // the line applies: Left at column 0, Right at the last column,
                                // VerticalInterior on inner edges.
                                bool assignLeft = false;
                                bool assignRight = false;
                                switch(side) {
                                    case CellBorderSide.Left:
                                        assignLeft = (rcCP.Column == 0);
                                        break;
                                    case CellBorderSide.Right:
                                        assignRight = (rcCP.Column == owner.ColumnCount-1);
                                        break;
                                    case CellBorderSide.VerticalInterior:
                                        assignLeft = (rcCP.Column > 0);
                                        assignRight = (rcCP.Column < owner.ColumnCount-1);
                                        break;
                                }

                                if(assignLeft) {
                                    rcCP.AssignBorderProperty(CellBorderSide.Left, property, value);
                                }
                                if(assignRight) {
                                    rcCP.AssignBorderProperty(CellBorderSide.Right, property, value);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sets the side on the whole-grid layer, then clears that property wherever a column,
            /// row or cell layer would outrank it. For an outer side that is the edge column or
            /// row; for an interior side, the inner edges of every stored column or row; otherwise
            /// the same side on all records.
            /// </summary>
            private void AssignFullGridBorderProperty(CellBorderProperty property, object value) {
                owner.AllCellsProperties.AssignBorderProperty(side, property, value);

                // For Left or Right, only the first or last column's stored value lies on the
                // grid's outer edge, so that column alone is cleared.
                if(side == CellBorderSide.Left || side == CellBorderSide.Right) {
                    int column = (side == CellBorderSide.Left ? 0 : owner.ColumnCount-1);
                    ColumnProperties col = owner.GetColumnProperties(column);
                    if(col != null) {
                        ElementProperties colCP = col.GetCellProperties();
                        if(colCP != null) {
                            colCP.ResetBorderProperty(side, property);
                        }
                    }
                } else if(side == CellBorderSide.VerticalInterior) {
                    foreach(ColumnProperties c in owner.columns.Values) {
                        ElementProperties colCP = c.GetCellProperties();
                        if(colCP != null) {
                            if(c.Column > 0) {
                                colCP.ResetBorderProperty(CellBorderSide.Left, property);
                            }
                            if(c.Column < owner.ColumnCount-1) {
                                colCP.ResetBorderProperty(CellBorderSide.Right, property);
                            }
                        }
                    }
                } else {
                    foreach(ColumnProperties c in owner.columns.Values) {
                        ElementProperties colCP = c.GetCellProperties();
                        if(colCP != null) {
                            colCP.ResetBorderProperty(side, property);
                        }
                    }
                }

                if(side == CellBorderSide.Top || side == CellBorderSide.Bottom) {
                    int row = (side == CellBorderSide.Top ? 0 : owner.RowCount - 1);
                    RowProperties r = owner.GetRowProperties(row);
                    if(r != null) {
                        ElementProperties rowCP = r.GetCellProperties();
                        if(rowCP != null) {
                            rowCP.ResetBorderProperty(side, property);
                        }
                    }
                } else if(side == CellBorderSide.HorizontalInterior) {
                    foreach(RowProperties r in owner.rows.Values) {
                        ElementProperties rowCP = r.GetCellProperties();
                        if(rowCP != null) {
                            if(r.Row > 0) {
                                rowCP.ResetBorderProperty(CellBorderSide.Top, property);
                            }
                            if(r.Row < owner.RowCount-1) {
                                rowCP.ResetBorderProperty(CellBorderSide.Bottom, property);
                            }
                        }
                    }
                } else {
                    foreach(RowProperties r in owner.rows.Values) {
                        ElementProperties rowCP = r.GetCellProperties();
                        if(rowCP != null) {
                            rowCP.ResetBorderProperty(side, property);
                        }
                    }
                }

                // Runs last, so stored cell values along the line over the whole grid are cleared
                // after the grid, column and row layers are settled.
                ResetCellsBorderProperty(property, 0, 0, owner.ColumnCount - 1, owner.RowCount - 1);
            }

            /// <summary>
            /// Picks a strategy per area and turns counts into inclusive end indices. Example: area
            /// (2, 3, 1, 3) becomes columns 2..4 and rows 1..3 for AssignCellsBorderProperty.
            /// </summary>
            private void AssignBorderProperty(CellBorderProperty property, object value) {
                VerifyCanChange((int)property);
                for(int i = 0; i < nAreas; i++) {
                    GridRangeArea area = areas[i];
                    if(area.IsFullGrid) {
                        this.AssignFullGridBorderProperty(property, value);
                    } else if(area.NumRows < 0) {
                        AssignColumnsBorderProperty(area.StartColumn, area.StartColumn + area.NumColumns - 1, property, value);
                    } else if(area.NumColumns < 0) {
                        AssignRowsBorderProperty(area.StartRow, area.StartRow + area.NumRows - 1, property, value);
                    } else {
                        AssignCellsBorderProperty(area.StartColumn, area.StartRow, area.StartColumn+ area.NumColumns-1, area.StartRow + area.NumRows - 1, property, value);
                    }
                }
            }

            internal override void VerifyCanChange(int property) {
                if(ReadOnly || !CanChange((CellBorderProperty)property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            /// <summary>
            /// Reads the chosen side from the merged view, and throws InvalidOperationException
            /// when the merge leaves its width undefined.
            /// </summary>
            public float Width {
                get {
                    CellProperties cellProperties = GetMergedCellProperties();

                    if(cellProperties.HasBorderProperty(side, CellBorderProperty.Width)) {
                        return cellProperties.GetBorder(side).Width;
                    } else {
                        throw new InvalidOperationException("Border width not defined");
                    }
                }
                set {
                    AssignBorderProperty(CellBorderProperty.Width, value);
                }
            }

            public Color Color {
                get {
                    throw new NotImplementedException();
                }
                set {
                    throw new NotImplementedException();
                }
            }

            public CellBorderStyle Style {
                get {
                    throw new NotImplementedException();
                }
                set {
                    throw new NotImplementedException();
                }
            }

            public bool CanChange(CellBorderProperty property) {
                throw new NotImplementedException();
            }

            public bool HasProperty(CellBorderProperty property) {
                throw new NotImplementedException();
            }

            public void ResetProperty(CellBorderProperty property) {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Whole-grid range (0, -1, 0, -1). The indexer returns a new single-cell accessor for any
        /// position and checks no bounds.
        /// </summary>
        protected class GridCells : GridRange, IGridCells {
            protected internal GridCells(GridContents owner, bool readOnly) : base(owner, 0, -1, 0, -1, readOnly) {
            }

            public virtual IGridCell this[int column, int row] {
                get {
                    return Owner.CreateGridCell(column, row, ReadOnly);
                }
            }
        }

        /// <summary>
        /// Range over all rows of one column, area (column, 1, 0, -1). Its indexer takes a row
        /// number.
        /// </summary>
        protected class ColumnCells : GridRange, IColumnCells {
            int column;

            protected internal ColumnCells(GridContents owner, int column, bool readOnly) : base(owner, column, 1, 0, -1, readOnly) {
                this.column = column;
            }

            public IGridCell this[int row] {
                get {
                    return Owner.CreateGridCell(column, row, ReadOnly);
                }
            }
        }

        /// <summary>
        /// Range over all columns of one row, area (0, -1, row, 1). Its indexer takes a column
        /// number.
        /// </summary>
        protected class RowCells : GridRange, IRowCells {
            int row;

            protected internal RowCells(GridContents owner, int row, bool readOnly) : base(owner, 0, -1, row, 1, readOnly) {
                this.row = row;
            }

            public IGridCell this[int column] {
                get {
                    return Owner.CreateGridCell(column, row, ReadOnly);
                }
            }
        }

        /// <summary>
        /// Accessor for one column's own settings. Getters resolve defaults through
        /// GetFullColumnProperties, and setters write the stored column record.
        /// </summary>
        protected class GridColumn : IGridColumn {
            GridContents owner;
            int column;
            bool readOnly;

            protected internal GridColumn(GridContents owner, int column, bool readOnly) {
                this.owner = owner;
                this.column = column;
                this.readOnly = readOnly;
            }

            private void VerifyCanChange(GridColumnProperty property) {
                if(readOnly || !CanChange(property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            #region IGridColumn Members

            public virtual IColumnCells Cells {
                get {
                    return new GridContents.ColumnCells(owner, column, readOnly);
                }
            }

            public virtual float Width {
                get {
                    ColumnProperties properties = owner.GetFullColumnProperties(column);
                    return properties.Width;
                }
                set {
                    VerifyCanChange(GridColumnProperty.ColumnWidth);
                    ColumnProperties p = owner.CreateColumnProperties(column);
                    // Only a real change raises ColumnWidthsChanged, so assigning the same width
                    // again is silent.
                    if(!p.HasProperty((int)GridColumnProperty.ColumnWidth) || p.Width != value) {
                        p.Width = value;
                        owner.OnColumnWidthsChanged(new ColumnRangeEventArgs(column, 1));
                    }
                }
            }

            /// <summary>
            /// Each read makes a new header accessor for this column, sharing this accessor's
            /// read-only flag.
            /// </summary>
            public virtual IGridHeader Header {
                get {
                    return new GridHeader(owner, _HeaderType.Column, column, readOnly);
                }
            }

            /// <summary>
            /// A FixedWidth change is stored without any event, so changeCount does not move.
            /// </summary>
            public virtual bool FixedWidth {
                get {
                    ColumnProperties properties = owner.GetFullColumnProperties(column);
                    return properties.FixedWidth;
                }
                set {
                    VerifyCanChange(GridColumnProperty.FixedWidth);
                    ColumnProperties p = owner.CreateColumnProperties(column);
                    if(!p.HasProperty((int)GridColumnProperty.FixedWidth) || p.FixedWidth != value) {
                        p.FixedWidth = value;
                    }
                }
            }

            /// <summary>
            /// Returns the resolved text, which is RichTextString.Empty when none is stored.
            /// </summary>
            public virtual RichTextString GetColumnHeaderText(int topRow) {
                ColumnProperties properties = owner.GetFullColumnProperties(column);
                return properties.HeaderText;
            }

            public void SetColumnHeaderText(RichTextString value) {
                VerifyCanChange(GridColumnProperty.ColumnHeaderText);
                ColumnProperties p = owner.CreateColumnProperties(column);
                if(!p.HasProperty((int)GridColumnProperty.ColumnHeaderText) || p.HeaderText != value) {
                    p.HeaderText = value;
                    owner.OnColumnHeaderTextsChanged(new ColumnRangeEventArgs(column, 1));
                }
            }

            #endregion

            /// <summary>
            /// Clears the flag on the stored column record, if there is one. No event is raised,
            /// and the next resolution falls back to the default.
            /// </summary>
            public void ResetProperty(GridColumnProperty property) {
                VerifyCanChange(property);
                                
                ColumnProperties cp = owner.GetColumnProperties(column);
                if((cp != null) && cp.HasProperty((int)property)) {
                    cp.ResetProperty((int)property);
                }
            }

            /// <summary>
            /// All three column properties are allowed, and any other value throws
            /// ArgumentException.
            /// </summary>
            public virtual bool CanChange(GridColumnProperty property) {
                switch(property) {
                    case GridColumnProperty.ColumnWidth:
                    case GridColumnProperty.ColumnHeaderText:
                    case GridColumnProperty.FixedWidth:
                        return true;

                    default:
                        throw new ArgumentException(string.Format("Illegal property supplied to CanChange: {0}", property));
                }
            }
        }

        protected class GridColumns : IGridColumns {
            GridContents owner;
            bool readOnly;

            protected internal GridColumns(GridContents owner, bool readOnly) {
                this.owner = owner;
                this.readOnly = readOnly;
            }
            #region IGridColumns Members

            /// <summary>
            /// Each access builds a new GridColumn, and the index is not checked against
            /// ColumnCount.
            /// </summary>
            public virtual IGridColumn this[int column] {
                get {
                    return new GridContents.GridColumn(owner, column, this.readOnly);
                }
            }

            #endregion

            #region ICollection Members

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            /// <summary>
            /// Reflects the owner's current columnCount at each read.
            /// </summary>
            public int Count {
                get {
                    return owner.columnCount;
                }
            }

            public void CopyTo(Array array, int index) {
            }

            public object SyncRoot {
                get {
                    return null;
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Accessor for one row's own settings, mirroring GridColumn with height, fixed height and
        /// header text.
        /// </summary>
        protected class GridRow : IGridRow {
            GridContents owner;
            int row;
            bool readOnly;

            protected internal GridRow(GridContents owner, int row, bool readOnly) {
                this.owner = owner;
                this.row = row;
                this.readOnly = readOnly;
            }

            private void VerifyCanChange(GridRowProperty property) {
                if(readOnly || !CanChange(property)) {
                    throw new InvalidOperationException(string.Format("Cannot change property: {0}", property));
                }
            }

            #region IGridRow Members

            public virtual IRowCells Cells {
                get {
                    return new GridContents.RowCells(owner, row, readOnly);
                }
            }

            public int RowIndex {
                get {
                    return row;
                }
            }

            public virtual float Height {
                get {
                    RowProperties properties = owner.GetFullRowProperties(row);
                    return properties.Height;
                }
                // Only a real change raises RowHeightsChanged.
                set {
                    VerifyCanChange(GridRowProperty.RowHeight);
                    RowProperties p = owner.CreateRowProperties(row);
                    if(!p.HasProperty((int)GridRowProperty.RowHeight) || p.Height != value) {
                        p.Height = value;
                        owner.OnRowHeightsChanged(new RowRangeEventArgs(row, 1));
                    }
                }
            }

            public virtual IGridHeader Header {
                get {
                    return new GridHeader(owner, _HeaderType.Row, row, readOnly);
                }
            }

            public virtual bool FixedHeight {
                get {
                    RowProperties properties = owner.GetFullRowProperties(row);
                    return properties.FixedHeight;
                }
                set {
                    VerifyCanChange(GridRowProperty.FixedHeight);
                    RowProperties p = owner.CreateRowProperties(row);
                    if(!p.HasProperty((int)GridRowProperty.FixedHeight) || p.FixedHeight != value) {
                        p.FixedHeight = value;
                    }
                }
            }

            public virtual RichTextString GetRowHeaderText (int leftColumn) {
                RowProperties properties = owner.GetFullRowProperties(row);
                return properties.HeaderText;
            }

            /// <summary>
            /// Writes the stored row header text only when it differs, and raises no event for it.
            /// </summary>
            public void SetRowHeaderText (RichTextString value) {
                VerifyCanChange(GridRowProperty.RowHeaderText);
                RowProperties p = owner.CreateRowProperties(row);
                if(!p.HasProperty((int)GridRowProperty.RowHeaderText) || p.HeaderText != value) {
                    p.HeaderText = value;
                }
            }

            #endregion

            /// <summary>
            /// Clears the flag on the stored row record, if there is one, with no event.
            /// </summary>
            public void ResetProperty(GridRowProperty property) {
                VerifyCanChange(property);
                
                RowProperties rp = owner.GetRowProperties(row);
                if((rp != null) && rp.HasProperty((int)property)) {
                    rp.ResetProperty((int)property);
                }
            }

            public virtual bool CanChange(GridRowProperty property) {
                switch(property) {
                    case GridRowProperty.RowHeight:
                    case GridRowProperty.RowHeaderText:
                    case GridRowProperty.FixedHeight:
                        return true;
                        
                    default:
                        throw new ArgumentException(string.Format("Illegal property supplied to CanChange: {0}", property));
                }
            }
        }

        /// <summary>
        /// Covers either all rows by position, or a list mapping positions to row numbers when
        /// built by GridRange.Rows.
        /// </summary>
        protected class GridRows : IGridRows {
            GridContents owner;
            bool readOnly;
            int[] rowIndices = null;

            protected internal GridRows(GridContents owner, bool readOnly) {
                this.owner = owner;
                this.readOnly = readOnly;
            }

            protected internal GridRows(GridContents owner, int[] rowIndices, bool readOnly) {
                this.owner = owner;
                this.rowIndices = rowIndices;
                this.readOnly = readOnly;
            }

            #region IGridRows Members

            /// <summary>
            /// With a list, a position past its end throws IndexOutOfRangeException from the array.
            /// Without one, any number is passed straight through as the row index.
            /// </summary>
            public virtual IGridRow this[int row] {
                get {
                    if(rowIndices == null) {
                        return new GridContents.GridRow(owner, row, readOnly);
                    } else {
                        return new GridContents.GridRow(owner, rowIndices[row], readOnly);
                    }
                }
            }

            #endregion

            #region ICollection Members

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            /// <summary>
            /// The list length when there is one, otherwise the owner's current rowCount.
            /// </summary>
            public int Count {
                get {
                    if(rowIndices == null) {
                        return owner.rowCount;
                    } else {
                        return rowIndices.Length;
                    }
                }
            }

            public void CopyTo(Array array, int index) {
            }

            public object SyncRoot {
                get {
                    return null;
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Accessor for one column or row header's visual settings and HeaderType. They are stored
        /// in the header record that hangs off the column or row record.
        /// </summary>
        protected class GridHeader : SingleElementBase, IGridHeader {
            int index;
            _HeaderType headerType;

            /// <summary>
            /// The cached resolved header and the stored header record, matching the two caches in
            /// GridCell.
            /// </summary>
            HeaderProperties fullHeaderProperties = null;
            HeaderProperties headerProperties = null;
            int fullHeaderChangeCount;

            protected internal GridHeader(GridContents owner, _HeaderType headerType, int index, bool readOnly) : base(owner, readOnly) {
                this.headerType = headerType;
                this.index = index;
            }

            protected internal _HeaderType _HeaderType {
                get {
                    return headerType;
                }
            }

            protected internal int Index {
                get {
                    return index;
                }
            }

            /// <summary>
            /// Rebuilt when changeCount moves. The resolved header holds stored header settings,
            /// then defaults and style.
            /// </summary>
            internal override ElementProperties GetFullProperties() {
                if(fullHeaderProperties == null || fullHeaderChangeCount != Owner.changeCount) {
                    if(headerType == _HeaderType.Column) {
                        ColumnProperties cp = Owner.GetFullColumnProperties(index);
                        fullHeaderProperties = cp.GetHeader();
                    } else {
                        RowProperties rp = Owner.GetFullRowProperties(index);
                        fullHeaderProperties = rp.GetHeader();
                    }

                    fullHeaderChangeCount = Owner.changeCount;
                }

                return fullHeaderProperties;
            }

            /// <summary>
            /// Drops the resolved cache, then creates the column or row record and its header when
            /// needed, and keeps the stored header for later writes.
            /// </summary>
            internal override ElementProperties CreateProperties() {
                fullHeaderProperties = null;
                if(headerProperties == null) {
                    if(headerType == _HeaderType.Column) {
                        ColumnProperties cp = Owner.CreateColumnProperties(index);
                        headerProperties = cp.CreateHeader();
                    } else {
                        RowProperties rp = Owner.CreateRowProperties(index);
                        headerProperties = rp.CreateHeader();
                    }
                }

                return headerProperties;
            }

            /// <summary>
            /// Null when the column or row has no record or no header. A found header is cached for
            /// later calls.
            /// </summary>
            internal override ElementProperties GetProperties() {
                if(headerProperties == null) {
                    if(headerType == _HeaderType.Column) {
                        ColumnProperties cp = Owner.GetColumnProperties(index);
                        if(cp != null) {
                            headerProperties = cp.GetHeader();
                        }
                    } else {
                        RowProperties rp = Owner.GetRowProperties(index);
                        if(rp != null) {
                            headerProperties = rp.GetHeader();
                        }
                    }
                }

                return headerProperties;
            }

            #region IGridHeader Members

            /// <summary>
            /// A HeaderType change is stored without any event.
            /// </summary>
            public GridHeaderType HeaderType {
                get {
                    HeaderProperties props = (HeaderProperties)GetFullProperties();
                    return props.HeaderType;
                }
                set {
                    VerifyCanChange(GridElementProperty.HeaderType);
                    HeaderProperties p = (HeaderProperties)CreateProperties();
                    if(!p.HasProperty((int)GridElementProperty.HeaderType) || p.HeaderType != value) {
                        p.HeaderType = value;
                    }
                }
            }

            /// <summary>
            /// Each read builds a new wrapper whose border writes go to this header's record.
            /// </summary>
            public override ICellBorders Borders {
                get {
                    return new HeaderBorders(this, !CanChange(GridElementProperty.Borders));
                }
            }

            /// <summary>
            /// Adds HeaderType to the base list.
            /// </summary>
            public override bool CanChange(GridElementProperty property) {
                if(property == GridElementProperty.HeaderType) {
                    return true;
                }

                return base.CanChange(property);
            }

            /// <summary>
            /// Each read builds a new font wrapper whose writes go to this header's font record.
            /// </summary>
            public override IGridFontInfo Font {
                get {
                    return new HeaderFont(this, !(CanChange(GridElementProperty.Font)));
                }
            }

            #endregion
        }

        /// <summary>
        /// Adds nothing to SingleFontBase. It only narrows the owner type to GridHeader.
        /// </summary>
        protected class HeaderFont : SingleFontBase {
            protected internal HeaderFont(GridHeader owner, bool readOnly) : base(owner, readOnly) {
            }
        }

        protected class HeaderBorders : SingleCellBorders {
            protected internal HeaderBorders(GridHeader owner, bool readOnly) : base(owner, readOnly) {
            }

            /// <summary>
            /// Builds a new border accessor for this header and side, passing this collection's
            /// read-only flag on.
            /// </summary>
            protected override ICellBorder CreateCellBorder(CellBorderSide side) {
                return new HeaderBorder((GridHeader)Owner, side, ReadOnly);
            }
        }

        protected class HeaderBorder : SingleCellBorder {
            protected internal HeaderBorder(GridHeader owner, CellBorderSide side, bool readOnly) : base(owner, side, readOnly) {
            }

            /// <summary>
            /// Column headers pair Left and Right with the adjacent column headers, and row headers
            /// pair Top and Bottom with the adjacent row headers. Any other side gets no neighbour.
            /// Example: the Left side of column header 3 mirrors to the Right side of column header
            /// 2, while column header 0's Left returns null.
            /// </summary>
            internal override BorderProperties CreateNeighbourBorderProperties() {
                GridHeader hdr = (GridHeader)Owner;

                if(hdr._HeaderType == _HeaderType.Column) {
                    int colIndex = hdr.Index;
                    CellBorderSide borderSide = Side;

                    switch(Side) {
                        case CellBorderSide.Left:
                            colIndex--;
                            borderSide = CellBorderSide.Right;
                            break;
                        case CellBorderSide.Right:
                            colIndex++;
                            borderSide = CellBorderSide.Left;
                            break;
                        default:
                            colIndex = -1;
                            break;
                    }

                    if(colIndex < 0) {
                        return null;
                    } else {
                        return hdr.Owner.CreateColumnProperties(colIndex).CreateHeader().CreateBorder(borderSide);
                    }
                } else {
                    int rowIndex = hdr.Index;
                    CellBorderSide borderSide = Side;
                    switch(Side) {
                        case CellBorderSide.Top:
                            rowIndex--;
                            borderSide = CellBorderSide.Bottom;
                            break;
                        case CellBorderSide.Bottom:
                            rowIndex++;
                            borderSide = CellBorderSide.Top;
                            break;
                        default:
                            rowIndex = -1;
                            break;
                    }

                    if(rowIndex < 0) {
                        return null;
                    } else {
                        return hdr.Owner.CreateRowProperties(rowIndex).CreateHeader().CreateBorder(borderSide);
                    }
                }
            }
        }

        /// <summary>
        /// Border collection for a cell, building a CellBorder per side request.
        /// </summary>
        protected class CellBorders : SingleCellBorders {
            protected internal CellBorders(GridCell owner, bool readOnly) : base(owner, readOnly) {
            }

            protected override ICellBorder CreateCellBorder(CellBorderSide side) {
                return new CellBorder((GridCell)this.Owner, side, ReadOnly);
            }
        }

        protected class CellBorder : SingleCellBorder {
            protected internal CellBorder(GridCell owner, CellBorderSide side, bool readOnly) : base(owner, side, readOnly) {
            }

            /// <summary>
            /// Moves one step toward the side and flips to the opposite side. Example: Bottom of
            /// cell (2,5) maps to Top of cell (2,6), and Left of cell (0,5) yields no neighbour
            /// because its column would be -1.
            /// </summary>
            internal override BorderProperties CreateNeighbourBorderProperties() {
                GridCell cell = (GridCell)Owner;
                int colIndex = cell.ColumnIndex;
                int rowIndex = cell.RowIndex;

                CellBorderSide borderSide = Side;
                switch(Side) {
                    case CellBorderSide.Left:
                        colIndex--;
                        borderSide = CellBorderSide.Right;
                        break;
                    case CellBorderSide.Top:
                        rowIndex--;
                        borderSide = CellBorderSide.Bottom;
                        break;
                    case CellBorderSide.Right:
                        colIndex++;
                        borderSide = CellBorderSide.Left;
                        break;
                    case CellBorderSide.Bottom:
                        rowIndex++;
                        borderSide = CellBorderSide.Top;
                        break;
                }

                if(colIndex < 0 || rowIndex < 0) {
                    return null;
                } else {
                    return cell.Owner.CreateCellProperties(colIndex, rowIndex).CreateBorder(borderSide);
                }
            }
        }

        /// <summary>
        /// Adds nothing to SingleFontBase. It only narrows the owner type to GridCell.
        /// </summary>
        protected class CellFont : SingleFontBase {
            protected internal CellFont(GridCell owner, bool readOnly) : base(owner, readOnly) {
            }
        }

        #endregion
    }
}
