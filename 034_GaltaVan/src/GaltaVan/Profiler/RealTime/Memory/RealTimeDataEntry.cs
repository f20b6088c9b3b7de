using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// One entry of real-time data (a type, a resource, a summary or a runtime), with the buffers
    /// its subclass keeps per report.
    /// </summary>
    public abstract class RealTimeDataEntry
    {
        protected RealTimeDataEntry(ManagedRuntime executionContext)
        {
            this.ExecutionContext = executionContext;
        }

        protected RealTimeDataEntry(IRealTimeDataHandler handler)
            : this(handler.ExecutionContext)
        {
            this.ResourceKind = (ResourceDescriptor)handler;
        }

        /// <summary>The resource kind the entry is collected for; null for a runtime entry.</summary>
        internal ResourceDescriptor ResourceKind { get; }

        /// <summary>
        /// The runtime whose data this entry holds, or null for data of the whole process. An
        /// execution context filter tells from it whether the entry is included.
        /// </summary>
        public ManagedRuntime ExecutionContext { get; }
    }
}
