namespace GaltaVan.Profiler.Memory
{
    using GaltaVan.IO;
    using GaltaVan.Metadata.Managed;

    /// <summary>
    /// The filter of a <see cref="SingleTypeInstancesFilterDefinition"/>: the instances of one
    /// managed type.
    /// </summary>
    public class SingleTypeInstancesFilter : TypeInstancesFilter
    {
        private readonly ManagedType m_type;

        internal SingleTypeInstancesFilter(SingleTypeInstancesFilterDefinition definition, ProfilerComparison comparison, ManagedType type)
            : base(comparison, definition)
        {
            m_type = type;
        }

        public override bool IsTypeIncluded(ManagedType type)
        {
            return type == m_type;
        }

        public override bool IsAnyTypeIncluded
        {
            get { return true; }
        }

        public override bool IsTypeExcluded(ManagedType type)
        {
            // The exact complement of IsTypeIncluded.
            return type != m_type;
        }

        public override bool AppendInstancesHash(HashBuilder hashBuilder)
        {
            // The type id alone identifies this filter's instances.
            hashBuilder.Append(m_type.Id.ToUInt32());
            return true;
        }
    }
}
