/*
 * Handler signature for display state events, carrying DisplayStateEventArgs.
 */
namespace GaltaVan.UI
{
	public delegate void DisplayStateEventHandler(object source, DisplayStateEventArgs e);
}
