using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Carries the whole set of plot parts selected or hovered, which may be empty.
	/// </summary>
	public class PlotPartsEventArgs : EventArgs
	{
		private PlotPart[] m_plotParts;

		public PlotPartsEventArgs( PlotPart[] plotParts )
		{
			m_plotParts = plotParts;
		}

		public PlotPart[] PlotParts
		{
			get { return m_plotParts; }
		}
	}
}
