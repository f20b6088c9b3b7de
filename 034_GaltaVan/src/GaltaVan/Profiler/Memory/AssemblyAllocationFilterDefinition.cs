using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;
using GaltaVan.Threading;
using System.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that keeps allocations made by methods of one assembly, matched by its
    /// full name.
    /// </summary>
    public class AssemblyAllocationFilterDefinition : TypeInstancesFilterDefinition
    {
        private string m_assemblyName;
        private IncludeAllocations m_includeAllocations;
        private FunctionVisibilityLevel m_functionVisibilityLevel;

        /// <summary>
        /// Stores the assembly's full name rather than the assembly, so the definition does not
        /// hold on to one session's metadata.
        /// </summary>
        public AssemblyAllocationFilterDefinition(
            ManagedAssembly assembly,
            IncludeAllocations includeAllocations,
            FunctionVisibilityLevel functionVisibilityLevel)
            : base($"Allocations by methods in assembly '{assembly.FullName}'")
        {
            ArgumentChecker.NotNull(assembly, nameof(assembly));
            m_assemblyName = assembly.FullName;
            m_includeAllocations = includeAllocations;
            m_functionVisibilityLevel = functionVisibilityLevel;
        }

        internal AssemblyAllocationFilterDefinition(HierarchicalReader reader) : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // Matching by full name lets a saved definition be reapplied to a new session; it
            // yields no filter when that assembly is not loaded.
            var asm = comparison.PrimaryProcess.GetMatchingAssembly(this.m_assemblyName);
            return asm != null ? new Filter(this, comparison, asm) : null;
        }

        /// <summary>
        /// Equal definitions always share a name, so hashing only the name in GetHashCodeNoBase
        /// stays consistent with this.
        /// </summary>
        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var otherFilterDefinition = (AssemblyAllocationFilterDefinition)other;

            return otherFilterDefinition.m_assemblyName == this.m_assemblyName &&
                this.m_functionVisibilityLevel == otherFilterDefinition.m_functionVisibilityLevel &&
                this.m_includeAllocations == otherFilterDefinition.m_includeAllocations;
        }

        /// <summary>
        /// Definitions that differ only in the two enum settings get the same hash but stay
        /// unequal.
        /// </summary>
        protected override int GetHashCodeNoBase()
        {
            return this.m_assemblyName.GetHashCode();
        }

        public override bool IsPersistable
        {
            get { return true; }
        }

        [DebuggerNonUserCode]
        internal override void WriteCore(HierarchicalWriter writer)
        {
            // The keys must match those ReadCore reads. The enums are stored as ints, so
            // renumbering their members changes what saved definitions mean.
            writer.Write("AssemblyName", this.m_assemblyName);
            writer.Write("FunctionVisibility", (int)this.m_functionVisibilityLevel);
            writer.Write("IncludeAllocations", (int)this.m_includeAllocations);
        }

        [DebuggerNonUserCode]
        internal override void ReadCore(HierarchicalReader reader)
        {
            this.m_assemblyName = reader.ReadString("AssemblyName");
            // Stored ints are cast back without a range check.
            this.m_functionVisibilityLevel = (FunctionVisibilityLevel)reader.ReadInt("FunctionVisibility");
            this.m_includeAllocations = (IncludeAllocations)reader.ReadInt("IncludeAllocations");
        }

        class Filter : TypeInstancesFilter
        {
            private readonly ManagedAssembly m_assembly;
            private readonly IncludeAllocations m_includeAllocations;
            private readonly FunctionVisibilityLevel m_functionVisibilityLevel;

            internal Filter(AssemblyAllocationFilterDefinition definition, ProfilerComparison comparison, ManagedAssembly assembly)
                : base(comparison, definition)
            {
                // The settings are copied, so later changes to the definition's fields do not
                // reach an existing filter.
                this.m_assembly = assembly;
                this.m_includeAllocations = definition.m_includeAllocations;
                this.m_functionVisibilityLevel = definition.m_functionVisibilityLevel;
            }

            public override bool IsCallStackIncluded(CallStack callStack)
            {
                return base.Process.CallStackContainsAssembly(callStack, this.m_assembly, this.m_includeAllocations, this.m_functionVisibilityLevel);
            }

            public override bool IsAnyCallStackIncluded => true;

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // Hashes the resolved assembly's Uid rather than its name, so the hash names the
                // assembly found in this comparison's process.
                hashBuilder.Append(this.m_assembly.Uid);
                hashBuilder.Append((int)this.m_includeAllocations);
                hashBuilder.Append((int)this.m_functionVisibilityLevel);
                return true;
            }
        }
    }
}
