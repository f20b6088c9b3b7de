/*
 * A filter definition that keeps instances allocated by a method whose module has source.
 * CreateFilter builds a new private Filter for each comparison, and that filter decides each case
 * from the top frame of the allocation call stack. The definition adds no settings of its own, so
 * beyond what the base class checks, any two definitions of this type compare equal and share a
 * hash code. It can be persisted and rebuilt through the reader constructor.
 */
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Defines a filter that includes all instances allocated by methods for which there is source code.
    /// </summary>
    public class SourceAllocsInstancesFilter : TypeInstancesFilterDefinition
    {
        /// <summary>
        /// Creates a <see cref="SourceAllocsInstancesFilter"/> instance.
        /// </summary>
        public SourceAllocsInstancesFilter() : base("Instances allocated by methods with source")
        {
        }

        /// <summary>
        /// The base class restores its state from reader; this type has nothing of its own to read.
        /// </summary>
        internal SourceAllocsInstancesFilter(Serialization.HierarchicalReader reader) : base(reader)
        {
        }

        /// <inheritdoc />
        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, Threading.OpInfoToken opInfo)
        {
            return new Filter(comparison, this);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // The class holds no fields of its own, so there is nothing more to compare once the
            // base check has run.
            return true;
        }

        protected override int GetHashCodeNoBase()
        {
            // Hashing the runtime type gives every instance of this class the same value, which
            // matches EqualsNoBase always returning true.
            return this.GetType().GetHashCode();
        }

        /// <inheritdoc />
        public override bool IsPersistable => true;

        private class Filter : TypeInstancesFilter
        {
            internal Filter(ProfilerComparison comparison, SourceAllocsInstancesFilter definition)
                : base(comparison, definition)
            {
            }

            /// <summary>
            /// Reports that some call stacks can pass, even though each one is still checked on its
            /// own.
            /// </summary>
            public override bool IsAnyCallStackIncluded => true;

            public override bool IsCallStackIncluded(CallStack callStack)
            {
                // Only the top node is examined; deeper frames never affect the result.
                var topNode = callStack.TopNode;

                if (topNode.HasFrame)
                {
                    var f = callStack.GetCallStackFrame(topNode);

                    if (f != null)
                    {
                        // A frame whose function has no module counts as having no source and is
                        // left out.
                        return f.Function.Module?.HasSource ?? false;
                    }
                }

                return false;
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // Returns true without adding anything to hashBuilder.
                return true;
            }
        }
    }
}
