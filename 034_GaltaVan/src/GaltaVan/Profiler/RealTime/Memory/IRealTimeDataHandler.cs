using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// What a real-time entry is collected for: the resource kind of a runtime (or of the whole
    /// process) whose data the entry's buffers hold.
    /// </summary>
    public interface IRealTimeDataHandler
    {
        /// <summary>The runtime the data is collected in, or null for the whole process.</summary>
        ManagedRuntime ExecutionContext { get; }
    }
}
