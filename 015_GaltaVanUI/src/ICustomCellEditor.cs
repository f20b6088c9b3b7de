/*
 * Contract for a control embedded in a grid to edit one cell: focus, visibility, parent and bounds
 * handling, key-press and focus-loss events, a Modified flag and the edited cell data; it is
 * disposable.
 */
namespace GaltaVan.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using GaltaVan.Util;

	public interface ICustomCellEditor : IDisposable
	{
		bool Focus();
		bool Visible { get; set; }
		bool Focused { get; }
		event EventHandler LostFocus;//If Editor can lose focus then add listener
		event KeyPressEventHandler KeyPress;
		Control Parent { get; set; }
		Rectangle Bounds { get; set; }
		bool Modified { get; }
		GaltaVan.Util.IGridCell CellData { get; }
	}
}
