/*
 * Event handler delegate whose event data is StatusMessageEventArgs.
 */
namespace GaltaVan.Profiler
{
    public delegate void StatusMessageEventHandler(object sender, StatusMessageEventArgs e);
}
