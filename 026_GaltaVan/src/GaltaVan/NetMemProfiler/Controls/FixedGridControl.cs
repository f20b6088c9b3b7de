using System.Windows.Forms;
using DevExpress.XtraGrid;
using GaltaVan.Diagnostics;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;

namespace GaltaVan.NetMemProfiler.Controls {
	/// <summary>
	/// Subclass of DevExpress' GridControl with an additional extended window style.
	/// </summary>
    class FixedGridControl : GridControl {

		public FixedGridControl() {
		}

		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;

                // Adds extended style bit 0x00010000 to whatever the base control requests,
                // keeping all base styles; this only takes effect when the window handle is
                // created.
                cp.ExStyle |= 0x00010000;

                return cp;
			}
		}
	}
}
