/*
 * Describes cell borders. Each ICellBorder has width, color and style with per-property change,
 * presence and reset queries, ICellBorders indexes borders by side, and IColumnCells narrows the
 * indexer to the IGridCell at a row.
 */
namespace GaltaVan.UI.Grid
{
    using System.Drawing;
    using GaltaVan;
    using GaltaVan.UI;
    using System.Collections.Generic;

    public interface ICellBorder
    {
        float Width { get; set; }

        Color Color { get; set; }

        CellBorderStyle Style { get; set; }

        bool CanChange( CellBorderProperty property );

        bool HasProperty( CellBorderProperty property );

        void ResetProperty( CellBorderProperty property );
    }

    public interface ICellBorders : System.Collections.ICollection
    {
        ICellBorder this[CellBorderSide side] { get; }

    }

    public interface IColumnCells : IGridRange, IGridElement, System.Collections.ICollection
    {
        new IGridCell this[int row] { get; }
    }


}
