/*
 * Describes a memory filter that keeps allocations whose call stacks pass through a given
 * namespace of a given assembly, and turns that description into a live filter for a comparison.
 * The definition holds the assembly only by its full name, so that name is what gets persisted and
 * compared. CreateFilter looks the name up in the comparison's primary process and passes the
 * resolved assembly to the nested Filter. The Filter copies the remaining settings from the
 * definition and delegates each call stack test to the process.
 */
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;
using GaltaVan.Threading;
using System.Diagnostics;
using System.Text;

namespace GaltaVan.Profiler.Memory
{

    public class AssemblyAndNamespaceAllocationFilterDefinition : TypeInstancesFilterDefinition
    {

        /// <summary>
        /// Stored as the full name rather than the ManagedAssembly object; this is the value
        /// WriteCore persists and the one CreateFilter resolves against a process.
        /// </summary>
        private string m_assemblyName;
        private string m_namespace;
        private IncludeAllocations m_includeAllocations;
        private FunctionVisibilityLevel m_functionVisibilityLevel;

        public AssemblyAndNamespaceAllocationFilterDefinition(
            ManagedAssembly assembly,
            string @namespace,
            IncludeAllocations includeAllocations,
            FunctionVisibilityLevel functionVisibilityLevel)
            : base($"Allocations by methods in namespace '{@namespace}, {assembly.FullName}'")
        {

            ArgumentChecker.NotNull(assembly, nameof(assembly));
            m_assemblyName = assembly.FullName;

            m_namespace = @namespace;
            m_functionVisibilityLevel = functionVisibilityLevel;
            m_includeAllocations = includeAllocations;
        }

        internal AssemblyAndNamespaceAllocationFilterDefinition(HierarchicalReader reader) : base(reader)
        {
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // The name is resolved again each time a filter is created.
            var asm = comparison.PrimaryProcess.GetMatchingAssembly(this.m_assemblyName);

            if (asm != null)
            {
                return new Filter(this, comparison, asm);
            }
            else
            {
                // No assembly in the primary process matches the stored name, so no filter is
                // produced and callers must handle null.
                return null;
            }
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // This cast throws InvalidCastException if other is a different definition type.
            var otherFilterDefinition = (AssemblyAndNamespaceAllocationFilterDefinition)other;

            return
                otherFilterDefinition.m_assemblyName == this.m_assemblyName &&
                otherFilterDefinition.m_namespace == this.m_namespace &&
                this.m_functionVisibilityLevel == otherFilterDefinition.m_functionVisibilityLevel &&
                this.m_includeAllocations == otherFilterDefinition.m_includeAllocations;

        }

        protected override int GetHashCodeNoBase()
        {
            // Only the name and namespace feed the hash. Definitions that differ only in
            // visibility or allocation mode share a hash code but still compare unequal, which
            // keeps hash codes consistent with EqualsNoBase.
            return this.m_assemblyName.GetHashCode() + this.m_namespace.GetHashCode();
        }

        public override bool IsPersistable
        {
            get
            {
                return true;
            }
        }

        [DebuggerNonUserCode]
        internal override void WriteCore(HierarchicalWriter writer)
        {
            writer.Write("AssemblyName", this.m_assemblyName);
            writer.Write("Namespace", this.m_namespace);
            // Enums are stored as their int values under fixed keys, and ReadCore must read them
            // back under the same key names.
            writer.Write("FunctionVisibility", (int)this.m_functionVisibilityLevel);
            writer.Write("IncludeAllocations", (int)this.m_includeAllocations);
        }

        [DebuggerNonUserCode]
        internal override void ReadCore(HierarchicalReader reader)
        {
            this.m_assemblyName = reader.ReadString("AssemblyName");
            this.m_namespace = reader.ReadString("Namespace");
            this.m_functionVisibilityLevel = (FunctionVisibilityLevel)reader.ReadInt("FunctionVisibility");
            this.m_includeAllocations = (IncludeAllocations)reader.ReadInt("IncludeAllocations");
        }

        /// <summary>
        /// Live counterpart that CreateFilter builds, bound to one assembly already resolved in the
        /// comparison's primary process.
        /// </summary>
        class Filter : TypeInstancesFilter
        {
            private ManagedAssembly m_assembly;
            private string m_namespace;
            private IncludeAllocations m_includeAllocations;
            private FunctionVisibilityLevel m_functionVisibilityLevel;

            internal Filter(
                AssemblyAndNamespaceAllocationFilterDefinition definition,
                ProfilerComparison comparison,
                ManagedAssembly assembly)
                : base(comparison, definition)
            {
                this.m_assembly = assembly;
                this.m_namespace = definition.m_namespace;
                this.m_includeAllocations = definition.m_includeAllocations;
                this.m_functionVisibilityLevel = definition.m_functionVisibilityLevel;
            }

            public override bool IsCallStackIncluded(CallStack callStackProvider)
            {
                // The inclusion test is left entirely to the process's
                // CallStacksContainsNamespace, which receives the resolved assembly and all three
                // copied settings; this filter adds no logic of its own.
                return base.Process.CallStacksContainsNamespace(callStackProvider, this.m_assembly, this.m_namespace, this.m_includeAllocations, this.m_functionVisibilityLevel);
            }

            public override bool IsAnyCallStackIncluded => true;

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // The hash uses the resolved assembly's Uid rather than its name, followed by the
                // namespace as UTF-8 bytes and both enum settings as ints. Returning true reports
                // that a hash was appended.
                hashBuilder.Append(this.m_assembly.Uid);
                hashBuilder.Append(Encoding.UTF8.GetBytes(this.m_namespace));

                hashBuilder.Append((int)this.m_includeAllocations);
                hashBuilder.Append((int)this.m_functionVisibilityLevel);

                return true;
            }


        }
    }
}
