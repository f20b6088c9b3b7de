using System;
using System.Collections.Generic;

namespace GaltaVan.UI.Grid
{
    /// <summary>
    /// Enumeration of grid properties.
    /// </summary>
    public enum GridContentsProperty
    {
        /// <summary>
        /// The number of columns to be displayed.
        /// </summary>
        ColumnCount,
        
        /// <summary>
        /// The number of rows to be displayed.
        /// </summary>
        RowCount,
        
        /// <summary>
        /// Whether the grid is allowed to expand horizontally when the
        /// number of columns increases (for example as a result of AddColumn
        /// calls).
        /// </summary>
        ExpandHorizontally,
        
        /// <summary>
        /// Whether the grid is allowed to expand vertically when the number
        /// of rows increases (for example as a result of AddRow calls).
        /// </summary>
        ExpandVertically
    }

    /// <summary>
    /// A set of flags that defines the behavior of the default implementation
    /// of IGridElement.
    /// </summary>
    [Flags]
    public enum GridBehaviourOptions
    {
        /// <summary>
        /// If set, whole rows will be selected when clicking a cell.
        /// </summary>
        FullRowSelect = 0x1,
        
        /// <summary>
        /// If set, whole columns will be selected when clicking a cell.
        /// </summary>
        FullColumnSelect = 0x2
    }

    /// <summary>
    /// An enumeration all view related properties (i.e. what's almost exclusively
    /// used by standard viewers).
    /// </summary>
    public enum GridElementProperty
    {
        /// <summary>
        /// The font to use when drawing the element.
        /// </summary>
        Font,
        
        /// <summary>
        /// The borders with which to draw the element.
        /// </summary>
        Borders,
        
        /// <summary>
        /// The background color with which to paint the element.
        /// </summary>
        BackColor,
        
        /// <summary>
        /// The foreground color with which to paint the element.
        /// </summary>
        ForeColor,
        
        /// <summary>
        /// If true, the cell text is word-wrapped.
        /// </summary>
        WordWrap,
        
        /// <summary>
        /// The cell value
        /// </summary>
        Value,
        
        /// <summary>
        /// The cell type
        /// </summary>
        CellType,
        
        /// <summary>
        /// Whether editing is allowed for the cells in the range.
        /// </summary>
        AllowEdit,
        
        /// <summary>
        /// The format string to use when formatting the cell value.s
        /// </summary>
        FormatString,
        
        /// <summary>
        /// The text alignment to use when drawing the range.
        /// </summary>
        Alignment,
        
        /// <summary>
        /// The override viewer for the cells in the range.
        /// </summary>
        Viewer,

        /// <summary>
        /// The default header type for the cells/column/row in the range.
        /// </summary>
        HeaderType

    }

    /// <summary>
    /// A set of flags that defines how the grid contents is displayed.
    /// </summary>
    [Flags]
    public enum GridViewOptions
    {
        /// <summary>
        /// Whether the grid should display a row header.
        /// </summary>
        ShowRowHeader = 0x1,
        
        /// <summary>
        /// Whether the grid should display a row footer.
        /// </summary>
        ShowRowFooter = 0x2,
        
        /// <summary>
        /// Whether the grid should display a column header.
        /// </summary>
        ShowColumnHeader = 0x4,
        
        /// <summary>
        /// Whether the grid should display a column footer.
        /// </summary>
        ShowColumnFooter = 0x8,

        /// <summary>
        /// Whether to show a border around the focused/selected cell(s).
        /// </summary>
        ShowSelectionBorder = 0x10,

        /// <summary>
        /// Whether to draw the selection inverted.
        /// </summary>
        InvertSelection = 0x20
    }

    /// <summary>
    /// An enumeration of the states of a grid element.
    /// </summary>
    public enum GridElementState
    {
        /// <summary>
        /// No special element state is applied.
        /// </summary>
        Normal,

        /// <summary>
        /// The mouse is over the element.
        /// </summary>
        Hover,

        /// <summary>
        /// The element is selected.
        /// </summary>
        Selected
    }

    /// <summary>
    /// An enumeration of border direction
    /// </summary>
    public enum CellBorderSide
    {
        /// <summary>
        /// The left boder.
        /// </summary>
        Left,
        /// <summary>
        /// The top border.
        /// </summary>
        Top,
        /// <summary>
        /// The right border.
        /// </summary>
        Right,
        /// <summary>
        /// The bottom border.
        /// </summary>
        Bottom,
        /// <summary>
        /// The horizontal interior border.
        /// </summary>
        HorizontalInterior,
        /// <summary>
        /// The vertical interior border.
        /// </summary>
        VerticalInterior
    }

    /// <summary>
    /// An enumeration of border properties.
    /// </summary>
    public enum CellBorderProperty
    {
        /// <summary>
        /// The line thickness.
        /// </summary>
        Width,

        /// <summary>
        /// The color.
        /// </summary>
        Color,
        
        /// <summary>
        /// The line style.
        /// </summary>
        Style
    }

    /// <summary>
    /// An enumeration of border styles.
    /// </summary>
    public enum CellBorderStyle
    {
        /// <summary>
        /// No border.
        /// </summary>
        None,

        /// <summary>
        /// Solid border.
        /// </summary>
        Solid,

        /// <summary>
        /// Dotted border.
        /// </summary>
        Dotted
    }

    /// <summary>
    /// Visual state of a single cell as reported by GetCellState; Focused takes precedence over
    /// Selected.
    /// </summary>
    public enum CellState
    {
        Normal,
        
        Selected,
        
        Focused
    }

    /// <summary>
    /// Style in which a row or column header is drawn.
    /// </summary>
    public enum GridHeaderType
    {
        None,
        
        Flat,
        
        Button,

        List
    }

    /// <summary>
    /// What a click on a column or row header does. Select currently performs no action in the
    /// editor core; Sort sorts only when the contents implement ISortableGridContents and allow
    /// sorting that index.
    /// </summary>
    public enum HeaderClickAction
    {
        None,
        
        Select,
        
        Sort
    }
}
