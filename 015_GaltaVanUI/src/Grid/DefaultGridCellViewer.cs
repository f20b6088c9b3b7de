/*
 * Draws one grid cell in two passes: DrawBackground fills the cell and draws its borders, then
 * DrawContents writes its value as text. Draw runs them in that order, so the text lands on top of
 * the fills. The text comes from GetCellValueString, which formats the value according to the cell
 * type. When that string is null, nothing is written. GetCellEditor returns null, so this viewer
 * supplies no editor.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Drawing;
using GaltaVan.Util;

#endregion // Using directives

namespace GaltaVan.UI.Grid
{
    public class DefaultGridCellViewer : IGridCellViewer
    {
        /// <summary>
        /// Returns null when no case applies, so DrawContents must check for null. For example, an
        /// Unknown cell holding null, a bool or a decimal gives null.
        /// </summary>
        protected string GetCellValueString(IGridCell cell, System.IFormatProvider formatProvider)
        {
            object value = cell.Value;

            // For example, an Unknown cell holding the int 42 with FormatString "D3" gives "042",
            // while a string value is returned as is and ignores FormatString.
            switch (cell.CellType)
            {
                // the value type decides the formatting
                case CellType.Unknown:
                    if (value is double)
                    {
                        return ((double)value).ToString(cell.FormatString, formatProvider);
                    }

                    if (value is string)
                    {
                        return (string)value;
                    }

                    if (value is int)
                    {
                        return ((int)value).ToString(cell.FormatString, formatProvider);
                    }
                    break;

                // The cast throws if the value is not a boxed double, including null; Unknown checks
                // the type first instead.
                case CellType.Float:
                    return ((double)value).ToString(cell.FormatString, formatProvider);
            }
            
            return null;
        }


        #region IGridCellViewer Members

        public virtual void DrawBackground(HybridGraphics g, IGridCell cell, RectangleF rect, CellAppearance appearance, HybridBrush selectionBrush)
        {

            if(appearance.BackBrush!=null)
            {
                g.FillRectangle(appearance.BackBrush, rect);
            }

            if(selectionBrush!=null)
            {
                // The selection brush is filled after the back brush, so it paints over it.
                g.FillRectangle(selectionBrush, rect);
            }

            // The borders are drawn after both fills so that neither fill covers them; the right
            // and bottom lines lie exactly on rect.Right and rect.Bottom.
            g.DrawLine(appearance.TopBorderPen, rect.Left, rect.Top, rect.Right, rect.Top);
            g.DrawLine(appearance.LeftBorderPen, rect.Left, rect.Top, rect.Left, rect.Bottom);
            g.DrawLine(appearance.RightBorderPen, rect.Right, rect.Top, rect.Right, rect.Bottom);
            g.DrawLine(appearance.BottomBorderPen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);

        }

        public virtual void DrawContents(HybridGraphics g, IGridCell cell, RectangleF rect, CellAppearance appearance, HybridBrush selectionTextBrush)
        {
            string stringValue = GetCellValueString(cell, appearance.FormatProvider);

            // Inflate changes only this method's copy of the RectangleF struct, not the caller's.
            // With a border width of 2, a cell 100 wide becomes 96 wide and starts 2 further
            // right.
            if (stringValue != null)
            {
                // need to allow a small amount of padding for string alignment
                rect.Inflate(-SystemInformation.Border3DSize.Width, 0);

                // When a selection text brush is given, it replaces the appearance's normal fore
                // brush.
                HybridBrush foreBrush = (selectionTextBrush==null)? appearance.ForeBrush : selectionTextBrush;
                
                g.DrawString(stringValue, appearance.Font, foreBrush, rect, appearance.StringFormat);
                
            }
        }

        public virtual void Draw(HybridGraphics g, IGridCell cell, RectangleF rect, CellAppearance appearance, HybridBrush selectionBrush, GaltaVan.Drawing.HybridBrush selectionTextBrush)
        {
            DrawBackground(g, cell, rect, appearance, selectionBrush);
            DrawContents(g, cell, rect, appearance, selectionTextBrush);

        }

        public virtual IGridCellEditor GetCellEditor(IGridCell editCell)
        {
            return null;
        }

        #endregion
    }
}
