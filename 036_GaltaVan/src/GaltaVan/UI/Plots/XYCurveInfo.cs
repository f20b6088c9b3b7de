using GaltaVan.Util.StdMath.Function;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The fields of XYCurveInfo, which is built from 036_GaltaVan/src/Plots/ViewContext.cs (its
	/// constructor and create): the snapshot of an XY-curve's axes, data, function and appearance
	/// that the XYCurve(Plot, XYCurveInfo) constructor reads.
	/// </summary>
	public partial class XYCurveInfo
	{
		public ScalarAxisInfo xAxisInfo;
		public ScalarAxisInfo yAxisInfo;
		public PlotDataArray plotDataArray;
		public SimpleFunction plotFunction;
		public bool addHorizontalLineWhenOutside;
		public CurveAppearance curveAppearance;
	}
}
