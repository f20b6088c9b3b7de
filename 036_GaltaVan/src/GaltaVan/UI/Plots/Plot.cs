using System;
using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The rest of Plot, which is built from 036_GaltaVan/src/Plots/PlotControl.cs: Draw, which
	/// the plot containers call and that file does not hold. It paints what the layout placed and
	/// the texts that the parts and axes queue while they draw.
	/// </summary>
	public partial class Plot
	{
		/// <summary>
		/// Draws the background, the grid (axis priority 0), the plot parts clipped to the plot
		/// part area with the top-most ones last, the axis lines and ticks (priorities 1 and 2),
		/// and then the texts that parts and axes queued while drawing. A transparent background
		/// or plot part colour paints nothing.
		/// </summary>
		public void Draw(HybridGraphics g, RectangleF paintRect)
		{
			for (int i = 0; i < labelLists.Length; i++)
				labelLists[i].ClearEntries();

			if (background != null)
				g.FillRectangle(background, RectangleF.Intersect(paintRect, bounds));
			if (plotArea.IsEmpty)
				return;

			HybridRegion oldClip = g.Clip;
			g.IntersectClip(plotArea);
			if (foreground != null)
				g.FillRectangle(foreground, RectangleF.Intersect(paintRect, plotArea));
			foreach (AxisData axis in entries)
				axis.axis.Draw(g, 0);
			foreach (PlotPart plotPart in items)
			{
				if (selectedItems == null || Array.IndexOf(selectedItems, plotPart) < 0)
					plotPart.Draw(g, paintRect);
			}
			if (selectedItems != null)
			{
				foreach (PlotPart plotPart in selectedItems)
				{
					if (items.Contains(plotPart))
						plotPart.Draw(g, paintRect);
				}
			}
			g.Clip = oldClip;

			if (drawPlotPartRect)
				g.DrawRectangle(plotPartRectPen.GetPen(renderer), plotArea);
			for (int priority = 1; priority <= 2; priority++)
			{
				foreach (AxisData axis in entries)
					axis.axis.Draw(g, priority);
			}

			g.IntersectClip(plotArea);
			DrawLabels(g, plotArea, 0);
			g.Clip = oldClip;
			DrawLabels(g, bounds, 1);
		}
	}
}
