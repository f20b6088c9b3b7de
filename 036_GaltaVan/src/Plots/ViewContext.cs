namespace Plots
{
	public class ViewContext : RenderBase
	{
		internal ViewContext(XyCurve original) : base(original)
		{
			xValues = (ItemList)original.GetXAxis().GetValues();
			yValues = (ItemList)original.GetYAxis().GetValues();
			dataSource = original.GetDataSource();
			mode = original.Mode;
			// Style is cloned so later edits to the source curve's style do not change the rebuilt
			// curve.
			style = (PlotStyle)original.Style.Clone();
		}

		public override RenderResult CreateContext(IPlotHost host)
		{
			// Rebuilds a curve in the given host from this snapshot.
			XyCurve newVal = new XyCurve(host, this);
			return newVal;
		}
	}
}
