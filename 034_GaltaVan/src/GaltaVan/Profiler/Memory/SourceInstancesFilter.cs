/*
 * A filter definition that keeps instances and allocations of types whose module has source.
 * CreateFilter builds a new private Filter for each comparison, and that filter judges each type
 * by its own module alone, not by any call stack. The definition adds no settings of its own, so
 * any two definitions of this type compare equal and share a hash code. It can be persisted and
 * rebuilt through the reader constructor.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using System;
using System.ComponentModel.Composition;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Defines a filter that includes all instances for which there is source code.
    /// </summary>
    public class SourceInstancesFilter : TypeInstancesFilterDefinition
    {
        /// <summary>
        /// Creates a <see cref="SourceInstancesFilter"/> instance.
        /// </summary>
        public SourceInstancesFilter() : base("Instances and allocations of types with source")
        {
        }

        /// <summary>
        /// The base class restores its state from reader; this type has nothing of its own to read.
        /// </summary>
        internal SourceInstancesFilter(Serialization.HierarchicalReader reader) : base(reader)
        {
        }

        /// <inheritdoc />
        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, Threading.OpInfoToken opInfo)
        {
            return new Filter(comparison, this);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // No fields of its own, so nothing more needs comparing.
            return true;
        }

        protected override int GetHashCodeNoBase()
        {
            // Every instance of this class shares this hash, which matches EqualsNoBase returning
            // true.
            return this.GetType().GetHashCode();
        }

        /// <inheritdoc />
        public override bool IsPersistable => true;

        private class Filter : TypeInstancesFilter
        {
            internal Filter(ProfilerComparison comparison, SourceInstancesFilter definition)
                : base(comparison, definition)
            {
            }

            public override bool IsTypeIncluded(ManagedType type)
            {
                // A type with no module is treated as having no source and is left out.
                return type.Module?.HasSource ?? false;
            }

            /// <summary>
            /// Reports that some types can pass, even though each one is still checked on its own.
            /// </summary>
            public override bool IsAnyTypeIncluded => true;

            public override bool AppendInstancesHash(IO.HashBuilder hashBuilder)
            {
                return true;
            }
        }
    }
}
