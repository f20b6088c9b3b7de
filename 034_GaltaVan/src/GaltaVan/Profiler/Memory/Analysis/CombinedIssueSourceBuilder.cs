/*
 * Accumulates call stacks, type instance ids and managed types into hash sets and turns them into
 * a CombinedIssueSource with Build. Each set is created on its first Append, so an unused category
 * stays null; Build passes that null on, and the source turns it into an empty collection. With a
 * comparison, appending an instance also appends its runtime type and creating call stack from the
 * primary process. Instance ids beyond maxInstances are dropped, but their types and stacks are
 * still collected.
 */
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Analysis
{
    class CombinedIssueSourceBuilder
    {
        internal const int DefaultMaxInstances = 100;

        private ProfilerComparison comparison;
        private ProfiledProcess process;
        private int maxInstances;
        private HashSet<CallStackId> haveCallStacks;
        private HashSet<TypeInstanceId> instanceIds;
        private HashSet<ManagedType> managedTypes;

        internal CombinedIssueSourceBuilder()
        : this(null, int.MaxValue)
        { }

        /// <summary>
        /// process is null whenever comparison is null, and that switches off the instance lookups
        /// in Append(TypeInstanceId).
        /// </summary>
        internal CombinedIssueSourceBuilder(ProfilerComparison comparison, int maxInstances = DefaultMaxInstances)
        {
            this.comparison = comparison;
            this.process = comparison?.PrimaryProcess;
            this.maxInstances = maxInstances;
        }

        internal void Append(CallStackId callStackId)
        {
            if (haveCallStacks == null)
            {
                haveCallStacks = new HashSet<CallStackId>();
            }
            haveCallStacks.Add(callStackId);
        }

        internal void Append(TypeInstanceId TypeInstanceId)
        {
            if (process != null)
            {
                TypeInstanceAccessor instance = comparison.GetTypeInstanceAccessor(TypeInstanceId);
                Append(process.GetRuntimeType(instance.TypeId).ManagedType);
                Append(instance.CreatedByCallStackId);
            }
            
            // The cap counts distinct ids already held: with maxInstances 100, the 101st new id is
            // skipped, although its type and call stack were already added above. Re-adding an id
            // that is already present changes nothing.
            if(instances.Count < this.maxInstances)
            { 
                if (instanceIds == null)
                {
                    instanceIds = new HashSet<TypeInstanceId>();
                }
                this.instanceIds.Add(TypeInstanceId);
            }
        }

        internal void Append(ManagedType type)
        {
            if (managedTypes == null)
            {
                managedTypes = new HashSet<ManagedType>();
            }
            managedTypes.Add(type);
        }

        /// <summary>
        /// A null source is ignored. Each element goes through the matching single-item Append, so
        /// instance ids also get the comparison lookups and the cap.
        /// </summary>
        internal void Append(CombinedIssueSource issueSource)
        {
            if (issueSource != null)
            {
                foreach (CallStackId callStack in issueSource.CallStacks)
                {
                    Append(callStack);
                }

                foreach (TypeInstanceId instance in issueSource.TypeInstanceIds)
                {
                    Append(instance);
                }

                foreach (ManagedType type in issueSource.Types)
                {
                    Append(type);
                }
            }
        }

        internal ICollection<CallStackId> callStacks => (ICollection<CallStackId>)haveCallStacks ?? ArrayUtilities<CallStackId>.EmptyCollection;

        internal ICollection<TypeInstanceId> instances
        {
            get
            {
                ICollection<TypeInstanceId> result = instanceIds;
                return result ?? ArrayUtilities<TypeInstanceId>.EmptyCollection;
            }
        }
        internal ICollection<ManagedType> types
        {
            get
            {
                ICollection<ManagedType> result = managedTypes;
                return result ?? ArrayUtilities<ManagedType>.EmptyCollection;
            }
        }

        internal CombinedIssueSource Build()
        {
            // Passes the live hash sets; CombinedIssueSource copies them into arrays, so later
            // Appends leave the built result unchanged.
            return new CombinedIssueSource(this.managedTypes, this.haveCallStacks, this.instanceIds);
        }
    }
}
