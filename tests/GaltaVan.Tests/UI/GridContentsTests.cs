using System.Drawing;
using GaltaVan.UI.Grid;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// Writes through the grid model's cell and header accessors: a value written is read back,
	// also on the same accessor, and row header settings are not hidden by the defaults.
	public class GridContentsTests
	{
		[Fact]
		public void ACellReadsBackWhatWasWrittenThroughIt()
		{
			var contents = new GridContents { ColumnCount = 3, RowCount = 3 };
			IGridCell cell = contents.Cells[1, 1];
			Assert.Equal("", cell.FormatString);

			cell.BackColor = Color.Red;
			Assert.Equal(Color.Red, cell.BackColor);

			cell.FormatString = "0.00";
			Assert.Equal("0.00", cell.FormatString);
			Assert.Equal("0.00", contents.Cells[1, 1].FormatString);
		}

		[Fact]
		public void ARowHeaderKeepsItsOwnSettings()
		{
			var contents = new GridContents { ColumnCount = 3, RowCount = 3 };

			contents.Rows[1].Header.BackColor = Color.Red;

			Assert.Equal(Color.Red, contents.Rows[1].Header.BackColor);
			Assert.NotEqual(Color.Red, contents.Rows[0].Header.BackColor);
		}

		[Fact]
		public void AHeaderReadsBackWhatWasWrittenThroughIt()
		{
			var contents = new GridContents { ColumnCount = 3, RowCount = 3 };
			IGridHeader header = contents.Columns[1].Header;
			Assert.Equal(GridHeaderType.List, header.HeaderType);

			header.BackColor = Color.Red;
			header.HeaderType = GridHeaderType.Button;

			Assert.Equal(Color.Red, header.BackColor);
			Assert.Equal(GridHeaderType.Button, header.HeaderType);
		}
	}
}
