using System.Drawing;
using GaltaVan.UI.Grid;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// Scrolling of the WinForms grid area: rows of 17 and columns of 100 pixels, no headers.
	public class GridAreaTests
	{
		static GridArea NewArea(float width, float height)
		{
			var core = new GridEditorCore { ShowRowHeader = false, ShowColumnHeader = false };
			core.GridContents = new GridContents { ColumnCount = 5, RowCount = 10 };
			return new GridArea(core) { LayoutRectangle = new RectangleF(0, 0, width, height) };
		}

		[Fact]
		public void AdjustLastRowFillsAnExactFitUpToTheLastRow()
		{
			// The height is 3 × 17 = 51, which fits exactly three rows. Scrolled to row 9, only
			// one row would show. AdjustLastRow scrolls back to 7, so rows 7–9 fill the area.
			GridArea area = NewArea(250, 3 * 17);
			area.TopLeftCell = new CellReference(0, 9);

			area.AdjustLastRow();

			Assert.Equal(7, area.TopLeftCell.Row);
			Assert.Equal(9, area.BottomRow);
		}

		[Fact]
		public void RightColumnCountsFromTheScrolledLeftColumn()
		{
			GridArea area = NewArea(250, 100);
			// A width of 250 shows columns 0 and 1 in full (200 pixels) and part of 2. A partly
			// shown column counts as the right column.
			Assert.Equal(2, area.RightColumn);

			// Scrolled to column 2, the area shows columns 2, 3 and part of 4, so the right column
			// is 4.
			area.TopLeftCell = new CellReference(2, 0);

			Assert.Equal(4, area.RightColumn);
		}
	}
}
