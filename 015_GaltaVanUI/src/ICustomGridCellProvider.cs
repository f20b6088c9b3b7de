/*
 * Paints custom grid cells and supplies an editor for a given cell.
 */
using System.Drawing;

namespace GaltaVan.UI
{
	public interface ICustomGridCellProvider
	{
		void Paint(Graphics g, GaltaVan.Util.IGridCell cell, Rectangle rect);

		ICustomCellEditor GetCellEditor(GaltaVan.Util.IGridCell cell);
	}
}
