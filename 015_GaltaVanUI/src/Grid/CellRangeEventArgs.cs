/*
 * Immutable event payload describing a rectangular block of grid cells by its first column and row
 * and the number of columns and rows it spans.
 */
namespace GaltaVan.UI.Grid
{
	public sealed class CellRangeEventArgs
	{
		private int startColumn;
		private int columnCount;
		private int startRow;
		private int rowCount;
	
		public CellRangeEventArgs( int startColumn, int columnCount, int startRow, int rowCount )
		{
			this.startColumn = startColumn;
			this.columnCount = columnCount;

			this.startRow = startRow;
			this.rowCount = rowCount;
		}

		public int StartColumn
		{
			get
			{
				return startColumn;
			}
		}

		public int ColumnCount
		{
			get
			{
				return columnCount;
			}
		}

		public int StartRow
		{
			get
			{
				return startRow;
			}
		}

		public int RowCount
		{
			get
			{
				return rowCount;
			}
		}
	}
}
