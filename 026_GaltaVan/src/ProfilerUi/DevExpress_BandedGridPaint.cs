/*
 * Adds a banded-grid paint style named "Tree" to a grid control. The control's view registration
 * appends a banded registrator. That registrator's paint-style registration appends the Tree
 * style, which draws with the stock banded Windows XP elements painter. TreeGridElementsPainter
 * derives from that painter and hands group-row painting to its base.
 */
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.BandedGrid.Drawing;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Drawing;
namespace ProfilerUi
{
	internal sealed class TreeGridControl : DevExpress.XtraGrid.GridControl {

		protected override void RegisterAvailableViewsCore (DevExpress.XtraGrid.Registrator.InfoCollection collection) {
			base.RegisterAvailableViewsCore (collection);
			// The registrator is added after the base registrations, so the stock views stay
			// available next to it.
			collection.Add(new TreeGridRegistrator());
		}
		public TreeGridControl()
		{

		}
	}
	public class TreeGridRegistrator : DevExpress.XtraGrid.Registrator.BandedGridInfoRegistrator {
		protected override void RegisterViewPaintStyles() {
			base.RegisterViewPaintStyles ();
			this.PaintStyles.Add(new TreeGridPaintStyle());

		}
	}

	public class TreeGridPaintStyle:DevExpress.XtraGrid.Registrator.BandedGridPaintStyle {

		/// <summary>
		/// Returns the library's banded XP painter for the given view, so the Tree style draws like
		/// the XP banded style.
		/// </summary>
		public override GridElementsPainter CreateElementsPainter (BaseView view) {
			return new DevExpress.XtraGrid.Views.BandedGrid.Drawing.BandedGridWindowsXPElementsPainter (view);
		}

		public override string Name {
			get {
				// The name under which this style sits next to the base paint styles.
				return "Tree";
			}
		}

	}
	public class TreeGridElementsPainter : BandedGridWindowsXPElementsPainter {
		public TreeGridElementsPainter(BaseView v):base(v) {
		}
		/// <summary>
		/// Hands back the base group-row painter unchanged.
		/// </summary>
		protected override GridGroupRowPainter CreateGroupRowPainter() {
			return base.CreateGroupRowPainter ();
		}
	}
}
