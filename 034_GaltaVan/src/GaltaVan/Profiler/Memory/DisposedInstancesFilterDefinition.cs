using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that selects the instances that have been disposed (their state says so).
    /// It has no settings, so all such definitions are equal.
    /// </summary>
    public class DisposedInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        public DisposedInstancesFilterDefinition()
            : base("Disposed instances")
        {
        }

        /// <summary>
        /// There are no settings to read.
        /// </summary>
        internal DisposedInstancesFilterDefinition(Serialization.HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return true;
        }

        protected override int GetHashCodeNoBase()
        {
            return 0;
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        private class Filter : TypeInstancesFilter
        {
            internal Filter(DisposedInstancesFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
            }

            public override bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                // An id that the comparison cannot resolve is excluded. Disposed is tested as a
                // flag, so other state bits do not affect the result.
                TypeInstance instance = this.Comparison.GetTypeInstance(instanceId);
                return instance != null && (instance.State & InstanceState.Disposed) != 0;
            }

            public override bool IsAnyInstanceIncluded
            {
                get { return true; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // The result depends only on instance state, so the constant flag value is enough
                // to identify this filter's selection.
                hashBuilder.Append((int)InstanceState.Disposed);
                return true;
            }
        }
    }
}
