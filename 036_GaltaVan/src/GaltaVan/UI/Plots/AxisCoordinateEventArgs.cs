using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Event data of AxisCoordinateEventHandler.
	/// </summary>
	public class AxisCoordinateEventArgs : EventArgs
	{
	}
}
