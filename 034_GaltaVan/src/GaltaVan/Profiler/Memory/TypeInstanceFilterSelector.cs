using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Selects the instances of a comparison's primary snapshot, as the comparison sees them
    /// (limited to its execution context), and performs an action on each one selected.
    /// </summary>
    internal sealed class TypeInstanceFilterSelector
    {
        private readonly ProfilerComparison comparison;

        internal TypeInstanceFilterSelector(ProfilerComparison comparison)
        {
            this.comparison = comparison;
        }

        /// <summary>
        /// What the action is told of an instance: its id, the id of its type and its state in
        /// the comparison.
        /// </summary>
        internal struct InstanceRecord
        {
            internal readonly uint TypeInstanceId;
            internal readonly RuntimeTypeId TypeId;
            internal readonly InstanceState State;

            internal InstanceRecord(uint typeInstanceId, RuntimeTypeId typeId, InstanceState state)
            {
                this.TypeInstanceId = typeInstanceId;
                this.TypeId = typeId;
                this.State = state;
            }
        }

        /// <summary>
        /// Performs <paramref name="action"/> on every instance that <paramref name="filter"/>
        /// includes (all when null), that is reachable or unreachable as asked, new when
        /// <paramref name="onlyNew"/> is set, and among <paramref name="instanceIds"/> unless that
        /// is null. Returns the results of the action that are not null.
        /// </summary>
        internal List<object> PerformActionIf<TUserState>(
            ITypeInstancesFilter filter,
            bool includeReachable,
            bool includeUnreachable,
            bool onlyNew,
            ICollection<TypeInstanceId> instanceIds,
            Func<InstanceRecord, TUserState, object> action,
            TUserState userState,
            OpInfoToken token)
        {
            var results = new List<object>();
            ManagedExecutionContextFilter executionContextFilter = this.comparison.ExecutionContextFilter;

            foreach (TypeInstance snapshotInstance in this.comparison.PrimarySnapshot.Instances.Instances)
            {
                token.CheckCancelled();

                TypeInstance instance = this.comparison.GetTypeInstance(snapshotInstance.InstanceId);
                if (instance == null || !executionContextFilter.IsIncluded(instance.Runtime))
                    continue;
                if (instance.IsReachable ? !includeReachable : !includeUnreachable)
                    continue;
                if (onlyNew && !instance.IsNew)
                    continue;
                if (instanceIds != null && !instanceIds.Contains(instance.InstanceId))
                    continue;
                if (filter != null && !filter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance.State)))
                    continue;

                object result = action(new InstanceRecord(instance.InstanceId.ToValue(), instance.RuntimeType.TypeId, instance.State), userState);
                if (result != null)
                    results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// The generation bits of a state: LargeOrGen1 counts 1, LargeOrGen2 counts 2, and both
        /// together (3) mark a large instance.
        /// </summary>
        internal static int GetGeneration(InstanceState state)
        {
            return ((state & InstanceState.LargeOrGen1) != 0 ? 1 : 0) + ((state & InstanceState.LargeOrGen2) != 0 ? 2 : 0);
        }
    }
}
