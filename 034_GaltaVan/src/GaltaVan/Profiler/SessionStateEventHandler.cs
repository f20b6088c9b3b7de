/*
 * Event handler delegate whose event data is SessionStateEventArgs.
 */
namespace GaltaVan.Profiler
{
    public delegate void SessionStateEventHandler(object sender, SessionStateEventArgs e);
}
