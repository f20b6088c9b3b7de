/*
 * Pairs a PlotElement with start, end, width and height values, all zero until set.
 */
using PlotCore;

namespace Plots
{
	internal sealed class PlotEntry
	{
		internal PlotElement Entry;
		internal float Start;
		internal float End;
		internal float Width;
		internal float Height;
		internal PlotEntry(PlotElement axis)
		{
			Entry = axis;
		}
	}
}
