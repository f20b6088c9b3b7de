using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Names the plot part an event is about, e.g. the part just removed from a plot.
	/// </summary>
	public class PlotPartEventArgs : EventArgs
	{
		private PlotPart m_plotPart;

		public PlotPartEventArgs( PlotPart plotPart )
		{
			m_plotPart = plotPart;
		}

		public PlotPart PlotPart
		{
			get { return m_plotPart; }
		}
	}
}
