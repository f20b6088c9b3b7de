/*
 * Declares the event delegates for grid property changes and for column, row and cell range
 * notifications. Also declares the enumerations that name column, row and font properties.
 */
namespace GaltaVan.UI.Grid
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    using GaltaVan;
    using GaltaVan.UI;
    using GaltaVan.Drawing;

    public delegate void GridPropertyEventHandler( object sender, GridPropertyEventArgs e );

    public delegate void ColumnRangeEventHandler( object sender, ColumnRangeEventArgs e );

    public delegate void RowRangeEventHandler( object sender, RowRangeEventArgs e );

    public delegate void CellRangeEventHandler( object sender, CellRangeEventArgs e );

    public enum GridColumnProperty
    {
        ColumnWidth,

        ColumnHeaderText,

        FixedWidth
    }

    public enum GridRowProperty
    {
        RowHeight,

        RowHeaderText,

        FixedHeight
    }

    public enum GridFontProperty
    {
        Family,

        Size,

        Bold,

        Italic
    }
}
