using System;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Drawing;
using GaltaVan.Util;

namespace GaltaVan.UI.Grid
{
	/// <summary>
	/// Special version of <see cref="IGridCellEditor"/> that supports in-place-editing.
	/// </summary>
	public interface IGridCellInPlaceEditor : IGridCellEditor
	{
		/// <summary>
		/// Gets or sets whether the in-place-editor is active, i.e. becomes visible and
		/// starts to receive mouse/keyboard events.
		/// </summary>
		bool Active { get; set; }

		/// <summary>
		/// Gets or sets the cell position.
		/// </summary>
		RectangleF Bounds { get; set; }

    /// <summary>
    /// Screen conversion service the in-place editor uses while active; set it before activating
    /// the editor.
    /// </summary>
    IScreenInterface2 ScreenInterface { get; set; } 

		/// <summary>
		/// Should be called on when grid is receiving a MouseMove message, but does not have focus.
		/// </summary>
    void OnMouseMove(FloatMouseEventArgs e);

    /// <summary>
    /// Mouse events are forwarded by the grid while the editor is active; coordinates are floating
    /// point, in the same space as Bounds.
    /// </summary>
    void OnMouseDown(FloatMouseEventArgs e); 
    void OnMouseUp(FloatMouseEventArgs e);
    void OnMouseEnter(EventArgs e);
    void OnMouseLeave(EventArgs e);
    void OnMouseWheel(FloatMouseEventArgs e);

    /// <summary>
    /// Keyboard events are forwarded by the grid to the active editor in the usual Windows Forms
    /// order of KeyDown, KeyPress and KeyUp.
    /// </summary>
    void OnKeyPress(KeyPressEventArgs e);
    void OnKeyDown(KeyEventArgs e);
    void OnKeyUp(KeyEventArgs e);

    /// <summary>
    /// Draws the cell contents.
    /// </summary>
    /// <param name="g">The <see cref="HybridGraphics"/> to draw with.</param>
    void Draw(HybridGraphics g, CellAppearance cellAppearance, HybridBrush selectionBrush, HybridBrush selectionTextBrush); 
	}

	/// <summary>
	/// Common interface for viewing (drawing) grid cells.
	/// </summary>
	public interface IGridCellViewer
	{
    /// <summary>
    /// Draws the cell contents.
    /// </summary>
    /// <param name="g">The <see cref="HybridGraphics"/> to draw with.</param>
    /// <param name="cell">The cell holding the cell value to draw</param>
    /// <param name="rect">The cell bounds.</param>
    void Draw(HybridGraphics g, IGridCell cell, RectangleF rect, CellAppearance cellAppearance, HybridBrush selectionBrush, HybridBrush selectionTextBrush);

    /// <summary>
    /// Gets a <see cref="IGridCellEditor"/> that can edit the contents of this cell.
    /// </summary>
    /// <param name="cell">The cell that the editor should edit.</param>
    /// <returns></returns>
    /// <remarks>
    /// This method will only be called when <see cref="GridCellInfo.AllowEdit"/> 
    /// is <c>true</c>.</remarks>
    IGridCellEditor GetCellEditor(IGridCell cell);
	}

	/// <summary>
	/// Interface for a range of grid cells or headers.
	/// </summary>
	public interface IGridRange : IGridElement, System.Collections.ICollection
	{
    /// <summary>
    /// Gets the collection of columns that this range can contain.
    /// </summary>
    IGridColumns Columns { get; }

    /// <summary>
    /// Gets the collection of rows that this range can contain.
    /// </summary>
    IGridRows Rows { get; }

		/// <summary>
    /// Gets whether a cell is contained in this range.
		/// </summary>
		/// <param name="column">A 0-based column index.</param>
		/// <param name="row">A 0-based row index.</param>
		/// <returns>
		/// <c>true</c> if the range contains the specified cell.
		/// </returns>
    bool Contains(int column, int row);

		/// <summary>
    /// Gets whether a cell is contained in this range.
		/// </summary>
    /// <param name="cell">The cell to test for</param>
    /// <returns>
    /// <c>true</c> if the range contains the specified cell.
    /// </returns>
    bool Contains(IGridCell cell);

		/// <summary>
    /// Returns the union of two ranges.
		/// </summary>
    /// <param name="other">Other range.</param>
    /// <returns>The union of the ranges, or <c>null</c> if the ranges
    /// don't intersect.</returns>
    /// <remarks>The returned range may not be the smallest range available, since the
    /// resulting range will always be contiguous, for example the union
    /// of two smaller ranges lying in different corners of the grid would
    /// be the whole grid.</remarks> 
    IGridRange Union(IGridRange other);

