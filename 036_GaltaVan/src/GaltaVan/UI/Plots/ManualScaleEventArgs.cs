using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Names the scale end that a manual scaling drag moves.
	/// </summary>
	public class ManualScaleEventArgs : EventArgs
	{
		private ScaleEnd m_scaleEnd;

		public ManualScaleEventArgs( ScaleEnd scaleEnd )
		{
			m_scaleEnd = scaleEnd;
		}

		public ScaleEnd ScaleEnd
		{
			get { return m_scaleEnd; }
		}
	}
}
