/*
 * Lays out, scrolls, hit-tests and paints one rectangular view of the grid contents owned by a
 * GridCore. Row heights, column widths, header texts and per-element appearances (font, brushes,
 * pens, string format) are cached lazily in arrays sized from the contents and grown when an index
 * falls past their end. The scroll position is kept three ways at once: topLeftCell is the first
 * visible cell, areaOrigin is the total scroll offset, and cellOrigin is a zero or negative offset
 * of that cell inside the cells area; SetAreaOriginCore and the TopLeftCell setter keep the three
 * consistent. Draw, the hit tests and the bounds queries all start at layoutRectangle, step past
 * the visible header strips, add cellOrigin and then walk cached sizes from topLeftCell onward.
 * Events from the contents refresh or clear cache entries, repaint through screenInterface and
 * raise CellsSizeChanged.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Text;
using System.Globalization;

using GaltaVan;
using GaltaVan.Drawing;
using GaltaVan.Util;

using Button = System.Windows.Forms.Button;
using SystemBrushes = System.Drawing.SystemBrushes;
using SystemPens = System.Drawing.SystemPens;
using SystemFonts = System.Drawing.SystemFonts;

#endregion Using Directives

namespace GaltaVan.UI.Grid {
	/// <summary>
	/// Owns no drawing surface; painting goes through the HybridGraphics passed to Draw and repaint
	/// requests go through ScreenInterface, which may be null.
	/// </summary>
	public class GridArea : IDisposable {
		GridCore gridCore;
		IGridContents gridContents;
		GraphicsScale scale;
		/// <summary>
		/// Pens for cell and header borders are taken from this cache in InitCachedElement, keyed
		/// by colour and width.
		/// </summary>
		private PenCache penCache = new PenCache();
		/// <summary>
		/// Background for non-themed List headers and for the filler to the right of the last
		/// column header.
		/// </summary>
		private HybridBrush controlBrush = new HybridSolidBrush(SystemColors.Control);

		/// <summary>
		/// Base for anything that carries a CellAppearance, which InitCachedElement fills in.
		/// </summary>
		private class CachedElement {
			internal CellAppearance		appearance;
		}

		/// <summary>
		/// Keeps the IGridCell from the contents together with its appearance, so the cell and its
		/// fonts and pens are looked up only once.
		/// </summary>
		private class CachedCell : CachedElement {
			internal IGridCell			gridCell;

			internal CachedCell (IGridCell gridCell) {
				this.gridCell = gridCell;
			}
		}

		/// <summary>
		/// rowHeight and text are copied from the IGridRow when the entry is first created; header
		/// stays null until a caller asks for it with wantHeader.
		/// </summary>
		private class CachedRow {
			internal IGridRow			gridRow;
			internal float				rowHeight;
			internal CachedHeader		header;
			internal RichTextString		text;

			internal CachedRow (IGridRow gridRow) {
				this.gridRow = gridRow;
			}
		}

		/// <summary>
		/// columnWidth is copied from the IGridColumn at creation and copied again by
		/// gridContents_ColumnWidthsChanged; header is built on demand like the row header.
		/// </summary>
		private class CachedColumn {
			internal IGridColumn		gridColumn;
			internal float				columnWidth;
			internal CachedHeader		header;
			internal RichTextString		text;

			internal CachedColumn (IGridColumn gridColumn) {
				this.gridColumn = gridColumn;
			}
		}

		/// <summary>
		/// Header appearance plus the header type, which picks the frame DrawHeader paints.
		/// </summary>
		private class CachedHeader : CachedElement {
			internal GridHeaderType		headerType;
		}

		/// <summary>
		/// Indexed [column][row]; entries stay null until GetCachedCell first needs them.
		/// </summary>
		private CachedCell[][]			cachedCells;
		private CachedRow[]				cachedRows;
		private CachedColumn[]			cachedColumns;

		/// <summary>
		/// First visible column and row; scrolling moves it together with areaOrigin and
		/// cellOrigin.
		/// </summary>
		private CellReference			topLeftCell;
		/// <summary>
		/// Total scroll offset, equal to the left/top edge of topLeftCell in scroll coordinates
		/// minus cellOrigin.
		/// </summary>
		private PointF					areaOrigin;
		/// <summary>
		/// How far topLeftCell is scrolled past, stored as zero or a negative value, so adding it
		/// to the cells-area origin gives the cell's on-screen edge.
		/// </summary>
		private PointF					cellOrigin;

		private IScreenInterface2		screenInterface;
		/// <summary>
		/// When set, DrawCell lets this editor paint the cell it is attached to instead of the
		/// cell's viewer.
		/// </summary>
		private IGridCellInPlaceEditor	currentEditor;
		/// <summary>
		/// Whole area including any header strips; the cells area is what remains after
		/// GetCellsBounds removes them.
		/// </summary>
		private RectangleF				layoutRectangle;

		public event EventHandler AreaOriginChanged;
		public event EventHandler CellsSizeChanged;

		/// <summary>
		/// The scale comes from the vertical DPI of the screen (a Graphics for window handle zero)
		/// and converts the point sizes of fonts and borders in InitCachedElement. The area
		/// registers with the core, reads the current contents, and rereads them whenever the core
		/// reports new contents.
		/// </summary>
		public GridArea (GridCore gridCore) {
			using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) {
				this.scale = GraphicsScale.FromPixel(g.DpiY);
			}

			this.gridCore = gridCore;
			gridCore.AddGridArea(this);
			SetGridContents();

			gridCore.GridContentsChanged += new EventHandler(gridCore_GridContentsChanged);
		}

		/// <summary>
		/// Setting this neither raises an event nor requests a repaint; callers must invalidate
		/// themselves.
		/// </summary>
		public RectangleF LayoutRectangle {
			get { return layoutRectangle; }
			set {
				if (layoutRectangle != value)
					layoutRectangle = value;
			}
		}

		public IScreenInterface2 ScreenInterface {
			get { return screenInterface; }
			set { screenInterface = value; }
		}

		/// <summary>
		/// The setter converts a move of the top-left cell into a new areaOrigin by adding or
		/// removing the cached sizes of the columns and rows passed over. Example: areaOrigin.X
		/// 100, cellOrigin.X -20, column 3 moved to column 5 with widths 50 and 60 gives 80 + 50 +
		/// 60 = 190. cellOrigin is reset to zero, and AreaOriginChanged fires only when the origin
		/// actually changes.
		/// </summary>
		public CellReference TopLeftCell {
			get { return topLeftCell; }
			set {
				PointF		newAreaOrigin = areaOrigin;
				// Adding the nonpositive cellOrigin first brings the origin back to the top-left
				// edge of the current cell, so the loops below can count whole cells.
				newAreaOrigin.X += cellOrigin.X;
				newAreaOrigin.Y += cellOrigin.Y;

				int x = topLeftCell.Column;
				int y = topLeftCell.Row;

				while (x < value.Column)
					newAreaOrigin.X += GetCachedColumn(x++, false).columnWidth;

				while (x > value.Column)
					newAreaOrigin.X -= GetCachedColumn(--x, false).columnWidth;

				while (y < value.Row)
					newAreaOrigin.Y += GetCachedRow(y++, false).rowHeight;

				while (y > value.Row)
					newAreaOrigin.Y -= GetCachedRow(--y, false).rowHeight;

				topLeftCell = new CellReference(x, y);
				cellOrigin = new PointF(0, 0);

				if (areaOrigin != newAreaOrigin) {
					areaOrigin = newAreaOrigin;
					if (AreaOriginChanged != null)
						AreaOriginChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The getter returns the last row at least partly visible, or the last row of the grid.
		/// Example: cells area 100 high, cellOrigin.Y 0, rows 30 high from row 0: bottoms at 30,
		/// 60, 90, 120, so the loop stops at row 3, which is partly cut off. It returns 0 when
		/// there are no rows.
		/// </summary>
		public int BottomRow {
			get {
				int		rowCount = gridContents.RowCount;

				if (rowCount == 0)
					return 0;

				RectangleF		cellsBounds = GetCellsBounds();
				int		row = topLeftCell.Row;
				float	y = cellOrigin.Y + GetCachedRow(row, false).rowHeight;

				while (row < rowCount - 1 && y < cellsBounds.Height)
					y += GetCachedRow(++row, false).rowHeight;

				return row;
			}
			// Walks upward from the requested row, adding heights while they still fit, then makes
			// the row reached the top row. Example: height 100, rows 30, value 10: sums 30, 60,
			// 90, 120 stop at row 7. Negative values throw, and an empty grid leaves the scroll
			// position alone.
			set {
				int		rowCount = gridContents.RowCount;

				if (value < 0)
					throw new ArgumentOutOfRangeException("value");

				if (rowCount == 0)
					return;

				RectangleF		cellsBounds = GetCellsBounds();
				int		row = value;
				float	y = cellOrigin.Y + GetCachedRow(row, false).rowHeight;

				while (row > 0 && y <= cellsBounds.Height)
					y += GetCachedRow(--row, false).rowHeight;

				this.TopLeftCell = new CellReference(topLeftCell.Column, row);
			}
		}

		/// <summary>
		/// True when the bottom edge of the last row lies within the cells area height, and always
		/// true for a grid with no rows.
		/// </summary>
		public bool LastRowVisible {
			get {
				int		rowCount = gridContents.RowCount;

				if (rowCount == 0)
					return true;

				RectangleF		cellsBounds = GetCellsBounds();
				int		row = topLeftCell.Row;
				float	y = cellOrigin.Y + GetCachedRow(row, false).rowHeight;

				while (row < rowCount - 1 && y <= cellsBounds.Height)
					y += GetCachedRow(++row, false).rowHeight;

				return y <= cellsBounds.Height;
			}
		}

		/// <summary>
		/// When the last row is already fully visible, scrolls so the rows end exactly at the
		/// bottom edge, removing empty space below them. Example: height 100, rows 30, last row 9:
		/// sums 30, 60, 90, 120 reach row 6 with an overlap of 20, so row 6 becomes the top row
		/// with 20 hidden and rows 6 to 9 fill exactly 100.
		/// </summary>
		public void AdjustLastRow () {
			if (!LastRowVisible)
				return;

			int		rowCount = gridContents.RowCount;

			if (rowCount == 0)
				return;

			RectangleF		cellsBounds = GetCellsBounds();
			int		row = rowCount - 1;
			float	y = cellOrigin.Y + GetCachedRow(row, false).rowHeight;
			float	overlap = 0;

			while (row > 0) {
				y += GetCachedRow(--row, false).rowHeight;

				if (y >= cellsBounds.Height) {
					overlap = y - cellsBounds.Height;

					// The row that reaches the area height becomes the top row, with no offset
					// on an exact fit.
					break;
				}
			}

			// TopLeftCell first resets cellOrigin to zero; the AreaOrigin assignment then pushes
			// the new top row up by the overlap, which SetAreaOriginCore turns into cellOrigin.Y =
			// -overlap.
			TopLeftCell = new CellReference(topLeftCell.Column, row);
			// Math.Max keeps the value at zero or more, because the AreaOrigin setter throws on
			// negative values.
			AreaOrigin =
				new PointF(areaOrigin.X, Math.Max(areaOrigin.Y + overlap, 0));
		}

		/// <summary>
		/// Returns the last column at least partly visible before the layout's right edge, or the
		/// last column; 0 when there are no columns.
		/// </summary>
		public int RightColumn {
			get {
				int		columnCount = gridContents.ColumnCount;

				if (columnCount == 0)
					return 0;

				int		column = topLeftCell.Column;
				// This sum starts from the cells area's left edge in layout coordinates, unlike
				// BottomRow, which starts from the cellOrigin alone.
				float	x = GetCellsBounds().X + cellOrigin.X + GetCachedColumn(column, false).columnWidth;

				while (column < columnCount - 1 && x < layoutRectangle.Right)
					x += GetCachedColumn(++column, false).columnWidth;

				return column;
			}
		}


		/// <summary>
		/// Converts a new absolute offset into topLeftCell and cellOrigin by walking cached sizes
		/// from the current top-left cell over the difference, without raising events. Example:
		/// top-left column 2, cellOrigin.X -10, areaOrigin.X 110, new value 200: the difference 90
		/// becomes 100 from column 2's edge; widths 40 and 50 are crossed, leaving 10 inside column
		/// 4, so cellOrigin.X is -10.
		/// </summary>
		private void SetAreaOriginCore (PointF value) {
			float	diffX = value.X - areaOrigin.X;
			float	diffY = value.Y - areaOrigin.Y;

			int		columnIndex = topLeftCell.Column;
			int		rowIndex = topLeftCell.Row;

			if (diffX > 0) {
				// cellOrigin is nonpositive, so subtracting it measures the difference from the
				// left edge of the current top-left cell rather than from the old origin.
				diffX -= cellOrigin.X;

				CachedColumn	cachedColumn = GetCachedColumn(columnIndex, false);
				float	columnWidth = cachedColumn.columnWidth;

				while (diffX >= columnWidth) {
					diffX -= columnWidth;

					++columnIndex;
					cachedColumn = GetCachedColumn(columnIndex, false);
					columnWidth = cachedColumn.columnWidth;
				}

				cellOrigin.X = -diffX;
			}
			else if (diffX < 0) {
				diffX -= cellOrigin.X;
				// Steps left one column at a time until the distance is no longer negative.
				// Example: top-left column 4, cellOrigin.X -10, moving from 200 to 170: -30
				// becomes -20, adding column 3's width of 50 gives 30, so column 3 becomes
				// top-left with cellOrigin.X -30.
				while (diffX < 0) {
					--columnIndex;

					if (columnIndex >= 0) {
						CachedColumn	cachedColumn = GetCachedColumn(columnIndex, false);
						float	columnWidth = cachedColumn.columnWidth;

						diffX += columnWidth;
					}
					else {
						// Scrolling past column 0 clamps everything to the start, including the
						// stored origin, so areaOrigin never goes below zero here.
						cellOrigin.X = 0;
						value.X = 0.0f;

						columnIndex = 0;
						diffX = 0.0f;
					}
				}

				cellOrigin.X = -diffX;
			}

			// The rows follow the same rules as the columns above, using heights, cellOrigin.Y and
			// topLeftCell.Row.
			if (diffY > 0) {
				diffY -= cellOrigin.Y;

				CachedRow		cachedRow = GetCachedRow(rowIndex, false);
				float	rowHeight = cachedRow.rowHeight;

				while (diffY >= rowHeight) {
					diffY -= rowHeight;
					++rowIndex;

					cachedRow = GetCachedRow(rowIndex, false);
					rowHeight = cachedRow.rowHeight;
				}

				cellOrigin.Y = -diffY;
			}
			else if (diffY < 0) {
				diffY -= cellOrigin.Y;
				while (diffY < 0) {
					--rowIndex;

					if (rowIndex >= 0) {
						CachedRow	cachedRow = GetCachedRow(rowIndex, false);
						float	rowHeight = cachedRow.rowHeight;
						diffY += rowHeight;
					}
					else {
						cellOrigin.Y = 0;
						value.Y = 0.0f;

						rowIndex = 0;
						diffY = 0.0f;
					}
				}

				cellOrigin.Y = -diffY;
			}

			topLeftCell = new CellReference(columnIndex, rowIndex);
			this.areaOrigin = value;
		}

		/// <summary>
		/// Negative values throw. After the update, AreaOriginChanged fires even when the value
		/// equals the current one.
		/// </summary>
		public PointF AreaOrigin {
			get { return areaOrigin; }
			set {
				if (value.X < 0 || value.Y < 0)
					throw new ArgumentException(
						"Cannot set a negative AreaOrigin.");

				SetAreaOriginCore(value);

				if (AreaOriginChanged != null)
					AreaOriginChanged(this, EventArgs.Empty);
			}
		}

		public PointF CellOrigin {
			get { return cellOrigin; }
		}

		internal IGridCellInPlaceEditor CurrentEditor {
			get { return currentEditor; }
			set { currentEditor = value; }
		}

		/// <summary>
		/// Called at construction and whenever the core swaps its contents: it sizes the caches to
		/// the current counts, discarding old entries, subscribes to the change events, and resets
		/// scrolling to the first cell. With null contents, topLeftCell becomes Empty.
		/// </summary>
		private void SetGridContents () {
			gridContents = gridCore.GridContents;

			if (gridContents != null) {
				cachedRows =
					new CachedRow [gridContents.RowCount];
				cachedColumns =
					new CachedColumn [gridContents.ColumnCount];

				cachedCells =
					new CachedCell [gridContents.ColumnCount][];
				for (int col = 0; col < cachedCells.Length; col++)
					cachedCells[col] =
						new CachedCell [gridContents.RowCount];

				topLeftCell = new CellReference(0, 0);

				gridContents.ColumnWidthsChanged +=
					new ColumnRangeEventHandler(
					gridContents_ColumnWidthsChanged);

				gridContents.ColumnHeadersChanged +=
					new ColumnRangeEventHandler(
					gridContents_ColumnHeadersChanged);

				gridContents.ColumnHeaderTextsChanged +=
					new ColumnRangeEventHandler(
					gridContents_ColumnHeaderTextsChanged);

				gridContents.CellsChanged +=
					new CellRangeEventHandler(gridContents_CellsChanged);

				gridContents.CellValuesChanged +=
					new CellRangeEventHandler(gridContents_CellValuesChanged);

				gridContents.GridPropertyChanged +=
					new GridPropertyEventHandler(gridContents_GridPropertyChanged);
			}
			else
				topLeftCell = CellReference.Empty;

			this.areaOrigin = new PointF(0, 0);
			this.cellOrigin = new PointF(0, 0);
		}

		/// <summary>
		/// Builds a CellAppearance from an element's settings: font and border widths are converted
		/// from points with the scale, a Transparent back colour gives a null back brush so no fill
		/// is drawn, and text is trimmed with an ellipsis.
		/// </summary>
		private void InitCachedElement (IGridElement gridElement, CachedElement cachedElement) {
			IGridFontInfo	gridFont = gridElement.Font;
			FontStyle		fontStyle = FontStyle.Regular;

				if (gridFont.Bold)
					fontStyle |= FontStyle.Bold;

				if (gridFont.Italic)
					fontStyle |= FontStyle.Italic;

			HybridFont font = FontCache.GetFont(
				gridFont.Family, scale.Convert(gridFont.Size, GraphicsUnit.Point), fontStyle, GraphicsUnit.World);

			HybridBrush backBrush = null;
			if (gridElement.BackColor != Color.Transparent)
				backBrush = BrushCache.GetBrush(gridElement.BackColor);

			HybridBrush foreBrush = BrushCache.GetBrush(gridElement.ForeColor);

			StringFormat stringFormat;
			stringFormat = new StringFormat(StringFormat.GenericDefault);

			// Clearing NoWrap allows wrapping inside the cell; setting it keeps text on one line.
			if (gridElement.WordWrap)
				stringFormat.FormatFlags &= ~StringFormatFlags.NoWrap;
			else
				stringFormat.FormatFlags |= StringFormatFlags.NoWrap;

			stringFormat.Trimming = StringTrimming.EllipsisCharacter;

			// ContentAlignment names vertical then horizontal; these map to LineAlignment
			// (vertical) and Alignment (horizontal). Any value outside these nine cases throws.
			switch (gridElement.Alignment) {
				case ContentAlignment.TopLeft :
					stringFormat.LineAlignment = StringAlignment.Near;
					stringFormat.Alignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopCenter :
					stringFormat.LineAlignment = StringAlignment.Near;
					stringFormat.Alignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopRight :
					stringFormat.LineAlignment = StringAlignment.Near;
					stringFormat.Alignment = StringAlignment.Far;
					break;
				case ContentAlignment.MiddleLeft :
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.Alignment = StringAlignment.Near;
					break;
				case ContentAlignment.MiddleRight :
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.Alignment = StringAlignment.Far;
					break;
				case ContentAlignment.MiddleCenter :
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.Alignment = StringAlignment.Center;
					break;
				case ContentAlignment.BottomLeft :
					stringFormat.LineAlignment = StringAlignment.Far;
					stringFormat.Alignment = StringAlignment.Near;
					break;
				case ContentAlignment.BottomCenter :
					stringFormat.LineAlignment = StringAlignment.Far;
					stringFormat.Alignment = StringAlignment.Center;
					break;
				case ContentAlignment.BottomRight :
					stringFormat.LineAlignment = StringAlignment.Far;
					stringFormat.Alignment = StringAlignment.Far;
					break;
				default :
					throw new InvalidOperationException(
						"Invalid ContentAlignment recevied from IGridElement: " + gridElement.Alignment);
			}

			ICellBorders	borders = gridElement.Borders;

			ICellBorder		border;
			border = borders[CellBorderSide.Left];
			HybridPen		leftBorderPen = penCache.GetPen(border.Color, scale.Convert(border.Width, GraphicsUnit.Point));

			border = borders[CellBorderSide.Top];
			HybridPen		topBorderPen = penCache.GetPen(border.Color, scale.Convert(border.Width, GraphicsUnit.Point));

			border = borders[CellBorderSide.Right];
			HybridPen		rightBorderPen = penCache.GetPen(border.Color, scale.Convert(border.Width, GraphicsUnit.Point));

			border = borders[CellBorderSide.Bottom];
			HybridPen		bottomBorderPen = penCache.GetPen(border.Color, scale.Convert(border.Width, GraphicsUnit.Point));

			// The core's CultureInfo is stored with the appearance, fixed at the time the element
			// is cached.
			cachedElement.appearance = new CellAppearance(
				font, backBrush, foreBrush,
				leftBorderPen, topBorderPen, rightBorderPen, bottomBorderPen,
				stringFormat, gridCore.CultureInfo);
		}

		/// <summary>
		/// Returns the cell's cache entry, creating it and its appearance on first use. When the
		/// column or row index falls past the cached arrays, they are passed to
		/// MemUtilities.realloc with the contents' current counts, and new column slots get row
		/// arrays of RowCount entries.
		/// </summary>
		private CachedCell GetCachedCell (int column, int row) {
			if (column >= cachedCells.Length) {
				int		oldLength = cachedCells.Length;
				cachedCells = (CachedCell [][])
					MemUtilities.realloc(cachedCells, gridContents.ColumnCount);

				for (int col = oldLength; col < cachedCells.Length; col++)
					cachedCells[col] =
						new CachedCell [gridContents.RowCount];
			}

			CachedCell[]		cachedColumn = cachedCells[column];
			if (row >= cachedColumn.Length) {
				cachedColumn = (CachedCell[]) MemUtilities.realloc(cachedColumn, gridContents.RowCount);
				cachedCells[column] = cachedColumn;
			}

			CachedCell	cachedCell = cachedColumn[row];
			if (cachedCell == null) {
				IGridCell		gridCell = gridContents.Cells[column, row];
				cachedCell = new CachedCell (gridCell);
				InitCachedElement(gridCell, cachedCell);

				cachedCells[column][row] = cachedCell;
			}

			return cachedCell;
		}

		/// <summary>
		/// Returns the row's cache entry, creating it on first use. The header appearance is built
		/// only when wantHeader is true, so scrolling and hit tests (which pass false) never create
		/// header fonts and pens.
		/// </summary>
		private CachedRow GetCachedRow (int row, bool wantHeader) {
			if (row >= cachedRows.Length)
				cachedRows = (CachedRow[]) MemUtilities.realloc(cachedRows, gridContents.RowCount);

			CachedRow	cachedRow = cachedRows[row];
			if (cachedRow == null) {
				IGridRow	gridRow = gridContents.Rows[row];
				cachedRow = new CachedRow (gridRow);
				cachedRow.rowHeight = gridRow.Height;
				// Header text is computed once, with the current top-left row index as its
				// argument, and kept until the entry is discarded.
				cachedRow.text = gridRow.GetRowHeaderText(topLeftCell.Row);
				cachedRows[row] = cachedRow;
			}

			if (wantHeader && cachedRow.header == null) {
				cachedRow.header = new CachedHeader ();
				IGridHeader		gridHeader = cachedRow.gridRow.Header;

				InitCachedElement(gridHeader, cachedRow.header);
				cachedRow.header.headerType = gridHeader.HeaderType;
			}

			return cachedRow;
		}

		/// <summary>
		/// Column counterpart of GetCachedRow, with the same lazy creation and on-demand header;
		/// the header text receives the current top-left column index.
		/// </summary>
		private CachedColumn GetCachedColumn (int column, bool wantHeader) {
			if (column >= cachedColumns.Length)
				cachedColumns = (CachedColumn[]) MemUtilities.realloc(cachedColumns, gridContents.ColumnCount);

			CachedColumn	cachedColumn = cachedColumns[column];
			if (cachedColumn == null) {
				IGridColumn		gridColumn = gridContents.Columns[column];
				cachedColumn = new CachedColumn (gridColumn);
				cachedColumn.columnWidth = gridColumn.Width;
				cachedColumn.text =
					gridColumn.GetColumnHeaderText(topLeftCell.Column);
				cachedColumns[column] = cachedColumn;
			}

			if (wantHeader && cachedColumn.header == null) {
				cachedColumn.header = new CachedHeader ();
				IGridHeader		gridHeader = cachedColumn.gridColumn.Header;

				InitCachedElement(gridHeader, cachedColumn.header);
				cachedColumn.header.headerType = gridHeader.HeaderType;
			}

			return cachedColumn;
		}

		/// <summary>
		/// The in-place editor is handed the appearance and selection brushes but not the bounds;
		/// every other cell is drawn by its own Viewer with the computed bounds.
		/// </summary>
		private void DrawCell (HybridGraphics g, RectangleF cellBounds, int column, int row,
				HybridBrush selectionBrush, HybridBrush selectionTextBrush) {
			CachedCell		cachedCell = GetCachedCell(column, row);
			IGridCell		gridCell = cachedCell.gridCell;

			if (currentEditor != null &&
				currentEditor.Cell.ColumnIndex == column &&
				currentEditor.Cell.RowIndex == row) {
				currentEditor.Draw(g,	cachedCell.appearance,
					selectionBrush, selectionTextBrush);

				return;
			}

			gridCell.Viewer.Draw(g, gridCell, cellBounds, cachedCell.appearance,
				selectionBrush, selectionTextBrush);
		}

		/// <summary>
		/// Paints only when the scale is pixel-based; otherwise nothing is drawn. Bounds are
		/// rounded up to whole pixels for the GDI calls. Button headers get a raised 3D border;
		/// List headers use the theme when one is active, or else a control-coloured fill and a
		/// raised border with the text inset by twice the 3D border size. Other header types get
		/// text only.
		/// </summary>
		private void DrawHeader (HybridGraphics g, RectangleF headerBounds,
				CachedHeader header, UIElementState state, RichTextString text) {
			if (scale.IsPixel) {

			Rectangle	rect = Rectangle.FromLTRB(
				(int) Math.Ceiling(headerBounds.X),
				(int) Math.Ceiling(headerBounds.Y),
				(int) Math.Ceiling(headerBounds.Right),
				(int) Math.Ceiling(headerBounds.Bottom));
			CellAppearance	appearance = header.appearance;
			Rectangle	textRect = rect;
			Graphics	gdi = g.Graphics;

			switch (header.headerType) {
				case GridHeaderType.Button :
					ControlPaint.DrawBorder3D(gdi, rect, Border3DStyle.RaisedOuter);
					break;
				case GridHeaderType.List :
					if (ThemePaint.IsApplicationThemed) {
						textRect = ThemePaint.DrawHeader(
							g, rect, state, appearance.BackBrush);
					}
					else {
						g.FillRectangle(controlBrush, rect);

						ControlPaint.DrawBorder3D(gdi, rect, Border3DStyle.Raised);
						Size border3dSize = SystemInformation.Border3DSize;
						textRect.Inflate(-border3dSize.Width * 2,
							-border3dSize.Height * 2);
					}
					break;
			}

			if (!text.IsEmpty)
				g.DrawString(text.PlainText, appearance.Font, appearance.ForeBrush,
					textRect, appearance.StringFormat);

			}
		}

		/// <summary>
		/// Stacks row headers downward from the top-left row, each RowHeaderWidth wide and as tall
		/// as its cached row, painting only those that meet the clipping rectangle.
		/// </summary>
		private void DrawRowHeaders (HybridGraphics g, PointF origin, RectangleF clippingRectangle) {
			RectangleF		bounds = new RectangleF (
				origin, new SizeF(gridContents.RowHeaderWidth, 0));
			for (int row = topLeftCell.Row; row < gridContents.RowCount; row++) {
				CachedRow	cachedRow = GetCachedRow(row, true);
				bounds.Height = cachedRow.rowHeight;

				if (clippingRectangle.IntersectsWith(bounds)) {
					UIElementState	rowState = gridCore.GetRowHeaderState(row);
					DrawHeader(g, bounds, cachedRow.header, rowState, cachedRow.text);
				}

				bounds.Y += bounds.Height;
			}
		}

		/// <summary>
		/// Places column headers left to right from the top-left column, then fills the strip from
		/// the last header to the layout's right edge so the space past the last column still looks
		/// like a header row.
		/// </summary>
		private void DrawColumnHeaders (HybridGraphics g, PointF origin, RectangleF clippingRectangle) {
			RectangleF		bounds = new RectangleF (
				origin, new SizeF(0, gridContents.ColumnHeaderHeight));
			for (int col = topLeftCell.Column; col < gridContents.ColumnCount; col++) {
				CachedColumn	cachedColumn = GetCachedColumn(col, true);
				bounds.Width = cachedColumn.columnWidth;

				if (clippingRectangle.IntersectsWith(bounds)) {
					UIElementState	colState = gridCore.GetColumnHeaderState(col);
					DrawHeader(g, bounds, cachedColumn.header, colState, cachedColumn.text);
				}

				bounds.X += bounds.Width;
			}

			bounds.Width = layoutRectangle.Right - bounds.X;
			Rectangle rect = Rectangle.FromLTRB(
				(int) Math.Ceiling(bounds.X),
				(int) Math.Ceiling(bounds.Y),
				(int) Math.Ceiling(bounds.Right),
				(int) Math.Ceiling(bounds.Bottom));

			if (ThemePaint.IsApplicationThemed) {
				ThemePaint.DrawHeaderFiller(g, rect, null);
			}
			else {
				g.FillRectangle(controlBrush, rect);
			}
		}

		/// <summary>
		/// Paints row by row from the top-left cell. In a row, the loop stops once a cell starts
		/// right of the clip; rows stop once the next row starts below the clip. Sizes come
		/// straight from the contents rather than the cache. Selected and Focused cells get the
		/// selection brushes, read from the core as a GridEditorCore.
		/// </summary>
		private PointF DrawCells (HybridGraphics g, PointF origin, RectangleF clippingRectangle) {
			RectangleF		bounds = new RectangleF (
				origin, new SizeF(0, 0));
			for (int row = topLeftCell.Row; row < gridContents.RowCount; row++) {
				IGridRow		gridRow = gridContents.Rows[row];
				bounds.Height = gridRow.Height;

				for (int col = topLeftCell.Column; col <gridContents.ColumnCount; col++) {
					HybridBrush		selectionBrush = null;
					HybridBrush		selectionTextBrush = null;

					IGridColumn		gridColumn = gridContents.Columns[col];

					bounds.Width = gridColumn.Width;

					if (clippingRectangle.IntersectsWith(bounds)) {
						CellState		cellState = gridCore.GetCellState(col, row);

						if (cellState == CellState.Selected ||
							cellState == CellState.Focused) {
							selectionBrush = ((GridEditorCore) gridCore).selectionBrush;
							selectionTextBrush = ((GridEditorCore) gridCore).selectionTextBrush;
						}

						DrawCell(g, bounds, col, row, selectionBrush, selectionTextBrush);
					}
					else if (bounds.Left > clippingRectangle.Right)
						break;

					bounds.X += bounds.Width;
				}

				bounds.Y += bounds.Height;

				if (bounds.Y > clippingRectangle.Bottom)
					break;

				bounds.X = origin.X;
			}

			return bounds.Location;
		}

		/// <summary>
		/// Cells are painted before the headers. Because cellOrigin is zero or negative, a partly
		/// scrolled first row or column starts inside the header strips, and painting the headers
		/// afterwards covers that part. Row headers move only with cellOrigin.Y and column headers
		/// only with cellOrigin.X.
		/// </summary>
		public void Draw (HybridGraphics g, RectangleF clippingRectangle) {
			PointF		cellsOrigin = new PointF(layoutRectangle.X, layoutRectangle.Y);
			cellsOrigin.X += cellOrigin.X;
			cellsOrigin.Y += cellOrigin.Y;

			if (gridCore.ShowRowHeader)
				cellsOrigin.X += gridContents.RowHeaderWidth;

			if (gridCore.ShowColumnHeader)
				cellsOrigin.Y += gridContents.ColumnHeaderHeight;

			DrawCells(g, cellsOrigin, clippingRectangle);

			if (gridCore.ShowRowHeader) {
				PointF		rowHeadersOrigin = new PointF(layoutRectangle.X, layoutRectangle.Y);
				rowHeadersOrigin.Y += cellOrigin.Y;

				if (gridCore.ShowColumnHeader)
					rowHeadersOrigin.Y += gridContents.ColumnHeaderHeight;

				DrawRowHeaders(g, rowHeadersOrigin, clippingRectangle);
			}

			if (this.gridCore.ShowColumnHeader) {
				PointF		columnHeadersOrigin = new PointF(layoutRectangle.X, layoutRectangle.Y);
				columnHeadersOrigin.X += cellOrigin.X;

				if (gridCore.ShowRowHeader)
					columnHeadersOrigin.X += gridContents.RowHeaderWidth;

				DrawColumnHeaders(g, columnHeadersOrigin, clippingRectangle);
			}
		}

		/// <summary>
		/// Returns the index of the column header under the point, or -1 when headers are hidden,
		/// the point is outside the header strip, or it lies past the last column. The walk starts
		/// at cellOrigin.X so a partly scrolled first column is matched correctly.
		/// </summary>
		public int GetColumnHeaderAt (PointF location) {
			if (!gridCore.ShowColumnHeader)
				return -1;

			float y = location.Y - layoutRectangle.Y;

			if (y < 0 || y >= gridContents.ColumnHeaderHeight)
				return -1;

			float x = location.X - layoutRectangle.X;
			float cellsLeft = 0;
			if (gridCore.ShowRowHeader)
				cellsLeft += gridContents.RowHeaderWidth;

			if (x < cellsLeft || x >= layoutRectangle.Right)
				return -1;

			cellsLeft += this.cellOrigin.X;
			for (int col = topLeftCell.Column; col < gridContents.ColumnCount; col++) {
				CachedColumn	cachedColumn = GetCachedColumn(col, false);
				float columnRight = cellsLeft + cachedColumn.columnWidth;

				if (x < columnRight) {
					return col;
				}

				cellsLeft = columnRight;
			}

			return -1;
		}

		/// <summary>
		/// Row counterpart of GetColumnHeaderAt: -1 outside the row header strip, above the cells
		/// area, or below the last row.
		/// </summary>
		public int GetRowHeaderAt (PointF location) {
			if (!gridCore.ShowRowHeader)
				return -1;

			float x = location.X - layoutRectangle.X;

			if (x < 0 || x >= gridContents.RowHeaderWidth)
				return -1;

			float y = location.Y - layoutRectangle.Y;
			float cellsTop = 0;

			if (gridCore.ShowColumnHeader)
				cellsTop += gridContents.ColumnHeaderHeight;

			if (y < cellsTop || y >= layoutRectangle.Bottom)
				return -1;

			cellsTop += this.cellOrigin.Y;
			for (int row = topLeftCell.Row; row < gridContents.RowCount; row++) {
				CachedRow	cachedRow = GetCachedRow(row, false);
				float rowBottom = cellsTop + cachedRow.rowHeight;

				if (y < rowBottom)
					return row;

				cellsTop = rowBottom;
			}

			return -1;
		}

		/// <summary>
		/// Returns the cell under the point, or CellReference.Empty over the headers, outside the
		/// layout or past the last column or row. Example: no headers, cellOrigin.X -10, top-left
		/// column 2, widths 40 and 50, x 35: column 2 ends at 30 and column 3 at 80, so the column
		/// is 3.
		/// </summary>
		public CellReference GetCellAt (PointF location) {
			int		row = -1;
			int		column = -1;

			float		cellsLeft = 0;
			if (gridCore.ShowRowHeader)
				cellsLeft += gridContents.RowHeaderWidth;

			float x = location.X - layoutRectangle.X;

			// If we're within the layout rectangle, but to the left of the
			// cells area.
			if (x < cellsLeft || x >= layoutRectangle.Width)
				return CellReference.Empty;

			cellsLeft += cellOrigin.X;
			float cellsTop = 0;

			if (gridCore.ShowColumnHeader)
				cellsTop += gridContents.ColumnHeaderHeight;

			float y = location.Y - layoutRectangle.Y;

			// If we're within the layout rectangle, but above the cells area.
			if (y < cellsTop || y >= layoutRectangle.Height)
				return CellReference.Empty;

			cellsTop += cellOrigin.Y;

			for (int col = topLeftCell.Column; col < gridContents.ColumnCount; col++) {
				CachedColumn		cachedColumn = GetCachedColumn(col, false);
				float	columnRight = cellsLeft + cachedColumn.columnWidth;
				if (x < columnRight) {
					column = col;
					break;
				}

				cellsLeft = columnRight;
			}

			// If we're to the right of the grid.
			if (column < 0)
				return CellReference.Empty;

			for (int r = topLeftCell.Row; r < gridContents.RowCount; r++) {
				CachedRow	cachedRow = GetCachedRow(r, false);
				float rowBottom = cellsTop + cachedRow.rowHeight;
				if (y < rowBottom) {
					row = r;
					break;
				}

				cellsTop = rowBottom;
			}

			// If we're below the bottom of the grid.
			if (row < 0)
				return CellReference.Empty;

			return new CellReference(column, row);
		}

		/// <summary>
		/// Throws for negative indexes and for indexes past the counts unless the contents expand
		/// in that direction. Returns Empty for cells before the top-left cell or starting past the
		/// layout's right or bottom edge. Each loop adds the previous size before taking the next,
		/// so the first step adds the initial zero. Example: widths 40 and 50 from the top-left
		/// column give column+1 an X 40 past the cells origin.
		/// </summary>
		public RectangleF GetCellBounds (int column, int row) {
			if (column < 0 || !gridContents.ExpandHorizontally &&
				column >= gridContents.ColumnCount)
				throw new ArgumentOutOfRangeException("column");

			if (row < 0 || !gridContents.ExpandVertically &&
				row >= gridContents.RowCount)
				throw new ArgumentOutOfRangeException("row");

			if (column < topLeftCell.Column ||
				row < topLeftCell.Row)
				return RectangleF.Empty;

			RectangleF		bounds = new RectangleF (
				layoutRectangle.Location, new SizeF(0, 0));

			bounds.X += cellOrigin.X;
			bounds.Y += cellOrigin.Y;

			if (gridCore.ShowRowHeader)
				bounds.X += gridContents.RowHeaderWidth;

			if (gridCore.ShowColumnHeader)
				bounds.Y += gridContents.ColumnHeaderHeight;

			for (int col = topLeftCell.Column; col <= column; col++) {
				CachedColumn		cachedColumn = GetCachedColumn(col, false);

				bounds.X += bounds.Width;
				bounds.Width = cachedColumn.columnWidth;

				if (bounds.X > layoutRectangle.Right)
					return RectangleF.Empty;
			}

			for (int r = topLeftCell.Row; r <= row; r++) {
				CachedRow			cachedRow = GetCachedRow(r, false);

				bounds.Y += bounds.Height;
				bounds.Height = cachedRow.rowHeight;


				if (bounds.Y > layoutRectangle.Bottom)
					return RectangleF.Empty;
			}

			return bounds;
		}

		/// <summary>
		/// The layout rectangle with the visible header strips cut off its left and top.
		/// </summary>
		public RectangleF GetCellsBounds () {
			PointF		origin = layoutRectangle.Location;

			if (gridCore.ShowRowHeader)
				origin.X += gridContents.RowHeaderWidth;

			if (gridCore.ShowColumnHeader)
				origin.Y += gridContents.ColumnHeaderHeight;

			return RectangleF.FromLTRB(origin.X, origin.Y,
				layoutRectangle.Right, layoutRectangle.Bottom);
		}

		/// <summary>
		/// Same walk as GetCellBounds, but only horizontal: the header sits at the layout's top
		/// edge with ColumnHeaderHeight. Empty when headers are hidden or the column is left of the
		/// top-left one.
		/// </summary>
		public RectangleF GetColumnHeaderBounds (int column) {
			if (column < 0 || !gridContents.ExpandHorizontally &&
				column >= gridContents.ColumnCount)
				throw new ArgumentOutOfRangeException("column");

			if (column < topLeftCell.Column || !gridCore.ShowColumnHeader)
				return RectangleF.Empty;

			RectangleF		bounds = new RectangleF (
				layoutRectangle.Location, new SizeF(0, gridContents.ColumnHeaderHeight));

			bounds.X += cellOrigin.X;

			if (gridCore.ShowRowHeader)
				bounds.X += gridContents.RowHeaderWidth;

			for (int col = topLeftCell.Column; col <= column; col++) {
				CachedColumn		cachedColumn = GetCachedColumn(col, false);

				bounds.X += bounds.Width;
				bounds.Width = cachedColumn.columnWidth;

				if (bounds.X > layoutRectangle.Right)
					return RectangleF.Empty;
			}

			return bounds;
		}

		/// <summary>
		/// Vertical counterpart of GetColumnHeaderBounds, RowHeaderWidth wide at the layout's left
		/// edge.
		/// </summary>
		public RectangleF GetRowHeaderBounds (int row) {
			if (row < 0 || !gridContents.ExpandVertically &&
				row >= gridContents.RowCount)
				throw new ArgumentOutOfRangeException("row");

			if (row < topLeftCell.Row || !gridCore.ShowRowHeader)
				return RectangleF.Empty;

			RectangleF		bounds = new RectangleF (
				layoutRectangle.Location, new SizeF(gridContents.RowHeaderWidth, 0f));

			bounds.Y += cellOrigin.Y;

			if (gridCore.ShowColumnHeader)
				bounds.Y += gridContents.ColumnHeaderHeight;

			for (int r = topLeftCell.Row; r <= row; r++) {
				CachedRow			cachedRow = GetCachedRow(r, false);

				bounds.Y += bounds.Height;
				bounds.Height = cachedRow.rowHeight;

				if (bounds.Y > layoutRectangle.Bottom)
					return RectangleF.Empty;
			}

			return bounds;
		}

		/// <summary>
		/// Total scrollable size: areaOrigin plus cellOrigin stands for everything before the
		/// top-left cell, to which the sizes of all following columns and rows are added. Example:
		/// areaOrigin.X 100, cellOrigin.X -10, later widths 40, 50, 60 give 240. Sizes inside the
		/// visible extent come from the cache; those beyond come straight from the contents, so
		/// they create no cache entries.
		/// </summary>
		public SizeF GetCellsSize (bool allowEstimate) {
			float		totalWidth = areaOrigin.X + cellOrigin.X;
			float		maxWidth = areaOrigin.X + layoutRectangle.Width;

			if (gridCore.ShowRowHeader)
				maxWidth -= gridContents.RowHeaderWidth;

			for (int i = topLeftCell.Column; i < gridContents.ColumnCount; i++) {
				if (totalWidth < maxWidth) {
					CachedColumn	cachedColumn = GetCachedColumn(i, false);
					totalWidth += cachedColumn.columnWidth;
				}
				else {
					IGridColumn		column = gridContents.Columns[i];
					totalWidth += column.Width;
				}
			}

			float	totalHeight = areaOrigin.Y + cellOrigin.Y;
			float	maxHeight = areaOrigin.Y + layoutRectangle.Height;

			if (gridCore.ShowColumnHeader)
				maxHeight -= gridContents.ColumnHeaderHeight;

			for (int j = topLeftCell.Row; j < gridContents.RowCount; j++) {
				if (totalHeight < maxHeight) {
					CachedRow		cachedRow = GetCachedRow(j, false);
					totalHeight += cachedRow.rowHeight;
				}
				else {
					IGridRow		row = gridContents.Rows[j];
					totalHeight += row.Height;
				}
			}

			return new SizeF(totalWidth, totalHeight);
		}

		protected virtual void OnCellsSizeChanged (EventArgs e) {
			if (CellsSizeChanged != null)
				CellsSizeChanged(this, e);
		}
		#region IDisposable Members

		/// <summary>
		/// Releases nothing; the pen cache and cached appearances are left as they are.
		/// </summary>
		public void Dispose() {
		}

		#endregion

		#region Grid Contents Members

		/// <summary>
		/// New contents replace all caches and reset scrolling through SetGridContents.
		/// </summary>
		private void gridCore_GridContentsChanged (object sender, EventArgs e) {
			SetGridContents();
		}

		/// <summary>
		/// Requests a repaint from the x position where startColumn begins to the right of the
		/// area, covering the header strip, the cells or both. It returns early without a screen
		/// interface, or when only headers changed and they are hidden.
		/// </summary>
		private void InvalidateColumns (int startColumn, int columnCount, bool invalidateHeaders, bool invalidateCells) {
			if (!invalidateCells && !gridCore.ShowColumnHeader)
				return;

			if (this.screenInterface == null)
				return;

			float		x = cellOrigin.X;

			for (int col = topLeftCell.Column; col < startColumn &&
				x < layoutRectangle.Right; col++) {
				CachedColumn	cachedColumn = GetCachedColumn(col, false);
				x += cachedColumn.columnWidth;
			}

			RectangleF		invalidateBounds = layoutRectangle;

			// When headers need no repaint, the header height is passed to RectangleUtil.SetTop so
			// the header strip is left out.
			if (!invalidateHeaders && gridCore.ShowColumnHeader)
				RectangleUtil.SetTop(ref invalidateBounds,
					gridContents.ColumnHeaderHeight);

			if (!invalidateCells)
				invalidateBounds.Height = gridContents.ColumnHeaderHeight;

			if (x > layoutRectangle.X)
				invalidateBounds.X = x;

			screenInterface.Invalidate(invalidateBounds);
		}

		/// <summary>
		/// A ColumnCount of -1 means every cached column from StartColumn on; otherwise the range
		/// is capped at the cached length. Example: 10 cached columns, start 3, count -1 refreshes
		/// columns 3 to 9. Widths are copied again, then the area is repainted and CellsSizeChanged
		/// raised.
		/// </summary>
		private void gridContents_ColumnWidthsChanged (object sender, ColumnRangeEventArgs e) {
			int		columnCount = cachedColumns.Length - e.StartColumn;

			if (e.ColumnCount != -1 && e.ColumnCount < columnCount)
				columnCount = e.ColumnCount;

			for (int i = 0; i < columnCount; i++) {
				int		col = i + e.StartColumn;
				CachedColumn	cachedColumn = GetCachedColumn(col, false);
				cachedColumn.columnWidth = cachedColumn.gridColumn.Width;
			}

			InvalidateColumns(e.StartColumn, e.ColumnCount, true, true);
			OnCellsSizeChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Dropping the header makes the next header draw rebuild its appearance and type through
		/// GetCachedColumn.
		/// </summary>
		private void gridContents_ColumnHeadersChanged (object sender, ColumnRangeEventArgs e) {
			int		columnCount = cachedColumns.Length - e.StartColumn;

			if (e.ColumnCount != -1 && e.ColumnCount < columnCount)
				columnCount = e.ColumnCount;

			for (int i = 0; i < columnCount; i++) {
				int		col = i + e.StartColumn;
				CachedColumn	cachedColumn = GetCachedColumn(col, false);
				cachedColumn.header = null;
			}

			InvalidateColumns(e.StartColumn, e.ColumnCount, true, false);
		}

		/// <summary>
		/// Recomputes the text with the current top-left column; only the header strip is
		/// repainted, and sizes stay as they are.
		/// </summary>
		private void gridContents_ColumnHeaderTextsChanged (object sender, ColumnRangeEventArgs e) {
			int		columnCount = cachedColumns.Length - e.StartColumn;

			if (e.ColumnCount != -1 && e.ColumnCount < columnCount)
				columnCount = e.ColumnCount;

			for (int i = 0; i < columnCount; i++) {
				int		col = i + e.StartColumn;
				CachedColumn	cachedColumn = GetCachedColumn(col, false);
				cachedColumn.text = cachedColumn.gridColumn.GetColumnHeaderText(topLeftCell.Column);
			}

			InvalidateColumns(e.StartColumn, e.ColumnCount, true, false);
		}

		private void gridContents_CellsChanged (object sender, CellRangeEventArgs e) {
			// Any change to cells repaints the whole area, and the cached cells are rebuilt on
			// their next use.
			for (int col = 0; col < cachedCells.Length; col++)
				cachedCells[col] =
					new CachedCell [gridContents.RowCount];

			if (screenInterface != null)
				screenInterface.Invalidate();
		}


		/// <summary>
		/// Cached cells hold the cell object and its appearance rather than the values, so a full
		/// repaint is all that is needed.
		/// </summary>
		private void gridContents_CellValuesChanged (object sender, CellRangeEventArgs e) {
			if (screenInterface != null)
				screenInterface.Invalidate();
		}

		/// <summary>
		/// Count changes only raise CellsSizeChanged; the caches grow on demand the next time a Get
		/// method reaches past their end. Other properties are ignored here.
		/// </summary>
		private void gridContents_GridPropertyChanged(object sender, GridPropertyEventArgs e) {
			switch (e.Property) {
				case GridContentsProperty.RowCount :
					OnCellsSizeChanged(EventArgs.Empty);
					break;
				case GridContentsProperty.ColumnCount :
					OnCellsSizeChanged(EventArgs.Empty);
					break;
			}
		}

		#endregion

	}
}
