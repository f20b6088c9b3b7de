namespace GaltaVan.UI.Plots
{
	public partial class XYCurveInfo : PlotPartInfo
	{
		internal XYCurveInfo(XYCurve original) : base(original)
		{
			xAxisInfo = (ScalarAxisInfo)original.getXAxis().getAxisInfo();
			yAxisInfo = (ScalarAxisInfo)original.getYAxis().getAxisInfo();
			plotDataArray = original.getPlotDataArray();
			plotFunction = original.GetPlotFunction();
			addHorizontalLineWhenOutside = original.addHorizontalLineWhenOutside;
			// The appearance is cloned so later edits to the source curve's appearance do not change
			// the rebuilt curve.
			curveAppearance = (CurveAppearance)original.curveAppearance.Clone();
		}

		public override PlotPart create(Plot host)
		{
			// Rebuilds a curve on the given plot from this snapshot.
			return new XYCurve(host, this);
		}
	}
}
