using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A resource kind (KindId) that the agent counts instances under, in a runtime or, with a null
    /// runtime, in the whole process. Real-time entries and summaries are kept per kind.
    /// </summary>
    public sealed class ResourceDescriptor : IRealTimeDataHandler
    {
        internal ResourceDescriptor(ManagedRuntime runtime, uint kindId)
        {
            this.ExecutionContext = runtime;
            this.KindId = kindId;
        }

        public ManagedRuntime ExecutionContext { get; }

        internal uint KindId { get; }
    }
}
