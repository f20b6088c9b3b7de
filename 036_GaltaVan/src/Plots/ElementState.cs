/*
 * Captures an element's Kind and tag so that a subclass can later build an element for a control
 * through CreateElement.
 */
namespace Plots
{

	public abstract class ElementState
	{
		public global::AxisOrientation Kind;
		public object Tag;
		public abstract global::Plots.PlotElement CreateElement(global::Plots.PlotControl control);

		protected ElementState(global::Plots.PlotElement element)
		{
			this.Kind = element.Kind;
			this.Tag = element.GetTag();
		}

		public ElementState()
		{
		}
	}
}