		/// <summary>
		/// Gets or sets the (anchor) value of this range.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Gets or sets the cell type of the (anchor) value of this range..
		/// </summary>
		/// <remarks>
		/// The value typically follows the recommendations of 
		/// <see cref="CellTypeRecommender"/>, but like a cell style the property
		/// can be explicitly set to override the recommended style.
		/// </remarks>
		/// <seealso cref="CellTypeRecommender"/>
		CellType CellType { get; set; }

		/// <summary>
		/// Gets or sets the format string of this range..
		/// </summary>
		/// <remarks>
		/// The format string typically follows the recommendations of 
		/// <see cref="CellTypeRecommender"/>, but like a cell style the property
		/// can be explicitly set to override the recommended style.
		/// The format string must be a valid .NET number, date, or time format string, 
		/// since it will be passed to the <see cref="string.Format"/> method.
		/// </remarks>
		/// <seealso cref="CellTypeRecommender"/>
		string FormatString { get; set; }

		/// <summary>
    /// Gets or sets whether the cells in this range can be edited (default is <c>false</c>).
		/// </summary>
		/// <remarks>
    /// Unlike most other properties, the value for this property can never be <c>null</c>,
    /// i.e. if one cell is editable and another is not, a null value cannot be returned
    /// here.</remarks> 
		bool AllowEdit { get; set; }

		/// <summary>
		/// Gets or sets the viewer object that is to be used to draw this cell.
		/// </summary>
		IGridCellViewer Viewer { get; set; }
	}

	/// <summary>
	/// Interface for a grid row or column header.
	/// </summary>
	public interface IGridHeader : IGridElement
	{
		/// <summary>
		/// Tells whether this header belongs to a row or a column.
		/// </summary>
		GridHeaderType HeaderType { get; set; }
	}

	/// <summary>
	/// Interface for a collection of columns in a grid. Provides a strongly typed
	/// version of the <see cref="IList"/> container, and also exposes some extra
	/// properties of the collection. 
	/// </summary>
	public interface IGridColumns : System.Collections.ICollection
	{

		/// <summary>Gets the column with the specified index.</summary>
		/// <param name="column">0-based column index.</param>
		/// <returns></returns>
		IGridColumn this [int column] { get; }
	}

	/// <summary>
	/// Interface for a grid column.
	/// </summary>
	public interface IGridColumn
	{
		/// <summary>
		/// Header of this column; styling set here applies to the header, not to the cells below
		/// it.
		/// </summary>
		IGridHeader Header { get; }

		/// <summary>
		/// Range made of every cell in this column, usable like any other grid range.
		/// </summary>
		IColumnCells Cells { get; }

		/// <summary>
		/// Gets or sets the width of the column.
		/// </summary>
		float Width { get; set; }

		/// <summary>
		/// Gets or sets whether the width of the column can be resized by the user.
		/// </summary>
		bool FixedWidth { get; set; }

		/// <summary>
    /// Gets the value of the (fixed) column header text.
		/// </summary>
    /// <param name="topRow">The topmost row to take information from.</param>
    /// <returns>
    /// The header text for the column, or <c>null</c> if no header text is set.
    /// </returns>
    /// <remarks>
    /// The returned <see cref="RichTextString"/> can only be edited through
    /// the <see cref="SetColumnHeaderText"/>, so to allow read/modify/write cycles,
    /// setting the header text must not have any side effects.
    /// </remarks> 
    RichTextString GetColumnHeaderText(int topRow);

		/// <summary>
    /// Sets the (fixed) column header text.
		/// </summary>
		/// <param name="value">The column header text to set in this grid cell.</param>
    /// <exception cref="GridException">If the property cannot be set on the column, for example because it would result in an empty column.</exception>
    void SetColumnHeaderText(RichTextString value);

		/// <summary>
		/// Returns whether a single column property value can be changed.
		/// </summary>
		/// <param name="property">A column property.</param>
		/// <returns>
		/// <c>true</c> if all column properties have the same values.
		/// </returns>
		bool CanChange(GridColumnProperty property);

		/// <summary>
		/// Clears an explicitly set column property so the column falls back to the grid default.
		/// </summary>
		void ResetProperty(GridColumnProperty property);
	}

