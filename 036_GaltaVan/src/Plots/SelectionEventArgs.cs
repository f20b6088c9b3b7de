/*
 * Carries a selected range and a Handled flag that Selecting handlers can change.
 */
namespace Plots
{

	public class SelectionEventArgs
	{
		public bool Handled;
		public global::PlotCore.AxisRange Range;
		public SelectionEventArgs(bool handled, global::PlotCore.AxisRange range)
		{
			this.Handled = handled;
			this.Range = range;
		}
	}
}
