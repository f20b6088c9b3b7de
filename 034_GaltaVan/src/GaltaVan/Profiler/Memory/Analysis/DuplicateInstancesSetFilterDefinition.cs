using System;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Filter definition that selects the instances of one set of duplicate instances. A set only
    /// lives as long as its analysis, so the definition is not persisted.
    /// </summary>
    public class DuplicateInstancesSetFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly DuplicateInstancesSet instancesSet;

        /// <summary>
        /// A set without a type, or a null snapshot, gives an empty name in the title. The count
        /// uses N0 with formatProvider, so 12345 reads "12,345" in an English culture.
        /// </summary>
        public DuplicateInstancesSetFilterDefinition(DuplicateInstancesSet instancesSet, ProcessSnapshotHeader snapshot, IFormatProvider formatProvider)
            : base(string.Format(formatProvider, "Duplicate {0} instances ({1:N0} instances, snapshot {2})",
                instancesSet.Type != null ? instancesSet.Type.NestedName : "", instancesSet.Instances.Count, snapshot != null ? snapshot.Name : ""))
        {
            this.instancesSet = instancesSet;
        }

        public DuplicateInstancesSet InstancesSet
        {
            get { return this.instancesSet; }
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            // Compares the sets by reference, so two definitions are equal only for the same set
            // object.
            return ((DuplicateInstancesSetFilterDefinition)other).instancesSet == this.instancesSet;
        }

        protected override int GetHashCodeNoBase()
        {
            // The hash goes by instancesSet alone, the same value EqualsNoBase compares.
            return this.instancesSet.GetHashCode();
        }

        public override bool IsPersistable
        {
            get { return false; }
        }

        private class Filter : TypeInstancesFilter
        {
            private readonly System.Collections.Generic.HashSet<TypeInstanceId> instances;

            internal Filter(DuplicateInstancesSetFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                // The ids are copied into a hash set so that each IsInstanceIncluded call is one
                // hash lookup. Ids added to the set's Instances afterwards are not seen by this
                // filter.
                this.instances = new System.Collections.Generic.HashSet<TypeInstanceId>(definition.instancesSet.Instances);
            }

            public override bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                return this.instances.Contains(instanceId);
            }

            public override bool IsAnyInstanceIncluded
            {
                get { return this.instances.Count > 0; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // Hashes the set's own Instances rather than the hash set, so the hash follows the
                // order of the set.
                foreach (TypeInstanceId instanceId in ((DuplicateInstancesSetFilterDefinition)this.Definition).instancesSet.Instances)
                    hashBuilder.Append(instanceId.ToValue());
                return true;
            }
        }
    }
}
