using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A real-time entry for a set of instances (of a managed type or an unmanaged resource).
    /// </summary>
    public abstract class RealTimeInstanceSetEntry : RealTimeDataEntry
    {
        protected RealTimeInstanceSetEntry(ManagedRuntime executionContext)
            : base(executionContext)
        {
        }

        protected RealTimeInstanceSetEntry(IRealTimeDataHandler handler)
            : base(handler)
        {
        }
    }
}
