/*
 * Listener for matrix changes: overall size, a block of data cells, and ranges of row or column
 * headers, each given as a start index and a count.
 */
namespace GaltaVan.UI
{
	public interface IMatrixListener : GaltaVan.Util.IEventListener
	{
		void sizeChanged();
		void dataChanged(int startRow, int startColumn, int nRows, int nColumns);
		void rowHeaderChanged(int startRow, int nRows);
		void columnHeaderChanged(int startColumn, int nColumns);
	}
}
