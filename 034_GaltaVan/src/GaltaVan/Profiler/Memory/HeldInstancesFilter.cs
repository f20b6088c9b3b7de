/*
 * Filter that includes exactly the instances in a precomputed set and includes nothing by type or
 * allocation. Its type and allocation queries return fixed answers that include nothing, and
 * BeginFiltering and EndFiltering do nothing. It contributes to the instances hash only when it
 * was built with a Hash128.
 */
using GaltaVan.IO;

namespace GaltaVan.Profiler.Memory
{
    partial class ProfilerComparison
    {
        internal class HeldInstancesFilter : ITypeInstancesFilter
        {
            private readonly TypeInstancesFilterDefinition m_definition;
            private readonly InstanceSet includedInstances;

            readonly Hash128 hash;
            /// <summary>
            /// False unless the three-argument constructor ran; the two-argument constructor leaves
            /// both hash and hasHash at their defaults.
            /// </summary>
            readonly bool hasHash;

            internal HeldInstancesFilter(TypeInstancesFilterDefinition definition, InstanceSet heldByInstances)
            {
                this.m_definition = definition;
                includedInstances = heldByInstances;
            }

            internal HeldInstancesFilter(TypeInstancesFilterDefinition definition, InstanceSet heldByInstances, Hash128 implementationUids)
            {
                this.m_definition = definition;
                includedInstances = heldByInstances;
                this.hash = implementationUids;
                hasHash = true;
            }

            internal InstanceSet HeldInstances => includedInstances;

            public virtual bool IsInstanceIncluded(TypeInstanceId instanceId, GaltaVan.Metadata.Managed.ManagedType type, CallStack callStack, int generation)
            {
                // Membership in the held set is the only test; the type, call stack and generation
                // arguments are ignored.
                return includedInstances.Contains(instanceId);
            }

            public bool IsAnyInstanceIncluded => true;

            public bool IsTypeIncluded(GaltaVan.Metadata.Managed.ManagedType type)
            {
                // Always false, and IsAnyTypeIncluded is false as well, so no type is included as
                // a whole and inclusion comes only from instance membership.
                return false;
            }

            public bool IsAnyTypeIncluded => false;

            public virtual bool IsTypeExcluded(GaltaVan.Metadata.Managed.ManagedType type)
            {
                return false;
            }

            public PartialTypeCallStackFlags IsAllocationIncluded(GaltaVan.Metadata.Managed.ManagedType type, CallStack callStack, CompactComparedInfo partialCallStackInfo)
            {
                // Returns None for every allocation, matching AllocationsIncluded.
                return PartialTypeCallStackFlags.None;
            }

            public PartialTypeCallStackFlags AllocationsIncluded => PartialTypeCallStackFlags.None;

            public TypeInstancesFilterDefinition Definition => m_definition;


            public virtual bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                // With a stored hash, both halves of the Hash128 are appended and true is
                // returned. Otherwise nothing is appended, and false reports that no hash is
                // available.
                if (hasHash)
                {
                    hashBuilder.Append(hash.Value1);
                    hashBuilder.Append(hash.Value2);
                    return true;
                }

                return false;
            }

            public void BeginFiltering()
            {

            }

            public void EndFiltering()
            {

            }
        }

    }

}
