using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// Paints custom cells and supplies their editors.
	/// </summary>
	public interface ICustomGridCellProvider
	{
		void Paint(Graphics g, f.vq cell, Rectangle rect);

		ICustomCellEditor GetCellEditor(f.vq cell);
	}
}
