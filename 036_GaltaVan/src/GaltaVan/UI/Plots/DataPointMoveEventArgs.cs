using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Event data of DataPointMoveEventHandler.
	/// </summary>
	public class DataPointMoveEventArgs : EventArgs
	{
	}
}
