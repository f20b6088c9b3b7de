using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using System.Globalization;

namespace GaltaVan.Profiler.Memory.Filters
{
    /// <summary>
    /// Filter definition that selects the instances of one GC generation, numbered as the instance
    /// states give it: 0 to 2, and 3 for the large object heap. Stored by its generation.
    /// </summary>
    public class GenerationFilterDefinition : TypeInstancesFilterDefinition
    {
        /// <summary>
        /// Not readonly: ReadCore sets it when the definition is read back.
        /// </summary>
        private int generation;

        public GenerationFilterDefinition(int generation)
            : base(GetDefinitionName(generation))
        {
            this.generation = generation;
        }

        /// <summary>
        /// The generation stays 0 here and is set only by ReadCore.
        /// </summary>
        internal GenerationFilterDefinition(Serialization.HierarchicalReader reader)
            : base(reader)
        {
        }

        private static string GetDefinitionName(int generation)
        {
            // 3 is shown as the large object heap; every other value, even one outside 0 to 3,
            // reads "Generation #n".
            return generation == 3 ? "Large object heap instances" : string.Format(CultureInfo.CurrentCulture, "Generation #{0} instances", generation);
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return ((GenerationFilterDefinition)other).generation == this.generation;
        }

        protected override int GetHashCodeNoBase()
        {
            // The generation itself is the hash, so equal definitions hash alike.
            return this.generation;
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        internal override void WriteCore(Serialization.HierarchicalWriter writer)
        {
            // The key must match the one ReadCore reads.
            writer.Write("Generation", generation);
        }

        internal override void ReadCore(Serialization.HierarchicalReader reader)
        {
            generation = reader.ReadInt("Generation");
        }

        private class Filter : TypeInstancesFilter
        {
            private readonly int m_generation;

            internal Filter(GenerationFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                m_generation = definition.generation;
            }

            public override bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                // Only the generation passed in decides; the id, type and call stack are ignored.
                return generation == m_generation;
            }

            public override bool IsAnyInstanceIncluded
            {
                get { return true; }
            }

            /// <summary>
            /// Of the allocations of a type or call stack, only the count of this generation.
            /// </summary>
            public override PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
            {
                return AllocationsIncluded;
            }

            public override PartialTypeCallStackFlags AllocationsIncluded
            {
                get
                {
                    switch (m_generation)
                    {
                        case 0: return PartialTypeCallStackFlags.Gen0AllocsCount;
                        case 1: return PartialTypeCallStackFlags.Gen1AllocsCount;
                        case 2: return PartialTypeCallStackFlags.Gen2AllocsCount;
                        case 3: return PartialTypeCallStackFlags.LargeAllocsCount;
                        // A generation outside 0 to 3 includes no allocation count at all.
                        default: return PartialTypeCallStackFlags.None;
                    }
                }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // Only the generation goes into the hash, as only it tells two of these filters
                // apart.
                hashBuilder.Append(m_generation);
                return true;
            }
        }
    }
}
