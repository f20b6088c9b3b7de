using System.Windows.Forms;
using DevExpress.XtraTab;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Subclass of DevExpress' XtraTabControl with an additional extended window style.
    /// </summary>
    class FixedTabControl : XtraTabControl
    {

        public FixedTabControl() {
        }

        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;

                // Same extended style bit as the grid control; it is ORed in so the base class's
                // own extended styles are kept.
                cp.ExStyle |= 0x00010000;

                return cp;
            }
        }
    }
}
