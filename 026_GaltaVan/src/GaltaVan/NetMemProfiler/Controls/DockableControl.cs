/*
 * A dock panel that exposes its dock layout's size as a plain property, hidden from the designer
 * and its serialization, reading and writing the layout directly.
 */
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraBars.Docking;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class DockableControl : DockPanel
    {

        public DockableControl()
        {
        }

        /// <summary>
        /// Gets or sets the size of the dock layout.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Drawing.Size DockingSize
        {
            get { return this.DockLayout.Size; }
            set { this.DockLayout.Size = value; }
        }
    }
}
