/*
 * Adds a banded grid paint style named "Tree" to a custom GridControl. CustomBandedGridControl
 * registers CustomBandedGridRegistrator alongside the base views, the registrator adds
 * TreePaintStyle to the banded paint styles, and that style draws with the stock banded Windows XP
 * elements painter. XpElementsPainter derives from the same painter and hands group row painting
 * straight to the base.
 */
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.BandedGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.Drawing;

namespace App.Profiling.Ui
{
	internal sealed class CustomBandedGridControl : GridControl
	{
		protected override void RegisterAvailableViewsCore(InfoCollection collection)
		{
			base.RegisterAvailableViewsCore(collection);
			// Base registration runs first so the standard views stay available; the extra
			// registrator is added after them.
			collection.Add(new CustomBandedGridRegistrator());
		}
	}

	/// <summary>
	/// The tree banded view info registrator
	/// </summary>
	public class CustomBandedGridRegistrator : BandedGridInfoRegistrator
	{
		protected override void RegisterViewPaintStyles()
		{
			base.RegisterViewPaintStyles();
			PaintStyles.Add(new TreePaintStyle());
		}
	}

	/// <summary>
	/// The tree banded Paintstyle
	/// </summary>
	public class TreePaintStyle : BandedGridPaintStyle
	{
		public override GridElementsPainter CreateElementsPainter(BaseView viewInfo)
		{
			return new BandedGridWindowsXPElementsPainter(viewInfo);
		}

		public override string Name
		{
			get { return "Tree"; }
		}
	}

	/// <summary>
	/// Our tree Ui
	/// </summary>
	public class XpElementsPainter : BandedGridWindowsXPElementsPainter
	{
		public XpElementsPainter(BaseView info) : base(info)
		{
		}

		protected override DevExpress.XtraGrid.Drawing.GridGroupRowPainter CreateGroupRowPainter()
		{
			return base.CreateGroupRowPainter();
		}
	}
}
