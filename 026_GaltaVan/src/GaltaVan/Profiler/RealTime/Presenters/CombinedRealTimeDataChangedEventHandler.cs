/*
 * Event handler signature for combined real-time data changes.
 */
namespace GaltaVan.Profiler.RealTime.Presenters
{
    public delegate void CombinedRealTimeDataChangedEventHandler(object source, CombinedRealTimeDataChangedEventArgs e);
}
