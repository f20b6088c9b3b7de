/*
 * Carries the amount a scale was scrolled to event handlers, read through ScrollAmount.
 */
using System;

namespace GaltaVan.UI.Plots
{
	public sealed class ScaleScrollEventArgs : EventArgs
	{
		public double m_scrollAmount = 0;

		public ScaleScrollEventArgs( double scrollAmount )
		{
			this.m_scrollAmount = scrollAmount;
		}

		public double ScrollAmount
		{
			get
			{
				return m_scrollAmount;
			}
		}
	}
}
