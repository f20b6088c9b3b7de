namespace Plots
{
	/// <summary>
	/// Creates scope renderers from the settings of an existing XY curve.
	/// </summary>
	public class ScopeFactory : ElementFactory
	{
		internal ScopeFactory( XyCurve curve )
			: base( curve )
		{
			// Axis settings and style are cloned, so later edits to the source curve do not change
			// this factory's copies; the data source itself is shared, not copied.
			XAxisSettings = (AxisSettingsBase)curve.GetXHost().CloneSettings();
			YAxisSettings = (AxisSettingsBase)curve.GetYHost().CloneSettings();
			Source = curve.GetSource();
			Label = curve.Label;
			Style = (SeriesStyle)curve.Style.Clone();
		}

		/// <summary>
		/// Create the renderer which draws this element on the specified plot control.
		/// </summary>
		public override CurveHost CreateRenderer( PlotControl control )
		{
			// Each call builds a new curve bound to the given control.
			XyCurve renderer = new XyCurve( control, this );
			return renderer;
		}
	}
}
