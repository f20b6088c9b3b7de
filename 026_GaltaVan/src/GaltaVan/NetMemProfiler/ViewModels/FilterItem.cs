using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A saved instance filter in the instance set picker, shown by its name. Items of the same
    /// filter definition are equal.
    /// </summary>
    public sealed class FilterItem : InstanceSetItem
    {
        public FilterItem(TypeInstancesFilterDefinition filter)
            : base(filter.Name)
        {
            this.Filter = filter;
        }

        public TypeInstancesFilterDefinition Filter { get; }

        public override bool Equals(object obj)
        {
            return obj is FilterItem other && Equals(other.Filter, this.Filter);
        }

        public override int GetHashCode()
        {
            return this.Filter?.GetHashCode() ?? 0;
        }
    }
}
