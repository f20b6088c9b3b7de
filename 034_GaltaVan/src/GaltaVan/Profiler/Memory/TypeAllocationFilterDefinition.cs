using System.Globalization;
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that keeps the instances allocated by the methods of one type: by its
    /// top function only, or (with IncludeAllocations.Child) anywhere in the call stack.
    /// </summary>
    public class TypeAllocationFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly ManagedType m_type;
        private readonly IncludeAllocations m_includeAllocations;
        private readonly FunctionVisibilityLevel m_functionVisibilityLevel;

        public TypeAllocationFilterDefinition(ProfilerComparison comparison, ManagedType type,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel functionVisibilityLevel)
            : base(string.Format(CultureInfo.CurrentCulture, "Allocations by methods of type '{0}'",
                type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments)))
        {
            this.m_type = type;
            this.m_includeAllocations = includeAllocations;
            this.m_functionVisibilityLevel = functionVisibilityLevel;
        }

        /// <summary>
        /// The type is one of this session's.
        /// </summary>
        public override bool IsSessionSpecific
        {
            get { return true; }
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var otherDefinition = (TypeAllocationFilterDefinition)other;
            // The type, allocation mode and visibility level all decide equality.
            return otherDefinition.m_type == this.m_type
                && otherDefinition.m_includeAllocations == this.m_includeAllocations
                && otherDefinition.m_functionVisibilityLevel == this.m_functionVisibilityLevel;
        }

        protected override int GetHashCodeNoBase()
        {
            // Hashing the type alone stays in step with Equals, which always requires the same
            // type.
            return this.m_type.GetHashCode();
        }

        private sealed class Filter : TypeInstancesFilter
        {
            private readonly TypeAllocationFilterDefinition definition;

            internal Filter(TypeAllocationFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                this.definition = definition;
            }

            public override bool IsCallStackIncluded(CallStack callStack)
            {
                // Whether the stack counts depends on the stored allocation mode and visibility
                // level.
                return this.Process.CallStacksContainsType(callStack, this.definition.m_type,
                    this.definition.m_includeAllocations, this.definition.m_functionVisibilityLevel);
            }

            public override bool IsAnyCallStackIncluded
            {
                // True for any definition; each stack is decided by IsCallStackIncluded.
                get { return true; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // The same three values as Equals go into the hash.
                hashBuilder.Append(this.definition.m_type.Id.ToUInt32());
                hashBuilder.Append((int)this.definition.m_includeAllocations);
                hashBuilder.Append((int)this.definition.m_functionVisibilityLevel);
                return true;
            }
        }
    }
}
