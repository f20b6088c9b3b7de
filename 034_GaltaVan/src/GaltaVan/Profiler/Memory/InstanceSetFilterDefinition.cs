using System;
using System.Collections.Generic;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Filter definition that selects a given set of instances of a snapshot (for instance the
    /// instances of a root path step). The set only lives as long as the view that made it, so the
    /// definition is not persisted.
    /// </summary>
    public class InstanceSetFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly TypeInstanceId[] instances;

        private readonly ProcessSnapshotHeader snapshot;

        public InstanceSetFilterDefinition(ICollection<TypeInstanceId> instances, string name, ProcessSnapshotHeader snapshot)
            : base(name)
        {
            // The ids are copied, so later changes to the collection passed in do not reach the
            // definition.
            this.instances = new TypeInstanceId[instances.Count];
            instances.CopyTo(this.instances, 0);
            this.snapshot = snapshot;
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            return new Filter(this, comparison);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var otherSet = (InstanceSetFilterDefinition)other;
            // Same snapshot, and the same ids in any order.
            return otherSet.snapshot == this.snapshot
                && new HashSet<TypeInstanceId>(this.instances).SetEquals(otherSet.instances);
        }

        protected override int GetHashCodeNoBase()
        {
            // XOR of the id hashes does not depend on order, just as the set comparison does not.
            int hashCode = this.instances.Length;
            foreach (TypeInstanceId instanceId in this.instances)
                hashCode ^= instanceId.GetHashCode();
            return hashCode;
        }

        public override bool IsPersistable
        {
            get { return false; }
        }

        private class Filter : TypeInstancesFilter
        {
            private readonly HashSet<TypeInstanceId> instances;

            internal Filter(InstanceSetFilterDefinition definition, ProfilerComparison comparison)
                : base(comparison, definition)
            {
                // A hash set gives a quick lookup for each instance tested.
                this.instances = new HashSet<TypeInstanceId>(definition.instances);
            }

            public override bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                return this.instances.Contains(instanceId);
            }

            public override bool IsAnyInstanceIncluded
            {
                // An empty set includes no instance.
                get { return this.instances.Count > 0; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // Ids go into the hash in the order given to the constructor.
                foreach (TypeInstanceId instanceId in ((InstanceSetFilterDefinition)this.Definition).instances)
                    hashBuilder.Append(instanceId.ToValue());
                return true;
            }
        }
    }
}
