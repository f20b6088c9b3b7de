using GaltaVan.Profiler;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The execution context and the instance filter that the compared data is limited to.
    /// </summary>
    public partial class ProfilerComparison
    {
        private ManagedExecutionContextFilter executionContextFilter = ManagedExecutionContextFilter.Empty;

        /// <summary>
        /// The process and runtime that the compared data is taken from; Empty selects all.
        /// </summary>
        public ManagedExecutionContextFilter ExecutionContextFilter
        {
            get { return this.executionContextFilter; }
            private set
            {
                value = value ?? ManagedExecutionContextFilter.Empty;
                if (this.executionContextFilter != value)
                {
                    this.executionContextFilter = value;
                    this.ExecutionContextFilterChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        public event System.EventHandler ExecutionContextFilterChanged;

        /// <summary>
        /// The filter that the whole comparison is limited to, or null when it is not filtered.
        /// </summary>
        public ITypeInstancesFilter ComparisonTypeInstancesFilter { get; private set; }

        /// <summary>
        /// Whether <paramref name="filter"/> includes the instance of the primary snapshot; false
        /// when the snapshot has no such instance.
        /// </summary>
        internal bool IsInstanceIncluded(ITypeInstancesFilter filter, TypeInstanceId instanceId)
        {
            TypeInstance instance = this.GetTypeInstance(instanceId);
            return instance != null && filter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance));
        }
    }
}
