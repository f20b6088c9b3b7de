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
    }
}
