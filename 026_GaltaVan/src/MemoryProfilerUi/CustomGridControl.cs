/*
 * Registers one more banded-grid registrator with the grid control, after the default views, and
 * its paint styles gain one named "Tree". That style builds the same banded Windows XP elements
 * painter that the grid library supplies. GroupRowElementsPainter derives from that painter and
 * creates its group-row painter through the base class without change.
 */
using System.Drawing.Drawing2D;
using DevExpress.Utils;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Grid.Drawing;
using DevExpress.XtraGrid.Views.BandedGrid.Drawing;

namespace MemoryProfilerUi
{
	internal sealed class CustomGridControl : DevExpress.XtraGrid.GridControl
	{
		protected override void RegisterAvailableViewsCore(DevExpress.XtraGrid.Registrator.InfoCollection collection)
		{
			base.RegisterAvailableViewsCore (collection);

			// Runs after the base registration, so the default views are already in the collection
			// when this registrator is added.
			collection.Add(new BandedGridRegistrator());
		}
	}

	public class BandedGridRegistrator : BandedGridInfoRegistrator
	{
		protected override void RegisterViewPaintStyles()
		{
			base.RegisterViewPaintStyles();
			PaintStyles.Add(new TreeViewPaintStyle());
		}
	}

	public class TreeViewPaintStyle : BandedGridPaintStyle
	{
		public override GridElementsPainter CreateElementsPainter(BaseView view)
		{
			return new BandedGridWindowsXPElementsPainter(view);
		}
		public override string Name
		{
			get {return "Tree";}
		}
	}

	public class GroupRowElementsPainter : DevExpress.XtraGrid.Views.BandedGrid.Drawing.BandedGridWindowsXPElementsPainter
	{

		public GroupRowElementsPainter(BaseView view) : base(view)
		{

		}

		protected override GridGroupRowPainter CreateGroupRowPainter()
		{
			return base.CreateGroupRowPainter ();
		}
	}

}
