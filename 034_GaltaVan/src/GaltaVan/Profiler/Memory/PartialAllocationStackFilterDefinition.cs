using System.Collections.Generic;
using System.Linq;
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that keeps the instances whose allocation call stack runs through one of
    /// the function sequences of a methods view item (see ProfiledProcess.MatchStackFunctions).
    /// </summary>
    public class PartialAllocationStackFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly List<IList<FunctionBase>> m_stacks;
        private readonly IncludeAllocations m_includeAllocations;
        private readonly FunctionVisibilityLevel m_framesVisibilityLevel;

        public PartialAllocationStackFilterDefinition(ProfilerComparison comparison,
            IList<IList<FunctionBase>> stacks, IList<IList<FunctionBase>> mergedStacks,
            IncludeAllocations includeAllocations, FunctionVisibilityLevel framesVisibilityLevel)
            : base("Allocations by call stack")
        {
            // Stacks and merged stacks are matched alike, so they are kept in one list, stacks
            // first; Equals depends on that order.
            this.m_stacks = stacks.Concat(mergedStacks).ToList();
            this.m_includeAllocations = includeAllocations;
            this.m_framesVisibilityLevel = framesVisibilityLevel;
        }

        /// <summary>
        /// The functions are this session's.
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
            var otherDefinition = (PartialAllocationStackFilterDefinition)other;
            // Stacks are compared pairwise in list order, each one function by function.
            return otherDefinition.m_includeAllocations == this.m_includeAllocations
                && otherDefinition.m_framesVisibilityLevel == this.m_framesVisibilityLevel
                && otherDefinition.m_stacks.Count == this.m_stacks.Count
                && otherDefinition.m_stacks.Zip(this.m_stacks, (a, b) => a.SequenceEqual(b)).All(e => e);
        }

        protected override int GetHashCodeNoBase()
        {
            // Only the count: coarse, but equal definitions always have equal counts.
            return this.m_stacks.Count;
        }

        private sealed class Filter : TypeInstancesFilter
        {
            private readonly PartialAllocationStackFilterDefinition definition;

            internal Filter(PartialAllocationStackFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                this.definition = definition;
            }

            public override bool IsCallStackIncluded(CallStack callStack)
            {
                var definition = this.definition;
                // A call stack passes when any one stack matches it; the visibility level is
                // passed for both level arguments.
                return definition.m_stacks.Any(s => this.Process.MatchStackFunctions(s, false, callStack,
                    definition.m_includeAllocations, definition.m_framesVisibilityLevel, definition.m_framesVisibilityLevel));
            }

            public override bool IsAnyCallStackIncluded
            {
                // Stays true even with no stacks, though then no call stack matches.
                get { return true; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                foreach (var stack in this.definition.m_stacks)
                {
                    foreach (var function in stack)
                        hashBuilder.Append(function == null ? 0u : function.Id);
                }
                // The settings follow all function ids, so they also set the hash apart.
                hashBuilder.Append((int)this.definition.m_includeAllocations);
                hashBuilder.Append((int)this.definition.m_framesVisibilityLevel);
                return true;
            }
        }
    }
}
