/*
 * Snapshots a curve's axes, axis data, bounds and cloned styles into a scope, which CreateHandle
 * uses to build a new curve from a source.
 */
namespace App.Layout
{
	public class LayoutScope : ScopeBase
	{
		internal LayoutScope(XyCurve curve) :
			base(curve)
		{
			// Both sources are cast to ChartPanel, so construction throws InvalidCastException if
			// either is another type.
			this.XAxis = (AxisSource)(object)((ChartPanel)curve.GetXSource()).GetAxis();
			this.YAxis = (AxisSource)(object)((ChartPanel)curve.GetYSource()).GetAxis();
			this.AxisData = curve.GetAxisData();
			this.Bounds = curve.Bounds;
			this.Style = (StyleSet)curve.Styles.Clone();
		}

		public override ScopeHandle CreateHandle(ScopeSource source)
		{
			XyCurve curve = new XyCurve(source, this);
			return curve;
		}
	}
}
