/*
 * Immutable event payload naming a run of grid rows by first index and count.
 */
namespace GaltaVan.UI.Grid
{
	public sealed class RowRangeEventArgs
	{
		private int startRow;
		private int rowCount;

		public RowRangeEventArgs( int startRow, int rowCount )
		{
			this.startRow = startRow;
			this.rowCount = rowCount;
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