	/// <summary>
	/// Interface for a collection of rows in a grid. Provides a strongly typed
	/// version of the <see cref="IList"/> container, and also exposes some extra
	/// properties of the collection. 
	/// </summary>
	public interface IGridRows : System.Collections.ICollection
	{

		/// <summary>Gets the row with the specified index.</summary>
		/// <param name="row">0-based row index.</param>
		/// <returns></returns>
		IGridRow this [int row] { get; }
	}

	/// <summary>
	/// Interface for a grid row.
	/// </summary>
	public interface IGridRow
	{
		/// <summary>
		/// Header of this row; styling set here applies to the header, not to the cells beside it.
		/// </summary>
		IGridHeader Header { get; }

		/// <summary>
		/// Range made of every cell in this row, usable like any other grid range.
		/// </summary>
		IRowCells Cells { get; }

		/// <summary>
		/// Gets or sets the height (in points) of the row.
		/// </summary>
		float Height { get; set; }

		/// <summary>
		/// Gets or sets whether the height of the row can be resized by the user.
		/// </summary>
		bool FixedHeight { get; set; }

		/// <summary>
		/// 0-based position of this row within the grid.
		/// </summary>
		int RowIndex { get; }

		/// <summary>
    /// Gets the value of the (fixed) row header text.
		/// </summary>
    /// <param name="leftColumn">The leftmost column to take information from.</param>
    /// <returns>
    /// The header text for the row, or <c>null</c> if no header text is set.
    /// </returns>
    /// <remarks>
    /// The returned <see cref="RichTextString"/> can only be edited through
    /// the <see cref="SetRowHeaderText"/>, so to allow read/modify/write cycles,
    /// setting the header text must not have any side effects.
    /// </remarks> 
    RichTextString GetRowHeaderText(int leftColumn);
		
		/// <summary>
    /// Sets the (fixed) row header text.
		/// </summary>
		/// <param name="value">The row header text to set in this grid cell.</param>
    /// <exception cref="GridException">If the property cannot be set on the row, for example because it would result in an empty row.</exception>
    void SetRowHeaderText(RichTextString value);

		/// <summary>
		/// Returns whether a single row property value can be changed.
		/// </summary>
		/// <param name="property">A grid property.</param>
		/// <returns>
		/// <c>true</c> if all row properties have the same values.
		/// </returns>
		bool CanChange(GridRowProperty property);

		/// <summary>
		/// Clears an explicitly set row property so the row falls back to the grid default.
		/// </summary>
		void ResetProperty(GridRowProperty property);
	}
	/// <summary>
	/// Interface for a collection of cells in a grid. Provides a strongly typed
	/// version of the <see cref="IList"/> container, and also exposes some extra
	/// properties of the collection. 
	/// </summary>
	public interface IGridCells : IGridRange
	{
		/// <summary>Gets the cell with the specified column and row indexes.</summary>
		/// <param name="column">0-based column index.</param>
		/// <param name="row">0-based row index.</param>
		/// <returns></returns>
		IGridCell this [int column, int row] { get; }
	}

	/// <summary>
	/// Interface for a collection of cells in a grid row. Provides a strongly typed
	/// version of the <see cref="IList"/> container, and also exposes some extra
	/// properties of the collection. 
	/// </summary>
	public interface IRowCells : IGridRange
	{

		/// <summary>Gets the cell with the specified column index.</summary>
		/// <param name="column">0-based column index.</param>
		/// <returns></returns>
		IGridCell this [int column] { get; }
	}


	/// <summary>
	/// Base interface for contents of a grid, independently whether
	/// it is a matrix or a list.
	/// </summary>
	public interface IGridContents
	{
		/// <summary>
		/// BeginUpdate and EndUpdate must be called in pairs, so that changes made between them can
		/// be batched before views refresh; every BeginUpdate needs a matching EndUpdate, even on
		/// failure.
		/// </summary>
		void BeginUpdate();
		void EndUpdate();
		/// <summary>
		/// Lock and Unlock must also be paired; use try/finally so an exception cannot leave the
		/// contents locked.
		/// </summary>
		void Lock();
		void Unlock();

    /// <summary>
    /// Gets the full range that encompasses any cells
    /// contained in this grid.
    /// </summary>
    IGridCells Cells { get; }

    /// <summary>
    /// Gets the collection of column headers and indirectly
    /// individual column cells of this contents.
    /// </summary>
    IGridColumns Columns { get; }

    /// <summary>
    /// Gets the collection of row headers and indirectly
    /// individual row cells of this contents.
    /// </summary>
    IGridRows Rows { get; }

