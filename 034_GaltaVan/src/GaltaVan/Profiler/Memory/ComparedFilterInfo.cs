using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of the instances that a filter includes, e.g. the instances of the types of
    /// an assembly or the instances held by other instances.
    /// </summary>
    public class ComparedFilterInfo : ComparedInstanceSetInfo
    {
        private readonly TypeInstancesFilterDefinition comparisonFilter;
        private readonly ITypeInstancesFilter filter;
        private ExtendedSize? heldSize;

        public ComparedFilterInfo(TypeInstancesFilterDefinition comparisonFilter, ITypeInstancesFilter filter, string name, ComparedDataFlag infoFlags)
            : base(name, infoFlags)
        {
            this.comparisonFilter = comparisonFilter;
            this.filter = filter;
        }

        /// <summary>
        /// The definition that the filter was created from.
        /// </summary>
        public TypeInstancesFilterDefinition ComparisonFilter
        {
            get { return this.comparisonFilter; }
        }

        public ITypeInstancesFilter Filter
        {
            get { return this.filter; }
        }

        /// <summary>
        /// Neither snapshot holds an instance that the filter includes.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.LiveInstancesCount == 0 && this.DeltaLiveInstancesCount == 0; }
        }

        /// <summary>
        /// What the live instances of the filter keep alive, themselves included; null until the
        /// automatic analysis has worked it out.
        /// </summary>
        public int? HeldInstancesCount => this.heldSize?.InstancesCount;
        public long? HeldBytesCount => this.heldSize?.BytesCount;

        internal void SetHeldSize(ExtendedSize? size)
        {
            this.heldSize = size;
        }
    }
}
