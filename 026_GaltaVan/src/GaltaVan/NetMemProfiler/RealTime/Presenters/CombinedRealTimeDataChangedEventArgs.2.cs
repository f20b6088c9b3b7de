/*
 * Delegate signature for handlers that take a source object and the combined real-time data change
 * arguments.
 */
namespace GaltaVan.NetMemProfiler.RealTime.Presenters {
  public delegate void CombinedRealTimeDataChangedEventHandler(object source, CombinedRealTimeDataChangedEventArgs e);
}
