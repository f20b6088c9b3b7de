using System.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// One value of a row of plot data: a number, a colour, or an object such as an event's text.
	/// </summary>
	public sealed class PlotDataEntry
	{
		public double val;
		public object data;
		public Color color;
	}
}
