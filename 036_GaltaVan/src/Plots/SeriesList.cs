/*
 * Pools SeriesEntry objects: AddSeries takes the next item from the base pool, copies the given
 * state snapshot into it, attaches the plot and rectangle, and then records the out-of-range
 * value.
 */
using System.Drawing;
using PlotCore;
using GaltaVan.UI;

namespace Plots
{
	internal sealed class SeriesList : ReusablePool
	{
		protected override object CreateItem()
		{
			return new SeriesEntry();
		}

		internal void AddSeries(PlotControl plot, StateSnapshot axisBounds,
			RectangleF r, int outOfPlotRange)
		{
			SeriesEntry UCDip = (SeriesEntry) base.Next();
			UCDip.Snapshot.CopyFrom(axisBounds);
			UCDip.Attach(plot, r);
			UCDip.OutOfRange = outOfPlotRange;
		}

		internal SeriesList()
		{
		}
	}
}
