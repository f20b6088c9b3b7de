using GaltaVan.UI.Grid;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// Selection and focus of the WinForms grid core: the focused cell is always inside the
	// selection, and cell states are reported Focused before Selected.
	public class GridSelectionTests
	{
		static GridEditorCore NewCore(out GridContents contents)
		{
			contents = new GridContents { ColumnCount = 3, RowCount = 3 };
			return new GridEditorCore { GridContents = contents };
		}

		[Fact]
		public void FocusingACellOutsideTheSelectionReplacesTheSelection()
		{
			GridContents contents;
			GridEditorCore core = NewCore(out contents);
			core.Selection = contents.Rows[1].Cells;
			Assert.Equal(CellState.Selected, core.GetCellState(0, 1));

			core.FocusedCell = contents.Cells[2, 2];

			Assert.Equal(CellState.Normal, core.GetCellState(0, 1));
			Assert.Equal(CellState.Focused, core.GetCellState(2, 2));
		}

		[Fact]
		public void ASelectionWithoutTheFocusedCellClearsTheFocus()
		{
			GridContents contents;
			GridEditorCore core = NewCore(out contents);
			core.Selection = contents.Rows[1].Cells;
			core.FocusedCell = contents.Cells[0, 1];
			Assert.Equal(CellState.Focused, core.GetCellState(0, 1));

			core.Selection = contents.Rows[2].Cells;

			Assert.Null(core.FocusedCell);
			Assert.Equal(CellState.Selected, core.GetCellState(0, 2));
			Assert.Equal(CellState.Normal, core.GetCellState(0, 1));
		}
	}
}
