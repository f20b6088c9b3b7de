/*
 * Holds a start and end float pair, both zero until set.
 */
using PlotCore;

namespace Plots
{
	internal sealed class ItemOffset
	{
		internal float Start = 0;
		internal float End = 0;
		public ItemOffset()
		{
		}
	}
}
