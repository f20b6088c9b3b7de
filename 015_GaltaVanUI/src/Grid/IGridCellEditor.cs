/*
 * GridEditorCore copies CellValue and CellType into the cell on ValueChanged, and again at EndEdit
 * when Modified.
 */
namespace GaltaVan.UI.Grid
{
    using System;

    using GaltaVan.Util;

    public interface IGridCellEditor
    {
        IGridCell Cell { get; }

        bool Modified { get; }

        object CellValue { get; }

        CellType CellType { get; }

        event EventHandler ValueChanged;
    }
}
