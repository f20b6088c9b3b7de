/*
 * Lists autoscale modes for a real-time chart axis; Undefined is pinned to zero, so a default
 * value means no mode.
 */
namespace GaltaVan.Profiler.RealTime.Presenters
{
    public enum AxisAutoscale
    {
        Undefined = 0,
        MinMax,
        MinMaxAll,
        MaxLockedRange,
        LastPointLockedRange,
        Max,
        None,
        Scroll,
        AutoscaleXRight,
        LockXAxisRange,
        AutoscaleXSettings
    }

}
