/*
 * One cell as a range, with its position and a BeginEdit, EndEdit or CancelEdit cycle.
 */
namespace GaltaVan.UI.Grid
{
    public interface IGridCell : IGridRange, IGridElement, System.Collections.ICollection
    {
        int ColumnIndex { get; }

        int RowIndex { get; }

        bool BeginEdit();

        void EndEdit();

        void CancelEdit();
    }
}
