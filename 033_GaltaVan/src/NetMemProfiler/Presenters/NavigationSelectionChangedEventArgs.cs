using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Handler for a navigation selection change, given the sender and the event data.
	/// </summary>
	public delegate void NavigationSelectionChangedEventHandler( object source, NavigationSelectionChangedEventArgs e );
}
