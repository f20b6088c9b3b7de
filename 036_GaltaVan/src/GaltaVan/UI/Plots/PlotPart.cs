using System;
using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Base type for what a plot draws in its plot part area (curves, events, areas). A part
	/// learns its plot when it is added to it and follows the plot's active state.
	/// </summary>
	public abstract class PlotPart : IDisposable
	{
		protected Plot plot;
		private bool active;

		/// <summary>
		/// Raised when the part is disposed, e.g. after it is removed from its plot.
		/// </summary>
		public event EventHandler Disposed;
		private object customData;

		public abstract PlotPartInfo getPlotPartInfo();

		/// <summary>
		/// Brings the part up to date with its data and returns the area that needs repainting.
		/// </summary>
		public abstract RectangleF Update();

		public abstract void Draw(HybridGraphics g, RectangleF paintRect);

		public abstract void DrawSelected(HybridGraphics outlineGraphics, HybridGraphics filledGraphics, RectangleF paintRect);

		/// <summary>
		/// Screen distance from the point to the part, used to find the part under the mouse.
		/// </summary>
		public abstract float distanceFromPoint(Point pt);

		public virtual bool canScroll(AxisType axisType)
		{
			return true;
		}

		internal void setPlot(Plot plot)
		{
			this.plot = plot;
		}

		/// <summary>
		/// Setting a new value raises OnActiveChanged; a repeated set does nothing.
		/// </summary>
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				if (active != value)
				{
					active = value;
					OnActiveChanged(EventArgs.Empty);
				}
			}
		}

		protected virtual void OnActiveChanged(EventArgs e)
		{
		}

		public void setCustomData(object customData)
		{
			this.customData = customData;
		}

		public object getCustomData()
		{
			return customData;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			if (Disposed != null)
				Disposed(this, EventArgs.Empty);
			GC.SuppressFinalize(this);
		}

		~PlotPart()
		{
			Dispose(false);
		}
	}
}
