using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The compared snapshots: the primary snapshot and the snapshot it is compared with, the
    /// compared types and the instances of the primary snapshot as seen from the comparison.
    /// </summary>
    public partial class ProfilerComparison
    {
        private ProcessSnapshotHeader primarySnapshot = ProcessSnapshotHeader.Empty;
        private ProcessSnapshotHeader comparisonSnapshot = ProcessSnapshotHeader.Empty;
        private Dictionary<ManagedType, ComparedTypeInfo> comparedTypes = new Dictionary<ManagedType, ComparedTypeInfo>();
        private Dictionary<TypeInstanceId, TypeInstance> comparedInstances = new Dictionary<TypeInstanceId, TypeInstance>();
        // The instances of the primary snapshot that the comparison's limits leave out; still found by GetTypeInstance.
        private Dictionary<TypeInstanceId, TypeInstance> excludedInstances = new Dictionary<TypeInstanceId, TypeInstance>();
        private readonly ReferencesFilter referencesFilter = new ReferencesFilter();
        private ManagedRuntime comparedRuntime;
        private ManagedAppDomain comparedAppDomain;
        private ManagedThread comparedThread;
        private TypeInstancesFilterDefinition comparedFilter;
        private bool hasCompared;

        /// <summary>
        /// Raised through the EventInvoker when a comparison has moved to the snapshots of another
        /// process.
        /// </summary>
        public event EventHandler PrimaryProcessChanged;

        /// <summary>
        /// Raised through the EventInvoker when a comparison of other snapshots is done.
        /// </summary>
        public event EventHandler ComparedSnapshotsChanged;

        public ProcessSnapshotHeader PrimarySnapshot
        {
            get { return this.primarySnapshot; }
        }

        /// <summary>
        /// The runtime that the last comparison was limited to; null for all runtimes.
        /// </summary>
        public ManagedRuntime ComparisonRuntime
        {
            get { return this.comparedRuntime; }
        }

        /// <summary>
        /// The AppDomain that the last comparison was limited to; null for all AppDomains.
        /// </summary>
        public ManagedAppDomain ComparisonAppDomain
        {
            get { return this.comparedAppDomain; }
        }

        public ProcessSnapshotHeader ComparisonSnapshot
        {
            get { return this.comparisonSnapshot; }
        }

        /// <summary>
        /// Whether a snapshot is compared with another one, so that instances can be new or
        /// removed; false when a single snapshot is shown.
        /// </summary>
        public bool HasNewAndRemovedData
        {
            get { return !this.comparisonSnapshot.IsEmpty; }
        }

        public int LiveInstancesCount
        {
            get { return this.primarySnapshot.Instances.InstancesCount; }
        }

        public long LiveBytesCount
        {
            get { return this.primarySnapshot.Instances.TotalSize; }
        }

        public int ComparisonLiveInstancesCount
        {
            get { return this.comparisonSnapshot.Instances.InstancesCount; }
        }

        public long ComparisonLiveBytesCount
        {
            get { return this.comparisonSnapshot.Instances.TotalSize; }
        }

        /// <summary>
        /// The references that the analysers add to or hide from the heap of the compared snapshot.
        /// </summary>
        public ReferencesFilter ReferencesFilter
        {
            get { return this.referencesFilter; }
        }

        /// <summary>
        /// Adds the references that an analyser found (<paramref name="filter"/>) to the references
        /// filter of the comparison.
        /// </summary>
        internal void ConstructReferences(ReferencesFilter filter)
        {
            this.referencesFilter.Add(filter);
        }

        /// <summary>
        /// The filter that hides references under <paramref name="option"/>: none when the option
        /// includes the hidden references.
        /// </summary>
        public ReferencesFilter GetReferencesFilter(ReferencesOption option)
        {
            return (option & ReferencesOption.IncludeHidden) != 0 ? null : this.referencesFilter;
        }

        /// <summary>
        /// Compares <paramref name="primarySnapshot"/> with <paramref name="comparisonSnapshot"/>
        /// (ProcessSnapshotHeader.Empty to show a single snapshot): the instances of the primary
        /// snapshot that the comparison snapshot does not hold are new, the instances of the
        /// comparison snapshot that the primary snapshot does not hold are removed. Types are
        /// matched by their managed type. The compared data is replaced when the comparison is done.
        /// </summary>
        public async Task CompareSnapshotsAsync(ProcessSnapshotHeader primarySnapshot, ProcessSnapshotHeader comparisonSnapshot, OpInfoToken token)
        {
            await this.CompareSnapshotsAsync(primarySnapshot, comparisonSnapshot, null, token).ConfigureAwait(false);
            // Not limited: a later update limited as before compares again.
            lock (this.SyncRoot)
            {
                this.comparedRuntime = null;
                this.comparedAppDomain = null;
                this.comparedThread = null;
                this.comparedFilter = null;
            }
            this.ComparisonTypeInstancesFilter = null;
        }

        /// <summary>
        /// Compares the snapshots as above, limited to the instances that <paramref name="included"/>
        /// accepts (all when null): the others count in no compared type and are listed by no type.
        /// </summary>
        private async Task CompareSnapshotsAsync(ProcessSnapshotHeader primarySnapshot, ProcessSnapshotHeader comparisonSnapshot, Func<TypeInstance, bool> included, OpInfoToken token)
        {
            if (primarySnapshot == null)
                throw new ArgumentNullException(nameof(primarySnapshot));
            if (comparisonSnapshot == null)
                comparisonSnapshot = ProcessSnapshotHeader.Empty;

            token.Start("Comparing snapshots", true);
            var types = new Dictionary<ManagedType, ComparedTypeInfo>();
            var instances = new Dictionary<TypeInstanceId, TypeInstance>();
            var excluded = new Dictionary<TypeInstanceId, TypeInstance>();
            bool processChanged;
            Interlocked.Increment(ref this.modifyCount);
            try
            {
                await Task.Run(() => CompareSnapshots(primarySnapshot.Instances, comparisonSnapshot.Instances, types, instances, excluded, included, token), token.CancellationToken).ConfigureAwait(false);

                using (this.EnterWrite())
                {
                    processChanged = !primarySnapshot.SameProcess(this.primarySnapshot);
                    this.primarySnapshot = primarySnapshot;
                    this.comparisonSnapshot = comparisonSnapshot;
                    this.comparedTypes = types;
                    this.comparedInstances = instances;
                    this.excludedInstances = excluded;
                    this.NewVersion();
                }
            }
            finally
            {
                Interlocked.Decrement(ref this.modifyCount);
            }

            this.OnVersionChanged();
            if (processChanged)
                this.eventInvoker.RaiseEvent(this.PrimaryProcessChanged, this, EventArgs.Empty);
            this.eventInvoker.RaiseEvent(this.ComparedSnapshotsChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Compares <paramref name="primarySnapshot"/> with <paramref name="secondarySnapshot"/>
        /// again, limited to the instances of the given runtime and AppDomain that the filter
        /// includes (null for no limit), unless the last comparison was of the same snapshots with
        /// the same settings. The filter is made on the comparison as it stands (the shown
        /// snapshots, which "compare again limited to the filter" compares again). No instance
        /// records the thread that allocated it, so the thread is only kept with the settings.
        /// </summary>
        public async Task UpdateComparisonAsync(
            ProcessSnapshotHeader primarySnapshot,
            ProcessSnapshotHeader secondarySnapshot,
            ManagedRuntime comparisonRuntime,
            ManagedAppDomain comparisonAppDomain,
            ManagedThread comparisonThread,
            TypeInstancesFilterDefinition filter,
            OpInfoToken token)
        {
            bool comparisonUpToDate;
            lock (this.SyncRoot)
            {
                comparisonUpToDate = this.hasCompared
                    && this.primarySnapshot == primarySnapshot
                    && this.comparisonSnapshot == (secondarySnapshot ?? ProcessSnapshotHeader.Empty)
                    && this.comparedRuntime == comparisonRuntime
                    && this.comparedAppDomain == comparisonAppDomain
                    && this.comparedThread == comparisonThread
                    && object.Equals(this.comparedFilter, filter);
            }
            if (comparisonUpToDate)
                return;

            ITypeInstancesFilter typeFilter = filter?.CreateFilter(this, token);
            this.ComparisonTypeInstancesFilter = typeFilter;
            Func<TypeInstance, bool> included = null;
            if (comparisonRuntime != null || comparisonAppDomain != null || typeFilter != null)
            {
                included = instance => (comparisonRuntime == null || instance.Runtime == comparisonRuntime)
                    && (comparisonAppDomain == null || instance.AppDomainId == comparisonAppDomain.Id)
                    && (typeFilter == null || typeFilter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, GetGeneration(instance)));
            }
            typeFilter?.BeginFiltering();
            try
            {
                await this.CompareSnapshotsAsync(primarySnapshot, secondarySnapshot, included, token).ConfigureAwait(false);
            }
            finally
            {
                typeFilter?.EndFiltering();
            }
            lock (this.SyncRoot)
            {
                this.comparedRuntime = comparisonRuntime;
                this.comparedAppDomain = comparisonAppDomain;
                this.comparedThread = comparisonThread;
                this.comparedFilter = filter;
                this.hasCompared = true;
            }
            this.ExecutionContextFilter = new ManagedExecutionContextFilter(this.PrimarySession?.GetProcess(primarySnapshot.ProcessId), comparisonRuntime);
        }

        private static void CompareSnapshots(InstanceSnapshot primary, InstanceSnapshot comparison,
            Dictionary<ManagedType, ComparedTypeInfo> types, Dictionary<TypeInstanceId, TypeInstance> instances,
            Dictionary<TypeInstanceId, TypeInstance> excluded, Func<TypeInstance, bool> included, OpInfoToken token)
        {
            foreach (TypeInstance instance in primary.Instances)
            {
                token.CheckCancelled();
                TypeInstance comparedInstance = comparison.Contains(instance.InstanceId)
                    ? instance.WithState(instance.State & ~InstanceState.New)
                    : instance.WithState(instance.State | InstanceState.New);
                if (included != null && !included(instance))
                {
                    excluded.Add(comparedInstance.InstanceId, comparedInstance);
                    continue;
                }
                instances.Add(comparedInstance.InstanceId, comparedInstance);
                GetComparedType(types, instance.ManagedType).AddLiveInstance(comparedInstance);
            }

            foreach (TypeInstance instance in comparison.Instances)
            {
                token.CheckCancelled();
                if (included != null && !included(instance))
                    continue;
                ComparedTypeInfo typeInfo = GetComparedType(types, instance.ManagedType);
                if (primary.Contains(instance.InstanceId))
                    typeInfo.AddRetainedInstance(instance);
                else
                    typeInfo.AddRemovedInstance(instance);
            }
        }

        private static ComparedTypeInfo GetComparedType(Dictionary<ManagedType, ComparedTypeInfo> types, ManagedType type)
        {
            ComparedTypeInfo typeInfo;
            if (!types.TryGetValue(type, out typeInfo))
            {
                typeInfo = new ComparedSingleTypeInfo(type);
                types.Add(type, typeInfo);
            }
            return typeInfo;
        }

        /// <summary>
        /// The compared types of the last comparison.
        /// </summary>
        public ComparedTypeInfo[] GetComparedTypes()
        {
            using (this.EnterRead())
            {
                var result = new ComparedTypeInfo[this.comparedTypes.Count];
                this.comparedTypes.Values.CopyTo(result, 0);
                return result;
            }
        }

        /// <summary>
        /// The compared data of the given type; null when neither snapshot holds instances of it.
        /// </summary>
        public ComparedTypeInfo GetComparedType(ManagedType type)
        {
            using (this.EnterRead())
            {
                ComparedTypeInfo typeInfo;
                this.comparedTypes.TryGetValue(type, out typeInfo);
                return typeInfo;
            }
        }

        /// <summary>
        /// The ids of the instances of <paramref name="type"/>: its live instances in the primary
        /// snapshot, or without <paramref name="liveInstances"/> its removed ones; at most
        /// <paramref name="maxInstances"/>, <paramref name="includedInstanceId"/> kept among them
        /// when it is one of them. <paramref name="retrievedInstances"/> is All unless the list
        /// was cut at <paramref name="maxInstances"/>.
        /// </summary>
        public TypeInstanceId[] GetTypeInstances(ManagedType type, bool liveInstances, int maxInstances, TypeInstanceId includedInstanceId, out RetrievedInstances retrievedInstances)
        {
            List<TypeInstanceId> ids;
            using (this.EnterRead())
            {
                if (liveInstances)
                {
                    ids = new List<TypeInstanceId>();
                    foreach (TypeInstance instance in this.comparedInstances.Values)
                    {
                        if (instance.ManagedType == type)
                            ids.Add(instance.InstanceId);
                    }
                }
                else
                {
                    ComparedTypeInfo typeInfo;
                    this.comparedTypes.TryGetValue(type, out typeInfo);
                    ids = typeInfo != null ? new List<TypeInstanceId>(typeInfo.RemovedInstances) : new List<TypeInstanceId>();
                }
            }

            if (ids.Count <= maxInstances)
            {
                retrievedInstances = RetrievedInstances.All;
                return ids.ToArray();
            }

            retrievedInstances = RetrievedInstances.Missing;
            List<TypeInstanceId> result = ids.GetRange(0, Math.Max(maxInstances, 0));
            if (result.Count > 0 && ids.Contains(includedInstanceId) && !result.Contains(includedInstanceId))
                result[result.Count - 1] = includedInstanceId;
            return result.ToArray();
        }

        /// <summary>
        /// The instance of the primary snapshot with the given id, its New state set when the
        /// comparison snapshot does not hold it (also when the comparison's limits leave it out);
        /// null when the primary snapshot holds no such instance.
        /// </summary>
        public TypeInstance GetTypeInstance(TypeInstanceId instanceId)
        {
            using (this.EnterRead())
            {
                TypeInstance instance;
                if (!this.comparedInstances.TryGetValue(instanceId, out instance))
                    this.excludedInstances.TryGetValue(instanceId, out instance);
                return instance;
            }
        }

        /// <summary>
        /// The number of garbage collections that the runtime had performed when the primary
        /// snapshot was collected.
        /// </summary>
        public int GetGcCount(ManagedRuntime runtime)
        {
            return this.primarySnapshot.Instances.GetGcCount(runtime);
        }

        /// <summary>
        /// The root of a GCHandle pseudo-instance: the GCHandle root of the instance it refers to;
        /// null when that target has no such root.
        /// </summary>
        public GCHandleRootReferrer GetRootFromGCHandle(TypeInstanceId gcHandleInstanceId)
        {
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            TypeInstance handle = snapshot.GetTypeInstance(gcHandleInstanceId);
            if (handle != null)
            {
                foreach (TypeInstanceId targetId in handle.GetReferences(ReferencesOption.IncludeUnreachable))
                {
                    foreach (RootReferrer root in snapshot.GetRootReferrers(targetId.ToValue()))
                    {
                        var gcHandleRoot = root as GCHandleRootReferrer;
                        if (gcHandleRoot != null && gcHandleRoot.GcHandleInstanceId == gcHandleInstanceId)
                            return gcHandleRoot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The root instances of the primary snapshot whose roots fall in one of the given
        /// classifications. GCHandle roots count as identified only with includePinnedHandles.
        /// </summary>
        public TypeInstanceId[] GetRootInstances(RootClassification rootClassification, bool includePinnedHandles)
        {
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            List<TypeInstanceId> roots = new List<TypeInstanceId>();
            foreach (uint instanceId in snapshot.RootInstanceIds)
            {
                RootClassification classification = 0;
                foreach (RootReferrer rootReferrer in snapshot.GetRootReferrers(instanceId))
                {
                    bool identified = rootReferrer.RootType == RootType.GCHandle ? includePinnedHandles : rootReferrer.RootType != RootType.Other;
                    bool weak = (rootReferrer.RootFlags & RootFlags.WeakRef) != 0;
                    if (identified)
                        classification |= weak ? RootClassification.WeakIdentified : RootClassification.StrongIdentified;
                    else if (rootReferrer.RootFlags == RootFlags.Unknown)
                        classification |= RootClassification.StrongUnidentified | RootClassification.WeakUnidentified;
                    else
                        classification |= weak ? RootClassification.WeakUnidentified : RootClassification.StrongUnidentified;
                }
                if ((classification & rootClassification) != 0)
                    roots.Add(new TypeInstanceId(instanceId));
            }
            return roots.ToArray();
        }

        /// <summary>
        /// The instance that a GCHandle pseudo-instance refers to; TypeInstanceId.Empty when the
        /// primary snapshot doesn't hold it (a weak handle whose target is no longer alive).
        /// </summary>
        public TypeInstanceId GetGCHandleTarget(TypeInstanceId gcHandleInstanceId)
        {
            InstanceSnapshot snapshot = this.primarySnapshot.Instances;
            TypeInstance handle = snapshot.GetTypeInstance(gcHandleInstanceId);
            if (handle != null)
            {
                foreach (TypeInstanceId targetId in handle.GetReferences(ReferencesOption.IncludeUnreachable))
                {
                    if (snapshot.Contains(targetId))
                        return targetId;
                }
            }
            return TypeInstanceId.Empty;
        }

        /// <summary>
        /// The target of a weak reference instance, reached through its GCHandle; TypeInstanceId.Empty
        /// when the instance holds no handle or the target is no longer alive.
        /// </summary>
        public TypeInstanceId GetWeakReferenceTarget(TypeInstanceId weakReferenceId)
        {
            TypeInstance instance = this.primarySnapshot.Instances.GetTypeInstance(weakReferenceId);
            foreach (TypeInstanceId handleId in new TypeInstanceAccessor(weakReferenceId, instance).HandleReferences(null))
            {
                TypeInstanceId targetId = this.GetGCHandleTarget(handleId);
                if (targetId != TypeInstanceId.Empty)
                    return targetId;
            }
            return TypeInstanceId.Empty;
        }

        /// <summary>
        /// The resource instance of the primary snapshot with the given id; null when the primary
        /// snapshot holds no such instance.
        /// </summary>
        public ResourceTracker.ResourceInstanceBase GetResourceInstance(ResourceTracker.ResourceInstanceId instanceId)
        {
            return this.primarySnapshot.Instances.GetResourceInstance(instanceId);
        }

        /// <summary>
        /// The compared data of one resource: its instances in the primary snapshot (new when the
        /// comparison snapshot does not hold them), less those of the comparison snapshot; null
        /// when neither snapshot holds an instance of it.
        /// </summary>
        public ResourceTracker.ComparedResourceInfo GetComparedResource(UnmanagedResource resource)
        {
            InstanceSnapshot primary = this.primarySnapshot.Instances;
            InstanceSnapshot comparison = this.comparisonSnapshot.Instances;
            ComparedDataFlag flags = this.HasNewAndRemovedData
                ? ComparedDataFlagSets.LiveSizeDeltaData | ComparedDataFlag.NewLiveInstances | ComparedDataFlag.RemovedLiveInstances | ComparedDataFlag.NewLiveBytes | ComparedDataFlag.RemovedLiveBytes
                : ComparedDataFlagSets.LiveSizeData;
            var info = new ResourceTracker.ComparedResourceInfo(resource, flags);
            bool found = false;
            foreach (ResourceTracker.ResourceInstanceBase instance in primary.ResourceInstances)
            {
                if (instance.Resource != resource)
                    continue;
                found = true;
                info.AddResourceInstances(1, instance.Size);
                info.AddInstance(this.HasNewAndRemovedData && comparison.GetResourceInstance(instance.InstanceId) == null, instance.Size);
            }
            foreach (ResourceTracker.ResourceInstanceBase instance in comparison.ResourceInstances)
            {
                if (instance.Resource != resource)
                    continue;
                found = true;
                info.RemoveResourceInstances(1, instance.Size);
                if (primary.GetResourceInstance(instance.InstanceId) == null)
                    info.RemoveResourceInstances(0, 0, 1, instance.Size);
            }
            return found ? info : null;
        }

        /// <summary>
        /// Access to the data of the instance of the primary snapshot with the given id.
        /// </summary>
        public TypeInstanceAccessor GetTypeInstanceAccessor(TypeInstanceId instanceId)
        {
            return new TypeInstanceAccessor(instanceId, this.GetTypeInstance(instanceId));
        }

        /// <summary>
        /// The values of a static field in the primary snapshot, one for each AppDomain: the instances
        /// that the field roots. The snapshot records a static field's value only as such a root, so
        /// fields of primitive types have none.
        /// </summary>
        internal IEnumerable<StaticFieldValue> GetStaticFieldValues(TypeField staticField)
        {
            var values = new List<StaticFieldValue>();
            InstanceSnapshot instances = this.primarySnapshot.Instances;
            foreach (uint instanceId in instances.RootInstanceIds)
            {
                foreach (RootReferrer root in instances.GetRootReferrers(instanceId))
                {
                    var staticRoot = root as StaticRootReferrer;
                    if (staticRoot != null && staticRoot.Field == staticField)
                        values.Add(new StaticFieldValue(new TypeInstanceId(instanceId)));
                }
            }
            return values;
        }
    }
}
