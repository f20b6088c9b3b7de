/*
 * Immutable event payload naming a run of grid columns by first index and count.
 */
namespace GaltaVan.UI.Grid
{
	public sealed class ColumnRangeEventArgs
	{
		private int startColumn;
		private int columnCount;

		public ColumnRangeEventArgs( int startColumn, int columnCount )
		{
			this.startColumn = startColumn;
			this.columnCount = columnCount;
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
	}
}
