/*
 * Plain set of display switches for plot parts, plus a shared delimiter array.
 */
namespace Plots
{

	public sealed class RenderFlags
	{
		public bool ShowGrid;
		public bool ShowTicks;
		public bool ShowAxis;
		public bool ShowTitle;
		public bool ShowLegend;
		public bool ShowBorder;
		public bool Visible;
		internal static char[] Delimiters;
		public RenderFlags()
		{
		}
	}
}
