using GaltaVan.Util.StdMath.Function;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Snapshot of an XY-curve's axes, data, function and appearance, taken from an XYCurve and
	/// able to rebuild one through create.
	/// </summary>
	public class XYCurveInfo : PlotPartInfo
	{
		public ScalarAxisInfo xAxisInfo;
		public ScalarAxisInfo yAxisInfo;
		public PlotDataArray plotDataArray;
		public SimpleFunction plotFunction;
		public bool addHorizontalLineWhenOutside;
		public CurveAppearance curveAppearance;

		internal XYCurveInfo(XYCurve plotPart) : base(plotPart)
		{
			this.xAxisInfo = (ScalarAxisInfo)plotPart.getXAxis().getAxisInfo();
			this.yAxisInfo = (ScalarAxisInfo)plotPart.getYAxis().getAxisInfo();
			// The data array and function are shared; the appearance is cloned so later changes
			// to the source curve leave the snapshot as it was.
			this.plotDataArray = plotPart.getPlotDataArray();
			this.plotFunction = plotPart.GetPlotFunction();
			this.addHorizontalLineWhenOutside = plotPart.addHorizontalLineWhenOutside;
			this.curveAppearance = (CurveAppearance)plotPart.curveAppearance.Clone();
		}

		public override PlotPart create(Plot plot)
		{
			return new XYCurve(plot, this);
		}
	}
}
