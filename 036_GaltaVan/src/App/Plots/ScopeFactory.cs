/*
 * Captures an existing curve's axis hosts, source and cloned options, then builds new curves for a
 * given surface from them.
 */
namespace App.Plots
{
	public class ScopeFactory : ScopeBase
	{
		internal ScopeFactory(XYCurve a) : base(a)
		{
			this.s = (AxisHost)(object) a.GetXSource().S();
			this.d = (AxisHost)(object) a.GetYSource().S();
			this.y = a.GetSource();
			this.Q = a.nb;
			// Stores a clone, not the curve's own options object.
			this.b = (ScopeOptions) a.nc.Clone();
		}

		public override ScopeResult Create(PlotSurface a)
		{
			XYCurve axis = new XYCurve(a, this);
			return axis;
		}
	}
}
