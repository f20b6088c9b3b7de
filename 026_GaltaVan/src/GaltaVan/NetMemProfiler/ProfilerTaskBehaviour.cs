/*
 * Whether a profiler task runs normally or blocks the main thread.
 */
#region Using Directives


#endregion

namespace GaltaVan.NetMemProfiler
{
    public enum ProfilerTaskBehaviour
    {
        Normal,
        BlocksMainThread
    }
}
