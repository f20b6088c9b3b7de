/*
 * Handler signature that carries StartupArgumentsEventArgs to subscribers.
 */
namespace GaltaVan.ApplicationFramework
{
	public delegate void StartupArgumentsEventHandler(object sender, StartupArgumentsEventArgs e);
}
