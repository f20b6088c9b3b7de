/*
 * Draws each data point as a vertical line at its x position, topped by its y value as a
 * whole-number label at the top of the viewport. A point is drawn only once a later point lies far
 * enough to the right. Points crowding the pending label (closer than half the font size) or the
 * pending line (closer than 2 pixels) keep only the one with the larger value. The last pending
 * label and line are drawn after the loop.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Numerics;
using System;
using System.Windows;
using System.Windows.Media;

namespace GaltaVan.Charts
{
	public class VerticalLineRenderableSeries : CustomRenderableSeries
	{
		public VerticalLineRenderableSeries()
		{
			// Turns resampling off so that Draw receives every point, and the overlap rules alone
			// decide which values appear.
			this.ResamplingMode = ResamplingMode.None;
		}

		protected override void Draw(SciChart.Drawing.Common.IRenderContext2D renderContext, IRenderPassData renderPassData)
		{
			var xCalc = renderPassData.XCoordinateCalculator;
			var pointRange = renderPassData.PointRange;
			var pointSeries = renderPassData.PointSeries;
			var xValues = pointSeries.XValues;
			var yvalues = pointSeries.YValues;

			var xList = xValues.Items;
			var yList = yvalues.Items;

			int y = 0;
			double renderHeight = renderContext.ViewportSize.Height;

			double previousVisibleX = 0;
			double previousVisibleValue = 0;
			double previousLabelX = 0;
			double previousLabelValue = 0;

			double fontHeight = this.FontSize;
			double characterHeight = Math.Ceiling(GetCharacterSize().Height);
			int thickness = this.StrokeThickness;
			Color color = this.Stroke;

			using (var pen2D = renderContext.CreatePen(color, false, thickness, 0.5, null, PenLineCap.Round))
			{
				var count = xValues.Count;
				for (var i = 0; i < count; i++)
				{
					double xValue = xList[i];
					double value = yList[i];
					var xCoord = xCalc.GetCoordinate(xValue);

					bool isHiddenLabel = false;
					bool isHiddenLine = false;

					if (i > 0)
					{
						// Overlapping labels
						if (xCoord - previousVisibleX < (fontHeight / 2))
						{
							// The comparison is against the pending label, not the immediately
							// preceding point: a larger value replaces it undrawn, while an equal
							// or smaller one is dropped. Example with font size 12: points 5 px
							// apart with values 3 then 7 show only 7.
							isHiddenLabel = value <= previousVisibleValue;
						}
						else
						{
							renderContext.DrawText(
								new Rect(previousVisibleX - fontHeight, y, fontHeight * 2, characterHeight),
								color, (float)fontHeight,
								previousVisibleValue.ToString("N0"),
								this.FontFamily, this.FontWeight, this.FontStyle);
						}

						if (xCoord - previousLabelX < 2)
						{
							isHiddenLine = value <= previousLabelValue;
						}
						else
						{
							// The line starts below the label row so it does not cross the text,
							// and it runs to the bottom of the viewport.
							renderContext.DrawLine(pen2D, new Point(previousLabelX, y + fontHeight + 4),
								new Point(previousLabelX, renderHeight));
						}
					}

					// Update representation of last visible line and label, only if not hidden
					if (!isHiddenLabel)
					{
						previousVisibleX = xCoord;
						previousVisibleValue = value;
					}

					if (!isHiddenLine)
					{
						previousLabelX = xCoord;
						previousLabelValue = value;
					}
				}

				// Flushes the pending label and line when there were any points.
				if (count > 0)
				{
					renderContext.DrawText(new Rect(previousVisibleX - fontHeight, y, fontHeight * 2, characterHeight),
						color, (float)fontHeight, previousVisibleValue.ToString("N0"),
						this.FontFamily, this.FontWeight, this.FontStyle);

					renderContext.DrawLine(pen2D, new Point(previousLabelX, y + fontHeight + 2),
						new Point(previousLabelX, renderHeight));
				}
			}
		}

		/// <summary>
		/// Measures a single digit at the series font size with no size limit; its rounded-up
		/// height sets the height of each label box.
		/// </summary>
		private Size GetCharacterSize()
		{
			var element = new System.Windows.Controls.TextBlock()
			{
				Text = "8",
				FontSize = this.FontSize,
				Margin = new Thickness(0)
			};

			element.Measure(new System.Windows.Size(
				double.PositiveInfinity,
				double.PositiveInfinity));
			return element.DesiredSize;
		}
	}
}