    /// <summary>
    /// Gets or sets the number of columns.
    /// </summary>
    int ColumnCount { get; set; }
		/// <summary>
		/// Number of rows; like ColumnCount it can be set to grow or shrink the grid.
		/// </summary>
		int RowCount { get; set; }
		/// <summary>
		/// Header sizes are floats, in the same units as row heights and column widths.
		/// </summary>
		float RowHeaderWidth { get; set; }
		float ColumnHeaderHeight { get; set; }
		/// <summary>
		/// These flags tell whether the grid may grow on its own in each direction.
		/// </summary>
		bool ExpandHorizontally { get; set; }
		bool ExpandVertically { get; set; }

		/// <summary>
		/// Check this before setting a contents property, since not every property can be changed
		/// on every kind of contents.
		/// </summary>
		bool CanChange(GridContentsProperty property);

		/// <summary>
		/// Used for any cell, row header or column header that has no style of its own.
		/// </summary>
		CellStyle DefaultCellStyle { get; set; }
		HeaderStyle DefaultRowHeaderStyle { get; set; }
		HeaderStyle DefaultColumnHeaderStyle { get; set; }

		/// <summary>
		/// Size given to rows and columns that have no explicit height or width.
		/// </summary>
		float DefaultRowHeight { get; set; }
		float DefaultColumnWidth { get; set; }

		/// <summary>
		/// Column events report the range of columns that changed, so listeners can redraw only
		/// that part.
		/// </summary>
		event ColumnRangeEventHandler ColumnWidthsChanged;
		event ColumnRangeEventHandler ColumnHeadersChanged;
		event ColumnRangeEventHandler ColumnHeaderTextsChanged;
		/// <summary>
		/// Raised with the range of rows whose heights changed.
		/// </summary>
		event RowRangeEventHandler RowHeightsChanged;
		/// <summary>
		/// CellValuesChanged covers value edits; CellsChanged covers other cell changes such as
		/// style.
		/// </summary>
		event CellRangeEventHandler CellValuesChanged;
		event CellRangeEventHandler CellsChanged;

		/// <summary>
		/// Raised when a grid-wide property changes rather than a row, column or cell range.
		/// </summary>
		event GridPropertyEventHandler GridPropertyChanged;
	}

	/// <summary>
	/// Common branch in the inheritance hierarchy for sortable grids.
	/// </summary>
	/// <remarks>
	/// This interface purpose is to reduce the number of methods in the
	/// <see cref="IGridContents"/> class tree, and specifically in the
	/// <see cref="IGridMatrix"/> interface.
	/// </remarks>
  public interface ISortableGridContents : IGridContents
  {
    /// <summary>
    /// Check CanSortColumn before putting a column into the entries passed to SortColumns.
    /// </summary>
    bool CanSortColumn(int column);
    /// <summary>
    /// Entries are given as an array so that several sort keys can be applied in one call, in array
    /// order.
    /// </summary>
    void SortColumns(SortEntry[] columns);
    /// <summary>
    /// GetColumnSort returns the direction currently applied; GetDefaultColumnSort returns the
    /// direction to use when sorting starts.
    /// </summary>
    SortDirection GetColumnSort(int column);
    SortDirection GetDefaultColumnSort(int column);

    /// <summary>
    /// Row sorting mirrors column sorting, with row indexes in place of column indexes.
    /// </summary>
    bool CanSortRow(int row);
    void SortRows(SortEntry[] rows);
    SortDirection GetRowSort(int row);
    SortDirection GetDefaultRowSort(int row);
  }

	/// <summary>
	/// Styling members shared by cells, ranges and headers.
	/// </summary>
	public interface IGridElement
	{
		Color BackColor { get; set; }
		Color ForeColor { get; set; }
		bool WordWrap { get; set; }

		/// <summary>
		/// CanChange tells whether the property may be set; HasProperty tells whether it holds an
		/// explicit value.
		/// </summary>
		bool CanChange(GridElementProperty property);
		bool HasProperty(GridElementProperty property);

		/// <summary>
		/// Removes an explicit value so the element goes back to the inherited or default style.
		/// </summary>
		void ResetProperty(GridElementProperty property);

		/// <summary>
		/// Font and Borders are read-only references; change them through their own members.
		/// </summary>
		IGridFontInfo Font { get; }

		ICellBorders Borders { get; }

		/// <summary>
		/// Text alignment inside the element bounds.
		/// </summary>
		ContentAlignment Alignment { get; set; }
	} 

} //GaltaVan.UI.Grid
