/*
 * Event handler delegate whose data is SingleProcessApplicationRunningEventArgs.
 */
namespace GaltaVan.Profiler
{
    public delegate void SingleProcessApplicationRunningEventHandler(object sender, SingleProcessApplicationRunningEventArgs e);
}
