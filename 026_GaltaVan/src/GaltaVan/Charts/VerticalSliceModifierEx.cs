/*
 * Extends the vertical slice modifier with a helper that turns band series hit information into
 * one entry per band line; the mouse overrides only forward to the base class.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;
using System.Collections.Generic;
using System.Windows;
using SciChart.Charting.Model.ChartData;

namespace GaltaVan.Charts
{
	public class VerticalSliceModifierEx : VerticalSliceModifier
	{
		public VerticalSliceModifierEx()
		{
		}

		public override void OnModifierMouseMove(ModifierMouseArgs e)
		{
			base.OnModifierMouseMove(e);
		}

		protected override void HandleMasterMouseEvent(Point mousePoint)
		{
			base.HandleMasterMouseEvent(mousePoint);
		}

		/// <summary>
		/// Lazily yields, for each band entry, an extra entry built from its second line, with
		/// swapped Y values and the hit point at the Y1 coordinate, marked as first series, ahead
		/// of the original; other entries pass through unchanged.
		/// </summary>
		internal static IEnumerable<SeriesInfo> SplitToSinglePointInfo(IEnumerable<SeriesInfo> infos)
		{
			foreach (var seriesInfo in infos)
			{
				if (seriesInfo is BandSeriesInfo bsi)
				{
					var y1Info = new HitTestInfo()
					{
						YValue = bsi.Y1Value,
						Y1Value = bsi.YValue,
						HitTestPoint = bsi.Xy1Coordinate,
						XValue = bsi.XValue,
						DataSeriesIndex = bsi.DataSeriesIndex,
						DataSeriesType = bsi.DataSeriesType,
						IsHit = bsi.IsHit
					};

					yield return new BandSeriesInfo(bsi.RenderableSeries, y1Info) { IsFirstSeries = true };
				}

				yield return seriesInfo;
			}
		}

	}
}
