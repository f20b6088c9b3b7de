/*
 * Event handler delegate whose event data is SessionEventArgs.
 */
namespace GaltaVan.Profiler
{
    public delegate void SessionEventHandler(object sender, SessionEventArgs e);
}
