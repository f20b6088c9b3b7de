/*
 * Pools TextBlock objects for label reuse: CopyFrom takes the next item from the base pool and
 * overwrites its text, font, layout, size, position, index, metrics state and weight, and
 * visibility from a given block. GetLabel reads a pooled block back by index.
 */
namespace Plots
{
	internal sealed class LabelList : ReusablePool
	{
		protected override object CreateItem()
		{
			return new TextBlock();
		}
		internal void CopyFrom(TextBlock dipInfo)
		{
			TextBlock dip = (TextBlock) base.Next();

			dip.text = dipInfo.text;
			dip.font = dipInfo.font;
			dip.origin = dipInfo.origin;
			dip.layoutSettings = dipInfo.layoutSettings;
			dip.spacing = dipInfo.spacing;
			dip.width = dipInfo.width;
			dip.height = dipInfo.height;
			dip.x = dipInfo.x;
			dip.y = dipInfo.y;
			dip.index = dipInfo.index;

			dip.metrics.state = dipInfo.metrics.state;
			dip.metrics.weight = dipInfo.metrics.weight;

			dip.isVisible = dipInfo.isVisible;
		}

		internal TextBlock GetLabel(int i)
		{
			return (TextBlock) base[i];
		}

		internal LabelList()
		{
		}
	}
}
