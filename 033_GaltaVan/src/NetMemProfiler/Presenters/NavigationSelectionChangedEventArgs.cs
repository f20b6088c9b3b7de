using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Handler for a navigation selection change, given the sender and the event data.
	/// </summary>
	public delegate void NavigationSelectionChangedEventHandler( object source, NavigationSelectionChangedEventArgs e );

	/// <summary>
	/// Tells that the selected instance changed; NavigationChanged is true when the set of
	/// instances that can be navigated changed with it.
	/// </summary>
	public class NavigationSelectionChangedEventArgs : System.EventArgs
	{
		public NavigationSelectionChangedEventArgs( bool navigationChanged )
		{
			this.NavigationChanged = navigationChanged;
		}

		public bool NavigationChanged { get; private set; }
	}
}
