using GaltaVan.UI.Plots;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
/// <summary>
/// Little class to return info about where plot text was drawn.
/// </summary>
public sealed class DrawnPlotText
{
    internal Plot plot;
	/// <summary>
	/// Returns the Id of the PlotText object that was drawn.
	/// </summary>
	public Object getPlotTextObjectId()
	{
		return id.objectId;
	}

	/// <summary>
	/// Returns the internal Id of the PlotText object that was drawn.
	/// </summary>
	public double getPlotTextInternalId()
	{
		return id.internalId;
	}

	internal PlotTextId id = new PlotTextId();
	private RectangleF rect;

	public RectangleF Rectangle
	{
		get
		{
			// Converts back to absolute coordinates using the plot's current origin, so the
			// rectangle follows the plot if its origin moves.
			return new RectangleF
			(rect.X + (plot.PlotOrigin.X), rect.Y + (plot.PlotOrigin.Y), rect.Width, rect.Height);
		}
	}

	internal void SetRectangle(Plot plot, RectangleF rect)
	{
		this.plot = plot;
		// Stored relative to the plot origin; for origin (10, 20) a rectangle at (15, 30) is kept
		// as (5, 10).
		this.rect = new RectangleF(rect.X - plot.PlotOrigin.X, rect.Y - plot.PlotOrigin.Y,
		  rect.Width, rect.Height);
    }

	internal int scrollDirection;

	internal DrawnPlotText()
	{
	}

	internal DrawnPlotText(Plot plot, PlotTextId id, RectangleF rect, int scrollDirection)
	{
		this.plot = plot;
		// Copies the id fields into this object's own PlotTextId instead of sharing the caller's
		// instance.
		this.id.internalId = id.internalId;
		this.id.objectId = id.objectId;
		this.scrollDirection = scrollDirection;
		// SetRectangle dereferences plot, so plot must be set before this call.
		this.rect = new RectangleF(0, 0, 0, 0);
        SetRectangle(plot, rect);
	}
}
}
