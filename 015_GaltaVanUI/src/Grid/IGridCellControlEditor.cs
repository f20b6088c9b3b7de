/*
 * Cell editor backed by a Windows Forms control, adding parent, bounds, visibility, focus and key
 * events to the editor members.
 */
namespace GaltaVan.UI.Grid
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    public interface IGridCellControlEditor : IGridCellEditor, IDisposable
    {
        bool Focus();

        bool Visible { get; set; }

        event EventHandler LostFocus;

        event KeyPressEventHandler KeyPress;

        Control Parent { get; set; }

        Rectangle Bounds { get; set; }

        bool Focused { get; }
    }
}
