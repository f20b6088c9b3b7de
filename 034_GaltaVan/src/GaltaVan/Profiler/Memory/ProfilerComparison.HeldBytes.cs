using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The held sizes of groups of instances of the primary snapshot (the instances of a type),
    /// calculated by the analysers and shown with the compared types.
    /// </summary>
    public partial class ProfilerComparison
    {
        /// <summary>
        /// The held size of each group of the reachable instances of the primary snapshot: the
        /// instances that only the instances of the group keep alive, themselves included.
        /// <paramref name="getGroup"/> gives the group of an instance, and is told whether the
        /// execution context filter includes the instance.
        /// </summary>
        internal IDictionary<TKey, ExtendedSize> CalculateGroupHeldBytes<TKey>(Func<TypeInstanceId, bool, TKey> getGroup, OpInfoToken opInfo)
        {
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            var groups = new Dictionary<TKey, List<TypeInstanceId>>();
            foreach (TypeInstance instance in snapshot.Instances)
            {
                if (!instance.IsReachable)
                    continue;

                TKey key = getGroup(instance.InstanceId, this.ExecutionContextFilter.IsIncluded(instance.Runtime));
                List<TypeInstanceId> members;
                if (!groups.TryGetValue(key, out members))
                    groups.Add(key, members = new List<TypeInstanceId>());
                members.Add(instance.InstanceId);
            }

            var sizes = new Dictionary<TKey, ExtendedSize>(groups.Count);
            foreach (KeyValuePair<TKey, List<TypeInstanceId>> group in groups)
            {
                var held = new InstanceSet();
                long heldBytes = CalculateHeldInstances(snapshot, group.Value, held, opInfo);
                sizes.Add(group.Key, new ExtendedSize(held.Count, heldBytes));
            }
            return sizes;
        }

        /// <summary>
        /// Gives each compared type its held size; the types left out have none.
        /// </summary>
        internal void SetHeldTypes(IDictionary<ManagedType, ExtendedSize> heldTypes)
        {
            foreach (ComparedTypeInfo typeInfo in this.GetComparedTypes())
            {
                ExtendedSize size;
                typeInfo.SetHeldSize(heldTypes.TryGetValue(typeInfo.TypeInfo, out size) ? size : (ExtendedSize?)null);
            }
        }

        /// <summary>
        /// True when the compared filter already has its held size.
        /// </summary>
        internal bool HasHeldBytes(TypeInstancesFilterDefinition filter)
        {
            ComparedFilterInfo info = this.GetComparedFilter(filter);
            return info != null && info.HeldBytesCount.HasValue;
        }

        internal void SetHeldBytes(TypeInstancesFilterDefinition filter, ExtendedSize heldSize)
        {
            this.GetComparedFilter(filter)?.SetHeldSize(heldSize);
        }

        /// <summary>
        /// The instances of the primary snapshot that the filter includes; only the reachable ones
        /// when <paramref name="reachableOnly"/> is set.
        /// </summary>
        internal IEnumerable<TypeInstanceId> EnumInstances(ITypeInstancesFilter filter, bool reachableOnly)
        {
            foreach (TypeInstance instance in this.primarySnapshot.Instances.Instances)
            {
                if ((!reachableOnly || instance.IsReachable) &&
                    filter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)))
                    yield return instance.InstanceId;
            }
        }

        /// <summary>
        /// Fills <paramref name="heldInstances"/> (cleared first) with what only
        /// <paramref name="holders"/> keep alive, themselves included; returns their total size.
        /// </summary>
        internal long CalculateHeldInstances(ICollection<TypeInstanceId> holders, InstanceSet heldInstances, OpInfoToken opInfo)
        {
            heldInstances.Clear();
            return CalculateHeldInstances(this.primarySnapshot.Instances, holders, heldInstances, opInfo);
        }
    }
}
