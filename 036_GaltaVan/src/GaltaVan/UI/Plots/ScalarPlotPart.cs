using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// A plot part drawn against scalar axes; it tells its axes about the bounds of its data so
	/// that they can autoscale.
	/// </summary>
	public abstract class ScalarPlotPart : PlotPart
	{
		protected internal abstract void informAxisAboutBounds(AxisType axisType);

		/// <summary>
		/// The time that relative times along the axis count from; none unless overridden.
		/// </summary>
		public virtual AbsTime GetTimeOrigin(AxisType axisType)
		{
			return AbsTime.Undefined;
		}
	}
}
