using System;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The event being moved and its position; a handler of the moving event may change pos to
	/// hold the event at another place.
	/// </summary>
	public class EventMoveEventArgs : EventArgs
	{
		public int eventIndex;
		public double pos;
	}
}
