using System;
using System.Drawing;
using GaltaVan.Drawing;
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
			// Row 1 is selected and no cell has focus yet.
			core.Selection = contents.Rows[1].Cells;
			Assert.Equal(CellState.Selected, core.GetCellState(0, 1));

			// Cell (2, 2) is outside the selection, so focusing it replaces the selection rather
			// than adding to it.
			core.FocusedCell = contents.Cells[2, 2];

			Assert.Equal(CellState.Normal, core.GetCellState(0, 1));
			// A cell that is both focused and selected reports Focused.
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

			// The new selection leaves out the focused cell, so the focus is cleared, not moved
			// into it.
			core.Selection = contents.Rows[2].Cells;

			Assert.Null(core.FocusedCell);
			Assert.Equal(CellState.Selected, core.GetCellState(0, 2));
			Assert.Equal(CellState.Normal, core.GetCellState(0, 1));
		}

		// A viewer whose editor is not an in-place one: BeginEdit cancels the edit at once.
		class DialogViewer : IGridCellViewer, IGridCellEditor
		{
			IGridCell cell;
			public void Draw(HybridGraphics g, IGridCell cell, RectangleF rect, CellAppearance cellAppearance, HybridBrush selectionBrush, HybridBrush selectionTextBrush) { }
			/// <summary>
			/// The viewer remembers the cell and acts as its own editor, which is not an in-place
			/// one.
			/// </summary>
			public IGridCellEditor GetCellEditor(IGridCell cell) { this.cell = cell; return this; }
			public IGridCell Cell { get { return cell; } }
			public bool Modified { get { return false; } }
			public object CellValue { get { return null; } }
			public GaltaVan.Util.CellType CellType { get { return GaltaVan.Util.CellType.Unknown; } }
			public event EventHandler ValueChanged { add { } remove { } }
		}

		[Fact]
		public void AnEditThatWasCancelledAtOnceLeavesNothingToEnd()
		{
			GridContents contents;
			GridEditorCore core = NewCore(out contents);
			// The viewer is set on row 0, so cell (0, 0) uses it.
			contents.Rows[0].Cells.Viewer = new DialogViewer();

			// BeginEdit cancels at once. The test passes if the following EndEdit and CancelEdit
			// find no edit left and do not throw.
			core.BeginEdit(new GridArea(core), contents.Cells[0, 0], null);
			core.EndEdit();
			core.CancelEdit();
		}
	}
}
