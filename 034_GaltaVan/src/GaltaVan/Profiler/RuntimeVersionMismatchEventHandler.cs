/*
 * Event handler delegate whose event data is RuntimeVersionMismatchEventArgs.
 */
namespace GaltaVan.Profiler
{
    public delegate void RuntimeVersionMismatchEventHandler(object sender, RuntimeVersionMismatchEventArgs e);
}
